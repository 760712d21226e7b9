using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;

namespace DXMXML
{
    /// <summary>
    /// Firewall collection of items that determine who can send messages to the gateway
    /// </summary>
    public class Firewall : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        #region Constructor
        /// <summary>
        /// The default constructor
        /// </summary>
        public Firewall()
        {
            // These setters raise events before any handler exists, so they reach no one.
            Disable = 0;
            Debug = 0;

            fileChangedCollection = new List<IFileChanged>();
            PhoneNumbers = new ObservableCollection<FireWallPhoneNumber>();
            IPAddresses = new ObservableCollection<FireWallIPAddress>();
            Emails = new ObservableCollection<FireWallEmailAddress>();

            // Subscribed before any entry is added, so every entry added later gets tracked.
            PhoneNumbers.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(CollectionChanged);
            IPAddresses.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(CollectionChanged);
            Emails.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(CollectionChanged);
        }


        #endregion Constructor

        #region Methods
        /// <summary>
        /// Clear all data
        /// <para>This method is used when deserializing</para>
        /// </summary>
        public void Clear()
        {
            Disable = 0;
            Debug = 0;
            // Clear raises a Reset, which the handler below skips, so cleared entries stay in
            // fileChangedCollection.
            PhoneNumbers.Clear();
            IPAddresses.Clear();
            Emails.Clear();
        }
        #endregion Methods

        #region Properties

        private List<IFileChanged> fileChangedCollection = null;

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null)
            {
                //When reset nothing happens because sender does not have access to the removed objects.
                if (e.NewItems != null && e.NewItems.Count > 0)
                    foreach (var item in e.NewItems)
                    {
                        // All three collections hold IFileChanged types, so this cast never gives
                        // null.
                        fileChangedCollection.Add(item as IFileChanged);
                        // The handler is attached only if one is already set; otherwise the
                        // FileChangedHandler setter attaches it later.
                        if (item is IFileChanged && FileChangedHandler != null)
                        {
                            ((IFileChanged)item).FileChanged += FileChangedHandler;
                        }
                    }

                // Remove and Replace stop tracking the old entries. Move is skipped because the
                // same entries stay in the list.
                if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move && e.Action != NotifyCollectionChangedAction.Add && e.OldItems.Count > 0)
                    foreach (var item in e.OldItems)
                    {
                        if (item is IFileChanged && fileChangedCollection.Contains((IFileChanged)item))
                        {
                            fileChangedCollection.Remove((IFileChanged)item);
                        }
                    }

            }

        }

        private EventHandler fileChangedHandler = null;

        public EventHandler FileChangedHandler { 

            get
            {
                return fileChangedHandler;
            }

            set
            {
                // Detaches the old handler from every tracked entry and attaches the new one.
                // Assigning null detaches all, and assigning the same handler again leaves exactly
                // one subscription.
                foreach (var item in fileChangedCollection)
                {
                    if (fileChangedHandler != null)
                    {
                        item.FileChanged -= fileChangedHandler;
                    }
                    if (value != null)
                    {
                        item.FileChanged += value;
                    }
                }
                fileChangedHandler = value;
            }

        }


        /// <summary>
        /// Five entries per list. The collections themselves do not enforce this limit.
        /// </summary>
        public static int NUM_FIREWALL_ENTRIES
        {
            get { return 5; }
        }

        private int _disable;

        /// <summary>
        /// Filled with data if necessary. Value should be 0 or nonzero to allow or disable the firewall, respectively.
        /// </summary>
        public int Disable
        {
            get
            {
                return _disable;
            }
            set
            {
                // Stored as given; any nonzero value disables the firewall.
                _disable = value;
                OnPropertyChanged("Disable");
            }
        }

        private int _debug;

        /// <summary>
        /// Filled with data if necessary. Value should be 0 or nonzero to turn debug off or on, respectively.
        /// </summary>
        public int Debug
        {
            get
            {
                return _debug;
            }
            set
            {
                _debug = value;
                OnPropertyChanged("Debug");

            }
        }

        public ObservableCollection<FireWallPhoneNumber> PhoneNumbers
        {
            get; private set;
        }
        public ObservableCollection<FireWallIPAddress> IPAddresses
        {
            get; private set;
        }
        public ObservableCollection<FireWallEmailAddress> Emails
        {
            get; private set;
        }

        /// <summary>
        /// Check to see if there is an entry into his object that has been populated to system requirements
        /// </summary>
        public bool InUse
        {
            get
            {
                IEnumerable<FireWallPhoneNumber> numbers = PhoneNumbers.Where(x => x.InUse == true);
                IEnumerable<FireWallIPAddress> addresses = IPAddresses.Where(x => x.InUse == true);
                IEnumerable<FireWallEmailAddress> emails = Emails.Where(x => x.InUse == true);
            
                // True if either flag is nonzero or any entry is in use. Empty or unused lists
                // with both flags at 0 give false.
                return (Debug != 0 || Disable != 0 || numbers.Count() > 0 || addresses.Count() > 0 || emails.Count() > 0);
            }
        }
        #endregion Properties

        #region INotifyPropertyChanged
        /// <summary>
        /// The event handler for changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells WPF that the value has been changed
        /// </summary>
        /// <param name="name">The name of the property that has changed</param>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // Raises this object's own FileChanged. Entry changes reach only FileChangedHandler,
            // not this event.
            OnFileChanged(null);
        }
        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        #endregion INotifyPropertyChanged


        #region IMinFirmwareVersion
        public Version MinFirmwareVersion
        {
            get { return new Version("1.0.0"); }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get { return FirmwareNotification.Reason.Value; }
        }

        public List<string> Verbiage
        {
            get
            {
                return new List<string>()
                {
                    "Firewall supported since 1.0",
                };
            }
        }

        /// <summary>
        /// Your device may only suppot certain firmware parts based on its part number.
        /// <para>This attribute allows configuration code to know which firmware parts this configuration element can be applied to</para>
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> Compatible = new List<FirmwareNotification.DXMPrefix>();
                Compatible.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                return Compatible;
            }
        }
        #endregion IMinFirmwareVersion
    }
}
