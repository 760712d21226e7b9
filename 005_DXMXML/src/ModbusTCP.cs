/*
 * Models the Modbus TCP part of a DXM configuration: a shared client config, NumberOfClients
 * numbered client sockets, read and write rules, and a server section. Each rule maps a range of
 * local registers to registers on a remote device. The ModbusTCP constructor builds these parts
 * and wires the static state they share: Client gets the rule collections, and
 * ModbusTCPRule.ClientCollection holds the enabled sockets in ID order behind placeholder socket
 * 0. Enabling or disabling a socket edits that list and moves rules off a disabled socket. Rule
 * setters revalidate through BasicValidate, which rebuilds each rule's local register list, and
 * the read and write subclasses keep each register's back-references in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using static System.Net.Mime.MediaTypeNames;

namespace DXMXML
{
    /// <summary>
    /// Owns one configuration's sockets, rules and server. Several of the links between them are
    /// static, so the most recently constructed or cleared instance decides what Client and
    /// ModbusTCPRule see.
    /// </summary>
    public class ModbusTCP : IMinFirmwareVersion
    {
        //XML tag
        public static string ModbusTCPElement => "modbus_tcp";
        /// <summary>
        /// Order matters. Client.ReadRules, Client.WriteRules and ModbusTCPRule.ClientCollection
        /// are assigned before any Client is built, because each Client constructor runs Clear.
        /// That Clear sets Enabled = false, which looks up ClientCollection and, if the socket is
        /// listed, walks the rule collections. The alert reporter goes into static properties, so
        /// all instances share it.
        /// </summary>
        public ModbusTCP(IProgress<string> alert = null)
        {
            ClientConfig.AddToAppWatcher = alert;
            Client.AddToAppWatcher = alert;
            ModbusTCPRule.AddToAppWatcher = alert;

            SocketCollection = new List<Client>();
            MainClientConfig = new ClientConfig();

            MainModbusTCPServer = new ModbusTCPServer();

            ModbusTCPReadRules = new ObservableCollection<ModbusTCPReadRule>();
            ModbusTCPWriteRules = new ObservableCollection<ModbusTCPWriteRule>();

            Client.WriteRules = ModbusTCPWriteRules;
            Client.ReadRules = ModbusTCPReadRules;

            // Index 0 holds the placeholder socket with ID 0. SocketUsed falls back to the first
            // entry, so this entry has to stay at the front.
            ModbusTCPRule.ClientCollection = new ObservableCollection<Client>();
            ModbusTCPRule.ClientCollection.Add(new Client(0, MainClientConfig));

            // Real sockets get IDs 1 to NumberOfClients (1 to 5 by default). They start disabled,
            // so none of them enters ClientCollection until its Enabled is set true.
            for (int q = 0; q < NumberOfClients; q++)
            {
                SocketCollection.Add(new Client(q + 1, MainClientConfig));
            }
        }
        /// <summary>
        /// The Modbus TCP section as a whole is reported as needing firmware 2.1.1 or later.
        /// </summary>
        public Version MinFirmwareVersion => new Version("2.1.1");
        public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Element;
        public List<string> Verbiage => new List<string> { "Modbus TCP supported from version 2.1.1, on" };
        /// <summary>
        /// Builds a fresh list of every DXMPrefix value on each read, so the feature is reported
        /// for all part-number prefixes.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> allPossibleCompatibilites = new List<FirmwareNotification.DXMPrefix>();
                allPossibleCompatibilites.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                return allPossibleCompatibilites;
            }
        }
        /// <summary>
        /// Sockets are cleared first, so disabling them moves the rules that still exist back to
        /// socket 0. Each rule then drops itself from its registers' usage lists before the
        /// collections are emptied, so no register keeps a reference to a removed rule.
        /// ClientCollection is replaced last with a new list that holds a fresh placeholder.
        /// </summary>
        public void Clear()
        {
            foreach (Client socket in SocketCollection)
            {
                socket.Clear();
            }
            foreach (ModbusTCPWriteRule w in ModbusTCPWriteRules)
            {
                w.ClearRegisterUsageLists();
            }
            ModbusTCPWriteRules.Clear();
            foreach (ModbusTCPReadRule r in ModbusTCPReadRules)
            {
                r.ClearRegisterUsageLists();
            }
            ModbusTCPReadRules.Clear();
            MainClientConfig.Clear();
            MainModbusTCPServer.Clear();
            ModbusTCPRule.ClientCollection = new ObservableCollection<Client>();
            ModbusTCPRule.ClientCollection.Add(new Client(0, MainClientConfig));
        }
        /// <summary>
        /// One client socket, or, with ID 0, the placeholder listed first in
        /// ModbusTCPRule.ClientCollection. Rate and Timeout are kept as whole milliseconds and
        /// exposed both as TimeSpan and as int.
        /// </summary>
        public class Client : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
        {
            private string _Name;
            private int _Enabled, _Rate, _Timeout, _Flags;
            private UInt16 _Port;
            private int _RulesUsingThisClient;
            private IPAddress _hostIP;



            /// <summary>
            /// IsFlexPort compares ID with this config's FlexEntry. The constructor assigns it
            /// before Clear, which raises a change for IsFlexPort.
            /// </summary>
            private ClientConfig clientConfig { get; set; }

            /// <summary>
            /// Static, and set by the ModbusTCP constructor to its rule collections. The Enabled
            /// setter walks them when a listed socket is disabled.
            /// </summary>
            public static ObservableCollection<ModbusTCPReadRule> ReadRules { get; set; }
            public static ObservableCollection<ModbusTCPWriteRule> WriteRules { get; set; }
            public static List<Client> Clients = null;
            /// <summary>
            /// ID is only assigned here. It is set before Clear because Clear builds the default
            /// name from it.
            /// </summary>
            public Client(int id, ClientConfig cfg)
            {
                ID = id;
                OnPropertyChanged(nameof(ID));
                clientConfig = cfg;
                Clear();
            }
            public void Clear()
            {
                FixName();
                Enabled = false;
                Rate = new TimeSpan(DefaultRate);
                Timeout = new TimeSpan(DefaultTO);
                HostIP = new IPAddress(0);
                Flags = 0;
                Port = DefaultPort;
                RulesUsingThisClient = 0;
                OnPropertyChanged(nameof(IsFlexPort));
            }
            public static IProgress<string> AddToAppWatcher { get; set; }
            /// <summary>
            /// True only when the socket is enabled with a non-zero timeout, rate and port and a
            /// host other than 0.0.0.0. The host test compares the text forms of the addresses.
            /// </summary>
            public bool InUse => Enabled && TimeoutInt != 0 && RateInt != 0 && Port != 0 && HostIP.ToString() != IPAddress.Any.ToString();
            public int ID { get; private set; }
            /// <summary>
            /// Compares ID with ClientConfig.FlexEntry. While FlexEntry is at its default 0, this
            /// is true only for the placeholder.
            /// </summary>
            public bool IsFlexPort => ID == clientConfig.FlexEntry;
            /// <summary>
            /// Throws on characters that fail the Standard check. Blank text falls back to
            /// FixName's default. Other text is round-tripped through
            /// DXMConfigUtilities.StringEncoding and cut to MainFile.MAX_NAME_LENGTH characters, so
            /// the stored name can be shorter than the input.
            /// </summary>
            public string Name
            {
                get => _Name;
                set
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        throw new Exception("Invalid characters in name.");
                    }
                    if (string.IsNullOrWhiteSpace(value)) { FixName(); }
                    else
                    {
                        Byte[] data = DXMConfigUtilities.StringEncoding.GetBytes(value);
                        _Name = new string(DXMConfigUtilities.StringEncoding.GetString(data).Take(MainFile.MAX_NAME_LENGTH).ToArray());
                    }
                    OnPropertyChanged(nameof(Name));
                }
            }
            public bool IsPlaceholder => ID == 0;
            /// <summary>
            /// Passes a non-blank value back through Name, so the setter's blank branch is not
            /// entered again.
            /// </summary>
            private void FixName()
            {
                if (!IsPlaceholder)//socket
                {
                    Name = $"Socket {ID}";
                }
                else
                {
                    Name = "Select an enabled socket";
                }
            }
            /// <summary>
            /// Enabling inserts the socket into ModbusTCPRule.ClientCollection at an index equal to
            /// the number of listed entries with a smaller ID, which keeps the list sorted by ID.
            /// Example: with [0, 1, 4] listed, enabling socket 3 counts 0 and 1 and inserts at
            /// index 2, giving [0, 1, 3, 4]. A socket that is already listed is not added twice.
            /// </summary>
            public bool Enabled
            {
                get => _Enabled == 1;
                set
                {
                    if (value)
                    {
                        if (!ModbusTCPRule.ClientCollection.Contains(this))
                        {
                            IEnumerable<Client> enumerable = ModbusTCPRule.ClientCollection.Where(x => x.ID < ID);
                            List<Client> c = enumerable.ToList();

                            ModbusTCPRule.ClientCollection.Insert(c.Count, this);
                        }
                        _Enabled = 1;
                    }
                    else
                    {
                        if (ModbusTCPRule.ClientCollection.Contains(this))
                        {
                            //All rules that were using this now point to nothing.
                            ModbusTCPRule.ClientCollection.Remove(this);

                            // Rules on this socket drop to socket 0. The else branch assigns
                            // SocketInUse to itself, which keeps the value but raises SocketInUse
                            // and SocketUsed. Each rule's displayed socket is then looked up again
                            // now that the collection has changed.
                            foreach (ModbusTCPReadRule r in ReadRules)
                            {
                                if (r.SocketInUse == ID)
                                {
                                    r.SocketInUse = 0;
                                }
                                else
                                {
                                    r.SocketInUse = r.SocketInUse;
                                }

                            }
                            foreach (ModbusTCPWriteRule s in WriteRules)
                            {
                                if (s.SocketInUse == ID)
                                {
                                    s.SocketInUse = 0;
                                }
                                else
                                {
                                    s.SocketInUse = s.SocketInUse;
                                }
                            }
                        }
                        _Enabled = 0;
                    }
                    OnPropertyChanged(nameof(Enabled));
                }
            }
            /// <summary>
            /// Stored in _Rate as whole milliseconds and rebuilt at 10000 ticks per millisecond.
            /// The setter takes the absolute value and accepts only 25 ms up to one hour
            /// (MAXTICKS). Anything else keeps the old rate but still raises the change. Fractions
            /// are truncated, so 40.7 ms is stored as 40.
            /// </summary>
            public TimeSpan Rate
            {
                get => new TimeSpan(_Rate * 10000L);
                set
                {
                    TimeSpan t = value.Duration();
                    if (t.TotalMilliseconds >= MINMS && t.Ticks <= MAXTICKS)
                    {
                        _Rate = (int)t.TotalMilliseconds;
                    }
                    OnPropertyChanged(nameof(Rate));
                }
            }
            /// <summary>
            /// Values under 25 ms are replaced by the 25 ms default rather than ignored. Values
            /// over one hour reach the Rate setter and are ignored there. The long multiplication
            /// avoids int overflow: 3600000 ms becomes 36000000000 ticks.
            /// </summary>
            public int RateInt
            {
                get => (int)Rate.TotalMilliseconds;
                set
                {
                    if (value >= MINMS)
                    {
                        Rate = new TimeSpan(value * 10000L);
                    }
                    else { Rate = new TimeSpan(DefaultRate); }
                }
            }

            /// <summary>
            /// Same storage and upper limit as Rate, but with a 0 ms minimum, so any duration up to
            /// one hour is accepted. A 0 ms timeout keeps InUse false.
            /// </summary>
            public TimeSpan Timeout
            {
                get => new TimeSpan(_Timeout * 10000L);
                set
                {
                    TimeSpan t = value.Duration();
                    if (t.TotalMilliseconds >= MINTO && t.Ticks <= MAXTICKS)
                    {
                        _Timeout = (int)t.TotalMilliseconds;
                    }
                    OnPropertyChanged(nameof(Timeout));
                }
            }
            /// <summary>
            /// Negative values fall back to the 0 ms default.
            /// </summary>
            public int TimeoutInt
            {
                get => (int)Timeout.TotalMilliseconds;
                set
                {
                    if (value >= MINTO)
                    {
                        Timeout = new TimeSpan(value * 10000L);
                    }
                    else { Timeout = new TimeSpan(DefaultTO); }
                }
            }

            /// <summary>
            /// Stored as given, with no range check and without raising PropertyChanged or
            /// FileChanged.
            /// </summary>
            public int Flags
            {
                get => _Flags;
                set
                {
                    _Flags = value;
                }
            }
            /// <summary>
            /// Accepts 0 to 65535 and keeps the old port otherwise. A port of 0 is accepted here
            /// but makes InUse false.
            /// </summary>
            public int Port
            {
                get => _Port;
                set
                {
                    if (value >= 0 && value <= UInt16.MaxValue)
                    {
                        _Port = (UInt16)value;
                    }
                    OnPropertyChanged(nameof(Port));
                }
            }
            /// <summary>
            /// Negative counts are ignored. Like Flags, this setter raises no change notification.
            /// </summary>
            public int RulesUsingThisClient
            {
                get => _RulesUsingThisClient;
                set
                {
                    if (value >= 0)
                    {
                        _RulesUsingThisClient = value;
                    }
                }
            }
            /// <summary>
            /// Text view of HostIP for editing. The setter routes a parsed address through HostIP
            /// so that HostIP's change notification fires.
            /// </summary>
            public string Host
            {
                get => Convert.ToString(_hostIP);
                // The socket grid edits the host as text; text that is not an address leaves it.
                set { if (IPAddress.TryParse(value, out IPAddress ip)) { HostIP = ip; } }
            }
            public IPAddress HostIP//separate method and property for file read/write
            {
                get => _hostIP;
                set
                {
                    _hostIP = value;
                    OnPropertyChanged(nameof(HostIP));
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Every notification, whatever the property, also raises FileChanged with null
            /// arguments, so any edit marks the configuration as modified. CallerMemberName
            /// supplies the calling member's name when no name is passed.
            /// </summary>
            public void OnPropertyChanged([CallerMemberName] string name = "")
            {
                if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
                OnFileChanged(null);
            }
            public event EventHandler FileChanged;
            public void OnFileChanged(EventArgs e)
            {
                if (FileChanged != null) { FileChanged(this, e); }
            }
            public Version MinFirmwareVersion => new Version("2.1.1");
            public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Element;
            public List<string> Verbiage => new List<string> { "Modbus TCP sockets supported from version 2.1.1, on" };
            public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
            {
                get
                {
                    List<FirmwareNotification.DXMPrefix> allPossibleCompatibilites = new List<FirmwareNotification.DXMPrefix>();
                    allPossibleCompatibilites.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                    return allPossibleCompatibilites;
                }
            }
        }
        /// <summary>
        /// Upper limits on the number of write and read rules.
        /// </summary>
        static public int MAX_NUMBER_TCPWRITES => 250;
        static public int MAX_NUMBER_TCPREADS => 250;
        /// <summary>
        /// Static and writable. The constructor's socket loop, ClientConfig.FlexEntry and
        /// ModbusTCPRule.SocketInUse all take their upper bound from it, so a different socket
        /// count has to be set before a ModbusTCP is constructed.
        /// </summary>
        static public int NumberOfClients = 5;
        /// <summary>
        /// Tick values at 10000 ticks per millisecond. DefaultRate is 250000 ticks, or 25 ms, which
        /// equals the minimum rate MINMS. MAXTICKS is 36000000000 ticks, or 3600000 ms.
        /// </summary>
        private const long DefaultRate = 250000,//ticks
                            DefaultTO = 0,
                            MAXTICKS = 36000000000;//1 hour in ticks
        /// <summary>
        /// MINMS is the lowest accepted rate and MINTO the lowest accepted timeout, both in ms.
        /// Port 502 is the standard Modbus TCP port.
        /// </summary>
        private const int MINMS = 25,
                            MINTO = 0,
                            DefaultPort = 502;
        public ClientConfig MainClientConfig { get; private set; }
        public ObservableCollection<ModbusTCPReadRule> ModbusTCPReadRules { get; private set; }
        public ObservableCollection<ModbusTCPWriteRule> ModbusTCPWriteRules { get; private set; }
        public List<Client> SocketCollection { get; private set; }
        public ModbusTCPServer MainModbusTCPServer { get; private set; }
        /// <summary>
        /// Settings shared by all sockets: an on/off value, the socket chosen as flex entry, flags,
        /// and a startup delay kept in whole milliseconds.
        /// </summary>
        public class ClientConfig : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
        {
            private int _Enabled, _Flex, _Flags ;
            /// <summary>
            /// 30000 ms is 30 seconds.
            /// </summary>
            private static int DefaultStartupDelay = 30000;//ms
            private int _Sud;

            public ClientConfig()
            {
                Clear();
            }
            /// <summary>
            /// Restores disabled, no flex entry, zero flags and the 30 s startup delay.
            /// </summary>
            public void Clear()
            {
                EnabledInt = 0;
                FlexEntry = 0;
                Flags = 0;
                StartupDelay = new TimeSpan(DefaultStartupDelay * 10000L);
            }
            public static IProgress<string> AddToAppWatcher { get; set; }
            /// <summary>
            /// Only 0 and 1 are kept, and any other value, such as 2 or -1, is stored as 0. Both
            /// EnabledInt and Enabled are raised so bindings to either one refresh.
            /// </summary>
            public int EnabledInt
            {
                get => _Enabled;
                set
                {
                    if (value == 0 || value == 1) { _Enabled = value; }
                    else
                    {
                        _Enabled = 0;
                    }
                    OnPropertyChanged(nameof(EnabledInt));
                    OnPropertyChanged(nameof(Enabled));
                }
            }
            public bool Enabled
            {
                get => EnabledInt == 1;
                set
                {
                    if (value) { EnabledInt = 1; }
                    else
                    {
                        EnabledInt = 0;
                    }
                }
            }
            /// <summary>
            /// Accepts 0 to NumberOfClients (0 to 5 by default) and keeps the old value otherwise.
            /// A value of 0 matches only the placeholder socket's ID.
            /// </summary>
            public int FlexEntry
            {
                get => _Flex;
                set
                {
                    if (value >= 0 && value <= NumberOfClients) { _Flex = value; }
                    OnPropertyChanged(nameof(FlexEntry));
                }
            }
            public int Flags
            {
                get => _Flags;
                set
                {
                    _Flags = value;
                    OnPropertyChanged(nameof(Flags));
                }
            }
            /// <summary>
            /// Stored as whole milliseconds. The setter takes the absolute value and accepts
            /// anything up to one hour, zero included. Longer values are ignored, but the change is
            /// still raised.
            /// </summary>
            public TimeSpan StartupDelay
            {
                get => new TimeSpan(_Sud * TimeSpan.TicksPerMillisecond);
                set
                {
                    TimeSpan ts = value.Duration();
                    if(ts.Ticks <= MAXTICKS) 
                    {
                        _Sud = (int)ts.TotalMilliseconds;
                    }
                    OnPropertyChanged(nameof(StartupDelay));
                }
            }
            /// <summary>
            /// Negative values become 0 rather than being ignored.
            /// </summary>
            public int StartupDelayInt
            {
                get => (int)StartupDelay.TotalMilliseconds;
                set
                {
                    if (value >= 0) { StartupDelay = new TimeSpan(value * TimeSpan.TicksPerMillisecond); }
                    else
                    {
                        StartupDelay = new TimeSpan(0);
                    }
                }
            }
            /// <summary>
            /// True whenever EnabledInt is not 0. Since EnabledInt only holds 0 or 1, this matches
            /// Enabled.
            /// </summary>
            public bool InUse => EnabledInt != 0;
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = "")
            {
                if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
                OnFileChanged(null);
            }
            public event EventHandler FileChanged;
            public void OnFileChanged(EventArgs e)
            {
                if (FileChanged != null) { FileChanged(this, e); }
            }
            public Version MinFirmwareVersion => new Version("2.1.1");
            public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Element;
            public List<string> Verbiage => new List<string> { "Modbus TCP client config supported from version 2.1.1, on" };
            public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
            {
                get
                {
                    List<FirmwareNotification.DXMPrefix> allPossibleCompatibilites = new List<FirmwareNotification.DXMPrefix>();
                    allPossibleCompatibilites.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                    return allPossibleCompatibilites;
                }
            }
        }
        /// <summary>
        /// A read rule adds three things to the base validation. It refuses registers in
        /// RegFile.VirtualRegisters, keeps Count even when the local register is a float, and lists
        /// itself in each covered register's UsedInModbusTCPReadRules.
        /// </summary>
        public class ModbusTCPReadRule : ModbusTCPRule, IDXMConfigCleanUp
        {
            /// <summary>
            /// The base constructor runs Clear first, so Mode is Uninitialized during those default
            /// assignments and becomes Read only afterwards.
            /// </summary>
            public ModbusTCPReadRule() : base()
            {
                Mode = RuleMode.Read;
            }
            /// <summary>
            /// The parameterless base constructor still runs implicitly, so Clear has set defaults
            /// before this body. The source is rejected only when it is both not InUse and not a
            /// read rule; the copy is then disabled, flagged with errors and left Uninitialized.
            /// Otherwise Count is copied before LocalReg, so LocalReg's float check sees the copied
            /// count. Enabled is copied after SocketInUse, so a disabled source ends up with socket
            /// 0.
            /// </summary>
            public ModbusTCPReadRule(ModbusTCPRule rule)
            {
                if (!rule.InUse && rule.Mode != RuleMode.Read)
                {
                    Enabled = false;
                    HasErrors = true;
                    Mode = RuleMode.Uninitialized;
                }
                else
                {
                    Count = rule.Count; LocalReg = rule.LocalReg; RemoteReg = rule.RemoteReg; SocketInUse = rule.SocketInUse;
                    ModbusID = rule.ModbusID; Enabled = rule.Enabled; Mode = rule.Mode; Flags = rule.Flags; Name = rule.Name;
                }
            }

            /// <summary>
            /// Usage lists are cleared while LocalRegsInUse still holds the old registers. The base
            /// setter then revalidates and rebuilds that list, and Propagate adds this rule to the
            /// new registers. A virtual register is ignored and the old LocalReg kept; a value
            /// missing from LocalRegSet is ignored by the base setter.
            /// </summary>
            public override int LocalReg
            {
                get => base.LocalReg;
                set
                {
                    ClearRegisterUsageLists();
                    if(!RegFile.VirtualRegisters.ContainsKey(value))
                    {
                        base.LocalReg = value;
                        // For floats, Count is tracked at twice the local register count (see
                        // LocalRegisterCount), so an odd Count is raised to the next even number:
                        // 5 becomes 6.
                        if(RegFile.LocalRegSet[base.LocalReg].IsFloat && Count % 2 != 0)
                        {
                            Count += 1;//There are no problems with going over the precisely 100 register per rule limit since we're pushing it up to an even number.
                        }
                    }
                    Propagate();
                }
            }
            /// <summary>
            /// For a float local register, an odd request is moved away from the current value to
            /// stay even. With Count 4, asking for 5 gives 6 and asking for 3 gives 2. Rounding 1
            /// down gives 0 and rounding 101 up gives 102; the base setter rejects both and keeps
            /// the old count. Usage lists are cleared and propagated around the base setter as in
            /// LocalReg.
            /// </summary>
            public override int Count
            {
                get => base.Count;
                set
                {
                    ClearRegisterUsageLists();
                    if(RegFile.LocalRegSet[base.LocalReg].IsFloat && value % 2 != 0)
                    {
                        if(value > _Count) { value += 1;}
                        else { value-= 1;}
                    }
                   
                    base.Count = value; 
                    Propagate();
                }
            }
            /// <summary>
            /// Adds this rule once to the read-rule list of every register in LocalRegsInUse. When
            /// validation failed that list is empty, so nothing is added.
            /// </summary>
            private void Propagate()
            {
                foreach (var reg in LocalRegsInUse)
                {
                    if (!reg.UsedInModbusTCPReadRules.Contains(this))
                    {
                        reg.UsedInModbusTCPReadRules.Add(this);
                    }
                }
            }
            /// <summary>
            /// Removes every occurrence of this rule from those lists, not just the first.
            /// ModbusTCP.Clear calls this before dropping the rule.
            /// </summary>
            public void ClearRegisterUsageLists()
            {
                foreach (var reg in LocalRegsInUse)
                {
                    while (reg.UsedInModbusTCPReadRules.Contains(this))
                    {
                        reg.UsedInModbusTCPReadRules.Remove(this);
                    }
                }
            }
        }
        /// <summary>
        /// Shared part of read and write rules: Count registers starting at RemoteReg on the device
        /// behind socket SocketInUse, mapped to local registers starting at LocalReg. Register
        /// setters ignore out-of-range input and then call BasicValidate, which records errors for
        /// INotifyDataErrorInfo and rebuilds LocalRegsInUse. RegFile is static and must be assigned
        /// before any rule is constructed, because the constructor's Clear already reads it.
        /// </summary>
        public class ModbusTCPRule : INotifyPropertyChanged, IMinFirmwareVersion, INotifyDataErrorInfo, IFileChanged
        {
            protected int _Enabled, _SocketInUse,
                _ModbusID, _Count, _LocalReg, _RemoteReg, _Flags;
            protected RuleMode _Mode;
            protected string _Name;
            /// <summary>
            /// Largest Count a rule can hold. LocalRegisterCount's setter also clamps to it after
            /// doubling for floats.
            /// </summary>
            static public int MAX_REG_QTY => 100;
            public enum RuleMode
            {
                Uninitialized = 0,
                Read = 1,
                Write = 2
            }
            /// <summary>
            /// The values double as bits in Flags. in_reg is bit 0x2, and hold_reg, being 0, is
            /// simply the absence of that bit.
            /// </summary>
            public enum ModbusTCPRemoteTypes
            {
                [Description("Holding register")]
                hold_reg = 0x0,
                [Description("Input register")]
                in_reg = 0x2
            }
            protected static readonly String ERRORReadCountRemoteOutOfRange = "Reading non-existant remote registers";
            protected static readonly String ERRORCountRemoteOutOfRange = "Writing to non-existant remote registers";
            protected static readonly String ERRORCrossingBoundaries = "Crossing register boundaries is disallowed";
            protected static readonly String ERROROutOfLocalRegisterRange = "Out of local register range";


            /// <summary>
            /// ErrorCollection and LocalRegsInUse are created before Clear. The setters Clear calls
            /// run BasicValidate and, through the subclasses' virtual overrides, walk
            /// LocalRegsInUse.
            /// </summary>
            public ModbusTCPRule()
            {
                ErrorCollection = new Dictionary<string, List<string>>();
                LocalRegsInUse = new ObservableCollection<LocalRegisterPresenter>();
                Clear();
            }
            /// <summary>
            /// Each register setter here revalidates, so errors from an early step can be replaced
            /// by the later ones. LocalReg = 1 is ignored if register 1 is in neither register set.
            /// Enabled = true comes after SocketInUse = 0, so the rule ends up enabled but on no
            /// socket, and InUse is false.
            /// </summary>
            public void Clear()
            {
                Mode = RuleMode.Uninitialized;
                SocketInUse = 0;
                Enabled = true;
                ModbusID = 1;

                LocalReg = 1;
                RemoteReg = 1;
                Count = 1;
                LocalRegisterCount = 1;
                Flags = 0;
                Name = "New rule";
            }
            public static IProgress<string> AddToAppWatcher { get; set; }
            public static ObservableCollection<Client> ClientCollection { get; set; }
            public static RegisterFile RegFile { get; internal set; } = null;
            /// <summary>
            /// Requires no validation errors, a read or write mode, a socket other than the
            /// placeholder 0, and Enabled.
            /// </summary>
            public bool InUse => !HasErrors && Mode != RuleMode.Uninitialized && SocketInUse != 0 && Enabled;
            /// <summary>
            /// Disabling also resets SocketInUse to 0. Enabling again does not restore the previous
            /// socket.
            /// </summary>
            public bool Enabled//Write rules must clear out register access lists when disabled. Otherwise, stabby stabby errors come out.
            {
                get => _Enabled == 1;
                set
                {
                    if (value)
                    { _Enabled = 1;}
                    else
                    {
                        _Enabled = 0;
                        SocketInUse = 0;
                    }
                    OnPropertyChanged(nameof(Enabled));
                }
            }
            /// <summary>
            /// Accepts 0 to 255 and keeps the old ID otherwise. Unlike the register setters, it
            /// does not revalidate.
            /// </summary>
            public int ModbusID
            {
                get => _ModbusID;
                set
                {
                    if (value >= 0 && value <= 255) { _ModbusID = value; }
                    OnPropertyChanged(nameof(ModbusID));
                }
            }
            /// <summary>
            /// Accepts 1 to MAX_REG_QTY (100) and keeps the old count otherwise. BasicValidate runs
            /// either way and raises the register change notifications.
            /// </summary>
            virtual public int Count
            {
                get => _Count;
                set
                {
                    if (value > 0 && value <= MAX_REG_QTY) { _Count = value; }
                    BasicValidate();
                }
            }
            
            /// <summary>
            /// Count expressed in local registers. For a float register it is halved with a floor
            /// of 1, so Count 6 gives 3 and Count 1 gives 1. For other registers it equals Count.
            /// </summary>
            virtual public int LocalRegisterCount
            {
                get
                {
                    int t = Count;
                    if (RegFile.LocalRegSet.ContainsKey(LocalReg) && RegFile.LocalRegSet[LocalReg].IsFloat)
                    {
                        t /= 2;//If it's a float, the windows app tracks non-floats. 
                        if (t <= 1) { t = 1; }
                    }
                    return t;
                }
                // Converts back to Count: values below 1 become 1, floats are doubled, and the
                // result is capped at 100. A float count of 60 becomes 120 and then 100. The
                // assignment goes through the virtual Count, so a read rule's even-count
                // adjustment also applies.
                set
                {
                    if (value <= 0) { value = 1; }

                    //If we're dealing with a float, we need to track the Windows register count in the link count, which is double for floats.
                    if (RegFile.LocalRegSet.ContainsKey(LocalReg) && RegFile.LocalRegSet[LocalReg].IsFloat) { value *= 2; }

                    if (value > MAX_REG_QTY) { value = MAX_REG_QTY; }

                    Count = value;
                    BasicValidate();
                }
            }
            /// <summary>
            /// A register from LocalRegSet is taken. If it is a float, Count is adjusted by the
            /// round trip through LocalRegisterCount: Count 5 reads as 2 and is written back as 4,
            /// while Count 1 reads as 1 and becomes 2. A virtual register is taken without
            /// adjustment, and any other value is ignored.
            /// </summary>
            virtual public int LocalReg
            {
                get => _LocalReg;
                set
                {
                    if (RegFile.LocalRegSet.ContainsKey(value))
                    {
                        _LocalReg = value;
                        if (RegFile.LocalRegSet[LocalReg].IsFloat)
                        {
                            LocalRegisterCount = LocalRegisterCount;//Force Count recalc
                        }
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(value))
                    {
                        _LocalReg = value;
                    }
                    BasicValidate();
                }
            }
            /// <summary>
            /// Asks RegFile.RegisterAddition for the register reached from LocalReg over the rule's
            /// local count, halving _Count for floats. Returns 0 when LocalReg is in neither
            /// register set.
            /// </summary>
            public int UpperLocalReg
            {
                get
                {
                    int local = 0;
                    if (RegFile.LocalRegSet.ContainsKey(LocalReg) || RegFile.VirtualRegisters.ContainsKey(LocalReg))
                    {
                        if (RegFile.LocalRegSet.ContainsKey(LocalReg) && RegFile.LocalRegSet[LocalReg].IsFloat)
                        {
                            RegFile.RegisterAddition(_LocalReg, (_Count / 2), out local, true);
                        }
                        else
                        {
                            RegFile.RegisterAddition(_LocalReg, _Count, out local, true);
                        }
                    }
                    return local;
                }
            }
            virtual public int RemoteReg
            {
                get => _RemoteReg;
                set
                {
                    // Accepts only 1 to 65535. The end of the range is checked separately through
                    // UpperRemoteReg in BasicValidate.
                    if (value >= 1 && value <= 65535) { _RemoteReg = value; }
                    BasicValidate();
                }
            }
            /// <summary>
            /// Last remote register covered, using the full Count. RemoteReg 65530 with Count 10
            /// gives 65539, which BasicValidate flags as out of range.
            /// </summary>
            public int UpperRemoteReg => _RemoteReg + Count - 1;

            /// <summary>
            /// Raises RemoteRegType as well, because that property is read from these bits.
            /// </summary>
            public int Flags
            {
                get => _Flags;
                set
                {
                    _Flags = value;
                    OnPropertyChanged(nameof(Flags));
                    OnPropertyChanged(nameof(RemoteRegType));
                }
            }
            /// <summary>
            /// Reads as input register when bit 0x2 is set in Flags, holding register otherwise.
            /// </summary>
            public ModbusTCPRemoteTypes RemoteRegType
            {
                get
                {//This enum is sent straight to the device.
                    if ((Flags & (int)ModbusTCPRemoteTypes.in_reg) > 0) { return ModbusTCPRemoteTypes.in_reg; }
                    else { return ModbusTCPRemoteTypes.hold_reg; }
                }
                // Clears the bits of every enum value, then ORs in the chosen one, leaving other
                // flag bits untouched. Flags 0x7 set to hold_reg becomes 0x5; set to in_reg it
                // stays 0x7.
                set
                {
                    int v = Flags;
                    foreach (int i in Enum.GetValues(typeof(ModbusTCPRemoteTypes)))
                    {
                        v &= ~i;
                    }
                    Flags = (v | (int)value);
                }
            }
            /// <summary>
            /// Same character check, encoding round trip and MainFile.MAX_NAME_LENGTH cut as the
            /// socket name, but blank text is stored as given.
            /// </summary>
            public string Name
            {
                get => _Name;
                set
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        throw new Exception("Invalid characters in name.");
                    }
                    Byte[] data = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    _Name = new string(DXMConfigUtilities.StringEncoding.GetString(data).Take(MainFile.MAX_NAME_LENGTH).ToArray());
                    OnPropertyChanged(nameof(Name));
                }
            }
            /// <summary>
            /// The subclass constructors set Read or Write, and Clear resets it to Uninitialized.
            /// </summary>
            public RuleMode Mode
            {
                get => _Mode;
                protected set
                { _Mode = value; OnPropertyChanged(nameof(Mode)); }
            }
            /// <summary>
            /// Accepts 0 to NumberOfClients and keeps the old value otherwise. SocketUsed is raised
            /// too because it is derived from this number.
            /// </summary>
            public int SocketInUse
            {
                get => _SocketInUse;
                set
                {
                    if (value >= 0 && value <= ModbusTCP.NumberOfClients)
                    {
                        _SocketInUse = value;
                    }
                    OnPropertyChanged(nameof(SocketInUse));
                    OnPropertyChanged(nameof(SocketUsed));
                }
            }
            /// <summary>
            /// Returns the ClientCollection entry whose ID equals SocketInUse, or the first entry,
            /// the placeholder, when that socket is not listed. Example: SocketInUse 3 with socket
            /// 3 disabled returns the placeholder. First() needs ClientCollection to hold at least
            /// one entry.
            /// </summary>
            public Client SocketUsed
            {
                get
                {
                    IEnumerable<Client> enumerable = ClientCollection.Where(x => x.ID == SocketInUse);
                    Client first = ClientCollection.First();
                    List<Client> foundClients = enumerable.ToList();
                    if (foundClients.Count >= 1)
                    {
                        first = enumerable.ToList().First();
                    }
                    return first;
                }
            }
            /// <summary>
            /// Registers covered by the rule, rebuilt by BasicValidate. The subclasses read it to
            /// maintain each register's back-references.
            /// </summary>
            public ObservableCollection<LocalRegisterPresenter> LocalRegsInUse { get; protected set; }
            #region Validate
            /// <summary>
            /// Empties each property's list but keeps its key, raising ErrorsChanged for each so
            /// bound views clear their messages.
            /// </summary>
            protected void RemoveAllErrors()
            {
                foreach (string key in ErrorCollection.Keys.ToList())
                {
                    ErrorCollection[key].Clear();
                    RaiseErrorsChanged(key);
                }
                HasErrors = false;
            }
            /// <summary>
            /// Starts from no errors. It checks that LocalRegisterCount registers from LocalReg do
            /// not cross a register boundary, which RegisterAddition reports by returning false. It
            /// also checks that UpperRemoteReg stays within 65535, worded for read or write by
            /// Mode. LocalRegsInUse is emptied every time and refilled only without errors, so an
            /// invalid rule lists no local registers.
            /// </summary>
            protected void BasicValidate()
            {
                RemoveAllErrors();
                int dontcare = 0;
                if (!RegFile.RegisterAddition(LocalReg, LocalRegisterCount, out dontcare, true))
                {
                    AddError("LocalReg", ERRORCrossingBoundaries, false);
                    HasErrors = true;
                }
                if (UpperRemoteReg > 65535)
                {
                    if (Mode == RuleMode.Read)
                    { AddError("RemoteReg", ERRORReadCountRemoteOutOfRange, false); }
                    else
                    {
                        AddError("RemoteReg", ERRORCountRemoteOutOfRange, false);
                    }
                    HasErrors = true;
                }

                LocalRegsInUse.Clear();
                if (!HasErrors)
                {
                    // RegisterAddition is called with offsets 1 to LocalRegisterCount. Each
                    // resulting register is added once, taken from LocalRegSet or VirtualRegisters
                    // depending on which set LocalReg belongs to, and the used list skips a
                    // register returned for more than one offset.
                    List<int> used = new List<int>();
                    if (RegFile.LocalRegSet.ContainsKey(LocalReg))
                    {
                        for (int i = 1; i <= LocalRegisterCount; i++)
                        {
                            RegFile.RegisterAddition(LocalReg, i, out int reg, false);
                            if (!used.Contains(reg))
                            {
                                LocalRegsInUse.Add(RegFile.LocalRegSet[reg]);
                                used.Add(reg);
                            }
                        }
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(LocalReg))
                    {
                        for (int i = 1; i <= LocalRegisterCount; i++)
                        {
                            RegFile.RegisterAddition(LocalReg, i, out int reg, false);
                            if (!used.Contains(reg))
                            {
                                LocalRegsInUse.Add(RegFile.VirtualRegisters[reg]);
                                used.Add(reg);
                            }
                        }
                    }
                }
                // Raises every register-related property at once, so an edit of Count, LocalReg or
                // RemoteReg refreshes all derived values. Each raise also fires FileChanged.
                OnPropertyChanged(nameof(Count));
                OnPropertyChanged(nameof(LocalReg));
                OnPropertyChanged(nameof(UpperLocalReg));
                OnPropertyChanged(nameof(LocalRegisterCount));
                OnPropertyChanged(nameof(RemoteReg));
                OnPropertyChanged(nameof(UpperRemoteReg));
            }
            #endregion

            #region Property Changer

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = "")
            {
                if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
                OnFileChanged(null);
            }

            public event EventHandler FileChanged;
            public void OnFileChanged(EventArgs e)
            {
                if (FileChanged != null) { FileChanged(this, e); }
            }
            #endregion

            public Version MinFirmwareVersion => new Version("2.1.1");
            public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Element;
            public List<string> Verbiage => new List<string> { "Modbus TCP rules supported from version 2.1.1, on" };
            public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
            {
                get
                {
                    List<FirmwareNotification.DXMPrefix> allPossibleCompatibilites = new List<FirmwareNotification.DXMPrefix>();
                    allPossibleCompatibilites.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                    return allPossibleCompatibilites;
                }
            }

            /// <summary>
            /// Returns null for a blank name or a property with no entry. Otherwise it returns the
            /// live list, which can be empty after RemoveAllErrors.
            /// </summary>
            public IEnumerable GetErrors(string prop)
            {
                if (string.IsNullOrWhiteSpace(prop) || !ErrorCollection.ContainsKey(prop)) { return null; }
                return ErrorCollection[prop];
            }
            public bool HasErrors { get; protected set; }
            protected Dictionary<string, List<String>> ErrorCollection;
            public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
            /// <summary>
            /// Ignores a message already listed for the property. Errors are inserted at the front
            /// and warnings appended, so errors come first.
            /// </summary>
            protected void AddError(string prop, string errorMessage, bool isWarning = false)
            {
                if (!ErrorCollection.ContainsKey(prop)) { ErrorCollection[prop] = new List<string>(); }
                if (!ErrorCollection[prop].Contains(errorMessage))
                {
                    if (isWarning)
                    { ErrorCollection[prop].Add(errorMessage); }
                    else { ErrorCollection[prop].Insert(0, errorMessage); }
                    RaiseErrorsChanged(prop);
                }
            }
            /// <summary>
            /// Unlike RemoveAllErrors, this deletes the property's key once its last message is
            /// gone.
            /// </summary>
            protected void RemoveError(string prop, string errorMessage)
            {
                if (ErrorCollection.ContainsKey(prop) && ErrorCollection[prop].Contains(errorMessage))
                {
                    ErrorCollection[prop].Remove(errorMessage);
                    if (ErrorCollection[prop].Count == 0) { ErrorCollection.Remove(prop); }
                    RaiseErrorsChanged(prop);
                }
            }
            protected void RaiseErrorsChanged(string prop)
            {
                if (ErrorsChanged != null)
                { ErrorsChanged(this, new DataErrorsChangedEventArgs(prop)); }
            }
        }
        /// <summary>
        /// A write rule accepts both real and virtual local registers. It records itself only in
        /// the UsedInModbusTCPWriteRules list of registers found in RegFile.LocalRegSet.
        /// </summary>
        public class ModbusTCPWriteRule : ModbusTCPRule, IDXMConfigCleanUp
        {
            public ModbusTCPWriteRule() : base()
            {
                Mode = RuleMode.Write;
            }
            /// <summary>
            /// Uses the same acceptance test and copy order as the read rule's copy constructor,
            /// with Write in place of Read.
            /// </summary>
            public ModbusTCPWriteRule(ModbusTCPRule rule)
            {
                if (!rule.InUse && rule.Mode != RuleMode.Write)
                {
                    Enabled = false;
                    HasErrors = true;
                    Mode = RuleMode.Uninitialized;
                }
                else
                {
                    Count = rule.Count; LocalReg = rule.LocalReg; RemoteReg = rule.RemoteReg; SocketInUse = rule.SocketInUse;
                    ModbusID = rule.ModbusID; Enabled = rule.Enabled; Mode = rule.Mode; Flags = rule.Flags; Name = rule.Name;
                }
            }

            /// <summary>
            /// Clears usage lists against the old LocalRegsInUse, lets the base setter revalidate
            /// and rebuild it, then propagates to the new registers.
            /// </summary>
            public override int LocalReg
            {
                get => base.LocalReg;
                set
                {
                    ClearRegisterUsageLists();
                    base.LocalReg = value;
                    Propagate();
                }
            }
            /// <summary>
            /// Wrapped the same way as LocalReg, so a count change made through this property moves
            /// the rule between registers' usage lists.
            /// </summary>
            public override int LocalRegisterCount
            {
                get => base.LocalRegisterCount;
                set
                {
                    ClearRegisterUsageLists();
                    base.LocalRegisterCount = value;
                    Propagate();
                }
            }

            /// <summary>
            /// Registers whose ID is not in LocalRegSet, such as virtual ones, are skipped.
            /// </summary>
            private void Propagate()
            {
                foreach (var reg in LocalRegsInUse)
                {
                    if(RegFile.LocalRegSet.ContainsKey(reg.ID))
                    {
                        if (!reg.UsedInModbusTCPWriteRules.Contains(this))
                        {
                            reg.UsedInModbusTCPWriteRules.Add(this);
                        }
                    }
                }
            }
            public void ClearRegisterUsageLists()
            {
                foreach (var reg in LocalRegsInUse)
                {
                    if (RegFile.LocalRegSet.ContainsKey(reg.ID))
                    {
                        while (reg.UsedInModbusTCPWriteRules.Contains(this))
                        {
                            reg.UsedInModbusTCPWriteRules.Remove(this);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Server settings. Timeout is limited to the values in the static TimeoutOptions list, and
        /// Enabled follows Timeout: 1 for any non-zero timeout, 0 for Off.
        /// </summary>
        public class ModbusTCPServer : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
        {
            private byte _enabled;
            public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
            /// <summary>
            /// Until some server is cleared, the list holds only Off (0). It is static, so every
            /// instance shares it.
            /// </summary>
            static Tuple<uint, string>[] _timeoutOptions = new Tuple<uint, string>[] { new Tuple<uint, string>(0, "Off") };
            public static Tuple<uint, string>[] TimeoutOptions {
                get => _timeoutOptions;
                private set 
                {
                    _timeoutOptions = value;
                    OnStaticPropertyChanged(nameof(TimeoutOptions));
                }
            }

            /// <summary>
            /// Clear runs first because it fills TimeoutOptions. The requested timeout is then
            /// accepted only if it is one of those options; otherwise the server stays at 0 and
            /// disabled.
            /// </summary>
            public ModbusTCPServer(uint timeout = 0)
            {
                Clear();
                Timeout = timeout;
            }


            /// <summary>
            /// Options are in milliseconds: 120000 is 2 minutes and 30 * 60000 = 1800000 is 30
            /// minutes. Replacing the static list raises StaticPropertyChanged, whichever instance
            /// is cleared.
            /// </summary>
            public void Clear()
            {
                TimeoutOptions = new Tuple<uint, string>[] { new Tuple<uint, string>(0, "Off"), 
                                                             new Tuple<uint, string>(120000, "2 minutes"), 
                                                             new Tuple<uint, string>(300000, "5 minutes"), 
                                                             new Tuple<uint, string>(600000, "10 minutes"), 
                                                             new Tuple<uint, string>(30 * 60000, "30 minutes")};
                Enabled = 0;
                Port = 502;
                Timeout = 0;
            }
            public byte Enabled { get => _enabled; set { _enabled = value; OnPropertyChanged(nameof(Enabled)); } }

            private ushort _port;
            public ushort Port
            {
                get => _port;
                set { _port = value; OnPropertyChanged(nameof(Port)); }
            }

            private uint _timeout;
            /// <summary>
            /// A value not among TimeoutOptions is ignored, and Enabled is recomputed from the
            /// stored timeout either way. Setting 300000 stores it and sets Enabled to 1. Setting
            /// 12345 is ignored, and Enabled keeps matching the previous timeout.
            /// </summary>
            public uint Timeout {
                get => _timeout;
                set{
                    if(TimeoutOptions.Any(x => x.Item1 == value)) { _timeout = value; }
                    Enabled = (Timeout == 0) ? (byte)0 : (byte)1;
                    OnPropertyChanged(nameof(Timeout));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([CallerMemberName] string name = "")
            {
                if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
                OnFileChanged(null);
            }

            /// <summary>
            /// Raised with a null sender because TimeoutOptions belongs to the type rather than to
            /// an instance.
            /// </summary>
            public static void OnStaticPropertyChanged(string propertyName)
            {
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
            }

            public event EventHandler FileChanged;
            public void OnFileChanged(EventArgs e)
            {
                if (FileChanged != null) { FileChanged(this, e); }
            }

            /// <summary>
            /// The server needs firmware 3.1.0, later than the 2.1.1 of the other Modbus TCP parts.
            /// </summary>
            public Version MinFirmwareVersion => new Version("3.1.0");
            public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Element;
            public List<string> Verbiage => new List<string> { "Modbus TCP Server supported from version 3.1.0, on" };
            public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
            {
                get
                {
                    List<FirmwareNotification.DXMPrefix> allPossibleCompatibilites = new List<FirmwareNotification.DXMPrefix>();
                    allPossibleCompatibilites.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                    return allPossibleCompatibilites;
                }
            }
        }
    }
}
