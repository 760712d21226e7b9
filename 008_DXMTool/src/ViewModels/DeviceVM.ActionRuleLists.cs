/*
 * Backs the editing actions for six rule lists kept in the shared ActionRuleFile of
 * BaseVM.ConfigFile: control gates, trend rules, trackers, decoders, delay rules and scalers. Each
 * list has a selected-index property that the view binds to, plus the same five operations: add a
 * default element, delete the selection, clone, and move the selection one step up or down. Add,
 * delete and clone go through DXMConfigUtilities and then call OnFileChanged on the rule file to
 * refresh the view. The moves instead swap two elements through the list indexer and then reassign
 * the selected index, so the selection follows the moved rule. The closing region adds a selected
 * index, a type-to-create choice and the commands for a unified action-rule view, which
 * SetupActionRulesUnifiedView builds.
 */
using System;
using DXMXML;
using System.Linq;
using Xceed.Wpf.Toolkit;


namespace DXMTool.ViewModels
{
    public partial class DeviceVM : BaseVM
    {
        /// <summary>
        /// Index of the selected control gate in ControlRules. The setter does no range check and
        /// raises a change notification on every assignment, even when the value is unchanged. The
        /// delete, clone and move actions below act only when this index lies between 0 and the end
        /// of the list, so -1 works as no selection.
        /// </summary>
        public int ControlRuleSelectedIndex
        {
            get { return _controlRuleSelectedIndex; }
            set
            {
                _controlRuleSelectedIndex = value;
                NotifyPropertyChanged("ControlRuleSelectedIndex");
            }
        }
        /// <summary>
        /// Appends a default control gate through ConstrainedAddNewElement, with
        /// MAX_NUM_CONTROL_RULES as the limit. The refresh is raised only when that call returns
        /// true.
        /// </summary>
        private void AddNewControlAction()
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<ControlGate>(BaseVM.ConfigFile.ActionRuleFile.ControlRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_CONTROL_RULES, null))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }
        /// <summary>
        /// Deletes the selected control gate. Because &amp;&amp; short-circuits, the range tests
        /// run before the indexer, so it is never reached with -1 or an index past the end. The
        /// refresh runs only when DeleteBusinessObject returns true.
        /// </summary>
        private void DeleteSelectedControlAction()
        {
            if ((ControlRuleSelectedIndex > -1) &&
                (ControlRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.ControlRules.Count) &&
                (DXMConfigUtilities.DeleteBusinessObject<ControlGate>(BaseVM.ConfigFile.ActionRuleFile.ControlRules, BaseVM.ConfigFile.ActionRuleFile.ControlRules[ControlRuleSelectedIndex])))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null); //updates the view
            }
        }
        /// <summary>
        /// Parameterless overload for use as a command target. Passing null makes the clone take
        /// the selected rule as its source.
        /// </summary>
        private void CloneControlRule()
        {
            CloneControlRule(null);
        }
        /// <summary>
        /// Clones ruleToClone, or the selected control gate when it is null, into a newly added
        /// element. The name gets a "Copy of" prefix, and the remaining properties are copied one
        /// by one. A property that is not in this list keeps whatever value the new element was
        /// given when it was added.
        /// </summary>
        private void CloneControlRule (ControlGate ruleToClone)
        {
            // The source test runs before the add, so no element is added when there is neither an
            // argument nor a valid selection. With a non-null argument the selected index is not
            // consulted at all.
            if ((ruleToClone != null ||
                 ((ControlRuleSelectedIndex > -1) &&
                  (ControlRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.ControlRules.Count))) &&
                DXMConfigUtilities.ConstrainedAddNewElement<ControlGate>(BaseVM.ConfigFile.ActionRuleFile.ControlRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_CONTROL_RULES, null))
            {
                // The source is looked up after the add. With no argument,
                // ControlRuleSelectedIndex is checked against the range before the add, because
                // the new element exists by the time the indexer runs. The code treats Last as the copy, so it
                // relies on the add appending; an appended element leaves the selected index
                // pointing at the same rule.
                ControlGate rule = ruleToClone ?? BaseVM.ConfigFile.ActionRuleFile.ControlRules[ControlRuleSelectedIndex];
                ControlGate newElement = BaseVM.ConfigFile.ActionRuleFile.ControlRules.Last<ControlGate>();
                // Example: a source named Gate1 gives a copy named "Copy of Gate1", and cloning
                // that copy gives "Copy of Copy of Gate1"; nothing strips an earlier prefix.
                newElement.Name = "Copy of " + rule.Name;
                newElement.Input1 = rule.Input1;
                newElement.Mode = rule.Mode;
                newElement.Input2 = rule.Input2;
                newElement.Q = rule.Q;
                newElement.QN = rule.QN;
                newElement.Clock = rule.Clock;
                newElement.Enable = rule.Enable;
                newElement.ActiveLow = rule.ActiveLow;
                newElement.UseIdealBehavior = rule.UseIdealBehavior;                
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }    
        /// <summary>
        /// Swaps the selected control gate with the one above it. The guard needs an index of at
        /// least 1, because index 0 has nothing above it, and an index below Count.
        /// </summary>
        private void MoveUpSelectedControlRule()
        {
            if ((ControlRuleSelectedIndex > 0) && (ControlRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.ControlRules.Count))
            {
                // The target index is saved before the swap, and ControlRuleSelectedIndex is
                // reassigned only after both writes. The swap reads the property each time, so
                // changing it earlier would make the second write go to the wrong slot.
                int tempIndex = ControlRuleSelectedIndex - 1;
                ControlGate rule = BaseVM.ConfigFile.ActionRuleFile.ControlRules[ControlRuleSelectedIndex - 1];
                BaseVM.ConfigFile.ActionRuleFile.ControlRules[ControlRuleSelectedIndex - 1] = BaseVM.ConfigFile.ActionRuleFile.ControlRules[ControlRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.ControlRules[ControlRuleSelectedIndex] = rule;
                // Reassigning the index raises the change notification, so the view's selection
                // stays on the moved rule. Example: with Count 4 and index 2, elements 1 and 2
                // trade places and the index becomes 1.
                ControlRuleSelectedIndex = tempIndex;
            }
        }
        /// <summary>
        /// Swaps the selected control gate with the one below it. The bound Count - 1 excludes the
        /// last element. Example: with Count 4, index 3 fails the guard, while index 1 swaps
        /// elements 1 and 2 and the index becomes 2. An empty list gives a bound of -1, which no
        /// index passes.
        /// </summary>
        private void MoveDownSelectedControlRule()
        {
            if ((ControlRuleSelectedIndex > -1) && (ControlRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.ControlRules.Count-1))
            {
                int tempIndex = ControlRuleSelectedIndex + 1;
                ControlGate rule = BaseVM.ConfigFile.ActionRuleFile.ControlRules[ControlRuleSelectedIndex + 1];
                BaseVM.ConfigFile.ActionRuleFile.ControlRules[ControlRuleSelectedIndex + 1] = BaseVM.ConfigFile.ActionRuleFile.ControlRules[ControlRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.ControlRules[ControlRuleSelectedIndex] = rule;
                ControlRuleSelectedIndex = tempIndex;
            }
        }

        /// <summary>
        /// Selected index into TrendRules. It follows the same rules as the control-gate index: no
        /// range check, a notification on every set, and -1 meaning no selection to the actions
        /// below.
        /// </summary>
        public int TrendRuleSelectedIndex
        {
            get { return _trendRuleSelectedIndex; }
            set
            {
                _trendRuleSelectedIndex = value;
                NotifyPropertyChanged("TrendRuleSelectedIndex");
            }
        }
        /// <summary>
        /// Same flow as the control-gate add, limited by MAX_NUM_TRENDRULES. This one passes a new
        /// EventArgs to OnFileChanged rather than null.
        /// </summary>
        private void AddNewTrendRuleAction()
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<TrendRulePresenter>(BaseVM.ConfigFile.ActionRuleFile.TrendRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_TRENDRULES, null))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(new EventArgs());
            }
        }
        /// <summary>
        /// Range check, then delete, then refresh, in the same short-circuit order as the
        /// control-gate delete.
        /// </summary>
        private void DeleteSelectedTrendRuleAction()
        {
            if ((TrendRuleSelectedIndex > -1) &&
                (TrendRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.TrendRules.Count) &&
                (DXMConfigUtilities.DeleteBusinessObject<TrendRulePresenter>(BaseVM.ConfigFile.ActionRuleFile.TrendRules, BaseVM.ConfigFile.ActionRuleFile.TrendRules[TrendRuleSelectedIndex])))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null); //updates the view
            }
        }
        /// <summary>
        /// Command-friendly overload; null selects the current trend rule as the source.
        /// </summary>
        private void CloneTrendRule()
        {
            CloneTrendRule(null);
        }
        /// <summary>
        /// Clones into a newly added trend rule. Here the add runs first with no separate test of
        /// the selection. With a null argument, the source is then read at TrendRuleSelectedIndex
        /// from the list that already holds the new element, and Last is taken as the copy.
        /// </summary>
        private void CloneTrendRule(TrendRulePresenter ruleToClone)
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<TrendRulePresenter>(BaseVM.ConfigFile.ActionRuleFile.TrendRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_TRENDRULES, null))
            {
                TrendRulePresenter rule = ruleToClone ?? BaseVM.ConfigFile.ActionRuleFile.TrendRules[TrendRuleSelectedIndex];
                TrendRulePresenter newElement = BaseVM.ConfigFile.ActionRuleFile.TrendRules.Last<TrendRulePresenter>();
                // The copy gets the prefixed name, and Avg through FilterReg are set by plain
                // assignment. Whether the copy shares an object with the source for
                // PeriodTimeSpan, SwitchReg or FilterReg depends on their types.
                newElement.Name = "Copy of " + rule.Name;
                newElement.Avg = rule.Avg;
                newElement.Track = rule.Track;
                newElement.Min = rule.Min;
                newElement.Max = rule.Max;
                newElement.Slice = rule.Slice;
                newElement.EnumReset = rule.EnumReset;
                newElement.PeriodTimeSpan = rule.PeriodTimeSpan;
                newElement.SwitchReg = rule.SwitchReg;
                newElement.FilterReg = rule.FilterReg;
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }   
        /// <summary>
        /// Moves the selected trend rule up one place, using the same guard and swap-then-reselect
        /// order as the control-gate move.
        /// </summary>
        private void MoveUpSelectedTrendRule()
        {
            if ((TrendRuleSelectedIndex > 0) && (TrendRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.TrendRules.Count))
            {
                int tempIndex = TrendRuleSelectedIndex - 1;
                TrendRulePresenter rule = BaseVM.ConfigFile.ActionRuleFile.TrendRules[TrendRuleSelectedIndex - 1];
                BaseVM.ConfigFile.ActionRuleFile.TrendRules[TrendRuleSelectedIndex - 1] = BaseVM.ConfigFile.ActionRuleFile.TrendRules[TrendRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.TrendRules[TrendRuleSelectedIndex] = rule;
                TrendRuleSelectedIndex = tempIndex;
            }
        }
        /// <summary>
        /// Moves the selected trend rule down one place. The last element, and any index in an
        /// empty list, fails the Count - 1 bound.
        /// </summary>
        private void MoveDownSelectedTrendRule()
        {
            if ((TrendRuleSelectedIndex > -1) && (TrendRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.TrendRules.Count - 1))
            {
                int tempIndex = TrendRuleSelectedIndex + 1;
                TrendRulePresenter rule = BaseVM.ConfigFile.ActionRuleFile.TrendRules[TrendRuleSelectedIndex + 1];
                BaseVM.ConfigFile.ActionRuleFile.TrendRules[TrendRuleSelectedIndex + 1] = BaseVM.ConfigFile.ActionRuleFile.TrendRules[TrendRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.TrendRules[TrendRuleSelectedIndex] = rule;
                TrendRuleSelectedIndex = tempIndex;
            }
        }


        /// <summary>
        /// Selected index into TrackerRules. It has the same notify-always, unchecked setter as the
        /// other selection indices.
        /// </summary>
        public int TrackerRuleSelectedIndex
        {
            get { return _trackerRuleSelectedIndex; }
            set
            {
                _trackerRuleSelectedIndex = value;
                NotifyPropertyChanged("TrackerRuleSelectedIndex");
            }
        }

        /// <summary>
        /// Adds a default tracker within MAX_NUM_TRACKERS and refreshes only when the add succeeds.
        /// </summary>
        private void AddNewTrackerRuleAction()
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<Tracker>(BaseVM.ConfigFile.ActionRuleFile.TrackerRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_TRACKERS, null))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }
        /// <summary>
        /// Deletes the selected tracker after the range check; the refresh depends on
        /// DeleteBusinessObject returning true.
        /// </summary>
        private void DeleteSelectedTrackerRuleAction()
        {
            if ((TrackerRuleSelectedIndex > -1) &&
                 (TrackerRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.TrackerRules.Count) &&
                 (DXMConfigUtilities.DeleteBusinessObject<Tracker>(BaseVM.ConfigFile.ActionRuleFile.TrackerRules, BaseVM.ConfigFile.ActionRuleFile.TrackerRules[TrackerRuleSelectedIndex])))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null); //updates the view
            }
        }
        /// <summary>
        /// Overload that clones the current tracker selection.
        /// </summary>
        private void CloneTrackerRule()
        {
            CloneTrackerRule(null);
        }
        /// <summary>
        /// Adds a tracker, then fills it from ruleToClone or the selected tracker. The source is
        /// read after the add, so a null argument relies on TrackerRuleSelectedIndex still pointing
        /// at an existing rule.
        /// </summary>
        private void CloneTrackerRule(Tracker ruleToClone)
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<Tracker>(BaseVM.ConfigFile.ActionRuleFile.TrackerRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_TRACKERS, null))
            {
                // Only the name (with its "Copy of" prefix), TrackRegister, ResultRegister, Mode
                // and Flags carry over to the copy.
                Tracker rule = ruleToClone ?? BaseVM.ConfigFile.ActionRuleFile.TrackerRules[TrackerRuleSelectedIndex];
                Tracker newElement = BaseVM.ConfigFile.ActionRuleFile.TrackerRules.Last<Tracker>();
                newElement.Name = "Copy of " + rule.Name;
                newElement.TrackRegister = rule.TrackRegister;
                newElement.ResultRegister = rule.ResultRegister;
                newElement.Mode = rule.Mode;
                newElement.Flags = rule.Flags;
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }
        /// <summary>
        /// Moves the selected tracker up. The index must be at least 1 and below Count.
        /// </summary>
        private void MoveUpSelectedTrackerRule()
        {
            if ((TrackerRuleSelectedIndex > 0) && (TrackerRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.TrackerRules.Count))
            {
                int tempIndex = TrackerRuleSelectedIndex - 1;
                Tracker rule = BaseVM.ConfigFile.ActionRuleFile.TrackerRules[TrackerRuleSelectedIndex - 1];
                BaseVM.ConfigFile.ActionRuleFile.TrackerRules[TrackerRuleSelectedIndex - 1] = BaseVM.ConfigFile.ActionRuleFile.TrackerRules[TrackerRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.TrackerRules[TrackerRuleSelectedIndex] = rule;
                TrackerRuleSelectedIndex = tempIndex;
            }
        }
        /// <summary>
        /// Moves the selected tracker down. The index must be at least 0 and below Count - 1.
        /// </summary>
        private void MoveDownSelectedTrackerRule()
        {
            if ((TrackerRuleSelectedIndex > -1) && (TrackerRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.TrackerRules.Count - 1))
            {
                int tempIndex = TrackerRuleSelectedIndex + 1;
                Tracker rule = BaseVM.ConfigFile.ActionRuleFile.TrackerRules[TrackerRuleSelectedIndex + 1];
                BaseVM.ConfigFile.ActionRuleFile.TrackerRules[TrackerRuleSelectedIndex + 1] = BaseVM.ConfigFile.ActionRuleFile.TrackerRules[TrackerRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.TrackerRules[TrackerRuleSelectedIndex] = rule;
                TrackerRuleSelectedIndex = tempIndex;
            }
        }


        /// <summary>
        /// Selected index into DecoderRules. It uses the same unchecked setter with unconditional
        /// notification as the other indices.
        /// </summary>
        public int DecoderRuleSelectedIndex
        {
            get { return _decoderRuleSelectedIndex; }
            set
            {
                _decoderRuleSelectedIndex = value;
                NotifyPropertyChanged("DecoderRuleSelectedIndex");
            }
        }       
        /// <summary>
        /// Adds a default decoder within MAX_NUM_DECODER_RULES, refreshing only on success.
        /// </summary>
        private void AddNewDecoderRuleAction()
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<DecoderPresenter>(BaseVM.ConfigFile.ActionRuleFile.DecoderRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_DECODER_RULES, null))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }
        /// <summary>
        /// Deletes the selected decoder, range check first, and refreshes only if the delete
        /// reports true.
        /// </summary>
        private void DeleteSelectedDecoderRuleAction()
        {
            if ((DecoderRuleSelectedIndex > -1) &&
                 (DecoderRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.DecoderRules.Count) &&
                 (DXMConfigUtilities.DeleteBusinessObject<DecoderPresenter>(BaseVM.ConfigFile.ActionRuleFile.DecoderRules, BaseVM.ConfigFile.ActionRuleFile.DecoderRules[DecoderRuleSelectedIndex])))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null); //updates the view
            }
        }
        /// <summary>
        /// Overload that clones the current decoder selection.
        /// </summary>
        private void CloneDecoderRule()
        {
            CloneDecoderRule(null);
        }
        /// <summary>
        /// Adds a decoder, then copies into Last from ruleToClone or the selected decoder, read
        /// after the add. The copy keeps the source's registers, mode fields and bit layout under a
        /// prefixed name.
        /// </summary>
        private void CloneDecoderRule(DecoderPresenter ruleToClone)
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<DecoderPresenter>(BaseVM.ConfigFile.ActionRuleFile.DecoderRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_DECODER_RULES, null))
            {
                DecoderPresenter rule = ruleToClone ?? BaseVM.ConfigFile.ActionRuleFile.DecoderRules[DecoderRuleSelectedIndex];
                DecoderPresenter newElement = BaseVM.ConfigFile.ActionRuleFile.DecoderRules.Last<DecoderPresenter>();
                newElement.Name = "Copy of " + rule.Name;
                newElement.SourceRegister = rule.SourceRegister;
                // After the two registers, Mode, Flags, Shift and Mask are set through casts to
                // Decoder. The cast makes the compiler bind those names as Decoder members, so any
                // same-named member that DecoderPresenter declares with new is bypassed for these
                // four.
                newElement.DestinationRegister = rule.DestinationRegister;
                ((Decoder)newElement).Mode = ((Decoder)rule).Mode;
                ((Decoder)newElement).Flags = ((Decoder)rule).Flags;
                ((Decoder)newElement).Shift = ((Decoder)rule).Shift;
                ((Decoder)newElement).Mask = ((Decoder)rule).Mask;
                // BitCount and the two starting-bit values are copied through the presenter type
                // itself, without a cast.
                newElement.BitCount = rule.BitCount;
                newElement.SourceStartingBit = rule.SourceStartingBit;
                newElement.DestinationStartingBit = rule.DestinationStartingBit;              
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }
        /// <summary>
        /// Moves the selected decoder up with the usual guard; the saved index is applied only
        /// after the swap.
        /// </summary>
        private void MoveUpSelectedDecoderRule()
        {
            if ((DecoderRuleSelectedIndex > 0) && (DecoderRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.DecoderRules.Count))
            {
                int tempIndex = DecoderRuleSelectedIndex - 1;
                DecoderPresenter rule = BaseVM.ConfigFile.ActionRuleFile.DecoderRules[DecoderRuleSelectedIndex - 1];
                BaseVM.ConfigFile.ActionRuleFile.DecoderRules[DecoderRuleSelectedIndex - 1] = BaseVM.ConfigFile.ActionRuleFile.DecoderRules[DecoderRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.DecoderRules[DecoderRuleSelectedIndex] = rule;
                DecoderRuleSelectedIndex = tempIndex;
            }
        }
        /// <summary>
        /// Moves the selected decoder down; index Count - 1 and above fails the guard.
        /// </summary>
        private void MoveDownSelectedDecoderRule()
        {
            if ((DecoderRuleSelectedIndex > -1) && (DecoderRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.DecoderRules.Count - 1))
            {
                int tempIndex = DecoderRuleSelectedIndex + 1;
                DecoderPresenter rule = BaseVM.ConfigFile.ActionRuleFile.DecoderRules[DecoderRuleSelectedIndex + 1];
                BaseVM.ConfigFile.ActionRuleFile.DecoderRules[DecoderRuleSelectedIndex + 1] = BaseVM.ConfigFile.ActionRuleFile.DecoderRules[DecoderRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.DecoderRules[DecoderRuleSelectedIndex] = rule;
                DecoderRuleSelectedIndex = tempIndex;
            }
        }


        /// <summary>
        /// Selected index into DelayRules, with the same setter behaviour as the other indices.
        /// </summary>
        public int DelayRuleSelectedIndex
        {
            get { return _delayRuleSelectedIndex; }
            set
            {
                _delayRuleSelectedIndex = value;
                NotifyPropertyChanged("DelayRuleSelectedIndex");
            }
        }
        /// <summary>
        /// Adds a default delay rule within MAX_NUM_DELAY_RULES and refreshes only when the add
        /// succeeds.
        /// </summary>
        private void AddNewDelayRuleAction()
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<DelayRule>(BaseVM.ConfigFile.ActionRuleFile.DelayRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_DELAY_RULES, null))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }
        /// <summary>
        /// Deletes the selected delay rule after the range check, refreshing only on a true result.
        /// </summary>
        private void DeleteSelectedDelayRuleAction()
        {
            if ((DelayRuleSelectedIndex > -1) &&
                 (DelayRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.DelayRules.Count) &&
                 (DXMConfigUtilities.DeleteBusinessObject<DelayRule>(BaseVM.ConfigFile.ActionRuleFile.DelayRules, BaseVM.ConfigFile.ActionRuleFile.DelayRules[DelayRuleSelectedIndex])))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null); //updates the view
            }
        }
        /// <summary>
        /// Overload that clones the current delay-rule selection.
        /// </summary>
        private void CloneSelectedDelayRule()
        {
            CloneSelectedDelayRule(null);
        }
        /// <summary>
        /// Adds a delay rule, then fills Last from ruleToClone or the selected rule, which is read
        /// after the add.
        /// </summary>
        private void CloneSelectedDelayRule(DelayRule ruleToClone)
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<DelayRule>(BaseVM.ConfigFile.ActionRuleFile.DelayRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_DELAY_RULES, null))
            {
                DelayRule rule = ruleToClone ?? BaseVM.ConfigFile.ActionRuleFile.DelayRules[DelayRuleSelectedIndex];
                DelayRule newElement = BaseVM.ConfigFile.ActionRuleFile.DelayRules.Last<DelayRule>();
                // Unlike the other clones, this one sets DelayRuleID, SourceRegNum and
                // DestinationRegNum to null instead of taking them from the source. The copy
                // therefore starts with no identifier and no source or destination register. Only
                // the prefixed name, Mode, DestinationValue, OnTime, OffTime, TotalizerCount and
                // Flags carry over.
                newElement.DelayRuleID = null;
                newElement.Name="Copy of " + rule.Name;                              
                newElement.Mode = rule.Mode;
                newElement.SourceRegNum = null;
                newElement.DestinationRegNum = null;
                newElement.DestinationValue = rule.DestinationValue;
                newElement.OnTime = rule.OnTime;
                newElement.OffTime = rule.OffTime;
                newElement.TotalizerCount = rule.TotalizerCount;
                newElement.Flags = rule.Flags;
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }
        /// <summary>
        /// Moves the selected delay rule up; it needs an index of at least 1 and below Count.
        /// </summary>
        private void MoveUpSelectedDelayRule()
        {
            if ((DelayRuleSelectedIndex > 0) && (DelayRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.DelayRules.Count))
            {
                int tempIndex = DelayRuleSelectedIndex - 1;
                DelayRule rule = BaseVM.ConfigFile.ActionRuleFile.DelayRules[DelayRuleSelectedIndex - 1];
                BaseVM.ConfigFile.ActionRuleFile.DelayRules[DelayRuleSelectedIndex - 1] = BaseVM.ConfigFile.ActionRuleFile.DelayRules[DelayRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.DelayRules[DelayRuleSelectedIndex] = rule;
                DelayRuleSelectedIndex = tempIndex;
            }
        }
        /// <summary>
        /// Moves the selected delay rule down; it needs an index of at least 0 and below Count - 1.
        /// </summary>
        private void MoveDownSelectedDelayRule()
        {
            if ((DelayRuleSelectedIndex > -1) && (DelayRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.DelayRules.Count - 1))
            {
                int tempIndex = DelayRuleSelectedIndex + 1;
                DelayRule rule = BaseVM.ConfigFile.ActionRuleFile.DelayRules[DelayRuleSelectedIndex + 1];
                BaseVM.ConfigFile.ActionRuleFile.DelayRules[DelayRuleSelectedIndex + 1] = BaseVM.ConfigFile.ActionRuleFile.DelayRules[DelayRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.DelayRules[DelayRuleSelectedIndex] = rule;
                DelayRuleSelectedIndex = tempIndex;
            }
        }

        /// <summary>
        /// Selected index into ScalerRules, with the same setter behaviour as the other indices.
        /// </summary>
        public int ScalerRuleSelectedIndex
        {
            get { return _scalerRuleSelectedIndex; }
            set
            {
                _scalerRuleSelectedIndex = value;
                NotifyPropertyChanged("ScalerRuleSelectedIndex");
            }
        }
        /// <summary>
        /// Adds a default scaler within MAX_NUM_SCALER_RULES and refreshes only on success.
        /// </summary>
        private void AddNewScalerRuleAction()
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<ScalerRule>(BaseVM.ConfigFile.ActionRuleFile.ScalerRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_SCALER_RULES, null))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }
        /// <summary>
        /// Deletes the selected scaler after the range check, refreshing only when the delete
        /// returns true.
        /// </summary>
        private void DeleteSelectedScalerRuleAction()
        {
            if ((ScalerRuleSelectedIndex > -1) &&
                 (ScalerRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.ScalerRules.Count) &&
                 (DXMConfigUtilities.DeleteBusinessObject<ScalerRule>(BaseVM.ConfigFile.ActionRuleFile.ScalerRules, BaseVM.ConfigFile.ActionRuleFile.ScalerRules[ScalerRuleSelectedIndex])))
            {
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null); //updates the view
            }
        }
        /// <summary>
        /// Overload that clones the current scaler selection.
        /// </summary>
        private void CloneSelectedScalerRule()
        {
            CloneSelectedScalerRule(null);
        }
        /// <summary>
        /// Adds a scaler, then copies into Last from ruleToClone or the selected scaler, read after
        /// the add.
        /// </summary>
        private void CloneSelectedScalerRule(ScalerRule ruleToClone)
        {
            if (DXMConfigUtilities.ConstrainedAddNewElement<ScalerRule>(BaseVM.ConfigFile.ActionRuleFile.ScalerRules, BaseVM.ConfigFile.ActionRuleFile.MAX_NUM_SCALER_RULES, null))
            { 
                ScalerRule rule = ruleToClone ?? BaseVM.ConfigFile.ActionRuleFile.ScalerRules[ScalerRuleSelectedIndex];
                ScalerRule newElement = BaseVM.ConfigFile.ActionRuleFile.ScalerRules.Last<ScalerRule>();
                newElement.Name = "Copy of " + rule.Name;
                newElement.Mode = rule.Mode;
                // Unlike the delay-rule clone, the source and destination registers are copied
                // here, together with their min and max values. The copy therefore reads and
                // writes the same registers as its source.
                newElement.SourceRegNum = rule.SourceRegNum;
                newElement.SourceMinValue = rule.SourceMinValue;
                newElement.SourceMaxValue = rule.SourceMaxValue;
                newElement.DestinationRegNum = rule.DestinationRegNum;
                newElement.DestinationMinValue = rule.DestinationMinValue;
                newElement.DestinationMaxValue = rule.DestinationMaxValue;
                newElement.Flags = rule.Flags;
                BaseVM.ConfigFile.ActionRuleFile.OnFileChanged(null);
            }
        }
        /// <summary>
        /// Moves the selected scaler up, with the same guard and order as the other move-up
        /// actions.
        /// </summary>
        private void MoveUpSelectedScalerRule()
        {
            if ((ScalerRuleSelectedIndex > 0) && (ScalerRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.ScalerRules.Count))
            {
                int tempIndex = ScalerRuleSelectedIndex - 1;
                ScalerRule rule = BaseVM.ConfigFile.ActionRuleFile.ScalerRules[ScalerRuleSelectedIndex - 1];
                BaseVM.ConfigFile.ActionRuleFile.ScalerRules[ScalerRuleSelectedIndex - 1] = BaseVM.ConfigFile.ActionRuleFile.ScalerRules[ScalerRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.ScalerRules[ScalerRuleSelectedIndex] = rule;
                ScalerRuleSelectedIndex = tempIndex;
            }
        }
        /// <summary>
        /// Moves the selected scaler down; the last element fails the Count - 1 bound.
        /// </summary>
        private void MoveDownSelectedScalerRule()
        {
            if ((ScalerRuleSelectedIndex > -1) && (ScalerRuleSelectedIndex < BaseVM.ConfigFile.ActionRuleFile.ScalerRules.Count - 1))
            {
                int tempIndex = ScalerRuleSelectedIndex + 1;
                ScalerRule rule = BaseVM.ConfigFile.ActionRuleFile.ScalerRules[ScalerRuleSelectedIndex + 1];
                BaseVM.ConfigFile.ActionRuleFile.ScalerRules[ScalerRuleSelectedIndex + 1] = BaseVM.ConfigFile.ActionRuleFile.ScalerRules[ScalerRuleSelectedIndex];
                BaseVM.ConfigFile.ActionRuleFile.ScalerRules[ScalerRuleSelectedIndex] = rule;
                ScalerRuleSelectedIndex = tempIndex;
            }
        }
        #region Action Rule (Custom Logic Unified View)

        /// <summary>
        /// Selected index for the unified action-rule view. Like the per-list indices, it has no
        /// range check and notifies on every set.
        /// </summary>
        public int ActionRuleSelectedIndex
        {
            get { return _actionRuleSelectedIndex; }
            set
            {
                _actionRuleSelectedIndex = value;
                NotifyPropertyChanged("ActionRuleSelectedIndex");
            }
        }
        /// <summary>
        /// The rule type chosen for creation in the unified view. This setter only stores the value
        /// and announces the change.
        /// </summary>
        public ActionRuleType ActionRuleTypeToCreate
        {
            get { return _actionRuleTypeToCreate; }
            set
            {
                _actionRuleTypeToCreate = value;
                NotifyPropertyChanged("ActionRuleTypeToCreate");
            }
        }

        /// <summary>
        /// Builds the unified view's commands, each wrapping the method whose name matches the
        /// property without the Command suffix. ClearActionRuleSelectedIndex is called directly
        /// first, and the same method is also wrapped as a command.
        /// </summary>
        protected void SetupActionRulesUnifiedView()
        {

            ClearActionRuleSelectedIndex();
            AddNewActionRuleCommand = new ActionCommand(AddNewActionRule);
            DeleteSelectedActionRuleCommand = new ActionCommand(DeleteSelectedActionRule);
            CloneSelectedActionRuleCommand = new ActionCommand(CloneSelectedActionRule);
            ShowAllActionRulesCommand = new ActionCommand(ShowAllActionRules);
            HideAllActionRulesCommand = new ActionCommand(HideAllActionRules);
            ClearActionRuleSelectedIndexCommand = new ActionCommand(ClearActionRuleSelectedIndex);

        }

        /// <summary>
        /// The command properties are auto-properties with private setters and raise no change
        /// notification. A binding that reads them before SetupActionRulesUnifiedView runs sees
        /// null and is not told of the later assignment.
        /// </summary>
        public System.Windows.Input.ICommand AddNewActionRuleCommand { get; private set; }

        public System.Windows.Input.ICommand DeleteSelectedActionRuleCommand { get; private set; }        

        public System.Windows.Input.ICommand CloneSelectedActionRuleCommand { get; private set; }

        public System.Windows.Input.ICommand ShowAllActionRulesCommand { get; private set; }

        public System.Windows.Input.ICommand HideAllActionRulesCommand { get; private set; }

        public System.Windows.Input.ICommand ClearActionRuleSelectedIndexCommand { get; private set; }
        #endregion
    }
}
