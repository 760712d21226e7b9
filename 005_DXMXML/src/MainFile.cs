using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Linq;

using LiquidXmlObjects.NGGatewayConfigSchema;
using LiquidXmlObjects.NGGatewayConfigSchema.Ns;
using LiquidXmlObjects.NGGatewayConfigSchemaR2;
using LiquidTechnologies.XmlObjects;

namespace DXMXML
{
    public class MainFile : INotifyPropertyChanged, IFileChanged
    {
        private const string RootElement = "configuration";

        private string currentSaveFile;
        public string CurrentSaveFile
        {
            get => currentSaveFile;
            private set
            {
                currentSaveFile = value;
                OnPropertyChanged(nameof(CurrentSaveFile));
            }
        }
        private string scheduleElementSaveFile;

        public HashSet<FirmwareNotification.DXMPrefix> CellOnlyDeviceModels { get; private set; }
        public HashSet<FirmwareNotification.DXMPrefix> EthernetOnlyDeviceModels { get; private set; }
        public HashSet<FirmwareNotification.DXMPrefix> SMSSupportedDeviceModels { get; private set; }
        public HashSet<FirmwareNotification.DXMPrefix> LoggingSupportedDeviceModels { get; private set; }

        public MainFile(ActionRuleConfig? actionRulecfg = null, RTUMapConfig? rtuMapcfg = null, ScheduleConfig? schedCfg = null, IProgress<string>? progress = null)
        {
            //We set this as empty currently because the XML serializer fails if set to null
            CurrentSaveFile = string.Empty;
            ScheduleElementSaveFile = string.Empty;
            this.FileInfo = new FileInfo("WLConfig.xml", null, FirmwareNotification.DXMPrefix.DXM100);
            this.RegisterFile = new RegisterFile(progress, false);
            // These limits of 250 per rule kind apply only when the caller passes no config. The
            // same config is kept to build the temporary action rule file used in load checks.
            this.defaultActionRuleConfig = actionRulecfg ?? new ActionRuleConfig() { MaxConstant = 250, MaxMathLogic = 250, MaxControlRules = 250, MaxPropagate = 250, MaxThreshold = 250, MaxTrackers = 250, MaxTrendRules = 250, MaxDecoderRules = 250, MaxDelayRules = 250, MaxScalerRules = 250 };
            this.ActionRuleFile = new ActionRuleFile(defaultActionRuleConfig, progress, false);
            this.defaultRTUMapConfig = rtuMapcfg ?? new RTUMapConfig() { MaxJ1939ReadCount = 250, MaxJ1939WriteCount = 250, MaxReadCount = 250, MaxWritecount = 250 };
            this.RTUMapFile = new RTUMapFile(defaultRTUMapConfig, progress);
            var c = schedCfg ?? new ScheduleConfig() { MaxOneTimeEvents = 20, MaxWeeklyEvents = 20 };

            //Hook up circular dependencies in custom register data type functionality
            XMLUtilities.RegisterInRangeDelegate = this.RegisterFile.InRange;
            ActionRuleFile.RegFile = RegisterFile;
            RTUMapFile.RegFile = RegisterFile;
            LocalRegisterPresenter.NonVolatileDelegate = this.RegisterFile.IsNonVolatile;
            LocalRegisterPresenter.SupportsValueTypeOptionsDelegate = this.RegisterFile.SupportsValueTypeOptions;
            LogFile.RegFile = RegisterFile;
            EventBase.RegFile = RegisterFile;

            //Create Sub Files
            this.ScheduleFile = new ScheduleFile(c.MaxWeeklyEvents, c.MaxOneTimeEvents, progress); 
            //ConfigurationManager must be created before ExternalCommsFile, as ExternalCommsFile has
            //a module that uses it (CellModule)
            this.ConfigurationManager = new ConfigurationManager(this.RTUMapFile.UpdateMinimumPollTime, progress);
            this.ExternalCommsFile = new ExternalCommsFile(progress);

            // Hook up cricular dependencies in RTU poll rate
            RTUBase.GetMinimumPollRate = this.ConfigurationManager.GetMinimumPollTime;
            RTUBase.MaxPollInterval = 10000;

            //hook up circular dependency in thresholds
            ThresholdPresenter.EmailRecipients = ExternalCommsFile.EmailRecipients;
            ThresholdPresenter.SMSRecipients = ExternalCommsFile.SMSRecipients;

            //register file changed handling
            Notes = string.Empty;
            // Assigned to the field, not the property, so the setter's compatibility check, Clear
            // and network defaults do not run during construction.
            currentDeviceType = FirmwareNotification.DXMPrefix.Unknown;
            IsChanged = FileStatus.Unchanged;
            // Tracking starts only after every sub-file exists and IsChanged is reset, so
            // construction never flags the file as changed.
            SetFileChanged(FileChangedHandler);

            //some models do not support the full DXM suite of features
            LoggingSupportedDeviceModels = new HashSet<FirmwareNotification.DXMPrefix> 
            { 
                FirmwareNotification.DXMPrefix.DXM100, 
                FirmwareNotification.DXMPrefix.DXM1000, 
                FirmwareNotification.DXMPrefix.DXM100A1,
                FirmwareNotification.DXMPrefix.DXM1200, 
                FirmwareNotification.DXMPrefix.DXM1200B2, 
                FirmwareNotification.DXMPrefix.DXM1200X2, 
                FirmwareNotification.DXMPrefix.DXM150, 
                FirmwareNotification.DXMPrefix.DXM1500, 
                FirmwareNotification.DXMPrefix.DXM700, 
                FirmwareNotification.DXMPrefix.DXMR904K, 
                FirmwareNotification.DXMPrefix.DXMR90x, 
                FirmwareNotification.DXMPrefix.DXMR1108K, 
                FirmwareNotification.DXMPrefix.R70ER 
            };

            CellOnlyDeviceModels = new HashSet<FirmwareNotification.DXMPrefix>
            {
                FirmwareNotification.DXMPrefix.DXM100A1
            };

            EthernetOnlyDeviceModels = new HashSet<FirmwareNotification.DXMPrefix>
            {
                FirmwareNotification.DXMPrefix.R70ER,
                FirmwareNotification.DXMPrefix.DXMR904K,
                FirmwareNotification.DXMPrefix.DXMR90x,
                FirmwareNotification.DXMPrefix.DXMR1108K
            };

            SMSSupportedDeviceModels = new HashSet<FirmwareNotification.DXMPrefix>
            {
                FirmwareNotification.DXMPrefix.DXM100,
                FirmwareNotification.DXMPrefix.DXM100A1,
                FirmwareNotification.DXMPrefix.DXM150
            };
        }

