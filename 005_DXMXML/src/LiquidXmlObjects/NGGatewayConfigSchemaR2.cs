// Configuration file classes of schema NGGatewayConfigSchemaR2: each class is one element of the configuration file, each
// scalar member one attribute of it (lower-case name), each list a repeated child element. They are read and
// written through LxSerializer; NGGatewayConfigSchemaR2Validator checks a file against NGGatewayConfigSchemaR2.xsd (embedded).
using System.ComponentModel;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns
{
    // The document root <configuration>.
    [XmlType("configuration")]
    [XmlRoot("configuration")]
    public partial class ConfigurationElm
    {
        /// <summary>
        /// Each &lt;astro_clock&gt; child of &lt;configuration&gt; becomes one entry. XmlElement on
        /// a List makes the items plain repeated siblings with no wrapper element around the group.
        /// The initializer means a file without such a child leaves an empty list, never null, so
        /// code can read Count or call Add at once. XmlRoot gives the root no namespace, so a file
        /// whose root is in a namespace, or is not named configuration, is rejected on reading.
        /// Children and attributes not declared anywhere here are skipped on reading, so they are
        /// gone once the object is written back.
        /// </summary>
        [XmlElement("astro_clock")]
        public List<Astro_ClockElm> Astro_Clocks { get; set; } = new List<Astro_ClockElm>();
        /// <summary>
        /// The property name has a doubled s from pluralising canbus. The XML name comes only from
        /// the string in the attribute. Renaming the property keeps existing files readable, but
        /// editing the string changes which elements are read and written. Two &lt;canbus&gt;
        /// siblings give Count 2, in file order.
        /// </summary>
        [XmlElement("canbus")]
        public List<CanbusElm> Canbuss { get; set; } = new List<CanbusElm>();
        /// <summary>
        /// Members are written in declaration order, so on output every device_sync sibling follows
        /// all canbus siblings and comes before any email_recipient. Input may interleave them:
        /// canbus, device_sync, canbus reads as two Canbuss entries and one Device_Syncs entry, and
        /// is written back as canbus, canbus, device_sync.
        /// </summary>
        [XmlElement("device_sync")]
        public List<Device_SyncElm> Device_Syncs { get; set; } = new List<Device_SyncElm>();
        /// <summary>
        /// Holds the &lt;email_recipient&gt; groups. Each group lists its own mailto children, so
        /// one group can describe several mails, and several groups can sit side by side under the
        /// root.
        /// </summary>
        [XmlElement("email_recipient")]
        public List<Email_RecipientElm> Email_Recipients { get; set; } = new List<Email_RecipientElm>();
        /// <summary>
        /// One Email_ServerElm per &lt;email_server&gt; sibling. Each holds a single Server
        /// property rather than a list.
        /// </summary>
        [XmlElement("email_server")]
        public List<Email_ServerElm> Email_Servers { get; set; } = new List<Email_ServerElm>();
        /// <summary>
        /// Nothing in these classes limits this to one entry. A caller that wants a single file
        /// description must handle both Count 0, when the element is absent, and Count above 1.
        /// </summary>
        [XmlElement("file_info")]
        public List<File_InfoElm> File_Infos { get; set; } = new List<File_InfoElm>();
        /// <summary>
        /// Counts only the &lt;fwall&gt; siblings. The addr, config, ip and phone children inside
        /// each one live on that FwallElm, so two fwall siblings keep separate rule sets.
        /// </summary>
        [XmlElement("fwall")]
        public List<FwallElm> Fwalls { get; set; } = new List<FwallElm>();
        /// <summary>
        /// Each &lt;gps&gt; sibling wraps one optional unit child. Count here is the number of gps
        /// elements, not of units.
        /// </summary>
        [XmlElement("gps")]
        public List<GpsElm> Gpss { get; set; } = new List<GpsElm>();
        /// <summary>
        /// Each http_push entry carries its own cdns, dns and hdr lists plus one push child. The
        /// lists of two http_push siblings are kept apart and never merged.
        /// </summary>
        [XmlElement("http_push")]
        public List<Http_PushElm> Http_Pushes { get; set; } = new List<Http_PushElm>();
        /// <summary>
        /// Each &lt;iot&gt; sibling holds at most one mqtt child but any number of pub and sub
        /// children. All of them belong to that IotElm.
        /// </summary>
        [XmlElement("iot")]
        public List<IotElm> Iots { get; set; } = new List<IotElm>();
        /// <summary>
        /// Each lcd_params sibling holds a single reg child, so describing several registers takes
        /// several lcd_params siblings. In local_regs, by contrast, one sibling holds many reg
        /// children.
        /// </summary>
        [XmlElement("lcd_params")]
        public List<Lcd_ParamsElm> Lcd_Paramss { get; set; } = new List<Lcd_ParamsElm>();
        /// <summary>
        /// One entry per &lt;local_regs&gt; sibling. The registers themselves are in each entry's
        /// Regs list.
        /// </summary>
        [XmlElement("local_regs")]
        public List<Local_RegsElm> Local_Regss { get; set; } = new List<Local_RegsElm>();
        /// <summary>
        /// This property name drops the extra s that most of its siblings get, but it still maps to
        /// repeated &lt;log_files&gt; elements.
        /// </summary>
        [XmlElement("log_files")]
        public List<Log_FilesElm> Log_Files { get; set; } = new List<Log_FilesElm>();
        /// <summary>
        /// One entry per &lt;master_mode&gt; sibling. Each has a single mode child, which is null
        /// when absent.
        /// </summary>
        [XmlElement("master_mode")]
        public List<Master_ModeElm> Master_Modes { get; set; } = new List<Master_ModeElm>();
        /// <summary>
        /// One entry per &lt;modbus_tcp&gt; sibling. Client and rule lists inside one entry stay
        /// with that entry.
        /// </summary>
        [XmlElement("modbus_tcp")]
        public List<Modbus_TcpElm> Modbus_Tcps { get; set; } = new List<Modbus_TcpElm>();
        /// <summary>
        /// One entry per &lt;profinet&gt; sibling, each with an optional io child.
        /// </summary>
        [XmlElement("profinet")]
        public List<ProfinetElm> Profinets { get; set; } = new List<ProfinetElm>();
        /// <summary>
        /// Each rtu_device sibling pairs an optional bus child and an optional dev child. Either
        /// may be null after reading, independently of the other.
        /// </summary>
        [XmlElement("rtu_device")]
        public List<Rtu_DeviceElm> Rtu_Devices { get; set; } = new List<Rtu_DeviceElm>();
        /// <summary>
        /// Read rules and write rules use two separate RuleElm types with different attribute sets.
        /// A rule object from this list cannot be added to Rtu_Writes.
        /// </summary>
        [XmlElement("rtu_read")]
        public List<Rtu_ReadElm> Rtu_Reads { get; set; } = new List<Rtu_ReadElm>();
        /// <summary>
        /// One entry per &lt;rtu_server&gt; sibling, each with an optional dev child.
        /// </summary>
        [XmlElement("rtu_server")]
        public List<Rtu_ServerElm> Rtu_Servers { get; set; } = new List<Rtu_ServerElm>();
        /// <summary>
        /// Written after every rtu_server sibling, since output follows declaration order.
        /// </summary>
        [XmlElement("rtu_write")]
        public List<Rtu_WriteElm> Rtu_Writes { get; set; } = new List<Rtu_WriteElm>();
        /// <summary>
        /// The items are ScriptsElm, each wrapping one script child. Scripts.Count therefore counts
        /// &lt;scripts&gt; siblings, and each script sits one level lower.
        /// </summary>
        [XmlElement("scripts")]
        public List<ScriptsElm> Scripts { get; set; } = new List<ScriptsElm>();
        /// <summary>
        /// Each server_params sibling groups five single children: cell_info, cx, eth, maint and
        /// server. Any of them may be null.
        /// </summary>
        [XmlElement("server_params")]
        public List<Server_ParamsElm> Server_Paramss { get; set; } = new List<Server_ParamsElm>();
        /// <summary>
        /// One entry per &lt;sms&gt; sibling. The recipients are in each entry's own list.
        /// </summary>
        [XmlElement("sms")]
        public List<SmsElm> Smss { get; set; } = new List<SmsElm>();
        /// <summary>
        /// TimekeepersElm has a list with this same name one level down. Here the name counts
        /// &lt;timekeepers&gt; siblings, while the inner list holds the &lt;timekeeper&gt; children
        /// of each one.
        /// </summary>
        [XmlElement("timekeepers")]
        public List<TimekeepersElm> Timekeepers { get; set; } = new List<TimekeepersElm>();

        [XmlType("Astro_ClockElm")]
        public partial class Astro_ClockElm
        {
            /// <summary>
            /// Null when the astro_clock element has no set child. A null value writes nothing, but
            /// an empty SetElm with no values writes &lt;set /&gt; without attributes, so presence
            /// of the element and presence of its attributes are separate things.
            /// </summary>
            [XmlElement("set")]
            public Astro_ClockElm.SetElm Set { get; set; }

            [XmlType("Astro_ClockElm_SetElm")]
            public partial class SetElm
            {
                /// <summary>
                /// Code should use this nullable value: null means the dst attribute is absent.
                /// XmlIgnore hides it from the serializer, which cannot map a Nullable&lt;T&gt; to
                /// an attribute, so the two hidden helpers below carry it. Every value-type
                /// attribute in this file repeats this three-property pattern; strings map
                /// directly.
                /// </summary>
                [XmlIgnore]
                public byte? Dst { get; set; }
                /// <summary>
                /// This is the bridge the serializer reads and writes. On output it is read only
                /// when Dst_ValueSpecified is true, so the 0 that GetValueOrDefault gives for a
                /// null Dst never reaches the file. On input the parsed byte is stored in Dst, so
                /// dst="0" gives Dst 0, not null. It stays public because the serializer only uses
                /// public members, and EditorBrowsable only hides it from IntelliSense in other
                /// assemblies.
                /// </summary>
                [XmlAttribute("dst"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Dst_Value { get => Dst.GetValueOrDefault(); set => Dst = value; }
                /// <summary>
                /// The serializer pairs this flag with Dst_Value only by exact name, the member
                /// name plus Specified. Renaming one without the other makes the attribute always
                /// written, 0 included. The getter reports presence and the setter can only clear.
                /// Setting it to true is ignored, which makes the serializer's true after reading
                /// harmless. Setting it to true alone leaves Dst null and the attribute omitted.
                /// </summary>
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Dst_ValueSpecified { get => Dst.HasValue; set { if (!value) Dst = null; } }
                /// <summary>
                /// Stored as a double and formatted with invariant culture, so 52.5 is written
                /// lat="52.5" on any machine locale, and lat="52,5" fails to read. Special values
                /// use the XML spellings INF, -INF and NaN.
                /// </summary>
                [XmlIgnore]
                public double? Lat { get; set; }
                [XmlAttribute("lat"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Lat_Value { get => Lat.GetValueOrDefault(); set => Lat = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Lat_ValueSpecified { get => Lat.HasValue; set { if (!value) Lat = null; } }
                /// <summary>
                /// Independent of Lat: either may be present without the other, so code using both
                /// must check each HasValue. A negative value such as -3.25 keeps its sign through
                /// a round trip.
                /// </summary>
                [XmlIgnore]
                public double? Lon { get; set; }
                [XmlAttribute("lon"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Lon_Value { get => Lon.GetValueOrDefault(); set => Lon = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Lon_ValueSpecified { get => Lon.HasValue; set { if (!value) Lon = null; } }
                /// <summary>
                /// An sbyte holds -128 to 127, so zone="-5" reads as -5. zone="200" is out of range
                /// and makes the whole read fail rather than wrapping. This is the only sbyte in
                /// this file; every other small number is an unsigned byte.
                /// </summary>
                [XmlIgnore]
                public sbyte? Zone { get; set; }
                [XmlAttribute("zone"), EditorBrowsable(EditorBrowsableState.Never)]
                public sbyte Zone_Value { get => Zone.GetValueOrDefault(); set => Zone = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Zone_ValueSpecified { get => Zone.HasValue; set { if (!value) Zone = null; } }
            }
        }

        [XmlType("CanbusElm")]
        public partial class CanbusElm
        {
            /// <summary>
            /// A single child that is null when absent. j1939 and j1939n are also single, while
            /// j1939rx and j1939tx below are lists, so a canbus element may carry any number of
            /// those two.
            /// </summary>
            [XmlElement("can")]
            public CanbusElm.CanElm Can { get; set; }
            [XmlElement("j1939")]
            public CanbusElm.J1939Elm J1939 { get; set; }
            [XmlElement("j1939n")]
            public CanbusElm.J1939nElm J1939n { get; set; }
            /// <summary>
            /// Each &lt;j1939rx&gt; sibling under canbus adds one entry in file order. An empty
            /// list writes nothing, so an element read without rx entries is written back without
            /// any.
            /// </summary>
            [XmlElement("j1939rx")]
            public List<CanbusElm.J1939rxElm> J1939rxs { get; set; } = new List<CanbusElm.J1939rxElm>();
            /// <summary>
            /// Transmit entries are kept apart from receive entries, even though J1939txElm carries
            /// every attribute J1939rxElm has.
            /// </summary>
            [XmlElement("j1939tx")]
            public List<CanbusElm.J1939txElm> J1939txs { get; set; } = new List<CanbusElm.J1939txElm>();

            [XmlType("CanbusElm_CanElm")]
            public partial class CanElm
            {
                /// <summary>
                /// A uint holds 0 to 4294967295, enough for a value such as 500000, which would
                /// overflow a ushort's 65535. A negative baud fails to read.
                /// </summary>
                [XmlIgnore]
                public uint? Baud { get; set; }
                [XmlAttribute("baud"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Baud_Value { get => Baud.GetValueOrDefault(); set => Baud = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Baud_ValueSpecified { get => Baud.HasValue; set { if (!value) Baud = null; } }
                /// <summary>
                /// Parsed as a decimal unsigned integer. The XML number parser does not accept a
                /// hex form such as 0x1F, so such a value must be written in decimal, as 31.
                /// </summary>
                [XmlIgnore]
                public uint? Fil { get; set; }
                [XmlAttribute("fil"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Fil_Value { get => Fil.GetValueOrDefault(); set => Fil = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Fil_ValueSpecified { get => Fil.HasValue; set { if (!value) Fil = null; } }
                /// <summary>
                /// Signed 32-bit, so unlike Baud and Fil a negative id such as -1 reads back as -1.
                /// </summary>
                [XmlIgnore]
                public int? Id { get; set; }
                [XmlAttribute("id"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Id_Value { get => Id.GetValueOrDefault(); set => Id = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Id_ValueSpecified { get => Id.HasValue; set { if (!value) Id = null; } }
                /// <summary>
                /// An absent value and zero differ: length="0" gives Length 0, which is written
                /// back. A missing attribute leaves null and stays missing on output.
                /// </summary>
                [XmlIgnore]
                public int? Length { get; set; }
                [XmlAttribute("length"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Length_Value { get => Length.GetValueOrDefault(); set => Length = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Length_ValueSpecified { get => Length.HasValue; set { if (!value) Length = null; } }
                /// <summary>
                /// An int here, while TimekeeperElm.Priority is a byte. priority="300" reads fine
                /// in a can element but fails in a timekeeper.
                /// </summary>
                [XmlIgnore]
                public int? Priority { get; set; }
                [XmlAttribute("priority"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Priority_Value { get => Priority.GetValueOrDefault(); set => Priority = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Priority_ValueSpecified { get => Priority.HasValue; set { if (!value) Priority = null; } }
                /// <summary>
                /// A byte, 0 to 255: ver="256" or ver="-1" fails the read instead of being clamped.
                /// </summary>
                [XmlIgnore]
                public byte? Ver { get; set; }
                [XmlAttribute("ver"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Ver_Value { get => Ver.GetValueOrDefault(); set => Ver = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Ver_ValueSpecified { get => Ver.HasValue; set { if (!value) Ver = null; } }
            }

            [XmlType("CanbusElm_J1939Elm")]
            public partial class J1939Elm
            {
                /// <summary>
                /// Like every member of J1939Elm except the numbered ids and the two idr values,
                /// this is an 8-bit unsigned value.
                /// </summary>
                [XmlIgnore]
                public byte? Bip { get; set; }
                [XmlAttribute("bip"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Bip_Value { get => Bip.GetValueOrDefault(); set => Bip = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Bip_ValueSpecified { get => Bip.HasValue; set { if (!value) Bip = null; } }
                /// <summary>
                /// Only 8 bits wide here, while the rx and tx entries keep flags as uint. A value
                /// such as 300 fits there but fails to read here.
                /// </summary>
                [XmlIgnore]
                public byte? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// Id1 to Id8 are eight separate nullable ints, not an array. Each is written only
                /// when set, so setting Id1 = 5 and Id3 = 7 writes id1="5" and id3="7" and no id2.
                /// Code that loops over them must name each property.
                /// </summary>
                [XmlIgnore]
                public int? Id1 { get; set; }
                [XmlAttribute("id1"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Id1_Value { get => Id1.GetValueOrDefault(); set => Id1 = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Id1_ValueSpecified { get => Id1.HasValue; set { if (!value) Id1 = null; } }
                [XmlIgnore]
                public int? Id2 { get; set; }
                [XmlAttribute("id2"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Id2_Value { get => Id2.GetValueOrDefault(); set => Id2 = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Id2_ValueSpecified { get => Id2.HasValue; set { if (!value) Id2 = null; } }
                [XmlIgnore]
                public int? Id3 { get; set; }
                [XmlAttribute("id3"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Id3_Value { get => Id3.GetValueOrDefault(); set => Id3 = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Id3_ValueSpecified { get => Id3.HasValue; set { if (!value) Id3 = null; } }
                [XmlIgnore]
                public int? Id4 { get; set; }
                [XmlAttribute("id4"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Id4_Value { get => Id4.GetValueOrDefault(); set => Id4 = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Id4_ValueSpecified { get => Id4.HasValue; set { if (!value) Id4 = null; } }
                [XmlIgnore]
                public int? Id5 { get; set; }
                [XmlAttribute("id5"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Id5_Value { get => Id5.GetValueOrDefault(); set => Id5 = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Id5_ValueSpecified { get => Id5.HasValue; set { if (!value) Id5 = null; } }
                [XmlIgnore]
                public int? Id6 { get; set; }
                [XmlAttribute("id6"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Id6_Value { get => Id6.GetValueOrDefault(); set => Id6 = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Id6_ValueSpecified { get => Id6.HasValue; set { if (!value) Id6 = null; } }
                [XmlIgnore]
                public int? Id7 { get; set; }
                [XmlAttribute("id7"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Id7_Value { get => Id7.GetValueOrDefault(); set => Id7 = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Id7_ValueSpecified { get => Id7.HasValue; set { if (!value) Id7 = null; } }
                [XmlIgnore]
                public int? Id8 { get; set; }
                [XmlAttribute("id8"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Id8_Value { get => Id8.GetValueOrDefault(); set => Id8 = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Id8_ValueSpecified { get => Id8.HasValue; set { if (!value) Id8 = null; } }
                /// <summary>
                /// Another independent int attribute, separate from the eight numbered ids, and
                /// null when idre is absent.
                /// </summary>
                [XmlIgnore]
                public int? Idre { get; set; }
                [XmlAttribute("idre"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Idre_Value { get => Idre.GetValueOrDefault(); set => Idre = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Idre_ValueSpecified { get => Idre.HasValue; set { if (!value) Idre = null; } }
                /// <summary>
                /// Paired by name with Idrs_Value and Idrs_ValueSpecified like every other nullable
                /// here. It is null when idrs is missing.
                /// </summary>
                [XmlIgnore]
                public int? Idrs { get; set; }
                [XmlAttribute("idrs"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Idrs_Value { get => Idrs.GetValueOrDefault(); set => Idrs = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Idrs_ValueSpecified { get => Idrs.HasValue; set { if (!value) Idrs = null; } }
            }

            [XmlType("CanbusElm_J1939nElm")]
            public partial class J1939nElm
            {
                /// <summary>
                /// Every member of J1939nElm is an 8-bit unsigned value except In_, which is an
                /// int.
                /// </summary>
                [XmlIgnore]
                public byte? Aac { get; set; }
                [XmlAttribute("aac"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Aac_Value { get => Aac.GetValueOrDefault(); set => Aac = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Aac_ValueSpecified { get => Aac.HasValue; set { if (!value) Aac = null; } }
                [XmlIgnore]
                public byte? Ei { get; set; }
                [XmlAttribute("ei"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Ei_Value { get => Ei.GetValueOrDefault(); set => Ei = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Ei_ValueSpecified { get => Ei.HasValue; set { if (!value) Ei = null; } }
                [XmlIgnore]
                public byte? Fi { get; set; }
                [XmlAttribute("fi"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Fi_Value { get => Fi.GetValueOrDefault(); set => Fi = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Fi_ValueSpecified { get => Fi.HasValue; set { if (!value) Fi = null; } }
                [XmlIgnore]
                public byte? Fn { get; set; }
                [XmlAttribute("fn"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Fn_Value { get => Fn.GetValueOrDefault(); set => Fn = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Fn_ValueSpecified { get => Fn.HasValue; set { if (!value) Fn = null; } }
                [XmlIgnore]
                public byte? Ig { get; set; }
                [XmlAttribute("ig"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Ig_Value { get => Ig.GetValueOrDefault(); set => Ig = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Ig_ValueSpecified { get => Ig.HasValue; set { if (!value) Ig = null; } }
                /// <summary>
                /// The attribute is named in. The property adds a trailing underscore, so the
                /// helper becomes In__Value with two underscores. Its presence flag must be spelled
                /// In__ValueSpecified exactly for the serializer to pair them.
                /// </summary>
                [XmlIgnore]
                public int? In_ { get; set; }
                [XmlAttribute("in"), EditorBrowsable(EditorBrowsableState.Never)]
                public int In__Value { get => In_.GetValueOrDefault(); set => In_ = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool In__ValueSpecified { get => In_.HasValue; set { if (!value) In_ = null; } }
                [XmlIgnore]
                public byte? Vs { get; set; }
                [XmlAttribute("vs"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Vs_Value { get => Vs.GetValueOrDefault(); set => Vs = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Vs_ValueSpecified { get => Vs.HasValue; set { if (!value) Vs = null; } }
                [XmlIgnore]
                public byte? Vsi { get; set; }
                [XmlAttribute("vsi"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Vsi_Value { get => Vsi.GetValueOrDefault(); set => Vsi = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Vsi_ValueSpecified { get => Vsi.HasValue; set { if (!value) Vsi = null; } }
            }

            [XmlType("CanbusElm_J1939rxElm")]
            public partial class J1939rxElm
            {
                /// <summary>
                /// J1939txElm below has every attribute of this class, with the same types, plus
                /// rate. The two are separate classes, though, so a member added to one does not
                /// appear in the other.
                /// </summary>
                [XmlIgnore]
                public int? Addr { get; set; }
                [XmlAttribute("addr"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Addr_Value { get => Addr.GetValueOrDefault(); set => Addr = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Addr_ValueSpecified { get => Addr.HasValue; set { if (!value) Addr = null; } }
                /// <summary>
                /// An unsigned 32-bit value; debug="-1" fails to read.
                /// </summary>
                [XmlIgnore]
                public uint? Debug { get; set; }
                [XmlAttribute("debug"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Debug_Value { get => Debug.GetValueOrDefault(); set => Debug = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Debug_ValueSpecified { get => Debug.HasValue; set { if (!value) Debug = null; } }
                [XmlIgnore]
                public int? Dis { get; set; }
                [XmlAttribute("dis"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Dis_Value { get => Dis.GetValueOrDefault(); set => Dis = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Dis_ValueSpecified { get => Dis.HasValue; set { if (!value) Dis = null; } }
                /// <summary>
                /// A uint here, against a byte in J1939Elm: flags="300" reads as 300 in an rx
                /// entry.
                /// </summary>
                [XmlIgnore]
                public uint? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// A signed int, so the type alone allows any 32-bit value, negatives included.
                /// </summary>
                [XmlIgnore]
                public int? Len { get; set; }
                [XmlAttribute("len"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Len_Value { get => Len.GetValueOrDefault(); set => Len = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Len_ValueSpecified { get => Len.HasValue; set { if (!value) Len = null; } }
                /// <summary>
                /// Strings need no helper. Null omits the attribute, an empty string writes
                /// name="", and reading a file without name gives null, so null and empty are
                /// separate states.
                /// </summary>
                [XmlAttribute("name")]
                public string Name { get; set; }
                /// <summary>
                /// A signed int, read only from decimal digits.
                /// </summary>
                [XmlIgnore]
                public int? Pgn { get; set; }
                [XmlAttribute("pgn"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Pgn_Value { get => Pgn.GetValueOrDefault(); set => Pgn = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Pgn_ValueSpecified { get => Pgn.HasValue; set { if (!value) Pgn = null; } }
                /// <summary>
                /// A byte, 0 to 255; prio="256" fails the read.
                /// </summary>
                [XmlIgnore]
                public byte? Prio { get; set; }
                [XmlAttribute("prio"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Prio_Value { get => Prio.GetValueOrDefault(); set => Prio = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Prio_ValueSpecified { get => Prio.HasValue; set { if (!value) Prio = null; } }
                /// <summary>
                /// An int here, while the log entry's reg is a ushort. A value above 65535 reads
                /// here but would fail there.
                /// </summary>
                [XmlIgnore]
                public int? Reg { get; set; }
                [XmlAttribute("reg"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Reg_Value { get => Reg.GetValueOrDefault(); set => Reg = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Reg_ValueSpecified { get => Reg.HasValue; set { if (!value) Reg = null; } }
                /// <summary>
                /// A byte; code must check HasValue before use, since an absent wid reads as null.
                /// </summary>
                [XmlIgnore]
                public byte? Wid { get; set; }
                [XmlAttribute("wid"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Wid_Value { get => Wid.GetValueOrDefault(); set => Wid = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Wid_ValueSpecified { get => Wid.HasValue; set { if (!value) Wid = null; } }
            }

            [XmlType("CanbusElm_J1939txElm")]
            public partial class J1939txElm
            {
                /// <summary>
                /// Same shape as the receive entry's addr: a nullable int that is absent unless
                /// set.
                /// </summary>
                [XmlIgnore]
                public int? Addr { get; set; }
                [XmlAttribute("addr"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Addr_Value { get => Addr.GetValueOrDefault(); set => Addr = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Addr_ValueSpecified { get => Addr.HasValue; set { if (!value) Addr = null; } }
                [XmlIgnore]
                public uint? Debug { get; set; }
                [XmlAttribute("debug"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Debug_Value { get => Debug.GetValueOrDefault(); set => Debug = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Debug_ValueSpecified { get => Debug.HasValue; set { if (!value) Debug = null; } }
                [XmlIgnore]
                public int? Dis { get; set; }
                [XmlAttribute("dis"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Dis_Value { get => Dis.GetValueOrDefault(); set => Dis = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Dis_ValueSpecified { get => Dis.HasValue; set { if (!value) Dis = null; } }
                [XmlIgnore]
                public uint? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                [XmlIgnore]
                public int? Len { get; set; }
                [XmlAttribute("len"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Len_Value { get => Len.GetValueOrDefault(); set => Len = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Len_ValueSpecified { get => Len.HasValue; set { if (!value) Len = null; } }
                [XmlAttribute("name")]
                public string Name { get; set; }
                [XmlIgnore]
                public int? Pgn { get; set; }
                [XmlAttribute("pgn"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Pgn_Value { get => Pgn.GetValueOrDefault(); set => Pgn = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Pgn_ValueSpecified { get => Pgn.HasValue; set { if (!value) Pgn = null; } }
                [XmlIgnore]
                public byte? Prio { get; set; }
                [XmlAttribute("prio"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Prio_Value { get => Prio.GetValueOrDefault(); set => Prio = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Prio_ValueSpecified { get => Prio.HasValue; set { if (!value) Prio = null; } }
                /// <summary>
                /// Only the transmit entry has this attribute. A ushort holds 0 to 65535, so
                /// rate="70000" fails to read.
                /// </summary>
                [XmlIgnore]
                public ushort? Rate { get; set; }
                [XmlAttribute("rate"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Rate_Value { get => Rate.GetValueOrDefault(); set => Rate = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Rate_ValueSpecified { get => Rate.HasValue; set { if (!value) Rate = null; } }
                [XmlIgnore]
                public int? Reg { get; set; }
                [XmlAttribute("reg"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Reg_Value { get => Reg.GetValueOrDefault(); set => Reg = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Reg_ValueSpecified { get => Reg.HasValue; set { if (!value) Reg = null; } }
                [XmlIgnore]
                public byte? Wid { get; set; }
                [XmlAttribute("wid"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Wid_Value { get => Wid.GetValueOrDefault(); set => Wid = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Wid_ValueSpecified { get => Wid.HasValue; set { if (!value) Wid = null; } }
            }
        }

        [XmlType("Device_SyncElm")]
        public partial class Device_SyncElm
        {
            [XmlElement("device")]
            public Device_SyncElm.DeviceElm Device { get; set; }

            [XmlType("Device_SyncElm_DeviceElm")]
            public partial class DeviceElm
            {
                /// <summary>
                /// The only attribute of device. The underscore in sync_rollover is carried into
                /// the property and its helpers, so Sync_Rollover_ValueSpecified is the flag the
                /// serializer looks for.
                /// </summary>
                [XmlIgnore]
                public int? Sync_Rollover { get; set; }
                [XmlAttribute("sync_rollover"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Sync_Rollover_Value { get => Sync_Rollover.GetValueOrDefault(); set => Sync_Rollover = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Sync_Rollover_ValueSpecified { get => Sync_Rollover.HasValue; set { if (!value) Sync_Rollover = null; } }
            }
        }

        [XmlType("Email_RecipientElm")]
        public partial class Email_RecipientElm
        {
            /// <summary>
            /// Repeated &lt;mailto&gt; children. Each carries its own recipient and message, so one
            /// email_recipient entry can describe several mails.
            /// </summary>
            [XmlElement("mailto")]
            public List<Email_RecipientElm.MailtoElm> Mailtos { get; set; } = new List<Email_RecipientElm.MailtoElm>();

            [XmlType("Email_RecipientElm_MailtoElm")]
            public partial class MailtoElm
            {
                /// <summary>
                /// Takes the whole &lt;message&gt; child as an XElement, with its attributes, text
                /// and any nested markup, instead of mapping it to a typed class. Only a child
                /// named message is read into this property, so an element built under any other
                /// name would not come back on a later read. SmsElm keeps its message as a plain
                /// string instead.
                /// </summary>
                [XmlAnyElement("message")]
                public XElement Message { get; set; }
                /// <summary>
                /// A single recipient child, null when absent. Its four attributes are all strings.
                /// </summary>
                [XmlElement("recipient")]
                public Email_RecipientElm.MailtoElm.RecipientElm Recipient { get; set; }

                [XmlType("Email_RecipientElm_MailtoElm_RecipientElm")]
                public partial class RecipientElm
                {
                    /// <summary>
                    /// All four recipient attributes are kept as raw text and nothing here parses
                    /// them. autogen="1" and autogen="yes" both read and round-trip unchanged.
                    /// </summary>
                    [XmlAttribute("addtext")]
                    public string Addtext { get; set; }
                    [XmlAttribute("autogen")]
                    public string Autogen { get; set; }
                    [XmlAttribute("name")]
                    public string Name { get; set; }
                    [XmlAttribute("subject")]
                    public string Subject { get; set; }
                }
            }
        }

        [XmlType("Email_ServerElm")]
        public partial class Email_ServerElm
        {
            /// <summary>
            /// A single server child, null when the email_server element has none.
            /// </summary>
            [XmlElement("server")]
            public Email_ServerElm.ServerElm Server { get; set; }

            [XmlType("Email_ServerElm_ServerElm")]
            public partial class ServerElm
            {
                /// <summary>
                /// Raw text, like useauth below, even though a sibling such as encrypt is numeric.
                /// </summary>
                [XmlAttribute("auth")]
                public string Auth { get; set; }
                [XmlAttribute("domain")]
                public string Domain { get; set; }
                /// <summary>
                /// A byte, so encrypt="1" reads as 1, while encrypt="true" cannot be parsed into a
                /// byte and fails the read.
                /// </summary>
                [XmlIgnore]
                public byte? Encrypt { get; set; }
                [XmlAttribute("encrypt"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Encrypt_Value { get => Encrypt.GetValueOrDefault(); set => Encrypt = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Encrypt_ValueSpecified { get => Encrypt.HasValue; set { if (!value) Encrypt = null; } }
                /// <summary>
                /// The pop3 host and its domain and user are three independent strings. Any of them
                /// may be null while the others are set.
                /// </summary>
                [XmlAttribute("pop3")]
                public string Pop3 { get; set; }
                [XmlAttribute("pop3domain")]
                public string Pop3domain { get; set; }
                [XmlAttribute("pop3user")]
                public string Pop3user { get; set; }
                /// <summary>
                /// A string here, unlike the ushort ports of push, mqtt and the modbus client. Any
                /// text round-trips and no range check takes place.
                /// </summary>
                [XmlAttribute("port")]
                public string Port { get; set; }
                [XmlAttribute("pwd")]
                public string Pwd { get; set; }
                [XmlAttribute("smtp")]
                public string Smtp { get; set; }
                /// <summary>
                /// A signed int, null when sysrep is not in the file.
                /// </summary>
                [XmlIgnore]
                public int? Sysrep { get; set; }
                [XmlAttribute("sysrep"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Sysrep_Value { get => Sysrep.GetValueOrDefault(); set => Sysrep = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Sysrep_ValueSpecified { get => Sysrep.HasValue; set { if (!value) Sysrep = null; } }
                [XmlAttribute("useauth")]
                public string Useauth { get; set; }
                [XmlAttribute("user")]
                public string User { get; set; }
            }
        }

        [XmlType("File_InfoElm")]
        public partial class File_InfoElm
        {
            /// <summary>
            /// A single info child, null when absent.
            /// </summary>
            [XmlElement("info")]
            public File_InfoElm.InfoElm Info { get; set; }

            [XmlType("File_InfoElm_InfoElm")]
            public partial class InfoElm
            {
                [XmlAttribute("device")]
                public string Device { get; set; }
                [XmlAttribute("filename")]
                public string Filename { get; set; }
                /// <summary>
                /// Held as text and not parsed into System.Guid, so any spelling round-trips.
                /// Inside InfoElm the simple name Guid resolves to this string property, so code
                /// added to this partial class that needs the System.Guid type must qualify it
                /// fully.
                /// </summary>
                [XmlAttribute("guid")]
                public string Guid { get; set; }
                [XmlAttribute("notes")]
                public string Notes { get; set; }
                [XmlAttribute("os")]
                public string Os { get; set; }
                [XmlAttribute("osversion")]
                public string Osversion { get; set; }
                [XmlAttribute("solution")]
                public string Solution { get; set; }
                /// <summary>
                /// Plain text, not a DateTime. Whatever format the file has is kept unchanged on
                /// rewrite, and comparing two timestamps needs explicit parsing by the caller.
                /// </summary>
                [XmlAttribute("timestamp")]
                public string Timestamp { get; set; }
            }
        }

        [XmlType("FwallElm")]
        public partial class FwallElm
        {
            /// <summary>
            /// Each &lt;addr&gt; child of fwall adds one entry, in file order, and that order is
            /// kept on output.
            /// </summary>
            [XmlElement("addr")]
            public List<FwallElm.AddrElm> Addrs { get; set; } = new List<FwallElm.AddrElm>();
            /// <summary>
            /// A single config child that holds the debug and disable values for this fwall. It is
            /// null when absent.
            /// </summary>
            [XmlElement("config")]
            public FwallElm.ConfigElm Config { get; set; }
            /// <summary>
            /// Repeated &lt;ip&gt; children, kept separate from the addr list even though both
            /// element types have the same two attributes.
            /// </summary>
            [XmlElement("ip")]
            public List<FwallElm.IpElm> Ips { get; set; } = new List<FwallElm.IpElm>();
            /// <summary>
            /// Repeated &lt;phone&gt; children; each holds a num string and an int flags.
            /// </summary>
            [XmlElement("phone")]
            public List<FwallElm.PhoneElm> Phones { get; set; } = new List<FwallElm.PhoneElm>();

            [XmlType("FwallElm_AddrElm")]
            public partial class AddrElm
            {
                /// <summary>
                /// Stored as text; nothing in this class checks its form.
                /// </summary>
                [XmlAttribute("addr")]
                public string Addr { get; set; }
                /// <summary>
                /// AddrElm, IpElm and PhoneElm each hold an int flags plus one string. The three
                /// types are distinct, so an AddrElm cannot be put into the Ips list.
                /// </summary>
                [XmlIgnore]
                public int? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
            }

            [XmlType("FwallElm_ConfigElm")]
            public partial class ConfigElm
            {
                /// <summary>
                /// An int here, while the J1939 entries keep debug as uint and push and mqtt keep
                /// it as a byte. The same number may fit one and not another.
                /// </summary>
                [XmlIgnore]
                public int? Debug { get; set; }
                [XmlAttribute("debug"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Debug_Value { get => Debug.GetValueOrDefault(); set => Debug = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Debug_ValueSpecified { get => Debug.HasValue; set { if (!value) Debug = null; } }
                /// <summary>
                /// A nullable int: absent, 0 and any other value are three distinct states, and
                /// each round-trips.
                /// </summary>
                [XmlIgnore]
                public int? Disable { get; set; }
                [XmlAttribute("disable"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Disable_Value { get => Disable.GetValueOrDefault(); set => Disable = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Disable_ValueSpecified { get => Disable.HasValue; set { if (!value) Disable = null; } }
            }

            [XmlType("FwallElm_IpElm")]
            public partial class IpElm
            {
                /// <summary>
                /// Same pattern as AddrElm.Addr: raw text, null when the attribute is absent.
                /// </summary>
                [XmlAttribute("addr")]
                public string Addr { get; set; }
                [XmlIgnore]
                public int? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
            }

            [XmlType("FwallElm_PhoneElm")]
            public partial class PhoneElm
            {
                /// <summary>
                /// Declared before num, so on output flags is written first. Attribute order has no
                /// effect on how the element is read back.
                /// </summary>
                [XmlIgnore]
                public int? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// Kept as a string, so leading zeros and a leading + survive the round trip, which
                /// a number type would drop.
                /// </summary>
                [XmlAttribute("num")]
                public string Num { get; set; }
            }
        }

        [XmlType("GpsElm")]
        public partial class GpsElm
        {
            /// <summary>
            /// A single unit child, null when absent.
            /// </summary>
            [XmlElement("unit")]
            public GpsElm.UnitElm Unit { get; set; }

            [XmlType("GpsElm_UnitElm")]
            public partial class UnitElm
            {
                /// <summary>
                /// A byte here, while the firewall addr is a string and the J1939 addr an int.
                /// Values are not interchangeable between them.
                /// </summary>
                [XmlIgnore]
                public byte? Addr { get; set; }
                [XmlAttribute("addr"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Addr_Value { get => Addr.GetValueOrDefault(); set => Addr = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Addr_ValueSpecified { get => Addr.HasValue; set { if (!value) Addr = null; } }
                /// <summary>
                /// A number, not a bool: enabled="1" reads as 1, while enabled="true" cannot be
                /// parsed into a byte and fails the read.
                /// </summary>
                [XmlIgnore]
                public byte? Enabled { get; set; }
                [XmlAttribute("enabled"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Enabled_Value { get => Enabled.GetValueOrDefault(); set => Enabled = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Enabled_ValueSpecified { get => Enabled.HasValue; set { if (!value) Enabled = null; } }
                /// <summary>
                /// Unsigned 32-bit, decimal digits only.
                /// </summary>
                [XmlIgnore]
                public uint? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// Free text, unlike most timing values in this file. No unit or range is checked
                /// here.
                /// </summary>
                [XmlAttribute("lograte")]
                public string Lograte { get; set; }
                /// <summary>
                /// poll is free text here, while the RTU read and write rules hold poll as a
                /// double.
                /// </summary>
                [XmlAttribute("poll")]
                public string Poll { get; set; }
            }
        }

        [XmlType("Http_PushElm")]
        public partial class Http_PushElm
        {
            /// <summary>
            /// Each &lt;cdns&gt; sibling under http_push adds one address in file order, and that
            /// order is kept on rewrite.
            /// </summary>
            [XmlElement("cdns")]
            public List<Http_PushElm.CdnsElm> Cdnss { get; set; } = new List<Http_PushElm.CdnsElm>();
            /// <summary>
            /// Separate from Cdnss even though both item types hold a single address attribute; the
            /// element name decides which list an entry joins.
            /// </summary>
            [XmlElement("dns")]
            public List<Http_PushElm.DnsElm> Dnss { get; set; } = new List<Http_PushElm.DnsElm>();
            /// <summary>
            /// One entry per &lt;hdr&gt; child, each holding one entry attribute as raw text.
            /// </summary>
            [XmlElement("hdr")]
            public List<Http_PushElm.HdrElm> Hdrs { get; set; } = new List<Http_PushElm.HdrElm>();
            /// <summary>
            /// A single push child holding the scalar settings. It is null when absent, even if the
            /// lists above have entries.
            /// </summary>
            [XmlElement("push")]
            public Http_PushElm.PushElm Push { get; set; }

            [XmlType("Http_PushElm_CdnsElm")]
            public partial class CdnsElm
            {
                [XmlAttribute("address")]
                public string Address { get; set; }
            }

            [XmlType("Http_PushElm_DnsElm")]
            public partial class DnsElm
            {
                [XmlAttribute("address")]
                public string Address { get; set; }
            }

            [XmlType("Http_PushElm_HdrElm")]
            public partial class HdrElm
            {
                [XmlAttribute("entry")]
                public string Entry { get; set; }
            }

            [XmlType("Http_PushElm_PushElm")]
            public partial class PushElm
            {
                /// <summary>
                /// A signed int, null when arch is absent.
                /// </summary>
                [XmlIgnore]
                public int? Arch { get; set; }
                [XmlAttribute("arch"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Arch_Value { get => Arch.GetValueOrDefault(); set => Arch = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Arch_ValueSpecified { get => Arch.HasValue; set { if (!value) Arch = null; } }
                /// <summary>
                /// Raw text. Nothing here reads or checks what it names.
                /// </summary>
                [XmlAttribute("cert")]
                public string Cert { get; set; }
                /// <summary>
                /// Here debug is a byte, 0 to 255; a larger value that fits elsewhere fails here.
                /// </summary>
                [XmlIgnore]
                public byte? Debug { get; set; }
                [XmlAttribute("debug"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Debug_Value { get => Debug.GetValueOrDefault(); set => Debug = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Debug_ValueSpecified { get => Debug.HasValue; set { if (!value) Debug = null; } }
                [XmlIgnore]
                public byte? Enabled { get; set; }
                [XmlAttribute("enabled"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Enabled_Value { get => Enabled.GetValueOrDefault(); set => Enabled = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Enabled_ValueSpecified { get => Enabled.HasValue; set { if (!value) Enabled = null; } }
                /// <summary>
                /// Unlike almost every other flags attribute in this file, this one is text, so
                /// forms a number type would reject, such as 0x10, pass through unchanged.
                /// </summary>
                [XmlAttribute("flags")]
                public string Flags { get; set; }
                [XmlAttribute("host")]
                public string Host { get; set; }
                [XmlAttribute("hosthdr")]
                public string Hosthdr { get; set; }
                /// <summary>
                /// A string here, while the can and modbus rule ids are numeric.
                /// </summary>
                [XmlAttribute("id")]
                public string Id { get; set; }
                /// <summary>
                /// Text here but an int on TimekeeperElm; interval="5s" reads on a push and fails
                /// on a timekeeper.
                /// </summary>
                [XmlAttribute("interval")]
                public string Interval { get; set; }
                [XmlAttribute("page")]
                public string Page { get; set; }
                /// <summary>
                /// A ushort holds 0 to 65535: port="443" reads as 443, while port="65536" or a
                /// negative value makes the read fail.
                /// </summary>
                [XmlIgnore]
                public ushort? Port { get; set; }
                [XmlAttribute("port"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Port_Value { get => Port.GetValueOrDefault(); set => Port = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Port_ValueSpecified { get => Port.HasValue; set { if (!value) Port = null; } }
                /// <summary>
                /// A signed int, null unless rets is present.
                /// </summary>
                [XmlIgnore]
                public int? Rets { get; set; }
                [XmlAttribute("rets"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Rets_Value { get => Rets.GetValueOrDefault(); set => Rets = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Rets_ValueSpecified { get => Rets.HasValue; set { if (!value) Rets = null; } }
                /// <summary>
                /// 8 bits here, while MqttElm.Vendor is a ushort. vendor="300" is valid there and
                /// fails here.
                /// </summary>
                [XmlIgnore]
                public byte? Vendor { get; set; }
                [XmlAttribute("vendor"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Vendor_Value { get => Vendor.GetValueOrDefault(); set => Vendor = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Vendor_ValueSpecified { get => Vendor.HasValue; set { if (!value) Vendor = null; } }
            }
        }

        [XmlType("IotElm")]
        public partial class IotElm
        {
            /// <summary>
            /// A single mqtt child holding the connection settings, null when absent.
            /// </summary>
            [XmlElement("mqtt")]
            public IotElm.MqttElm Mqtt { get; set; }
            /// <summary>
            /// Repeated &lt;pub&gt; children in file order; each has its own en and flags.
            /// </summary>
            [XmlElement("pub")]
            public List<IotElm.PubElm> Pubs { get; set; } = new List<IotElm.PubElm>();
            /// <summary>
            /// Repeated &lt;sub&gt; children, kept apart from Pubs.
            /// </summary>
            [XmlElement("sub")]
            public List<IotElm.SubElm> Subs { get; set; } = new List<IotElm.SubElm>();

            [XmlType("IotElm_MqttElm")]
            public partial class MqttElm
            {
                /// <summary>
                /// A byte; a read fails on any value above 255.
                /// </summary>
                [XmlIgnore]
                public byte? Debug { get; set; }
                [XmlAttribute("debug"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Debug_Value { get => Debug.GetValueOrDefault(); set => Debug = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Debug_ValueSpecified { get => Debug.HasValue; set { if (!value) Debug = null; } }
                /// <summary>
                /// A byte like the other en attributes. en="1" reads as 1, and an absent en stays
                /// null rather than 0.
                /// </summary>
                [XmlIgnore]
                public byte? En { get; set; }
                [XmlAttribute("en"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte En_Value { get => En.GetValueOrDefault(); set => En = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool En_ValueSpecified { get => En.HasValue; set { if (!value) En = null; } }
                /// <summary>
                /// 16 bits here; PubElm and SubElm also keep flags as ushort, so one value can move
                /// between them without narrowing.
                /// </summary>
                [XmlIgnore]
                public ushort? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// Raw text with no check of its form.
                /// </summary>
                [XmlAttribute("host")]
                public string Host { get; set; }
                /// <summary>
                /// A string, so any identifier text round-trips.
                /// </summary>
                [XmlAttribute("id")]
                public string Id { get; set; }
                /// <summary>
                /// A ushort, 0 to 65535; ping="70000" fails the read.
                /// </summary>
                [XmlIgnore]
                public ushort? Ping { get; set; }
                [XmlAttribute("ping"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Ping_Value { get => Ping.GetValueOrDefault(); set => Ping = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Ping_ValueSpecified { get => Ping.HasValue; set { if (!value) Ping = null; } }
                /// <summary>
                /// Same range as PushElm.Port: 0 to 65535, decimal only.
                /// </summary>
                [XmlIgnore]
                public ushort? Port { get; set; }
                [XmlAttribute("port"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Port_Value { get => Port.GetValueOrDefault(); set => Port = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Port_ValueSpecified { get => Port.HasValue; set { if (!value) Port = null; } }
                /// <summary>
                /// A ushort, null when throttle is absent.
                /// </summary>
                [XmlIgnore]
                public ushort? Throttle { get; set; }
                [XmlAttribute("throttle"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Throttle_Value { get => Throttle.GetValueOrDefault(); set => Throttle = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Throttle_ValueSpecified { get => Throttle.HasValue; set { if (!value) Throttle = null; } }
                /// <summary>
                /// A ushort here, against a byte on PushElm.
                /// </summary>
                [XmlIgnore]
                public ushort? Vendor { get; set; }
                [XmlAttribute("vendor"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Vendor_Value { get => Vendor.GetValueOrDefault(); set => Vendor = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Vendor_ValueSpecified { get => Vendor.HasValue; set { if (!value) Vendor = null; } }
            }

            [XmlType("IotElm_PubElm")]
            public partial class PubElm
            {
                /// <summary>
                /// Nullable, so a pub without en stays null and is written back without it.
                /// </summary>
                [XmlIgnore]
                public byte? En { get; set; }
                [XmlAttribute("en"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte En_Value { get => En.GetValueOrDefault(); set => En = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool En_ValueSpecified { get => En.HasValue; set { if (!value) En = null; } }
                /// <summary>
                /// A ushort like the mqtt flags.
                /// </summary>
                [XmlIgnore]
                public ushort? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// Holds an unsigned 32-bit value, 0 to 4294967295; group="-1" fails to read.
                /// </summary>
                [XmlIgnore]
                public uint? Group { get; set; }
                [XmlAttribute("group"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Group_Value { get => Group.GetValueOrDefault(); set => Group = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Group_ValueSpecified { get => Group.HasValue; set { if (!value) Group = null; } }
                /// <summary>
                /// Free text, not parsed into a number or time span.
                /// </summary>
                [XmlAttribute("timer")]
                public string Timer { get; set; }
                /// <summary>
                /// Raw text; an empty string is written as topic="", while null omits the
                /// attribute.
                /// </summary>
                [XmlAttribute("topic")]
                public string Topic { get; set; }
            }

            [XmlType("IotElm_SubElm")]
            public partial class SubElm
            {
                /// <summary>
                /// SubElm is PubElm without group and timer. The two share no base class, so shared
                /// handling has to touch both.
                /// </summary>
                [XmlIgnore]
                public byte? En { get; set; }
                [XmlAttribute("en"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte En_Value { get => En.GetValueOrDefault(); set => En = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool En_ValueSpecified { get => En.HasValue; set { if (!value) En = null; } }
                /// <summary>
                /// Same width as the pub flags, 16 bits.
                /// </summary>
                [XmlIgnore]
                public ushort? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// Raw text, like the pub topic.
                /// </summary>
                [XmlAttribute("topic")]
                public string Topic { get; set; }
            }
        }

        [XmlType("Lcd_ParamsElm")]
        public partial class Lcd_ParamsElm
        {
            /// <summary>
            /// Two nested classes are named RegElm, this one and the one under Local_RegsElm. Their
            /// XmlType names, such as Lcd_ParamsElm_RegElm, give each a distinct XML type name,
            /// which the serializer requires when two types would otherwise share one name in the
            /// same namespace. A new nested class needs the same treatment.
            /// </summary>
            [XmlElement("reg")]
            public Lcd_ParamsElm.RegElm Reg { get; set; }

            [XmlType("Lcd_ParamsElm_RegElm")]
            public partial class RegElm
            {
                /// <summary>
                /// Text here, while Local_RegsElm.RegElm keeps num as a ushort.
                /// </summary>
                [XmlAttribute("num")]
                public string Num { get; set; }
            }
        }

        [XmlType("Local_RegsElm")]
        public partial class Local_RegsElm
        {
            /// <summary>
            /// Repeated &lt;reg&gt; children of local_regs, in file order. These use the other
            /// RegElm class, with many more attributes.
            /// </summary>
            [XmlElement("reg")]
            public List<Local_RegsElm.RegElm> Regs { get; set; } = new List<Local_RegsElm.RegElm>();

            [XmlType("Local_RegsElm_RegElm")]
            public partial class RegElm
            {
                /// <summary>
                /// A byte, null when cloudio is absent.
                /// </summary>
                [XmlIgnore]
                public byte? Cloudio { get; set; }
                [XmlAttribute("cloudio"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Cloudio_Value { get => Cloudio.GetValueOrDefault(); set => Cloudio = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Cloudio_ValueSpecified { get => Cloudio.HasValue; set { if (!value) Cloudio = null; } }
                /// <summary>
                /// A byte, 0 to 255.
                /// </summary>
                [XmlIgnore]
                public byte? Cntr { get; set; }
                [XmlAttribute("cntr"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Cntr_Value { get => Cntr.GetValueOrDefault(); set => Cntr = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Cntr_ValueSpecified { get => Cntr.HasValue; set { if (!value) Cntr = null; } }
                /// <summary>
                /// The attribute is named default. With the trailing underscore the helpers become
                /// Default__Value and Default__ValueSpecified, with a double underscore, and the
                /// serializer pairs them only by that exact spelling.
                /// </summary>
                [XmlIgnore]
                public double? Default_ { get; set; }
                [XmlAttribute("default"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Default__Value { get => Default_.GetValueOrDefault(); set => Default_ = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Default__ValueSpecified { get => Default_.HasValue; set { if (!value) Default_ = null; } }
                /// <summary>
                /// An unsigned 32-bit value; grp="-1" fails to read.
                /// </summary>
                [XmlIgnore]
                public uint? Grp { get; set; }
                [XmlAttribute("grp"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Grp_Value { get => Grp.GetValueOrDefault(); set => Grp = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Grp_ValueSpecified { get => Grp.HasValue; set { if (!value) Grp = null; } }
                /// <summary>
                /// Same width as Grp and independent of it.
                /// </summary>
                [XmlIgnore]
                public uint? Igrp { get; set; }
                [XmlAttribute("igrp"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Igrp_Value { get => Igrp.GetValueOrDefault(); set => Igrp = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Igrp_ValueSpecified { get => Igrp.HasValue; set { if (!value) Igrp = null; } }
                /// <summary>
                /// Like lcd below, a byte kept as a number rather than a bool.
                /// </summary>
                [XmlIgnore]
                public byte? Iot { get; set; }
                [XmlAttribute("iot"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Iot_Value { get => Iot.GetValueOrDefault(); set => Iot = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Iot_ValueSpecified { get => Iot.HasValue; set { if (!value) Iot = null; } }
                [XmlIgnore]
                public byte? Lcd { get; set; }
                [XmlAttribute("lcd"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Lcd_Value { get => Lcd.GetValueOrDefault(); set => Lcd = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Lcd_ValueSpecified { get => Lcd.HasValue; set { if (!value) Lcd = null; } }
                /// <summary>
                /// An unsigned 32-bit value, decimal digits only.
                /// </summary>
                [XmlIgnore]
                public uint? Logfiles { get; set; }
                [XmlAttribute("logfiles"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Logfiles_Value { get => Logfiles.GetValueOrDefault(); set => Logfiles = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Logfiles_ValueSpecified { get => Logfiles.HasValue; set { if (!value) Logfiles = null; } }
                /// <summary>
                /// XML names are case-sensitive, so only a lower-case mapeip attribute fills this.
                /// mapEIP in a file is skipped like any unknown attribute and lost on rewrite.
                /// </summary>
                [XmlIgnore]
                public byte? MapEIP { get; set; }
                [XmlAttribute("mapeip"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte MapEIP_Value { get => MapEIP.GetValueOrDefault(); set => MapEIP = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool MapEIP_ValueSpecified { get => MapEIP.HasValue; set { if (!value) MapEIP = null; } }
                /// <summary>
                /// Raw text; null when name is absent.
                /// </summary>
                [XmlAttribute("name")]
                public string Name { get; set; }
                /// <summary>
                /// A ushort here, 0 to 65535, while Lcd_ParamsElm.RegElm keeps num as text.
                /// num="70000" is accepted there and fails here.
                /// </summary>
                [XmlIgnore]
                public ushort? Num { get; set; }
                [XmlAttribute("num"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Num_Value { get => Num.GetValueOrDefault(); set => Num = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Num_ValueSpecified { get => Num.HasValue; set { if (!value) Num = null; } }
                /// <summary>
                /// Text, not an enum, so any value round-trips.
                /// </summary>
                [XmlAttribute("numtype")]
                public string Numtype { get; set; }
                /// <summary>
                /// A byte, 0 to 255.
                /// </summary>
                [XmlIgnore]
                public byte? Perms { get; set; }
                [XmlAttribute("perms"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Perms_Value { get => Perms.GetValueOrDefault(); set => Perms = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Perms_ValueSpecified { get => Perms.HasValue; set { if (!value) Perms = null; } }
                /// <summary>
                /// A signed int, null when reset is absent.
                /// </summary>
                [XmlIgnore]
                public int? Reset { get; set; }
                [XmlAttribute("reset"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Reset_Value { get => Reset.GetValueOrDefault(); set => Reset = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Reset_ValueSpecified { get => Reset.HasValue; set { if (!value) Reset = null; } }
                /// <summary>
                /// A double formatted with invariant culture; scale_offset="-0.5" reads as -0.5 on
                /// any locale.
                /// </summary>
                [XmlIgnore]
                public double? Scale_Offset { get; set; }
                [XmlAttribute("scale_offset"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Scale_Offset_Value { get => Scale_Offset.GetValueOrDefault(); set => Scale_Offset = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Scale_Offset_ValueSpecified { get => Scale_Offset.HasValue; set { if (!value) Scale_Offset = null; } }
                /// <summary>
                /// Raw text; nothing here links it to the two scale doubles.
                /// </summary>
                [XmlAttribute("scale_type")]
                public string Scale_Type { get; set; }
                /// <summary>
                /// A double, null when scale_using is absent, independent of Scale_Offset.
                /// </summary>
                [XmlIgnore]
                public double? Scale_Using { get; set; }
                [XmlAttribute("scale_using"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Scale_Using_Value { get => Scale_Using.GetValueOrDefault(); set => Scale_Using = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Scale_Using_ValueSpecified { get => Scale_Using.HasValue; set { if (!value) Scale_Using = null; } }
                [XmlAttribute("tag")]
                public string Tag { get; set; }
                /// <summary>
                /// A double, so fractional values such as 1.5 are kept. BusElm, DevElm and
                /// Rtu_ServerElm.DevElm also hold timeout as a double.
                /// </summary>
                [XmlIgnore]
                public double? Timeout { get; set; }
                [XmlAttribute("timeout"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Timeout_Value { get => Timeout.GetValueOrDefault(); set => Timeout = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Timeout_ValueSpecified { get => Timeout.HasValue; set { if (!value) Timeout = null; } }
                /// <summary>
                /// Free text.
                /// </summary>
                [XmlAttribute("units")]
                public string Units { get; set; }
                /// <summary>
                /// A byte, so unsigned="1" reads as 1 and unsigned="true" fails the read.
                /// </summary>
                [XmlIgnore]
                public byte? Unsigned { get; set; }
                [XmlAttribute("unsigned"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Unsigned_Value { get => Unsigned.GetValueOrDefault(); set => Unsigned = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Unsigned_ValueSpecified { get => Unsigned.HasValue; set { if (!value) Unsigned = null; } }
            }
        }

        [XmlType("Log_FilesElm")]
        public partial class Log_FilesElm
        {
            /// <summary>
            /// Repeated &lt;fileinfo&gt; children of log_files, in file order.
            /// </summary>
            [XmlElement("fileinfo")]
            public List<Log_FilesElm.FileinfoElm> Fileinfos { get; set; } = new List<Log_FilesElm.FileinfoElm>();

            [XmlType("Log_FilesElm_FileinfoElm")]
            public partial class FileinfoElm
            {
                /// <summary>
                /// A single log child holding the numeric and text settings, null when absent.
                /// </summary>
                [XmlElement("log")]
                public Log_FilesElm.FileinfoElm.LogElm Log { get; set; }
                /// <summary>
                /// Same handling as MailtoElm.Message: the &lt;message&gt; child is kept whole as
                /// an XElement. It is declared after log, and output follows declaration order, so
                /// log is written before message.
                /// </summary>
                [XmlAnyElement("message")]
                public XElement Message { get; set; }

                [XmlType("Log_FilesElm_FileinfoElm_LogElm")]
                public partial class LogElm
                {
                    /// <summary>
                    /// A byte; cyc="256" fails the read.
                    /// </summary>
                    [XmlIgnore]
                    public byte? Cyc { get; set; }
                    [XmlAttribute("cyc"), EditorBrowsable(EditorBrowsableState.Never)]
                    public byte Cyc_Value { get => Cyc.GetValueOrDefault(); set => Cyc = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool Cyc_ValueSpecified { get => Cyc.HasValue; set { if (!value) Cyc = null; } }
                    /// <summary>
                    /// A byte, 0 to 255.
                    /// </summary>
                    [XmlIgnore]
                    public byte? Digs { get; set; }
                    [XmlAttribute("digs"), EditorBrowsable(EditorBrowsableState.Never)]
                    public byte Digs_Value { get => Digs.GetValueOrDefault(); set => Digs = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool Digs_ValueSpecified { get => Digs.HasValue; set { if (!value) Digs = null; } }
                    /// <summary>
                    /// A byte, null when dir is absent.
                    /// </summary>
                    [XmlIgnore]
                    public byte? Dir { get; set; }
                    [XmlAttribute("dir"), EditorBrowsable(EditorBrowsableState.Never)]
                    public byte Dir_Value { get => Dir.GetValueOrDefault(); set => Dir = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool Dir_ValueSpecified { get => Dir.HasValue; set { if (!value) Dir = null; } }
                    /// <summary>
                    /// Raw text; nothing here checks its form.
                    /// </summary>
                    [XmlAttribute("email")]
                    public string Email { get; set; }
                    /// <summary>
                    /// A byte kept as a number, like the enabled attributes elsewhere.
                    /// </summary>
                    [XmlIgnore]
                    public byte? Enab { get; set; }
                    [XmlAttribute("enab"), EditorBrowsable(EditorBrowsableState.Never)]
                    public byte Enab_Value { get => Enab.GetValueOrDefault(); set => Enab = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool Enab_ValueSpecified { get => Enab.HasValue; set { if (!value) Enab = null; } }
                    /// <summary>
                    /// Text, not a parsed time.
                    /// </summary>
                    [XmlAttribute("end")]
                    public string End { get; set; }
                    /// <summary>
                    /// Only 8 bits here, so flags="256" fails in a log entry.
                    /// </summary>
                    [XmlIgnore]
                    public byte? Flags { get; set; }
                    [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                    public byte Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                    /// <summary>
                    /// A signed int, null when full is absent.
                    /// </summary>
                    [XmlIgnore]
                    public int? Full { get; set; }
                    [XmlAttribute("full"), EditorBrowsable(EditorBrowsableState.Never)]
                    public int Full_Value { get => Full.GetValueOrDefault(); set => Full = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool Full_ValueSpecified { get => Full.HasValue; set { if (!value) Full = null; } }
                    [XmlAttribute("name")]
                    public string Name { get; set; }
                    /// <summary>
                    /// The attribute is new. As with In_ and Default_, the helper names carry a
                    /// double underscore, New__Value and New__ValueSpecified, and must stay paired
                    /// by that exact spelling.
                    /// </summary>
                    [XmlIgnore]
                    public int? New_ { get; set; }
                    [XmlAttribute("new"), EditorBrowsable(EditorBrowsableState.Never)]
                    public int New__Value { get => New_.GetValueOrDefault(); set => New_ = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool New__ValueSpecified { get => New_.HasValue; set { if (!value) New_ = null; } }
                    /// <summary>
                    /// Rate is text in a log entry, an int on modbus clients and RTU buses, and a
                    /// ushort on J1939 transmit entries. Values are not converted between them.
                    /// </summary>
                    [XmlAttribute("rate")]
                    public string Rate { get; set; }
                    /// <summary>
                    /// A ushort, 0 to 65535, while the J1939 reg attributes are ints.
                    /// </summary>
                    [XmlIgnore]
                    public ushort? Reg { get; set; }
                    [XmlAttribute("reg"), EditorBrowsable(EditorBrowsableState.Never)]
                    public ushort Reg_Value { get => Reg.GetValueOrDefault(); set => Reg = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool Reg_ValueSpecified { get => Reg.HasValue; set { if (!value) Reg = null; } }
                    /// <summary>
                    /// A ushort, null when send is absent.
                    /// </summary>
                    [XmlIgnore]
                    public ushort? Send { get; set; }
                    [XmlAttribute("send"), EditorBrowsable(EditorBrowsableState.Never)]
                    public ushort Send_Value { get => Send.GetValueOrDefault(); set => Send = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool Send_ValueSpecified { get => Send.HasValue; set { if (!value) Send = null; } }
                    /// <summary>
                    /// A signed int.
                    /// </summary>
                    [XmlIgnore]
                    public int? Size { get; set; }
                    [XmlAttribute("size"), EditorBrowsable(EditorBrowsableState.Never)]
                    public int Size_Value { get => Size.GetValueOrDefault(); set => Size = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool Size_ValueSpecified { get => Size.HasValue; set { if (!value) Size = null; } }
                    /// <summary>
                    /// Raw text, like the email attribute above.
                    /// </summary>
                    [XmlAttribute("subject")]
                    public string Subject { get; set; }
                    /// <summary>
                    /// A byte, 0 to 255.
                    /// </summary>
                    [XmlIgnore]
                    public byte? Tod { get; set; }
                    [XmlAttribute("tod"), EditorBrowsable(EditorBrowsableState.Never)]
                    public byte Tod_Value { get => Tod.GetValueOrDefault(); set => Tod = value; }
                    [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                    public bool Tod_ValueSpecified { get => Tod.HasValue; set { if (!value) Tod = null; } }
                }
            }
        }

        [XmlType("Master_ModeElm")]
        public partial class Master_ModeElm
        {
            /// <summary>
            /// A single mode child, null when absent.
            /// </summary>
            [XmlElement("mode")]
            public Master_ModeElm.ModeElm Mode { get; set; }

            [XmlType("Master_ModeElm_ModeElm")]
            public partial class ModeElm
            {
                /// <summary>
                /// All four attributes of mode are bytes, each independent and nullable.
                /// </summary>
                [XmlIgnore]
                public byte? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// A byte; an absent map stays null and is not written as 0.
                /// </summary>
                [XmlIgnore]
                public byte? Map { get; set; }
                [XmlAttribute("map"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Map_Value { get => Map.GetValueOrDefault(); set => Map = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Map_ValueSpecified { get => Map.HasValue; set { if (!value) Map = null; } }
                [XmlIgnore]
                public byte? Opt { get; set; }
                [XmlAttribute("opt"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Opt_Value { get => Opt.GetValueOrDefault(); set => Opt = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Opt_ValueSpecified { get => Opt.HasValue; set { if (!value) Opt = null; } }
                [XmlIgnore]
                public byte? State { get; set; }
                [XmlAttribute("state"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte State_Value { get => State.GetValueOrDefault(); set => State = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool State_ValueSpecified { get => State.HasValue; set { if (!value) State = null; } }
            }
        }

        [XmlType("Modbus_TcpElm")]
        public partial class Modbus_TcpElm
        {
            /// <summary>
            /// Modbus_TcpElm mixes single children (clicfg, server) with repeated ones (client,
            /// rule). On output they appear in declaration order: clicfg, every client, every rule,
            /// then server.
            /// </summary>
            [XmlElement("clicfg")]
            public Modbus_TcpElm.ClicfgElm Clicfg { get; set; }
            /// <summary>
            /// Repeated &lt;client&gt; children in file order.
            /// </summary>
            [XmlElement("client")]
            public List<Modbus_TcpElm.ClientElm> Clients { get; set; } = new List<Modbus_TcpElm.ClientElm>();
            /// <summary>
            /// Repeated &lt;rule&gt; children. This list is separate from the byte attribute named
            /// rules on each client.
            /// </summary>
            [XmlElement("rule")]
            public List<Modbus_TcpElm.RuleElm> Rules { get; set; } = new List<Modbus_TcpElm.RuleElm>();
            /// <summary>
            /// A single server child, null when absent. It uses a different class from
            /// Email_ServerElm.ServerElm and Server_ParamsElm.ServerElm.
            /// </summary>
            [XmlElement("server")]
            public Modbus_TcpElm.ServerElm Server { get; set; }

            [XmlType("Modbus_TcpElm_ClicfgElm")]
            public partial class ClicfgElm
            {
                /// <summary>
                /// A byte, as with every enabled attribute in this file.
                /// </summary>
                [XmlIgnore]
                public byte? Enabled { get; set; }
                [XmlAttribute("enabled"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Enabled_Value { get => Enabled.GetValueOrDefault(); set => Enabled = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Enabled_ValueSpecified { get => Enabled.HasValue; set { if (!value) Enabled = null; } }
                /// <summary>
                /// A signed int here; the rule and client flags are ints too.
                /// </summary>
                [XmlIgnore]
                public int? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// A byte, null when flex is absent.
                /// </summary>
                [XmlIgnore]
                public byte? Flex { get; set; }
                [XmlAttribute("flex"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Flex_Value { get => Flex.GetValueOrDefault(); set => Flex = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flex_ValueSpecified { get => Flex.HasValue; set { if (!value) Flex = null; } }
                /// <summary>
                /// A signed int, null when sud is absent.
                /// </summary>
                [XmlIgnore]
                public int? Sud { get; set; }
                [XmlAttribute("sud"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Sud_Value { get => Sud.GetValueOrDefault(); set => Sud = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Sud_ValueSpecified { get => Sud.HasValue; set { if (!value) Sud = null; } }
            }

            [XmlType("Modbus_TcpElm_ClientElm")]
            public partial class ClientElm
            {
                /// <summary>
                /// Nullable, so a client written without enabled reads back as null and stays
                /// without it on rewrite.
                /// </summary>
                [XmlIgnore]
                public byte? Enabled { get; set; }
                [XmlAttribute("enabled"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Enabled_Value { get => Enabled.GetValueOrDefault(); set => Enabled = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Enabled_ValueSpecified { get => Enabled.HasValue; set { if (!value) Enabled = null; } }
                [XmlIgnore]
                public int? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// Raw text with no check of its form.
                /// </summary>
                [XmlAttribute("host")]
                public string Host { get; set; }
                [XmlAttribute("name")]
                public string Name { get; set; }
                /// <summary>
                /// A ushort, 0 to 65535; port="502" reads as 502.
                /// </summary>
                [XmlIgnore]
                public ushort? Port { get; set; }
                [XmlAttribute("port"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Port_Value { get => Port.GetValueOrDefault(); set => Port = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Port_ValueSpecified { get => Port.HasValue; set { if (!value) Port = null; } }
                /// <summary>
                /// A signed int here.
                /// </summary>
                [XmlIgnore]
                public int? Rate { get; set; }
                [XmlAttribute("rate"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Rate_Value { get => Rate.GetValueOrDefault(); set => Rate = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Rate_ValueSpecified { get => Rate.HasValue; set { if (!value) Rate = null; } }
                /// <summary>
                /// Inside ClientElm, Rules is this byte attribute. The list of RuleElm sits one
                /// level up on Modbus_TcpElm, so the two names never clash but refer to different
                /// things.
                /// </summary>
                [XmlIgnore]
                public byte? Rules { get; set; }
                [XmlAttribute("rules"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Rules_Value { get => Rules.GetValueOrDefault(); set => Rules = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Rules_ValueSpecified { get => Rules.HasValue; set { if (!value) Rules = null; } }
                /// <summary>
                /// The attribute is to. The helpers are To__Value and To__ValueSpecified, with a
                /// double underscore, paired by that exact spelling.
                /// </summary>
                [XmlIgnore]
                public int? To_ { get; set; }
                [XmlAttribute("to"), EditorBrowsable(EditorBrowsableState.Never)]
                public int To__Value { get => To_.GetValueOrDefault(); set => To_ = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool To__ValueSpecified { get => To_.HasValue; set { if (!value) To_ = null; } }
            }

            [XmlType("Modbus_TcpElm_RuleElm")]
            public partial class RuleElm
            {
                /// <summary>
                /// An int here, while the RTU read and write rules keep count as a byte.
                /// count="300" reads in a modbus TCP rule but fails in an RTU rule.
                /// </summary>
                [XmlIgnore]
                public int? Count { get; set; }
                [XmlAttribute("count"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Count_Value { get => Count.GetValueOrDefault(); set => Count = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Count_ValueSpecified { get => Count.HasValue; set { if (!value) Count = null; } }
                [XmlIgnore]
                public byte? Enabled { get; set; }
                [XmlAttribute("enabled"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Enabled_Value { get => Enabled.GetValueOrDefault(); set => Enabled = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Enabled_ValueSpecified { get => Enabled.HasValue; set { if (!value) Enabled = null; } }
                [XmlIgnore]
                public int? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// A byte, 0 to 255.
                /// </summary>
                [XmlIgnore]
                public byte? Id { get; set; }
                [XmlAttribute("id"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Id_Value { get => Id.GetValueOrDefault(); set => Id = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Id_ValueSpecified { get => Id.HasValue; set { if (!value) Id = null; } }
                /// <summary>
                /// A byte, independent of Id.
                /// </summary>
                [XmlIgnore]
                public byte? Idx { get; set; }
                [XmlAttribute("idx"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Idx_Value { get => Idx.GetValueOrDefault(); set => Idx = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Idx_ValueSpecified { get => Idx.HasValue; set { if (!value) Idx = null; } }
                /// <summary>
                /// A signed int.
                /// </summary>
                [XmlIgnore]
                public int? Mode { get; set; }
                [XmlAttribute("mode"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Mode_Value { get => Mode.GetValueOrDefault(); set => Mode = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Mode_ValueSpecified { get => Mode.HasValue; set { if (!value) Mode = null; } }
                [XmlAttribute("name")]
                public string Name { get; set; }
                /// <summary>
                /// A ushort, 0 to 65535, like regr below.
                /// </summary>
                [XmlIgnore]
                public ushort? Regl { get; set; }
                [XmlAttribute("regl"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Regl_Value { get => Regl.GetValueOrDefault(); set => Regl = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Regl_ValueSpecified { get => Regl.HasValue; set { if (!value) Regl = null; } }
                /// <summary>
                /// Independent of Regl; either may be present alone.
                /// </summary>
                [XmlIgnore]
                public ushort? Regr { get; set; }
                [XmlAttribute("regr"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Regr_Value { get => Regr.GetValueOrDefault(); set => Regr = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Regr_ValueSpecified { get => Regr.HasValue; set { if (!value) Regr = null; } }
            }

            [XmlType("Modbus_TcpElm_ServerElm")]
            public partial class ServerElm
            {
                /// <summary>
                /// A byte, null when absent.
                /// </summary>
                [XmlIgnore]
                public byte? Enabled { get; set; }
                [XmlAttribute("enabled"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Enabled_Value { get => Enabled.GetValueOrDefault(); set => Enabled = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Enabled_ValueSpecified { get => Enabled.HasValue; set { if (!value) Enabled = null; } }
                /// <summary>
                /// An unsigned 32-bit value; inact="-1" fails to read.
                /// </summary>
                [XmlIgnore]
                public uint? Inact { get; set; }
                [XmlAttribute("inact"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Inact_Value { get => Inact.GetValueOrDefault(); set => Inact = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Inact_ValueSpecified { get => Inact.HasValue; set { if (!value) Inact = null; } }
            }
        }

        [XmlType("ProfinetElm")]
        public partial class ProfinetElm
        {
            /// <summary>
            /// A single io child, null when absent.
            /// </summary>
            [XmlElement("io")]
            public ProfinetElm.IoElm Io { get; set; }

            [XmlType("ProfinetElm_IoElm")]
            public partial class IoElm
            {
                /// <summary>
                /// A byte, null when en is absent.
                /// </summary>
                [XmlIgnore]
                public byte? En { get; set; }
                [XmlAttribute("en"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte En_Value { get => En.GetValueOrDefault(); set => En = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool En_ValueSpecified { get => En.HasValue; set { if (!value) En = null; } }
                /// <summary>
                /// A signed int.
                /// </summary>
                [XmlIgnore]
                public int? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
            }
        }

        [XmlType("Rtu_DeviceElm")]
        public partial class Rtu_DeviceElm
        {
            /// <summary>
            /// A single bus child, null when absent.
            /// </summary>
            [XmlElement("bus")]
            public Rtu_DeviceElm.BusElm Bus { get; set; }
            /// <summary>
            /// BusElm and DevElm declare the same six attributes with the same types, but they are
            /// distinct classes and nothing converts one into the other. Copying settings between
            /// them means copying each property.
            /// </summary>
            [XmlElement("dev")]
            public Rtu_DeviceElm.DevElm Dev { get; set; }

            [XmlType("Rtu_DeviceElm_BusElm")]
            public partial class BusElm
            {
                /// <summary>
                /// An unsigned 32-bit value, so rates above 65535, such as 115200, fit.
                /// </summary>
                [XmlIgnore]
                public uint? Baud { get; set; }
                [XmlAttribute("baud"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Baud_Value { get => Baud.GetValueOrDefault(); set => Baud = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Baud_ValueSpecified { get => Baud.HasValue; set { if (!value) Baud = null; } }
                /// <summary>
                /// A byte, 0 to 255.
                /// </summary>
                [XmlIgnore]
                public byte? Data { get; set; }
                [XmlAttribute("data"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Data_Value { get => Data.GetValueOrDefault(); set => Data = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Data_ValueSpecified { get => Data.HasValue; set { if (!value) Data = null; } }
                /// <summary>
                /// A number, not a letter: parity="2" reads as 2, while parity="N" fails the read.
                /// </summary>
                [XmlIgnore]
                public byte? Parity { get; set; }
                [XmlAttribute("parity"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Parity_Value { get => Parity.GetValueOrDefault(); set => Parity = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Parity_ValueSpecified { get => Parity.HasValue; set { if (!value) Parity = null; } }
                /// <summary>
                /// A signed int.
                /// </summary>
                [XmlIgnore]
                public int? Rate { get; set; }
                [XmlAttribute("rate"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Rate_Value { get => Rate.GetValueOrDefault(); set => Rate = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Rate_ValueSpecified { get => Rate.HasValue; set { if (!value) Rate = null; } }
                /// <summary>
                /// A byte, null when stop is absent.
                /// </summary>
                [XmlIgnore]
                public byte? Stop { get; set; }
                [XmlAttribute("stop"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Stop_Value { get => Stop.GetValueOrDefault(); set => Stop = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Stop_ValueSpecified { get => Stop.HasValue; set { if (!value) Stop = null; } }
                /// <summary>
                /// A double, so timeout="0.25" keeps its fraction.
                /// </summary>
                [XmlIgnore]
                public double? Timeout { get; set; }
                [XmlAttribute("timeout"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Timeout_Value { get => Timeout.GetValueOrDefault(); set => Timeout = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Timeout_ValueSpecified { get => Timeout.HasValue; set { if (!value) Timeout = null; } }
            }

            [XmlType("Rtu_DeviceElm_DevElm")]
            public partial class DevElm
            {
                /// <summary>
                /// Same type and range as BusElm.Baud.
                /// </summary>
                [XmlIgnore]
                public uint? Baud { get; set; }
                [XmlAttribute("baud"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Baud_Value { get => Baud.GetValueOrDefault(); set => Baud = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Baud_ValueSpecified { get => Baud.HasValue; set { if (!value) Baud = null; } }
                [XmlIgnore]
                public byte? Data { get; set; }
                [XmlAttribute("data"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Data_Value { get => Data.GetValueOrDefault(); set => Data = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Data_ValueSpecified { get => Data.HasValue; set { if (!value) Data = null; } }
                [XmlIgnore]
                public byte? Parity { get; set; }
                [XmlAttribute("parity"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Parity_Value { get => Parity.GetValueOrDefault(); set => Parity = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Parity_ValueSpecified { get => Parity.HasValue; set { if (!value) Parity = null; } }
                [XmlIgnore]
                public int? Rate { get; set; }
                [XmlAttribute("rate"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Rate_Value { get => Rate.GetValueOrDefault(); set => Rate = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Rate_ValueSpecified { get => Rate.HasValue; set { if (!value) Rate = null; } }
                [XmlIgnore]
                public byte? Stop { get; set; }
                [XmlAttribute("stop"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Stop_Value { get => Stop.GetValueOrDefault(); set => Stop = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Stop_ValueSpecified { get => Stop.HasValue; set { if (!value) Stop = null; } }
                [XmlIgnore]
                public double? Timeout { get; set; }
                [XmlAttribute("timeout"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Timeout_Value { get => Timeout.GetValueOrDefault(); set => Timeout = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Timeout_ValueSpecified { get => Timeout.HasValue; set { if (!value) Timeout = null; } }
            }
        }

        [XmlType("Rtu_ReadElm")]
        public partial class Rtu_ReadElm
        {
            /// <summary>
            /// Repeated &lt;rule&gt; children of rtu_read, in file order.
            /// </summary>
            [XmlElement("rule")]
            public List<Rtu_ReadElm.RuleElm> Rules { get; set; } = new List<Rtu_ReadElm.RuleElm>();

            [XmlType("Rtu_ReadElm_RuleElm")]
            public partial class RuleElm
            {
                /// <summary>
                /// Ranges 0 to 255 here. The modbus TCP rule keeps count as an int, so count="300"
                /// reads there but fails in an RTU read or write rule.
                /// </summary>
                [XmlIgnore]
                public byte? Count { get; set; }
                [XmlAttribute("count"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Count_Value { get => Count.GetValueOrDefault(); set => Count = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Count_ValueSpecified { get => Count.HasValue; set { if (!value) Count = null; } }
                /// <summary>
                /// The default attribute again, with the double-underscore helpers Default__Value
                /// and Default__ValueSpecified.
                /// </summary>
                [XmlIgnore]
                public double? Default_ { get; set; }
                [XmlAttribute("default"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Default__Value { get => Default_.GetValueOrDefault(); set => Default_ = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Default__ValueSpecified { get => Default_.HasValue; set { if (!value) Default_ = null; } }
                /// <summary>
                /// A ushort, 0 to 65535.
                /// </summary>
                [XmlIgnore]
                public ushort? Eventreg { get; set; }
                [XmlAttribute("eventreg"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Eventreg_Value { get => Eventreg.GetValueOrDefault(); set => Eventreg = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Eventreg_ValueSpecified { get => Eventreg.HasValue; set { if (!value) Eventreg = null; } }
                /// <summary>
                /// An unsigned 32-bit value, decimal only.
                /// </summary>
                [XmlIgnore]
                public uint? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// A ushort; localreg="65536" fails the read.
                /// </summary>
                [XmlIgnore]
                public ushort? Localreg { get; set; }
                [XmlAttribute("localreg"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Localreg_Value { get => Localreg.GetValueOrDefault(); set => Localreg = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Localreg_ValueSpecified { get => Localreg.HasValue; set { if (!value) Localreg = null; } }
                /// <summary>
                /// A uint read from decimal digits only, so a mask of all sixteen low bits must be
                /// written mask="65535", not in hex.
                /// </summary>
                [XmlIgnore]
                public uint? Mask { get; set; }
                [XmlAttribute("mask"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Mask_Value { get => Mask.GetValueOrDefault(); set => Mask = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Mask_ValueSpecified { get => Mask.HasValue; set { if (!value) Mask = null; } }
                /// <summary>
                /// A ushort, null when maxfail is absent.
                /// </summary>
                [XmlIgnore]
                public ushort? Maxfail { get; set; }
                [XmlAttribute("maxfail"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Maxfail_Value { get => Maxfail.GetValueOrDefault(); set => Maxfail = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Maxfail_ValueSpecified { get => Maxfail.HasValue; set { if (!value) Maxfail = null; } }
                /// <summary>
                /// Raw text, null when absent.
                /// </summary>
                [XmlAttribute("name")]
                public string Name { get; set; }
                /// <summary>
                /// A double, formatted with invariant culture on output.
                /// </summary>
                [XmlIgnore]
                public double? Offset { get; set; }
                [XmlAttribute("offset"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Offset_Value { get => Offset.GetValueOrDefault(); set => Offset = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Offset_ValueSpecified { get => Offset.HasValue; set { if (!value) Offset = null; } }
                /// <summary>
                /// poll="0.5" reads as 0.5. The value is formatted with invariant culture, so the
                /// dot is kept on any locale.
                /// </summary>
                [XmlIgnore]
                public double? Poll { get; set; }
                [XmlAttribute("poll"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Poll_Value { get => Poll.GetValueOrDefault(); set => Poll = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Poll_ValueSpecified { get => Poll.HasValue; set { if (!value) Poll = null; } }
                /// <summary>
                /// Text, not an enum, so any value round-trips.
                /// </summary>
                [XmlAttribute("remfmt")]
                public string Remfmt { get; set; }
                /// <summary>
                /// A ushort, 0 to 65535.
                /// </summary>
                [XmlIgnore]
                public ushort? Remreg { get; set; }
                [XmlAttribute("remreg"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Remreg_Value { get => Remreg.GetValueOrDefault(); set => Remreg = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Remreg_ValueSpecified { get => Remreg.HasValue; set { if (!value) Remreg = null; } }
                /// <summary>
                /// Free text, like remfmt.
                /// </summary>
                [XmlAttribute("remtype")]
                public string Remtype { get; set; }
                /// <summary>
                /// A double, independent of offset; either may be present alone.
                /// </summary>
                [XmlIgnore]
                public double? Scale { get; set; }
                [XmlAttribute("scale"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Scale_Value { get => Scale.GetValueOrDefault(); set => Scale = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Scale_ValueSpecified { get => Scale.HasValue; set { if (!value) Scale = null; } }
                /// <summary>
                /// A byte, so swapped="1" reads as 1 and swapped="true" fails.
                /// </summary>
                [XmlIgnore]
                public byte? Swapped { get; set; }
                [XmlAttribute("swapped"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Swapped_Value { get => Swapped.GetValueOrDefault(); set => Swapped = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Swapped_ValueSpecified { get => Swapped.HasValue; set { if (!value) Swapped = null; } }
                /// <summary>
                /// A byte, 0 to 255.
                /// </summary>
                [XmlIgnore]
                public byte? Unit { get; set; }
                [XmlAttribute("unit"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Unit_Value { get => Unit.GetValueOrDefault(); set => Unit = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Unit_ValueSpecified { get => Unit.HasValue; set { if (!value) Unit = null; } }
            }
        }

        [XmlType("Rtu_ServerElm")]
        public partial class Rtu_ServerElm
        {
            /// <summary>
            /// A single dev child, null when absent. It uses a different class from
            /// Rtu_DeviceElm.DevElm.
            /// </summary>
            [XmlElement("dev")]
            public Rtu_ServerElm.DevElm Dev { get; set; }

            [XmlType("Rtu_ServerElm_DevElm")]
            public partial class DevElm
            {
                /// <summary>
                /// An unsigned 32-bit value.
                /// </summary>
                [XmlIgnore]
                public uint? Baud { get; set; }
                [XmlAttribute("baud"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Baud_Value { get => Baud.GetValueOrDefault(); set => Baud = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Baud_ValueSpecified { get => Baud.HasValue; set { if (!value) Baud = null; } }
                /// <summary>
                /// Text; the bus and device classes have no such attribute.
                /// </summary>
                [XmlAttribute("commtype")]
                public string Commtype { get; set; }
                [XmlIgnore]
                public byte? Data { get; set; }
                [XmlAttribute("data"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Data_Value { get => Data.GetValueOrDefault(); set => Data = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Data_ValueSpecified { get => Data.HasValue; set { if (!value) Data = null; } }
                [XmlIgnore]
                public byte? Parity { get; set; }
                [XmlAttribute("parity"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Parity_Value { get => Parity.GetValueOrDefault(); set => Parity = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Parity_ValueSpecified { get => Parity.HasValue; set { if (!value) Parity = null; } }
                [XmlIgnore]
                public byte? Stop { get; set; }
                [XmlAttribute("stop"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Stop_Value { get => Stop.GetValueOrDefault(); set => Stop = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Stop_ValueSpecified { get => Stop.HasValue; set { if (!value) Stop = null; } }
                [XmlIgnore]
                public double? Timeout { get; set; }
                [XmlAttribute("timeout"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Timeout_Value { get => Timeout.GetValueOrDefault(); set => Timeout = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Timeout_ValueSpecified { get => Timeout.HasValue; set { if (!value) Timeout = null; } }
            }
        }

        [XmlType("Rtu_WriteElm")]
        public partial class Rtu_WriteElm
        {
            /// <summary>
            /// Repeated &lt;rule&gt; children of rtu_write, in file order.
            /// </summary>
            [XmlElement("rule")]
            public List<Rtu_WriteElm.RuleElm> Rules { get; set; } = new List<Rtu_WriteElm.RuleElm>();

            [XmlType("Rtu_WriteElm_RuleElm")]
            public partial class RuleElm
            {
                /// <summary>
                /// The write rule has every attribute of the read rule except default, eventreg and
                /// maxfail, with the same types, and adds delta, fill, maxquiet and minquiet.
                /// </summary>
                [XmlIgnore]
                public byte? Count { get; set; }
                [XmlAttribute("count"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Count_Value { get => Count.GetValueOrDefault(); set => Count = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Count_ValueSpecified { get => Count.HasValue; set { if (!value) Count = null; } }
                /// <summary>
                /// A signed int, null when delta is absent.
                /// </summary>
                [XmlIgnore]
                public int? Delta { get; set; }
                [XmlAttribute("delta"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Delta_Value { get => Delta.GetValueOrDefault(); set => Delta = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Delta_ValueSpecified { get => Delta.HasValue; set { if (!value) Delta = null; } }
                /// <summary>
                /// A ushort, 0 to 65535.
                /// </summary>
                [XmlIgnore]
                public ushort? Fill { get; set; }
                [XmlAttribute("fill"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Fill_Value { get => Fill.GetValueOrDefault(); set => Fill = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Fill_ValueSpecified { get => Fill.HasValue; set { if (!value) Fill = null; } }
                /// <summary>
                /// An unsigned 32-bit value, decimal only.
                /// </summary>
                [XmlIgnore]
                public uint? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// A ushort, the same range as the read rule's localreg.
                /// </summary>
                [XmlIgnore]
                public ushort? Localreg { get; set; }
                [XmlAttribute("localreg"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Localreg_Value { get => Localreg.GetValueOrDefault(); set => Localreg = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Localreg_ValueSpecified { get => Localreg.HasValue; set { if (!value) Localreg = null; } }
                /// <summary>
                /// A uint, decimal only, like the read rule's mask.
                /// </summary>
                [XmlIgnore]
                public uint? Mask { get; set; }
                [XmlAttribute("mask"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Mask_Value { get => Mask.GetValueOrDefault(); set => Mask = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Mask_ValueSpecified { get => Mask.HasValue; set { if (!value) Mask = null; } }
                /// <summary>
                /// A double, null when maxquiet is absent.
                /// </summary>
                [XmlIgnore]
                public double? Maxquiet { get; set; }
                [XmlAttribute("maxquiet"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Maxquiet_Value { get => Maxquiet.GetValueOrDefault(); set => Maxquiet = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Maxquiet_ValueSpecified { get => Maxquiet.HasValue; set { if (!value) Maxquiet = null; } }
                /// <summary>
                /// A double held independently of Maxquiet.
                /// </summary>
                [XmlIgnore]
                public double? Minquiet { get; set; }
                [XmlAttribute("minquiet"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Minquiet_Value { get => Minquiet.GetValueOrDefault(); set => Minquiet = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Minquiet_ValueSpecified { get => Minquiet.HasValue; set { if (!value) Minquiet = null; } }
                [XmlAttribute("name")]
                public string Name { get; set; }
                [XmlIgnore]
                public double? Offset { get; set; }
                [XmlAttribute("offset"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Offset_Value { get => Offset.GetValueOrDefault(); set => Offset = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Offset_ValueSpecified { get => Offset.HasValue; set { if (!value) Offset = null; } }
                /// <summary>
                /// A double; poll="2" reads as 2.0 and is written back as 2.
                /// </summary>
                [XmlIgnore]
                public double? Poll { get; set; }
                [XmlAttribute("poll"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Poll_Value { get => Poll.GetValueOrDefault(); set => Poll = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Poll_ValueSpecified { get => Poll.HasValue; set { if (!value) Poll = null; } }
                [XmlAttribute("remfmt")]
                public string Remfmt { get; set; }
                [XmlIgnore]
                public ushort? Remreg { get; set; }
                [XmlAttribute("remreg"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Remreg_Value { get => Remreg.GetValueOrDefault(); set => Remreg = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Remreg_ValueSpecified { get => Remreg.HasValue; set { if (!value) Remreg = null; } }
                [XmlAttribute("remtype")]
                public string Remtype { get; set; }
                [XmlIgnore]
                public double? Scale { get; set; }
                [XmlAttribute("scale"), EditorBrowsable(EditorBrowsableState.Never)]
                public double Scale_Value { get => Scale.GetValueOrDefault(); set => Scale = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Scale_ValueSpecified { get => Scale.HasValue; set { if (!value) Scale = null; } }
                [XmlIgnore]
                public byte? Swapped { get; set; }
                [XmlAttribute("swapped"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Swapped_Value { get => Swapped.GetValueOrDefault(); set => Swapped = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Swapped_ValueSpecified { get => Swapped.HasValue; set { if (!value) Swapped = null; } }
                [XmlIgnore]
                public byte? Unit { get; set; }
                [XmlAttribute("unit"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Unit_Value { get => Unit.GetValueOrDefault(); set => Unit = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Unit_ValueSpecified { get => Unit.HasValue; set { if (!value) Unit = null; } }
            }
        }

        [XmlType("ScriptsElm")]
        public partial class ScriptsElm
        {
            /// <summary>
            /// A single script child, null when absent.
            /// </summary>
            [XmlElement("script")]
            public ScriptsElm.ScriptElm Script { get; set; }

            [XmlType("ScriptsElm_ScriptElm")]
            public partial class ScriptElm
            {
                /// <summary>
                /// An unsigned 32-bit value.
                /// </summary>
                [XmlIgnore]
                public uint? Baud { get; set; }
                [XmlAttribute("baud"), EditorBrowsable(EditorBrowsableState.Never)]
                public uint Baud_Value { get => Baud.GetValueOrDefault(); set => Baud = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Baud_ValueSpecified { get => Baud.HasValue; set { if (!value) Baud = null; } }
                /// <summary>
                /// A byte, 0 to 255.
                /// </summary>
                [XmlIgnore]
                public byte? Data { get; set; }
                [XmlAttribute("data"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Data_Value { get => Data.GetValueOrDefault(); set => Data = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Data_ValueSpecified { get => Data.HasValue; set { if (!value) Data = null; } }
                /// <summary>
                /// A byte kept as a number.
                /// </summary>
                [XmlIgnore]
                public byte? Enabled { get; set; }
                [XmlAttribute("enabled"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Enabled_Value { get => Enabled.GetValueOrDefault(); set => Enabled = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Enabled_ValueSpecified { get => Enabled.HasValue; set { if (!value) Enabled = null; } }
                /// <summary>
                /// Only 8 bits here.
                /// </summary>
                [XmlIgnore]
                public byte? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
                /// <summary>
                /// A signed int, null when flow is absent.
                /// </summary>
                [XmlIgnore]
                public int? Flow { get; set; }
                [XmlAttribute("flow"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Flow_Value { get => Flow.GetValueOrDefault(); set => Flow = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flow_ValueSpecified { get => Flow.HasValue; set { if (!value) Flow = null; } }
                /// <summary>
                /// Raw text, like ips and ipu below. None of the three is parsed.
                /// </summary>
                [XmlAttribute("ipc")]
                public string Ipc { get; set; }
                [XmlAttribute("ips")]
                public string Ips { get; set; }
                [XmlAttribute("ipu")]
                public string Ipu { get; set; }
                [XmlIgnore]
                public byte? Parity { get; set; }
                [XmlAttribute("parity"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Parity_Value { get => Parity.GetValueOrDefault(); set => Parity = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Parity_ValueSpecified { get => Parity.HasValue; set { if (!value) Parity = null; } }
                /// <summary>
                /// Raw text, kept exactly as written in the file.
                /// </summary>
                [XmlAttribute("path")]
                public string Path { get; set; }
                /// <summary>
                /// A ushort, 0 to 65535, like ports and portu below. Each of the three is
                /// independent.
                /// </summary>
                [XmlIgnore]
                public ushort? Portc { get; set; }
                [XmlAttribute("portc"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Portc_Value { get => Portc.GetValueOrDefault(); set => Portc = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Portc_ValueSpecified { get => Portc.HasValue; set { if (!value) Portc = null; } }
                [XmlIgnore]
                public ushort? Ports { get; set; }
                [XmlAttribute("ports"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Ports_Value { get => Ports.GetValueOrDefault(); set => Ports = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Ports_ValueSpecified { get => Ports.HasValue; set { if (!value) Ports = null; } }
                [XmlIgnore]
                public ushort? Portu { get; set; }
                [XmlAttribute("portu"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Portu_Value { get => Portu.GetValueOrDefault(); set => Portu = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Portu_ValueSpecified { get => Portu.HasValue; set { if (!value) Portu = null; } }
                /// <summary>
                /// A byte, null when stop is absent.
                /// </summary>
                [XmlIgnore]
                public byte? Stop { get; set; }
                [XmlAttribute("stop"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Stop_Value { get => Stop.GetValueOrDefault(); set => Stop = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Stop_ValueSpecified { get => Stop.HasValue; set { if (!value) Stop = null; } }
                /// <summary>
                /// A byte, like tcps and udp below.
                /// </summary>
                [XmlIgnore]
                public byte? Tcpc { get; set; }
                [XmlAttribute("tcpc"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Tcpc_Value { get => Tcpc.GetValueOrDefault(); set => Tcpc = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Tcpc_ValueSpecified { get => Tcpc.HasValue; set { if (!value) Tcpc = null; } }
                [XmlIgnore]
                public byte? Tcps { get; set; }
                [XmlAttribute("tcps"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Tcps_Value { get => Tcps.GetValueOrDefault(); set => Tcps = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Tcps_ValueSpecified { get => Tcps.HasValue; set { if (!value) Tcps = null; } }
                /// <summary>
                /// A byte, 0 to 255.
                /// </summary>
                [XmlIgnore]
                public byte? Udp { get; set; }
                [XmlAttribute("udp"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Udp_Value { get => Udp.GetValueOrDefault(); set => Udp = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Udp_ValueSpecified { get => Udp.HasValue; set { if (!value) Udp = null; } }
            }
        }

        [XmlType("Server_ParamsElm")]
        public partial class Server_ParamsElm
        {
            /// <summary>
            /// A single cell_info child, null when absent.
            /// </summary>
            [XmlElement("cell_info")]
            public Server_ParamsElm.Cell_InfoElm Cell_Info { get; set; }
            /// <summary>
            /// A single cx child holding only en.
            /// </summary>
            [XmlElement("cx")]
            public Server_ParamsElm.CxElm Cx { get; set; }
            /// <summary>
            /// A single eth child holding only flags.
            /// </summary>
            [XmlElement("eth")]
            public Server_ParamsElm.EthElm Eth { get; set; }
            /// <summary>
            /// A single maint child holding ten numeric attributes.
            /// </summary>
            [XmlElement("maint")]
            public Server_ParamsElm.MaintElm Maint { get; set; }
            /// <summary>
            /// A single server child. This is Server_ParamsElm.ServerElm, not the email or modbus
            /// server class.
            /// </summary>
            [XmlElement("server")]
            public Server_ParamsElm.ServerElm Server { get; set; }

            [XmlType("Server_ParamsElm_Cell_InfoElm")]
            public partial class Cell_InfoElm
            {
                /// <summary>
                /// Raw text.
                /// </summary>
                [XmlAttribute("cell_modelname")]
                public string Cell_Modelname { get; set; }
            }

            [XmlType("Server_ParamsElm_CxElm")]
            public partial class CxElm
            {
                /// <summary>
                /// A byte, null when en is absent.
                /// </summary>
                [XmlIgnore]
                public byte? En { get; set; }
                [XmlAttribute("en"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte En_Value { get => En.GetValueOrDefault(); set => En = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool En_ValueSpecified { get => En.HasValue; set { if (!value) En = null; } }
            }

            [XmlType("Server_ParamsElm_EthElm")]
            public partial class EthElm
            {
                /// <summary>
                /// A signed int.
                /// </summary>
                [XmlIgnore]
                public int? Flags { get; set; }
                [XmlAttribute("flags"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Flags_Value { get => Flags.GetValueOrDefault(); set => Flags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Flags_ValueSpecified { get => Flags.HasValue; set { if (!value) Flags = null; } }
            }

            [XmlType("Server_ParamsElm_MaintElm")]
            public partial class MaintElm
            {
                /// <summary>
                /// A ushort, 0 to 65535.
                /// </summary>
                [XmlIgnore]
                public ushort? Cexch { get; set; }
                [XmlAttribute("cexch"), EditorBrowsable(EditorBrowsableState.Never)]
                public ushort Cexch_Value { get => Cexch.GetValueOrDefault(); set => Cexch = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Cexch_ValueSpecified { get => Cexch.HasValue; set { if (!value) Cexch = null; } }
                /// <summary>
                /// A signed int.
                /// </summary>
                [XmlIgnore]
                public int? Ckeep { get; set; }
                [XmlAttribute("ckeep"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Ckeep_Value { get => Ckeep.GetValueOrDefault(); set => Ckeep = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Ckeep_ValueSpecified { get => Ckeep.HasValue; set { if (!value) Ckeep = null; } }
                /// <summary>
                /// A byte; csflags="256" fails the read.
                /// </summary>
                [XmlIgnore]
                public byte? Csflags { get; set; }
                [XmlAttribute("csflags"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Csflags_Value { get => Csflags.GetValueOrDefault(); set => Csflags = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Csflags_ValueSpecified { get => Csflags.HasValue; set { if (!value) Csflags = null; } }
                /// <summary>
                /// A signed int, independent of csqret below, which is a byte.
                /// </summary>
                [XmlIgnore]
                public int? Csqbak { get; set; }
                [XmlAttribute("csqbak"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Csqbak_Value { get => Csqbak.GetValueOrDefault(); set => Csqbak = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Csqbak_ValueSpecified { get => Csqbak.HasValue; set { if (!value) Csqbak = null; } }
                [XmlIgnore]
                public byte? Csqret { get; set; }
                [XmlAttribute("csqret"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Csqret_Value { get => Csqret.GetValueOrDefault(); set => Csqret = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Csqret_ValueSpecified { get => Csqret.HasValue; set { if (!value) Csqret = null; } }
                /// <summary>
                /// A signed int, like csrvwd below.
                /// </summary>
                [XmlIgnore]
                public int? Csrvre { get; set; }
                [XmlAttribute("csrvre"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Csrvre_Value { get => Csrvre.GetValueOrDefault(); set => Csrvre = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Csrvre_ValueSpecified { get => Csrvre.HasValue; set { if (!value) Csrvre = null; } }
                [XmlIgnore]
                public int? Csrvwd { get; set; }
                [XmlAttribute("csrvwd"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Csrvwd_Value { get => Csrvwd.GetValueOrDefault(); set => Csrvwd = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Csrvwd_ValueSpecified { get => Csrvwd.HasValue; set { if (!value) Csrvwd = null; } }
                /// <summary>
                /// A signed int, like linkmax below.
                /// </summary>
                [XmlIgnore]
                public int? Linkdel { get; set; }
                [XmlAttribute("linkdel"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Linkdel_Value { get => Linkdel.GetValueOrDefault(); set => Linkdel = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Linkdel_ValueSpecified { get => Linkdel.HasValue; set { if (!value) Linkdel = null; } }
                [XmlIgnore]
                public int? Linkmax { get; set; }
                [XmlAttribute("linkmax"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Linkmax_Value { get => Linkmax.GetValueOrDefault(); set => Linkmax = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Linkmax_ValueSpecified { get => Linkmax.HasValue; set { if (!value) Linkmax = null; } }
                /// <summary>
                /// A byte, 0 to 255.
                /// </summary>
                [XmlIgnore]
                public byte? Linkret { get; set; }
                [XmlAttribute("linkret"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Linkret_Value { get => Linkret.GetValueOrDefault(); set => Linkret = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Linkret_ValueSpecified { get => Linkret.HasValue; set { if (!value) Linkret = null; } }
            }

            [XmlType("Server_ParamsElm_ServerElm")]
            public partial class ServerElm
            {
                /// <summary>
                /// Raw text, like apnpass below.
                /// </summary>
                [XmlAttribute("apn")]
                public string Apn { get; set; }
                [XmlAttribute("apnpass")]
                public string Apnpass { get; set; }
                /// <summary>
                /// An int here, while most enable-style values in this file are bytes.
                /// </summary>
                [XmlIgnore]
                public int? Cellenab { get; set; }
                [XmlAttribute("cellenab"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Cellenab_Value { get => Cellenab.GetValueOrDefault(); set => Cellenab = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Cellenab_ValueSpecified { get => Cellenab.HasValue; set { if (!value) Cellenab = null; } }
                /// <summary>
                /// Raw text, like cellfwmask below; neither is parsed as an address.
                /// </summary>
                [XmlAttribute("cellfw")]
                public string Cellfw { get; set; }
                [XmlAttribute("cellfwmask")]
                public string Cellfwmask { get; set; }
                /// <summary>
                /// defaddr, defmask and defgtwy are three independent strings, and nothing here
                /// checks their form.
                /// </summary>
                [XmlAttribute("defaddr")]
                public string Defaddr { get; set; }
                [XmlAttribute("defgtwy")]
                public string Defgtwy { get; set; }
                [XmlAttribute("defmask")]
                public string Defmask { get; set; }
                /// <summary>
                /// A byte, so dhcp="1" reads as 1 and dhcp="true" fails.
                /// </summary>
                [XmlIgnore]
                public byte? Dhcp { get; set; }
                [XmlAttribute("dhcp"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Dhcp_Value { get => Dhcp.GetValueOrDefault(); set => Dhcp = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Dhcp_ValueSpecified { get => Dhcp.HasValue; set { if (!value) Dhcp = null; } }
                [XmlAttribute("gprsp")]
                public string Gprsp { get; set; }
                [XmlAttribute("gprsu")]
                public string Gprsu { get; set; }
                /// <summary>
                /// A byte, null when he is absent.
                /// </summary>
                [XmlIgnore]
                public byte? He { get; set; }
                [XmlAttribute("he"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte He_Value { get => He.GetValueOrDefault(); set => He = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool He_ValueSpecified { get => He.HasValue; set { if (!value) He = null; } }
                /// <summary>
                /// Inside this ServerElm, Sms means this byte attribute; it has nothing to do with
                /// the SmsElm class.
                /// </summary>
                [XmlIgnore]
                public byte? Sms { get; set; }
                [XmlAttribute("sms"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Sms_Value { get => Sms.GetValueOrDefault(); set => Sms = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Sms_ValueSpecified { get => Sms.HasValue; set { if (!value) Sms = null; } }
            }
        }

        [XmlType("SmsElm")]
        public partial class SmsElm
        {
            /// <summary>
            /// Repeated &lt;sms_recipient&gt; children of sms, in file order.
            /// </summary>
            [XmlElement("sms_recipient")]
            public List<SmsElm.Sms_RecipientElm> Sms_Recipients { get; set; } = new List<SmsElm.Sms_RecipientElm>();

            [XmlType("SmsElm_Sms_RecipientElm")]
            public partial class Sms_RecipientElm
            {
                /// <summary>
                /// A plain XmlElement string keeps only the text of &lt;message&gt;, unlike the
                /// XElement messages of mailto and fileinfo, which keep the element with its
                /// markup. A null value writes no message child.
                /// </summary>
                [XmlElement("message")]
                public string Message { get; set; }
                /// <summary>
                /// A single recipient child, null when absent, separate from Email_RecipientElm's
                /// recipient class.
                /// </summary>
                [XmlElement("recipient")]
                public SmsElm.Sms_RecipientElm.RecipientElm Recipient { get; set; }

                [XmlType("SmsElm_Sms_RecipientElm_RecipientElm")]
                public partial class RecipientElm
                {
                    /// <summary>
                    /// Raw text.
                    /// </summary>
                    [XmlAttribute("name")]
                    public string Name { get; set; }
                    /// <summary>
                    /// Kept as a string, so a leading + or leading zeros survive the round trip.
                    /// </summary>
                    [XmlAttribute("phone")]
                    public string Phone { get; set; }
                }
            }
        }

        [XmlType("TimekeepersElm")]
        public partial class TimekeepersElm
        {
            /// <summary>
            /// Repeated &lt;timekeeper&gt; children of this timekeepers element, in file order.
            /// </summary>
            [XmlElement("timekeeper")]
            public List<TimekeepersElm.TimekeeperElm> Timekeepers { get; set; } = new List<TimekeepersElm.TimekeeperElm>();

            [XmlType("TimekeepersElm_TimekeeperElm")]
            public partial class TimekeeperElm
            {
                /// <summary>
                /// Raw text with no check of its form.
                /// </summary>
                [XmlAttribute("address")]
                public string Address { get; set; }
                /// <summary>
                /// A byte, null when enabled is absent.
                /// </summary>
                [XmlIgnore]
                public byte? Enabled { get; set; }
                [XmlAttribute("enabled"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Enabled_Value { get => Enabled.GetValueOrDefault(); set => Enabled = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Enabled_ValueSpecified { get => Enabled.HasValue; set { if (!value) Enabled = null; } }
                /// <summary>
                /// A signed int here, while PushElm.Interval is text.
                /// </summary>
                [XmlIgnore]
                public int? Interval { get; set; }
                [XmlAttribute("interval"), EditorBrowsable(EditorBrowsableState.Never)]
                public int Interval_Value { get => Interval.GetValueOrDefault(); set => Interval = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Interval_ValueSpecified { get => Interval.HasValue; set { if (!value) Interval = null; } }
                /// <summary>
                /// Raw text, null when absent.
                /// </summary>
                [XmlAttribute("name")]
                public string Name { get; set; }
                /// <summary>
                /// A byte, 0 to 255, while CanElm.Priority is an int.
                /// </summary>
                [XmlIgnore]
                public byte? Priority { get; set; }
                [XmlAttribute("priority"), EditorBrowsable(EditorBrowsableState.Never)]
                public byte Priority_Value { get => Priority.GetValueOrDefault(); set => Priority = value; }
                [XmlIgnore, EditorBrowsable(EditorBrowsableState.Never)]
                public bool Priority_ValueSpecified { get => Priority.HasValue; set { if (!value) Priority = null; } }
            }
        }
    }
}
