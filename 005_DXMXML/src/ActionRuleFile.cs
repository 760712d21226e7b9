/*
 * Keeps the configuration's action rules in nine observable lists, one per kind, and moves them
 * between those lists and the schema objects. Loading clears the lists, then flattens each kind's
 * sections and builds rules up to that kind's cap, reporting skipped or refused rules through the
 * progress sink. Saving writes each kind back as a single section. Every list change goes through
 * CollectionChanged, which keeps fileChangedCollection in step with the rules in the lists, so one
 * FileChangedHandler hears both list edits and edits inside rules. The register file and the
 * copy-rule name list are static on the rule types, so they are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Ns = LiquidXmlObjects.NGGatewayConfigSchema.Ns;

namespace DXMXML
{
    /// <summary>
    /// The action rules of the configuration: copy, math/logic, threshold, trend, tracker, control, decoder, scaler and
    /// delay rules. In the file each kind is one section (copy, math_logic, threshold, trend, tracker, control, decoder,
    /// scaler, delay) holding one rule element per rule.
    /// </summary>
    public class ActionRuleFile : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        /// <summary>
        /// Receives load messages. The constructor sets it, then each load call replaces it with
        /// its own prog. A load called without prog therefore silences all reports, because every
        /// report uses ?.
        /// </summary>
        private IProgress<string> AddToAppWatcherAction;
        /// <summary>
        /// The handler now attached to every member of fileChangedCollection. It is kept so it can
        /// be detached when it is replaced or when a rule leaves a list.
        /// </summary>
        private EventHandler fileChangedHandler;
        /// <summary>
        /// This object plus each rule now in a list that implements IFileChanged. Because this
        /// object is a member, setting FileChangedHandler also subscribes to this file's own
        /// FileChanged event.
        /// </summary>
        private List<IFileChanged> fileChangedCollection;
        /// <summary>
        /// Read only by the constructor.
        /// </summary>
        private readonly bool isTemporary;

        /// <summary>
        /// Backing fields for the Show properties. SetAllActionRulesVisibility writes them directly
        /// so it can skip OnPropertyChanged, which would also raise FileChanged.
        /// </summary>
        private bool _showCopyRules;
        private bool _showMathLogicRules;
        private bool _showThresholdRules;
        private bool _showTrendRules;
        private bool _showTrackerRules;
        private bool _showControlRules;
        private bool _showDecoderRules;
        private bool _showScalerRules;
        private bool _showDelayRules;

        /// <summary>
        /// A temporary file (one built to check a file for another model) does not take over the copy rules list the
        /// copy rules check names against.
        /// </summary>
        public ActionRuleFile(ActionRuleConfig cfg, IProgress<string> prog, bool isTemporary)
        {
            AddToAppWatcherAction = prog;
            this.isTemporary = isTemporary;

            // The caps are copied once into get-only properties, so they stay fixed for this
            // object's life. Copy rules are capped by MaxPropagate, and MaxConstant is not read
            // here.
            MAX_NUM_COPY_OPS = cfg.MaxPropagate;
            MAX_NUM_MATHLOGIC_OPS = cfg.MaxMathLogic;
            MAX_NUM_THRESH_OPS = cfg.MaxThreshold;
            MAX_NUM_TRENDRULES = cfg.MaxTrendRules;
            MAX_NUM_TRACKERS = cfg.MaxTrackers;
            MAX_NUM_CONTROL_RULES = cfg.MaxControlRules;
            MAX_NUM_DECODER_RULES = cfg.MaxDecoderRules;
            MAX_NUM_SCALER_RULES = cfg.MaxScalerRules;
            MAX_NUM_DELAY_RULES = cfg.MaxDelayRules;

            // The lists are created once and never replaced. Clear empties them in place, so the
            // bindings and the CollectionChanged subscriptions made below stay valid.
            CopyRules = new ObservableCollection<CascadePresenter>();
            MathLogicRules = new ObservableCollection<CalculatePresenter>();
            ThresholdRules = new ObservableCollection<ThresholdPresenter>();
            TrendRules = new ObservableCollection<TrendRulePresenter>();
            TrackerRules = new ObservableCollection<Tracker>();
            ControlRules = new ObservableCollection<ControlGate>();
            DecoderRules = new ObservableCollection<DecoderPresenter>();
            ScalerRules = new ObservableCollection<ScalerRule>();
            DelayRules = new ObservableCollection<DelayRule>();

            // MainCollection is static, so each non-temporary file built overwrites it with its
            // own copy list. The file built last is the one the copy rules check names against.
            if (!isTemporary)
            {
                CascadePresenter.MainCollection = CopyRules;
            }

            // The handler starts as null, so nothing is attached until FileChangedHandler is set.
            fileChangedCollection = new List<IFileChanged>();
            fileChangedCollection.Add(this);
            fileChangedHandler = null;

            // Subscribing before any load means rules added by Load are hooked into change
            // tracking. Each Add also raises FileChanged through CollectionChanged.
            CopyRules.CollectionChanged += CollectionChanged;
            MathLogicRules.CollectionChanged += CollectionChanged;
            ThresholdRules.CollectionChanged += CollectionChanged;
            TrendRules.CollectionChanged += CollectionChanged;
            TrackerRules.CollectionChanged += CollectionChanged;
            ControlRules.CollectionChanged += CollectionChanged;
            DecoderRules.CollectionChanged += CollectionChanged;
            ScalerRules.CollectionChanged += CollectionChanged;
            DelayRules.CollectionChanged += CollectionChanged;

            // Every kind starts visible. This call raises PropertyChanged only, not FileChanged.
            SetAllActionRulesVisibility(true);
        }

        #region Limits
        /// <summary>
        /// Load stops adding rules of a kind once its list reaches this count. Adding and saving do
        /// not check these caps.
        /// </summary>
        public int MAX_NUM_COPY_OPS { get; }
        public int MAX_NUM_MATHLOGIC_OPS { get; }
        public int MAX_NUM_THRESH_OPS { get; }
        public int MAX_NUM_TRENDRULES { get; }
        public int MAX_NUM_TRACKERS { get; }
        public int MAX_NUM_CONTROL_RULES { get; }
        public int MAX_NUM_DECODER_RULES { get; }
        public int MAX_NUM_SCALER_RULES { get; }
        public int MAX_NUM_DELAY_RULES { get; }
        #endregion

        #region Rules
        public ObservableCollection<CascadePresenter> CopyRules { get; }
        public ObservableCollection<CalculatePresenter> MathLogicRules { get; }
        public ObservableCollection<ThresholdPresenter> ThresholdRules { get; }
        public ObservableCollection<TrendRulePresenter> TrendRules { get; }
        public ObservableCollection<Tracker> TrackerRules { get; }
        public ObservableCollection<ControlGate> ControlRules { get; }
        public ObservableCollection<DecoderPresenter> DecoderRules { get; }
        public ObservableCollection<ScalerRule> ScalerRules { get; }
        public ObservableCollection<DelayRule> DelayRules { get; }

        /// <summary>
        /// Every rule of every kind.
        /// </summary>
        public IEnumerable<UsesDataStoreBase> AllActionRules =>
            CopyRules.Cast<UsesDataStoreBase>().Concat(MathLogicRules).Concat(ThresholdRules).Concat(TrendRules).Concat(TrackerRules)
                .Concat(ControlRules).Concat(DecoderRules).Concat(ScalerRules).Concat(DelayRules);

        /// <summary>
        /// The register file every rule checks its registers against.
        /// </summary>
        public RegisterFile RegFile
        {
            // The getter reads Threshold's value, and the setter writes the same value to all nine
            // rule types. Because these are type-level values, setting them here changes them for
            // the rules of every ActionRuleFile.
            get { return Threshold.RegFile; }
            set
            {
                Threshold.RegFile = value;
                Cascade.RegFile = value;
                Calculate.RegFile = value;
                TrendRule.RegFile = value;
                Tracker.RegFile = value;
                ControlGate.RegFile = value;
                Decoder.RegFile = value;
                ScalerRule.RegFile = value;
                DelayRule.RegFile = value;
            }
        }
        #endregion

        #region Visibility
        /// <summary>
        /// Each setter goes through OnPropertyChanged, so changing a single kind's visibility also
        /// raises FileChanged. SetAllActionRulesVisibility does not.
        /// </summary>
        public bool ShowCopyRules { get => _showCopyRules; set { _showCopyRules = value; OnPropertyChanged(); } }
        public bool ShowMathLogicRules { get => _showMathLogicRules; set { _showMathLogicRules = value; OnPropertyChanged(); } }
        public bool ShowThresholdRules { get => _showThresholdRules; set { _showThresholdRules = value; OnPropertyChanged(); } }
        public bool ShowTrendRules { get => _showTrendRules; set { _showTrendRules = value; OnPropertyChanged(); } }
        public bool ShowTrackerRules { get => _showTrackerRules; set { _showTrackerRules = value; OnPropertyChanged(); } }
        public bool ShowControlRules { get => _showControlRules; set { _showControlRules = value; OnPropertyChanged(); } }
        public bool ShowDecoderRules { get => _showDecoderRules; set { _showDecoderRules = value; OnPropertyChanged(); } }
        public bool ShowScalerRules { get => _showScalerRules; set { _showScalerRules = value; OnPropertyChanged(); } }
        public bool ShowDelayRules { get => _showDelayRules; set { _showDelayRules = value; OnPropertyChanged(); } }

        /// <summary>
        /// Shows or hides the rule lists of every kind. Visibility is a view setting: it does not mark the file changed.
        /// </summary>
        public void SetAllActionRulesVisibility(bool visible)
        {
            // The fields are written directly and PropertyChanged is raised by name, so bindings
            // refresh without the file being marked changed.
            _showCopyRules = _showMathLogicRules = _showThresholdRules = _showTrendRules = _showTrackerRules = visible;
            _showControlRules = _showDecoderRules = _showScalerRules = _showDelayRules = visible;
            foreach (var name in new[] { nameof(ShowCopyRules), nameof(ShowMathLogicRules), nameof(ShowThresholdRules), nameof(ShowTrendRules), nameof(ShowTrackerRules),
                                         nameof(ShowControlRules), nameof(ShowDecoderRules), nameof(ShowScalerRules), nameof(ShowDelayRules) })
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// Swaps the handler on every tracked object: the old one is detached, then the new one is
        /// attached. Setting the same handler twice leaves one subscription, not two. Setting null
        /// detaches everywhere.
        /// </summary>
        public EventHandler FileChangedHandler
        {
            get { return fileChangedHandler; }
            set
            {
                foreach (IFileChanged filechangedevent in fileChangedCollection)
                {
                    if (fileChangedHandler != null)
                    {
                        filechangedevent.FileChanged -= fileChangedHandler;
                    }
                    if (value != null)
                    {
                        filechangedevent.FileChanged += value;
                    }
                }
                fileChangedHandler = value;
            }
        }

        /// <summary>
        /// Each list is released before it is cleared, because Clear raises a Reset whose OldItems
        /// is null, and CollectionChanged would then detach nothing. Each Clear still raises
        /// FileChanged, once per kind.
        /// </summary>
        public void Clear()
        {
            Release(CopyRules);
            CopyRules.Clear();
            Release(MathLogicRules);
            MathLogicRules.Clear();
            Release(ThresholdRules);
            ThresholdRules.Clear();
            Release(TrendRules);
            TrendRules.Clear();
            Release(TrackerRules);
            TrackerRules.Clear();
            Release(ControlRules);
            ControlRules.Clear();
            Release(DecoderRules);
            DecoderRules.Clear();
            Release(ScalerRules);
            ScalerRules.Clear();
            Release(DelayRules);
            DelayRules.Clear();
        }

        #region Load
        /// <summary>
        /// A null schema returns false and leaves the rules untouched. Otherwise all rules are
        /// replaced, and the result is true even when some rules were skipped. SelectMany merges
        /// all sections of one kind, so the cap applies to their combined rules.
        /// </summary>
        public bool LoadElementsFromNewSchema(Ns.ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {
            if (xmlSchema == null)
                return false;
            AddToAppWatcherAction = prog;
            Clear();

            Load(xmlSchema.Copies.SelectMany(x => x.Rules), CopyRules, MAX_NUM_COPY_OPS, "copy", r =>
            {
                var rule = new CascadePresenter();
                rule.Name = r.Name;
                rule.SourceReg = r.Src;
                rule.DestReg = r.Dest;
                rule.LastReg = r.Last;
                return rule;
            });

            Load(xmlSchema.Math_Logics.SelectMany(x => x.Rules), MathLogicRules, MAX_NUM_MATHLOGIC_OPS, "math/logic", r =>
            {
                var rule = new CalculatePresenter();
                rule.Name = r.Name;
                rule.OpCode = r.Op;
                rule.ResultRegister = r.Result;
                rule.FirstRegister = r.First;
                // The second register is set while the rule is in And state; Through then takes it over as the end of the range.
                rule.NextRegister = r.Second;
                // Any nonzero Thru selects Through. For example, 2 gives Through and 0 gives And.
                rule.RuleState = r.Thru != 0 ? Calculate.AndThrough.Through : Calculate.AndThrough.And;
                return rule;
            });

            Load(xmlSchema.Thresholds.SelectMany(x => x.Rules), ThresholdRules, MAX_NUM_THRESH_OPS, "threshold", r =>
            {
                var rule = new ThresholdPresenter();
                rule.Name = r.Name;
                rule.Test = r.Test;
                rule.TestReg = r.Testreg;
                rule.CondReg = r.Condreg;
                // Any nonzero Cond compares against CondReg. Zero compares against CondVal.
                rule.TestCondition = r.Cond != 0 ? Threshold.CondState.Register : Threshold.CondState.Value;
                rule.CondVal = r.Condval;
                rule.Hyst = r.Hyst;
                // A result register of 0 means the rule drives no result.
                rule.UseResult = r.Result != 0;
                // A zero result leaves ResultReg at the presenter's own default.
                if (r.Result != 0)
                {
                    rule.ResultReg = r.Result;
                }
                rule.TrueReg = r.Truereg;
                rule.TrueState = (Threshold.TFState)r.Truestate;
                rule.TrueVal = r.Trueval;
                rule.UseFalseCase = r.Usefalse != 0;
                rule.FalseReg = r.Falsereg;
                rule.FalseState = (Threshold.TFState)r.Falsestate;
                rule.FalseVal = r.Falseval;
                rule.OnTimeReg = r.Ontimereg;
                // A missing or unparseable time becomes zero instead of failing the rule.
                rule.OnTimeSpan = ParseTime(r.Ontime);
                rule.OffTimeSpan = ParseTime(r.Offtime);
                rule.Email = r.Email;
                ((Threshold)rule).Erep = r.Erep ?? string.Empty;
                rule.LogFile = r.Log;
                return rule;
            });

            Load(xmlSchema.Trends.SelectMany(x => x.Rules), TrendRules, MAX_NUM_TRENDRULES, "trend", r =>
            {
                var rule = new TrendRulePresenter();
                rule.Name = r.Name;
                rule.Track = r.Track;
                rule.FilterEnum = (TrendRule.Filter)r.Filter;
                // Records whether the file had the attribute, so saving can leave it out again.
                // FilterReg becomes 0 when it is absent.
                rule.FilterRegAttributePresent = r.Filterreg.HasValue;
                rule.FilterReg = r.Filterreg.GetValueOrDefault();
                rule.SwitchReg = r.Switchreg;
                rule.Avg = r.Avg;
                rule.Min = r.Min;
                rule.Max = r.Max;
                rule.Slice = r.Slice;
                rule.Reset = r.Reset;
                rule.Period = r.Period;
                return rule;
            });

            Load(xmlSchema.Trackers.SelectMany(x => x.Rules), TrackerRules, MAX_NUM_TRACKERS, "tracker", r =>
            {
                var rule = new Tracker();
                rule.Name = r.Name;
                rule.TrackRegister = r.Track;
                rule.ResultRegister = r.Result;
                rule.Mode = (Tracker.CountingMode)r.Mode;
                rule.Flags = (Tracker.TrackerFlags)r.Flags;
                return rule;
            });

            Load(xmlSchema.Controls.SelectMany(x => x.Rules), ControlRules, MAX_NUM_CONTROL_RULES, "control", r =>
            {
                var rule = new ControlGate();
                rule.Name = r.Name;
                rule.Mode = (ControlGate.Gate)r.Mode;
                rule.Input1 = r.Input1;
                rule.Input2 = r.Input2;
                rule.Q = r.Q;
                rule.QN = r.Qn;
                rule.Clock = r.Clock;
                rule.Enable = r.Enable;
                rule.Flag = (ControlGate.Modifiers)r.Flags;
                return rule;
            });

            Load(xmlSchema.Decoders.SelectMany(x => x.Rules), DecoderRules, MAX_NUM_DECODER_RULES, "decoder", r =>
            {
                var rule = new DecoderPresenter();
                rule.Name = r.Name;
                rule.SourceRegister = r.Src;
                rule.DestinationRegister = r.Dest;
                rule.Mode = r.Mode;
                rule.Flags = r.Flags;
                rule.Shift = r.Shift;
                // The mask sets the bit count and starting bit it implies; the file's own values follow.
                rule.Mask = r.Mask;
                rule.BitCount = r.Bits;
                rule.SourceStartingBit = r.Srcbit;
                rule.DestinationStartingBit = r.Destbit;
                return rule;
            });

            Load(xmlSchema.Scalers.SelectMany(x => x.Rules), ScalerRules, MAX_NUM_SCALER_RULES, "scaler", r =>
            {
                var rule = new ScalerRule();
                rule.Name = r.Name;
                rule.Mode = (ScalerRule.ScalerRuleMode)r.Mode;
                rule.SourceRegNum = r.Src;
                rule.SourceMinValue = r.Srcmin;
                rule.SourceMaxValue = r.Srcmax;
                rule.DestinationRegNum = r.Dest;
                rule.DestinationMinValue = r.Destmin;
                rule.DestinationMaxValue = r.Destmax;
                rule.Flags = (ScalerRule.ScalerRuleFlags)r.Flags;
                return rule;
            });

            Load(xmlSchema.Delays.SelectMany(x => x.Rules), DelayRules, MAX_NUM_DELAY_RULES, "delay", r =>
            {
                var rule = new DelayRule();
                // Delay rules are the only kind that loads an ID from the file.
                rule.DelayRuleID = r.Id;
                rule.Name = r.Name;
                rule.Mode = (DelayRule.DelayRuleMode)r.Mode;
                rule.SourceRegNum = r.Src;
                rule.DestinationRegNum = r.Dest;
                rule.DestinationValue = r.Destval;
                rule.OnTime = r.On;
                rule.OffTime = r.Off;
                rule.TotalizerCount = r.Count;
                rule.Flags = (DelayRule.DelayRuleFlags)r.Flags;
                return rule;
            });

            return true;
        }

        /// <summary>
        /// The older file format has no action rule sections: the rules start empty.
        /// </summary>
        public bool LoadElementsFromOldSchema(LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {
            // Returns false for a null schema. Otherwise the lists are emptied and the result is
            // true. The prog is stored, but nothing is reported.
            if (xmlSchema == null)
                return false;
            AddToAppWatcherAction = prog;
            Clear();
            return true;
        }

        /// <summary>
        /// Builds a rule from each element, up to max rules. A rule whose values are refused is skipped and reported.
        /// </summary>
        private void Load<TElm, TRule>(IEnumerable<TElm> elements, ObservableCollection<TRule> rules, int max, string kind, Func<TElm, TRule> build)
        {
            // index counts the elements seen, starting at 1, and appears in the skip messages. The
            // cap is checked against rules.Count, so refused elements do not use up slots. For
            // example, with max 3 and five valid elements, three are added, the fourth triggers
            // the cap message and the loop stops, and the summary reads "Loaded 3 copy rules".
            // With a max of 0 or less, the first element hits the cap at once.
            int index = 0;
            foreach (var element in elements)
            {
                index++;
                if (rules.Count >= max)
                {
                    AddToAppWatcherAction?.Report(String.Format("\tOnly {0} {1} rules are allowed; the rest are skipped", max, kind));
                    break;
                }
                try
                {
                    // Any exception from build or from the rule's setters skips only this element.
                    // For example, if element 2 throws, the report is "copy rule 2 skipped:"
                    // followed by the message.
                    rules.Add(build(element));
                }
                catch (Exception e)
                {
                    AddToAppWatcherAction?.Report(String.Format("\t{0} rule {1} skipped: {2}", kind, index, e.Message));
                }
            }
            // A section with no rule elements reports nothing at all.
            if (index > 0)
            {
                AddToAppWatcherAction?.Report(String.Format("Loaded {0} {1} rules", rules.Count, kind));
            }
        }

        /// <summary>
        /// Uses the invariant culture, so "01:30:00" parses the same under every user culture. A
        /// null or badly formed text gives TimeSpan.Zero.
        /// </summary>
        private static TimeSpan ParseTime(string text)
        {
            return TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out TimeSpan t) ? t : TimeSpan.Zero;
        }
        #endregion

        #region Save
        /// <summary>
        /// Each kind's existing sections are removed and replaced by exactly one section holding
        /// every rule, even when the list is empty. A file loaded with several sections of one kind
        /// is therefore saved with one. Always returns true.
        /// </summary>
        public bool AddElementsToSchema(Ns.ConfigurationElm xmlSchema)
        {
            xmlSchema.Copies.Clear();
            xmlSchema.Copies.Add(new Ns.ConfigurationElm.CopyElm()
            {
                Rules = CopyRules.Select(x => new Ns.ConfigurationElm.CopyElm.RuleElm()
                {
                    Name = x.Name, Src = x.SourceReg, Dest = x.DestReg, Last = x.LastReg
                }).ToList()
            });

            xmlSchema.Math_Logics.Clear();
            // Second is written from SecondRegister, while loading fills NextRegister. Through is
            // written as 1 and And as 0.
            xmlSchema.Math_Logics.Add(new Ns.ConfigurationElm.Math_LogicElm()
            {
                Rules = MathLogicRules.Select(x => new Ns.ConfigurationElm.Math_LogicElm.RuleElm()
                {
                    Name = x.Name, Op = x.OpCode, Result = x.ResultRegister, First = x.FirstRegister, Second = x.SecondRegister,
                    Thru = (byte)(x.RuleState == Calculate.AndThrough.Through ? 1 : 0)
                }).ToList()
            });

            // Times are written in the invariant "c" form, for example "01:30:00", which ParseTime
            // reads back.
            xmlSchema.Thresholds.Clear();
            xmlSchema.Thresholds.Add(new Ns.ConfigurationElm.ThresholdElm()
            {
                Rules = ThresholdRules.Select(x => new Ns.ConfigurationElm.ThresholdElm.RuleElm()
                {
                    Name = x.Name,
                    Test = ((Threshold)x).Test,
                    Testreg = x.TestReg,
                    Cond = (byte)(x.TestCondition == Threshold.CondState.Register ? 1 : 0),
                    Condval = x.CondVal,
                    Condreg = ((Threshold)x).CondReg,
                    Hyst = x.Hyst,
                    Result = x.ResultReg,
                    Usefalse = (byte)(x.UseFalseCase ? 1 : 0),
                    Truestate = (byte)x.TrueState,
                    Trueval = x.TrueVal,
                    Truereg = ((Threshold)x).TrueReg,
                    Falsestate = (byte)x.FalseState,
                    Falseval = x.FalseVal,
                    Falsereg = ((Threshold)x).FalseReg,
                    Ontimereg = x.OnTimeReg,
                    Ontime = x.OnTimeSpan.ToString("c", CultureInfo.InvariantCulture),
                    Offtime = x.OffTimeSpan.ToString("c", CultureInfo.InvariantCulture),
                    Email = x.Email,
                    Erep = ((Threshold)x).Erep,
                    Log = x.LogFile
                }).ToList()
            });

            // Filterreg is written when the attribute was present on load or when the register is
            // nonzero. For example, an absent attribute with FilterReg 0 stays absent, while
            // setting FilterReg to 5 writes 5.
            xmlSchema.Trends.Clear();
            xmlSchema.Trends.Add(new Ns.ConfigurationElm.TrendElm()
            {
                Rules = TrendRules.Select(x => new Ns.ConfigurationElm.TrendElm.RuleElm()
                {
                    Name = x.Name, Track = x.Track, Filter = (int)x.FilterEnum,
                    Filterreg = x.FilterRegAttributePresent || x.FilterReg != 0 ? x.FilterReg : null,
                    Switchreg = x.SwitchReg, Avg = x.Avg, Min = x.Min, Max = x.Max, Slice = x.Slice, Reset = x.Reset, Period = x.Period
                }).ToList()
            });

            // Enum values are written as their underlying numbers, which the load casts turn back
            // into the same enums.
            xmlSchema.Trackers.Clear();
            xmlSchema.Trackers.Add(new Ns.ConfigurationElm.TrackerElm()
            {
                Rules = TrackerRules.Select(x => new Ns.ConfigurationElm.TrackerElm.RuleElm()
                {
                    Name = x.Name, Track = x.TrackRegister, Result = x.ResultRegister, Mode = (int)x.Mode, Flags = (uint)x.Flags
                }).ToList()
            });

            xmlSchema.Controls.Clear();
            xmlSchema.Controls.Add(new Ns.ConfigurationElm.ControlElm()
            {
                Rules = ControlRules.Select(x => new Ns.ConfigurationElm.ControlElm.RuleElm()
                {
                    Name = x.Name, Mode = (int)x.Mode, Input1 = x.Input1, Input2 = x.Input2, Q = x.Q, Qn = x.QN, Clock = x.Clock, Enable = x.Enable,
                    Flags = (uint)x.Flag
                }).ToList()
            });

            xmlSchema.Decoders.Clear();
            xmlSchema.Decoders.Add(new Ns.ConfigurationElm.DecoderElm()
            {
                Rules = DecoderRules.Select(x => new Ns.ConfigurationElm.DecoderElm.RuleElm()
                {
                    Name = x.Name, Src = x.SourceRegister, Dest = x.DestinationRegister, Mode = x.Mode, Flags = x.Flags, Shift = x.Shift, Mask = x.Mask,
                    Bits = x.BitCount, Srcbit = x.SourceStartingBit, Destbit = x.DestinationStartingBit
                }).ToList()
            });

            xmlSchema.Scalers.Clear();
            xmlSchema.Scalers.Add(new Ns.ConfigurationElm.ScalerElm()
            {
                Rules = ScalerRules.Select(x => new Ns.ConfigurationElm.ScalerElm.RuleElm()
                {
                    Name = x.Name, Mode = (ushort)x.Mode, Src = x.SourceRegNum, Srcmin = x.SourceMinValue, Srcmax = x.SourceMaxValue,
                    Dest = x.DestinationRegNum, Destmin = x.DestinationMinValue, Destmax = x.DestinationMaxValue, Flags = (ushort)x.Flags
                }).ToList()
            });

            // Delay rules save their ID, matching the load.
            xmlSchema.Delays.Clear();
            xmlSchema.Delays.Add(new Ns.ConfigurationElm.DelayElm()
            {
                Rules = DelayRules.Select(x => new Ns.ConfigurationElm.DelayElm.RuleElm()
                {
                    Id = x.DelayRuleID, Name = x.Name, Mode = (ushort)x.Mode, Src = x.SourceRegNum, Dest = x.DestinationRegNum,
                    Destval = x.DestinationValue, On = x.OnTime, Off = x.OffTime, Count = x.TotalizerCount, Flags = (ushort)x.Flags
                }).ToList()
            });

            return true;
        }
        #endregion

        /// <summary>
        /// A cleared collection reports no removed items, so its items leave change tracking here first.
        /// </summary>
        private void Release(System.Collections.IEnumerable items)
        {
            // Takes a non-generic IEnumerable so one method serves all nine lists. Rules that do
            // not implement IFileChanged were never tracked, so OfType passes them by.
            foreach (var item in items.OfType<IFileChanged>())
            {
                fileChangedCollection.Remove(item);
                if (fileChangedHandler != null)
                {
                    item.FileChanged -= fileChangedHandler;
                }
            }
        }

        /// <summary>
        /// Keeps fileChangedCollection and the handler subscriptions in step with the lists. New
        /// items are added and attached. For Remove and Replace, the old items are dropped and
        /// detached.
        /// </summary>
        private void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<IFileChanged>())
                {
                    fileChangedCollection.Add(item);
                    if (fileChangedHandler != null)
                    {
                        item.FileChanged += fileChangedHandler;
                    }
                }
            }
            if (e.OldItems != null && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                foreach (var item in e.OldItems.OfType<IFileChanged>())
                {
                    fileChangedCollection.Remove(item);
                    if (fileChangedHandler != null)
                    {
                        item.FileChanged -= fileChangedHandler;
                    }
                }
            }
            // Every list change, including the Reset from Clear, raises this file's FileChanged
            // once.
            OnFileChanged(null);
        }

        #region IMinFirmwareVersion
        /// <summary>
        /// The rule needing the newest firmware, or null when no rule reports a version. It is
        /// worked out again on each read, so each of the four properties below sorts the rules
        /// anew. On a tie, the stable sort keeps the first match in AllActionRules order, which
        /// runs from copy rules through delay rules.
        /// </summary>
        private IMinFirmwareVersion Highest =>
            AllActionRules.OfType<IMinFirmwareVersion>().OrderByDescending(x => x.MinFirmwareVersion).FirstOrDefault();

        /// <summary>
        /// With no version-reporting rules, the file needs 1.0.0.
        /// </summary>
        public Version MinFirmwareVersion => Highest?.MinFirmwareVersion ?? new Version("1.0.0");

        public FirmwareNotification.Reason SourceOfConcern => Highest?.SourceOfConcern ?? FirmwareNotification.Reason.Value;

        public List<string> Verbiage => Highest?.Verbiage ?? new List<string>() { "Action rules supported since 1.0" };

        /// <summary>
        /// With no rule to restrict it, every DXMPrefix value is listed, so every part number
        /// counts as compatible.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility =>
            Highest?.FWPartNumberCompatibility ?? ((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix))).ToList();
        #endregion

        #region INotifyPropertyChanged, IFileChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler FileChanged;

        /// <summary>
        /// The property name comes from CallerMemberName. Every call also raises FileChanged.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }

        /// <summary>
        /// Because this object is in fileChangedCollection, FileChangedHandler receives these
        /// events. Calls made inside this class pass null as the event arguments.
        /// </summary>
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        #endregion
    }
}