        public FirmwareNotification.DXMPrefix CurrentDeviceType 
        {
            get => currentDeviceType;
            set
            {
                if (value != currentDeviceType)
                {
                    // Compatibility is judged from the old model to the new one. A compatible
                    // change keeps the registers and only swaps their default information.
                    if (CompatibilityCheck.IsCompatible(this, CurrentDeviceType, value))
                    {
                        //The model change is compatible, we can retain our current registers while updating
                        //the information used to manage default values of registers
                        RegisterFile.ChangeRegisterFile(value, true);
                    }
                    else
                    {
                        // Clear runs while currentDeviceType still holds the old model, so its
                        // network defaults for the R-series models follow the old model. The block
                        // further down applies them for the new one.
                        Clear();
                        //make register file defaults for new device
                        RegisterFile.ChangeRegisterFile(value, false);
                    }

                    //Some models only support cell comms
                    if (CellOnlyDeviceModels.Contains(value))
                    {
                        ExternalCommsFile.MainHTTPPush.EnabledPT = HTTPPush.PushType.Cell;
                        // The cell push interval is the module's minimum, rounded to whole minutes
                        // and never below 15. An option of 5 minutes gives 15 and one of 40 gives
                        // 40. Convert.ToInt32 rounds halves to even, so 22.5 minutes gives 22.
                        HTTPPush.MinCellPushInterval = new TimeSpan(0, Math.Max(15, Convert.ToInt32(ExternalCommsFile.MainServerParams.CellModuleOptions[ExternalCommsFile.MainServerParams.CellModuleName].Item4.TotalMinutes)), 0);

                    }
                    else
                    {
                        HTTPPush.MinCellPushInterval = ExternalCommsFile.MainServerParams.CellModuleOptions[ExternalCommsFile.MainServerParams.CellModuleName].Item4;
                    }

                    //Some models only support ethernet comms
                    if (EthernetOnlyDeviceModels.Contains(value))
                    {
                        ExternalCommsFile.MainHTTPPush.EnabledPT = HTTPPush.PushType.Ethernet;
                    }

                    ConfigurationManager.CurrentDeviceType = value;
                    RTUMapFile.CurrentDeviceType = value;
                    // Updated last, so every step above that reads CurrentDeviceType still sees
                    // the previous model.
                    currentDeviceType = value;
                }

                // From here on the code runs on every assignment, even when the model is
                // unchanged. Assigning the same model again reapplies port options, backbone
                // options and network defaults.
                if (CompatibilityCheck.UsesRTUBus(value))
                {
                    RTUBase.UARTPortOptions = ConfigurationManager.AllUARTBuses.Where(x => CompatibilityCheck.SupportsRTUPort(value, x.Port)).Select(x => x.Port).ToList();
                    RTUBase.UARTPortDescriptions = CompatibilityCheck.RTUBusPortsByDevice[value].Values.ToList();
                    // With no allowed ports, the maps keep their ports. Otherwise any read or
                    // write map on a port outside the list is moved to the first allowed port.
                    if (RTUBase.UARTPortOptions.Count > 0)
                    {
                        //check for existing RTUMaps with a UART port number that are greater than the product version
                        foreach (RTURead map in RTUMapFile.ReadMaps)
                        {
                            if (!RTUBase.UARTPortOptions.Contains(map.Port))
                            {
                                map.Port = RTUBase.UARTPortOptions[0];
                            }
                        }
                        foreach (RTUWrite map in RTUMapFile.WriteMaps)
                        {
                            if (!RTUBase.UARTPortOptions.Contains(map.Port))
                            {
                                map.Port = RTUBase.UARTPortOptions[0];
                            }
                        }
                    }
                }
                else
                {
                    RTUBase.UARTPortOptions = new List<ushort>();
                    RTUBase.UARTPortDescriptions = new List<string>();
                }
                
                // These are the same four models as EthernetOnlyDeviceModels. Profinet, the
                // default IP address, DHCP and the UDP console are overwritten each time one of
                // them is assigned, including an unchanged one.
                if (value == FirmwareNotification.DXMPrefix.R70ER || value == FirmwareNotification.DXMPrefix.DXMR904K || value == FirmwareNotification.DXMPrefix.DXMR90x || value == FirmwareNotification.DXMPrefix.DXMR1108K)
                {
                    ExternalCommsFile.MainProfinet.Enabled = false;
                    ExternalCommsFile.MainServerParams.DefAddrIPAddress = new IPAddress(new byte[] { 192, 168, 0, 1 });
                    ExternalCommsFile.MainServerParams.DHCP = 0;
                    ExternalCommsFile.MainUDPConsole.UDPConsoleEnabled = true;
                }

                if (value == FirmwareNotification.DXMPrefix.R70ER)
                {
                    // The R70ER list leaves out Modbus; each remaining name keeps the same number
                    // in both lists.
                    ExternalCommsFile.MainServerParams.WirelessBackboneOptions = new Dictionary<string, int>() { { "None", 0 }, { "Ethernet", 2 } };
                }
                else
                {
                    ExternalCommsFile.MainServerParams.WirelessBackboneOptions = new Dictionary<string, int>() { { "None", 0 }, { "Modbus", 1 }, { "Ethernet", 2 } };
                }

                //some models do not support the full DXM suite of features
                UpdateLoggingSupport(value);
                UpdateSMSSupport(value);
            }
        }

        public static int MAX_NAME_LENGTH => 30;

        public bool LoadingXML { get; private set; } = false;

        public FileInfo FileInfo { get; private set; }
        public ActionRuleFile ActionRuleFile { get; private set; }
        /// <summary>
        /// RegisterFile and FileInfo are the only sub-files replaced after construction. The others
        /// keep their instances, so references to them taken in the constructor stay valid.
        /// </summary>
        public RegisterFile RegisterFile { get; private set; }
        public ConfigurationManager ConfigurationManager { get; private set; }
        public ExternalCommsFile ExternalCommsFile { get; }
        public RTUMapFile RTUMapFile { get; private set; }
        public ScheduleFile ScheduleFile { get; private set; }

        public FileStatus IsChanged { get; private set; }
        /// <summary>
        /// Reflects the schedule file's own status, separately from IsChanged.
        /// </summary>
        public FileStatus SchedulerIsChanged { get => ScheduleFile.IsChanged; }

        public string ScheduleElementSaveFile
        {
            get => scheduleElementSaveFile;
            private set
            {
                scheduleElementSaveFile = value;
                OnPropertyChanged(nameof(ScheduleElementSaveFile));
            }
        }

