/*
 * Keeps the scheduler's weekly events, one-time events, holidays and scheduler control, loads them
 * from the scheduler XML sections or from a newer-format configuration object, and writes them
 * back. Every load goes through LoadSections, which clears everything and then adds holidays, the
 * control, weekly events and one-time events, each list cut at its limit. Change tracking runs
 * through CollectionChanged and Release: each item that raises FileChanged is wired to
 * ScheduleChanged, which sets IsChanged, and to the outside FileChangedHandler, while
 * fileChangedCollection lists those sources so the handler can be swapped later. Reading
 * XElementScheduledEventsOnly resets IsChanged, so producing the XML counts as saving. The
 * reported firmware requirement is the highest among the items, and the control counts only when
 * it is in use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace DXMXML
{
    /// <summary>
    /// The scheduler part of the configuration: weekly events with the scheduler control, one-time events and holidays.
    /// In the file they are the sections sched_event (ctrl and event elements), sched_command (cmd elements) and
    /// sched_holiday (day elements); each event class reads and writes its own element.
    /// </summary>
    public class ScheduleFile : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        public const int MAX_NUM_HOLIDAYS = 20;

        private const string EventsElement = "sched_event";
        private const string CommandsElement = "sched_command";
        private const string HolidaysElement = "sched_holiday";

        /// <summary>
        /// Receives the messages about skipped entries; each load method replaces it with its own
        /// progress argument.
        /// </summary>
        private IProgress<string> AddToAppWatcherAction;
        private EventHandler fileChangedHandler;
        /// <summary>
        /// Every source that the outside handler is attached to: this object, the control, and each
        /// tracked item in the three collections.
        /// </summary>
        private List<IFileChanged> fileChangedCollection;

        public ScheduleFile(int maxWeekly, int maxOneTime, IProgress<string> p = null)
        {
            AddToAppWatcherAction = p;
            MAX_NUM_WEEKLY = maxWeekly;
            MAX_NUM_ONETIME = maxOneTime;

            WeeklyEvents = new ObservableCollection<WeeklyEventPresenter>();
            OneTimeEvents = new ObservableCollection<OneTimeEventPresenter>();
            Holidays = new ObservableCollection<Holiday>();
            SchedulerControl = new ScheduleControl();
            // The weekly events resolve their holiday exclusions against this list.
            WeeklyEventPresenter.Holidays = Holidays;

            fileChangedCollection = new List<IFileChanged>();
            fileChangedCollection.Add(this);
            fileChangedCollection.Add(SchedulerControl);
            fileChangedHandler = null;

            // Adding an item hooks its FileChanged, and removing one unhooks it, so any edit
            // inside an item marks the scheduler changed.
            WeeklyEvents.CollectionChanged += CollectionChanged;
            OneTimeEvents.CollectionChanged += CollectionChanged;
            Holidays.CollectionChanged += CollectionChanged;
            // The scheduler's own status follows every change, whether or not the main file tracks it.
            FileChanged += ScheduleChanged;
            SchedulerControl.FileChanged += ScheduleChanged;
            // Set last, so that nothing raised during construction leaves the scheduler marked as
            // changed.
            IsChanged = FileStatus.Unchanged;
        }

        public int MAX_NUM_WEEKLY { get; }
        public int MAX_NUM_ONETIME { get; }

        public ObservableCollection<WeeklyEventPresenter> WeeklyEvents { get; }
        public ObservableCollection<OneTimeEventPresenter> OneTimeEvents { get; }
        public ObservableCollection<Holiday> Holidays { get; }
        public ScheduleControl SchedulerControl { get; }

        /// <summary>
        /// Changed after any edit of the scheduler since it was last loaded or saved.
        /// </summary>
        public FileStatus IsChanged { get; private set; }

        /// <summary>
        /// The setter detaches the old handler from every tracked source before attaching the new
        /// one, so setting the same handler twice still leaves a single subscription; null only
        /// detaches.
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
        /// Adds a holiday with the lowest free index. False when all MAX_NUM_HOLIDAYS indexes are taken.
        /// </summary>
        public bool AddHoliday()
        {
            // FirstOrDefault gives 0 when all of 1..20 are taken, and 0 is never a valid index;
            // with 1, 2 and 4 taken, the result is 3.
            int index = Enumerable.Range(1, MAX_NUM_HOLIDAYS).FirstOrDefault(i => !Holidays.Any(h => h.Index == i));
            if (index == 0)
            {
                return false;
            }
            Holidays.Add(new Holiday() { Index = index });
            return true;
        }

        public void DeleteHoliday(Holiday holiday)
        {
            if (holiday != null)
            {
                Holidays.Remove(holiday);
            }
        }

        public void Clear()
        {
            // Clear raises a Reset that lists no old items, so each collection is released before
            // it is cleared; otherwise its items would keep marking the scheduler changed.
            Release(WeeklyEvents);
            WeeklyEvents.Clear();
            Release(OneTimeEvents);
            OneTimeEvents.Clear();
            Release(Holidays);
            Holidays.Clear();
            SchedulerControl.Clear();
        }

        /// <summary>
        /// The three scheduler sections as the file holds them.
        /// </summary>
        public IEnumerable<XElement> XElementScheduledEventsOnly
        {
            get
            {
                // Inside sched_event the control element comes first, then the weekly events in
                // list order.
                var events = new XElement(EventsElement, SchedulerControl.XElementScheduleControl);
                events.Add(WeeklyEvents.Select(x => x.XElementWeeklyEventPresenter));
                var commands = new XElement(CommandsElement, OneTimeEvents.Select(x => x.XElementOneTimeEventPresenter));
                // Holidays are written in HolidayComparer order; the weekly and one-time events
                // keep their list order.
                var holidays = new XElement(HolidaysElement, Holidays.OrderBy(x => x, new HolidayComparer()).Select(x => x.XElementHoliday));
                // Any read of this property marks the scheduler unchanged, including the read made
                // by AddElementsToSchema.
                IsChanged = FileStatus.Unchanged;
                return new[] { events, commands, holidays };
            }
        }

        /// <summary>
        /// Replaces the scheduler with the sections found under root. Returns how many scheduler elements were read;
        /// with none found nothing is changed.
        /// </summary>
        public int ExtractScheduledElementsOnly(XElement root)
        {
            if (root == null)
            {
                return 0;
            }
            // Every section with these names directly under root is taken, so repeated sections
            // are merged.
            var events = root.Elements(EventsElement).ToList();
            var commands = root.Elements(CommandsElement).ToList();
            var holidays = root.Elements(HolidaysElement).ToList();
            // Only child elements are counted: 1 ctrl and 3 events, 2 cmds and no days give 6.
            // Root that holds only empty sections gives 0 and leaves the current scheduler as it
            // is.
            int found = events.Elements().Count() + commands.Elements().Count() + holidays.Elements().Count();
            if (found > 0)
            {
                LoadSections(events, commands, holidays);
            }
            return found;
        }

        private void LoadSections(IEnumerable<XElement> events, IEnumerable<XElement> commands, IEnumerable<XElement> holidays)
        {
            // Clear triggers change events; IsChanged is reset at the end of this method.
            Clear();

            // Holidays first: the weekly events' exclusions refer to them.
            foreach (var element in holidays.Elements())
            {
                var holiday = new Holiday(element);
                // A holiday is kept only if its index is between 1 and 20 and not yet used, so
                // with two holidays of index 5, the first is kept and the second is reported.
                if (holiday.Index > 0 && holiday.Index <= MAX_NUM_HOLIDAYS && !Holidays.Any(h => h.Index == holiday.Index))
                {
                    Holidays.Add(holiday);
                }
                else
                {
                    AddToAppWatcherAction?.Report("\tHoliday skipped: " + element.ToString(SaveOptions.DisableFormatting));
                }
            }

            if (events.Any(x => x.Element("ctrl") != null))
            {
                // All sched_event sections that hold a ctrl are handed to the control together.
                SchedulerControl.XElementScheduleControl = events.Where(x => x.Element("ctrl") != null);
            }
            // Only event children are read here, so ctrl does not count against the limit; with a
            // limit of 10 and 12 events, the first 10 are kept and one message is reported.
            foreach (var element in events.Elements("event"))
            {
                if (WeeklyEvents.Count >= MAX_NUM_WEEKLY)
                {
                    AddToAppWatcherAction?.Report(String.Format("\tOnly {0} weekly events are allowed; the rest are skipped", MAX_NUM_WEEKLY));
                    break;
                }
                WeeklyEvents.Add(new WeeklyEventPresenter(element));
            }

            // Every child of sched_command is read as a one-time event, whatever its name.
            foreach (var element in commands.Elements())
            {
                if (OneTimeEvents.Count >= MAX_NUM_ONETIME)
                {
                    AddToAppWatcherAction?.Report(String.Format("\tOnly {0} one-time events are allowed; the rest are skipped", MAX_NUM_ONETIME));
                    break;
                }
                OneTimeEvents.Add(new OneTimeEventPresenter(element));
            }
            // The additions above raised Changed through CollectionChanged, so a fresh load is
            // marked unchanged only here.
            IsChanged = FileStatus.Unchanged;
        }

        public bool LoadElementsFromNewSchema(LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {
            if (xmlSchema == null)
                return false;
            // Becomes the sink for later messages too; null silences them.
            AddToAppWatcherAction = prog;

            // Each section's items are wrapped back into a section element so that the same
            // LoadSections path applies; unlike ExtractScheduledElementsOnly, this clears the
            // scheduler even when all sections are empty.
            LoadSections(xmlSchema.Sched_Events.Select(x => new XElement(EventsElement, x.Items)),
                         xmlSchema.Sched_Commands.Select(x => new XElement(CommandsElement, x.Items)),
                         xmlSchema.Sched_Holidays.Select(x => new XElement(HolidaysElement, x.Items)));
            prog?.Report(String.Format("Loaded {0} weekly events, {1} one-time events and {2} holidays", WeeklyEvents.Count, OneTimeEvents.Count, Holidays.Count));
            return true;
        }

        /// <summary>
        /// The older file format has no scheduler sections: the scheduler starts empty.
        /// </summary>
        public bool LoadElementsFromOldSchema(LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {
            if (xmlSchema == null)
                return false;
            AddToAppWatcherAction = prog;
            // The old format gives nothing to load, so the scheduler is emptied and marked
            // unchanged.
            Clear();
            IsChanged = FileStatus.Unchanged;
            return true;
        }

        public bool AddElementsToSchema(LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm xmlSchema)
        {
            // The sections come back as events, commands and holidays, at indexes 0, 1 and 2; the
            // read also resets IsChanged.
            var sections = XElementScheduledEventsOnly.ToList();
            // The lists are cleared first, so the object ends up holding exactly one section of
            // each kind.
            xmlSchema.Sched_Events.Clear();
            xmlSchema.Sched_Commands.Clear();
            xmlSchema.Sched_Holidays.Clear();
            xmlSchema.Sched_Events.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Sched_EventElm() { Items = sections[0].Elements().ToList() });
            xmlSchema.Sched_Commands.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Sched_CommandElm() { Items = sections[1].Elements().ToList() });
            xmlSchema.Sched_Holidays.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Sched_HolidayElm() { Items = sections[2].Elements().ToList() });
            return true;
        }

        private void ScheduleChanged(object sender, EventArgs e)
        {
            IsChanged = FileStatus.Changed;
        }

        /// <summary>
        /// A cleared collection reports no removed items, so its items leave change tracking here first.
        /// </summary>
        private void Release(System.Collections.IEnumerable items)
        {
            // Items that do not raise FileChanged were never hooked and are passed over.
            foreach (var item in items.OfType<IFileChanged>())
            {
                item.FileChanged -= ScheduleChanged;
                fileChangedCollection.Remove(item);
                if (fileChangedHandler != null)
                {
                    item.FileChanged -= fileChangedHandler;
                }
            }
        }

        private void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // The same wiring that Release and the OldItems branch below undo.
                foreach (var item in e.NewItems.OfType<IFileChanged>())
                {
                    item.FileChanged += ScheduleChanged;
                    fileChangedCollection.Add(item);
                    if (fileChangedHandler != null)
                    {
                        item.FileChanged += fileChangedHandler;
                    }
                }
            }
            // A Move keeps its item in the collection, so the item is not unhooked; a Replace
            // unhooks the old item after the new one is hooked.
            if (e.OldItems != null && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                foreach (var item in e.OldItems.OfType<IFileChanged>())
                {
                    item.FileChanged -= ScheduleChanged;
                    fileChangedCollection.Remove(item);
                    if (fileChangedHandler != null)
                    {
                        item.FileChanged -= fileChangedHandler;
                    }
                }
            }
            // Every collection change marks the file changed, including the Reset raised by Clear.
            OnFileChanged(null);
        }

        #region IMinFirmwareVersion
        private IEnumerable<IMinFirmwareVersion> Items =>
            WeeklyEvents.Cast<IMinFirmwareVersion>().Concat(OneTimeEvents).Concat(Holidays).Append(SchedulerControl);

        /// <summary>
        /// The control counts only when it is in use; on equal versions, the first in enumeration
        /// order wins. With no item counted, the result is null and the defaults below apply.
        /// </summary>
        private IMinFirmwareVersion Highest =>
            Items.Where(x => !(x is ScheduleControl) || SchedulerControl.InUse).OrderByDescending(x => x.MinFirmwareVersion).FirstOrDefault();

        /// <summary>
        /// Defaults when nothing is counted: version 1.0.0, reason Value, and all part-number
        /// prefixes.
        /// </summary>
        public Version MinFirmwareVersion => Highest?.MinFirmwareVersion ?? new Version("1.0.0");

        public FirmwareNotification.Reason SourceOfConcern => Highest?.SourceOfConcern ?? FirmwareNotification.Reason.Value;

        public List<string> Verbiage => Highest?.Verbiage ?? new List<string>() { "Scheduler supported since 1.0" };

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility =>
            Highest?.FWPartNumberCompatibility ?? ((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix))).ToList();
        #endregion

        #region INotifyPropertyChanged, IFileChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler FileChanged;

        /// <summary>
        /// A property change also raises FileChanged, so it sets IsChanged and reaches the outside
        /// handler.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }

        /// <summary>
        /// Subscribers are ScheduleChanged, always, and the outside handler while one is set.
        /// </summary>
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        #endregion
    }
}
