/*
 * Holds the action-rule editing logic of a partial device view model, plus a large set of backing
 * fields for device capabilities, tabs, comms links, passwords, cloud, logging, firmware and
 * script uploads. SetupActionRules builds, for each of nine rule lists, five commands (add,
 * remove, clone, move up, move down) bound to private handlers. The handlers for threshold, copy
 * and math rules are shown here, and they work on the collections inside
 * ConfigFile.ActionRuleFile. Each handler checks its list's selected index before touching the
 * list. Add, delete and clone call OnFileChanged(null) only when the utility call reports success,
 * while the move handlers swap two neighbouring rows in place and move the selection with them.
 */
using Bootloader;
using CommsLibNetX;
using DevExpress.Xpf.Core;
using static DX80_MH.Radio;
using DXM;
using DXMTool.CustomControlViewModels;
using IntelHex;
using LiquidXmlObjects.NGGatewayConfigSchema;
using DXMXML;
using EnumsNET;
using Xceed.Wpf.Toolkit;
using static DXMXML.ModbusTCP;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sentry;

namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {
        #region Action Rules Stuff
        /// <summary>
        /// Selected row of the threshold list. -1 means no row is selected, and every handler that
        /// indexes the list first checks the value is above -1 and below Count.
        /// </summary>
        int _thresholdRuleSelectedIndex = -1;
        /// <summary>
        /// Selected row of the copy (cascade) rule list, starting at -1 for no selection, like the
        /// other index fields in this group.
        /// </summary>
        int _copyRuleSelectedIndex = -1;
        /// <summary>
        /// Selected row of the math/logic rule list. Its handlers use the MathLogicRules collection
        /// and MAX_NUM_MATHLOGIC_OPS.
        /// </summary>
        int _mathRuleSelectedIndex = -1;
        int _controlRuleSelectedIndex = -1;
        int _trendRuleSelectedIndex = -1;
        int _trackerRuleSelectedIndex = -1;
        int _decoderRuleSelectedIndex = -1;
        int _delayRuleSelectedIndex = -1;
        int _scalerRuleSelectedIndex = -1;
        int _actionRuleSelectedIndex = -1;
        /// <summary>
        /// Starts as Threshold. Nothing in this part of the class reads or changes it.
        /// </summary>
        ActionRuleType _actionRuleTypeToCreate = ActionRuleType.Threshold;


        /// <summary>
        /// Runs each per-list setup in turn. The command properties have no initializer, so they
        /// stay null, and bound buttons do nothing, until this has run.
        /// </summary>
        private void SetupActionRules()
        {
            SetupThresholdRules();
            SetupCopyRules();
            SetupMathLogic();
            SetupControlLogic();
            SetupTrendRules();
            SetupTrackerRules();
            SetupDecoderRules();
            SetupDelayRules();
            SetupScalerRules();
        }

        /// <summary>
        /// Clears the selection through the property, so NotifyPropertyChanged tells the bound list
        /// to show no row, then creates the threshold commands. Calling it again swaps in new
        /// command objects, and the view only sees them if it re-reads the properties.
        /// </summary>
        protected void SetupThresholdRules()
        {
            // Goes through the property rather than the field so that the change notification
            // fires.
            ThresholdRuleSelectedIndex = -1;
            AddNewThresholdRuleCommand = new ActionCommand(AddNewThresholdAction);
            RemoveSelectedThresholdRuleCommand = new ActionCommand(RemoveSelectedThresholdAction);
            CloneThresholdRuleCommand = new ActionCommand(CloneThresholdRule);
            MoveUpSelectedThresholdRuleCommand = new ActionCommand(MoveUpSelectedThresholdRule);
            MoveDownSelectedThresholdRuleCommand = new ActionCommand(MoveDownSelectedThresholdRule);
        }

        /// <summary>
        /// Same pattern as the threshold setup, but for the copy-rule list and its handlers.
        /// </summary>
        protected void SetupCopyRules()
        {
            CopyRuleSelectedIndex = -1;
            AddNewCopyCommand = new ActionCommand(AddNewCopyAction);
            RemoveSelectedCopyCommand = new ActionCommand(RemoveSelectedCopyAction);
            CloneCopyRuleCommand = new ActionCommand(CloneCopyRule);
            MoveUpSelectedCopyRuleCommand = new ActionCommand(MoveUpSelectedCopyRule);
            MoveDownSelectedCopyRuleCommand = new ActionCommand(MoveDownSelectedCopyRule);
        }

        /// <summary>
        /// The remove command is bound to DeleteSelectedMathLogicAction. That name differs from the
        /// Remove* naming used for the threshold and copy handlers.
        /// </summary>
        protected void SetupMathLogic()
        {
            MathRuleSelectedIndex = -1;
            AddNewMathLogicCommand = new ActionCommand(AddNewMathLogicAction);
            RemoveSelectedMathLogicCommand = new ActionCommand(DeleteSelectedMathLogicAction);
            CloneMathRuleCommand = new ActionCommand(CloneMathRule);
            MoveUpSelectedMathRuleCommand = new ActionCommand(MoveUpSelectedMathRule);
            MoveDownSelectedMathRuleCommand = new ActionCommand(MoveDownSelectedMathRule);
        }

        /// <summary>
        /// Wires the control-logic list. Its handler bodies are not in this part of the class.
        /// </summary>
        protected void SetupControlLogic()
        {
            ControlRuleSelectedIndex = -1;
            AddNewControlLogicCommand = new ActionCommand(AddNewControlAction);
            RemoveSelectedControlLogicCommand = new ActionCommand(DeleteSelectedControlAction);
            CloneControlRuleCommand = new ActionCommand(CloneControlRule);
            MoveUpSelectedControlRuleCommand = new ActionCommand(MoveUpSelectedControlRule);
            MoveDownSelectedControlRuleCommand = new ActionCommand(MoveDownSelectedControlRule);
        }

        /// <summary>
        /// Wires the trend-rule list with the same five commands as the other lists.
        /// </summary>
        protected void SetupTrendRules()
        {
            TrendRuleSelectedIndex = -1;
            AddNewTrendRuleCommand = new ActionCommand(AddNewTrendRuleAction);
            RemoveSelectedTrendRuleCommand = new ActionCommand(DeleteSelectedTrendRuleAction);
            CloneTrendRuleCommand = new ActionCommand(CloneTrendRule);
            MoveUpSelectedTrendRuleCommand = new ActionCommand(MoveUpSelectedTrendRule);
            MoveDownSelectedTrendRuleCommand = new ActionCommand(MoveDownSelectedTrendRule);
        }

        /// <summary>
        /// The add and remove properties here are AddNewTrackerCommand and
        /// RemoveSelectedTrackerCommand, without "Rule" in their names. Bindings must use these
        /// exact names.
        /// </summary>
        protected void SetupTrackerRules()
        {
            TrackerRuleSelectedIndex = -1;
            AddNewTrackerCommand = new ActionCommand(AddNewTrackerRuleAction);
            RemoveSelectedTrackerCommand = new ActionCommand(DeleteSelectedTrackerRuleAction);
            CloneTrackerRuleCommand = new ActionCommand(CloneTrackerRule);
            MoveUpSelectedTrackerRuleCommand = new ActionCommand(MoveUpSelectedTrackerRule);
            MoveDownSelectedTrackerRuleCommand = new ActionCommand(MoveDownSelectedTrackerRule);
        }

        /// <summary>
        /// Wires the decoder-rule list with the same reset-then-create order.
        /// </summary>
        protected void SetupDecoderRules()
        {
            DecoderRuleSelectedIndex = -1;
            AddNewDecoderRuleCommand = new ActionCommand(AddNewDecoderRuleAction);
            RemoveSelectedDecoderRuleCommand = new ActionCommand(DeleteSelectedDecoderRuleAction);
            CloneDecoderRuleCommand = new ActionCommand(CloneDecoderRule);
            MoveUpSelectedDecoderRuleCommand = new ActionCommand(MoveUpSelectedDecoderRule);
            MoveDownSelectedDecoderRuleCommand = new ActionCommand(MoveDownSelectedDecoderRule);
        }

        /// <summary>
        /// The clone property here is CloneSelectedDelayRuleCommand, not CloneDelayRuleCommand. A
        /// view binding must use this exact name.
        /// </summary>
        protected void SetupDelayRules()
        {
            DelayRuleSelectedIndex = -1;
            AddNewDelayRuleCommand = new ActionCommand(AddNewDelayRuleAction);
            RemoveSelectedDelayRuleCommand = new ActionCommand(DeleteSelectedDelayRuleAction);
            CloneSelectedDelayRuleCommand = new ActionCommand(CloneSelectedDelayRule);
            MoveUpSelectedDelayRuleCommand = new ActionCommand(MoveUpSelectedDelayRule);
            MoveDownSelectedDelayRuleCommand = new ActionCommand(MoveDownSelectedDelayRule);
        }

        /// <summary>
        /// Like the delay list, the scaler clone property carries "Selected" in its name:
        /// CloneSelectedScalerRuleCommand.
        /// </summary>
        protected void SetupScalerRules()
        {
            ScalerRuleSelectedIndex = -1;
            AddNewScalerRuleCommand = new ActionCommand(AddNewScalerRuleAction);
            RemoveSelectedScalerRuleCommand = new ActionCommand(DeleteSelectedScalerRuleAction);
            CloneSelectedScalerRuleCommand = new ActionCommand(CloneSelectedScalerRule);
            MoveUpSelectedScalerRuleCommand = new ActionCommand(MoveUpSelectedScalerRule);
            MoveDownSelectedScalerRuleCommand = new ActionCommand(MoveDownSelectedScalerRule);
        }



        /// <summary>
        /// These command properties have private setters and are assigned only inside the Setup*
        /// methods above. The view can read them but cannot replace them.
        /// </summary>
        public ICommand AddNewThresholdRuleCommand { get; private set; }
        public ICommand RemoveSelectedThresholdRuleCommand { get; private set; }
        public ICommand CloneThresholdRuleCommand { get; private set; }
        public ICommand MoveUpSelectedThresholdRuleCommand { get; private set; }
        public ICommand MoveDownSelectedThresholdRuleCommand { get; private set; }

        public ICommand AddNewCopyCommand { get; private set; }
        public ICommand RemoveSelectedCopyCommand { get; private set; }
        public ICommand CloneCopyRuleCommand { get; private set; }
        public ICommand MoveUpSelectedCopyRuleCommand { get; private set; }
        public ICommand MoveDownSelectedCopyRuleCommand { get; private set; }

        public ICommand AddNewMathLogicCommand { get; private set; }
        public ICommand RemoveSelectedMathLogicCommand { get; private set; }
        public ICommand CloneMathRuleCommand { get; private set; }
        public ICommand MoveUpSelectedMathRuleCommand { get; private set; }
        public ICommand MoveDownSelectedMathRuleCommand { get; private set; }

        public ICommand AddNewControlLogicCommand { get; private set; }
        public ICommand RemoveSelectedControlLogicCommand { get; private set; }
        public ICommand CloneControlRuleCommand { get; private set; }
        public ICommand MoveUpSelectedControlRuleCommand { get; private set; }
        public ICommand MoveDownSelectedControlRuleCommand { get; private set; }

        public ICommand AddNewTrendRuleCommand { get; private set; }
        public ICommand RemoveSelectedTrendRuleCommand { get; private set; }
        public ICommand CloneTrendRuleCommand { get; private set; }
        public ICommand MoveUpSelectedTrendRuleCommand { get; private set; }
        public ICommand MoveDownSelectedTrendRuleCommand { get; private set; }

        public ICommand AddNewTrackerCommand { get; private set; }
        public ICommand RemoveSelectedTrackerCommand { get; private set; }
        public ICommand CloneTrackerRuleCommand { get; private set; }
        public ICommand MoveUpSelectedTrackerRuleCommand { get; private set; }
        public ICommand MoveDownSelectedTrackerRuleCommand { get; private set; }

        public ICommand AddNewDecoderRuleCommand { get; private set; }
        public ICommand RemoveSelectedDecoderRuleCommand { get; private set; }
        public ICommand CloneDecoderRuleCommand { get; private set; }
        public ICommand MoveUpSelectedDecoderRuleCommand { get; private set; }
        public ICommand MoveDownSelectedDecoderRuleCommand { get; private set; }

        public ICommand AddNewDelayRuleCommand { get; private set; }
        public ICommand RemoveSelectedDelayRuleCommand { get; private set; }
        public ICommand CloneSelectedDelayRuleCommand { get; private set; }
        public ICommand MoveUpSelectedDelayRuleCommand { get; private set; }
        public ICommand MoveDownSelectedDelayRuleCommand { get; private set; }

        public ICommand AddNewScalerRuleCommand { get; private set; }
        public ICommand RemoveSelectedScalerRuleCommand { get; private set; }
        public ICommand CloneSelectedScalerRuleCommand { get; private set; }
        public ICommand MoveUpSelectedScalerRuleCommand { get; private set; }
        public ICommand MoveDownSelectedScalerRuleCommand { get; private set; }

        /// <summary>
        /// The setter takes any value without range checks. The handlers below guard every index
        /// use, so -1 or a stale index left after a delete is tolerated.
        /// </summary>
        public int ThresholdRuleSelectedIndex
        {
            get
            {
                return _thresholdRuleSelectedIndex;
            }
            set
            {
                _thresholdRuleSelectedIndex = value;
                // The string must match the property name exactly, or bindings to this property
                // will not refresh.
                NotifyPropertyChanged("ThresholdRuleSelectedIndex");
            }
        }

        /// <summary>
        /// ConstrainedAddNewElement gets the threshold list and MAX_NUM_THRESH_OPS as its limit,
        /// and returns a bool. The file is marked changed only when it returns true, so a refused
        /// add leaves the file state untouched.
        /// </summary>
        private void AddNewThresholdAction()
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<ThresholdPresenter>(ConfigFile.ActionRuleFile.ThresholdRules, ConfigFile.ActionRuleFile.MAX_NUM_THRESH_OPS, null))
            {
                ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }

        /// <summary>
        /// Deletes the selected threshold rule. Nothing happens unless the index is inside
        /// 0..Count-1, so an empty list or index -1 is a no-op.
        /// </summary>
        private void RemoveSelectedThresholdAction()
        {
            if ((ThresholdRuleSelectedIndex > -1) &&
                (ThresholdRuleSelectedIndex < ConfigFile.ActionRuleFile.ThresholdRules.Count))
            {
                // The rule object itself, not its index, is passed to DeleteBusinessObject. The
                // selected index is not reset here, so it may point past the end afterwards; the
                // bounds checks in the other handlers absorb that.
                if (DXMConfigUtilities.DeleteBusinessObject(ConfigFile.ActionRuleFile.ThresholdRules, ConfigFile.ActionRuleFile.ThresholdRules[ThresholdRuleSelectedIndex]))
                {
                    ConfigFile.ActionRuleFile.OnFileChanged(null);
                }
            }
        }

        /// <summary>
        /// Parameterless overload that the clone command calls. Passing null makes the selected row
        /// the source.
        /// </summary>
        private void CloneThresholdRule()
        {
            CloneThresholdRule(null);
        }

        /// <summary>
        /// Clones either the given rule or, when that is null, the selected row. Because &amp;&amp;
        /// short-circuits, no blank rule is added when there is no source; when there is a source
        /// but the list is already at MAX_NUM_THRESH_OPS, nothing is added or copied.
        /// </summary>
        private void CloneThresholdRule(ThresholdPresenter ruleToClone)
        {
            if ((ruleToClone != null || (ThresholdRuleSelectedIndex > -1 && ThresholdRuleSelectedIndex < ConfigFile.ActionRuleFile.ThresholdRules.Count)) &&
                DXMConfigUtilities.ConstrainedAddNewElement<ThresholdPresenter>(ConfigFile.ActionRuleFile.ThresholdRules, ConfigFile.ActionRuleFile.MAX_NUM_THRESH_OPS, null))
            {
                // The source is resolved after the add, which is fine because the add only
                // appends. Example: with 3 rules and index 1 selected, the add makes Count 4,
                // Last() is the new row at index 3, and its fields are copied from index 1.
                var currentRule = ruleToClone ?? ConfigFile.ActionRuleFile.ThresholdRules[ThresholdRuleSelectedIndex];
                // Relies on a successful ConstrainedAddNewElement having put the new blank rule at
                // the end of the list.
                ThresholdPresenter clonedThreshold = ConfigFile.ActionRuleFile.ThresholdRules.Last();
                // The clone's name is the source name with "Copy of " in front. Cloning a clone
                // gives "Copy of Copy of ...".
                clonedThreshold.Name = "Copy of " + currentRule.Name;
                // Fields are copied one by one, and Erep is copied through a cast to Threshold on
                // the next line. Any field not listed in this method keeps the value the new blank
                // rule was created with.
                clonedThreshold.CurrentOperation = currentRule.CurrentOperation;
                ((Threshold)clonedThreshold).Erep = ((Threshold)currentRule).Erep;
                clonedThreshold.TestReg = currentRule.TestReg;
                clonedThreshold.Email = currentRule.Email;
                clonedThreshold.Hyst = currentRule.Hyst;
                clonedThreshold.OnTimeSpan = currentRule.OnTimeSpan;
                clonedThreshold.OffTimeSpan = currentRule.OffTimeSpan;
                clonedThreshold.OnTimeReg = currentRule.OnTimeReg;
                clonedThreshold.SaveToEventLog = currentRule.SaveToEventLog;
                clonedThreshold.SaveToCloud = currentRule.SaveToCloud;
                clonedThreshold.PushWhenActive = currentRule.PushWhenActive;
                clonedThreshold.ZeroDestAfterTrigger = currentRule.ZeroDestAfterTrigger;
                // TestCondition is set before its operand. When it equals Register only CondReg is
                // copied, and otherwise only CondVal, so the unused operand stays at the new
                // rule's default.
                clonedThreshold.TestCondition = currentRule.TestCondition;
                if (currentRule.TestCondition == Threshold.CondState.Register)
                {
                    clonedThreshold.CondReg = currentRule.CondReg;
                }
                else
                {
                    clonedThreshold.CondVal = currentRule.CondVal;
                }
                clonedThreshold.TestCondition = currentRule.TestCondition;
                // When UseResult is false, the result, true and false settings below are not
                // copied and stay at their defaults.
                clonedThreshold.UseResult = currentRule.UseResult;
                if (currentRule.UseResult)
                {
                    clonedThreshold.ResultReg = currentRule.ResultReg;
                    clonedThreshold.TrueState = currentRule.TrueState;
                    // Only the operand that matches TrueState is copied. A TrueState that is
                    // neither Register nor Value copies neither TrueReg nor TrueVal.
                    if (currentRule.TrueState == Threshold.TFState.Register)
                    {
                        clonedThreshold.TrueReg = currentRule.TrueReg;
                    }
                    else if (currentRule.TrueState == Threshold.TFState.Value)
                    {
                        clonedThreshold.TrueVal = currentRule.TrueVal;
                    }
                    clonedThreshold.UseFalseCase = currentRule.UseFalseCase;
                    // The false branch follows the same rule, and it is skipped entirely when the
                    // source has no false case.
                    if (currentRule.UseFalseCase)
                    {
                        clonedThreshold.FalseState = currentRule.FalseState;
                        if (currentRule.FalseState == Threshold.TFState.Register)
                        {
                            clonedThreshold.FalseReg = currentRule.FalseReg;
                        }
                        else if (currentRule.FalseState == Threshold.TFState.Value)
                        {
                            clonedThreshold.FalseVal = currentRule.FalseVal;
                        }
                    }
                }
                // One change notification is raised after all fields are copied, not one per
                // field.
                ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }

        /// <summary>
        /// Row 0 cannot move up, hence the check for an index above 0 rather than above -1.
        /// </summary>
        private void MoveUpSelectedThresholdRule()
        {
            if ((ThresholdRuleSelectedIndex > 0) &&
                (ThresholdRuleSelectedIndex < ConfigFile.ActionRuleFile.ThresholdRules.Count))
            {
                // Example: with index 2 selected, the temp holds row 1, row 1 receives row 2, row
                // 2 receives the temp, and the selection becomes 1.
                int newSelection = ThresholdRuleSelectedIndex - 1;
                var opToMove = ConfigFile.ActionRuleFile.ThresholdRules[ThresholdRuleSelectedIndex - 1];
                ConfigFile.ActionRuleFile.ThresholdRules[ThresholdRuleSelectedIndex - 1] =
                    ConfigFile.ActionRuleFile.ThresholdRules[ThresholdRuleSelectedIndex];
                ConfigFile.ActionRuleFile.ThresholdRules[ThresholdRuleSelectedIndex] = opToMove;
                // The selection is moved after the swap so the same rule stays highlighted. Unlike
                // add, delete and clone, moving does not call OnFileChanged.
                ThresholdRuleSelectedIndex = newSelection;
            }
        }

        /// <summary>
        /// The upper bound is Count - 1 so the last row cannot move down. With an empty list Count
        /// - 1 is -1, so the check fails for any index.
        /// </summary>
        private void MoveDownSelectedThresholdRule()
        {
            if ((ThresholdRuleSelectedIndex > -1) &&
                (ThresholdRuleSelectedIndex < ConfigFile.ActionRuleFile.ThresholdRules.Count - 1))
            {
                // Example: with 4 rules and index 1 selected, rows 1 and 2 are swapped and the
                // selection becomes 2. Index 3 fails the check, since 3 is not below 3.
                int newSelection = ThresholdRuleSelectedIndex + 1;
                var opToMove = ConfigFile.ActionRuleFile.ThresholdRules[ThresholdRuleSelectedIndex + 1];
                ConfigFile.ActionRuleFile.ThresholdRules[ThresholdRuleSelectedIndex + 1] =
                    ConfigFile.ActionRuleFile.ThresholdRules[ThresholdRuleSelectedIndex];
                ConfigFile.ActionRuleFile.ThresholdRules[ThresholdRuleSelectedIndex] = opToMove;
                ThresholdRuleSelectedIndex = newSelection;
            }
        }

        // End of Threshold Ops

        public int CopyRuleSelectedIndex
        {
            // Getter for the copy-list selection. Like the threshold index, its setter does no
            // range check and raises a notification named after the property.
            get
            {
                return _copyRuleSelectedIndex;
            }
            set
            {
                _copyRuleSelectedIndex = value;
                NotifyPropertyChanged("CopyRuleSelectedIndex");
            }
        }

        /// <summary>
        /// Adds a blank cascade rule, limited by MAX_NUM_COPY_OPS, and marks the file changed only
        /// when the add succeeds.
        /// </summary>
        private void AddNewCopyAction()
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<CascadePresenter>(ConfigFile.ActionRuleFile.CopyRules, ConfigFile.ActionRuleFile.MAX_NUM_COPY_OPS, null))
            {
                ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }

        /// <summary>
        /// Same bounds-checked delete as for thresholds, here applied to the CopyRules list.
        /// </summary>
        private void RemoveSelectedCopyAction()
        {
            if ((CopyRuleSelectedIndex > -1) &&
                            (CopyRuleSelectedIndex < ConfigFile.ActionRuleFile.CopyRules.Count))
            {
                if (DXMConfigUtilities.DeleteBusinessObject(ConfigFile.ActionRuleFile.CopyRules, ConfigFile.ActionRuleFile.CopyRules[CopyRuleSelectedIndex]))
                {
                    ConfigFile.ActionRuleFile.OnFileChanged(null);
                }
            }
        }

        /// <summary>
        /// Entry point for the clone command. Null means the selected copy rule is the source.
        /// </summary>
        private void CloneCopyRule()
        {
            CloneCopyRule(null);
        }

        /// <summary>
        /// Works like the threshold clone: check that there is a source, append a blank rule under
        /// the limit, then fill in Last().
        /// </summary>
        private void CloneCopyRule(CascadePresenter rule)
        {
            if ((rule != null || (CopyRuleSelectedIndex > -1 && CopyRuleSelectedIndex < ConfigFile.ActionRuleFile.CopyRules.Count)) &&
                DXMConfigUtilities.ConstrainedAddNewElement<CascadePresenter>(ConfigFile.ActionRuleFile.CopyRules, ConfigFile.ActionRuleFile.MAX_NUM_COPY_OPS, null))
            {
                var currentRule = rule ?? ConfigFile.ActionRuleFile.CopyRules[CopyRuleSelectedIndex];
                CascadePresenter clonedCopyRule = ConfigFile.ActionRuleFile.CopyRules.Last();
                // Only the name and three registers (SourceReg, DestReg and LastReg) are copied.
                // Any other field of the new cascade rule keeps its initial value.
                clonedCopyRule.Name = "Copy of " + currentRule.Name;
                clonedCopyRule.SourceReg = currentRule.SourceReg;
                clonedCopyRule.DestReg = currentRule.DestReg;
                clonedCopyRule.LastReg = currentRule.LastReg;
                ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }

        /// <summary>
        /// Swaps the selected copy rule with the one above it. Index 0, index -1 and stale indexes
        /// are all ignored.
        /// </summary>
        private void MoveUpSelectedCopyRule()
        {
            if ((CopyRuleSelectedIndex > 0) &&
                (CopyRuleSelectedIndex < ConfigFile.ActionRuleFile.CopyRules.Count))
            {
                int newSelection = CopyRuleSelectedIndex - 1;
                var opToMove = ConfigFile.ActionRuleFile.CopyRules[CopyRuleSelectedIndex - 1];
                ConfigFile.ActionRuleFile.CopyRules[CopyRuleSelectedIndex - 1] =
                    ConfigFile.ActionRuleFile.CopyRules[CopyRuleSelectedIndex];
                ConfigFile.ActionRuleFile.CopyRules[CopyRuleSelectedIndex] = opToMove;
                CopyRuleSelectedIndex = newSelection;
            }
        }

        /// <summary>
        /// Swaps the selected copy rule with the one below it, and the selection follows the moved
        /// rule.
        /// </summary>
        private void MoveDownSelectedCopyRule()
        {
            if ((CopyRuleSelectedIndex > -1) &&
                (CopyRuleSelectedIndex < ConfigFile.ActionRuleFile.CopyRules.Count - 1))
            {
                int newSelection = CopyRuleSelectedIndex + 1;
                var opToMove = ConfigFile.ActionRuleFile.CopyRules[CopyRuleSelectedIndex + 1];
                ConfigFile.ActionRuleFile.CopyRules[CopyRuleSelectedIndex + 1] =
                    ConfigFile.ActionRuleFile.CopyRules[CopyRuleSelectedIndex];
                ConfigFile.ActionRuleFile.CopyRules[CopyRuleSelectedIndex] = opToMove;
                CopyRuleSelectedIndex = newSelection;
            }
        }

        // End of Cascade Ops
        public int MathRuleSelectedIndex
        {
            // Getter for the math/logic selection, which shares the same -1 for no selection rule.
            get
            {
                return _mathRuleSelectedIndex;
            }
            set
            {
                _mathRuleSelectedIndex = value;
                NotifyPropertyChanged("MathRuleSelectedIndex");
            }
        }

        /// <summary>
        /// New math/logic rules are capped by MAX_NUM_MATHLOGIC_OPS.
        /// </summary>
        private void AddNewMathLogicAction()
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<CalculatePresenter>(ConfigFile.ActionRuleFile.MathLogicRules, ConfigFile.ActionRuleFile.MAX_NUM_MATHLOGIC_OPS, null))
            {
                ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }

        /// <summary>
        /// Removes the selected math/logic rule, using the same guards as the threshold and copy
        /// deletes.
        /// </summary>
        private void DeleteSelectedMathLogicAction()
        {
            if ((MathRuleSelectedIndex > -1) &&
                (MathRuleSelectedIndex < ConfigFile.ActionRuleFile.MathLogicRules.Count))
            {
                if (DXMConfigUtilities.DeleteBusinessObject(ConfigFile.ActionRuleFile.MathLogicRules, ConfigFile.ActionRuleFile.MathLogicRules[MathRuleSelectedIndex]))
                {
                    ConfigFile.ActionRuleFile.OnFileChanged(null);
                }
            }
        }

        /// <summary>
        /// Command entry point. Passing null makes the selected math/logic rule the source.
        /// </summary>
        private void CloneMathRule()
        {
            CloneMathRule(null);
        }

        /// <summary>
        /// Copies the opcode, the three register fields and RuleState onto the newly appended rule,
        /// with "Copy of " before the name.
        /// </summary>
        private void CloneMathRule(CalculatePresenter rule)
        {
            if ((rule != null || (MathRuleSelectedIndex > -1 && MathRuleSelectedIndex < ConfigFile.ActionRuleFile.MathLogicRules.Count)) &&
                DXMConfigUtilities.ConstrainedAddNewElement<CalculatePresenter>(ConfigFile.ActionRuleFile.MathLogicRules, ConfigFile.ActionRuleFile.MAX_NUM_MATHLOGIC_OPS, null))
            {
                var currentRule = rule ?? ConfigFile.ActionRuleFile.MathLogicRules[MathRuleSelectedIndex];
                CalculatePresenter clonedLogic = ConfigFile.ActionRuleFile.MathLogicRules.Last();
                clonedLogic.Name = "Copy of " + currentRule.Name;
                clonedLogic.OpCodeEnum = currentRule.OpCodeEnum;
                clonedLogic.FirstRegister = currentRule.FirstRegister;
                clonedLogic.SecondRegister = currentRule.SecondRegister;
                clonedLogic.ResultRegister = currentRule.ResultRegister;
                clonedLogic.RuleState = currentRule.RuleState;
                ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }

        /// <summary>
        /// The same adjacent swap used for thresholds, applied to MathLogicRules.
        /// </summary>
        private void MoveUpSelectedMathRule()
        {
            if ((MathRuleSelectedIndex > 0) &&
                (MathRuleSelectedIndex < ConfigFile.ActionRuleFile.MathLogicRules.Count))
            {
                int newSelection = MathRuleSelectedIndex - 1;
                var opToMove = ConfigFile.ActionRuleFile.MathLogicRules[MathRuleSelectedIndex - 1];
                ConfigFile.ActionRuleFile.MathLogicRules[MathRuleSelectedIndex - 1] =
                    ConfigFile.ActionRuleFile.MathLogicRules[MathRuleSelectedIndex];
                ConfigFile.ActionRuleFile.MathLogicRules[MathRuleSelectedIndex] = opToMove;
                MathRuleSelectedIndex = newSelection;
            }
        }

        /// <summary>
        /// Index -1 or the last index is ignored, so the move never swaps with a row that does not
        /// exist.
        /// </summary>
        private void MoveDownSelectedMathRule()
        {
            if ((MathRuleSelectedIndex > -1) &&
                (MathRuleSelectedIndex < ConfigFile.ActionRuleFile.MathLogicRules.Count - 1))
            {
                int newSelection = MathRuleSelectedIndex + 1;
                var opToMove = ConfigFile.ActionRuleFile.MathLogicRules[MathRuleSelectedIndex + 1];
                ConfigFile.ActionRuleFile.MathLogicRules[MathRuleSelectedIndex + 1] =
                    ConfigFile.ActionRuleFile.MathLogicRules[MathRuleSelectedIndex];
                ConfigFile.ActionRuleFile.MathLogicRules[MathRuleSelectedIndex] = opToMove;
                MathRuleSelectedIndex = newSelection;
            }
        }
        // End of Math Logic Ops

        #endregion


        #region Tab Items

        public TabItem _mainTabItem = null;
        /// <summary>
        /// Starts at -1, meaning no main tab index has been stored yet.
        /// </summary>
        int _mainTabIndex = -1;
        /// <summary>
        /// This is a public field rather than a notifying property, so changing it does not update
        /// bindings.
        /// </summary>
        public int priorMainTabIndex = -1;
        /// <summary>
        /// The tab dictionaries and list are keyed by string and start null. Code that reads them
        /// has to cope with null.
        /// </summary>
        Dictionary<string, TabItem> _subTabItems = null;
        Dictionary<string, int> _subTabIndices = null;
        List<string> _subTabsUsingRegPanel = null;

        #endregion

        #region device capabilities
        /// <summary>
        /// Starts at 50 until another value is assigned.
        /// </summary>
        int _maxRegistersInUse = 50;
        bool _hasDisplay = false;
        bool _supportsCloudSettings = false;
        bool _supportsMQTT = false;
        private bool _hasVariableCommsBaudRate = false;
        string _selectedScriptFile = null;
         string _deviceModelName = null;

        string _configureButtonText = "Configure Device";
        string _configureStatusText = "";
        bool _gettingConfiguration = false;
        bool _searchingForSensors = false;
        bool _configuringDevice = false;
        bool _readingSensorData = false;
        IOPulsePatternVM _currentIOPulsePatternVM = null;
        string _currentIOPulsePatternName = "";
        Dictionary<string, IOPulsePatternVM> _ioPulsePatternVMs = new Dictionary<string, IOPulsePatternVM>();
        bool _supportsRebootWithBypass = false;
        /// <summary>
        /// The serial baud rate starts at 9600.
        /// </summary>
        uint _serialConnectionBaudRate = 9600;
        bool _readDeviceModelInformation = false;
        /// <summary>
        /// The upload limit starts at 32768 bytes, which is 32 KiB.
        /// </summary>
        int _maxConfigUploadBytes = 32768;
        bool _supportsPythonScripts = false;
        bool _hasRTC = false;
        bool _supportsSDCard = false;
        private bool _showAbstractedRegistersOnly;
        private bool _formEnabled;

        /// <summary>
        /// No subtype is set at first.
        /// </summary>
        DXMSubtypeOption _dxmSubtype = DXMSubtypeOption.None;

        /// <summary>
        /// The stock-option list starts empty but not null, while the selected and active options
        /// start null.
        /// </summary>
        List<StockConfiguration> _stockConfigurationOptions = new List<StockConfiguration>();
        StockConfiguration _selectedStockConfiguration = null;
        StockConfiguration _activeStockConfiguration = null;

        /// <summary>
        /// Static, so the bootloader definitions are shared by every DeviceVM instance rather than
        /// held per device.
        /// </summary>
        protected static XMLToBootLoaders _bootLoaderFile = null;
        /// <summary>
        /// Also static: one current bootloader definition exists for the whole process.
        /// </summary>
        static BootLoaderInformation _currentBootloaderDefinition = null;

        /// <summary>
        /// A readonly instance field, so it is fixed for each view model once it is constructed.
        /// </summary>
        public readonly int sleepTimeAfterReboot = 10000; // 10 seconds

        /// <summary>
        /// A static public comms object that any code can read or replace, shared across instances.
        /// </summary>
        public static CommsLibNetX.Comms bootloaderCommsInterface = null;

        // migrating to new way of doing things
        protected System.Collections.Generic.List<DXMXML.LocalRegisterPresenter> regsInUseChanged = null;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        protected string _protocolCSV = "";


        #endregion

        #region Misc Rules
        /// <summary>
        /// These two RTU indexes have no initializer, so they start at 0, not the -1 used by the
        /// Modbus TCP and schedule indexes below.
        /// </summary>
        private int _rtuReadSelectedIndex;
        private int _rtuWriteSelectedIndex;
        /// <summary>
        /// The J1939 copy-to fields are protected and start null.
        /// </summary>
        protected J1939Read _jrcJ1939ReadCopyTo = null;
        protected J1939Write _jwcJ1939WriteCopyTo = null;
        /// <summary>
        /// The address is held in an int, while the J1939 name is held in a ulong.
        /// </summary>
        private int _currentJ1939Address;
        private ulong _currentJ1939Name;
        private int _canTXCount;
        private int _j1939ReadRuleCount;
        private int _canTotalMessageCount;
        private int _canMicroCount;
        private int _j1939NameClaimCount;
        private int _j1939AddressClaimCount;
        private int _j1939AddressFailCount;
        private int _j1939AddressOverrideCount;
        /// <summary>
        /// The J1939 read and write indexes also default to 0.
        /// </summary>
        private int _j1939ReadSelectedIndex;
        private int _j1939WriteSelectedIndex;
        protected DXMXML.ModbusTCP.ModbusTCPReadRule _mbtcpReadCopyTo = null;
        protected DXMXML.ModbusTCP.ModbusTCPWriteRule _mbtcpWriteCopyTo = null;
        /// <summary>
        /// These five indexes start at -1, matching the no-selection rule of the action-rule lists.
        /// </summary>
        private int _modbusTCPReadSelectedIndex = -1;
        private int _modbusTCPWriteSelectedIndex = -1;
        private int _holidaySelectedIndex = -1;
        private int _oneTimeEventSelectedIndex = -1;
        private int _weeklySelectedIndex = -1;

        #endregion

        private string _VerifyPass;
        private string _VerifyPassNew;
        /// <summary>
        /// Holds a DevicePassword value with no initializer, so it starts at that type's default.
        /// </summary>
        private DevicePassword _PasswordAction;

        /// <summary>
        /// Internal static, so the RS-485 and single-wire comms objects are shared by all instances
        /// in the assembly.
        /// </summary>
        internal static CommsLibNetX.Comms rs485Comms = null;
        internal static CommsLibNetX.Comms singleWireComms = null;

        private string _CloudUsername;
        private string _CloudPass;
        private string _mqttPass;

        private string _certificateFileName;
        private string _privateKeyFileName;
        private string _rootCAFileName;
        private bool _certificateFileButtonsEnabled;
        private string _checkForCertificatesResult;
        /// <summary>
        /// Starts false, as do the three message flags below.
        /// </summary>
        private bool _packetFormatSupportsCertificates = false;
        bool cloudRegAuthMessageShown = false;
        bool reqAuthMQTTMessageShown = false;
        bool useCertificatesMQTTMessageShown = false;

        private string _deviceStatus;
        private bool _deviceIsLocked;
        private bool _passwordControlsEnabled;
        private bool _passwordFieldsEnabled;
        private bool _lcdPasswordEnabled;
        /// <summary>
        /// The LCD password is held as a long rather than a string.
        /// </summary>
        private long _lcdPassword;
        private bool _rebootingWithBypass;
        /// <summary>
        /// Starts false, and the IP text starts null.
        /// </summary>
        private bool _gettingIP = false;
        private string _ipText;


        private bool _WarnedOnce;
        private bool _DefaultIO = false;
        private bool _DefaultSystem = false;
        private bool _Reinitialize = false;
        private bool _ManualRadioSelection = false;
        /// <summary>
        /// Starts as IOBoardEnabled.None.
        /// </summary>
        private IOBoardEnabled _CurrentlyEnabled = IOBoardEnabled.None;
        /// <summary>
        /// The supported-board list and the wrapper collection have no initializer and start null.
        /// </summary>
        private List<MHRadioType> _supportedIOBoards;
        private string _mhConfigFile = null;
        private ObservableCollection<IOBoardInputWrapper> _ioBoardInputWrappers = null;


        #region Logging
        /// <summary>
        /// All logging selection flags start false, and the selected log items start null.
        /// </summary>
        private bool _LogFileSelected;
        private bool _LogDirectorySelected;
        private bool _logFileSelectorActive;
        private string _selectedLogFileFixName ;
        private LogFileFix _selectedLogFileFix;
        private VerboseFilesystemPresenter _selectedLogFile;

        #endregion
        /// <summary>
        /// This is the only warning flag in the class that starts as true.
        /// </summary>
        private bool _bWarnSMTP = true;

        /// <summary>
        /// The publish and subscribe indexes start at 0.
        /// </summary>
        private int _pubSelectedIndex;
        private int _subSelectedIndex;

        /// <summary>
        /// Has no initializer, so it starts at 0.
        /// </summary>
        private int previousDHCP;

        private string _firmwareFileName = null;
        /// <summary>
        /// Part numbers start as the text "None", and the version strings start empty.
        /// </summary>
        private string _firmwareFilePN = "None";
        private string _firmwareFileVersion = "";
        private string _deviceFirmwarePN = "None";
        private string _deviceFirmwareFileVersion = "";
        /// <summary>
        /// Null here means no error text has been recorded yet.
        /// </summary>
        private string _hexUpgradeError = null;

        /// <summary>
        /// The upload button text starts as "Upload".
        /// </summary>
        private string _bootloaderUploadButtonText = "Upload";
        /// <summary>
        /// Protected, so derived view models can see the last bootloader file. It starts as an
        /// empty string.
        /// </summary>
        protected string _lastBootloaderFile = "";
        /// <summary>
        /// The upload and reboot flags all start false.
        /// </summary>
        private bool _uploadingHexFile = false;

        private bool _uploadingFW = false;
        private bool _deviceRebooting = false;

        #region SB Vars
        /// <summary>
        /// No script file has been chosen at first, and file selection starts enabled.
        /// </summary>
        private string _lastSbFile = null;
        private bool _scriptFileSelectEnabled = true;
        /// <summary>
        /// The script upload button also starts with the text "Upload".
        /// </summary>
        private string _scriptUploadButtonText = "Upload";
        private bool _deviceScriptFileEnabled;
        /// <summary>
        /// Starts true.
        /// </summary>
        private bool promptScriptReboot = true;

        #endregion
    }
}