        private string _Notes;
        public string Notes 
        { 
            get => _Notes;
            set 
            {
                if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Notes))
                {
                    _Notes = value;
                }
            // The change notifications, and with them the file-changed signal, are raised even
            // when the value was rejected and Notes kept its old text.
            OnPropertyChanged(nameof(Notes));
            OnPropertyChanged(nameof(NotesConfigName));
            OnPropertyChanged(nameof(NotesConfigDescription));
            } 
        }

        public string NotesConfigName
        {
            get => (Notes ?? "").Split(new[] { "\r\n", "\n" }, 2, StringSplitOptions.None).FirstOrDefault() ?? "";
            set
            {
                // Line breaks are stripped so the name stays on the first line; "A\r\nB" becomes
                // "AB".
                var newConfigName = value.Replace("\r", "").Replace("\n", "");
                if(!string.IsNullOrWhiteSpace(NotesConfigName))
                {
                    Notes = newConfigName + _Notes.Substring(NotesConfigName.Length);
                }
                else
                {
                    //if the first thing in the notes is a new line, don't add a new line in between.
                    if (!string.IsNullOrWhiteSpace(_Notes) && new[] { '\r', '\n' }.Contains(_Notes.First()))
                    {
                        Notes = newConfigName + _Notes;
                    }
                    else
                    {
                        // Reached only when the first line is blank. The name goes before the
                        // existing text, with a line break between them.
                        Notes = newConfigName + "\n" + _Notes;
                    }
                }

            }
        }

        public string NotesConfigDescription
        {
            // Everything after the first line break, including further line breaks, counts as the
            // description.
            get => (Notes ?? "").Split(new[] { "\r\n", "\n" }, 2, StringSplitOptions.None).Skip(1).FirstOrDefault() ?? "";
            set
            {
                if (!string.IsNullOrWhiteSpace(NotesConfigDescription))
                {
                    Notes = _Notes.Substring(0, _Notes.Length - NotesConfigDescription.Length) + value;
                }
                else
                {
                    //if the last thing in the notes is a new line, don't add a new line in between.
                    if (!string.IsNullOrWhiteSpace(_Notes) && new[] { '\r', '\n' }.Contains(_Notes.Last()))
                    {
                        Notes = _Notes + value;
                    }
                    else
                    {

                        // For example, Notes "Pump" with the description "Tank level" becomes
                        // "Pump\nTank level".
                        Notes = _Notes + "\n" + value;
                    }
                }
            }
        }

        /// <summary>
        /// A new list is built on each access, in this order.
        /// </summary>
        public List<IMinFirmwareVersion> MinFirmwareCollection => new List<IMinFirmwareVersion>
        { ActionRuleFile, ConfigurationManager, ExternalCommsFile, RegisterFile, RTUMapFile, ScheduleFile };

        public void ClearCurrentSaveFile()
        {
            CurrentSaveFile = "";
        }

        ///<summary>
        ///This method tries to locate a Solution attribute in WLConfig.xml
        ///and returns it's value or an empty string if it is not found.
        ///</summary>
        public string GetFileSolutionAttribute(string pathAndFileName)
        {
            var solutionAttribute = "";

            // Exceptions from reading or parsing the file reach the caller. An absent
            // configuration element, or a missing or blank Solution attribute, gives "".
            var doc = XDocument.Load(pathAndFileName);
            if (doc.Root.Element(FileInfo.XMLRoot.RootElement) != null)
            {
                if (doc.Root.Element(FileInfo.XMLRoot.RootElement).HasElements)
                {
                    XElement infoElement = doc.Root.Element(FileInfo.XMLRoot.RootElement).Element(FileInfo.XMLRoot.InfoElement);
                    if (infoElement.Attribute(FileInfo.XMLRoot.XMLInfo.Solution) != null && !(string.IsNullOrWhiteSpace(infoElement.Attribute(FileInfo.XMLRoot.XMLInfo.Solution).Value)))
                    {
                        solutionAttribute = infoElement.Attribute(FileInfo.XMLRoot.XMLInfo.Solution).Value;
                    }
                }
            }
            return solutionAttribute;
        }

        public XMLSaveLoadResult LoadXML(string pathandfilename, ref List<string> deprecatedFeaturesRemoved, IProgress<string>? prog = null, bool IsScheduleUpdateFile = false, XDocument? configDoc = null, string? configString = null, List<Tuple<string, int>>? inputAbstractions = null, List<Tuple<string, int>>? outputAbstractions = null, int? storageAbstractionCount = null)
        {
            string xmlDeviceModelName;
            // This overload discards the model name read from the file.
            return LoadXML(pathandfilename, out xmlDeviceModelName, ref deprecatedFeaturesRemoved, prog, IsScheduleUpdateFile, configDoc, configString, inputAbstractions, outputAbstractions, storageAbstractionCount);
        }

        public XMLSaveLoadResult LoadXML(string pathandfilename, out string xmlDeviceModelName, ref List<string> deprecatedFeaturesRemoved, IProgress<string>? prog = null, bool IsScheduleUpdateFile = false, XDocument? configDoc = null, string? configString = null, List<Tuple<string, int>>? inputAbstractions = null, List<Tuple<string, int>>? outputAbstractions = null, int? storageAbstractionCount = null)
        {
            // Every exit path below sets this back to false.
            LoadingXML = true;
            XMLSaveLoadResult loadResult = XMLSaveLoadResult.Fail;
            FirmwareNotification.DXMPrefix xmlDeviceModelEnum = FirmwareNotification.DXMPrefix.Unknown;
            xmlDeviceModelName = xmlDeviceModelEnum.ToString();

            //unfire file changed events for the duration of the load
            SetFileChanged(null);

            try
            {
                // Schedule-only loads skip schema validation and deprecated-feature removal.
                if (!IsScheduleUpdateFile)
                {
                    //Try the newer file spec first
                    xmlSchema = new ConfigurationElm();
                    xmlSchemaLoadErrors = new List<string>();
                    var xsdValidator = new NGGatewayConfigSchemaValidator();

                    var savedErrors = new List<string>();
                    // When configString is given, it is validated and loaded instead of the file.
                    // pathandfilename is then used only in messages and as the recorded save path.
                    if (configString != null)
                    {
                        using StringReader reader = new StringReader(configString);
                        xsdValidator.Validate(reader, LoadXMLValidationHandler);
                    }
                    else
                    {
                        xsdValidator.Validate(pathandfilename, LoadXMLValidationHandler);
                    }

                    if (xmlSchemaLoadErrors.Count == 0)
                    {
                        loadResult = LoadNewConfig(pathandfilename, out xmlDeviceModelName, prog, configString, inputAbstractions, outputAbstractions, storageAbstractionCount);
                    }
                    else
                    {
                        //merge existing errors with newly created ones.
                        foreach (var err in xmlSchemaLoadErrors)
                        {
                            savedErrors.Add(err);
                        }
                        // Cleared so the older schema is judged only on its own errors.
                        xmlSchemaLoadErrors = new List<string>();

                        //Try the older file spec as a last ditch effort
                        var xsdValidatorOld = new NGGatewayConfigSchemaR2Validator();
                        if (configString != null)
                        {
                            using StringReader reader = new StringReader(configString);
                            xsdValidatorOld.Validate(reader, LoadXMLValidationHandler);
                        }
                        else
                        {
                            xsdValidatorOld.Validate(pathandfilename, LoadXMLValidationHandler);
                        }
                        
                        if (xmlSchemaLoadErrors.Count == 0)
                        {
                            loadResult = LoadOldConfig(pathandfilename, out xmlDeviceModelName, prog, configString);
                        }
                        else
                        {
                            //unable to read this file.
                            if (prog != null)
                            {
                                // Only the errors from the newer schema are reported; those from
                                // the older schema pass are discarded.
                                prog.Report("Unable to load configuration file. Errors identified are as follows:");
                                foreach (var err in savedErrors)
                                {
                                    prog.Report(err);
                                }
                            }
                            LoadingXML = false;
                            return XMLSaveLoadResult.Fail_MalformedXML;
                        }
                    }

                    // Runs after either schema version has been loaded into the live objects.
                    CompatibilityCheck.RemoveDeprecatedFeatures(this, out deprecatedFeaturesRemoved);
                }
                else
                {
                    loadResult = LoadScheduleFile(pathandfilename, prog, configDoc);
                }
            }
            catch (Exception e)
            {
                string s = "Error opening config file." + Environment.NewLine + e.Message;
                if (prog != null)
                {
                    prog.Report(s);
                }
                if (prog != null)
                {
                    prog.Report(String.Format("Unable to load {0}", Path.GetFileName(pathandfilename)));
                }
                // Any exception here is reported as malformed XML, whatever its cause.
                loadResult = XMLSaveLoadResult.Fail_MalformedXML;
            }

            // Only the exact Success result links data stores. An older-format load
            // (Success_OldConfigFormat) never does, while a successful schedule-only load does.
            if (loadResult == XMLSaveLoadResult.Success)
            {
                UpdateDataStoresBasedOnRegisters();
            }
            // The file is marked unchanged whatever the result. Tracking is attached only after
            // this, so property changes made while loading never flag the file.
            IsChanged = FileStatus.Unchanged;
            //refire file changed events now that the load is done.
            SetFileChanged(FileChangedHandler);
            LoadingXML = false;
            return loadResult;
        }

        private XMLSaveLoadResult LoadNewConfig(string pathandfilename, out string xmlDeviceModelName, IProgress<string>? prog = null, string? configString = null, List<Tuple<string, int>>? inputAbstractions = null, List<Tuple<string, int>>? outputAbstractions = null, int? storageAbstractionCount = null)
        {
            var loadResult = XMLSaveLoadResult.Fail;
            FirmwareNotification.DXMPrefix xmlDeviceModelEnum = FirmwareNotification.DXMPrefix.Unknown;
            xmlDeviceModelName = xmlDeviceModelEnum.ToString();

            try
            {
                var serializer = new LxSerializer<ConfigurationElm>(typeof(ConfigurationElm).Assembly);
                if (configString != null)
                {
                    using StringReader reader = new StringReader(configString);
                    xmlSchema = serializer.Deserialize(reader);
                }
                else
                {
                    if (prog != null)
                    {
                        prog.Report("Attempting to open config file");
                    }
                    xmlSchema = serializer.Deserialize(pathandfilename);
                }

                //File info conveys device type
                var loaded_fileInfo = new FileInfo("WLConfig.xml", null, FirmwareNotification.DXMPrefix.DXM100);
                loaded_fileInfo.LoadElementsFromNewSchema(xmlSchema, prog);
                xmlDeviceModelEnum = loaded_fileInfo.Device;
                // The compatibility check on temporary objects runs only when the file's model
                // differs from the current one. A file with a matching model loads directly.
                if (xmlDeviceModelEnum != CurrentDeviceType)
                {
                    if (xmlDeviceModelEnum == FirmwareNotification.DXMPrefix.Unknown)
                    {
                        // A file with no recognised model is treated as DXM100, both for the check
                        // below and for the register defaults chosen at the ChangeRegisterFile
                        // call further down.
                        xmlDeviceModelEnum = FirmwareNotification.DXMPrefix.DXM100;
                    }
                    xmlDeviceModelName = xmlDeviceModelEnum.ToString();
                    //Create temporary file objects with the current config filetype, load the configuration element relevant to that file, and then check for compatibility issues
                    var loaded_registerFile = new RegisterFile(null, true);
                    loaded_registerFile.ChangeRegisterFile(xmlDeviceModelEnum, false);
                    loaded_registerFile.LoadElementsFromNewSchema(xmlSchema);

                    var loaded_configManager = new ConfigurationManager(this.RTUMapFile.UpdateMinimumPollTime);
                    loaded_configManager.CurrentDeviceType = xmlDeviceModelEnum;
                    loaded_configManager.LoadElementsFromNewSchema(xmlSchema);

                    // The temporary schedule file always uses limits of 20 weekly and 20 one-time
                    // events, not the limits given to the constructor.
                    var loaded_schedCfg = new ScheduleConfig() { MaxOneTimeEvents = 20, MaxWeeklyEvents = 20 };
                    var loaded_scheduleFile = new ScheduleFile(loaded_schedCfg.MaxWeeklyEvents, loaded_schedCfg.MaxOneTimeEvents);

                    //EventBase uses a static reference to the register file from the most recently loaded configuration, force it to the current file here
                    EventBase.RegFile = loaded_registerFile;
                    loaded_scheduleFile.LoadElementsFromNewSchema(xmlSchema);

                    var loaded_actionRuleFile = new ActionRuleFile(defaultActionRuleConfig, null, true);
                    loaded_actionRuleFile.RegFile = loaded_registerFile;
                    loaded_actionRuleFile.LoadElementsFromNewSchema(xmlSchema);

                    var loaded_rtuMapFile = new RTUMapFile(defaultRTUMapConfig);
                    loaded_rtuMapFile.RegFile = loaded_registerFile;
                    loaded_rtuMapFile.CurrentDeviceType = xmlDeviceModelEnum;
                    loaded_rtuMapFile.LoadElementsFromNewSchema(xmlSchema);

                    var loaded_externalCommsFile = new ExternalCommsFile();
                    loaded_externalCommsFile.LoadElementsFromNewSchema(xmlSchema);

                    if (!CompatibilityCheck.IsCompatible(loaded_registerFile, loaded_actionRuleFile, loaded_rtuMapFile, loaded_configManager,
                    loaded_scheduleFile, loaded_externalCommsFile, xmlDeviceModelEnum, CurrentDeviceType))
                    {
                        EventBase.RegFile = this.RegisterFile;
                        return XMLSaveLoadResult.Fail_DeviceModelMismatch;
                    }
                }

                //A file loaded while this one is active, or a blank config file is loaded. Clear() alters some DeviceType variables,
                //causing odd load behavior while loading a file with a different firmware version
                Clear();

                //We load these success/failure checks silently here because removing the compatible features occurs in the calling function
                //Loaded file is either the current Device Type, or compatible with it
                this.FileInfo = new FileInfo("WLConfig.xml", null, FirmwareNotification.DXMPrefix.DXM100);
                this.FileInfo.LoadElementsFromNewSchema(xmlSchema, prog);
                Notes = this.FileInfo.Notes;

                // The live RegisterFile is replaced with a new instance here. Every holder of the
                // old instance must be pointed at the new one before anything that uses it loads:
                // the range check and presenter delegates, LogFile, EventBase, and the RegFile of
                // the action rule and RTU map files below.
                this.RegisterFile = new RegisterFile(prog, false);
                //This MUST stay when LoadElementsFromNewSchema is called, so the RegisterFile is loaded to the correct default set of registers before loading values to registers
                this.RegisterFile.ChangeRegisterFile(xmlDeviceModelEnum, false, inputAbstractions, outputAbstractions, storageAbstractionCount); 
                this.RegisterFile.LoadElementsFromNewSchema(xmlSchema, prog);
                XMLUtilities.RegisterInRangeDelegate = this.RegisterFile.InRange;
                LocalRegisterPresenter.NonVolatileDelegate = this.RegisterFile.IsNonVolatile;
                LocalRegisterPresenter.SupportsValueTypeOptionsDelegate = this.RegisterFile.SupportsValueTypeOptions;
                LogFile.RegFile = this.RegisterFile;
                EventBase.RegFile = this.RegisterFile;
                this.ConfigurationManager.LoadElementsFromNewSchema(xmlSchema, prog);
                //EventBase uses a static reference to the register file from the most recently loaded configuration, force it to the current file here
                EventBase.RegFile = this.RegisterFile;
                this.ScheduleFile.LoadElementsFromNewSchema(xmlSchema, prog);
                this.ActionRuleFile.RegFile = this.RegisterFile;
                this.ActionRuleFile.LoadElementsFromNewSchema(xmlSchema, prog);
                // Assigned after the rules are loaded, so it refers to the freshly loaded
                // CopyRules.
                CascadePresenter.MainCollection = this.ActionRuleFile.CopyRules;
                this.RTUMapFile.RegFile = this.RegisterFile;
                // Set before loading so the maps are read against the file's model. A load never
                // changes CurrentDeviceType of this object; the caller learns the model through
                // xmlDeviceModelName.
                this.RTUMapFile.CurrentDeviceType = xmlDeviceModelEnum;
                this.RTUMapFile.LoadElementsFromNewSchema(xmlSchema, prog);

                HTTPPush.HTTPLog = this.ExternalCommsFile.HTTPLog; //Hook up circular reference here
                this.ExternalCommsFile.LoadElementsFromNewSchema(xmlSchema, prog);


                //Mark File Path as saved to
                this.CurrentSaveFile = pathandfilename;
                this.ScheduleElementSaveFile = string.Empty;
                loadResult = XMLSaveLoadResult.Success;
                if (prog != null)
                {
                    prog.Report(String.Format("Loaded {0}", Path.GetFileName(pathandfilename)));
                }
            }
            catch (Exception e)
            {
                string s = "Error opening config file." + Environment.NewLine + e.Message;
                if (prog != null)
                {
                    prog.Report(s);
                }
                if (prog != null)
                {
                    prog.Report(String.Format("Unable to load {0}", Path.GetFileName(pathandfilename)));
                }
                loadResult = XMLSaveLoadResult.Fail_MalformedXML;
            }
            return loadResult;
        }

        private XMLSaveLoadResult LoadOldConfig(string pathandfilename, out string xmlDeviceModelName, IProgress<string>? prog = null, string? configString = null)
        {
            var loadResult = XMLSaveLoadResult.Fail;
            // The older format path always reports DXM100 as the model and builds DXM100 register
            // defaults, whatever the file holds.
            xmlDeviceModelName = FirmwareNotification.DXMPrefix.DXM100.ToString();

            try
            {
                var serializer = new LxSerializer<LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm>(typeof(LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm).Assembly);
                LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm xmlSchema;
                if (configString != null)
                {
                    using StringReader reader = new StringReader(configString);
                    xmlSchema = serializer.Deserialize(reader);
                }
                else
                {
                    if (prog != null)
                    {
                        prog.Report("Attempting to open config file");
                    }
                    xmlSchema = serializer.Deserialize(pathandfilename);
                }
                // Clear runs after deserialization succeeds, so a file that fails to deserialize
                // leaves the current configuration as it was.
                Clear();

                this.FileInfo = new FileInfo("WLConfig.xml", null, FirmwareNotification.DXMPrefix.DXM100);
                this.FileInfo.LoadElementsFromOldSchema(xmlSchema, prog);
                Notes = this.FileInfo.Notes;

                this.RegisterFile = new RegisterFile(prog, false);
                //This MUST stay when LoadElementsFromOldSchema is called, so the RegisterFile is loaded to the correct default set of registers before loading values to registers
                this.RegisterFile.ChangeRegisterFile(FirmwareNotification.DXMPrefix.DXM100, false); 
                this.RegisterFile.LoadElementsFromOldSchema(xmlSchema, prog);
                XMLUtilities.RegisterInRangeDelegate = this.RegisterFile.InRange;
                LocalRegisterPresenter.NonVolatileDelegate = this.RegisterFile.IsNonVolatile;
                LocalRegisterPresenter.SupportsValueTypeOptionsDelegate = this.RegisterFile.SupportsValueTypeOptions;
                LogFile.RegFile = this.RegisterFile;
                EventBase.RegFile = this.RegisterFile;
                this.ConfigurationManager.LoadElementsFromOldSchema(xmlSchema, prog);
                this.ScheduleFile.LoadElementsFromOldSchema(xmlSchema, prog);
                this.ActionRuleFile.RegFile = this.RegisterFile;
                this.ActionRuleFile.LoadElementsFromOldSchema(xmlSchema, prog);
                CascadePresenter.MainCollection = this.ActionRuleFile.CopyRules;
                this.RTUMapFile.RegFile = this.RegisterFile;
                this.RTUMapFile.LoadElementsFromOldSchema(xmlSchema, prog);
                this.ExternalCommsFile.LoadElementsFromOldSchema(xmlSchema, prog);

                //Mark File Path as saved to
                this.CurrentSaveFile = pathandfilename;
                this.ScheduleElementSaveFile = string.Empty;
                loadResult = XMLSaveLoadResult.Success_OldConfigFormat;
                if (prog != null)
                {
                    prog.Report(String.Format("Loaded {0}", Path.GetFileName(pathandfilename)));
                }
            }
            catch (Exception e)
            {
                string s = "Error opening config file." + Environment.NewLine + e.Message;
                if (prog != null)
                {
                    prog.Report(s);
                }
                if (prog != null)
                {
                    prog.Report(String.Format("Unable to load {0}", Path.GetFileName(pathandfilename)));
                }
                loadResult = XMLSaveLoadResult.Fail_MalformedXML;
            }
            return loadResult;
        }

        private XMLSaveLoadResult LoadScheduleFile(string pathandfilename, IProgress<string>? prog = null, XDocument? configDoc = null)
        {
            var loadResult = XMLSaveLoadResult.Fail;

            try
            {
                if (configDoc == null && DXMConfigUtilities.LegalCharacters(Path.GetFileName(pathandfilename), DXMConfigUtilities.CharactersToCheck.FileName))
                {
                    //file name check ensures we aren't trying to inject scheds into a file from a path like 
                    //..\..\..\protected_files\important.xml or something similar. This is here to thwart an Excel saved Xml crash as well.
                    configDoc = XDocument.Load(pathandfilename);
                }
                else
                {
                    if (prog != null)
                    {
                        prog.Report("File could not be loaded due to invalid characters in the file name.");
                    }
                }
                if (configDoc != null)
                {
                    // A document with no scheduler elements counts as a failure and leaves
                    // ScheduleElementSaveFile unchanged.
                    if (ScheduleFile.ExtractScheduledElementsOnly(configDoc.Root) == 0)
                    {
                        if (prog != null)
                        {
                            prog.Report("Failed to locate any scheduler elements");
                        }
                    }
                    else
                    {
                        // A schedule-only load records only ScheduleElementSaveFile;
                        // CurrentSaveFile keeps the main file's path.
                        ScheduleElementSaveFile = pathandfilename;
                        if (prog != null)
                        {
                            prog.Report("Loaded scheduler elements");
                        }
                        loadResult = XMLSaveLoadResult.Success;
                    }
                }
            }
            catch (Exception e)
            {
                string s = "Error opening config file." + Environment.NewLine + e.Message;
                if (prog != null)
                {
                    prog.Report(s);
                }
                if (prog != null)
                {
                    prog.Report(String.Format("Unable to load {0}", Path.GetFileName(pathandfilename)));
                }
                loadResult = XMLSaveLoadResult.Fail_MalformedXML;
            }
            return loadResult;
        }

        private void LoadXMLValidationHandler(object sender, ValidationEventArgs e)
        {
            //Validation error, that will be discarded if the later schema version loads okay
            xmlSchemaLoadErrors.Add($"Error in file: {e.Exception.SourceUri} - nat line:{e.Exception.LineNumber} - {e.Severity}: {e.Message}");
        }

        public XMLSaveLoadResult SaveXML(string pathandfilename, Tuple<string, Version> appversion = null, IProgress<string>? prog = null, bool IsScheduleUpdateFile = false)
        {
            XMLSaveLoadResult saveResult = XMLSaveLoadResult.Fail;

            //unfire file changed events for the duration of the save
            SetFileChanged(null);

            try
            {
                if (prog != null)
                {
                    prog.Report(String.Format("Attempting to save {0}", Path.GetFileName(pathandfilename)));
                }
                if (!IsScheduleUpdateFile)
                {
                    // With JSON push or MQTT enabled, duplicate names among uploaded registers are
                    // renamed in the live register file before saving. The renaming stays after
                    // the save.
                    if (this.ExternalCommsFile.MainHTTPPush.VendorAsEnum == HTTPPush.PushFormat.JSON || this.ExternalCommsFile.MainMQTT.Mqtt.Enabled > 0)
                    {
                        this.ForceUniqueRegisterNames();
                    }

                    xmlSchema = new ConfigurationElm();

                    this.FileInfo.Notes = this.Notes;
                    this.FileInfo.Filename = Path.GetFileName(pathandfilename);
                    // Each save writes a new Guid.
                    this.FileInfo.Guid = Guid.NewGuid().ToString();
                    this.FileInfo.Device = this.CurrentDeviceType;
                    this.FileInfo.AddElementsToSchema(xmlSchema);

                    this.RegisterFile.AddElementsToSchema(xmlSchema, ExternalCommsFile.PushMethod);
                    this.ActionRuleFile.AddElementsToSchema(xmlSchema);
                    this.RTUMapFile.AddElementsToSchema(xmlSchema);
                    this.ScheduleFile.AddElementsToSchema(xmlSchema);
                    this.ConfigurationManager.AddElementsToSchema(xmlSchema);
                    this.ExternalCommsFile.AddElementsToSchema(xmlSchema);
                    // For some models this strips sections from the built element; the live
                    // objects are not changed.
                    xmlSchema = TruncateConfigurationContents(xmlSchema);

                    LxSerializer<ConfigurationElm> serializer = new LxSerializer<ConfigurationElm>();
                    //set output to utf-8 by not passing any special writer settings
                    serializer.Serialize(pathandfilename, xmlSchema);
                }
                else
                {
                    //make a new xml document
                    var xmlroot = new XElement(RootElement);

                    //serialize the scheduler
                    xmlroot.Add(this.ScheduleFile.XElementScheduledEventsOnly);

                    // Recorded before writing, so the path is kept even if the write below throws.
                    ScheduleElementSaveFile = pathandfilename;

                    //needs linq
                    XDocument config = new XDocument(xmlroot);

                    // Be sure to use encoding.ASCII in the StreamWriter so the encoding names get set correctly.
                    StreamWriter writer = new StreamWriter(pathandfilename, false, System.Text.Encoding.ASCII);
                    config.Save(writer);
                    writer.Flush();
                    writer.Close();
                }

                // Set here and again after the try block; both happen while tracking is detached.
                IsChanged = FileStatus.Unchanged;
                saveResult = XMLSaveLoadResult.Success;
            }
            catch (Exception e)
            {
                if (prog != null)
                {
                    prog.Report(String.Format("Error saving file to disk. {0}", e.Message));
                }
                if (prog != null)
                {
                    prog.Report(String.Format("Unable to save {0}", Path.GetFileName(pathandfilename)));
                }
                // Any exception during save, including one raised while building the schema, is
                // reported as Fail_UnableToOpen.
                saveResult = XMLSaveLoadResult.Fail_UnableToOpen;
            }

            if (saveResult == XMLSaveLoadResult.Success)
            {
                if (prog != null)
                {
                    prog.Report(String.Format("Saved {0}", Path.GetFileName(pathandfilename)));
                }
                if (!IsScheduleUpdateFile)
                {
                    // The save path is recorded before tracking is attached again, so it does not
                    // flag the file as changed.
                    CurrentSaveFile = pathandfilename;
                }
                else
                {
                    ScheduleElementSaveFile = pathandfilename;
                }
                IsChanged = FileStatus.Unchanged;
            }
            //refire file changed events now that the save is done.
            SetFileChanged(FileChangedHandler);

            return saveResult;
        }

        public void ResetChangedHandler()
        {
            // Marks the file unchanged and starts tracking again, as after a load.
            IsChanged = FileStatus.Unchanged;
            SetFileChanged(FileChangedHandler);
        }

        public ConfigurationElm FileAsSchema(string filename = "WLConfig.xml", Tuple<string, Version> appVersion = null)
        {
            // Like SaveXML, this may rename live registers. It leaves the Guid, the save paths and
            // the change status alone, and always writes registers with the HTTP push method.
            if (this.ExternalCommsFile.MainHTTPPush.VendorAsEnum == HTTPPush.PushFormat.JSON || this.ExternalCommsFile.MainMQTT.Mqtt.Enabled > 0)
            {
                this.ForceUniqueRegisterNames();
            }

            ConfigurationElm elmToReturn = new ConfigurationElm();

            this.FileInfo.Notes = this.Notes;
            this.FileInfo.Filename = filename;
            this.FileInfo.Device = this.CurrentDeviceType;
            this.FileInfo.AddElementsToSchema(elmToReturn);

            this.RegisterFile.AddElementsToSchema(elmToReturn, ExternalCommsFile.CloudPushMethod.HTTP);
            this.ActionRuleFile.AddElementsToSchema(elmToReturn);
            this.RTUMapFile.AddElementsToSchema(elmToReturn);
            this.ScheduleFile.AddElementsToSchema(elmToReturn);
            this.ConfigurationManager.AddElementsToSchema(elmToReturn);
            this.ExternalCommsFile.AddElementsToSchema(elmToReturn);
            elmToReturn = TruncateConfigurationContents(elmToReturn);
            return elmToReturn;
        }

        public bool ForceUniqueRegisterNames()
        {
            bool didChangeOccur = false;

            //Get all the registers that need unique names
            //First, we create a list of all the registers that need unique names, then, filter that to non-unique.
            var allUniqueNames = this.RegisterFile.LocalRegisters.Values.Cast<LocalRegisterPresenter>().Where(x => x.CloudSettings != LocalRegister.CyclicPushAndPerms.None || x.PushMQTT == true).ToList();
            Dictionary<string, int> nameCount = new Dictionary<string, int>();

            foreach (LocalRegisterPresenter p in allUniqueNames)
            {
                if (nameCount.ContainsKey(p.Name))
                {
                    nameCount[p.Name]++;
                    // The right side is evaluated before the assignment, so the count is keyed on
                    // the original name. The first register keeps its name; later ones get "_2",
                    // "_3" and so on. The base is cut so that base, underscore and number fit in
                    // LocalRegister.NAMELENGTH. Three registers named "Temp" become "Temp",
                    // "Temp_2" and "Temp_3". At count 12, the base keeps at most NAMELENGTH minus
                    // 3 characters.
                    p.Name = p.Name.Substring(0, Math.Min(p.Name.Length, LocalRegister.NAMELENGTH - (1 + nameCount[p.Name].ToString().Length)))+ "_" + nameCount[p.Name];
                    didChangeOccur = true;
                }
                else
                {
                    nameCount[p.Name] = 1;
                }
            }

            return didChangeOccur;
        }

        public void UpdateLoggingSupport(FirmwareNotification.DXMPrefix deviceModel)
        {
            ThresholdPresenter.SupportsLogging = LoggingSupportedDeviceModels.Contains(deviceModel);
        }

        public void UpdateSMSSupport(FirmwareNotification.DXMPrefix deviceModel)
        {
            // SMS needs all three conditions: a supporting model, a cell module that supports SMS,
            // and cell as the enabled push type.
            bool SMSSupport = SMSSupportedDeviceModels.Contains(deviceModel) && ExternalCommsFile.MainServerParams.CellModuleSupportsSMS && ExternalCommsFile.MainHTTPPush.EnabledPT == HTTPPush.PushType.Cell;
            ThresholdPresenter.SupportsNotifications = SMSSupport;
            ExternalCommsFile.SupportsNotifications = SMSSupport;
        }

        /// <summary>
        /// Resets the file to a 'new' state. This also disconnects the hookup between the register data types and UI for the
        /// RTU map and action rule properties.
        /// </summary>
        public void Clear()
        {
            // Detached so the resets below do not flag the file. The device type is not reset.
            SetFileChanged(null);
            CurrentSaveFile = string.Empty;
            ScheduleElementSaveFile = string.Empty;
            FileInfo.Clear();
            ActionRuleFile.Clear();
            RegisterFile.Clear();
            ScheduleFile.Clear();
            ConfigurationManager.Clear();
            ExternalCommsFile.Clear();
            RTUMapFile.Clear();
            DXMXML.FileInfo.Solution = "None"; //This defaults to none, as none by default makes it easier to see if a file doesn't have a solution attached to it
            Notes = string.Empty;

            // Uses the device type held at call time. When called from the CurrentDeviceType
            // setter, that is still the previous model.
            if (CurrentDeviceType == FirmwareNotification.DXMPrefix.R70ER || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR904K || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR90x || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR1108K)
            {
                ExternalCommsFile.MainProfinet.Enabled = false;
                ExternalCommsFile.MainServerParams.DefAddrIPAddress = new IPAddress(new byte[] { 192, 168, 0, 1 });
                ExternalCommsFile.MainServerParams.DHCP = 0;
                ExternalCommsFile.MainUDPConsole.UDPConsoleEnabled = true;
            }
            IsChanged = FileStatus.Unchanged;
            SetFileChanged(FileChangedHandler);
        }

        #region file change handling
        private FirmwareNotification.DXMPrefix currentDeviceType;
        private readonly ActionRuleConfig defaultActionRuleConfig;
        private readonly RTUMapConfig defaultRTUMapConfig;

        /// <summary>
        /// Occurs when a property value changes, in addition to calling FileChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when a property value changes, this method automatically calls FileChanged as well
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // Every property change, including a save path, also raises FileChanged. That flags
            // the file as changed whenever tracking is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }

        private ConfigurationElm xmlSchema;
        private List<string> xmlSchemaLoadErrors;

        /// <summary>
        /// Occurs when the contents of the file change in an observable way, indicating the file has changed since the last save.
        /// </summary>
        public event EventHandler FileChanged;

        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }

        private void FileChangedHandler(object sender, EventArgs e)
        {
            // The handler detaches itself on the first change, so further changes do no work.
            // Tracking resumes only after a load, save, Clear or ResetChangedHandler.
            SetFileChanged(null);
            IsChanged = FileStatus.Changed;
        }

        //Sets the handlers for the different places that file changed events can hook up to
        private void SetFileChanged(EventHandler? handler)
        {
            // For this object's own event, the argument only switches FileChangedHandler on or
            // off. The sub-files receive the delegate itself, and null detaches them all.
            if (handler == null)
            {
                FileChanged -= FileChangedHandler;
            }
            else
            {
                FileChanged += FileChangedHandler;
            }

            this.RegisterFile.FileChangedHandler = handler;
            this.ActionRuleFile.FileChangedHandler = handler;
            this.ScheduleFile.FileChangedHandler = handler;
            this.ConfigurationManager.FileChangedHandler = handler;
            this.ExternalCommsFile.FileChangedHandler = handler;
            this.RTUMapFile.FileChangedHandler = handler;
        }
        #endregion

        /// <summary>
        /// Gets all RegisterFile.AbstractedRegisters with LocalRegister entries and a valid alternative tag and links them
        /// to the relevant ActionRules in the ActionRuleFile collection. Returns false if nothing was updated because
        /// it isn't compatible with the Register Abstraction method.
        /// </summary>
        /// <returns>True if it updated, false if it didn't.</returns>
        public bool UpdateDataStoresBasedOnRegisters()
        {
            if (!CompatibilityCheck.UsesRegisterAbstraction(this.CurrentDeviceType))
            {
                return false;
            }

            // Only registers whose tag contains "DSID" are linked.
            var registerFileLocTags = this.RegisterFile.LocalRegisters.Values.Where(localRegister => localRegister.Tag.Contains("DSID")).ToList();
            if (registerFileLocTags != null)
            {
                foreach (var locReg in registerFileLocTags)
                {
                    // The number after "DSID" is the data store ID, so the tag "DSID12" links to
                    // data store 12. Text after "DSID" that is not a number gives -1.
                    int dataStoreID = int.TryParse(locReg.Tag.Split("DSID")[1], out int parsedID) ? parsedID : -1; //Default to invalid ID

                    if (dataStoreID >= 0)
                    {
                        var foundDs = this.RegisterFile.AbstractedRegisters.Where(dataStore => dataStore.ID == dataStoreID).FirstOrDefault();
                        if (foundDs != null)
                        {
                            // The data store gets the register, and every action rule is given the
                            // register's ID together with that data store.
                            foundDs.LocalRegister = locReg;
                            foreach (var actRule in this.ActionRuleFile.AllActionRules)
                            {
                                actRule.AssignDataStoresFromRegisterNumber(locReg.ID, foundDs);
                            }
                        }
                    }
                }
            }

            // Returns true whenever the model uses register abstraction, even if no register was
            // linked.
            return true;
        }

        /// <summary>
        /// Truncates requested elements from the Configuration XML, this does not modify the current state of this object!
        /// fullConfig is a fresh element used to create a file (typically), and gets changes made to its half-loaded contents
        /// before it is returned back to the caller.
        /// </summary>
        /// <returns></returns>
        public ConfigurationElm TruncateConfigurationContents(ConfigurationElm fullConfig)
        {
            switch (this.CurrentDeviceType)
            {
                //For register abstraction supporting firmware versions
                case FirmwareNotification.DXMPrefix.DXMR1210://Remove all low volatility registers from the config
                case FirmwareNotification.DXMPrefix.DXMGW1220:
                case FirmwareNotification.DXMPrefix.DXMGW1210:
                    // The instance passed in is changed and returned; no copy is made.
                    ConfigurationElm toReturn = fullConfig;
                    if (this.RegisterFile?.LocalRegisters?.Count > 0)
                    {
                        // Keeps only local registers whose live register of the same number is
                        // non-volatile. An element without a number is looked up as register 0.
                        // Local_Regss and Thresholds must each hold at least one element.
                        var loc_regsFiltered = toReturn.Local_Regss[0].Regs.Where(localRegElement => this.RegisterFile.LocalRegisters[(int)localRegElement.Num.GetValueOrDefault()].AbstractionType == LocalRegisterPresenter.RegAbstractionType.Storage).ToList();
                        toReturn.Local_Regss[0].Regs.Clear();
                        toReturn.Local_Regss[0].Regs.AddRange(loc_regsFiltered);
                    }

                    //Clear all trigger file contents that require more firmware than the RAM-abstraction supporting models can accept
                    toReturn.Thresholds[0].Rules.ForEach(thresholdRule =>
                    {
                        // Email and Erep are cleared on every threshold rule; the rules themselves
                        // stay.
                        thresholdRule.Email = null;
                        thresholdRule.Erep = null;
                    });

                    //Remove all 'more advanced' config file contenets that cannot be loaded. DXM-100 emulation models will need
                    //to be more specific with removed items.
                    toReturn.Sched_Holidays.Clear();
                    toReturn.Sched_Commands.Clear();
                    toReturn.Sched_Events.Clear();
                    toReturn.Astro_Clocks.Clear();
                    toReturn.Gpss.Clear();
                    toReturn.Scripts.Clear();
                    toReturn.Timekeepers.Clear();
                    toReturn.System_Types.Clear();
                    toReturn.Log_Files.Clear();
                    toReturn.Device_Syncs.Clear();
                    toReturn.Email_Servers.Clear();
                    toReturn.Server_Paramss.Clear();
                    toReturn.Http_Pushes.Clear();
                    toReturn.Fwalls.Clear();
                    toReturn.Profinets.Clear();
                    toReturn.Iots.Clear();
                    return toReturn;
                default:
                    //we need to not truncate anything, this file has full register/etc support.
                    return fullConfig;
            }
        }
    }
}
