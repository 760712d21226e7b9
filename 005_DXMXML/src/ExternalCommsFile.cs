/*
 * Holds a device's external communications settings in one set of model objects: log files, device
 * sync, the e-mail server and its recipients, SMS recipients, server and cellular parameters, HTTP
 * push, firewall, Profinet, MQTT and EIP conversion. It copies those settings to and from the
 * generated XML configuration types. The constructor builds every component once, and Clear later
 * resets them in place. Both loaders call Clear and then copy attributes from a ConfigurationElm
 * or ConfigurationElmR2 tree. AddElementsToSchema goes the other way: it rebuilds element 0 of
 * each XML section from the model and writes some normalised values back into the model. One
 * shared EventHandler, attached through FileChangedHandler, reports component edits, and the
 * firmware properties combine the requirements of the components.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net;
using System.Xml.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using ConfigurationElm = LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm;
using ConfigurationElmR2 = LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm;

namespace DXMXML
{
    /// <summary>
    /// Implements IMinFirmwareVersion by combining the firmware requirements of its components.
    /// Implements INotifyPropertyChanged for its own properties. A separate static
    /// StaticPropertyChanged event covers the static SupportsNotifications.
    /// </summary>
    public class ExternalCommsFile : INotifyPropertyChanged, IMinFirmwareVersion
    {
        /// <summary>
        /// Holds exactly five LogFile objects once LogFileDefaults has run: index 0 is the event
        /// log, 1 to 3 are the data logs and 4 is the HTTP log. The loaders map XML fileinfo
        /// entries onto it by position. DataLogs, DataAndEventLogs, EventLog and HTTPLog refer to
        /// these same objects, so entries must be reset in place rather than replaced.
        /// </summary>
        private List<LogFile> _logFiles;

        /// <summary>
        /// Optional sink for progress text such as "Add log files", reported at the start of each
        /// section. The constructor sets it, and each loader then overwrites it with its prog
        /// argument, so a later AddElementsToSchema reports to whichever sink was given last. When
        /// it is null, nothing is reported.
        /// </summary>
        private IProgress<string> AddToAppWatcherAction;

        /// <summary>
        /// Components that raise FileChanged; the FileChangedHandler setter walks this list to move
        /// the shared handler. The constructor fills it with the UDP console, HTTP push, e-mail
        /// server, Profinet, MQTT, all five log files, server params and every e-mail and SMS
        /// recipient. Device sync and the firewall are not added.
        /// </summary>
        private List<IFileChanged> fileChangedCollection;

        /// <summary>
        /// The handler passed to FileChangedHandler last time, kept so the next assignment can
        /// unsubscribe it from every component before subscribing the new one.
        /// </summary>
        private EventHandler fileChangedHandler;

        /// <summary>
        /// Set once in the constructor from the number of Threshold.EmailOptions names containing
        /// "mailrecipient". It sizes EmailRecipients and caps how many XML mailto entries the
        /// loaders read.
        /// </summary>
        private readonly int NUM_EMAIL_RECIPIENTS;
        /// <summary>
        /// Set once in the constructor from the number of Threshold.EmailOptions names containing
        /// "smsrecipient". It sizes SMSRecipients and caps how many SMS recipient entries the
        /// loaders read.
        /// </summary>
        private readonly int NUM_SMS_RECIPIENTS;
        /// <summary>
        /// One event log, three data logs and one push log make up the five slots that
        /// LogFileDefaults lays out in that order. Their sum, 5, also caps how many fileinfo
        /// entries the loaders read.
        /// </summary>
        private const int NUM_DATALOGS = 3;
        private const int NUM_PUSHLOGS = 1;
        private const int NUM_EVENTLOGS = 1;
        private const int NUM_DEVICE_SYNC = 1;
        private const int NUM_EMAILSERVER = 1;
        private const int NUM_HTTP_PUSH = 1;
        private const int NUM_HTTP_PUSH_DNS = 2;
        private const int NUM_FIREWALL = 1;
        private const int NUM_SERVERPARAMS = 1;

        /// <summary>
        /// Backing field for PushMethod. The loaders write it directly so that the setter's MQTT
        /// and push-rate side effects are not applied on top of the values they have just read.
        /// </summary>
        private CloudPushMethod _pushMethod;
        /// <summary>
        /// The cloud push choices, shown to the user through their Description texts; PushMethodInt
        /// exposes the integer values. The loaders derive the choice from the MQTT element:
        /// disabled gives HTTP, vendor 4 gives MQTT_SparkplugB and any other enabled vendor gives
        /// MQTT_AWS.
        /// </summary>
        public enum CloudPushMethod
        {
            [Description("HTTP Cloud Push")]
            HTTP = 0,
            [Description("MQTT - Sparkplug B")]
            MQTT_SparkplugB = 1,
            [Description("MQTT - AWS IoT Core")]
            MQTT_AWS = 2
        };

        /// <summary>
        /// When true, AddElementsToSchema writes a conversion element carrying the Eip endian
        /// attribute. Clear resets it to false, and only the new-schema loader reads it back.
        /// </summary>
        private bool _swapEIPEndianness;

        /// <summary>
        /// Static, so every ExternalCommsFile shares the same value. It decides whether
        /// AddElementsToSchema writes the SMS section at all.
        /// </summary>
        private static bool _supportsNotifications;

        /// <summary>
        /// ExternalCommsFile
        /// </summary>
        /// <param name="updateAction"></param>
        public ExternalCommsFile(IProgress<string> updateAction = null)
        {
            // The change list must exist before any component is built, because each component is
            // added to it as it is created so the FileChangedHandler setter can reach it later.
            fileChangedCollection = new List<IFileChanged>();
            AddToAppWatcherAction = updateAction;

            // Each component is created here once and never replaced. Clear and the loaders change
            // their contents in place, so data bindings and handler subscriptions held by other
            // code stay valid.
            MainUDPConsole = new ConsoleEX();
            fileChangedCollection.Add(MainUDPConsole);
            MainDeviceSync = new DeviceSync();
            MainHTTPPush = new HTTPPush();
            fileChangedCollection.Add(MainHTTPPush);
            // New push settings start on the Ethernet push type. AddElementsToSchema relies on
            // that type to choose the base64 form of the POP3 password.
            MainHTTPPush.EnabledPT = HTTPPush.PushType.Ethernet;
            MainEmailServer = new EMailServer();
            fileChangedCollection.Add(MainEmailServer);
            MainProfinet = new Profinet();
            fileChangedCollection.Add(MainProfinet);
            MainMQTT = new MQTT();
            fileChangedCollection.Add(MainMQTT);

            // LogFileDefaults must run before the logs join the change list and before DataLogs,
            // DataAndEventLogs and HTTPPush.HTTPLog are taken. It is the step that creates the
            // five LogFile objects and sets EventLog and HTTPLog through SetEventAndPushLog.
            _logFiles = new List<LogFile>();
            LogFileDefaults();
            fileChangedCollection.AddRange(_logFiles);
            MainServerParams = new ServerParams();
            fileChangedCollection.Add(MainServerParams);
            // Links server params to HTTP push, so a change in the cell module's HTTPS support
            // calls UpdateCellModule. The direct call that follows applies the starting value,
            // which no change event would deliver.
            MainServerParams.UpdateHTTPS = new Action<bool>(MainHTTPPush.UpdateCellModule);
            MainHTTPPush.UpdateCellModule(MainServerParams.CellModuleSupportsHTTPS);

            // Both are new List objects holding the same LogFile instances. DataLogs covers
            // indexes 1 to 3; DataAndEventLogs covers indexes 0 to 3 and leaves out the HTTP log
            // at index 4.
            DataLogs = _logFiles.Skip(1).Take(3).ToList();
            DataAndEventLogs = _logFiles.Take(3 + 1).ToList();

            // HTTPPush.HTTPLog is static, so the most recently constructed ExternalCommsFile
            // decides which HTTP log all HTTPPush code sees. It needs HTTPLog to be set already,
            // which LogFileDefaults has just done.
            HTTPPush.HTTPLog = HTTPLog;


            EmailRecipients = new ObservableCollection<EMailRecipient>();
            List<Threshold.EmailOptions> SMSRecList = new List<Threshold.EmailOptions>();
            List<Threshold.EmailOptions> EmailRecList = new List<Threshold.EmailOptions>();

            // The recipient slots come from the enum rather than a fixed count. Each
            // Threshold.EmailOptions value whose lower-cased name contains "smsrecipient" becomes
            // an SMS slot, and each whose name contains "mailrecipient" becomes an e-mail slot.
            var SMSRecs = Enum.GetValues(typeof(Threshold.EmailOptions)).Cast<Threshold.EmailOptions>().Where(x => Enum.GetName(typeof(Threshold.EmailOptions), x).ToLower().Contains("smsrecipient"));
            var EmailRecs = Enum.GetValues(typeof(Threshold.EmailOptions)).Cast<Threshold.EmailOptions>().Where(x => Enum.GetName(typeof(Threshold.EmailOptions), x).ToLower().Contains("mailrecipient"));

            SMSRecList.AddRange(SMSRecs.ToList());
            EmailRecList.AddRange(EmailRecs.ToList());

            // Sorting by enum value fixes the slot order. The loaders fill EmailRecipients[i] and
            // SMSRecipients[i] from the i-th XML entry, so this order decides which XML entry
            // lands on which recipient.
            SMSRecList.Sort();
            EmailRecList.Sort();

            NUM_SMS_RECIPIENTS = SMSRecList.Count;
            NUM_EMAIL_RECIPIENTS = EmailRecList.Count;

            // Each recipient goes into both its observable collection and the change list, so
            // editing any recipient raises the shared FileChanged handler.
            foreach (var rec in EmailRecList)
            {
                EmailRecipients.Add(new EMailRecipient(rec));
                fileChangedCollection.Add(EmailRecipients.Last());
            }

            SMSRecipients = new ObservableCollection<SMSRecipient>();

            foreach (var rec in SMSRecList)
            {
                SMSRecipients.Add(new SMSRecipient(rec));
                fileChangedCollection.Add(SMSRecipients.Last());
            }

            // The firewall stays out of the change list; it receives the handler through its own
            // FileChangedHandler property instead.
            DeviceFirewall = new Firewall();

            // _pushMethod already defaults to HTTP, so this assignment leaves the value unchanged
            // and none of the setter's MQTT side effects run here.
            PushMethod = CloudPushMethod.HTTP;

        }

        /// <summary>
        /// Choosing either MQTT method sets Mqtt.Enabled to 1 and resets the static
        /// HTTPPush.IntervalTimeSpan to the first listed push rate. Choosing HTTP sets Mqtt.Enabled
        /// to 0. Assigning the current value does nothing, not even a notification. PushMethodInt
        /// is notified too, because it is computed from this property.
        /// </summary>
        public CloudPushMethod PushMethod
        {
            get => _pushMethod;
            set
            {
                if (value != _pushMethod)
                {
                    // adjust MQTT settings to match push method for AWS / Sparkplug B
                    switch (value)
                    {
                        case CloudPushMethod.MQTT_SparkplugB:
                            MainMQTT.Mqtt.Enabled = 1;
                            HTTPPush.IntervalTimeSpan = HTTPPush.AvailablePushRates.FirstOrDefault().Item1;
                            break;
                        case CloudPushMethod.MQTT_AWS:
                            MainMQTT.Mqtt.Enabled = 1;
                            HTTPPush.IntervalTimeSpan = HTTPPush.AvailablePushRates.FirstOrDefault().Item1;
                            break;
                        case CloudPushMethod.HTTP:
                            MainMQTT.Mqtt.Enabled = 0;
                            break;
                    }

                    _pushMethod = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(PushMethodInt));
                }
            }
        }

        /// <summary>
        /// Read-only integer view of PushMethod, for example 2 for MQTT_AWS. It has no field of its
        /// own, so the PushMethod setter and the loaders raise its change notification.
        /// </summary>
        public int PushMethodInt
        {
            get => (int)PushMethod;
        }

        /// <summary>
        /// Assigning a handler moves the subscription on every component in the change list: the
        /// previously stored handler is removed first and then the new one is added, so repeated
        /// assignment does not stack subscriptions. Assigning null only unsubscribes. The firewall
        /// and MQTT also receive the value through their own FileChangedHandler properties.
        /// </summary>
        public EventHandler FileChangedHandler
        {
            set
            {
                foreach (IFileChanged collElement in fileChangedCollection)
                {
                    if (fileChangedHandler != null)
                    {
                        collElement.FileChanged -= fileChangedHandler;
                    }
                    if (value != null)
                    {
                        collElement.FileChanged += value;
                    }
                }

                DeviceFirewall.FileChangedHandler = value;
                MainMQTT.FileChangedHandler = value;
                fileChangedHandler = value;
            }
            get => fileChangedHandler;
        }

        public ConsoleEX MainUDPConsole { get; private set; }

        /// <summary>
        /// Passes through the static Firewall.NUM_FIREWALL_ENTRIES. The same limit caps how many
        /// phone, e-mail and IP entries the loaders read per kind.
        /// </summary>
        public int NUM_FIREWALL_ENTRIES { get => Firewall.NUM_FIREWALL_ENTRIES; }

        public DeviceSync MainDeviceSync { get; private set; }

        public HTTPPush MainHTTPPush { get; private set; }

        /// <summary>
        /// The log at index 4, which SetEventAndPushLog marks with IsHTTPLog and Full = 1. It
        /// remains the same object across Clear while the list holds five entries.
        /// </summary>
        public LogFile HTTPLog { get; private set; }

        /// <summary>
        /// The log at index 0. SetEventAndPushLog removes its JSON and XML format flags.
        /// </summary>
        public LogFile EventLog { get; private set; }

        public List<LogFile> DataLogs { get; private set; }

        public List<LogFile> DataAndEventLogs { get; private set; }

        public ServerParams MainServerParams { get; private set; }

        public EMailServer MainEmailServer { get; private set; }

        public Profinet MainProfinet { get; private set; }

        public MQTT MainMQTT { get; private set; }

        public ObservableCollection<EMailRecipient> EmailRecipients { get; private set; }

        public ObservableCollection<SMSRecipient> SMSRecipients { get; private set; }

        public Firewall DeviceFirewall { get; private set; }

        public bool SwapEIPEndianness
        {
            get => _swapEIPEndianness;
            set
            {
                _swapEIPEndianness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter raises the static StaticPropertyChanged event with a null sender, since a
        /// static property has no instance to report.
        /// </summary>
        public static bool SupportsNotifications
        {
            get => _supportsNotifications;
            set
            {
                _supportsNotifications = value;
                OnStaticPropertyChanged(nameof(SupportsNotifications));
            }
        }

        /// <summary>
        /// AddElementsToSchema
        /// </summary>
        /// <param name="xmlSchema">Reference to the externalcomms XML schema</param>
        /// <returns>true if successful</returns>
        public bool AddElementsToSchema(ConfigurationElm xmlSchema)
        {
            //Check system type reps
            if (xmlSchema.System_Types.Count == 0)
            {
                // An empty system_types element is added only when none exists. An existing one is
                // kept as it is, unlike the sections below, which are rebuilt.
                xmlSchema.System_Types.Add(new XElement("system_types"));
            }
            AddToAppWatcherAction?.Report("Add log files");
            //Check log files
            if (xmlSchema.Log_Files.Count == 0)
            {
                // Each section follows the same pattern: add element 0 if the collection is empty,
                // otherwise overwrite element 0 with a new empty one. The output therefore
                // reflects only the model, and nothing from a previously loaded schema survives in
                // that slot.
                xmlSchema.Log_Files.Add(new ConfigurationElm.Log_FilesElm());
            }
            else
            {
                xmlSchema.Log_Files[0] = new ConfigurationElm.Log_FilesElm();
            }
            // Log entries are written only when the five-slot layout ends with the HTTP log;
            // otherwise the Log_Files element stays empty. Entries go out in list order, event log
            // first, which is the positional order the loaders read back.
            if (LogFileInitialized())
            {
                foreach (LogFile log in _logFiles)
                {
                    // A comma-separated address list is rebuilt with each entry trimmed and blank
                    // entries dropped, so "one , two" becomes "one,two"; a single address is only
                    // trimmed. The cleaned value is stored back on the LogFile as well as being
                    // written to the XML.
                    if (log.EMail.Split(',').Length > 1)
                    {
                        StringBuilder sb = new StringBuilder();
                        var numEntries = log.EMail.Split(',').Count();
                        int entryWritten = 0;
                        foreach (var entry in log.EMail.Split(','))
                        {
                            if (!string.IsNullOrWhiteSpace(entry.Trim()))
                            {
                                sb.Append(entry.Trim());
                                if (entryWritten < numEntries - 1)
                                {
                                    sb.Append(",");
                                }
                                entryWritten++;
                            }
                        }
                        log.EMail = sb.ToString();
                    }
                    else
                    {
                        log.EMail = log.EMail.Trim();
                    }


                    ConfigurationElm.Log_FilesElm.FileinfoElm fileInfo = new ConfigurationElm.Log_FilesElm.FileinfoElm();
                    // Model values are narrowed with Convert.ToByte and Convert.ToUInt16, which
                    // throw OverflowException outside 0 to 255 and 0 to 65535. The rate is written
                    // as hours, minutes and seconds, so a 90-second rate becomes "00:01:30".
                    ConfigurationElm.Log_FilesElm.FileinfoElm.LogElm logElm = new ConfigurationElm.Log_FilesElm.FileinfoElm.LogElm()
                        {
                            Dir = Convert.ToByte(log.Dir),
                            Enab = Convert.ToByte(log.Enabled),
                            End = log.End,
                            Name = log.Prefix,
                            New_ = Convert.ToByte(log.New),
                            Rate = log.LogRateTimeSpan.ToString(format: "hh\\:mm\\:ss"),
                            Reg = Convert.ToUInt16(log.Reg),
                            Tod = Convert.ToByte(log.TimeOfDay)
                        };
                    // Only the HTTP log carries a non-zero Full attribute; every other log gets 0
                    // whatever its own Full value is.
                    if (log.IsHTTPLog)
                    {
                        logElm.Full = Convert.ToByte(log.Full);
                    }
                    else
                    {
                        logElm.Full = 0;
                    }
                    // Flags, Cyc and Digs are optional attributes. Each is set only when the
                    // LogFile asks for it and is otherwise left unset on the element.
                    if (log.EmitFlagsAttribute)
                    {
                        logElm.Flags = Convert.ToByte(log.FlagsLogging);
                    }
                    // Cyc is written for a log that requests it or has a daily setting, but never
                    // for the HTTP log.
                    if (log.EmitCyclicAttribute || log.HasDaily)
                    {
                        if (!log.IsHTTPLog)
                        {
                            logElm.Cyc = Convert.ToByte(log.Cyclic);
                        }
                    }
                    if (log.EmitDigitsAttribute)
                    {
                        logElm.Digs = Convert.ToByte(log.Digits);
                    }
                    if (log.HasEmailRegister && !log.IsHTTPLog)
                    {
                        logElm.Send = Convert.ToUInt16(log.SendReg);
                    }
                    // Size and the e-mail fields are forced to 0 or empty for the HTTP log and for
                    // logs without those features. As a result, the HTTP log never carries a size,
                    // address, subject or message text.
                    if (log.HasSize && !log.IsHTTPLog)
                    {
                        logElm.Size = log.Size;
                    }
                    else
                    {
                        logElm.Size = 0;
                    }
                    if (log.HasEmail && !log.IsHTTPLog)
                    {
                        logElm.Email = log.EMail;
                        logElm.Subject = log.Subject;

                        // The message goes into a child element of fileinfo rather than into a log
                        // attribute, and it is always present, even if empty.
                        fileInfo.Message = new XElement("message", log.Message);
                    }
                    else
                    {
                        logElm.Email = "";
                        logElm.Subject = "";
                        fileInfo.Message = new XElement("message", "");

                    }


                    fileInfo.Log = logElm;

                    xmlSchema.Log_Files[0].Fileinfos.Add(fileInfo);

                }
            }

            // Device sync writes only the sync rollover value.
            AddToAppWatcherAction?.Report("Add device sync");
            //Check device Sync
            if (xmlSchema.Device_Syncs.Count == 0)
            {
                xmlSchema.Device_Syncs.Add(new ConfigurationElm.Device_SyncElm());
            }
            else
            {
                xmlSchema.Device_Syncs[0] = new ConfigurationElm.Device_SyncElm();
            }

            xmlSchema.Device_Syncs[0].Device = new ConfigurationElm.Device_SyncElm.DeviceElm() { Sync_Rollover = MainDeviceSync.SyncRollover };

            AddToAppWatcherAction?.Report("Add e-mail server");
            //Check email server
            if (xmlSchema.Email_Servers.Count == 0)
            {
                xmlSchema.Email_Servers.Add(new ConfigurationElm.Email_ServerElm());
            }
            else
            {
                xmlSchema.Email_Servers[0] = new ConfigurationElm.Email_ServerElm();
            }
            // The server element is built in one step: user-facing strings are trimmed and the
            // port is written as text. Pwd is always written empty; the password goes into the
            // Pass attribute below.
            var thisemailserver = xmlSchema.Email_Servers[0];
            var newserver = new ConfigurationElm.Email_ServerElm.ServerElm()
            {

                Auth = MainEmailServer.SMTPUser.Trim(),
                Domain = MainEmailServer.SMTPDomainName.Trim(),
                Pop3 = MainEmailServer.POP3Server.Trim(),
                Pop3domain = MainEmailServer.POP3Domain.Trim(),
                Pop3user = MainEmailServer.POP3User.Trim(),
                Port = MainEmailServer.Port.ToString(),
                Smtp = MainEmailServer.SMTPString.Trim(),
                Sysrep = MainEmailServer.Sysrep,
                User = MainEmailServer.SMTPUserBase64,
                Pwd = "",
                Useauth = MainEmailServer.SMTPAuth.ToString()
            };
            thisemailserver.Server = newserver;
            // Pass uses the base64 POP3 password when HTTP push is on the Ethernet push type, and
            // the plain password for any other push type.
            if (MainHTTPPush.EnabledPT == HTTPPush.PushType.Ethernet)
                xmlSchema.Email_Servers[0].Server.Pass = MainEmailServer.POP3Password64;
            else
                xmlSchema.Email_Servers[0].Server.Pass = MainEmailServer.POP3Password;
            // Writing the encryption attribute also sets EncryptionAttributePresent on the model.
            // Otherwise the loaders set that flag only after reading a valid encrypt value.
            if (MainEmailServer.EmitEncryption)
            {
                MainEmailServer.EncryptionAttributePresent = true;
                xmlSchema.Email_Servers[0].Server.Encrypt = Convert.ToByte(MainEmailServer.EncryptionOption);
            }


            AddToAppWatcherAction?.Report("Add SMS recipients");
            //Check SMS Recipients
            if (SupportsNotifications)
            {
                if (xmlSchema.Smss.Count == 0)
                {
                    xmlSchema.Smss.Add(new ConfigurationElm.SmsElm());
                }
                else
                {
                    xmlSchema.Smss[0] = new ConfigurationElm.SmsElm();
                }

                // One Sms_Recipient is written for every slot, used or not, each carrying its
                // name, phone number and message.
                foreach (SMSRecipient recipient in SMSRecipients)
                {
                    var recElement = new ConfigurationElm.SmsElm.Sms_RecipientElm.RecipientElm()
                    {
                        Name = recipient.Name,
                        Phone = recipient.SMSPhone
                    };
                    xmlSchema.Smss[0].Sms_Recipients.Add(
                        new ConfigurationElm.SmsElm.Sms_RecipientElm()
                        {
                            Recipient = recElement,
                            Message = recipient.SMSMessage
                        }
                        );
                }
            }

            AddToAppWatcherAction?.Report("Add server params");
            //Check Server Params
            if (xmlSchema.Server_Paramss.Count == 0)
            {
                xmlSchema.Server_Paramss.Add(new ConfigurationElm.Server_ParamsElm());
            }
            else
            {
                xmlSchema.Server_Paramss[0] = new ConfigurationElm.Server_ParamsElm();
            }
            // Cellenab is the first item of the CellModuleOptions entry keyed by CellModuleName.
            // CellModuleName must therefore be a key of that dictionary, or the lookup throws
            // KeyNotFoundException.
            var thisserver = xmlSchema.Server_Paramss[0];
            thisserver.Server = new ConfigurationElm.Server_ParamsElm.ServerElm()
            {
                Apn = MainServerParams.APN,
                Apnpass = MainServerParams.APNPass,
                Cellenab = Convert.ToByte(MainServerParams.CellModuleOptions[MainServerParams.CellModuleName].Item1),
                Cellfw = MainServerParams.CellFW,
                Cellfwmask = MainServerParams.CellFWMask,
                Defaddr = MainServerParams.DefAddr,
                Defgtwy = MainServerParams.DefGtwy,
                Defmask = MainServerParams.DefMask,
                Dhcp = Convert.ToByte(MainServerParams.DHCP),
                Sms = Convert.ToByte(MainServerParams.SMS)
            };
            // He and the GPRS credentials are optional: He is omitted when it is 0, and each
            // credential is omitted when null, empty or whitespace.
            if (MainServerParams.HE != 0)
            {
                thisserver.Server.He = Convert.ToByte(MainServerParams.HE);
            }
            if (!string.IsNullOrWhiteSpace(MainServerParams.GPRSPassword))
            {
                thisserver.Server.Gprsp = MainServerParams.GPRSPassword;
            }
            if (!string.IsNullOrWhiteSpace(MainServerParams.GPRSUsername))
            {
                thisserver.Server.Gprsu = MainServerParams.GPRSUsername;
            }


            // The model name is stored alongside Cellenab. When present, the loaders take it as
            // the final choice of cell module, even when several modules share the same Cellenab
            // number.
            thisserver.Cell_Info = new ConfigurationElm.Server_ParamsElm.Cell_InfoElm()
            {
                Cell_Modelname = MainServerParams.CellModuleName
            };

            thisserver.Maint = new ConfigurationElm.Server_ParamsElm.MaintElm()
            {
                Csqbak = MainServerParams.CSQBackOff,
                Cexch = Convert.ToUInt16(MainServerParams.CExch),
                Csqret = Convert.ToByte(MainServerParams.CSQRetry),
                Csrvwd = MainServerParams.CSRvwd,
                Linkdel = MainServerParams.LinkDel,
                Linkret = Convert.ToByte(MainServerParams.LinkRet),
                Csflags = Convert.ToByte(MainServerParams.CSFlags),
                Csrvre = MainServerParams.CloseServerAndEmitStatus,
                Ckeep = MainServerParams.CellModemKeepAlive,
                Linkmax = MainServerParams.LinkMax
            };
            thisserver.Eth = new ConfigurationElm.Server_ParamsElm.EthElm()
            {
                Flags = MainServerParams.EthernetFlags
            };

            // One APN element is written for each APN name listed for the selected cell module,
            // with a 1-based Idx. A module listing two names yields Idx 1 and Idx 2, both of type
            // IPV4V6.
            int maxAPNs = MainServerParams.CellModuleOptions[MainServerParams.CellModuleName].Item3.Count;

            for (int i = 0; i < maxAPNs; i++)
            {
                xmlSchema.Server_Paramss[0].Apns.Add(new ConfigurationElm.Server_ParamsElm.ApnElm()
                {
                    Idx = Convert.ToByte(i + 1),
                    Type = "IPV4V6",
                    Name = MainServerParams.CellModuleOptions[MainServerParams.CellModuleName].Item3[i]
                });
            }

            // The console element is written only while the console is in use.
            if (MainUDPConsole.InUse)
            {
                thisserver.Cx = new ConfigurationElm.Server_ParamsElm.CxElm
                {
                    En = Convert.ToByte(MainUDPConsole.UDPConsoleEnabled)
                };
            }

            //new backbone info
            thisserver.Netif = new ConfigurationElm.Server_ParamsElm.NetifElm
            {
                Mode = MainServerParams.BackboneMode,
                Flags = MainServerParams.BackboneFlags,

                //always emit IP params, so if backbone is set true then false, IP params don't disappear
                //it just affects the behaviour
                Ip4 = Convert.ToString(MainServerParams.BackboneIPAddress),
                Sn4 = Convert.ToString(MainServerParams.BackboneSubnetMask),
                Gw4 = Convert.ToString(MainServerParams.BackboneGW)
            };

            AddToAppWatcherAction?.Report("Add http push");
            //Check HTTP Push
            if (xmlSchema.Http_Pushes.Count == 0)
            {
                xmlSchema.Http_Pushes.Add(new ConfigurationElm.Http_PushElm());
            }
            else
            {
                xmlSchema.Http_Pushes[0] = new ConfigurationElm.Http_PushElm();
            }

            // Both Ethernet DNS entries are always written, DNS1 first. The loaders read the first
            // entry into DNS1 and the last into DNS2.
            xmlSchema.Http_Pushes[0].Dnss.Add(new ConfigurationElm.Http_PushElm.DnsElm()
            {
                Address = Convert.ToString(MainHTTPPush.DNS1IP)
            });
            xmlSchema.Http_Pushes[0].Dnss.Add(new ConfigurationElm.Http_PushElm.DnsElm()
            {
                Address = Convert.ToString(MainHTTPPush.DNS2IP)
            });
            if (!(MainHTTPPush.CellDNS1IP.ToString() == "0.0.0.0")
                || !(MainHTTPPush.CellDNS2IP.ToString() == "0.0.0.0"))
            {
                // Cell DNS servers present
                xmlSchema.Http_Pushes[0].Cdnss.Add(new ConfigurationElm.Http_PushElm.CdnsElm()
                {
                    Address = Convert.ToString(MainHTTPPush.CellDNS1IP)
                });
                xmlSchema.Http_Pushes[0].Cdnss.Add(new ConfigurationElm.Http_PushElm.CdnsElm()
                {
                    Address = Convert.ToString(MainHTTPPush.CellDNS2IP)
                });
            }

            // Interval comes from the static HTTPPush.IntervalTimeSpan, which all instances share,
            // in the same hours, minutes and seconds format as the log rates.
            xmlSchema.Http_Pushes[0].Push = new ConfigurationElm.Http_PushElm.PushElm()
            {
                Enabled = Convert.ToByte(MainHTTPPush.Enabled),
                Flags = MainHTTPPush.Flags,
                Id = MainHTTPPush.ID,
                Interval = HTTPPush.IntervalTimeSpan.ToString(format: "hh\\:mm\\:ss"),
                Port = Convert.ToUInt16(MainHTTPPush.Port),
                Debug = Convert.ToByte(MainHTTPPush.Debug),
                Vendor = Convert.ToByte(MainHTTPPush.Vendor)
            };
            // A certificate is written only when HTTPS is in use and a certificate is set.
            if (MainHTTPPush.UseHTTPS && MainHTTPPush.Cert != null)
            {
                xmlSchema.Http_Pushes[0].Push.Cert = MainHTTPPush.Cert;
            }
            // IsNullOrWhiteSpace also covers the empty case, so a host header made only of spaces
            // is left out.
            if (!string.IsNullOrEmpty(MainHTTPPush.HostHdr) && !string.IsNullOrWhiteSpace(MainHTTPPush.HostHdr))
            {
                xmlSchema.Http_Pushes[0].Push.Hosthdr = MainHTTPPush.HostHdr;
            }
            if (!string.IsNullOrEmpty(MainHTTPPush.Host) && !string.IsNullOrWhiteSpace(MainHTTPPush.Host))
            {
                // Host is normalised before it is written: the value is split on slashes, empty
                // pieces are dropped and the rest are rejoined, so "//host/api/" becomes
                // "host/api". The normalised value is also saved back to MainHTTPPush.
                MainHTTPPush.Host = String.Join("/", MainHTTPPush.Host.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries));
                xmlSchema.Http_Pushes[0].Push.Host = MainHTTPPush.Host;
            }
            if (!string.IsNullOrEmpty(MainHTTPPush.Page) && !string.IsNullOrWhiteSpace(MainHTTPPush.Page))
            {
                if (MainHTTPPush.Page.Length > 0)
                {
                    // Page always leaves with a leading slash, so "push" becomes "/push". This
                    // change is written back to the model as well.
                    if (MainHTTPPush.Page[0] != '/')
                    {
                        MainHTTPPush.Page = "/" + MainHTTPPush.Page;
                    }
                }
                xmlSchema.Http_Pushes[0].Push.Page = MainHTTPPush.Page;
            }
            // Arch is written whenever retries are written, even if EmitArch alone is false. Rets
            // is written only when EmitRets is true.
            if (MainHTTPPush.EmitArch || MainHTTPPush.EmitRets)
            {
                xmlSchema.Http_Pushes[0].Push.Arch = MainHTTPPush.Arch;
            }
            if (MainHTTPPush.EmitRets)
            {
                xmlSchema.Http_Pushes[0].Push.Rets = MainHTTPPush.NumberOfEthernetRetriesPerInterval;
            }

            // Only headers in use are written, one Hdr element each, in the order
            // CustomHeadersInUse yields them.
            foreach (string header in MainHTTPPush.CustomHeadersInUse)
            {
                xmlSchema.Http_Pushes[0].Hdrs.Add(new ConfigurationElm.Http_PushElm.HdrElm()
                {
                    Entry = header
                });
            }

            AddToAppWatcherAction?.Report("Add firewall rules");
            //Check Firewall
            if (xmlSchema.Fwalls.Count == 0)
            {
                xmlSchema.Fwalls.Add(new ConfigurationElm.FwallElm());
            }
            else
            {
                xmlSchema.Fwalls[0] = new ConfigurationElm.FwallElm();
            }

            // Firewall contents are written only when the server SMS setting equals 1; otherwise
            // the freshly created Fwall element stays empty. Within each list, only entries marked
            // InUse are written.
            if (MainServerParams.SMS == 1)
            {
                xmlSchema.Fwalls[0].Config = new ConfigurationElm.FwallElm.ConfigElm()
                {
                    Debug = DeviceFirewall.Debug,
                    Disable = DeviceFirewall.Disable
                };
                foreach (FireWallIPAddress ip in DeviceFirewall.IPAddresses)
                {
                    if (ip.InUse)
                    {
                        xmlSchema.Fwalls[0].Ips.Add(new ConfigurationElm.FwallElm.IpElm()
                        {
                            Addr = Convert.ToString(ip.Address),
                            Flags = Convert.ToByte(ip.Flags)
                        });
                    }
                }
                foreach (FireWallEmailAddress email in DeviceFirewall.Emails)
                {
                    if (email.InUse)
                    {
                        xmlSchema.Fwalls[0].Addrs.Add(new ConfigurationElm.FwallElm.AddrElm()
                        {
                            Addr = email.Email,
                            Flags = Convert.ToByte(email.Flags)
                        });
                    }
                }
                foreach (FireWallPhoneNumber phone in DeviceFirewall.PhoneNumbers)
                {
                    if (phone.InUse)
                    {
                        xmlSchema.Fwalls[0].Phones.Add(new ConfigurationElm.FwallElm.PhoneElm()
                        {
                            Num = phone.PhoneNumber,
                            Flags = Convert.ToByte(phone.Flags)
                        });
                    }
                }
            }

            AddToAppWatcherAction?.Report("Add profinet settings");
            //Check Profinet
            if (xmlSchema.Profinets.Count == 0)
            {
                xmlSchema.Profinets.Add(new ConfigurationElm.ProfinetElm());
            }
            else
            {
                xmlSchema.Profinets[0] = new ConfigurationElm.ProfinetElm();
            }
            // Profinet writes only its enabled state as a byte and its flags.
            xmlSchema.Profinets[0].Io = new ConfigurationElm.ProfinetElm.IoElm()
            {
                En = Convert.ToByte(MainProfinet.Enabled),
                Flags = MainProfinet.Flags
            };


            AddToAppWatcherAction?.Report("Add MQTT settings");
            //Check MQTT

            if (xmlSchema.Iots.Count == 0)
            {
                xmlSchema.Iots.Add(new ConfigurationElm.IotElm());
            }
            else
            {
                xmlSchema.Iots[0] = new ConfigurationElm.IotElm();
            }

            // An empty MQTT ID is written as a single space. User is written only when it is
            // non-empty.
            xmlSchema.Iots[0].Mqtt = new ConfigurationElm.IotElm.MqttElm()
            {
                En = MainMQTT.Mqtt.Enabled,
                Flags = Convert.ToUInt16(MainMQTT.Mqtt.Flags),
                Port = MainMQTT.Mqtt.Port,
                Vendor = MainMQTT.Mqtt.Vendor,
                Debug = MainMQTT.Mqtt.Debug,
                Host = MainMQTT.Mqtt.Host,
                Ping = MainMQTT.Mqtt.Ping,
                Throttle = MainMQTT.Mqtt.Throttle,
                Id = string.IsNullOrEmpty(MainMQTT.Mqtt.ID) ? " " : MainMQTT.Mqtt.ID,
            };
            if (MainMQTT.Mqtt.User != "")
            {
                xmlSchema.Iots[0].Mqtt.User = MainMQTT.Mqtt.User;
            }

            // Sparkplug correction
            if (PushMethod == CloudPushMethod.MQTT_SparkplugB)
            {
                // For Sparkplug B, duplicate publisher topics are resolved on the model before any
                // topic string is built from it.
                MainMQTT.CorrectDuplicatePubTopics();
            }

            // Sparkplug topics share the prefix spBv1.0/{GroupID}/ss/{ID}, and an empty group or
            // ID is written as a single space. For GroupID "G1" and ID "N1" the prefix is
            // spBv1.0/G1/ss/N1.
            string sparkplugBasePubTopic = "spBv1.0/" + (string.IsNullOrEmpty(MainMQTT.Mqtt.GroupID)?" ":MainMQTT.Mqtt.GroupID)
                + "/ss/" + (string.IsNullOrEmpty(MainMQTT.Mqtt.ID) ? " " : MainMQTT.Mqtt.ID);

            foreach (MQTT.PubElement pub in MainMQTT.Pubs)
            {
                // The model stores a group as a number, and the XML stores it as a bit mask. The
                // loop sets only the bit at position Group - 1, so Group 1 becomes 1, Group 3
                // becomes 4 and Group 0 stays 0.
                uint groupVal = 0;
                if (pub.Group != 0)
                {
                    for (int i = 0; i < 32; i++)
                    {
                        if (((1 << Convert.ToInt32(Math.Max(pub.Group - 1, 0))) & (1 << i)) > 0)
                        { groupVal |= (uint)(1 << i); }
                    }
                }

                // Sparkplug correction
                string publishTopicString = pub.Topic;
                // Under Sparkplug B each publisher topic is rebuilt on the shared prefix. A
                // grouped publisher with topic "temp" becomes spBv1.0/G1/ss/N1/temp. A publisher
                // with group 0 gets the bare prefix, which the loaders recognise as the Edge Node
                // entry.
                if (PushMethod == CloudPushMethod.MQTT_SparkplugB)
                {
                    // add spBv1.0/
                    publishTopicString = sparkplugBasePubTopic + (pub.Group != 0 ? "/" + pub.Topic : "");
                }

                xmlSchema.Iots[0].Pubs.Add(new ConfigurationElm.IotElm.PubElm()
                {
                    En = pub.Enabled,
                    Flags = Convert.ToUInt16(pub.Flags),
                    Group = groupVal,
                    Topic = publishTopicString,
                    Timer = pub.TimerString
                });
            }

            // emit api pub
            if (MainMQTT.IncludeApiPub)
            {
                // The API publisher is appended after all regular publishers, with the same
                // group-to-bit conversion but its topic unchanged. The loaders look for it as the
                // last Pub entry.
                uint groupVal = 0;
                if (MainMQTT.ApiPub.Group != 0)
                {
                    for (int i = 0; i < 32; i++)
                    {
                        if (((1 << Convert.ToInt32(Math.Max(MainMQTT.ApiPub.Group - 1, 0))) & (1 << i)) > 0)
                        { groupVal |= (uint)(1 << i); }
                    }
                }
                xmlSchema.Iots[0].Pubs.Add(new ConfigurationElm.IotElm.PubElm()
                {
                    En = MainMQTT.ApiPub.Enabled,
                    Flags = Convert.ToUInt16(MainMQTT.ApiPub.Flags),
                    Group = groupVal,
                    Topic = MainMQTT.ApiPub.Topic,
                    Timer = MainMQTT.ApiPub.TimerString
                });
            }

            // Subscriptions are always written, but under Sparkplug B each one is written disabled
            // while keeping its own flags and topic.
            foreach (MQTT.SubElement sub in MainMQTT.Subs)
            {
                xmlSchema.Iots[0].Subs.Add(new ConfigurationElm.IotElm.SubElm()
                {
                    En = (byte)(PushMethod == CloudPushMethod.MQTT_SparkplugB ? 0 : sub.Enabled),  // no subscriptions for sparkplug
                    Flags = sub.Flags,
                    Topic = sub.Topic
                });
            }

            AddToAppWatcherAction?.Report("Add conversion settings");
            //Check conversion
            if (SwapEIPEndianness)
            {
                // The conversion section is touched only when swapping is on, so the Endian value
                // written here is always 1. When swapping is off, any existing conversion element
                // is left as it was.
                if (xmlSchema.Conversions.Count == 0)
                {
                    xmlSchema.Conversions.Add(new ConfigurationElm.ConversionElm());
                }
                else
                {
                    xmlSchema.Conversions[0] = new ConfigurationElm.ConversionElm();
                }

                xmlSchema.Conversions[0].Eip = new ConfigurationElm.ConversionElm.EipElm()
                {
                    Endian = Convert.ToByte(SwapEIPEndianness)
                };
            }


            // Every path that completes returns true. Conversion and lookup problems above surface
            // as exceptions instead.
            return true;
        }

        /// <summary>
        /// Brings the list to exactly five entries and resets each one to its default role in
        /// place. With fewer than five, five more are added: an empty list gets five new objects,
        /// while a list of three grows to eight and is then cut to five. The slots become the event
        /// log, three data logs named LogFile1.txt to LogFile3.txt, and HttpLog.txt. All are sized
        /// 102400, and only the HTTP log is enabled.
        /// </summary>
        private void LogFileDefaults()
        {
            if (_logFiles.Count < 5)
            {
                for (int i = 0; i < 5; i++)
                {
                    _logFiles.Add(new LogFile());
                }
            }
            if (_logFiles.Count > 5)
            {
                // Truncating builds a new list object; the first five LogFile instances stay the
                // same.
                _logFiles = _logFiles.Take(5).ToList();
            }
            // index runs on across all three loops, so the slots fill in the fixed order 0, then 1
            // to 3, then 4. LogFileInitialized, DataLogs and the loaders all rely on that order.
            int index = 0;
            for (int i = 0; i < NUM_EVENTLOGS; i++)
            {
                _logFiles[index].Clear();
                _logFiles[index].Dir = 1;
                _logFiles[index].EMail = string.Empty;
                _logFiles[index].EnabledBool = false;
                _logFiles[index].End = "00:00:00";
                _logFiles[index].Size = 102400;
                _logFiles[index].Full = 0;
                _logFiles[index].Prefix = @"EventLog.txt";
                _logFiles[index].New = 0;
                _logFiles[index].LogRateTimeSpan = new TimeSpan(0, 0, 0);
                _logFiles[index].Reg = 0;
                _logFiles[index].Subject = string.Empty;
                _logFiles[index].LogHasRate = false;
                // The event log starts with the timestamp and XML format flags, but
                // SetEventAndPushLog removes the XML flag again at the end of this method.
                _logFiles[index].TimeOfDay = LogFile.TODFlags.TimeStamp | LogFile.TODFlags.XML;
                _logFiles[index].Message = string.Empty;
                _logFiles[index].LogFileName = "Event Log";
                index++;
            }
            for (int i = 0; i < NUM_DATALOGS; i++)
            {
                _logFiles[index].Clear();
                _logFiles[index].Dir = 1;
                _logFiles[index].EMail = string.Empty;
                _logFiles[index].EnabledBool = false;
                _logFiles[index].End = "00:00:00";
                _logFiles[index].Size = 102400;
                _logFiles[index].Full = 0;
                _logFiles[index].Prefix = @"LogFile" + (i + 1).ToString() + @".txt";
                _logFiles[index].New = 0;
                _logFiles[index].LogRateTimeSpan = new TimeSpan(0, 0, 0);
                _logFiles[index].Reg = 0;
                _logFiles[index].Subject = string.Empty;
                _logFiles[index].TimeOfDay = LogFile.TODFlags.TimeStamp | LogFile.TODFlags.XML;
                // Unlike the event log, each data log is marked as having a logging rate, and
                // their display names run from "Data Log 1" to "Data Log 3".
                _logFiles[index].LogHasRate = true;
                _logFiles[index].Message = string.Empty;
                _logFiles[index].LogFileName = string.Format("Data Log {0}", (i + 1).ToString());
                index++;
            }
            for (int i = 0; i < NUM_PUSHLOGS; i++)
            {
                _logFiles[index].Clear();
                _logFiles[index].Dir = 1;
                _logFiles[index].EMail = string.Empty;
                // The HTTP log is the only one enabled by default and the only one with Full = 1,
                // and its LogFileName is not assigned here.
                _logFiles[index].EnabledBool = true;
                _logFiles[index].End = "00:00:00";
                _logFiles[index].Size = 102400;
                _logFiles[index].Full = 1;
                _logFiles[index].Prefix = @"HttpLog.txt";
                _logFiles[index].New = 0;
                _logFiles[index].LogRateTimeSpan = new TimeSpan(0, 0, 0);
                _logFiles[index].Reg = 0;
                _logFiles[index].Subject = string.Empty;
                _logFiles[index].TimeOfDay = LogFile.TODFlags.TimeStamp;
                _logFiles[index].Message = string.Empty;
                index++;
            }

            // This call comes last because SetEventAndPushLog acts only once LogFileInitialized
            // sees the HttpLog.txt prefix set just above.
            SetEventAndPushLog();
        }
        /// <summary>
        /// True when there are exactly five logs and the last one's prefix, compared in lower case,
        /// is httplog.txt. A loaded file that gives the last log another name makes this false, and
        /// AddElementsToSchema then writes no log entries.
        /// </summary>
        private bool LogFileInitialized()
        {
            return _logFiles.Count == 5 && _logFiles.Last().Prefix.ToLower() == "httplog.txt";
        }
        /// <summary>
        /// Binds EventLog and HTTPLog to the first and last slots and removes the JSON and XML
        /// format flags from both, so TimeStamp | XML becomes TimeStamp. It also marks the HTTP log
        /// and forces its Full to 1. When the layout check fails, it returns false and leaves the
        /// previous EventLog and HTTPLog in place.
        /// </summary>
        private bool SetEventAndPushLog()
        {
            bool retVal = false;
            if (LogFileInitialized())
            {
                HTTPLog = _logFiles.Last();
                HTTPLog.IsHTTPLog = true;
                HTTPLog.Full = 1;
                if (HTTPLog.TimeOfDay.HasFlag(LogFile.TODFlags.JSON) || HTTPLog.TimeOfDay.HasFlag(LogFile.TODFlags.XML))
                {
                    HTTPLog.TimeOfDay &= ~(LogFile.TODFlags.JSON);
                    HTTPLog.TimeOfDay &= ~(LogFile.TODFlags.XML);
                }
                EventLog = _logFiles.First();
                if (EventLog.TimeOfDay.HasFlag(LogFile.TODFlags.JSON) || EventLog.TimeOfDay.HasFlag(LogFile.TODFlags.XML))
                {
                    EventLog.TimeOfDay &= ~(LogFile.TODFlags.JSON);
                    EventLog.TimeOfDay &= ~(LogFile.TODFlags.XML);
                }
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Resets everything with Clear, then copies values from each XML section that is present;
        /// any attribute that is absent keeps its default from Clear. Only element 0 of each
        /// section is read. Order matters: server params load before HTTP push, which needs the
        /// cell module's HTTPS support. The MQTT element, including its ID, loads before the
        /// publishers, whose topics are parsed against it. Returns false only for a null schema.
        /// </summary>
        public bool LoadElementsFromNewSchema(ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {
            if (xmlSchema == null)
            {
                return false;
            }
            //Reset everything
            Clear();

            // The progress sink is replaced after Clear, so later AddElementsToSchema calls report
            // to it as well.
            AddToAppWatcherAction = prog;
            //***************LOAD DEVICE SYNC**************
            if (xmlSchema.Device_Syncs.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing device sync");
                if (xmlSchema.Device_Syncs[0].Device != null)
                {
                    if (xmlSchema.Device_Syncs[0].Device.Sync_Rollover != null)
                    {
                        MainDeviceSync.SyncRollover = (int)xmlSchema.Device_Syncs[0].Device.Sync_Rollover;
                    }
                }
            }

            //***************LOAD SERVER PARAMETERS  *************
            if (xmlSchema.Server_Paramss.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing server params");
                if (xmlSchema.Server_Paramss[0].Server != null)
                {
                    ConfigurationElm.Server_ParamsElm.ServerElm server = xmlSchema.Server_Paramss[0].Server;
                    string apnpass = "";
                    if (server.Apnpass != null)
                        apnpass = server.Apnpass;
                    // Picks the cell module by its Cellenab number. Every key with a matching
                    // number is assigned in turn, and the loop stops at the first key whose second
                    // item equals the APN password. With two modules sharing a number, the one
                    // matching the password wins; otherwise the last match remains. A
                    // Cell_Modelname further down overrides this choice.
                    if (server.Cellenab != null)
                    {
                        foreach (string key in MainServerParams.CellModuleOptions.Keys)
                        {
                            int cellEnum = (int)MainServerParams.CellModuleOptions[key].Item1;
                            if (cellEnum == (int?)server.Cellenab)
                            {
                                MainServerParams.CellModuleName = key;
                                if (MainServerParams.CellModuleOptions[key].Item2 == apnpass)
                                    break;
                            }
                        }
                    }
                    if (server.Apn != null)
                        MainServerParams.APN = server.Apn;
                    // APNPass is always assigned, and it becomes an empty string when the
                    // attribute is missing.
                    MainServerParams.APNPass = apnpass;
                    if (server.Cellfw != null)
                        MainServerParams.CellFW = server.Cellfw;
                    if (server.Cellfwmask != null)
                        MainServerParams.CellFWMask = server.Cellfwmask;
                    if (server.Defaddr != null)
                        MainServerParams.DefAddr = server.Defaddr;
                    if (server.Defgtwy != null)
                        MainServerParams.DefGtwy = server.Defgtwy;
                    if (server.Defmask != null)
                        MainServerParams.DefMask = server.Defmask;
                    if (server.Dhcp != null)
                        MainServerParams.DHCP = Convert.ToInt32(server.Dhcp);
                    if (server.Sms != null)
                        MainServerParams.SMS = Convert.ToInt32(server.Sms);
                    if (server.He != null)
                        MainServerParams.HE = Convert.ToInt32(server.He);
                    // The Present flags record that the credential came from the file, separately
                    // from its value.
                    if (server.Gprsp != null)
                    {
                        MainServerParams.GPRSPassword = server.Gprsp;
                        MainServerParams.GPRSPasswordPresent = true;
                    }
                    if (server.Gprsu != null)
                    {
                        MainServerParams.GPRSUsername = server.Gprsu;
                        MainServerParams.GPRSUsernamePresent = true;
                    }
                }

                //Get cell module info
                if (xmlSchema.Server_Paramss[0].Cell_Info != null)
                {
                    if (xmlSchema.Server_Paramss[0].Cell_Info.Cell_Modelname != null)
                        MainServerParams.CellModuleName = xmlSchema.Server_Paramss[0].Cell_Info.Cell_Modelname;
                }

                //GEt maint info
                if (xmlSchema.Server_Paramss[0].Maint != null)
                {
                    var maint = xmlSchema.Server_Paramss[0].Maint;
                    if (maint.Csqbak != null)
                        MainServerParams.CSQBackOff = (int)maint.Csqbak;
                    if (maint.Cexch != null)
                        MainServerParams.CExch = (ushort)maint.Cexch;
                    if (maint.Csqret != null)
                        MainServerParams.CSQRetry = Convert.ToInt32(maint.Csqret);
                    if (maint.Csrvwd != null)
                        MainServerParams.CSRvwd = (int)maint.Csrvwd;
                    if (maint.Linkdel != null)
                        MainServerParams.LinkDel = (int)maint.Linkdel;
                    if (maint.Linkret != null)
                        MainServerParams.LinkRet = Convert.ToInt32(maint.Linkret);
                    if (maint.Linkmax != null)
                        MainServerParams.LinkMax = (int)maint.Linkmax;
                    if (maint.Csflags != null)
                        MainServerParams.CSFlags = Convert.ToUInt32(maint.Csflags);
                    if (maint.Ckeep != null)
                        MainServerParams.CellModemKeepAlive = (int)maint.Ckeep;
                    if (maint.Csrvre != null)
                        MainServerParams.CloseServerAndEmitStatus = (int)maint.Csrvre;
                }

                //Get eth info
                if (xmlSchema.Server_Paramss[0].Eth != null)
                {
                    if (xmlSchema.Server_Paramss[0].Eth.Flags != null)
                        MainServerParams.EthernetFlags = (int)xmlSchema.Server_Paramss[0].Eth.Flags;
                }

                //Get Console info
                if (xmlSchema.Server_Paramss[0].Cx != null)
                {
                    // ConsoleElementPresent is set as soon as a Cx element exists, even without
                    // En. It makes the console count towards the firmware requirements.
                    MainUDPConsole.ConsoleElementPresent = true;
                    if (xmlSchema.Server_Paramss[0].Cx.En != null)
                    {
                        MainUDPConsole.UDPConsoleEnabled = Convert.ToBoolean(xmlSchema.Server_Paramss[0].Cx.En);
                    }
                }

                //Get Backbone Info
                if (xmlSchema.Server_Paramss[0].Netif != null)
                {
                    if (xmlSchema.Server_Paramss[0].Netif.Mode != null)
                        MainServerParams.BackboneMode = (uint)xmlSchema.Server_Paramss[0].Netif.Mode;
                    if (xmlSchema.Server_Paramss[0].Netif.Flags != null)
                        MainServerParams.BackboneFlags = (uint)xmlSchema.Server_Paramss[0].Netif.Flags;

                    // Each backbone address is applied only if it parses; an address that fails to
                    // parse leaves the value set by Clear.
                    IPAddress ipout = new IPAddress(0);
                    if (xmlSchema.Server_Paramss[0].Netif.Ip4 != null && IPAddress.TryParse(xmlSchema.Server_Paramss[0].Netif.Ip4, out ipout))
                        MainServerParams.BackboneIPAddress = ipout;
                    if (xmlSchema.Server_Paramss[0].Netif.Sn4 != null && IPAddress.TryParse(xmlSchema.Server_Paramss[0].Netif.Sn4, out ipout))
                        MainServerParams.BackboneSubnetMask = ipout;
                    if (xmlSchema.Server_Paramss[0].Netif.Gw4 != null && IPAddress.TryParse(xmlSchema.Server_Paramss[0].Netif.Gw4, out ipout))
                        MainServerParams.BackboneGW = ipout;
                }
            }

            //*******************LOAD HTTP PUSH***********************
            if (xmlSchema.Http_Pushes.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing http push");
                var pushmain = xmlSchema.Http_Pushes[0];
                if (pushmain.Dnss != null)
                {
                    var dns = pushmain.Dnss;
                    if (dns != null)
                    {
                        IPAddress ipout = new IPAddress(0);
                        // The first DNS entry fills DNS1. DNS2 comes from the last entry, and only
                        // when there are at least NUM_DNS_ELEMENTS entries, so a single entry sets
                        // DNS1 alone.
                        if (dns.Count() >= 1 && IPAddress.TryParse(dns[0].Address, out ipout))
                        {
                            MainHTTPPush.DNS1IP = ipout;
                        }
                        if (dns.Count() >= HTTPPush.NUM_DNS_ELEMENTS && IPAddress.TryParse(dns.Last().Address, out ipout))
                        {
                            MainHTTPPush.DNS2IP = ipout;
                        }
                    }
                }

                if (pushmain.Cdnss != null)
                {
                    var dns = pushmain.Cdnss;
                    if (dns != null)
                    {
                        IPAddress ipout = new IPAddress(0);
                        // Cell DNS follows the same rule, with NUM_CELL_DNS_ELEMENTS as the
                        // minimum count for the second address.
                        if (dns.Count() >= 1 && IPAddress.TryParse(dns[0].Address, out ipout))
                        {
                            MainHTTPPush.CellDNS1IP = ipout;
                        }
                        if (dns.Count() >= HTTPPush.NUM_CELL_DNS_ELEMENTS && IPAddress.TryParse(dns.Last().Address, out ipout))
                        {
                            MainHTTPPush.CellDNS2IP = ipout;
                        }
                    }
                }

                if (pushmain.Push != null)
                {
                    var push = xmlSchema.Http_Pushes[0].Push;
                    if (push.Enabled != null)
                        MainHTTPPush.Enabled = Convert.ToInt32(push.Enabled);
                    if (push.Flags != null)
                        MainHTTPPush.Flags = push.Flags;
                    if (push.Id != null)
                        MainHTTPPush.ID = push.Id;
                    TimeSpan intervalTimeSpan = new TimeSpan(0);
                    // The interval is parsed with the application's output culture.
                    // CustomPushRateHTTP is first reset to zero, then set to the interval when
                    // that interval is not one of the listed push rates; an interval of 00:07:00
                    // missing from the list would become the custom rate. The list change is
                    // announced before the static IntervalTimeSpan is set.
                    if (!string.IsNullOrWhiteSpace(push.Interval) && TimeSpan.TryParse(push.Interval, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, out intervalTimeSpan))
                    {
                        HTTPPush.CustomPushRateHTTP = new TimeSpan(0, 0, 0);
                        if (!HTTPPush.AvailablePushRates.Cast<Tuple<TimeSpan, string>>().Select(x => x.Item1).Contains(intervalTimeSpan))
                        { HTTPPush.CustomPushRateHTTP = intervalTimeSpan; }
                        HTTPPush.OnStaticPropertyChanged(nameof(HTTPPush.AvailablePushRates));
                        HTTPPush.IntervalTimeSpan = intervalTimeSpan;
                    }
                    // SampleCount is announced whether or not an interval was read.
                    HTTPPush.OnStaticPropertyChanged(nameof(HTTPPush.SampleCount));
                    if (push.Port != null)
                        MainHTTPPush.Port = Convert.ToInt32(push.Port);
                    if (push.Vendor != null)
                        MainHTTPPush.Vendor = Convert.ToString(push.Vendor);
                    if (push.Cert != null)
                    {
                        MainHTTPPush.Cert = push.Cert;
                    }
                    if (push.Hosthdr != null)
                    {
                        MainHTTPPush.HostHdr = push.Hosthdr;
                    }
                    if (push.Host != null)
                    {
                        MainHTTPPush.Host = push.Host;
                    }
                    if (push.Page != null)
                    {
                        MainHTTPPush.Page = push.Page;
                    }
                    if (push.Debug != null)
                    {
                        MainHTTPPush.Debug = Convert.ToBoolean(push.Debug);
                    }
                    // For Rets, the value and a presence flag are both recorded. For Arch, only
                    // the presence flag is recorded here.
                    if (push.Rets != null)
                    {
                        MainHTTPPush.NumberOfEthernetRetriesPerInterval = (int)push.Rets;
                        MainHTTPPush.RetsPresent = true;
                    }
                    if (push.Arch != null)
                    {
                        MainHTTPPush.ArchPresent = true;
                    }
                }

                //Unpack header info
                if (pushmain.Hdrs != null)
                {
                    int index = 0;
                    // At most NUM_CUSTOM_HEADERS headers are copied by position into the header
                    // store. Because the store is written directly rather than through the header
                    // properties, each copy is followed by a change notification named
                    // CustomHeader1, CustomHeader2 and so on.
                    foreach (ConfigurationElm.Http_PushElm.HdrElm headerinfo in xmlSchema.Http_Pushes[0].Hdrs.Take(HTTPPush.NUM_CUSTOM_HEADERS))
                    {
                        MainHTTPPush._HeaderCollection[index] = headerinfo.Entry;
                        MainHTTPPush.OnPropertyChanged("CustomHeader" + (index + 1).ToString());
                        index++;
                    }
                }
                // Reapplies the cell module's HTTPS support now that both server params and push
                // settings are loaded.
                MainHTTPPush.UpdateCellModule(MainServerParams.CellModuleSupportsHTTPS);
            }

            //******************LOAD LOGS**********************
            //Check Log Files
            if (xmlSchema.Log_Files.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing log files");
                // Fileinfo entries map onto the five slots by position, with at most five read. An
                // entry missing either its log or its message element is skipped, and its slot
                // keeps the defaults.
                for (int i = 0; i < Math.Min(xmlSchema.Log_Files[0].Fileinfos.Count(), NUM_DATALOGS + NUM_EVENTLOGS + NUM_PUSHLOGS); i++)
                {
                    if (xmlSchema.Log_Files[0].Fileinfos[i].Log != null && xmlSchema.Log_Files[0].Fileinfos[i].Message != null)
                    {
                        var thislog = _logFiles[i];
                        var logElmIn = xmlSchema.Log_Files[0].Fileinfos[i].Log;
                        // The presence flags and the e-mail trigger are reset first so nothing
                        // carries over from before; both are recomputed from this entry further
                        // down.
                        thislog.SendRegAttributePresent = false;
                        thislog.DigitsAttributePresent = false;
                        thislog.FlagsAttributePresent = false;
                        thislog.CyclicAttributePresent = false;
                        thislog.EmailTriggers = LogFile.EmailConditions.SaveWhenFull;
                        if (logElmIn.Dir != null)
                        {
                            thislog.Dir = Convert.ToInt32(logElmIn.Dir);
                        }

                        if (logElmIn.Email != null)
                        {
                            thislog.EMail = logElmIn.Email;
                        }
                        if (logElmIn.Enab != null)
                        {
                            thislog.Enabled = Convert.ToInt32(logElmIn.Enab);
                        }
                        if (logElmIn.End != null)
                        {
                            thislog.End = logElmIn.End;
                        }
                        if (logElmIn.Full != null)
                        {
                            thislog.Full = Convert.ToInt32(logElmIn.Full);
                        }
                        if (logElmIn.Name != null)
                        {
                            thislog.Prefix = logElmIn.Name;
                        }
                        if (logElmIn.New_ != null)
                        {
                            thislog.New = (int)logElmIn.New_;
                        }
                        TimeSpan intRate = new TimeSpan(0);
                        if (logElmIn.Rate != null && TimeSpan.TryParse(logElmIn.Rate, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, out intRate))
                        {
                            thislog.LogRateTimeSpan = intRate;
                        }
                        if (logElmIn.Reg != null)
                        {
                            thislog.Reg = Convert.ToInt32(logElmIn.Reg);
                        }
                        if (logElmIn.Send != null)
                        {
                            thislog.SendReg = Convert.ToInt32(logElmIn.Send);
                        }
                        if (logElmIn.Size != null)
                        {
                            thislog.Size = (int)logElmIn.Size;
                        }
                        if (logElmIn.Subject != null)
                        {
                            thislog.Subject = logElmIn.Subject;
                        }
                        if (logElmIn.Tod != null)
                        {
                            // TimeOfDay is rebuilt from scratch: each TODFlags value whose bits
                            // overlap the Tod byte is OR-ed in.
                            thislog.TimeOfDay = LogFile.TODFlags.None;
                            //Check for any flags
                            foreach (LogFile.TODFlags flag in (LogFile.TODFlags[])System.Enum.GetValues(typeof(LogFile.TODFlags)))
                            {
                                if ((logElmIn.Tod & Convert.ToByte(flag)) > 0)
                                {
                                    thislog.TimeOfDay |= flag;
                                }
                            }
                        }
                        if (logElmIn.Digs != null)
                        {
                            thislog.Digits = Convert.ToInt32(logElmIn.Digs);
                        }
                        if (logElmIn.Cyc != null)
                        {
                            // Cyclic and FlagsLogging are OR-ed onto the values left by Clear
                            // rather than being reset first.
                            foreach (LogFile.CyclicFlags flag in (LogFile.CyclicFlags[])System.Enum.GetValues(typeof(LogFile.CyclicFlags)))
                            {
                                if ((logElmIn.Cyc & Convert.ToByte(flag)) > 0)
                                {
                                    thislog.Cyclic |= flag;
                                }
                            }
                        }
                        if (logElmIn.Flags != null)
                        {
                            foreach (LogFile.LogFlags flag in (LogFile.LogFlags[])System.Enum.GetValues(typeof(LogFile.LogFlags)))
                            {
                                if ((logElmIn.Flags & Convert.ToByte(flag)) > 0)
                                {
                                    thislog.FlagsLogging |= flag;
                                }
                            }
                        }
                        var message = xmlSchema.Log_Files[0].Fileinfos[i].Message;
                        if (message != null)
                        {
                            // A message is accepted only if it passes the Standard character
                            // check; otherwise the slot keeps its default message.
                            if (DXMConfigUtilities.LegalCharacters(message.Value, DXMConfigUtilities.CharactersToCheck.Standard))
                            {
                                thislog.Message = message.Value;
                            }
                        }

                        //We are setting these values in the configuration class because the rest
                        //of the configuration UI can't be modified to indicate the presence of these
                        //attributes. i.e., the reg and send attributes are mutually exclusive and never present
                        //together in the configuration but many things in the configuration set the send
                        //string. This could be adjusted.
                        thislog.DigitsAttributePresent = (logElmIn.Digs != null);
                        thislog.CyclicAttributePresent = (logElmIn.Cyc != null);
                        thislog.SendRegAttributePresent = (logElmIn.Send != null);
                        thislog.FlagsAttributePresent = (logElmIn.Flags != null);

                        //Set emial triggers
                        if (!thislog.IsHTTPLog)
                        {
                            // The trigger is chosen by priority: a daily archive first, then a
                            // non-zero size, then a non-zero send register. Each has an e-mail
                            // form and a save-only form, depending on whether an address is set.
                            // With none of the three, the trigger stays SaveWhenFull. For example,
                            // size 102400 with an address gives EmailWhenFull.
                            if (thislog.DailyArchive)
                            {
                                if (!string.IsNullOrWhiteSpace(thislog.EMail))
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.EmailSaveDaily;
                                }
                                else
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.SaveDaily;
                                }
                            }
                            else if (thislog.Size != 0)
                            {
                                if (!string.IsNullOrWhiteSpace(thislog.EMail))
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.EmailWhenFull;
                                }
                                else
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.SaveWhenFull;
                                }
                            }
                            else if (thislog.SendReg != 0)
                            {
                                if (!string.IsNullOrWhiteSpace(thislog.EMail))
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.EmailSaveRegister;
                                }
                                else
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.SaveRegister;
                                }
                            }
                        }
                        else
                        {
                            // The HTTP log is forced to have no cyclic flags, no size and no
                            // address, whatever the file said.
                            thislog.CyclicSetOnly = LogFile.CyclicFlags.None;
                            thislog.Size = 0;
                            thislog.EMail = "";
                        }


                    }
                }
            }
            // Called once after the log section, whether or not the file contained any logs.
            MainHTTPPush.CorrectHTTPLogRate();


            //*************LOAD EMAIL SERVER************
            if (xmlSchema.Email_Servers.Count > 0)
            {
                if (xmlSchema.Email_Servers[0].Server != null)
                {
                    AddToAppWatcherAction?.Report("Parsing e-mail server");
                    var server = xmlSchema.Email_Servers[0].Server;
                    // Encryption presence is reset before reading. It is set again only for an
                    // encrypt value defined in EMailServer.Encryption, so an unknown value leaves
                    // the option at its cleared default.
                    MainEmailServer.EncryptionAttributePresent = false;
                    if (server.Auth != null)
                        MainEmailServer.SMTPUser = server.Auth;
                    if (server.Domain != null)
                        MainEmailServer.SMTPDomainName = server.Domain;
                    if (server.Pop3 != null)
                        MainEmailServer.POP3Server = server.Pop3;
                    if (server.Pop3domain != null)
                        MainEmailServer.POP3Domain = server.Pop3domain;
                    if (server.Pop3user != null)
                        MainEmailServer.POP3User = server.Pop3user;
                    if (server.Smtp != null)
                        MainEmailServer.SMTPString = server.Smtp;
                    if (server.Port != null)
                    {
                        // A non-numeric port is reported through prog as a warning. The port keeps
                        // the value set by Clear, which is the value the warning quotes.
                        try
                        {
                            MainEmailServer.Port = Convert.ToInt32(server.Port);
                        }
                        catch (FormatException)
                        {
                            prog?.Report(string.Format("Warning: Invalid Email Server Port. Using default value of {0}.", Convert.ToString(MainEmailServer.Port)));
                        }
                    }
                    if (server.Encrypt != null)
                    {
                        if (Enum.IsDefined(typeof(EMailServer.Encryption), Convert.ToUInt32(server.Encrypt)))
                        {
                            MainEmailServer.EncryptionOption = (EMailServer.Encryption)server.Encrypt;
                            MainEmailServer.EncryptionAttributePresent = true;
                        }
                    }
                    if (server.Sysrep != null)
                    {
                        MainEmailServer.Sysrep = (int)server.Sysrep;
                    }
                    if (server.User != null)
                        MainEmailServer.SMTPUserBase64 = server.User;
                    // The Pwd attribute is read into the base64 POP3 password, while
                    // AddElementsToSchema writes Pwd empty and puts the password into Pass.
                    if (server.Pwd != null)
                        MainEmailServer.POP3Password64 = server.Pwd;
                    if (server.Useauth != null)
                    {
                        try
                        {
                            MainEmailServer.SMTPAuth = Convert.ToInt32(server.Useauth);
                        }
                        catch (FormatException)
                        {
                            prog?.Report(string.Format("Warning: Invalid Email Server SMTP Auth. Using default value of {0}.", Convert.ToString(MainEmailServer.SMTPAuth)));
                        }
                    }
                }
            }

            //************LOAD EMAIL RECIPIENTS***********
            int numEmailRecs;
            //Parse email recipients
            if (xmlSchema.Email_Recipients.Count > 0)
            {
                if (xmlSchema.Email_Recipients[0].Mailtos != null)
                {
                    AddToAppWatcherAction?.Report("Parsing email recipients");
                    // Recipients are read by position into the fixed slots, up to the number of
                    // slots. Extra mailto entries are ignored, and an entry without a recipient
                    // leaves its slot unchanged.
                    numEmailRecs =
                        Math.Min(xmlSchema.Email_Recipients[0].Mailtos.Count(), NUM_EMAIL_RECIPIENTS);
                    for (int i = 0; i < numEmailRecs; i++)
                    {
                        if (xmlSchema.Email_Recipients[0].Mailtos[i].Recipient != null)
                        {
                            var thisEmailRec = EmailRecipients[i];
                            var thisRec = xmlSchema.Email_Recipients[0].Mailtos[i].Recipient;
                            if (thisRec.Addtext != null)
                            {
                                thisEmailRec.AddText = Convert.ToInt32(thisRec.Addtext);
                            }
                            if (thisRec.Autogen != null)
                            {
                                thisEmailRec.Autogen = Convert.ToInt32(thisRec.Autogen);
                            }
                            // The name is copied as given, while the subject and message must pass
                            // the Standard character check.
                            if (thisRec.Name != null)
                            {
                                thisEmailRec.Name = thisRec.Name;
                            }
                            if (thisRec.Subject != null)
                            {
                                if (DXMConfigUtilities.LegalCharacters(thisRec.Subject, DXMConfigUtilities.CharactersToCheck.Standard))
                                {
                                    thisEmailRec.Subject = thisRec.Subject;
                                }
                            }
                            var message = xmlSchema.Email_Recipients[0].Mailtos[i].Message;
                            if (message != null)
                            {
                                if (DXMConfigUtilities.LegalCharacters(message.Value, DXMConfigUtilities.CharactersToCheck.Standard))
                                {
                                    thisEmailRec.Message = message.Value;
                                }
                            }
                        }
                    }
                }

            }

            //**************LOAD SMS RECIPIENTS**************
            int numSMSRec;
            //Parse SMS recipients
            if (xmlSchema.Smss.Count > 0)
            {
                if (xmlSchema.Smss[0].Sms_Recipients != null)
                {
                    AddToAppWatcherAction?.Report("Parsing SMS recipients");
                    numSMSRec =
                        Math.Min(xmlSchema.Smss[0].Sms_Recipients.Count(), NUM_SMS_RECIPIENTS);
                    for (int i = 0; i < numSMSRec; i++)
                    {
                        if (xmlSchema.Smss[0].Sms_Recipients[i].Recipient != null)
                        {
                            var thisSMSRec = SMSRecipients[i];
                            var thisRec = xmlSchema.Smss[0].Sms_Recipients[i].Recipient;
                            if (thisRec.Name != null)
                            {
                                // The name is checked after trimming but stored untrimmed. The
                                // phone number must consist of digits only once trimmed.
                                if (DXMConfigUtilities.LegalCharacters(thisRec.Name.Trim(), DXMConfigUtilities.CharactersToCheck.Standard))
                                {
                                    thisSMSRec.Name = thisRec.Name;
                                }
                            }
                            if (thisRec.Phone != null)
                            {
                                if (DXMConfigUtilities.IntegerNumericsOnly(thisRec.Phone.Trim()))
                                {
                                    thisSMSRec.SMSPhone = thisRec.Phone;
                                }
                            }
                            var message = xmlSchema.Smss[0].Sms_Recipients[i].Message;
                            if (message != null)
                            {
                                if (DXMConfigUtilities.LegalCharacters(message, DXMConfigUtilities.CharactersToCheck.Standard))
                                {
                                    thisSMSRec.SMSMessage = message;
                                }
                            }
                        }
                    }
                }
            }

            //***************LOAD FIREWALL******************
            if (xmlSchema.Fwalls.Count > 0)
            {
                // Each kind of firewall entry is read up to NUM_FIREWALL_ENTRIES. An entry is
                // added to the firewall's list only if it reports InUse once filled; the rest are
                // dropped rather than kept as blanks.
                AddToAppWatcherAction?.Report("Parsing firewall rules");
                if (xmlSchema.Fwalls[0].Config != null)
                {
                    AddToAppWatcherAction?.Report("Parsing firewall rules");
                    if (xmlSchema.Fwalls[0].Config.Debug != null)
                        DeviceFirewall.Debug = (int)xmlSchema.Fwalls[0].Config.Debug;
                    if (xmlSchema.Fwalls[0].Config.Disable != null)
                        DeviceFirewall.Disable = (int)xmlSchema.Fwalls[0].Config.Disable;
                }
                if (xmlSchema.Fwalls[0].Phones != null)
                {
                    foreach (ConfigurationElm.FwallElm.PhoneElm phoneInfo in xmlSchema.Fwalls[0].Phones.Take(Firewall.NUM_FIREWALL_ENTRIES))
                    {
                        var thisPhone = new FireWallPhoneNumber();
                        if (phoneInfo.Num != null)
                        {
                            thisPhone.PhoneNumber = phoneInfo.Num;
                        }
                        if (phoneInfo.Flags != null)
                        {
                            thisPhone.Flags = (int)phoneInfo.Flags;
                        }

                        if (thisPhone.InUse)
                        {
                            DeviceFirewall.PhoneNumbers.Add(thisPhone);
                        }
                    }
                }
                if (xmlSchema.Fwalls[0].Addrs != null)
                {
                    foreach (ConfigurationElm.FwallElm.AddrElm addrInfo in xmlSchema.Fwalls[0].Addrs.Take(Firewall.NUM_FIREWALL_ENTRIES))
                    {
                        var thisAddr = new FireWallEmailAddress();
                        if (addrInfo.Addr != null)
                        {
                            thisAddr.Email = addrInfo.Addr;
                        }
                        if (addrInfo.Flags != null)
                        {
                            thisAddr.Flags = (int)addrInfo.Flags;
                        }

                        if (thisAddr.InUse)
                        {
                            DeviceFirewall.Emails.Add(thisAddr);
                        }
                    }
                }
                if (xmlSchema.Fwalls[0].Ips != null)
                {
                    foreach (ConfigurationElm.FwallElm.IpElm ipInfo in xmlSchema.Fwalls[0].Ips.Take(Firewall.NUM_FIREWALL_ENTRIES))
                    {
                        var thisIP = new FireWallIPAddress();
                        // An address that fails to parse leaves the new entry's default address,
                        // and InUse then decides whether the entry is kept.
                        IPAddress ipout = new IPAddress(0);
                        if (ipInfo.Addr != null)
                        {
                            if (IPAddress.TryParse(ipInfo.Addr, out ipout))
                            {
                                thisIP.Address = ipout;
                            }
                        }
                        if (ipInfo.Flags != null)
                        {
                            thisIP.Flags = (int)ipInfo.Flags;
                        }
                        if (thisIP.InUse)
                        {
                            DeviceFirewall.IPAddresses.Add(thisIP);
                        }
                    }
                }
            }

            //***************LOAD PROFINET INFO**********************
            if (xmlSchema.Profinets.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing profinet settings");
                if (xmlSchema.Profinets[0].Io != null)
                {
                    var profElement = xmlSchema.Profinets[0].Io;
                    if (profElement.En != null)
                        MainProfinet.Enabled = Convert.ToBoolean(profElement.En);
                    if (profElement.Flags != null)
                        MainProfinet.Flags = (int)profElement.Flags;
                }
            }

            //***************LOAD MQTT INFO**********************
            if (xmlSchema.Iots.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing MQTT settings");
                if (xmlSchema.Iots[0].Mqtt != null)
                {
                    var iotElement = xmlSchema.Iots[0].Mqtt;
                    if (iotElement.En != null)
                        MainMQTT.Mqtt.Enabled = (byte)iotElement.En;
                    if (iotElement.Vendor != null)
                        MainMQTT.Mqtt.Vendor = (ushort)iotElement.Vendor;
                    // The push method is inferred from MQTT: disabled gives HTTP, vendor 4 gives
                    // Sparkplug B and any other vendor gives AWS. The field is set directly,
                    // bypassing the PushMethod setter so that Mqtt.Enabled and the push interval
                    // are not altered, and both notifications are raised by hand.
                    if (MainMQTT.Mqtt.Enabled > 0)
                    {
                        if (MainMQTT.Mqtt.Vendor == 4)
                        {
                            _pushMethod = CloudPushMethod.MQTT_SparkplugB;
                        }
                        else  // assume AWS is the only other option
                        {
                            _pushMethod = CloudPushMethod.MQTT_AWS;
                        }
                    }
                    else
                    {
                        _pushMethod = CloudPushMethod.HTTP;
                    }
                    OnPropertyChanged(nameof(PushMethod));
                    OnPropertyChanged(nameof(PushMethodInt));



                    if (iotElement.Flags != null)
                        MainMQTT.Mqtt.Flags = (MQTT.MqttElement.MqttFlags)iotElement.Flags;
                    if (iotElement.Port != null)
                        MainMQTT.Mqtt.Port = (ushort)iotElement.Port;
                    if (iotElement.Debug != null)
                        MainMQTT.Mqtt.Debug = (byte)iotElement.Debug;
                    if (iotElement.Host != null)
                        MainMQTT.Mqtt.Host = iotElement.Host;
                    if (iotElement.Ping != null)
                        MainMQTT.Mqtt.Ping = (ushort)iotElement.Ping;
                    if (iotElement.Throttle != null)
                        MainMQTT.Mqtt.Throttle = (ushort)iotElement.Throttle;
                    if (iotElement.Id != null)
                        MainMQTT.Mqtt.ID = iotElement.Id;
                    if (iotElement.User != null)
                        MainMQTT.Mqtt.User = iotElement.User;
                }

                // Existing publishers are replaced only when the file has at least one. i starts
                // as the number of entries to read, capped at MAX_PUBS.
                if (xmlSchema.Iots[0].Pubs != null && xmlSchema.Iots[0].Pubs.Count > 0)
                {
                    MainMQTT.Pubs.Clear();
                    MQTT.PubElement tempPub;
                    int i = Math.Min(xmlSchema.Iots[0].Pubs.Count, MainMQTT.MAX_PUBS);

                    // emit api pub (last in list)
                    var pubIn = xmlSchema.Iots[0].Pubs.Last();
                    // The last entry is taken as the API publisher when its flags masked with
                    // APIPublisher equal 1. If the list fits within MAX_PUBS, i drops by one so
                    // that entry is not read again as a regular publisher; four entries become
                    // three regular publishers plus the API publisher.
                    if ((pubIn.Flags & (int)MQTT.PubElement.PubFlags.APIPublisher) == 1)  // emit api flag bit
                    {
                        if (xmlSchema.Iots[0].Pubs.Count <= MainMQTT.MAX_PUBS)
                            i--;

                        MainMQTT.IncludeApiPub = true;
                        if (pubIn.En != null)
                            MainMQTT.ApiPub.Enabled = (byte)pubIn.En;
                        if (pubIn.Flags != null)
                            MainMQTT.ApiPub.Flags = (MQTT.PubElement.PubFlags)pubIn.Flags;
                        // Turns the XML bit mask back into a group number by adding the bit
                        // position plus one for each set bit. Mask 4 gives group 3 and mask 1
                        // gives group 1, reversing what AddElementsToSchema writes.
                        if (pubIn.Group != null)
                        {
                            MainMQTT.ApiPub.Group = 0;
                            uint tempVal = (uint)pubIn.Group;
                            for (int i2 = 0; i2 < 32; i2++)
                            {
                                if (((int)tempVal & (1 << i2)) > 0)
                                { MainMQTT.ApiPub.Group += (Convert.ToUInt32(i2) + 1); }
                            }
                        }
                        if (pubIn.Topic != null)
                            MainMQTT.ApiPub.Topic = pubIn.Topic;
                        if (pubIn.Timer != null)
                            MainMQTT.ApiPub.TimerString = pubIn.Timer;
                    }

                    foreach (ConfigurationElm.IotElm.PubElm pub in xmlSchema.Iots[0].Pubs.Take(i))
                    {
                        tempPub = new MQTT.PubElement();
                        if (pub.En != null)
                            tempPub.Enabled = (byte)pub.En;
                        if (pub.Flags != null)
                            tempPub.Flags = (MQTT.PubElement.PubFlags)pub.Flags;
                        if (pub.Group != null)
                        {
                            tempPub.Group = 0;
                            uint tempVal = (uint)pub.Group;
                            for (int i2 = 0; i2 < 32; i2++)
                            {
                                if (((int)tempVal & (1 << i2)) > 0)
                                { tempPub.Group += (Convert.ToUInt32(i2) + 1); }
                            }
                        }
                        if (pub.Topic != null)
                        {
                            // Sparkplug correction
                            // we only want to display the last part of the topic in the groups list
                            // we don't have knowledge of any groups (e.g. periodic, best effort, etc) that
                            // may have been on during config file creation, so we have to look for ones we know
                            string tempTopicStr = pub.Topic;

                            // get rid of spBv1.0/
                            string spPubTopicStrEnd = "/ss/" + MainMQTT.Mqtt.ID;
                            // Topics are cut back to what the groups list shows, using the already
                            // loaded Mqtt.ID. For group 0, splitting spBv1.0/G1/ss/N1 on
                            // "spBv1.0/" and "/ss/N1" leaves only "G1", which is kept as GroupID,
                            // and the entry is labelled Edge Node.
                            if (pub.Group == 0)
                            {
                                // checks for Edge Node data store topic
                                string[] topicVerySplit = tempTopicStr.Split(new string[] { "spBv1.0/", spPubTopicStrEnd }, StringSplitOptions.RemoveEmptyEntries);
                                if (topicVerySplit.Length == 1)  // there is a group name
                                {
                                    // set group name since that's the only place to store it
                                    MainMQTT.Mqtt.GroupID = topicVerySplit[0];
                                }
                                tempTopicStr = "Edge Node";
                            }
                            else
                            {
                                // For a grouped topic, splitting spBv1.0/G1/ss/N1/temp on
                                // "spBv1.0/" and "/ss/N1/" leaves "G1" and "temp", and only "temp"
                                // is kept. A topic of any other shape is kept whole.
                                string[] topicVerySplit = tempTopicStr.Split(new string[] { "spBv1.0/", spPubTopicStrEnd + "/" }, StringSplitOptions.RemoveEmptyEntries);
                                if (topicVerySplit.Length == 2)  // there is a group name
                                {
                                    tempTopicStr = topicVerySplit[1];
                                }
                            }

                            // load them in
                            tempPub.Topic = tempTopicStr;
                        }
                        if (pub.Timer != null)
                            tempPub.TimerString = pub.Timer;
                        MainMQTT.Pubs.Add(tempPub);
                    }
                }
                if (xmlSchema.Iots[0].Subs != null)
                {
                    // Up to MAX_SUBS subscriptions are appended to MainMQTT.Subs in file order.
                    foreach (ConfigurationElm.IotElm.SubElm sub in xmlSchema.Iots[0].Subs.Take(MainMQTT.MAX_SUBS))
                    {
                        var tempSub = new MQTT.SubElement();
                        if (sub.En != null)
                            tempSub.Enabled = (byte)sub.En;
                        if (sub.Flags != null)
                            tempSub.Flags = (ushort)sub.Flags;
                        if (sub.Topic != null)
                            tempSub.Topic = sub.Topic;
                        MainMQTT.Subs.Add(tempSub);
                    }
                }
            }

            // Check for duplicate topics and remove last one found so system can behave sanely
            if (PushMethod == CloudPushMethod.MQTT_SparkplugB)
            {
                // Duplicate topics are checked only after every publisher is loaded, and only for
                // Sparkplug B.
                MainMQTT.CheckForDuplicatePubTopics();
            }

            //************LOAD CONVERSION*************
            if (xmlSchema.Conversions.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing conversion settings");
                if (xmlSchema.Conversions[0].Eip != null)
                {
                    var eipConv = xmlSchema.Conversions[0].Eip;
                    // The endian byte becomes a boolean, so any non-zero value turns swapping on.
                    if (eipConv.Endian != null)
                    {
                        SwapEIPEndianness = Convert.ToBoolean(eipConv.Endian);
                    }
                }
            }

            // Every path that completes returns true; only a null schema returns false.
            return true;
        }

        /// <summary>
        /// LoadElementsFromOldSchema
        /// </summary>
        /// <returns>true if successful</returns>
        public bool LoadElementsFromOldSchema(ConfigurationElmR2 xmlSchema, IProgress<string> prog = null)
        {
            if (xmlSchema == null)
            {
                return false;
            }
            //Reset everything
            Clear();

            // Replacing the sink here also sends later AddElementsToSchema progress to prog.
            AddToAppWatcherAction = prog;
            //***************LOAD DEVICE SYNC**************
            if (xmlSchema.Device_Syncs.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing device sync");
                if (xmlSchema.Device_Syncs[0].Device != null)
                {
                    if (xmlSchema.Device_Syncs[0].Device.Sync_Rollover != null)
                    {
                        MainDeviceSync.SyncRollover = (int)xmlSchema.Device_Syncs[0].Device.Sync_Rollover;
                    }
                }
            }

            //***************LOAD SERVER PARAMETERS  *************
            if (xmlSchema.Server_Paramss.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing server params");
                if (xmlSchema.Server_Paramss[0].Server != null)
                {
                    ConfigurationElmR2.Server_ParamsElm.ServerElm server = xmlSchema.Server_Paramss[0].Server;
                    string apnpass = "";
                    if (server.Apnpass != null)
                        apnpass = server.Apnpass;
                    // The cell module is selected by number, with the APN password breaking ties,
                    // and a Cell_Modelname read afterwards takes precedence.
                    if (server.Cellenab != null)
                    {
                        foreach (string key in MainServerParams.CellModuleOptions.Keys)
                        {
                            int cellEnum = (int)MainServerParams.CellModuleOptions[key].Item1;
                            if (cellEnum == (int?)server.Cellenab)
                            {
                                MainServerParams.CellModuleName = key;
                                if (MainServerParams.CellModuleOptions[key].Item2 == apnpass)
                                    break;
                            }
                        }
                    }
                    if (server.Apn != null)
                        MainServerParams.APN = server.Apn;
                    MainServerParams.APNPass = apnpass;
                    if (server.Cellfw != null)
                        MainServerParams.CellFW = server.Cellfw;
                    if (server.Cellfwmask != null)
                        MainServerParams.CellFWMask = server.Cellfwmask;
                    if (server.Defaddr != null)
                        MainServerParams.DefAddr = server.Defaddr;
                    if (server.Defgtwy != null)
                        MainServerParams.DefGtwy = server.Defgtwy;
                    if (server.Defmask != null)
                        MainServerParams.DefMask = server.Defmask;
                    if (server.Dhcp != null)
                        MainServerParams.DHCP = Convert.ToInt32(server.Dhcp);
                    if (server.Sms != null)
                        MainServerParams.SMS = Convert.ToInt32(server.Sms);
                    if (server.He != null)
                        MainServerParams.HE = Convert.ToInt32(server.He);
                    if (server.Gprsp != null)
                    {
                        MainServerParams.GPRSPassword = server.Gprsp;
                        MainServerParams.GPRSPasswordPresent = true;
                    }
                    if (server.Gprsu != null)
                    {
                        MainServerParams.GPRSUsername = server.Gprsu;
                        MainServerParams.GPRSUsernamePresent = true;
                    }
                }

                //Get cell module info
                if (xmlSchema.Server_Paramss[0].Cell_Info != null)
                {
                    if (xmlSchema.Server_Paramss[0].Cell_Info.Cell_Modelname != null)
                        MainServerParams.CellModuleName = xmlSchema.Server_Paramss[0].Cell_Info.Cell_Modelname;
                }

                //GEt maint info
                if (xmlSchema.Server_Paramss[0].Maint != null)
                {
                    var maint = xmlSchema.Server_Paramss[0].Maint;
                    if (maint.Csqbak != null)
                        MainServerParams.CSQBackOff = (int)maint.Csqbak;
                    if (maint.Cexch != null)
                        MainServerParams.CExch = (ushort)maint.Cexch;
                    if (maint.Csqret != null)
                        MainServerParams.CSQRetry = Convert.ToInt32(maint.Csqret);
                    if (maint.Csrvwd != null)
                        MainServerParams.CSRvwd = (int)maint.Csrvwd;
                    if (maint.Linkdel != null)
                        MainServerParams.LinkDel = (int)maint.Linkdel;
                    if (maint.Linkret != null)
                        MainServerParams.LinkRet = Convert.ToInt32(maint.Linkret);
                    if (maint.Linkmax != null)
                        MainServerParams.LinkMax = (int)maint.Linkmax;
                    if (maint.Csflags != null)
                        MainServerParams.CSFlags = Convert.ToUInt32(maint.Csflags);
                    if (maint.Ckeep != null)
                        MainServerParams.CellModemKeepAlive = (int)maint.Ckeep;
                    if (maint.Csrvre != null)
                        MainServerParams.CloseServerAndEmitStatus = (int)maint.Csrvre;
                }

                //Get eth info
                if (xmlSchema.Server_Paramss[0].Eth != null)
                {
                    if (xmlSchema.Server_Paramss[0].Eth.Flags != null)
                        MainServerParams.EthernetFlags = (int)xmlSchema.Server_Paramss[0].Eth.Flags;
                }

                
                //Get Console info
                if (xmlSchema.Server_Paramss[0].Cx != null)
                {
                    // The server section ends with the console element; backbone mode, flags and
                    // addresses are left as Clear set them.
                    MainUDPConsole.ConsoleElementPresent = true;
                    if (xmlSchema.Server_Paramss[0].Cx.En != null)
                    {
                        MainUDPConsole.UDPConsoleEnabled = Convert.ToBoolean(xmlSchema.Server_Paramss[0].Cx.En);
                    }
                }
            }

            //*******************LOAD HTTP PUSH***********************
            if (xmlSchema.Http_Pushes.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing http push");
                var pushmain = xmlSchema.Http_Pushes[0];
                if (pushmain.Dnss != null)
                {
                    var dns = pushmain.Dnss;
                    if (dns != null)
                    {
                        IPAddress ipout = new IPAddress(0);
                        // DNS1 takes the first entry. DNS2 takes the last entry only when the list
                        // has NUM_DNS_ELEMENTS or more entries.
                        if (dns.Count() >= 1 && IPAddress.TryParse(dns[0].Address, out ipout))
                        {
                            MainHTTPPush.DNS1IP = ipout;
                        }
                        if (dns.Count() >= HTTPPush.NUM_DNS_ELEMENTS && IPAddress.TryParse(dns.Last().Address, out ipout))
                        {
                            MainHTTPPush.DNS2IP = ipout;
                        }
                    }
                }

                if (pushmain.Cdnss != null)
                {
                    var dns = pushmain.Cdnss;
                    if (dns != null)
                    {
                        IPAddress ipout = new IPAddress(0);
                        if (dns.Count() >= 1 && IPAddress.TryParse(dns[0].Address, out ipout))
                        {
                            MainHTTPPush.CellDNS1IP = ipout;
                        }
                        // The second cell DNS address is read from the last entry only when at
                        // least NUM_CELL_DNS_ELEMENTS entries exist.
                        if (dns.Count() >= HTTPPush.NUM_CELL_DNS_ELEMENTS && IPAddress.TryParse(dns.Last().Address, out ipout))
                        {
                            MainHTTPPush.CellDNS2IP = ipout;
                        }
                    }
                }

                if (pushmain.Push != null)
                {
                    var push = xmlSchema.Http_Pushes[0].Push;
                    if (push.Enabled != null)
                        MainHTTPPush.Enabled = Convert.ToInt32(push.Enabled);
                    if (push.Flags != null)
                        MainHTTPPush.Flags = push.Flags;
                    if (push.Id != null)
                        MainHTTPPush.ID = push.Id;
                    TimeSpan intervalTime = new TimeSpan(0);
                    // An interval that is blank or fails to parse leaves the static interval and
                    // the custom rate untouched. A valid interval outside the list of push rates
                    // becomes the custom rate.
                    if (!string.IsNullOrWhiteSpace(push.Interval) && TimeSpan.TryParse(push.Interval, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, out intervalTime))
                    {
                        HTTPPush.CustomPushRateHTTP = new TimeSpan(0, 0, 0);
                        if (!(HTTPPush.AvailablePushRates.Cast<Tuple<TimeSpan, string>>().Select(x => x.Item1).Contains(intervalTime)))
                        { HTTPPush.CustomPushRateHTTP = intervalTime; }
                        HTTPPush.OnStaticPropertyChanged(nameof(HTTPPush.AvailablePushRates));
                        HTTPPush.IntervalTimeSpan = intervalTime;
                    }
                    HTTPPush.OnStaticPropertyChanged(nameof(HTTPPush.SampleCount));
                    if (push.Port != null)
                        MainHTTPPush.Port = Convert.ToInt32(push.Port);
                    if (push.Vendor != null)
                        MainHTTPPush.Vendor = Convert.ToString(push.Vendor);
                    if (push.Cert != null)
                    {
                        MainHTTPPush.Cert = push.Cert;
                    }
                    if (push.Hosthdr != null)
                    {
                        MainHTTPPush.HostHdr = push.Hosthdr;
                    }
                    if (push.Host != null)
                    {
                        MainHTTPPush.Host = push.Host;
                    }
                    if (push.Page != null)
                    {
                        MainHTTPPush.Page = push.Page;
                    }
                    if (push.Debug != null)
                    {
                        MainHTTPPush.Debug = Convert.ToBoolean(push.Debug);
                    }
                    if (push.Rets != null)
                    {
                        MainHTTPPush.NumberOfEthernetRetriesPerInterval = (int)push.Rets;
                        MainHTTPPush.RetsPresent = true;
                    }
                    if (push.Arch != null)
                    {
                        MainHTTPPush.ArchPresent = true;
                    }
                }

                //Unpack header info
                if (pushmain.Hdrs != null)
                {
                    int index = 0;
                    // Header slots are filled from index 0 upward, and slots beyond the file's
                    // count keep what Clear left in them.
                    foreach (ConfigurationElmR2.Http_PushElm.HdrElm headerinfo in xmlSchema.Http_Pushes[0].Hdrs.Take(HTTPPush.NUM_CUSTOM_HEADERS))
                    {
                        MainHTTPPush._HeaderCollection[index] = headerinfo.Entry;
                        MainHTTPPush.OnPropertyChanged("CustomHeader" + (index + 1).ToString());
                        index++;
                    }
                }
                MainHTTPPush.UpdateCellModule(MainServerParams.CellModuleSupportsHTTPS);
            }

            //******************LOAD LOGS**********************
            //Check Log Files
            if (xmlSchema.Log_Files.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing log files");
                // Positions 0 to 4 in the file fill the event log, the three data logs and the
                // HTTP log, in that order.
                for (int i = 0; i < Math.Min(xmlSchema.Log_Files[0].Fileinfos.Count(), NUM_DATALOGS + NUM_EVENTLOGS + NUM_PUSHLOGS); i++)
                {
                    if (xmlSchema.Log_Files[0].Fileinfos[i].Log != null && xmlSchema.Log_Files[0].Fileinfos[i].Message != null)
                    {
                        var thislog = _logFiles[i];
                        var logElmIn = xmlSchema.Log_Files[0].Fileinfos[i].Log;
                        thislog.SendRegAttributePresent = false;
                        thislog.DigitsAttributePresent = false;
                        thislog.FlagsAttributePresent = false;
                        thislog.CyclicAttributePresent = false;
                        // SaveWhenFull is the fallback trigger for a log that ends up with no
                        // daily archive, no size and no send register.
                        thislog.EmailTriggers = LogFile.EmailConditions.SaveWhenFull;
                        if (logElmIn.Dir != null)
                        {
                            thislog.Dir = Convert.ToInt32(logElmIn.Dir);
                        }

                        if (logElmIn.Email != null)
                        {
                            thislog.EMail = logElmIn.Email;
                        }
                        if (logElmIn.Enab != null)
                        {
                            thislog.Enabled = Convert.ToInt32(logElmIn.Enab);
                        }
                        if (logElmIn.End != null)
                        {
                            thislog.End = logElmIn.End;
                        }
                        if (logElmIn.Full != null)
                        {
                            thislog.Full = Convert.ToInt32(logElmIn.Full);
                        }
                        if (logElmIn.Name != null)
                        {
                            thislog.Prefix = logElmIn.Name;
                        }
                        if (logElmIn.New_ != null)
                        {
                            thislog.New = (int)logElmIn.New_;
                        }
                        TimeSpan intRate = new TimeSpan(0);
                        if (logElmIn.Rate != null && TimeSpan.TryParse(logElmIn.Rate, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, out intRate))
                        {
                            thislog.LogRateTimeSpan = intRate;
                        }
                        if (logElmIn.Reg != null)
                        {
                            thislog.Reg = Convert.ToInt32(logElmIn.Reg);
                        }
                        if (logElmIn.Send != null)
                        {
                            thislog.SendReg = Convert.ToInt32(logElmIn.Send);
                        }
                        if (logElmIn.Size != null)
                        {
                            thislog.Size = (int)logElmIn.Size;
                        }
                        if (logElmIn.Subject != null)
                        {
                            thislog.Subject = logElmIn.Subject;
                        }
                        if (logElmIn.Tod != null)
                        {
                            // If the Tod byte has exactly the bits of TimeStamp and XML set,
                            // TimeOfDay becomes TimeStamp | XML, dropping whatever the defaults
                            // had set.
                            thislog.TimeOfDay = LogFile.TODFlags.None;
                            //Check for any flags
                            foreach (LogFile.TODFlags flag in (LogFile.TODFlags[])System.Enum.GetValues(typeof(LogFile.TODFlags)))
                            {
                                if ((logElmIn.Tod & Convert.ToByte(flag)) > 0)
                                {
                                    thislog.TimeOfDay |= flag;
                                }
                            }
                        }
                        if (logElmIn.Digs != null)
                        {
                            thislog.Digits = Convert.ToInt32(logElmIn.Digs);
                        }
                        if (logElmIn.Cyc != null)
                        {
                            foreach (LogFile.CyclicFlags flag in (LogFile.CyclicFlags[])System.Enum.GetValues(typeof(LogFile.CyclicFlags)))
                            {
                                if ((logElmIn.Cyc & Convert.ToByte(flag)) > 0)
                                {
                                    thislog.Cyclic |= flag;
                                }
                            }
                        }
                        if (logElmIn.Flags != null)
                        {
                            foreach (LogFile.LogFlags flag in (LogFile.LogFlags[])System.Enum.GetValues(typeof(LogFile.LogFlags)))
                            {
                                if ((logElmIn.Flags & Convert.ToByte(flag)) > 0)
                                {
                                    thislog.FlagsLogging |= flag;
                                }
                            }
                        }
                        var message = xmlSchema.Log_Files[0].Fileinfos[i].Message;
                        if (message != null)
                        {
                            if (DXMConfigUtilities.LegalCharacters(message.Value, DXMConfigUtilities.CharactersToCheck.Standard))
                            {
                                thislog.Message = message.Value;
                            }
                        }

                        //We are setting these values in the configuration class because the rest
                        //of the configuration UI can't be modified to indicate the presence of these
                        //attributes. i.e., the reg and send attributes are mutually exclusive and never present
                        //together in the configuration but many things in the configuration set the send
                        //string. This could be adjusted.
                        thislog.DigitsAttributePresent = (logElmIn.Digs != null);
                        thislog.CyclicAttributePresent = (logElmIn.Cyc != null);
                        thislog.SendRegAttributePresent = (logElmIn.Send != null);
                        thislog.FlagsAttributePresent = (logElmIn.Flags != null);

                        //Set emial triggers
                        if (!thislog.IsHTTPLog)
                        {
                            // The e-mail variants need a non-blank address; an address of only
                            // whitespace selects the save-only trigger.
                            if (thislog.DailyArchive)
                            {
                                if (!string.IsNullOrWhiteSpace(thislog.EMail))
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.EmailSaveDaily;
                                }
                                else
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.SaveDaily;
                                }
                            }
                            else if (thislog.Size != 0)
                            {
                                if (!string.IsNullOrWhiteSpace(thislog.EMail))
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.EmailWhenFull;
                                }
                                else
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.SaveWhenFull;
                                }
                            }
                            else if (thislog.SendReg != 0)
                            {
                                if (!string.IsNullOrWhiteSpace(thislog.EMail))
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.EmailSaveRegister;
                                }
                                else
                                {
                                    thislog.EmailTriggers = LogFile.EmailConditions.SaveRegister;
                                }
                            }
                        }
                        else
                        {
                            // Whether a slot is the HTTP log depends on its position, marked by
                            // SetEventAndPushLog, not on anything in the file.
                            thislog.CyclicSetOnly = LogFile.CyclicFlags.None;
                            thislog.Size = 0;
                            thislog.EMail = "";
                        }


                    }
                }
            }
            // Called after the log section whether or not the file contained logs.
            MainHTTPPush.CorrectHTTPLogRate();


            //*************LOAD EMAIL SERVER************
            if (xmlSchema.Email_Servers.Count > 0)
            {
                if (xmlSchema.Email_Servers[0].Server != null)
                {
                    AddToAppWatcherAction?.Report("Parsing e-mail server");
                    var server = xmlSchema.Email_Servers[0].Server;
                    // Port and SMTP authentication parse errors are caught as FormatException and
                    // reported as warnings, and the defaults from Clear remain.
                    MainEmailServer.EncryptionAttributePresent = false;
                    if (server.Auth != null)
                        MainEmailServer.SMTPUser = server.Auth;
                    if (server.Domain != null)
                        MainEmailServer.SMTPDomainName = server.Domain;
                    if (server.Pop3 != null)
                        MainEmailServer.POP3Server = server.Pop3;
                    if (server.Pop3domain != null)
                        MainEmailServer.POP3Domain = server.Pop3domain;
                    if (server.Pop3user != null)
                        MainEmailServer.POP3User = server.Pop3user;
                    if (server.Smtp != null)
                        MainEmailServer.SMTPString = server.Smtp;
                    if (server.Port != null)
                    {
                        try
                        {
                            MainEmailServer.Port = Convert.ToInt32(server.Port);
                        }
                        catch (FormatException)
                        {
                            prog?.Report(string.Format("Warning: Invalid Email Server Port. Using default value of {0}.", Convert.ToString(MainEmailServer.Port)));
                        }
                    }
                    if (server.Encrypt != null)
                    {
                        if (Enum.IsDefined(typeof(EMailServer.Encryption), Convert.ToUInt32(server.Encrypt)))
                        {
                            MainEmailServer.EncryptionOption = (EMailServer.Encryption)server.Encrypt;
                            MainEmailServer.EncryptionAttributePresent = true;
                        }
                    }
                    if (server.Sysrep != null)
                    {
                        MainEmailServer.Sysrep = (int)server.Sysrep;
                    }
                    if (server.User != null)
                        MainEmailServer.SMTPUserBase64 = server.User;
                    // User and Pwd are copied as given into the base64 properties.
                    if (server.Pwd != null)
                        MainEmailServer.POP3Password64 = server.Pwd;
                    if (server.Useauth != null)
                    {
                        try
                        {
                            MainEmailServer.SMTPAuth = Convert.ToInt32(server.Useauth);
                        }
                        catch (FormatException)
                        {
                            prog?.Report(string.Format("Warning: Invalid Email Server SMTP Auth. Using default value of {0}.", Convert.ToString(MainEmailServer.SMTPAuth)));
                        }
                    }
                }
            }

            //************LOAD EMAIL RECIPIENTS***********
            int numEmailRecs;
            //Parse email recipients
            if (xmlSchema.Email_Recipients.Count > 0)
            {
                if (xmlSchema.Email_Recipients[0].Mailtos != null)
                {
                    AddToAppWatcherAction?.Report("Parsing email recipients");
                    // Taking the minimum with the slot count keeps i within the recipients created
                    // in the constructor.
                    numEmailRecs =
                        Math.Min(xmlSchema.Email_Recipients[0].Mailtos.Count(), NUM_EMAIL_RECIPIENTS);
                    for (int i = 0; i < numEmailRecs; i++)
                    {
                        if (xmlSchema.Email_Recipients[0].Mailtos[i].Recipient != null)
                        {
                            var thisEmailRec = EmailRecipients[i];
                            var thisRec = xmlSchema.Email_Recipients[0].Mailtos[i].Recipient;
                            if (thisRec.Addtext != null)
                            {
                                thisEmailRec.AddText = Convert.ToInt32(thisRec.Addtext);
                            }
                            if (thisRec.Autogen != null)
                            {
                                thisEmailRec.Autogen = Convert.ToInt32(thisRec.Autogen);
                            }
                            if (thisRec.Name != null)
                            {
                                thisEmailRec.Name = thisRec.Name;
                            }
                            if (thisRec.Subject != null)
                            {
                                if (DXMConfigUtilities.LegalCharacters(thisRec.Subject, DXMConfigUtilities.CharactersToCheck.Standard))
                                {
                                    thisEmailRec.Subject = thisRec.Subject;
                                }
                            }
                            var message = xmlSchema.Email_Recipients[0].Mailtos[i].Message;
                            if (message != null)
                            {
                                if (DXMConfigUtilities.LegalCharacters(message.Value, DXMConfigUtilities.CharactersToCheck.Standard))
                                {
                                    thisEmailRec.Message = message.Value;
                                }
                            }
                        }
                    }
                }

            }

            //**************LOAD SMS RECIPIENTS**************
            int numSMSRec;
            //Parse SMS recipients
            if (xmlSchema.Smss.Count > 0)
            {
                if (xmlSchema.Smss[0].Sms_Recipients != null)
                {
                    AddToAppWatcherAction?.Report("Parsing SMS recipients");
                    numSMSRec =
                        Math.Min(xmlSchema.Smss[0].Sms_Recipients.Count(), NUM_SMS_RECIPIENTS);
                    for (int i = 0; i < numSMSRec; i++)
                    {
                        if (xmlSchema.Smss[0].Sms_Recipients[i].Recipient != null)
                        {
                            var thisSMSRec = SMSRecipients[i];
                            var thisRec = xmlSchema.Smss[0].Sms_Recipients[i].Recipient;
                            if (thisRec.Name != null)
                            {
                                // A name or message that fails the character check is skipped
                                // without any progress warning.
                                if (DXMConfigUtilities.LegalCharacters(thisRec.Name.Trim(), DXMConfigUtilities.CharactersToCheck.Standard))
                                {
                                    thisSMSRec.Name = thisRec.Name;
                                }
                            }
                            if (thisRec.Phone != null)
                            {
                                if (DXMConfigUtilities.IntegerNumericsOnly(thisRec.Phone.Trim()))
                                {
                                    thisSMSRec.SMSPhone = thisRec.Phone;
                                }
                            }
                            var message = xmlSchema.Smss[0].Sms_Recipients[i].Message;
                            if (message != null)
                            {
                                if (DXMConfigUtilities.LegalCharacters(message, DXMConfigUtilities.CharactersToCheck.Standard))
                                {
                                    thisSMSRec.SMSMessage = message;
                                }
                            }
                        }
                    }
                }
            }

            //***************LOAD FIREWALL******************
            if (xmlSchema.Fwalls.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing firewall rules");
                if (xmlSchema.Fwalls[0].Config != null)
                {
                    AddToAppWatcherAction?.Report("Parsing firewall rules");
                    if (xmlSchema.Fwalls[0].Config.Debug != null)
                        DeviceFirewall.Debug = (int)xmlSchema.Fwalls[0].Config.Debug;
                    if (xmlSchema.Fwalls[0].Config.Disable != null)
                        DeviceFirewall.Disable = (int)xmlSchema.Fwalls[0].Config.Disable;
                }
                if (xmlSchema.Fwalls[0].Phones != null)
                {
                    // Each phone entry is built from the file and kept only when InUse is true.
                    foreach (ConfigurationElmR2.FwallElm.PhoneElm phoneInfo in xmlSchema.Fwalls[0].Phones.Take(Firewall.NUM_FIREWALL_ENTRIES))
                    {
                        var thisPhone = new FireWallPhoneNumber();
                        if (phoneInfo.Num != null)
                        {
                            thisPhone.PhoneNumber = phoneInfo.Num;
                        }
                        if (phoneInfo.Flags != null)
                        {
                            thisPhone.Flags = (int)phoneInfo.Flags;
                        }

                        if (thisPhone.InUse)
                        {
                            DeviceFirewall.PhoneNumbers.Add(thisPhone);
                        }
                    }
                }
                if (xmlSchema.Fwalls[0].Addrs != null)
                {
                    foreach (ConfigurationElmR2.FwallElm.AddrElm addrInfo in xmlSchema.Fwalls[0].Addrs.Take(Firewall.NUM_FIREWALL_ENTRIES))
                    {
                        var thisAddr = new FireWallEmailAddress();
                        if (addrInfo.Addr != null)
                        {
                            thisAddr.Email = addrInfo.Addr;
                        }
                        if (addrInfo.Flags != null)
                        {
                            thisAddr.Flags = (int)addrInfo.Flags;
                        }

                        if (thisAddr.InUse)
                        {
                            DeviceFirewall.Emails.Add(thisAddr);
                        }
                    }
                }
                if (xmlSchema.Fwalls[0].Ips != null)
                {
                    foreach (ConfigurationElmR2.FwallElm.IpElm ipInfo in xmlSchema.Fwalls[0].Ips.Take(Firewall.NUM_FIREWALL_ENTRIES))
                    {
                        var thisIP = new FireWallIPAddress();
                        IPAddress ipout = new IPAddress(0);
                        if (ipInfo.Addr != null)
                        {
                            if (IPAddress.TryParse(ipInfo.Addr, out ipout))
                            {
                                thisIP.Address = ipout;
                            }
                        }
                        if (ipInfo.Flags != null)
                        {
                            thisIP.Flags = (int)ipInfo.Flags;
                        }
                        if (thisIP.InUse)
                        {
                            DeviceFirewall.IPAddresses.Add(thisIP);
                        }
                    }
                }
            }

            //***************LOAD PROFINET INFO**********************
            if (xmlSchema.Profinets.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing profinet settings");
                if (xmlSchema.Profinets[0].Io != null)
                {
                    var profElement = xmlSchema.Profinets[0].Io;
                    if (profElement.En != null)
                        MainProfinet.Enabled = Convert.ToBoolean(profElement.En);
                    if (profElement.Flags != null)
                        MainProfinet.Flags = (int)profElement.Flags;
                }
            }

            //***************LOAD MQTT INFO**********************
            if (xmlSchema.Iots.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing MQTT settings");
                if (xmlSchema.Iots[0].Mqtt != null)
                {
                    var iotElement = xmlSchema.Iots[0].Mqtt;
                    if (iotElement.En != null)
                        MainMQTT.Mqtt.Enabled = (byte)iotElement.En;
                    if (iotElement.Vendor != null)
                        MainMQTT.Mqtt.Vendor = (ushort)iotElement.Vendor;
                    // Vendor is read before this check, so the push method reflects both En and
                    // Vendor from the file. Without an En attribute, Mqtt.Enabled keeps its
                    // cleared value.
                    if (MainMQTT.Mqtt.Enabled > 0)
                    {
                        if (MainMQTT.Mqtt.Vendor == 4)
                        {
                            _pushMethod = CloudPushMethod.MQTT_SparkplugB;
                        }
                        else  // assume AWS is the only other option
                        {
                            _pushMethod = CloudPushMethod.MQTT_AWS;
                        }
                    }
                    else
                    {
                        _pushMethod = CloudPushMethod.HTTP;
                    }
                    OnPropertyChanged(nameof(PushMethod));
                    OnPropertyChanged(nameof(PushMethodInt));



                    if (iotElement.Flags != null)
                        MainMQTT.Mqtt.Flags = (MQTT.MqttElement.MqttFlags)iotElement.Flags;
                    if (iotElement.Port != null)
                        MainMQTT.Mqtt.Port = (ushort)iotElement.Port;
                    if (iotElement.Debug != null)
                        MainMQTT.Mqtt.Debug = (byte)iotElement.Debug;
                    if (iotElement.Host != null)
                        MainMQTT.Mqtt.Host = iotElement.Host;
                    if (iotElement.Ping != null)
                        MainMQTT.Mqtt.Ping = (ushort)iotElement.Ping;
                    if (iotElement.Throttle != null)
                        MainMQTT.Mqtt.Throttle = (ushort)iotElement.Throttle;
                    if (iotElement.Id != null)
                        MainMQTT.Mqtt.ID = iotElement.Id;
                }

                if (xmlSchema.Iots[0].Pubs != null && xmlSchema.Iots[0].Pubs.Count > 0)
                {
                    MainMQTT.Pubs.Clear();
                    MQTT.PubElement tempPub;
                    int i = Math.Min(xmlSchema.Iots[0].Pubs.Count, MainMQTT.MAX_PUBS);

                    // emit api pub (last in list)
                    var pubIn = xmlSchema.Iots[0].Pubs.Last();
                    // Only the last entry can become the API publisher. When the file holds more
                    // than MAX_PUBS entries, i stays at MAX_PUBS, and Take already stops before
                    // that last entry.
                    if ((pubIn.Flags & (int)MQTT.PubElement.PubFlags.APIPublisher) == 1)  // emit api flag bit
                    {
                        if (xmlSchema.Iots[0].Pubs.Count <= MainMQTT.MAX_PUBS)
                            i--;

                        MainMQTT.IncludeApiPub = true;
                        if (pubIn.En != null)
                            MainMQTT.ApiPub.Enabled = (byte)pubIn.En;
                        if (pubIn.Flags != null)
                            MainMQTT.ApiPub.Flags = (MQTT.PubElement.PubFlags)pubIn.Flags;
                        if (pubIn.Group != null)
                        {
                            // A mask with several bits set adds up their positions, so mask 5
                            // (bits 0 and 2) becomes group 4.
                            MainMQTT.ApiPub.Group = 0;
                            uint tempVal = (uint)pubIn.Group;
                            for (int i2 = 0; i2 < 32; i2++)
                            {
                                if (((int)tempVal & (1 << i2)) > 0)
                                { MainMQTT.ApiPub.Group += (Convert.ToUInt32(i2) + 1); }
                            }
                        }
                        if (pubIn.Topic != null)
                            MainMQTT.ApiPub.Topic = pubIn.Topic;
                        if (pubIn.Timer != null)
                            MainMQTT.ApiPub.TimerString = pubIn.Timer;
                    }

                    foreach (ConfigurationElmR2.IotElm.PubElm pub in xmlSchema.Iots[0].Pubs.Take(i))
                    {
                        tempPub = new MQTT.PubElement();
                        if (pub.En != null)
                            tempPub.Enabled = (byte)pub.En;
                        if (pub.Flags != null)
                            tempPub.Flags = (MQTT.PubElement.PubFlags)pub.Flags;
                        if (pub.Group != null)
                        {
                            tempPub.Group = 0;
                            uint tempVal = (uint)pub.Group;
                            for (int i2 = 0; i2 < 32; i2++)
                            {
                                if (((int)tempVal & (1 << i2)) > 0)
                                { tempPub.Group += (Convert.ToUInt32(i2) + 1); }
                            }
                        }
                        if (pub.Topic != null)
                        {
                            // Sparkplug correction
                            // we only want to display the last part of the topic in the groups list
                            // we don't have knowledge of any groups (e.g. periodic, best effort, etc) that
                            // may have been on during config file creation, so we have to look for ones we know
                            string tempTopicStr = pub.Topic;

                            // get rid of spBv1.0/
                            string spPubTopicStrEnd = "/ss/" + MainMQTT.Mqtt.ID;
                            // Only a group-0 entry can set Mqtt.GroupID, and it does so only when
                            // the split leaves a single piece.
                            if (pub.Group == 0)
                            {
                                // checks for Edge Node data store topic
                                string[] topicVerySplit = tempTopicStr.Split(new string[] { "spBv1.0/", spPubTopicStrEnd }, StringSplitOptions.RemoveEmptyEntries);
                                if (topicVerySplit.Length == 1)  // there is a group name
                                {
                                    // set group name since that's the only place to store it
                                    MainMQTT.Mqtt.GroupID = topicVerySplit[0];
                                }
                                tempTopicStr = "Edge Node";
                            }
                            else
                            {
                                // The trailing slash in the second separator keeps the node ID off
                                // the topic, so spBv1.0/G1/ss/N1/temp splits into "G1" and "temp".
                                string[] topicVerySplit = tempTopicStr.Split(new string[] { "spBv1.0/", spPubTopicStrEnd + "/" }, StringSplitOptions.RemoveEmptyEntries);
                                if (topicVerySplit.Length == 2)  // there is a group name
                                {
                                    tempTopicStr = topicVerySplit[1];
                                }
                            }

                            // load them in
                            tempPub.Topic = tempTopicStr;
                        }
                        if (pub.Timer != null)
                            tempPub.TimerString = pub.Timer;
                        MainMQTT.Pubs.Add(tempPub);
                    }
                }
                if (xmlSchema.Iots[0].Subs != null)
                {
                    foreach (ConfigurationElmR2.IotElm.SubElm sub in xmlSchema.Iots[0].Subs.Take(MainMQTT.MAX_SUBS))
                    {
                        var tempSub = new MQTT.SubElement();
                        if (sub.En != null)
                            tempSub.Enabled = (byte)sub.En;
                        if (sub.Flags != null)
                            tempSub.Flags = (ushort)sub.Flags;
                        if (sub.Topic != null)
                            tempSub.Topic = sub.Topic;
                        MainMQTT.Subs.Add(tempSub);
                    }
                }
            }


            // Every path that completes returns true; only a null schema returns false.
            return true;
        }

        /// <summary>
        /// Resets every component in place and rebuilds the log defaults, keeping all object
        /// references. PushMethod is set after MainMQTT.Clear, so when coming from an MQTT method
        /// the setter then sets Mqtt.Enabled to 0; if the method is already HTTP, nothing further
        /// happens.
        /// </summary>
        public void Clear()
        {
            MainDeviceSync.Clear();
            foreach (var rec in EmailRecipients)
            {
                rec.Clear();
            }
            foreach (var rec in SMSRecipients)
            {
                rec.Clear();
            }
            MainHTTPPush.Clear();
            MainEmailServer.Clear();
            MainServerParams.Clear();
            // LogFileDefaults reuses the existing five LogFile objects, so handlers attached
            // through the change list and the DataLogs lists stay valid.
            LogFileDefaults();
            DeviceFirewall.Clear();
            MainUDPConsole.Clear();
            MainProfinet.Clear();
            MainMQTT.Clear();
            PushMethod = CloudPushMethod.HTTP;
            SwapEIPEndianness = false;
        }

        /// <summary>
        /// Reports the highest MinFirmwareVersion above 1.0.0 among the listed components, or 1.0.0
        /// if none is higher. Profinet and MQTT are not consulted, and the console counts only when
        /// it is in use or was present in a loaded file. For components needing 1.0.0, 2.1.0 and
        /// 1.5.0, the result is 2.1.0.
        /// </summary>
        public Version MinFirmwareVersion
        {
            get
            {
                Version tversion = new Version("1.0.0");
                Version retVal = tversion;
                var featureList = new List<IMinFirmwareVersion> { MainDeviceSync, MainHTTPPush, MainEmailServer,
                    MainServerParams, DeviceFirewall };
                featureList.AddRange(EmailRecipients);
                featureList.AddRange(SMSRecipients);
                featureList.AddRange(_logFiles);

                if (MainUDPConsole.InUse || MainUDPConsole.ConsoleElementPresent)
                {
                    featureList.Add(MainUDPConsole);
                }

                var versionHigherThanCorePackage = featureList.Where(x => x.MinFirmwareVersion > tversion);
                if (versionHigherThanCorePackage.ToList().Count == 0)
                {
                    retVal = tversion;
                }
                else
                {
                    var versionSortedFeatures = versionHigherThanCorePackage.ToList();
                    // The sort is ascending, so the last element holds the highest version.
                    versionSortedFeatures.Sort((x, y) =>
                    {
                        return x.MinFirmwareVersion.CompareTo(y.MinFirmwareVersion);
                    });
                    retVal = versionSortedFeatures.LastOrDefault().MinFirmwareVersion;
                }

                return retVal;
            }
        }
        /// <summary>
        /// Returns the reason given by the component that MinFirmwareVersion picks. When no
        /// component needs more than 1.0.0, it falls back to the first entry in the list, the
        /// device sync.
        /// </summary>
        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                Version tversion = new Version("1.0.0");
                FirmwareNotification.Reason retVal;
                var featureList = new List<IMinFirmwareVersion> { MainDeviceSync, MainHTTPPush, MainEmailServer,
                    MainServerParams, DeviceFirewall };
                featureList.AddRange(EmailRecipients);
                featureList.AddRange(SMSRecipients);
                featureList.AddRange(_logFiles);

                if (MainUDPConsole.InUse || MainUDPConsole.ConsoleElementPresent)
                {
                    featureList.Add(MainUDPConsole);
                }

                var versionHigherThanCorePackage = featureList.Where(x => x.MinFirmwareVersion > tversion);
                if (versionHigherThanCorePackage.ToList().Count == 0)
                {
                    retVal = featureList.FirstOrDefault().SourceOfConcern;
                }
                else
                {
                    var versionSortedFeatures = versionHigherThanCorePackage.ToList();
                    versionSortedFeatures.Sort((x, y) =>
                    {
                        return x.MinFirmwareVersion.CompareTo(y.MinFirmwareVersion);
                    });
                    retVal = versionSortedFeatures.LastOrDefault().SourceOfConcern;
                }
                return retVal;

            }
        }
        /// <summary>
        /// Returns the text of the component with the highest version requirement, or of the device
        /// sync when none exceeds 1.0.0, using the same selection as SourceOfConcern.
        /// </summary>
        public List<string> Verbiage
        {
            get
            {
                Version tversion = new Version("1.0.0");
                List<string> retVal;
                var featureList = new List<IMinFirmwareVersion> { MainDeviceSync, MainHTTPPush, MainEmailServer,
                    MainServerParams, DeviceFirewall };
                featureList.AddRange(EmailRecipients);
                featureList.AddRange(SMSRecipients);
                featureList.AddRange(_logFiles);

                if (MainUDPConsole.InUse || MainUDPConsole.ConsoleElementPresent)
                {
                    featureList.Add(MainUDPConsole);
                }

                var versionHigherThanCorePackage = featureList.Where(x => x.MinFirmwareVersion > tversion);
                if (versionHigherThanCorePackage.ToList().Count == 0)
                {
                    retVal = featureList.FirstOrDefault().Verbiage;
                }
                else
                {
                    var versionSortedFeatures = versionHigherThanCorePackage.ToList();
                    versionSortedFeatures.Sort((x, y) =>
                    {
                        return x.MinFirmwareVersion.CompareTo(y.MinFirmwareVersion);
                    });
                    retVal = versionSortedFeatures.LastOrDefault().Verbiage;
                }
                return retVal;
            }
        }
        /// <summary>
        /// Starts from every DXMPrefix value. If any component supports fewer prefixes than that,
        /// it returns the shortest such list instead: with four prefixes in all and components
        /// allowing three and two, the two-prefix list is returned. It picks one list rather than
        /// intersecting them, and on a tie OrderBy keeps the component that comes earliest.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> retVal = new List<FirmwareNotification.DXMPrefix>();
                List<FirmwareNotification.DXMPrefix> compatibilityOut = new List<FirmwareNotification.DXMPrefix>();
                compatibilityOut.AddRange((FirmwareNotification.DXMPrefix[])System.Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                //Get a list based on features
                var featureList = new List<IMinFirmwareVersion> { MainDeviceSync, MainHTTPPush, MainEmailServer,
                    MainServerParams, DeviceFirewall };
                featureList.AddRange(EmailRecipients);
                featureList.AddRange(SMSRecipients);
                featureList.AddRange(_logFiles);

                if (MainUDPConsole.InUse || MainUDPConsole.ConsoleElementPresent)
                {
                    featureList.Add(MainUDPConsole);
                }

                var restrictedFeatures = featureList.Where(x => x.FWPartNumberCompatibility.Count < compatibilityOut.Count);
                var incompatibilities = from x in restrictedFeatures
                                        select x.FWPartNumberCompatibility;

                retVal = compatibilityOut;

                if (incompatibilities != null)
                {
                    if (incompatibilities.ToList().Count > 0)
                    {
                        //Get smallest list
                        var sortedIncompatibilities = incompatibilities.ToList().OrderBy(coll => coll.Count);
                        if (sortedIncompatibilities != null)
                        {
                            if (sortedIncompatibilities.ToList().Count > 0)
                            {
                                retVal = sortedIncompatibilities.First();
                            }
                        }
                    }
                }

                return retVal;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling member's name, so property setters can call
        /// it with no argument.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public static event System.EventHandler<System.ComponentModel.PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// Raised with a null sender for static properties such as SupportsNotifications, since no
        /// instance is involved.
        /// </summary>
        public static void OnStaticPropertyChanged(string propertyName)
        {
            StaticPropertyChanged?.Invoke(null, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
