using System;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace DXMXML
{
    /// <summary>
    /// The MQTT parent element.
    /// </summary>
    public class MQTT : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        /// <summary>
        /// Clear replaces this with a fresh element and lists that element in
        /// fileChangedCollection.
        /// </summary>
        private MQTT.MqttElement _mqtt;
        private MQTT.PubElement _apiPub;
        private bool _includeApiPub;
        private EventHandler fileChangedHandler;
        /// <summary>
        /// These elements forward their FileChanged events to FileChangedHandler. The list holds
        /// this object, Mqtt, ApiPub, and every item added to Pubs or Subs.
        /// </summary>
        private System.Collections.Generic.List<IFileChanged> fileChangedCollection;
        private bool _hasDuplicatePubTopics;

        /// <summary>
        /// The MQTT broker settings (published topics and subscribed topic.
        /// </summary>
        public MQTT.MqttElement Mqtt
        {
            get
            {
                return _mqtt;
            }
            set
            {
                // A value assigned here is not added to fileChangedCollection. Only Clear lists
                // the broker element.
                this._mqtt = value;
                this.OnPropertyChanged("Mqtt");
            }
        }

        /// <summary>
        /// The publication used by the API publisher.
        /// </summary>
        public MQTT.PubElement ApiPub
        {
            get
            {
                return _apiPub;
            }
            set
            {
                // The assigned element replaces the previous one in fileChangedCollection and gets
                // the current handler, so its own property changes reach FileChangedHandler.
                if (this._apiPub != null)
                {
                    this.fileChangedCollection.Remove(this._apiPub);
                    if (this.fileChangedHandler != null)
                    {
                        this._apiPub.FileChanged -= this.fileChangedHandler;
                    }
                }
                this._apiPub = value;
                if (value != null)
                {
                    this.fileChangedCollection.Add(value);
                    if (this.fileChangedHandler != null)
                    {
                        value.FileChanged += this.fileChangedHandler;
                    }
                }
                this.OnPropertyChanged("ApiPub");
            }
        }

        /// <summary>
        /// Indicates whether the API publication is included.
        /// </summary>
        public bool IncludeApiPub
        {
            get
            {
                return _includeApiPub;
            }
            set
            {
                this._includeApiPub = value;
                this.OnPropertyChanged("IncludeApiPub");
            }
        }

        /// <summary>
        /// Topics to be published.
        /// </summary>
        public ObservableCollection<MQTT.PubElement> Pubs
        {
            // Only Clear and SetToAWSDefaults replace this collection. Each replacement must
            // subscribe CollectionChanged again, or added items stop being tracked.
            get;
            private set;
        }

        /// <summary>
        /// Topics to listen on for commands from a sparkplugB Host application. 
        /// NOTE: Currently limited to one topic by firmware.
        /// </summary>
        public ObservableCollection<MQTT.SubElement> Subs
        {
            get;
            private set;
        }

        /// <summary>
        /// Max Pubs element supported.
        /// </summary>
        public int MAX_PUBS
        {
            // Nothing in this class caps Pubs at this count, so callers that add publications must
            // check it.
            get
            {
                return 30;
            }
        }

        /// <summary>
        /// Max Subs element supported.
        /// </summary>
        public int MAX_SUBS
        {
            // Subs will hold more than one item, so callers must check this limit themselves.
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public MQTT()
        {
            // Clear builds every collection, so the object is usable right after construction. No
            // one has subscribed yet, so the notifications raised there reach nobody.
            Clear();
        }

        /// <summary>
        /// Reset internal values
        /// </summary>
        public void Clear()
        {
            // The new list drops the old elements. Items listed here, other than ApiPub, get a
            // handler only when FileChangedHandler is next assigned, because this method does not
            // attach the current one.
            fileChangedCollection = new System.Collections.Generic.List<IFileChanged>();
            fileChangedCollection.Add(this);
            this.Mqtt = new MQTT.MqttElement();
            fileChangedCollection.Add(this.Mqtt);
            // ApiPub starts disabled and flagged as the API publisher. Building it sets Topic,
            // which invokes whatever static duplicate check is already installed.
            this.ApiPub = new PubElement() { Enabled = 0, Flags = PubElement.PubFlags.APIPublisher };
            this.IncludeApiPub = false;
            this.Pubs = new ObservableCollection<PubElement>();
            // This subscription keeps fileChangedCollection in step with later additions and
            // removals.
            this.Pubs.CollectionChanged += CollectionChanged;
            this.OnPropertyChanged("Pubs");

            this.Subs = new ObservableCollection<SubElement>();
            this.Subs.CollectionChanged += CollectionChanged;
            this.OnPropertyChanged("Subs");

            // This must come after Pubs is assigned. Building ApiPub above sets Topic, which
            // invokes this delegate, and on first construction that would iterate a null Pubs. The
            // delegate is static, so the last MQTT instance to run Clear receives Topic changes
            // from every PubElement.
            MQTT.PubElement.checkForDuplicatePubTopics = CheckForDuplicatePubTopics;
        }

        /// <summary>
        /// Set the fixed content for a Sparkplug B configuration.
        /// </summary>
        public void SetToSparkplugBDefaults()
        {
            // A zero Timer makes each publication push on every detected change. QoS is forced to
            // 0.
            foreach(PubElement pub in this.Pubs)
            {
                pub.Timer = new TimeSpan(0, 0, 0);
                pub.QualityOfService = 0;
            }
            this.IncludeApiPub = false;
            // Group 0 marks the edge-node publication. One is inserted at index 0 only when no
            // publication uses group 0, so repeated calls add it only once. The insert raises
            // CollectionChanged, which lists the new element.
            if (this.Pubs.Where(x => x.Group == 0).ToList().Count == 0)
            {
                this.Pubs.Insert(0, new PubElement() { Group = 0, Topic = "Edge Node" });
            }
            OnPropertyChanged("Pubs");
            // The broker part runs last. It sets Vendor to 4 before touching Host, so the
            // Sparkplug B character filter applies.
            this.Mqtt.SetToSparkplugBDefaults();
        }

        /// <summary>
        /// Set the fixed content for an AWS enabled application.
        /// </summary>
        public void SetToAWSDefaults()
        {
            // Group 0 publications are dropped by building a new collection rather than by
            // removing items, so CollectionChanged is not raised for them.
            this.Pubs = new ObservableCollection<PubElement>(this.Pubs.Where(x=>x.Group!=0));
            // The new collection starts with no subscribers. Without this line, later additions
            // would not be tracked.
            this.Pubs.CollectionChanged += CollectionChanged;
            OnPropertyChanged("Pubs");
            this.Mqtt.SetToAWSDefaults();
        }

        /// <summary>
        /// Set by CheckForDuplicatePubTopics. The setter raises PropertyChanged and FileChanged
        /// even when the value is unchanged.
        /// </summary>
        public bool HasDuplicatePubTopics
        {
            get
            {
                return _hasDuplicatePubTopics;
            }
            set
            {
                this._hasDuplicatePubTopics = value;
                this.OnPropertyChanged("HasDuplicatePubTopics");
            }
        }

        /// <summary>
        /// Reports whether any two publications share a topic and stops at the first repeat. The
        /// dictionary compares ordinally and case-sensitively, so "DXM" and "dxm" are distinct. Two
        /// publications left at the default empty topic do count as duplicates. A null Topic makes
        /// ContainsKey throw. This runs on every Topic assignment through the static delegate.
        /// </summary>
        public void CheckForDuplicatePubTopics()
        {
            bool hasDuplicates = false;

            System.Collections.Generic.Dictionary<string, int> topicDictionary = new System.Collections.Generic.Dictionary<string, int>();
            foreach (PubElement pub in this.Pubs)
            {
                if (topicDictionary.ContainsKey(pub.Topic))
                {
                    hasDuplicates = true;
                    break;
                }
                topicDictionary[pub.Topic] = 1;
            }

            HasDuplicatePubTopics = hasDuplicates;
        }

        /// <summary>
        /// Renames every repeat after the first, numbering from 2 per topic. Example: A, A, B, A
        /// becomes A, A_duplicate2, B, A_duplicate3. New names are not added to the dictionary, so
        /// a rename can still collide. Example: A_duplicate2, A, A yields A_duplicate2 twice.
        /// </summary>
        public void CorrectDuplicatePubTopics()
        {
            System.Collections.Generic.Dictionary<string, int> topicDictionary = new System.Collections.Generic.Dictionary<string, int>();
            foreach (PubElement pub in this.Pubs)
            {
                if (topicDictionary.ContainsKey(pub.Topic))
                {
                    topicDictionary[pub.Topic]++;
                    // The new name is built from the unchanged Topic before the assignment. Each
                    // assignment also fires the static duplicate check.
                    pub.Topic = pub.Topic + "_duplicate" + topicDictionary[pub.Topic].ToString();
                }
                else
                {
                    topicDictionary[pub.Topic] = 1;
                }
            }

            // This final check catches collisions created by renaming and sets
            // HasDuplicatePubTopics once all renames are done.
            CheckForDuplicatePubTopics();
        }

        /// <summary>
        /// Used to determine if this protocol requires props and items
        /// </summary>
        public bool InUse
        {
            get
            {
                // True when the broker is enabled or any publication exists, even a disabled one.
                return this.Mqtt.Enabled == 1 || this.Pubs.Count > 0;
            }
        }

        /// <summary>
        /// The implementation of IFileChanged for this element.
        /// 
        /// Gets/Sets the EventHandler for attaching to this elements children that support IFileChanged.
        /// </summary>
        public EventHandler FileChangedHandler
        {
            get
            {
                return this.fileChangedHandler;
            }
            set
            {
                // The old handler is detached before the new one is attached on every listed
                // element, so reassigning does not stack handlers. Assigning null detaches it from
                // all of them.
                foreach (IFileChanged item in this.fileChangedCollection)
                {
                    if (this.fileChangedHandler != null)
                    {
                        item.FileChanged -= this.fileChangedHandler;
                    }
                    if (value != null)
                    {
                        item.FileChanged += value;
                    }
                }
                this.fileChangedHandler = value;
            }
        }

        /// <summary>
        /// Template CollectionChanged function for any elements that have their own sub-collections.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">Event arguments containing NewItems, and OldItems.</param>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null)
            {
                // Each added item is listed and gets the current handler, if one is set.
                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    foreach (object item in e.NewItems)
                    {
                        this.fileChangedCollection.Add(item as IFileChanged);
                        if ((item is IFileChanged) &&
                            this.FileChangedHandler != null)
                        {
                            (item as IFileChanged).FileChanged += this.FileChangedHandler;
                        }
                    }
                }
                // Only Remove and Replace take items off the list. Move keeps the same items, and
                // Reset carries no OldItems.
                if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move && e.Action != NotifyCollectionChangedAction.Add && e.OldItems.Count > 0)
                {
                    foreach (object item in e.OldItems)
                    {
                        if ((item is IFileChanged) &&
                            this.fileChangedCollection.Contains(item as IFileChanged))
                        {
                            this.fileChangedCollection.Remove(item as IFileChanged);
                        }
                    }
                }
                // Any collection change, including Move, marks the file changed.
                this.OnFileChanged(null);
            }
        }

        /// <summary>
        /// Required by INotifyPropertyChanged. This is the event handler for PropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Sends notification to properties requiring this information.
        /// </summary>
        /// <param name="name">Name of the calling member. This parameter is obtained by
        /// System.Runtime.CompilerServices.CallerMemberName. A developer should not have
        /// to supply a value.
        /// It must be a string instead of an Expression to prevent overhead impact upon
        /// Rephresh.
        /// </param>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // Every property change also raises FileChanged, so each setter marks the
            // configuration as needing recompilation.
            this.OnFileChanged(null);
        }

        /// <summary>
        /// Required by IFileChanged. This is the event handler for FileChanged
        /// </summary>
        public event EventHandler? FileChanged;

        /// <summary>
        /// This is the method that Owners of this element should call to indicate
        /// the need for recompile the file.
        /// </summary>
        /// <param name="e">Unused by this object, but required by IFileChanged.</param>
        public void OnFileChanged(EventArgs? e)
        {
            this.FileChanged?.Invoke(this, e);
        }

        /// <summary>
        /// This implements the IMinFirmware interface that lets consumers of this class know
        /// when and where this object is supported.
        /// </summary>
        public Version MinFirmwareVersion
        {
            get
            {
                // Every MQTT part requires firmware 2.1.0 or later. A new Version is built on each
                // read.
                return new Version("2.1.0");
            }
        }

        /// <summary>
        /// This is the reason why the MinFirmwareVersion is greater than 1.0.0.0.
        /// For this class it is the MQTT element.
        /// </summary>
        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                return FirmwareNotification.Reason.Element;
            }
        }

        /// <summary>
        /// Requirement of IFirmwareVersion
        /// </summary>
        public System.Collections.Generic.List<string> Verbiage
        {
            get
            {
                System.Collections.Generic.List<string> retVal = new System.Collections.Generic.List<string>();
                retVal.Add("MQTT supported since 2.1");
                return retVal;
            }
        }

        /// <summary>
        /// The exluded template entities must be cause for exclusion for the entire element
        /// in all cases.
        /// For MQTT all models are supported.
        /// </summary>
        public System.Collections.Generic.List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                System.Collections.Generic.List<FirmwareNotification.DXMPrefix> retVal = new System.Collections.Generic.List<FirmwareNotification.DXMPrefix>();
                // Every DXMPrefix value is returned, so no part number is excluded. Each call
                // builds a new list, which callers may modify.
                retVal.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                return retVal;
            }
        }

        /// <summary>
        /// The sub-element that manages the configuration for the MQTT Broker.
        /// </summary>
        public class MqttElement : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
        {
            private byte _enabled;
            private MQTT.MqttElement.MqttFlags _flags;
            private ushort _port;
            private ushort _vendor;
            private byte _debug;
            private string _host;
            private string _id;
            private string _groupID;
            private ushort _ping;
            private ushort _throttle;
            private bool _requireAuthMQTT;
            private string _user;

            /// <summary>
            /// Stored as ushort bits. None is 1, not 0, so a cleared element carries bit 1. The Use
            /// properties test only bits 4 and 8.
            /// </summary>
            public enum MqttFlags : ushort
            {
                None = 1,
                DisableCertificates = 4,
                DisableEncryption = 8,
            }

            public MqttElement()
            {
                // Clear assigns every field through its setter, so notifications fire during
                // construction too.
                Clear();
            }

            /// <summary>
            /// Sets the field values to default.
            /// </summary>
            public void Clear()
            {
                this.Enabled = 0;
                this.Flags = MqttFlags.None;
                // Enabling encryption sets Port to 8883. Disabling certificates on the next line
                // adds bit 4. The result is Flags 5 (None plus DisableCertificates) with Port
                // 8883.
                this.UseEncryptionMQTT = true;
                this.UseCertificatesMQTT = false;
                this.Debug = (byte)0;
                this.Ping = (ushort)50000;
                this.User = "";
                // Passing true forces Host to empty, which gives it a non-null starting value. It
                // also makes Vendor 4 the default.
                this.SetToSparkplugBDefaults(true);
            }

            /// <summary>
            /// Vendor 4 is set first so the Host assignment below passes through the Sparkplug B
            /// filter. Host is cleared only when clearing or when it still holds the AWS default,
            /// so a user's host survives the switch. That kept host is not filtered again.
            /// </summary>
            public void SetToSparkplugBDefaults(bool isClearing = false)
            {
                this.Vendor = 4;
                if (isClearing || this.Host == "aws.com")
                {
                    this.Host = "";
                }
                this.Throttle = 0;
                this.GroupID = "";
                this.ID = "";
            }

            /// <summary>
            /// Host takes the AWS default only when clearing or when it is empty, so a user's host
            /// survives the switch. Throttle becomes 5000 ms between messages.
            /// </summary>
            public void SetToAWSDefaults(bool isClearing = false)
            {
                this.Vendor = 3;
                if (isClearing || this.Host == "")
                {
                    this.Host = "aws.com";
                }
                this.Throttle = 5000;
                this.GroupID = "";
                this.ID = "";
            }

            /// <summary>
            /// The Mqtt element's Enabled Attribute. If Enabled = 1, then the Subs
            /// element must have its Enabled set to 1 as well.
            /// Indicates whether the Broker should be used.
            /// Bounded between 0-1
            /// </summary>
            public byte Enabled
            {
                get
                {
                    return this._enabled;
                }
                set
                {
                    this._enabled = value;
                    this.OnPropertyChanged("Enabled");
                }
            }

            /// <summary>
            /// The setter also raises both derived bool properties, since they read these bits.
            /// Every compound assignment in those properties goes through this setter.
            /// </summary>
            public MqttFlags Flags
            {
                get
                {
                    return this._flags;
                }
                set
                {
                    this._flags = value;
                    this.OnPropertyChanged("Flags");
                    this.OnPropertyChanged("UseCertificatesMQTT");
                    this.OnPropertyChanged("UseEncryptionMQTT");
                }
            }
            /// <summary>
            /// Turning certificates on also turns encryption on, which resets Port to 8883. Turning
            /// them off only sets bit 4.
            /// </summary>
            public bool UseCertificatesMQTT
            {
                get
                {
                    return ((ushort)Flags & (ushort)MqttFlags.DisableCertificates) <= 0;
                }
                set
                {
                    if (value) {
                        Flags &= ~MqttFlags.DisableCertificates;
                        UseEncryptionMQTT = true;
                    }
                    else
                    {
                        Flags |= MqttFlags.DisableCertificates;
                    }
                }
            }

            /// <summary>
            /// Each assignment overwrites Port: 8883 when on, 1883 when off. A custom port is
            /// therefore lost whenever this is set, even to its current value. Turning encryption
            /// off also turns certificates off. The two setters cannot loop: this enable branch
            /// never sets certificates, and the certificate disable branch never sets encryption.
            /// </summary>
            public bool UseEncryptionMQTT
            {
                get
                {
                    return ((ushort)Flags & (ushort)MqttFlags.DisableEncryption) <= 0;
                }
                set
                {
                    if (value)
                    {
                        Flags &= ~MqttFlags.DisableEncryption;
                        Port = 8883;
                    }
                    else
                    {
                        Flags |= MqttFlags.DisableEncryption;
                        UseCertificatesMQTT = false;
                        Port = 1883;
                    }
                }
            }

            /// <summary>
            /// Port of the MQTT to which to connect with.
            /// Destined to be bounded between 1000-61000. But currently have no constraints.
            /// </summary>
            public ushort Port
            {
                get
                {
                    return this._port;
                }
                set
                {
                    this._port = value;
                    this.OnPropertyChanged("Port");
                }
            }

            /// <summary>
            /// Vendor 4 turns on the Sparkplug B character filtering in Host and ID, and Vendor 3
            /// is the AWS setting. Changing Vendor does not filter values already stored.
            /// </summary>
            public ushort Vendor
            {
                get
                {
                    return this._vendor;
                }
                set
                {
                    this._vendor = value;
                    this.OnPropertyChanged("Vendor");
                }
            }

            /// <summary>
            /// Controls the amount of messages that are printed to debug regarding the
            /// operation of the DXM as an MQTT client. This usually should be set to 0.
            /// Bounded between 0-3
            /// </summary>
            public byte Debug
            {
                get
                {
                    return this._debug;
                }
                set
                {
                    this._debug = value;
                    this.OnPropertyChanged("Debug");
                }
            }

            /// <summary>
            /// Host is the host to which you want to connect MQTT. This may be dependent upon
            /// your account with your MQTT.
            /// Bounded between 1-60 characters.
            /// </summary>
            public string Host
            {
                get
                {
                    return this._host;
                }
                set
                {
                    string validValue = value;
                    // Filtering follows the Vendor in effect at assignment time. With Vendor 4,
                    // "a/b+c" is stored as "abc".
                    if(this.Vendor==4) // sparkplugB disallows #,/,+ characters
                    {
                        validValue = validValue.Replace("+", "").Replace("/","").Replace("#","");
                    }
                    this._host = validValue;
                    this.OnPropertyChanged("Host");
                }
            }

            public string ID
            {
                get
                {
                    return this._id;
                }
                set
                {
                    // A value that fails LegalCharacters is ignored and the previous ID is kept,
                    // yet notifications still fire.
                    if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        string validValue = value;
                        if (this.Vendor == 4) // sparkplugB disallows #,/,+ characters
                        {
                            validValue = validValue.Replace("+", "").Replace("/", "").Replace("#", "");
                        }
                        this._id = validValue;
                    }
                    this.OnPropertyChanged("ID");
                }
            }

            public string GroupID
            {
                get
                {
                    return this._groupID;
                }
                set
                {
                    // Same rule as ID, except that +, / and # are stripped for every vendor.
                    if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        string validValue = value;
                        validValue = validValue.Replace("+", "").Replace("/", "").Replace("#", "");
                        this._groupID = validValue;
                    }
                    this.OnPropertyChanged("GroupID");
                }
            }

            /// <summary>
            /// Communications validity checks are performed at least every ping milliseconds.
            /// (ping value).
            /// Bounded between 50000-300000
            /// </summary>
            public ushort Ping
            {
                get
                {
                    return this._ping;
                }
                set
                {
                    this._ping = value;
                    this.OnPropertyChanged("Ping");
                }
            }

            /// <summary>
            /// Rate of throttle for message processing. A Throttle setting of 150 means
            /// that there will be 150 milliseconds that pass between messages being
            /// published. Increasing the throttle lowers the rate at which messages are
            /// published.
            /// Unit: 1 ms
            /// Bounded between 0-30000
            /// </summary>
            public ushort Throttle
            {
                get
                {
                    return this._throttle;
                }
                set
                {
                    this._throttle = value;
                    this.OnPropertyChanged("Throttle");
                }
            }

            /// <summary>
            /// Indicates if MQTT client authentication should be used when connecting to
            /// MQTT. NOTE: This element is required to be here after all of the MQTT
            /// attributes and prior to the certificates. If this element is not present
            /// then MQTT will not be activated.
            /// </summary>
            public bool RequireAuthMQTT
            {
                get
                {
                    return this._requireAuthMQTT;
                }
                set
                {
                    this._requireAuthMQTT = value;
                    this.OnPropertyChanged("RequireAuthMQTT");
                }
            }

            /// <summary>
            /// The User Id to used during MQTT Authentication.
            /// </summary>
            public string User
            {
                get
                {
                    return this._user;
                }
                set
                {
                    // Longer values keep only their first 30 characters, so a 35-character name
                    // loses its last 5. A null value throws at Length.
                    if (value.Length > 30)
                    {
                        this._user = value.Substring(0, 30);
                    }
                    else
                    {
                        this._user = value;
                    }
                    this.OnPropertyChanged("User");
                }
            }

            /// <summary>
            /// Required by INotifyPropertyChanged. This is the event handler for PropertyChanged.
            /// </summary>
            public event PropertyChangedEventHandler? PropertyChanged;

            /// <summary>
            /// Sends notification to properties requiring this information.
            /// </summary>
            /// <param name="name">Name of the calling member. This parameter is obtained by
            /// System.Runtime.CompilerServices.CallerMemberName. A developer should not have
            /// to supply a value.
            /// It must be a string instead of an Expression to prevent overhead impact upon
            /// Redraw.
            /// </param>
            protected void OnPropertyChanged([CallerMemberName] string name = "")
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                this.OnFileChanged(null);
            }

            /// <summary>
            /// Required by IFileChanged. This is the event handler for FileChanged
            /// </summary>
            public event EventHandler? FileChanged;

            /// <summary>
            /// This is the method that Owners of this element should call to indicate
            /// the need for recompile the file.
            /// </summary>
            /// <param name="e">Unused by this object, but required by IFileChanged.</param>
            public void OnFileChanged(EventArgs? e)
            {
                this.FileChanged?.Invoke(this, e);
            }

            /// <summary>
            /// This implements the IMinFirmware interface that lets consumers of this class know
            /// when and where this object is supported.
            /// </summary>
            public Version MinFirmwareVersion
            {
                get
                {
                    // Same 2.1.0 requirement as the parent MQTT element.
                    return new Version("2.1.0");
                }
            }

            /// <summary>
            /// Requirement of IMinFirmwareVersion
            /// </summary>
            public FirmwareNotification.Reason SourceOfConcern
            {
                get
                {
                    return FirmwareNotification.Reason.Element;
                }
            }

            /// <summary>
            /// Requirement of IFirmwareVersion
            /// </summary>
            public System.Collections.Generic.List<string> Verbiage
            {
                get
                {
                    System.Collections.Generic.List<string> retVal = new System.Collections.Generic.List<string>();
                    retVal.Add("MQTT supported since 2.1");
                    return retVal;
                }
            }

            /// <summary>
            /// The exluded template entities must be cause for exclusion for the entire element
            /// in all cases.
            /// </summary>
            public System.Collections.Generic.List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
            {
                get
                {
                    System.Collections.Generic.List<FirmwareNotification.DXMPrefix> retVal = new System.Collections.Generic.List<FirmwareNotification.DXMPrefix>();
                    retVal.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                    return retVal;
                }
            }

        }

        /// <summary>
        /// The sub-element that manager the configuration for published topics.
        /// </summary>
        public class PubElement : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
        {
            /// <summary>
            /// Static, so one callback serves every PubElement of every MQTT object. MQTT.Clear
            /// points it at its own duplicate check. It stays null until the first MQTT is built,
            /// and the ?. call skips it then.
            /// </summary>
            public static Action checkForDuplicatePubTopics;
            private byte _enabled;
            private MQTT.PubElement.PubFlags _flags;
            private uint _group;
            private string _topic;
            private TimeSpan _timer;


            /// <summary>
            /// Bits 4 and 8 hold QoS, but only bit 4 is read back by QualityOfService.
            /// </summary>
            public enum PubFlags : ushort
            {
                None = 0,
                APIPublisher = 1,
                SuppressPushOnBoot = 2,
                UseQoS1 = 4,
                UseQoS2 = 8,
            }

            public PubElement()
            {
                Clear();
            }

            /// <summary>
            /// Sets the field values to default.
            /// </summary>
            public void Clear()
            {
                this.Enabled = 1;
                this.Flags = PubFlags.None;
                // Group defaults to 1, so new publications are never taken as the group 0 edge
                // node that SetToAWSDefaults drops.
                this.Group = (uint)1;
                // This assignment fires the static duplicate check while the element is not yet in
                // any collection.
                this.Topic = "";
                this.Timer = new TimeSpan(0, 0, 0);
            }

            /// <summary>
            /// The Pub element's Enabled Attribute.
            /// </summary>
            /// <remarks>
            /// Indicates whether the publication is active or not.
            /// Bounded between 0-1
            /// </remarks>
            public byte Enabled
            {
                get
                {
                    return this._enabled;
                }
                set
                {
                    this._enabled = value;
                    this.OnPropertyChanged("Enabled");
                }
            }

            public PubFlags Flags
            {
                get
                {
                    return this._flags;
                }
                set
                {
                    this._flags = value;
                    // QualityOfService is derived from these bits, so it is announced as well.
                    this.OnPropertyChanged("QualityOfService");
                    this.OnPropertyChanged("Flags");
                }
            }
            /// <summary>
            /// Only 0 and 1 are offered, so QoS 2 cannot be chosen from this list.
            /// </summary>
            public System.Collections.Generic.List<int> QualityOfServiceOptions
            {
                get
                {
                    return new System.Collections.Generic.List<int>{0,1};
                }
            }

            public int QualityOfService
            {
                get
                {
                    // Reads 1 only when UseQoS1 is set. A UseQoS2 bit alone reads as 0.
                    return Flags.HasFlag(PubFlags.UseQoS1) ? 1 : 0;
                }
                set
                {
                    // A value of 1 sets UseQoS1 and clears UseQoS2. Any other value, 2 included,
                    // clears both. Other bits stay. Example: Flags 10 (SuppressPushOnBoot |
                    // UseQoS2) set to 1 becomes 6 (SuppressPushOnBoot | UseQoS1).
                    if (value == 1)
                    {
                        Flags = (Flags | PubFlags.UseQoS1) & ~(PubFlags.UseQoS2);
                    }
                    else
                    {
                        Flags &= ~(PubFlags.UseQoS1 | PubFlags.UseQoS2);
                    }

                }
            }
            /// <summary>
            /// Identifies the blocks to be sent for this topic.
            /// </summary>
            public uint Group
            {
                get
                {
                    return this._group;
                }
                set
                {
                    // Group 0 is what MQTT treats as the Sparkplug B edge-node publication.
                    this._group = value;
                    this.OnPropertyChanged("Group");
                }
            }

            /// <summary>
            /// The string for the MQTT topic to which to publish.
            /// This can be a level 1 topic (/DXM) or a multi-level topic ( /DXM/Outputs ).
            /// Restricted to alphanumeric characters and '/', as well as to the page topic standards.
            /// </summary>
            public string Topic
            {
                get
                {
                    return this._topic;
                }
                set
                {
                    this._topic = value;
                    this.OnPropertyChanged("Topic");
                    // The check runs after listeners hear of the Topic change, so
                    // HasDuplicatePubTopics updates after them.
                    PubElement.checkForDuplicatePubTopics?.Invoke();
                }
            }

            /// <summary>
            /// The interval between publications.
            /// A value of all 0's indicates that DXM should push this update every time a change is detected.
            /// Unit: seconds
            /// Bounded between 00:00:00 and 23:59:59.
            /// </summary>
            public TimeSpan Timer
            {
                get
                {
                    return _timer;
                }
                set
                {
                    // Values are clamped to 0 through 23:59:59, so 25 hours becomes 23:59:59 and
                    // minus 5 seconds becomes 0. The clamp keeps Days at 0, so the hh field in
                    // TimerString shows the whole value. Fractions of a second are kept but not
                    // shown there.
                    if (value.Ticks > new TimeSpan(23,59,59).Ticks)
                    {
                        _timer = new TimeSpan(23, 59,59);
                    }
                    else if (value.Ticks < 0)
                    {
                        _timer = new TimeSpan(0,0,0);
                    }
                    else
                    {
                        _timer = value;
                    }
                    this.OnPropertyChanged("Timer");
                    // TimerString is derived from _timer, so it is announced too.
                    this.OnPropertyChanged("TimerString");
                }
            }

            public string TimerString
            {
                get
                {
                    return _timer.ToString("hh\\:mm\\:ss");
                }
                set
                {
                    TimeSpan timer = new TimeSpan();
                    // Text that fails to parse leaves Timer unchanged and raises no notification.
                    // Parsed values still pass the Timer clamp, so "1.02:00:00" (one day, two
                    // hours) becomes 23:59:59.
                    if(TimeSpan.TryParse(value,DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat,out timer))
                    {
                        this.Timer = timer;
                    }
                }
            }
            /// <summary>
            /// Required by INotifyPropertyChanged. This is the event handler for PropertyChanged.
            /// </summary>
            public event PropertyChangedEventHandler? PropertyChanged;

            /// <summary>
            /// Sends notification to properties requiring this information.
            /// </summary>
            /// <param name="name">Name of the calling member. This parameter is obtained by
            /// System.Runtime.CompilerServices.CallerMemberName. A developer should not have
            /// to supply a value.
            /// It must be a string instead of an Expression to prevent overhead impact upon
            /// Redraw.
            /// </param>
            protected void OnPropertyChanged([CallerMemberName] string name = "")
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                this.OnFileChanged(null);
            }

            /// <summary>
            /// Required by IFileChanged. This is the event handler for FileChanged
            /// </summary>
            public event EventHandler? FileChanged;

            /// <summary>
            /// This is the method that Owners of this element should call to indicate
            /// the need for recompile the file.
            /// </summary>
            /// <param name="e">Unused by this object, but required by IFileChanged.</param>
            public void OnFileChanged(EventArgs? e)
            {
                this.FileChanged?.Invoke(this, e);
            }

            #region IMinFirmwareVersion implementation

            /// <summary>
            /// This implements the IMinFirmware interface that lets consumers of this class know
            /// when and where this object is supported.
            /// </summary>
            public Version MinFirmwareVersion
            {
                get
                {
                    return new Version("2.1.0");
                }
            }

            /// <summary>
            /// This is the reason why the MinFirmwareVersion is greater than 1.0.0.0.
            /// For this class it is the pub element.
            /// </summary>
            public FirmwareNotification.Reason SourceOfConcern
            {
                get
                {
                    return FirmwareNotification.Reason.Element;
                }
            }

            /// <summary>
            /// Required by IFirmwareVersion 
            /// </summary>
            public System.Collections.Generic.List<string> Verbiage
            {
                get
                {
                    System.Collections.Generic.List<string> retVal = new System.Collections.Generic.List<string>();
                    retVal.Add("MQTT supported since 2.1");
                    return retVal;
                }
            }

            /// <summary>
            /// The excluded template entities must be cause for exclusion for the entire element
            /// in all cases.
            /// </summary>
            public System.Collections.Generic.List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
            {
                get
                {
                    System.Collections.Generic.List<FirmwareNotification.DXMPrefix> retVal = new System.Collections.Generic.List<FirmwareNotification.DXMPrefix>();
                    retVal.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                    return retVal;
                }
            }

            #endregion
        }

        /// <summary>
        /// The sub-element that manager the configuration for subscribed topics.
        /// </summary>
        public class SubElement : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
        {
            private byte _enabled;
            private ushort _flags;
            private string _topic;

            public SubElement()
            {
                Clear();
            }
            /// <summary>
            /// Sets the field values to default.
            /// </summary>
            public void Clear()
            {
                this.Enabled = 1;
                this.Flags = (ushort)0;
                // Unlike PubElement, setting Topic here triggers no duplicate check.
                this.Topic = "";
            }

            /// <summary>
            /// The Sub element's Enabled Attribute.
            /// </summary>
            /// <remarks>
            /// Indicates whether the subscription is active or not.
            /// Bounded between 0-1
            /// </remarks>
            public byte Enabled
            {
                get
                {
                    return this._enabled;
                }
                set
                {
                    this._enabled = value;
                    this.OnPropertyChanged("Enabled");
                }
            }

            /// <summary>
            /// A plain ushort with no named bits, stored as given.
            /// </summary>
            public ushort Flags
            {
                get
                {
                    return this._flags;
                }
                set
                {
                    this._flags = value;
                    this.OnPropertyChanged("Flags");
                }
            }

            /// <summary>
            /// The string for the MQTT topic for which to subscribe.
            /// This can be a level 1 topic (/DXM) or a multi-level topic ( /DXM/Outputs ).
            /// Restricted to alphanumeric characters and '/', as well as to the page topic standards.
            /// </summary>
            public string Topic
            {
                get
                {
                    return this._topic;
                }
                set
                {
                    this._topic = value;
                    this.OnPropertyChanged("Topic");
                }
            }

            /// <summary>
            /// Required by INotifyPropertyChanged. This is the event handler for PropertyChanged.
            /// </summary>
            public event PropertyChangedEventHandler? PropertyChanged;

            /// <summary>
            /// Sends notification to properties requiring this information.
            /// </summary>
            /// <param name="name">Name of the calling member. This parameter is obtained by
            /// System.Runtime.CompilerServices.CallerMemberName. A developer should not have
            /// to supply a value.
            /// It must be a string instead of an Expression to prevent overhead impact upon
            /// Redraw.
            /// </param>
            protected void OnPropertyChanged([CallerMemberName] string name = "")
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                this.OnFileChanged(null);
            }

            /// <summary>
            /// Required by IFileChanged. This is the event handler for FileChanged
            /// </summary>
            public event EventHandler? FileChanged;

            /// <summary>
            /// This is the method that Owners of this element should call to indicate
            /// the need for recompile the file.
            /// </summary>
            /// <param name="e">Unused by this object, but required by IFileChanged.</param>
            public void OnFileChanged(EventArgs? e)
            {
                this.FileChanged?.Invoke(this, e);
            }

            #region IMinFirmwareVersion implementation

            /// <summary>
            /// This implements the IMinFirmware interface that lets consumers of this class know
            /// when and where this object is supported.
            /// </summary>
            public Version MinFirmwareVersion
            {
                get
                {
                    return new Version("2.1.0");
                }
            }

            /// <summary>
            /// This is the reason why the MinFirmwareVersion is greater than 1.0.0.0.
            /// For this class it is the sub element.
            /// </summary>
            public FirmwareNotification.Reason SourceOfConcern
            {
                get
                {
                    return FirmwareNotification.Reason.Element;
                }
            }

            /// <summary>
            /// Required by IFirmwareVersion 
            /// </summary>
            public System.Collections.Generic.List<string> Verbiage
            {
                get
                {
                    System.Collections.Generic.List<string> retVal = new System.Collections.Generic.List<string>();
                    retVal.Add("MQTT supported since 2.1");
                    return retVal;
                }
            }

            /// <summary>
            /// The excluded template entities must be cause for exclusion for the entire element
            /// in all cases.
            /// </summary>
            public System.Collections.Generic.List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
            {
                get
                {
                    System.Collections.Generic.List<FirmwareNotification.DXMPrefix> retVal = new System.Collections.Generic.List<FirmwareNotification.DXMPrefix>();
                    retVal.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                    return retVal;
                }
            }

            #endregion

        }
    }
}
