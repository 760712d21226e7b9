/*
 * Holds a gateway's RTU read and write maps, J1939 CAN settings and rules, and Modbus TCP settings
 * and rules, and converts them to and from a ConfigurationElm tree. AddElementsToSchema writes
 * in-use rules into index 0 of each section, trimmed to the limits taken from RTUMapConfig. Both
 * Load methods call Clear and then rebuild every collection, stopping at the same limits.
 * FileChangedHandler attaches one handler to every source in fileChangedCollection, and
 * CollectionChanged grows that set as rules are added and raises FileChanged. CurrentDeviceType
 * decides the R50 unit 203 Count handling, and RegFile must be assigned before read maps are
 * loaded. The firmware properties reduce all rules to the most demanding requirement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

using LiquidXmlObjects.NGGatewayConfigSchema.Ns;
using System.Runtime.CompilerServices;

namespace DXMXML
{
    /// <summary>
    /// Implements IFileChanged so that it can itself be one of the tracked sources in
    /// fileChangedCollection, and IMinFirmwareVersion by combining the requirements of its rules.
    /// Each instance owns its rule collections. The register file is held statically on the rule
    /// base types, so every instance shares it.
    /// </summary>
    public class RTUMapFile : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {

        /// <summary>
        /// Save keeps only the first this-many in-use read maps via GetRange, and each load stops
        /// adding read maps once ReadMaps reaches it.
        /// </summary>
        private readonly int _MaxReadMapCount;                  //Constant of max read maps for each device type. To be entered in constructor
        /// <summary>
        /// Save keeps only the first this-many in-use write maps, and each load stops adding write
        /// maps once WriteMaps reaches it.
        /// </summary>
        private readonly int _MaxWriteMapCount;                 //Constant of max write maps for each device type. To be entered in constructor
        /// <summary>
        /// Cap on J1939 write rules. Save passes it to Take, and each load breaks out once
        /// J1939WriteRules reaches it. Rules are not filtered by InUse before either cap.
        /// </summary>
        private readonly int _MaxJ1939Write;
        /// <summary>
        /// Cap on J1939 read rules, applied the same way as the write cap, on save through Take and
        /// on load after each add.
        /// </summary>
        private readonly int _MaxJ1939Read;
        /// <summary>
        /// Each load replaces this with its prog argument, so after a load progress goes to that
        /// reporter, or nowhere if it was null. Every use goes through ?., so a null reporter only
        /// silences the messages.
        /// </summary>
        private IProgress<string> AddToAppWatcherAction; //Tell progress bar to propogate up and show what it's doing

        //events
        private EventHandler fileChangedHandler;
        /// <summary>
        /// Every source that the current FileChangedHandler is attached to. The constructor seeds
        /// it with this object, the J1939 attributes and name, the main client config and each
        /// socket present at that time. CollectionChanged appends rule items added to the watched
        /// collections and drops removed ones.
        /// </summary>
        private List<IFileChanged> fileChangedCollection;

        /// <summary>
        /// Backing field for ShowInternalRTURules. When it is false, the Filtered lists leave out
        /// unit 203 rules.
        /// </summary>
        private bool _showInternalRTURules;

        //public
        public RTUMapFile(RTUMapConfig rc, IProgress<string> updateAction = null)
        {
            // Kept for later progress messages. The same reporter is also passed on to ModbusTCP.
            AddToAppWatcherAction = updateAction;

            #region RTU Map File and Write Map File
            // Created empty here, because the event wiring further down subscribes to these
            // collections and needs them to exist.
            ReadMaps = new ObservableCollection<RTURead>();            //read map file
            WriteMaps = new ObservableCollection<RTUWrite>();          //write map file

            // The four caps come from the device-specific RTUMapConfig and cannot change
            // afterwards, because the fields are readonly.
            _MaxReadMapCount = rc.MaxReadCount;
            _MaxWriteMapCount = rc.MaxWritecount;
            _MaxJ1939Read = rc.MaxJ1939ReadCount;
            _MaxJ1939Write = rc.MaxJ1939WriteCount;
            #endregion

            #region J1939
            J1939Configuration = new J1939Settings();
            J1939ReadRules = new ObservableCollection<J1939Read>();
            J1939WriteRules = new ObservableCollection<J1939Write>();
            #endregion

            #region Modbus TCP
            // ModbusTCP supplies its own read and write rule collections, main client config and
            // sockets, which the event region below subscribes to.
            ModbusTCPManager = new ModbusTCP(updateAction);
            #endregion

            #region Events
            // Seeded with this object, so assigning FileChangedHandler also subscribes it to this
            // class's own FileChanged event, which CollectionChanged and OnPropertyChanged raise.
            fileChangedCollection = new List<IFileChanged>();
            fileChangedCollection.Add(this);
            fileChangedHandler = null;

            // All six rule collections route through CollectionChanged, which raises FileChanged
            // and refreshes the filtered RTU lists on every add, remove or clear.
            ReadMaps.CollectionChanged += CollectionChanged;
            WriteMaps.CollectionChanged += CollectionChanged;
            J1939ReadRules.CollectionChanged += CollectionChanged;
            J1939WriteRules.CollectionChanged += CollectionChanged;
            ModbusTCPManager.ModbusTCPReadRules.CollectionChanged += CollectionChanged;
            ModbusTCPManager.ModbusTCPWriteRules.CollectionChanged += CollectionChanged;
            // These objects are tracked directly rather than through a collection event. The
            // sockets are enumerated once here, so the tracked sockets are whatever
            // SocketCollection holds at this moment.
            fileChangedCollection.Add(J1939Configuration.Attributes);
            fileChangedCollection.Add(J1939Configuration.Name);
            fileChangedCollection.Add(ModbusTCPManager.MainClientConfig);
            foreach (var x in ModbusTCPManager.SocketCollection)
            {
                fileChangedCollection.Add(x); 
            }
            #endregion
            
            // Goes through the property setter, so PropertyChanged and FileChanged are raised here
            // too. No handler can be attached yet while the constructor runs.
            ShowInternalRTURules = false;
        }

        /// <summary>
        /// Setting this moves the handler. For each tracked source, the previous handler, if any,
        /// is detached and the new one attached, and then the field is updated. Assigning null only
        /// detaches. Sources added to fileChangedCollection later get the current handler from
        /// CollectionChanged. Assigning the same handler again detaches it and then re-attaches it,
        /// so it is never attached twice.
        /// </summary>
        public EventHandler FileChangedHandler
        {
            get { return fileChangedHandler; }
            set
            {
                foreach (IFileChanged filechangedevent in fileChangedCollection)
                {
                    // Uses the old field value, which is only overwritten after the loop, so each
                    // source loses exactly the handler it was given.
                    if (fileChangedHandler != null)
                    {
                        filechangedevent.FileChanged -= fileChangedHandler;
                    }
                    if(value != null)
                    {
                        filechangedevent.FileChanged += value;
                    }
                }
                fileChangedHandler = value;
            }
        }

        //RTU Map File and Write Map File
        public RegisterFile RegFile
        {
            // Reads the static RegFile of RTUBase, which every instance shares.
            get { return RTUBase.RegFile; }
            // Pushes the same register file to the static RegFile of RTUBase, J1939CommsBase and
            // ModbusTCPRule, so all rule types check registers against one file. Only code in this
            // assembly can set it.
            internal set { RTUBase.RegFile = value; J1939CommsBase.RegFile = value; ModbusTCP.ModbusTCPRule.RegFile = value; }
        }

        /// <summary>
        /// Read-only views of the caps copied in the constructor, used by the save and load paths
        /// below.
        /// </summary>
        public int MaxReadMapCount { get { return _MaxReadMapCount; } }
        public int MaxWriteMapCount { get { return _MaxWriteMapCount; } }

        public int MaxJ1939WriteCount { get { return _MaxJ1939Write; } }
        public int MaxJ1939ReadCount { get { return _MaxJ1939Read; } }

        /// <summary>
        /// Full read maps, unit 203 rules included. The save path works from this collection, not
        /// from the filtered list.
        /// </summary>
        public ObservableCollection<RTURead> ReadMaps { get; }
        public ObservableCollection<RTUWrite> WriteMaps { get; }
        /// <summary>
        /// Builds a new list on every get, so callers get a snapshot that later edits to ReadMaps
        /// do not change. Example: maps on units 1, 203 and 5 give all three when
        /// ShowInternalRTURules is true, and only units 1 and 5 when it is false.
        /// </summary>
        public List<RTURead> FilteredRTUReadRules
        {
            get
            {
                List<RTURead> rtnVal = new List<RTURead>();
                // The initial empty list is always replaced by one of these two branches.
                if (ShowInternalRTURules)
                    rtnVal = ReadMaps.ToList();
                else
                    rtnVal = ReadMaps.Where(readRule => readRule.Unit != 203).ToList();

                return rtnVal;
            }
        }

        /// <summary>
        /// Same filter as FilteredRTUReadRules, applied to WriteMaps, and also a fresh list on each
        /// get.
        /// </summary>
        public List<RTUWrite> FilteredRTUWriteRules
        {
            get
            {
                List<RTUWrite> rtnVal = new List<RTUWrite>();
                if (ShowInternalRTURules)
                    rtnVal = WriteMaps.ToList();
                else
                    rtnVal = WriteMaps.Where(writeRule => writeRule.Unit != 203).ToList();

                return rtnVal;
            }
        }

        /// <summary>
        /// Changing it also notifies both filtered lists, since their contents depend on it. Each
        /// of the three notifications raises FileChanged through OnPropertyChanged, so one toggle
        /// raises FileChanged three times.
        /// </summary>
        public bool ShowInternalRTURules
        {
            get { return _showInternalRTURules; }
            set { _showInternalRTURules = value; OnPropertyChanged(); OnPropertyChanged("FilteredRTUReadRules"); OnPropertyChanged("FilteredRTUWriteRules"); }
        }

        //J1939
        public ObservableCollection<J1939Read> J1939ReadRules { get; }
        public ObservableCollection<J1939Write> J1939WriteRules { get; }

        /// <summary>
        /// Created once and never replaced. That is why its Attributes and Name can be tracked
        /// directly from the constructor, and why Clear resets it in place.
        /// </summary>
        public J1939Settings J1939Configuration { get; }


        //Modbus TCP
        public ModbusTCP ModbusTCPManager { get; }
        /// <summary>
        /// Only the three R50 prefixes change behavior here. On save and on new-schema load they
        /// switch on the unit 203 Count handling, and all other values fall through to plain Count
        /// copying.
        /// </summary>
        internal FirmwareNotification.DXMPrefix CurrentDeviceType { get; set; }
        
        /// <summary>
        /// Writes the current state into xmlSchema section by section: RTU reads, RTU writes,
        /// J1939, then Modbus TCP. Each section goes to index 0, either appended or overwriting an
        /// existing element, so earlier content in that slot is discarded. Rules past the device
        /// caps are left out with a progress message rather than an error. The J1939 and Modbus TCP
        /// sections are only written when in use. Always returns true. Conversion failures surface
        /// as exceptions from Convert.
        /// </summary>
        public bool AddElementsToSchema(ConfigurationElm xmlSchema)
        {
            // A fresh Rtu_ReadElm replaces any existing first element, so the rules below are
            // added to an empty element.
            if (xmlSchema.Rtu_Reads.Count == 0)
                xmlSchema.Rtu_Reads.Add(new ConfigurationElm.Rtu_ReadElm());
            else
                xmlSchema.Rtu_Reads[0] = new ConfigurationElm.Rtu_ReadElm();

            AddToAppWatcherAction?.Report("Checking RTU read/write map counts");

            List<RTURead> rReads;
            //Only catch but and save reads assigned to RTU Maps
            rReads = this.ReadMaps.Where(rRule => rRule.InUse == true).ToList(); //Get in use rules
            // The cap applies to in-use rules only and keeps their ReadMaps order. Example: 40
            // in-use reads with MaxReadMapCount 32 keep rules 0 to 31 and drop the last 8.
            if (rReads.Count > MaxReadMapCount)                             //More reads than allowed by device if true
            {
                AddToAppWatcherAction?.Report(String.Format("\tToo many read maps.  Only saving {0} read maps.", MaxReadMapCount));
                rReads = rReads.GetRange(0, MaxReadMapCount);               //Just save the max count, skip the rest
            }


            List<RTUWrite> rWrites;
            rWrites = this.WriteMaps.Where(wRule => wRule.InUse == true).ToList();    //Get in use rules
            // Same trimming for writes. Because trimming happens first, the unit 203 Count below
            // counts only rules that are actually saved.
            if (rWrites.Count > MaxWriteMapCount)                           //More writes than allowed by device if true
            {
                AddToAppWatcherAction?.Report(String.Format("\tToo many write maps.  Only saving {0} write maps.", MaxWriteMapCount));
                rWrites = rWrites.GetRange(0, MaxWriteMapCount);            //Just save the max count, skip the rest
            }


            AddToAppWatcherAction?.Report(String.Format("Add RTU read maps"));

            ConfigurationElm.Rtu_ReadElm.RuleElm currentRead;
            // i indexes the trimmed list, and the R50 branch compares it with FindIndex over that
            // same list to find the first unit 203 rule.
            for (int i = 0; i < rReads.Count; i++)
            {
                RTURead read = rReads[i];
                // Convert.ToUInt16 and Convert.ToByte throw OverflowException for values outside
                // their range, which ends the whole save with an exception.
                currentRead =   new ConfigurationElm.Rtu_ReadElm.RuleElm()
                                {
                                    Maxfail = Convert.ToUInt16(read.MaxFail),
                                    Localreg = Convert.ToUInt16(read.LocalReg),
                                    Unit = Convert.ToByte(read.Unit),
                                    Swapped = Convert.ToByte(read.Swapped),
                                    Scale = read.Scale,
                                    Default_ = read.Default,
                                    Remtype = read.RemoteType,
                                    Remfmt = read.RemoteFormat,
                                    Poll = read.Poll,
                                    Offset = read.Offset,
                                    Name = read.Name,
                                    Mask = (UInt32)read.MaskVal,
                                    Remreg = Convert.ToUInt16(read.RemoteRegister),
                                };

                // On the three R50 device types, rules on unit 203 share one count. Only the first
                // unit 203 rule in rReads gets it. Every other unit 203 rule is written with no Count.
                if (CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50 || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50_1M || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50_2M)
                {
                    // Example with three R50 reads on units 203, 1 and 203 and one write on 203:
                    // index 0 is the first unit 203 read and gets Count min(2 + 1, 255) = 3, index
                    // 2 gets no Count, and the unit 1 read keeps its own Count. Math.Min keeps the
                    // total within range for Convert.ToByte.
                    if (read.Unit == 203)
                    {
                        // FindIndex returns -1 when nothing matches, but this line is only reached
                        // for a unit 203 rule, so a match always exists.
                        if(i == rReads.FindIndex(readRule => readRule.Unit == 203))
                            currentRead.Count = Convert.ToByte(Math.Min(rReads.Where(readRule => readRule.Unit == 203).ToList().Count + rWrites.Where(writeRule => writeRule.Unit == 203).ToList().Count, 255));

                        //skip setting count for future maps.
                    }
                    else
                        currentRead.Count = Convert.ToByte(read.Count);
                }
                else
                    currentRead.Count = Convert.ToByte(read.Count);
                


                //optional
                if (RTUBase.UARTPortOptions.Count > 1)
                {
                    // Port is only written when more than one UART port option exists. With one
                    // option or none, the element omits it.
                    currentRead.Port = read.Port;
                }
                // EventReg and Flags are emitted only when positive, so zero is written as
                // absence. The loaders then leave the RTURead defaults in place.
                if (read.EventReg > 0)
                    currentRead.Eventreg = Convert.ToUInt16(read.EventReg);
                if (read.Flags > 0)
                    currentRead.Flags = read.Flags;

                // Rules are appended in the order of the trimmed ReadMaps list.
                xmlSchema.Rtu_Reads[0].Rules.Add(currentRead);
            }

            // Same reset-to-a-fresh-element pattern as for the read section.
            if (xmlSchema.Rtu_Writes.Count == 0)
                xmlSchema.Rtu_Writes.Add(new ConfigurationElm.Rtu_WriteElm());
            else
                xmlSchema.Rtu_Writes[0] = new ConfigurationElm.Rtu_WriteElm();

            AddToAppWatcherAction?.Report(String.Format("Add RTU write maps"));

            ConfigurationElm.Rtu_WriteElm.RuleElm currentWrite;
            for (int i = 0; i < rWrites.Count; i++)
            {
                RTUWrite write = rWrites[i];
                currentWrite = new ConfigurationElm.Rtu_WriteElm.RuleElm()
                                {
                                    Fill = write.Fill,
                                    Localreg = Convert.ToUInt16(write.LocalReg),
                                    Unit = Convert.ToByte(write.Unit),
                                    Swapped = Convert.ToByte(write.Swapped),
                                    Scale = write.Scale,
                                    Remtype = write.RemoteType,
                                    Remfmt = write.RemoteFormat,

                                    Remreg = Convert.ToUInt16(write.RemoteRegister),
                                    Offset = write.Offset,
                                    Name = write.Name,
                                    Mask = Convert.ToUInt32(write.MaskVal),
                                };


                if (CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50 || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50_1M || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50_2M)
                {
                    // With the read example above, the write gets no Count because a unit 203 read
                    // exists. With no unit 203 reads and two unit 203 writes, the first write gets
                    // Count 2 and the second gets none.
                    if (write.Unit == 203)
                    {
                        // On R50 types, the first unit 203 write carries the shared unit 203 count
                        // only when no unit 203 reads are saved. Otherwise the first unit 203 read
                        // already carries it. Both filters select unit 203 only, so the sum is the same total as
                        // on the read side.
                        if(i == rWrites.FindIndex(writeRule => writeRule.Unit == 203) && !rReads.Any(readRule => readRule.Unit == 203))
                            currentWrite.Count = Convert.ToByte(Math.Min(rReads.Where(writeRule => writeRule.Unit == 203).ToList().Count + rWrites.Where(writeRule => writeRule.Unit == 203).ToList().Count, 255));

                        //skip setting count for future maps.
                    }
                    else
                        currentWrite.Count = Convert.ToByte(write.Count);
                }
                else
                    currentWrite.Count = Convert.ToByte(write.Count);
                
                
                
                //optional
                if (RTUBase.UARTPortOptions.Count > 1)
                {
                    // Must fit in 0 to 65535, or Convert.ToUInt16 throws.
                    currentWrite.Port = Convert.ToUInt16(write.Port);
                }
                // Only the fields of the rule's own type are written. Delta rules get Delta,
                // Minquiet and Maxquiet and no Poll, polling rules get Poll only, and any other
                // RuleType value gets neither. The loaders rebuild the type from this, treating a
                // present Poll as Polling and everything else as Delta.
                switch (write.RuleType)
                {
                    case RTUWrite.RTUWriteRuleType.Delta:
                        currentWrite.Delta = write.DeltaVal;
                        currentWrite.Minquiet = write.MinQuiet;
                        currentWrite.Maxquiet = write.MaxQuiet;
                        break;
                    case RTUWrite.RTUWriteRuleType.Polling:
                        currentWrite.Poll = write.Poll;
                        break;
                }

                // As for reads, Flags of zero is left out.
                if (write.Flags > 0)
                    currentWrite.Flags = write.Flags;

                xmlSchema.Rtu_Writes[0].Rules.Add(currentWrite);
            }

            // The firmware properties near the end of the class use the same test to decide
            // whether J1939 items count.
            if (J1939Configuration.InUse || J1939ReadRules.Count > 0 || J1939WriteRules.Count > 0) //includes count since the j1939 config by itself can never be saved.
            { //create the two canbuses
                // Canbuss[0] is replaced by a new element, and the J1939 rule lists below are
                // appended to that new element's collections.
                if (xmlSchema.Canbuss.Count == 0)
                    xmlSchema.Canbuss.Add(new ConfigurationElm.CanbusElm());
                else
                    xmlSchema.Canbuss[0] = new ConfigurationElm.CanbusElm();

                //fill j1939n.
                AddToAppWatcherAction?.Report(String.Format("Add J1939 name settings"));
                // The name fields are converted one by one. Convert.ToByte turns the boolean
                // ArbitraryAddressCapable into 1 or 0, and the loaders turn it back with
                // Convert.ToBoolean.
                xmlSchema.Canbuss[0].J1939n = new ConfigurationElm.CanbusElm.J1939nElm()
                {
                    Aac = Convert.ToByte(J1939Configuration.Name.ArbitraryAddressCapable),
                    Ei = Convert.ToByte(J1939Configuration.Name.ECUInstance),
                    Fi = Convert.ToByte(J1939Configuration.Name.FunctionInstance),
                    In_ = J1939Configuration.Name.IdentityNumber,
                    Ig = Convert.ToByte(J1939Configuration.Name.IndustryGroup),
                    Fn = Convert.ToByte(J1939Configuration.Name.J1939Function),
                    Mc = J1939Configuration.Name.ManufacturerCode,
                    Vs = Convert.ToByte(J1939Configuration.Name.VehicleSystem),
                    Vsi = Convert.ToByte(J1939Configuration.Name.VehicleSystemInstance),
                };

                //fill can
                AddToAppWatcherAction?.Report(String.Format("Add canbus configuration settings"));
                // En is always written as 1, and neither loader reads it back.
                xmlSchema.Canbuss[0].Can = new ConfigurationElm.CanbusElm.CanElm()
                {
                    Fil = J1939Configuration.CanConfiguration.Filter,
                    Ver = Convert.ToByte(J1939Configuration.CanConfiguration.Version),
                    En = 1,
                    Baud = J1939Configuration.CanConfiguration.Baud,
                    Id = J1939Configuration.CanConfiguration.ID,
                    Priority = J1939Configuration.CanConfiguration.Priority,
                    Length = J1939Configuration.CanConfiguration.Length,
                };

                //fill j1939
                AddToAppWatcherAction?.Report(String.Format("Add J1939 attributes"));
                // Enabled is written as 1 here as well. Flags and BabblingIdiotProtection go
                // through Convert.ToByte, so they must fit in 0 to 255.
                xmlSchema.Canbuss[0].J1939 = new ConfigurationElm.CanbusElm.J1939Elm()
                {
                    Bip = Convert.ToByte(J1939Configuration.Attributes.BabblingIdiotProtection),
                    En = 1,
                    Flags = Convert.ToByte(J1939Configuration.Attributes.Flags),
                };

                // Ranged and listed addressing exclude each other in the output, and the unused
                // set is written as zeros. The loaders choose ranged mode when Idrs is present and
                // non-zero. Example: a range of 10 to 20 writes Idrs 10 and Idre 20, with Id1 to
                // Id8 all 0.
                if (J1939Configuration.Attributes.UseRangedAddressing)
                {
                    xmlSchema.Canbuss[0].J1939.Id1 = 0;
                    xmlSchema.Canbuss[0].J1939.Id2 = 0;
                    xmlSchema.Canbuss[0].J1939.Id3 = 0;
                    xmlSchema.Canbuss[0].J1939.Id4 = 0;
                    xmlSchema.Canbuss[0].J1939.Id5 = 0;
                    xmlSchema.Canbuss[0].J1939.Id6 = 0;
                    xmlSchema.Canbuss[0].J1939.Id7 = 0;
                    xmlSchema.Canbuss[0].J1939.Id8 = 0;
                    xmlSchema.Canbuss[0].J1939.Idrs = Convert.ToByte(J1939Configuration.Attributes.StartIDRange);
                    xmlSchema.Canbuss[0].J1939.Idre = Convert.ToByte(J1939Configuration.Attributes.EndIDRange);
                }
                else
                {
                    xmlSchema.Canbuss[0].J1939.Id1 = Convert.ToByte(J1939Configuration.Attributes.ID1);
                    xmlSchema.Canbuss[0].J1939.Id2 = Convert.ToByte(J1939Configuration.Attributes.ID2);
                    xmlSchema.Canbuss[0].J1939.Id3 = Convert.ToByte(J1939Configuration.Attributes.ID3);
                    xmlSchema.Canbuss[0].J1939.Id4 = Convert.ToByte(J1939Configuration.Attributes.ID4);
                    xmlSchema.Canbuss[0].J1939.Id5 = Convert.ToByte(J1939Configuration.Attributes.ID5);
                    xmlSchema.Canbuss[0].J1939.Id6 = Convert.ToByte(J1939Configuration.Attributes.ID6);
                    xmlSchema.Canbuss[0].J1939.Id7 = Convert.ToByte(J1939Configuration.Attributes.ID7);
                    xmlSchema.Canbuss[0].J1939.Id8 = Convert.ToByte(J1939Configuration.Attributes.ID8);
                    xmlSchema.Canbuss[0].J1939.Idrs = 0;
                    xmlSchema.Canbuss[0].J1939.Idre = 0;
                }

                //J1939Read
                IEnumerable<J1939Read> readRules = J1939ReadRules.Take(MaxJ1939ReadCount);
                // Take is lazy, so each Count() and the foreach re-run it over J1939ReadRules. The
                // first MaxJ1939ReadCount rules are kept whether or not they are in use.
                if (readRules.Count() > 0)
                {
                    AddToAppWatcherAction?.Report(string.Format("Add {0} J1939 read rules", readRules.Count()));
                    foreach (var read in readRules)
                    {
                        // Wid holds the numeric value of LocalRegisterWidthEnum. The loaders only
                        // accept it back if it is a defined RegisterWidth.
                        xmlSchema.Canbuss[0].J1939rxs.Add(new ConfigurationElm.CanbusElm.J1939rxElm()
                        {
                            Addr = Convert.ToByte(read.Address),
                            Debug = read.Debug,
                            Dis = read.Disable,
                            Flags = read.Flags,
                            Len = read.Length,
                            Name = read.Name,
                            Pgn = read.PGN,
                            Prio = Convert.ToByte(read.Priority),
                            Reg = Convert.ToUInt16(read.Register),
                            Wid = Convert.ToByte(read.LocalRegisterWidthEnum),
                        });
                    }
                }

                //J1939Write
                IEnumerable<J1939Write> writeRules = J1939WriteRules.Take(MaxJ1939WriteCount);
                // Write rules are capped the same way and also carry Rate.
                if (writeRules.Count() > 0)
                {
                    AddToAppWatcherAction?.Report(String.Format("Add {0} J1939 write rules", writeRules.Count()));
                    foreach (var write in writeRules)
                    {
                        xmlSchema.Canbuss[0].J1939txs.Add(new ConfigurationElm.CanbusElm.J1939txElm()
                        {
                            Addr = Convert.ToByte(write.Address),
                            Debug = write.Debug,
                            Dis = write.Disable,
                            Flags = write.Flags,
                            Len = write.Length,
                            Name = write.Name,
                            Pgn = write.PGN,
                            Prio = Convert.ToByte(write.Priority),
                            Reg = Convert.ToUInt16(write.Register),
                            Wid = Convert.ToByte(write.LocalRegisterWidthEnum),
                            Rate = write.Rate,
                        });
                    }
                }
            }

            // The whole Modbus TCP section, server included, is written only when the main client
            // config is in use. Otherwise Modbus_Tcps is left as the caller passed it.
            if (ModbusTCPManager.MainClientConfig.InUse)
            {
                if (xmlSchema.Modbus_Tcps.Count == 0)
                    xmlSchema.Modbus_Tcps.Add(new ConfigurationElm.Modbus_TcpElm());
                else
                    xmlSchema.Modbus_Tcps[0] = new ConfigurationElm.Modbus_TcpElm();


                // EnabledInt, FlexEntry and StartupDelayInt are the integer forms that the loaders
                // set back from Enabled, Flex and Sud.
                xmlSchema.Modbus_Tcps[0].Clicfg = new ConfigurationElm.Modbus_TcpElm.ClicfgElm()
                {
                    Enabled = Convert.ToByte(ModbusTCPManager.MainClientConfig.EnabledInt),
                    Flex = Convert.ToByte(ModbusTCPManager.MainClientConfig.FlexEntry),
                    Flags = ModbusTCPManager.MainClientConfig.Flags,
                    Sud = ModbusTCPManager.MainClientConfig.StartupDelayInt,                                        
                };

                // The server element is omitted when Enabled is 0.
                if (ModbusTCPManager.MainModbusTCPServer.Enabled > 0)
                {
                    xmlSchema.Modbus_Tcps[0].Server = new ConfigurationElm.Modbus_TcpElm.ServerElm()
                    {
                        Enabled = ModbusTCPManager.MainModbusTCPServer.Enabled,
                        Inact = ModbusTCPManager.MainModbusTCPServer.Timeout
                    };
                    // Port 502 is the standard Modbus TCP port, so the port is only written when
                    // it differs. On the new-schema load, an absent Port leaves the port as Clear
                    // set it.
                    if (ModbusTCPManager.MainModbusTCPServer.Port != 502)
                        xmlSchema.Modbus_Tcps[0].Server.Port = ModbusTCPManager.MainModbusTCPServer.Port;
                }

                // These queries are lazy. They are evaluated each time they are used, so they
                // reflect the rules as they are at that point.
                IEnumerable<ModbusTCP.ModbusTCPReadRule> readRules = ModbusTCPManager.ModbusTCPReadRules.Where(x => x.InUse == true);
                IEnumerable<ModbusTCP.ModbusTCPWriteRule> writeRules = ModbusTCPManager.ModbusTCPWriteRules.Where(x => x.InUse == true);
                // Every socket in SocketCollection is written, whether used or not, in collection
                // order. The loaders map clients back to sockets by that position.
                foreach (ModbusTCP.Client socket in ModbusTCPManager.SocketCollection)
                {
                    // The per-client count covers every in-use rule pointing at this socket ID,
                    // the same rules that are saved. The loaders compare the stored Rules value against the rules they load
                    // and clear the client when the two differ.
                    int socketReadRules = readRules.Where(x => x.SocketInUse == socket.ID).Count();
                    int socketWriteRules = writeRules.Where(x => x.SocketInUse == socket.ID).Count();
                    // Stored on the socket as well as written, so the socket reflects the count
                    // just saved. Example: two in-use reads and one in-use write whose SocketInUse
                    // equals this ID give Rules 3.
                    socket.RulesUsingThisClient = socketReadRules + socketWriteRules;
                    xmlSchema.Modbus_Tcps[0].Clients.Add(new ConfigurationElm.Modbus_TcpElm.ClientElm()
                    {
                        Enabled = Convert.ToByte(socket.Enabled),
                        Flags = socket.Flags,
                        Host = Convert.ToString(socket.Host),
                        Name = socket.Name,
                        Port = Convert.ToUInt16(socket.Port),
                        Rate = socket.RateInt,
                        Rules = Convert.ToByte(socket.RulesUsingThisClient),
                        To_ = socket.TimeoutInt,
                    });
                }

                // Read rules are written before write rules into the same Rules list. Mode tells
                // the loaders which collection each rule goes back to, so the loaders do not rely
                // on this order.
                List<ModbusTCP.ModbusTCPReadRule> tempReadRules = readRules.ToList();
                foreach (ModbusTCP.ModbusTCPReadRule rule in tempReadRules)
                {
                    xmlSchema.Modbus_Tcps[0].Rules.Add(new ConfigurationElm.Modbus_TcpElm.RuleElm()
                    {
                        Count = rule.Count,
                        Enabled = Convert.ToByte(rule.Enabled),
                        Flags = rule.Flags,
                        Idx = Convert.ToByte(rule.SocketInUse),
                        Regl = Convert.ToUInt16(rule.LocalReg),
                        Id = Convert.ToByte(rule.ModbusID),
                        Mode = Convert.ToByte(rule.Mode),
                        Name = rule.Name,
                        Regr = Convert.ToUInt16(rule.RemoteReg),
                    });
                }

                List<ModbusTCP.ModbusTCPWriteRule> tempWriteRules = writeRules.ToList();
                foreach (ModbusTCP.ModbusTCPWriteRule rule in tempWriteRules)
                {
                    xmlSchema.Modbus_Tcps[0].Rules.Add(new ConfigurationElm.Modbus_TcpElm.RuleElm()
                    {
                        Count = rule.Count,
                        Enabled = Convert.ToByte(rule.Enabled),
                        Flags = rule.Flags,
                        Idx = Convert.ToByte(rule.SocketInUse),
                        Regl = Convert.ToUInt16(rule.LocalReg),
                        Id = Convert.ToByte(rule.ModbusID),
                        Mode = Convert.ToByte(rule.Mode),
                        Name = rule.Name,
                        Regr = Convert.ToUInt16(rule.RemoteReg),
                    });
                }
            }
            return true;
        }

        /// <summary>
        /// Runs for every change to the six rule collections. New items get the current
        /// FileChangedHandler and join fileChangedCollection, and removed or replaced items leave
        /// it. It then raises FileChanged and re-announces both filtered RTU lists, so any add,
        /// remove or clear marks the file changed.
        /// </summary>
        private void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e != null)
            {
                // Items are subscribed before the type check below. They are added to
                // fileChangedCollection so that a handler assigned later also reaches them.
                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    foreach (var item in e.NewItems)
                    {
                        //Assume an event is being setup
                        (item as IFileChanged).FileChanged += FileChangedHandler; //add 

                        if (item is IFileChanged)
                        {
                            fileChangedCollection.Add(item as IFileChanged);
                        }
                    }
                }

                // Old items are only handled for removals and replacements, not for Move or Add,
                // so reordering keeps items tracked. A Reset raised by ObservableCollection.Clear
                // has no OldItems, so this block does nothing for it.
                if (e.OldItems != null && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.OldItems.Count > 0)
                { 
                    foreach (var item in e.OldItems)
                    {
                        if (item is IFileChanged && fileChangedCollection.Contains(item as IFileChanged))
                        {
                            fileChangedCollection.Remove(item as IFileChanged);
                        }
                    }
                }
                // Raised with null EventArgs and this object as sender. Each OnPropertyChanged
                // below raises FileChanged once more.
                OnFileChanged(null);
                OnPropertyChanged("FilteredRTUReadRules");
                OnPropertyChanged("FilteredRTUWriteRules");
            }
            


        }

        /// <summary>
        /// Empties the four RTU and J1939 collections, each raising CollectionChanged, then resets
        /// the J1939 settings and the Modbus TCP manager in place. The objects themselves are kept,
        /// so subscriptions made in the constructor stay valid. Both loaders call this first.
        /// </summary>
        public void Clear()
        {
            ReadMaps.Clear();
            WriteMaps.Clear();
            J1939ReadRules.Clear();
            J1939WriteRules.Clear();

            J1939Configuration.Clear();

            ModbusTCPManager.Clear(); 
        }

        /// <summary>
        /// Rebuilds all state from a new-format ConfigurationElm. Returns false only for a null
        /// schema, before anything is cleared. Otherwise it clears everything and returns true.
        /// Sections load in the order J1939, RTU writes, RTU reads, Modbus TCP. Within Modbus TCP,
        /// rules must load before clients, because each client's expected rule count is computed
        /// from them. Absent elements leave the values that Clear and the new objects start with,
        /// and each rule list stops once its cap is reached.
        /// </summary>
        public bool LoadElementsFromNewSchema(ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {
            if (xmlSchema == null) //Couldn't open for reading or have other issue
                return false;

            // Clearing raises change events for each collection, so listeners see the file as
            // changed before anything is loaded.
            Clear();

            // From here on, all progress goes to prog, even if it is null, and it stays that way
            // after the method returns.
            AddToAppWatcherAction = prog;

            
            
            //J1939
            if (xmlSchema.Canbuss.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing canbus/j1939 settings");

                // Only the first canbus element is read, and any further ones are ignored.
                var canbus = xmlSchema.Canbuss[0];

                #region Attributes/J1939Config
                AddToAppWatcherAction?.Report("Parsing j1939 attributes settings");

                if (canbus.J1939 != null)
                {
                    var j1939elm = canbus.J1939;
                    if (j1939elm.Bip != null)
                        J1939Configuration.Attributes.BabblingIdiotProtection = Convert.ToInt32(j1939elm.Bip);
                    if (j1939elm.Flags != null)
                        J1939Configuration.Attributes.Flags = Convert.ToUInt32(j1939elm.Flags);

                    // A present, non-zero Idrs selects ranged addressing and ignores Id1 to Id8.
                    // An absent or zero Idrs selects the ID list and ignores Idre. This matches
                    // the way AddElementsToSchema zeros the unused set.
                    if (j1939elm.Idrs != null && ((int)j1939elm.Idrs) != 0) //This is a range
                    {
                        J1939Configuration.Attributes.UseRangedAddressing = true;
                        J1939Configuration.Attributes.StartIDRange = Convert.ToInt32(j1939elm.Idrs);
                        if (j1939elm.Idre != null)
                            J1939Configuration.Attributes.EndIDRange = Convert.ToInt32(j1939elm.Idre);
                    }
                    else
                    {
                        J1939Configuration.Attributes.UseRangedAddressing = false;
                        if (j1939elm.Id1 != null)
                            J1939Configuration.Attributes.ID1 = Convert.ToInt32(j1939elm.Id1);
                        if (j1939elm.Id2 != null)
                            J1939Configuration.Attributes.ID2 = Convert.ToInt32(j1939elm.Id2);
                        if (j1939elm.Id3 != null)
                            J1939Configuration.Attributes.ID3 = Convert.ToInt32(j1939elm.Id3);
                        if (j1939elm.Id4 != null)
                            J1939Configuration.Attributes.ID4 = Convert.ToInt32(j1939elm.Id4);
                        if (j1939elm.Id5 != null)
                            J1939Configuration.Attributes.ID5 = Convert.ToInt32(j1939elm.Id5);
                        if (j1939elm.Id6 != null)
                            J1939Configuration.Attributes.ID6 = Convert.ToInt32(j1939elm.Id6);
                        if (j1939elm.Id7 != null)
                            J1939Configuration.Attributes.ID7 = Convert.ToInt32(j1939elm.Id7);
                        if (j1939elm.Id8 != null)
                            J1939Configuration.Attributes.ID8 = Convert.ToInt32(j1939elm.Id8);
                    }

                    //Attributes.Enabled not applicable
                }
                #endregion

                #region J1939Name
                AddToAppWatcherAction?.Report("Parsing j1939 name settings");

                if (canbus.J1939n != null)
                {
                    var j1939nelm = canbus.J1939n;

                    // Each field is set only when present, leaving the values from
                    // J1939Configuration.Clear in place otherwise. Mc is never read back, so
                    // ManufacturerCode keeps its cleared value.
                    if (j1939nelm.Aac != null)
                        J1939Configuration.Name.ArbitraryAddressCapable = Convert.ToBoolean(j1939nelm.Aac);

                    if (j1939nelm.Ei != null)
                        J1939Configuration.Name.ECUInstance = Convert.ToInt32(j1939nelm.Ei);

                    if (j1939nelm.Fi != null)
                        J1939Configuration.Name.FunctionInstance = Convert.ToInt32(j1939nelm.Fi);

                    if (j1939nelm.In_ != null)
                        J1939Configuration.Name.IdentityNumber = (int)j1939nelm.In_;

                    if (j1939nelm.Ig != null)
                        J1939Configuration.Name.IndustryGroup = Convert.ToInt32(j1939nelm.Ig);

                    if (j1939nelm.Fn != null)
                        J1939Configuration.Name.J1939Function = Convert.ToInt32(j1939nelm.Fn);

                    //ManufacturerCode not applicable

                    if (j1939nelm.Vs != null)
                        J1939Configuration.Name.VehicleSystem = Convert.ToInt32(j1939nelm.Vs);

                    if (j1939nelm.Vsi != null)
                        J1939Configuration.Name.VehicleSystemInstance = Convert.ToInt32(j1939nelm.Vsi);

                    //Enabled is J1939.Enabled
                }

                #endregion

                #region CanbusConfig
                AddToAppWatcherAction?.Report("Parsing canbus/j1939 settings");
                if (canbus.Can != null)
                {
                    var canelm = canbus.Can;

                    if (canelm.Fil != null)
                        J1939Configuration.CanConfiguration.Filter = (uint)canelm.Fil;
                    // The version is only accepted if it is a defined CanBusVersion. Any other
                    // value leaves the cleared version in place.
                    if (canelm.Ver != null && Enum.IsDefined(typeof(CanSettings.CanBusVersion), Convert.ToInt32(canelm.Ver)))
                    {
                        J1939Configuration.CanConfiguration.CanBusVersionEnum = (CanSettings.CanBusVersion)canelm.Ver;
                    }
                        
                    if (canelm.Baud != null)
                        J1939Configuration.CanConfiguration.Baud = (uint)canelm.Baud; //baud
                    if (canelm.Id != null)
                        J1939Configuration.CanConfiguration.ID = canelm.Id;
                    if (canelm.Priority != null)
                        J1939Configuration.CanConfiguration.Priority = canelm.Priority;
                    if (canelm.Length != null)
                        J1939Configuration.CanConfiguration.Length = canelm.Length;
                    //j1939n.enabled == true
                }
                #endregion

                // Write rules load before read rules here, the reverse of the save order. The two
                // lists are independent, so the order does not change the result.
                if (xmlSchema.Canbuss[0].J1939txs != null)
                { // J1939Write
                    AddToAppWatcherAction?.Report("Load j1939 write rules");
                    foreach (var j1939Write in xmlSchema.Canbuss[0].J1939txs)
                    {

                        J1939Write newWrite = new J1939Write();
                        if (j1939Write.Addr != null)
                            newWrite.Address = (int)j1939Write.Addr;
                        if (j1939Write.Debug != null)
                            newWrite.Debug = (uint)j1939Write.Debug;
                        if (j1939Write.Dis != null)
                            newWrite.Disable = (int)j1939Write.Dis;
                        if (j1939Write.Flags != null)
                            newWrite.Flags = (uint)j1939Write.Flags;
                        if (j1939Write.Len != null)
                            newWrite.Length = (int)j1939Write.Len;
                        if (j1939Write.Pgn != null)
                            newWrite.PGN = (int)j1939Write.Pgn;

                        // A missing Prio sets priority 8 explicitly.
                        if (j1939Write.Prio != null)
                            newWrite.Priority = Convert.ToInt32(j1939Write.Prio);
                        else
                            newWrite.Priority = 8;

                        if (j1939Write.Reg != null)
                            newWrite.Register = (int)j1939Write.Reg;
                        // An undefined width value is skipped, and the rule keeps its default
                        // width.
                        if (j1939Write.Wid != null && Enum.IsDefined(typeof(J1939CommsBase.RegisterWidth), Convert.ToInt32(j1939Write.Wid)))
                            newWrite.LocalRegisterWidthEnum = (J1939CommsBase.RegisterWidth)j1939Write.Wid;
                        // Names that fail DXMConfigUtilities.LegalCharacters are dropped and the
                        // rule keeps its default name, but the rule itself is still loaded.
                        if (j1939Write.Name != null && DXMConfigUtilities.LegalCharacters(j1939Write.Name))
                            newWrite.Name = j1939Write.Name;
                        if(j1939Write.Rate != null)
                            newWrite.Rate = (ushort)j1939Write.Rate;

                        // The rule is added before the cap check, so at most MaxJ1939WriteCount
                        // rules are kept. Example: a cap of 4 with 6 stored rules adds rules 1 to
                        // 4 and breaks after the fourth add.
                        J1939WriteRules.Add(newWrite);

                        if (J1939WriteRules.Count() >= MaxJ1939WriteCount)
                        {
                            AddToAppWatcherAction?.Report(String.Format("\tToo many J1939 write rules.  Reading {0} J1939 write rules.", MaxJ1939WriteCount));
                            break;
                        }
                    }
                }

                if (xmlSchema.Canbuss[0].J1939rxs != null)
                {//J1939Read
                    AddToAppWatcherAction?.Report("Load j1939 read rules");
                    // Same field handling and cap as the write rules, without Rate.
                    foreach (var j1939Read in xmlSchema.Canbuss[0].J1939rxs)
                    {

                        J1939Read newRead = new J1939Read();
                        if (j1939Read.Addr != null)
                            newRead.Address = (int)j1939Read.Addr;
                        if (j1939Read.Debug != null)
                            newRead.Debug = (uint)j1939Read.Debug;
                        if (j1939Read.Dis != null)
                            newRead.Disable = (int)j1939Read.Dis;
                        if (j1939Read.Flags != null)
                            newRead.Flags = (uint)j1939Read.Flags;
                        if (j1939Read.Len != null)
                            newRead.Length = (int)j1939Read.Len;
                        if (j1939Read.Pgn != null)
                            newRead.PGN = (int)j1939Read.Pgn;

                        if (j1939Read.Prio != null)
                            newRead.Priority = Convert.ToInt32(j1939Read.Prio);
                        else
                            newRead.Priority = 8;

                        if (j1939Read.Reg != null)
                            newRead.Register = (int)j1939Read.Reg;
                        if (j1939Read.Wid != null && Enum.IsDefined(typeof(J1939CommsBase.RegisterWidth), Convert.ToInt32(j1939Read.Wid)))
                            newRead.LocalRegisterWidthEnum = (J1939CommsBase.RegisterWidth)j1939Read.Wid;
                        if (j1939Read.Name != null && DXMConfigUtilities.LegalCharacters(j1939Read.Name))
                            newRead.Name = j1939Read.Name;

                        J1939ReadRules.Add(newRead);

                        if (J1939ReadRules.Count() >= MaxJ1939ReadCount)
                        {
                            AddToAppWatcherAction?.Report(String.Format("\tToo many J1939 read rules.  Reading {0} J1939 read rules.", MaxJ1939ReadCount));
                            break;
                        }
                    }
                }
            }

            //Rtu_Writes
            if (xmlSchema.Rtu_Writes.Count > 0)
            {
                AddToAppWatcherAction?.Report(String.Format("Parsing RTU write maps"));
                if (xmlSchema.Rtu_Writes[0].Rules != null)
                {
                    // i counts every rule element, skipped ones included, so the numbers in
                    // progress messages are 1-based positions in the file. Example: if the third
                    // element is not in use, the message reads Write rule 3 is invalid.
                    int i = 0;
                    foreach (var ruleElm in xmlSchema.Rtu_Writes[0].Rules)
                    {
                        i++;
                        // Elements missing Localreg or Remreg are skipped without a message and do
                        // not count toward the cap.
                        if (ruleElm.Localreg != null)
                        {
                            if (ruleElm.Remreg != null) //Valid in-use rule
                            {
                                RTUWrite newWrite = new RTUWrite();
                                newWrite.LocalReg = Convert.ToInt32(ruleElm.Localreg);
                                newWrite.RemoteRegister = Convert.ToInt32(ruleElm.Remreg);

                                if (ruleElm.Count != null)
                                {
                                    // On R50 types, the stored Count of a unit 203 write is not
                                    // loaded, because the save puts the shared unit 203 total on
                                    // one rule and omits it on the others. Every other rule, and
                                    // every rule on other device types, takes its stored Count.
                                    if (CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50 || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50_1M || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50_2M)
                                    {
                                        if (ruleElm.Unit == null || Convert.ToInt32(ruleElm.Unit) != 203)
                                            newWrite.Count = Convert.ToInt32(ruleElm.Count);
                                        //skip reading this for unit 203, since it reset at some point during the save
                                    }
                                    else
                                        newWrite.Count = Convert.ToInt32(ruleElm.Count);
                                }
                                if (ruleElm.Mask != null)
                                    newWrite.MaskVal = (UInt32)ruleElm.Mask;
                                if (ruleElm.Offset != null)
                                    newWrite.Offset = (double)ruleElm.Offset;
                                if (ruleElm.Port != null)
                                    newWrite.Port = (UInt16)ruleElm.Port;
                                // A present Poll makes a polling rule, with its seconds turned
                                // into TimeSpan ticks. 10,000,000 ticks make one second, so Poll
                                // 2.5 gives 25,000,000 ticks. Without Poll the rule is a delta
                                // rule and reads Delta, Minquiet and Maxquiet.
                                if (ruleElm.Poll != null)
                                {
                                    newWrite.RuleType = RTUWrite.RTUWriteRuleType.Polling;
                                    newWrite.PollTimeSpan = new TimeSpan((long)(10000000 * (double)ruleElm.Poll));
                                }
                                else
                                {
                                    newWrite.RuleType = RTUWrite.RTUWriteRuleType.Delta;
                                    if (ruleElm.Delta != null)
                                        newWrite.DeltaVal = (int)ruleElm.Delta;
                                    if (ruleElm.Minquiet != null)
                                        newWrite.MinQuiet = (double)ruleElm.Minquiet;
                                    if (ruleElm.Maxquiet != null)
                                        newWrite.MaxQuiet = (double)ruleElm.Maxquiet;
                                }
                                if (ruleElm.Scale != null)
                                    newWrite.Scale = (double)ruleElm.Scale;
                                if (ruleElm.Swapped != null)
                                    newWrite.Swapped = Convert.ToInt32(ruleElm.Swapped);
                                if (ruleElm.Unit != null)
                                    newWrite.Unit = Convert.ToInt32(ruleElm.Unit);
                                if (ruleElm.Remtype != null)
                                    newWrite.RemoteType = ruleElm.Remtype;
                                if (ruleElm.Remfmt != null)
                                    newWrite.RemoteFormat = ruleElm.Remfmt;
                                if (ruleElm.Name != null)
                                    newWrite.Name = ruleElm.Name;

                                if (ruleElm.Fill != null)
                                    newWrite.Fill = Convert.ToUInt16(ruleElm.Fill);
                                if (ruleElm.Flags != null)
                                    newWrite.Flags = Convert.ToUInt32(ruleElm.Flags);

                                // The rule is built fully before InUse is checked. Only rules that
                                // report InUse are added, and AntiCleanUp runs just before each
                                // one is added.
                                newWrite.ClearRegisterUsageLists();
                                if (newWrite.InUse)
                                {
                                    newWrite.AntiCleanUp();
                                    WriteMaps.Add(newWrite);
                                }
                                else AddToAppWatcherAction?.Report(String.Format("\tWrite rule {0} is invalid", i));

                                // The cap counts only added rules, so invalid rules do not use it
                                // up.
                                if (WriteMaps.Count() >= MaxWriteMapCount)
                                {
                                    AddToAppWatcherAction?.Report(String.Format("\tToo many write rules.  Reading {0} write rules.", MaxWriteMapCount));
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            //Rtu_Reads
            if (xmlSchema.Rtu_Reads.Count > 0)
            {
                AddToAppWatcherAction?.Report(String.Format("Parsing RTU read maps"));
                if (xmlSchema.Rtu_Reads[0].Rules != null)
                {
                    int i = 0;
                    foreach (var ruleElm in xmlSchema.Rtu_Reads[0].Rules)
                    {
                        i++;
                        if (ruleElm.Localreg != null)
                        {
                            if (ruleElm.Remreg != null)
                            {
                                // Read maps also need a local register that RegFile places in some
                                // group. Others are skipped without a message and without using
                                // the cap. This dereferences the static RegFile, so it must be set
                                // before loading.
                                if (RegFile.InRange(Convert.ToInt32(ruleElm.Localreg), false) != RegisterFile.RegisterGroup.None) // Local AuxiliaryIO register only
                                {
                                    RTURead newRead = new RTURead();
                                    newRead.LocalReg = Convert.ToInt32(ruleElm.Localreg);
                                    newRead.RemoteRegister = Convert.ToInt32(ruleElm.Remreg);

                                    if (ruleElm.Count != null)
                                    {
                                        // Same R50 unit 203 Count rule as for writes.
                                        if (CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50 || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50_1M || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXMR50_2M)
                                        {
                                            if (ruleElm.Unit == null || Convert.ToInt32(ruleElm.Unit) != 203)
                                                newRead.Count = Convert.ToInt32(ruleElm.Count);
                                            //skip reading this for unit 203, since it reset at some point during the save
                                        }
                                        else
                                            newRead.Count = Convert.ToInt32(ruleElm.Count);
                                    }
                                    if (ruleElm.Eventreg != null)
                                        newRead.EventReg = Convert.ToInt32(ruleElm.Eventreg);
                                    if (ruleElm.Mask != null)
                                        newRead.MaskVal = (UInt32)ruleElm.Mask;
                                    if (ruleElm.Offset != null)
                                        newRead.Offset = (double)ruleElm.Offset;
                                    if (ruleElm.Port != null)
                                        newRead.Port = (UInt16)ruleElm.Port;
                                    // Reads have no rule type. Poll is converted to ticks the same
                                    // way as for writes.
                                    if (ruleElm.Poll != null)
                                        newRead.PollTimeSpan = new TimeSpan((long)(10000000 * (double)ruleElm.Poll));
                                    if (ruleElm.Scale != null)
                                        newRead.Scale = (double)ruleElm.Scale;
                                    if (ruleElm.Swapped != null)
                                        newRead.Swapped = Convert.ToInt32(ruleElm.Swapped);
                                    if (ruleElm.Unit != null)
                                        newRead.Unit = Convert.ToInt32(ruleElm.Unit);
                                    if (ruleElm.Remtype != null)
                                        newRead.RemoteType = ruleElm.Remtype;
                                    if (ruleElm.Remfmt != null)
                                        newRead.RemoteFormat = ruleElm.Remfmt;
                                    if (ruleElm.Name != null)
                                        newRead.Name = ruleElm.Name;

                                    if (ruleElm.Default_ != null)
                                        newRead.Default = (double)ruleElm.Default_;
                                    if (ruleElm.Maxfail != null)
                                        newRead.MaxFail = (ushort)ruleElm.Maxfail;
                                    if (ruleElm.Flags != null)
                                        newRead.Flags = Convert.ToUInt32(ruleElm.Flags);

                                    // Same order as for writes: build the rule, check InUse, then
                                    // run AntiCleanUp and add it.
                                    newRead.ClearRegisterUsageLists();
                                    if (newRead.InUse)
                                    {
                                        newRead.AntiCleanUp();
                                        ReadMaps.Add(newRead);
                                    }
                                    else
                                    {
                                        newRead.ClearRegisterUsageLists();
                                        AddToAppWatcherAction?.Report(String.Format("\tRead rule {0} is invalid", i));
                                    }

                                    // As in the write loop, only added maps count toward the cap.
                                    if (ReadMaps.Count() >= MaxReadMapCount)
                                    {
                                        AddToAppWatcherAction?.Report(String.Format("\tToo many read rules.  Reading {0} read rules.", MaxReadMapCount));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Modbus
            if (xmlSchema.Modbus_Tcps.Count > 0)
            {
                // Holds each rule while its fields are filled. The concrete type chosen from Mode
                // decides which collection receives it.
                ModbusTCP.ModbusTCPRule tempRule;
                // Main client settings are applied to the existing MainClientConfig object, so the
                // tracking set up in the constructor stays in place.
                if (xmlSchema.Modbus_Tcps[0].Clicfg != null)
                {
                    var clicfg = xmlSchema.Modbus_Tcps[0].Clicfg;
                    
                    //Main client config
                    if (clicfg.Enabled != null)
                        ModbusTCPManager.MainClientConfig.EnabledInt = Convert.ToInt32(clicfg.Enabled);
                    if (clicfg.Flags != null)
                        ModbusTCPManager.MainClientConfig.Flags = (int)clicfg.Flags;
                    if (clicfg.Flex != null)
                        ModbusTCPManager.MainClientConfig.FlexEntry = Convert.ToInt32(clicfg.Flex);
                    if (clicfg.Sud != null)
                        ModbusTCPManager.MainClientConfig.StartupDelayInt = (int)clicfg.Sud;
                }

                // Server values are set only when present. Port is read here but not in
                // LoadElementsFromOldSchema.
                if (xmlSchema.Modbus_Tcps[0].Server != null)
                {
                    var server = xmlSchema.Modbus_Tcps[0].Server;
                    if (server.Enabled != null)
                        ModbusTCPManager.MainModbusTCPServer.Enabled = (byte)server.Enabled;
                    if (server.Inact != null)
                        ModbusTCPManager.MainModbusTCPServer.Timeout = (uint)server.Inact;
                    if (server.Port != null)
                        ModbusTCPManager.MainModbusTCPServer.Port = (ushort)server.Port;
                }

                // Rules must load before the clients below, since each client's expected count is
                // built from ModbusTCPReadRules and ModbusTCPWriteRules. Elements with no Mode, or
                // a Mode outside RuleMode, are dropped. A defined mode other than Read or Write
                // builds a base ModbusTCPRule that is filled but added to neither collection.
                foreach (var rule in xmlSchema.Modbus_Tcps[0].Rules)
                {
                    if (rule.Mode != null)
                    {
                        if (Enum.IsDefined(typeof(ModbusTCP.ModbusTCPRule.RuleMode), Convert.ToInt32(rule.Mode)))
                        {
                            if((int)rule.Mode == (int)ModbusTCP.ModbusTCPRule.RuleMode.Read)
                                tempRule = new ModbusTCP.ModbusTCPReadRule();
                            else if((int)rule.Mode == (int)ModbusTCP.ModbusTCPRule.RuleMode.Write)
                                tempRule = new ModbusTCP.ModbusTCPWriteRule();
                            else //none value
                                tempRule = new ModbusTCP.ModbusTCPRule();                                

                            if (rule.Count != null)
                                tempRule.Count = (int)rule.Count;
                            if (rule.Enabled != null)
                                tempRule.Enabled = Convert.ToBoolean(rule.Enabled);
                            if (rule.Flags != null)
                                tempRule.Flags = (int)rule.Flags;
                            if (rule.Idx != null)
                                tempRule.SocketInUse = Convert.ToInt32(rule.Idx); //client
                            if (rule.Regl != null)
                                tempRule.LocalReg = Convert.ToInt32(rule.Regl);
                            if (rule.Id != null)
                                tempRule.ModbusID = Convert.ToInt32(rule.Id);
                            if (rule.Name != null)
                                tempRule.Name = rule.Name;
                            if (rule.Regr != null)
                                tempRule.RemoteReg = Convert.ToInt32(rule.Regr);

                            // Each add raises CollectionChanged, so the rule is attached to the
                            // current file-changed handler as soon as it arrives.
                            if(tempRule is ModbusTCP.ModbusTCPReadRule)
                                ModbusTCPManager.ModbusTCPReadRules.Add((ModbusTCP.ModbusTCPReadRule)tempRule);
                            else if(tempRule is ModbusTCP.ModbusTCPWriteRule)
                                ModbusTCPManager.ModbusTCPWriteRules.Add((ModbusTCP.ModbusTCPWriteRule)tempRule);
                        }
                    }
                }

                if(xmlSchema.Modbus_Tcps[0].Clients != null)
                {
                    ModbusTCP.Client tcpClient;
                    // Clients map to sockets by position: the i-th element updates
                    // SocketCollection[i].
                    int i = 0;
                    foreach(var client in xmlSchema.Modbus_Tcps[0].Clients)
                    {
                        tcpClient = ModbusTCPManager.SocketCollection[i];

                        // Counts every loaded rule that points at this socket's ID. Example: rules
                        // with Idx 1, 1 and 2 give 2 for the socket whose ID is 1. The Select does
                        // not change the count.
                        int oldCount = ModbusTCPManager.ModbusTCPReadRules.Where(readRule => readRule.SocketInUse == tcpClient.ID).Select(readRule => 1).Count();
                        oldCount += ModbusTCPManager.ModbusTCPWriteRules.Where(writeRule => writeRule.SocketInUse == tcpClient.ID).Select(writeRule => 1).Count();
                        tcpClient.RulesUsingThisClient = oldCount;

                        if (client.Enabled != null)
                            tcpClient.Enabled = Convert.ToBoolean(client.Enabled);
                        if (client.Port != null)
                            tcpClient.Port = Convert.ToInt32(client.Port);
                        if (client.Flags != null)
                            tcpClient.Flags = (int)client.Flags;
                        if (client.Rate != null)
                            tcpClient.RateInt = (int)client.Rate;
                        if (client.To_ != null)
                            tcpClient.TimeoutInt = (int)client.To_;
                        if (client.Name != null)
                            tcpClient.Name = client.Name;

                        // Only the host parse and the rule-count check are inside the try. The
                        // conversions above it are outside.
                        try
                        {
                            if (client.Host != null)
                            {
                                // Try parsing in the IP address
                                System.Net.IPAddress ip = new System.Net.IPAddress(0);
                                
                                // IPAddress.TryParse returns false rather than throwing on bad
                                // text. On false, the host becomes 0.0.0.0.
                                if (System.Net.IPAddress.TryParse(client.Host, out ip))
                                {
                                    tcpClient.HostIP = ip;
                                }
                                else
                                {
                                    // For some reason it didn't parse in. Setting the client to zero??? probably not desired behavior for most customers
                                    tcpClient.HostIP = new System.Net.IPAddress(0);
                                }
                            }

                            // A stored Rules value must equal the count computed above, and an
                            // absent Rules value is accepted only when no rule uses the socket.
                            // Example: stored 3 with 2 matching rules clears the client, while
                            // absent with 0 matching rules keeps it. The rules themselves stay in
                            // their collections.
                            if ((client.Rules != null && tcpClient.RulesUsingThisClient != client.Rules) || (client.Rules == null && tcpClient.RulesUsingThisClient != 0)) 
                            {
                                // Mismatch between settings file and RulesUsingThisClient
                                if (prog != null)
                                {
                                    prog.Report(String.Format("Invalid rule count in Modbus TCP Client {0}, clearing client.  Read {1}, expected {2} ", tcpClient.ID, client.Rules, tcpClient.RulesUsingThisClient));
                                }

                                tcpClient.Clear();
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception inside the try disables the client and clears it.
                            AddToAppWatcherAction?.Report(string.Format("Invalid host in Modbus TCP Client {0}. Disabling client. Value: {1}", tcpClient.ID, client.Host));
                            tcpClient.Enabled = false;
                            tcpClient.Clear();
                        }


                        // Raised after all client fields are set, so listeners re-read IsFlexPort.
                        tcpClient.OnPropertyChanged("IsFlexPort");

                        // i advances only after a client element is applied. The break stops after
                        // NumberOfClients elements, so extra client elements are ignored and
                        // SocketCollection is never indexed past NumberOfClients - 1.
                        i++;
                        if (i >= ModbusTCP.NumberOfClients)
                            break;
                    }
                }
            }
            return true;
        }
               
        
        /// <summary>
        /// Loads the R2 ConfigurationElm in the same order and with the same rules as
        /// LoadElementsFromNewSchema, with three differences in what is read. RTU rules get no
        /// Port. Count is loaded for every rule, including unit 203 rules on R50 types. The Modbus
        /// TCP server port is not read. Returns false only for a null schema.
        /// </summary>
        public bool LoadElementsFromOldSchema(LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {            if (xmlSchema == null) //Couldn't open for reading or have other issue
                return false;

            // Clears all state first, with the same change events as the new-schema load.
            Clear();

            AddToAppWatcherAction = prog;



            //J1939
            if (xmlSchema.Canbuss.Count > 0)
            {
                AddToAppWatcherAction?.Report("Parsing canbus/j1939 settings");

                // Only Canbuss[0] is read.
                var canbus = xmlSchema.Canbuss[0];

                #region Attributes/J1939Config
                AddToAppWatcherAction?.Report("Parsing j1939 attributes settings");

                if (canbus.J1939 != null)
                {
                    var j1939elm = canbus.J1939;
                    if (j1939elm.Bip != null)
                        J1939Configuration.Attributes.BabblingIdiotProtection = Convert.ToInt32(j1939elm.Bip);
                    if (j1939elm.Flags != null)
                        J1939Configuration.Attributes.Flags = Convert.ToUInt32(j1939elm.Flags);

                    // Same choice between ranged and listed addressing as in the new-schema load:
                    // a present, non-zero Idrs means a range.
                    if (j1939elm.Idrs != null && ((int)j1939elm.Idrs) != 0) //This is a range
                    {
                        J1939Configuration.Attributes.UseRangedAddressing = true;
                        J1939Configuration.Attributes.StartIDRange = Convert.ToInt32(j1939elm.Idrs);
                        if (j1939elm.Idre != null)
                            J1939Configuration.Attributes.EndIDRange = Convert.ToInt32(j1939elm.Idre);
                    }
                    else
                    {
                        J1939Configuration.Attributes.UseRangedAddressing = false;
                        if (j1939elm.Id1 != null)
                            J1939Configuration.Attributes.ID1 = Convert.ToInt32(j1939elm.Id1);
                        if (j1939elm.Id2 != null)
                            J1939Configuration.Attributes.ID2 = Convert.ToInt32(j1939elm.Id2);
                        if (j1939elm.Id3 != null)
                            J1939Configuration.Attributes.ID3 = Convert.ToInt32(j1939elm.Id3);
                        if (j1939elm.Id4 != null)
                            J1939Configuration.Attributes.ID4 = Convert.ToInt32(j1939elm.Id4);
                        if (j1939elm.Id5 != null)
                            J1939Configuration.Attributes.ID5 = Convert.ToInt32(j1939elm.Id5);
                        if (j1939elm.Id6 != null)
                            J1939Configuration.Attributes.ID6 = Convert.ToInt32(j1939elm.Id6);
                        if (j1939elm.Id7 != null)
                            J1939Configuration.Attributes.ID7 = Convert.ToInt32(j1939elm.Id7);
                        if (j1939elm.Id8 != null)
                            J1939Configuration.Attributes.ID8 = Convert.ToInt32(j1939elm.Id8);
                    }

                    //Attributes.Enabled not applicable
                }
                #endregion

                #region J1939Name
                AddToAppWatcherAction?.Report("Parsing j1939 name settings");

                if (canbus.J1939n != null)
                {
                    var j1939nelm = canbus.J1939n;

                    // Fields are applied only when present. Mc is not read, so ManufacturerCode
                    // keeps its cleared value.
                    if (j1939nelm.Aac != null)
                        J1939Configuration.Name.ArbitraryAddressCapable = Convert.ToBoolean(j1939nelm.Aac);

                    if (j1939nelm.Ei != null)
                        J1939Configuration.Name.ECUInstance = Convert.ToInt32(j1939nelm.Ei);

                    if (j1939nelm.Fi != null)
                        J1939Configuration.Name.FunctionInstance = Convert.ToInt32(j1939nelm.Fi);

                    if (j1939nelm.In_ != null)
                        J1939Configuration.Name.IdentityNumber = (int)j1939nelm.In_;

                    if (j1939nelm.Ig != null)
                        J1939Configuration.Name.IndustryGroup = Convert.ToInt32(j1939nelm.Ig);

                    if (j1939nelm.Fn != null)
                        J1939Configuration.Name.J1939Function = Convert.ToInt32(j1939nelm.Fn);

                    //ManufacturerCode not applicable

                    if (j1939nelm.Vs != null)
                        J1939Configuration.Name.VehicleSystem = Convert.ToInt32(j1939nelm.Vs);

                    if (j1939nelm.Vsi != null)
                        J1939Configuration.Name.VehicleSystemInstance = Convert.ToInt32(j1939nelm.Vsi);

                    //Enabled is J1939.Enabled
                }

                #endregion

                #region CanbusConfig
                AddToAppWatcherAction?.Report("Parsing canbus/j1939 settings");
                if (canbus.Can != null)
                {
                    var canelm = canbus.Can;

                    if (canelm.Fil != null)
                        J1939Configuration.CanConfiguration.Filter = (uint)canelm.Fil;
                    if (canelm.Ver != null && Enum.IsDefined(typeof(CanSettings.CanBusVersion), Convert.ToInt32(canelm.Ver)))
                    {
                        J1939Configuration.CanConfiguration.CanBusVersionEnum = (CanSettings.CanBusVersion)canelm.Ver;
                    }

                    if (canelm.Baud != null)
                        J1939Configuration.CanConfiguration.Baud = (uint)canelm.Baud; //baud
                    if (canelm.Id != null)
                        J1939Configuration.CanConfiguration.ID = canelm.Id;
                    if (canelm.Priority != null)
                        J1939Configuration.CanConfiguration.Priority = canelm.Priority;
                    if (canelm.Length != null)
                        J1939Configuration.CanConfiguration.Length = canelm.Length;
                    //j1939n.enabled == true
                }
                #endregion

                if (xmlSchema.Canbuss[0].J1939txs != null)
                { // J1939Write
                    AddToAppWatcherAction?.Report("Load j1939 write rules");
                    // J1939 write and read rules load exactly as in the new-schema path, with each
                    // cap checked after the add.
                    foreach (var j1939Write in xmlSchema.Canbuss[0].J1939txs)
                    {

                        J1939Write newWrite = new J1939Write();
                        if (j1939Write.Addr != null)
                            newWrite.Address = (int)j1939Write.Addr;
                        if (j1939Write.Debug != null)
                            newWrite.Debug = (uint)j1939Write.Debug;
                        if (j1939Write.Dis != null)
                            newWrite.Disable = (int)j1939Write.Dis;
                        if (j1939Write.Flags != null)
                            newWrite.Flags = (uint)j1939Write.Flags;
                        if (j1939Write.Len != null)
                            newWrite.Length = (int)j1939Write.Len;
                        if (j1939Write.Pgn != null)
                            newWrite.PGN = (int)j1939Write.Pgn;

                        if (j1939Write.Prio != null)
                            newWrite.Priority = Convert.ToInt32(j1939Write.Prio);
                        else
                            newWrite.Priority = 8;

                        if (j1939Write.Reg != null)
                            newWrite.Register = (int)j1939Write.Reg;
                        if (j1939Write.Wid != null && Enum.IsDefined(typeof(J1939CommsBase.RegisterWidth), Convert.ToInt32(j1939Write.Wid)))
                            newWrite.LocalRegisterWidthEnum = (J1939CommsBase.RegisterWidth)j1939Write.Wid;
                        if (j1939Write.Name != null && DXMConfigUtilities.LegalCharacters(j1939Write.Name))
                            newWrite.Name = j1939Write.Name;
                        if (j1939Write.Rate != null)
                            newWrite.Rate = (ushort)j1939Write.Rate;

                        J1939WriteRules.Add(newWrite);

                        if (J1939WriteRules.Count() >= MaxJ1939WriteCount)
                        {
                            AddToAppWatcherAction?.Report(String.Format("\tToo many J1939 write rules.  Reading {0} J1939 write rules.", MaxJ1939WriteCount));
                            break;
                        }
                    }
                }

                if (xmlSchema.Canbuss[0].J1939rxs != null)
                {//J1939Read
                    AddToAppWatcherAction?.Report("Load j1939 read rules");
                    foreach (var j1939Read in xmlSchema.Canbuss[0].J1939rxs)
                    {

                        J1939Read newRead = new J1939Read();
                        if (j1939Read.Addr != null)
                            newRead.Address = (int)j1939Read.Addr;
                        if (j1939Read.Debug != null)
                            newRead.Debug = (uint)j1939Read.Debug;
                        if (j1939Read.Dis != null)
                            newRead.Disable = (int)j1939Read.Dis;
                        if (j1939Read.Flags != null)
                            newRead.Flags = (uint)j1939Read.Flags;
                        if (j1939Read.Len != null)
                            newRead.Length = (int)j1939Read.Len;
                        if (j1939Read.Pgn != null)
                            newRead.PGN = (int)j1939Read.Pgn;

                        if (j1939Read.Prio != null)
                            newRead.Priority = Convert.ToInt32(j1939Read.Prio);
                        else
                            newRead.Priority = 8;

                        if (j1939Read.Reg != null)
                            newRead.Register = (int)j1939Read.Reg;
                        if (j1939Read.Wid != null && Enum.IsDefined(typeof(J1939CommsBase.RegisterWidth), Convert.ToInt32(j1939Read.Wid)))
                            newRead.LocalRegisterWidthEnum = (J1939CommsBase.RegisterWidth)j1939Read.Wid;
                        if (j1939Read.Name != null && DXMConfigUtilities.LegalCharacters(j1939Read.Name))
                            newRead.Name = j1939Read.Name;

                        J1939ReadRules.Add(newRead);

                        if (J1939ReadRules.Count() >= MaxJ1939ReadCount)
                        {
                            AddToAppWatcherAction?.Report(String.Format("\tToo many J1939 read rules.  Reading {0} J1939 read rules.", MaxJ1939ReadCount));
                            break;
                        }
                    }
                }
            }

            //Rtu_Writes
            if (xmlSchema.Rtu_Writes.Count > 0)
            {
                AddToAppWatcherAction?.Report(String.Format("Parsing RTU write maps"));
                if (xmlSchema.Rtu_Writes[0].Rules != null)
                {
                    int i = 0;
                    // i gives 1-based positions for the invalid-rule messages, counting skipped
                    // elements too.
                    foreach (var ruleElm in xmlSchema.Rtu_Writes[0].Rules)
                    {
                        i++;
                        if (ruleElm.Localreg != null)
                        {
                            if (ruleElm.Remreg != null) //Valid in-use rule
                            {
                                RTUWrite newWrite = new RTUWrite();
                                newWrite.LocalReg = Convert.ToInt32(ruleElm.Localreg);
                                newWrite.RemoteRegister = Convert.ToInt32(ruleElm.Remreg);

                                // Count is copied for every rule here. CurrentDeviceType is not
                                // consulted anywhere in this method.
                                if (ruleElm.Count != null)
                                    newWrite.Count = Convert.ToInt32(ruleElm.Count);
                                if (ruleElm.Mask != null)
                                    newWrite.MaskVal = (UInt32)ruleElm.Mask;
                                if (ruleElm.Offset != null)
                                    newWrite.Offset = (double)ruleElm.Offset;
                                // Port is not read in this path, so the rules keep their default
                                // port. A present Poll makes a polling rule, converted at
                                // 10,000,000 ticks per second. Otherwise the rule is a delta rule.
                                if (ruleElm.Poll != null)
                                {
                                    newWrite.RuleType = RTUWrite.RTUWriteRuleType.Polling;
                                    newWrite.PollTimeSpan = new TimeSpan((long)(10000000 * (double)ruleElm.Poll));
                                }
                                else
                                {
                                    newWrite.RuleType = RTUWrite.RTUWriteRuleType.Delta;
                                    if (ruleElm.Delta != null)
                                        newWrite.DeltaVal = (int)ruleElm.Delta;
                                    if (ruleElm.Minquiet != null)
                                        newWrite.MinQuiet = (double)ruleElm.Minquiet;
                                    if (ruleElm.Maxquiet != null)
                                        newWrite.MaxQuiet = (double)ruleElm.Maxquiet;
                                }
                                if (ruleElm.Scale != null)
                                    newWrite.Scale = (double)ruleElm.Scale;
                                if (ruleElm.Swapped != null)
                                    newWrite.Swapped = Convert.ToInt32(ruleElm.Swapped);
                                if (ruleElm.Unit != null)
                                    newWrite.Unit = Convert.ToInt32(ruleElm.Unit);
                                if (ruleElm.Remtype != null)
                                    newWrite.RemoteType = ruleElm.Remtype;
                                if (ruleElm.Remfmt != null)
                                    newWrite.RemoteFormat = ruleElm.Remfmt;
                                if (ruleElm.Name != null)
                                    newWrite.Name = ruleElm.Name;

                                if (ruleElm.Fill != null)
                                    newWrite.Fill = Convert.ToUInt16(ruleElm.Fill);
                                if (ruleElm.Flags != null)
                                    newWrite.Flags = Convert.ToUInt32(ruleElm.Flags);

                                newWrite.ClearRegisterUsageLists();
                                if (newWrite.InUse)
                                {
                                    newWrite.AntiCleanUp();
                                    WriteMaps.Add(newWrite);
                                }
                                else AddToAppWatcherAction?.Report(String.Format("\tWrite rule {0} is invalid", i));

                                if (WriteMaps.Count() >= MaxWriteMapCount)
                                {
                                    AddToAppWatcherAction?.Report(String.Format("\tToo many write rules.  Reading {0} write rules.", MaxWriteMapCount));
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            //Rtu_Reads
            if (xmlSchema.Rtu_Reads.Count > 0)
            {
                AddToAppWatcherAction?.Report(String.Format("Parsing RTU read maps"));
                if (xmlSchema.Rtu_Reads[0].Rules != null)
                {
                    int i = 0;
                    foreach (var ruleElm in xmlSchema.Rtu_Reads[0].Rules)
                    {
                        i++;
                        if (ruleElm.Localreg != null)
                        {
                            if (ruleElm.Remreg != null)
                            {
                                // Same register-group check as the new-schema loader, so RegFile
                                // must already be set.
                                if (RegFile.InRange(Convert.ToInt32(ruleElm.Localreg), false) != RegisterFile.RegisterGroup.None) // Local AuxiliaryIO register only
                                {
                                    RTURead newRead = new RTURead();
                                    newRead.LocalReg = Convert.ToInt32(ruleElm.Localreg);
                                    newRead.RemoteRegister = Convert.ToInt32(ruleElm.Remreg);

                                    // Copied regardless of unit or device type.
                                    if (ruleElm.Count != null)
                                        newRead.Count = Convert.ToInt32(ruleElm.Count);
                                    if (ruleElm.Eventreg != null)
                                        newRead.EventReg = Convert.ToInt32(ruleElm.Eventreg);
                                    if (ruleElm.Mask != null)
                                        newRead.MaskVal = (UInt32)ruleElm.Mask;
                                    if (ruleElm.Offset != null)
                                        newRead.Offset = (double)ruleElm.Offset;
                                    // Poll in seconds becomes ticks. For example, 0.5 gives
                                    // 5,000,000.
                                    if (ruleElm.Poll != null)
                                        newRead.PollTimeSpan = new TimeSpan((long)(10000000 * (double)ruleElm.Poll));
                                    if (ruleElm.Scale != null)
                                        newRead.Scale = (double)ruleElm.Scale;
                                    if (ruleElm.Swapped != null)
                                        newRead.Swapped = Convert.ToInt32(ruleElm.Swapped);
                                    if (ruleElm.Unit != null)
                                        newRead.Unit = Convert.ToInt32(ruleElm.Unit);
                                    if (ruleElm.Remtype != null)
                                        newRead.RemoteType = ruleElm.Remtype;
                                    if (ruleElm.Remfmt != null)
                                        newRead.RemoteFormat = ruleElm.Remfmt;
                                    if (ruleElm.Name != null)
                                        newRead.Name = ruleElm.Name;

                                    if (ruleElm.Default_ != null)
                                        newRead.Default = (double)ruleElm.Default_;
                                    if (ruleElm.Maxfail != null)
                                        newRead.MaxFail = (ushort)ruleElm.Maxfail;
                                    if (ruleElm.Flags != null)
                                        newRead.Flags = Convert.ToUInt32(ruleElm.Flags);

                                    newRead.ClearRegisterUsageLists();
                                    if (newRead.InUse)
                                    {
                                        newRead.AntiCleanUp();
                                        ReadMaps.Add(newRead);
                                    }
                                    else
                                    {
                                        newRead.ClearRegisterUsageLists();
                                        AddToAppWatcherAction?.Report(String.Format("\tRead rule {0} is invalid", i));
                                    }

                                    if (ReadMaps.Count() >= MaxReadMapCount)
                                    {
                                        AddToAppWatcherAction?.Report(String.Format("\tToo many read rules.  Reading {0} read rules.", MaxReadMapCount));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Modbus
            if (xmlSchema.Modbus_Tcps.Count > 0)
            {
                ModbusTCP.ModbusTCPRule tempRule;
                if (xmlSchema.Modbus_Tcps[0].Clicfg != null)
                {
                    var clicfg = xmlSchema.Modbus_Tcps[0].Clicfg;

                    //Main client config
                    if (clicfg.Enabled != null)
                        ModbusTCPManager.MainClientConfig.EnabledInt = Convert.ToInt32(clicfg.Enabled);
                    if (clicfg.Flags != null)
                        ModbusTCPManager.MainClientConfig.Flags = (int)clicfg.Flags;
                    if (clicfg.Flex != null)
                        ModbusTCPManager.MainClientConfig.FlexEntry = Convert.ToInt32(clicfg.Flex);
                    if (clicfg.Sud != null)
                        ModbusTCPManager.MainClientConfig.StartupDelayInt = (int)clicfg.Sud;
                }

                // Only Enabled and Inact are read for the server, so its port stays as Clear left
                // it.
                if (xmlSchema.Modbus_Tcps[0].Server != null)
                {
                    var server = xmlSchema.Modbus_Tcps[0].Server;
                    if (server.Enabled != null)
                        ModbusTCPManager.MainModbusTCPServer.Enabled = (byte)server.Enabled;
                    if (server.Inact != null)
                        ModbusTCPManager.MainModbusTCPServer.Timeout = (uint)server.Inact;
                }

                // Rules load before clients so that the counts below can be computed. Absent or
                // undefined Mode values are skipped.
                foreach (var rule in xmlSchema.Modbus_Tcps[0].Rules)
                {
                    if (rule.Mode != null)
                    {
                        if (Enum.IsDefined(typeof(ModbusTCP.ModbusTCPRule.RuleMode), Convert.ToInt32(rule.Mode)))
                        {
                            if ((int)rule.Mode == (int)ModbusTCP.ModbusTCPRule.RuleMode.Read)
                                tempRule = new ModbusTCP.ModbusTCPReadRule();
                            else if ((int)rule.Mode == (int)ModbusTCP.ModbusTCPRule.RuleMode.Write)
                                tempRule = new ModbusTCP.ModbusTCPWriteRule();
                            else //none value
                                tempRule = new ModbusTCP.ModbusTCPRule();

                            if (rule.Count != null)
                                tempRule.Count = (int)rule.Count;
                            if (rule.Enabled != null)
                                tempRule.Enabled = Convert.ToBoolean(rule.Enabled);
                            if (rule.Flags != null)
                                tempRule.Flags = (int)rule.Flags;
                            if (rule.Idx != null)
                                tempRule.SocketInUse = Convert.ToInt32(rule.Idx); //client
                            if (rule.Regl != null)
                                tempRule.LocalReg = Convert.ToInt32(rule.Regl);
                            if (rule.Id != null)
                                tempRule.ModbusID = Convert.ToInt32(rule.Id);
                            if (rule.Name != null)
                                tempRule.Name = rule.Name;
                            if (rule.Regr != null)
                                tempRule.RemoteReg = Convert.ToInt32(rule.Regr);

                            if (tempRule is ModbusTCP.ModbusTCPReadRule)
                                ModbusTCPManager.ModbusTCPReadRules.Add((ModbusTCP.ModbusTCPReadRule)tempRule);
                            else if (tempRule is ModbusTCP.ModbusTCPWriteRule)
                                ModbusTCPManager.ModbusTCPWriteRules.Add((ModbusTCP.ModbusTCPWriteRule)tempRule);
                        }
                    }
                }

                if (xmlSchema.Modbus_Tcps[0].Clients != null)
                {
                    ModbusTCP.Client tcpClient;
                    int i = 0;
                    // Same positional mapping and NumberOfClients limit as in the new-schema path.
                    foreach (var client in xmlSchema.Modbus_Tcps[0].Clients)
                    {
                        tcpClient = ModbusTCPManager.SocketCollection[i];

                        int oldCount = ModbusTCPManager.ModbusTCPReadRules.Where(readRule => readRule.SocketInUse == tcpClient.ID).Select(readRule => 1).Count();
                        oldCount += ModbusTCPManager.ModbusTCPWriteRules.Where(writeRule => writeRule.SocketInUse == tcpClient.ID).Select(writeRule => 1).Count();
                        tcpClient.RulesUsingThisClient = oldCount;

                        if (client.Enabled != null)
                            tcpClient.Enabled = Convert.ToBoolean(client.Enabled);
                        if (client.Port != null)
                            tcpClient.Port = Convert.ToInt32(client.Port);
                        if (client.Flags != null)
                            tcpClient.Flags = (int)client.Flags;
                        if (client.Rate != null)
                            tcpClient.RateInt = (int)client.Rate;
                        if (client.To_ != null)
                            tcpClient.TimeoutInt = (int)client.To_;
                        if (client.Name != null)
                            tcpClient.Name = client.Name;

                        try
                        {
                            if (client.Host != null)
                            {
                                // Try parsing in the IP address
                                System.Net.IPAddress ip = new System.Net.IPAddress(0);

                                if (System.Net.IPAddress.TryParse(client.Host, out ip))
                                {
                                    tcpClient.HostIP = ip;
                                }
                                else
                                {
                                    // For some reason it didn't parse in. Setting the client to zero??? probably not desired behavior for most customers
                                    tcpClient.HostIP = new System.Net.IPAddress(0);
                                }
                            }

                            // A mismatch between the stored and computed rule counts clears the
                            // client.
                            if ((client.Rules != null && tcpClient.RulesUsingThisClient != client.Rules) || (client.Rules == null && tcpClient.RulesUsingThisClient != 0))
                            {
                                // Mismatch between settings file and RulesUsingThisClient
                                if (prog != null)
                                {
                                    prog.Report(String.Format("Invalid rule count in Modbus TCP Client {0}, clearing client.  Read {1}, expected {2} ", tcpClient.ID, client.Rules, tcpClient.RulesUsingThisClient));
                                }

                                tcpClient.Clear();
                            }
                        }
                        catch (Exception)
                        {
                            AddToAppWatcherAction?.Report(string.Format("Invalid host in Modbus TCP Client {0}. Disabling client. Value: {1}", tcpClient.ID, client.Host));
                            tcpClient.Enabled = false;
                            tcpClient.Clear();
                        }


                        tcpClient.OnPropertyChanged("IsFlexPort");

                        i++;
                        if (i >= ModbusTCP.NumberOfClients)
                            break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Raises timing values on one port to at least freshPollTime seconds and never lowers
        /// anything. Example with freshPollTime 0.5: a polling write at 0.2 and a read at 0.3 both
        /// become 0.5. A delta write with MinQuiet 0.2 and MaxQuiet 0 gets MinQuiet 0.5 and keeps
        /// MaxQuiet 0. A rule already at 1.0 is untouched. Port defaults to 0.
        /// </summary>
        public void UpdateMinimumPollTime(double freshPollTime, UInt16 port = 0)
        {
            // These queries are lazy, and their predicates read the very values being changed.
            // Each is turned into a list before its loop, so the set of rules is fixed before any
            // edit.
            IEnumerable<RTUWrite> wPollTimes = WriteMaps.Cast<RTUWrite>().Where(x => (x.Port == port) && (x.RuleType == RTUWrite.RTUWriteRuleType.Polling) && (x.Poll < freshPollTime));
            IEnumerable<RTUWrite> wDeltaTimes = WriteMaps.Cast<RTUWrite>().Where(x => (x.Port == port) && (x.RuleType==RTUWrite.RTUWriteRuleType.Delta) && ((x.MinQuiet < freshPollTime) || (x.MaxQuiet < freshPollTime) ));
            IEnumerable<RTURead> rTimes = ReadMaps.Cast<RTURead>().Where( y => (y.Port == port) && (y.Poll < freshPollTime));

            // Converts seconds to TimeSpan ticks at 10,000,000 ticks per second, so one TimeSpan
            // serves every polling write and read.
            TimeSpan ts = new TimeSpan((long)(10000000 * freshPollTime));
            foreach (var w in wPollTimes.ToList()) //All of these are polling rules, so they must be increased
            {
                w.PollTimeSpan = ts;
            }

            foreach (var r in rTimes.ToList())
            {
                r.PollTimeSpan = ts;
            }

            foreach (var w in wDeltaTimes.ToList())
            {
                // A quiet time of 0 can match the query through the other quiet value but is left
                // at 0. Each quiet value is raised only if it is positive and below freshPollTime.
                if ((w.MaxQuiet > 0) && (w.MaxQuiet < freshPollTime))
                {
                    w.MaxQuiet = freshPollTime; //If value is blank or already set properly, skip
                }
                if((w.MinQuiet > 0) && (w.MinQuiet < freshPollTime)) 
                {
                    w.MinQuiet = freshPollTime; //If value is blank or already set properly, skip
                }
            }
        }

        #region INotifyProptertyChanged
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument. Every property notification also raises FileChanged, so changes such as
        /// ShowInternalRTURules mark the file changed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }

        #endregion

        #region Events

        /// <summary>
        /// This object is the first entry in fileChangedCollection, so FileChangedHandler is
        /// attached here too.
        /// </summary>
        public event EventHandler? FileChanged;
        /// <summary>
        /// Public, so other code can raise the event. Internal callers pass null EventArgs.
        /// </summary>
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        #endregion

        #region MinVersion
        /// <summary>
        /// Returns the highest MinFirmwareVersion among all RTU maps, plus the J1939 rules and
        /// settings when J1939 is in use, or 1.0.0 if no item needs more. Example: items needing
        /// 1.0.0, 2.1.0 and 1.5.0 give 2.1.0.
        /// </summary>
        public Version MinFirmwareVersion
        {
            get
            {
                Version baseVersion = new Version("1.0.0");
                Version rtnVal;
                List<IMinFirmwareVersion> fwList = new List<IMinFirmwareVersion>();
                fwList.AddRange(ReadMaps);
                fwList.AddRange(WriteMaps);
                // Same J1939 inclusion test as AddElementsToSchema. The three sibling properties
                // below repeat it, so all four work on the same set of items.
                if (this.J1939Configuration.InUse || this.J1939ReadRules.Count > 0 || this.J1939WriteRules.Count > 0) //NOTE: This may not even matter, since the don't add an item to the counted list if it's not of interest
                {
                    fwList.AddRange(J1939ReadRules);
                    fwList.AddRange(J1939WriteRules);
                    fwList.Add(this.J1939Configuration);
                }
                
                IEnumerable<IMinFirmwareVersion> q = fwList.Where(x => x.MinFirmwareVersion > baseVersion);
                
                
                if (q.ToList().Count == 0)
                    rtnVal = baseVersion;
                else
                {
                    List<IMinFirmwareVersion> qList = q.ToList();
                    // Comparing y to x sorts in descending order, so the first element holds the
                    // highest version.
                    qList.Sort((x, y) => y.MinFirmwareVersion.CompareTo(x.MinFirmwareVersion));
                    rtnVal = qList.FirstOrDefault().MinFirmwareVersion;
                }
                    
                
                return rtnVal;
            }
        }

        /// <summary>
        /// Reports the reason of the item that sets MinFirmwareVersion. With no items at all, it
        /// returns Reason.Value. When no item needs more than 1.0.0, it returns the first item's
        /// reason, which is the first read map if any exist. List.Sort is not stable, so among
        /// items tied at the highest version, any one may supply the reason.
        /// </summary>
        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                Version baseVersion = new Version("1.0.0");
                FirmwareNotification.Reason rtnVal;

                List<IMinFirmwareVersion> fwList = new List<IMinFirmwareVersion>();
                fwList.AddRange(ReadMaps);
                fwList.AddRange(WriteMaps);
                if (this.J1939Configuration.InUse || this.J1939ReadRules.Count > 0 || this.J1939WriteRules.Count > 0) //NOTE: This may not even matter, since the don't add an item to the counted list if it's not of interest
                {
                    fwList.AddRange(J1939ReadRules);
                    fwList.AddRange(J1939WriteRules);
                    fwList.Add(this.J1939Configuration);
                }
                
                IEnumerable<IMinFirmwareVersion> q = fwList.Where(x => x.MinFirmwareVersion > baseVersion);


                if (fwList.Count == 0)
                    rtnVal = FirmwareNotification.Reason.Value;
                else if (q.ToList().Count == 0)
                    rtnVal = fwList.FirstOrDefault().SourceOfConcern;
                else
                {
                    List<IMinFirmwareVersion> qList = q.ToList();
                    qList.Sort((x, y) => y.MinFirmwareVersion.CompareTo(x.MinFirmwareVersion));
                    rtnVal = qList.FirstOrDefault().SourceOfConcern;
                }

                return rtnVal;
            }
        }
        /// <summary>
        /// Text from the same item that SourceOfConcern picks: the highest-version item, or the
        /// first item when none exceeds 1.0.0, or an empty list when there are no items.
        /// </summary>
        public List<string> Verbiage
        {
            get
            {
                Version baseVersion = new Version("1.0.0");
                List<string> rtnVal = new List<string>();
                
                List<IMinFirmwareVersion> fwList = new List<IMinFirmwareVersion>();
                fwList.AddRange(ReadMaps);
                fwList.AddRange(WriteMaps);
                if (this.J1939Configuration.InUse || this.J1939ReadRules.Count > 0 || this.J1939WriteRules.Count > 0) //NOTE: This may not even matter, since the don't add an item to the counted list if it's not of interest
                {
                    fwList.AddRange(J1939ReadRules);
                    fwList.AddRange(J1939WriteRules);
                    fwList.Add(this.J1939Configuration);
                }
                
                IEnumerable <IMinFirmwareVersion> q = fwList.Where(x => x.MinFirmwareVersion > baseVersion);


                if (fwList.Count > 0)
                {
                    if (q.ToList().Count == 0)
                        rtnVal = fwList.FirstOrDefault().Verbiage;
                    else
                    {
                        List<IMinFirmwareVersion> qList = q.ToList();
                        qList.Sort((x, y) => y.MinFirmwareVersion.CompareTo(x.MinFirmwareVersion));
                        rtnVal = qList.FirstOrDefault().Verbiage;
                    }

                }
                return rtnVal;
            }
        }

        /// <summary>
        /// Returns the most restrictive compatibility list. Items whose list is as long as the full
        /// set of DXMPrefix values are ignored, and among the rest the list with the fewest entries
        /// is returned as it is. With no restricting items, the full list of prefixes is returned.
        /// Example: lists of 3 and 5 entries give the 3-entry list.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> rtnVal = new List<FirmwareNotification.DXMPrefix>();
                IEnumerable<List<FirmwareNotification.DXMPrefix>> temp;

                List<FirmwareNotification.DXMPrefix> defaultlist = new List<FirmwareNotification.DXMPrefix>();
                defaultlist.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));



                List<IMinFirmwareVersion> fwList = new List<IMinFirmwareVersion>();
                fwList.AddRange(ReadMaps);
                fwList.AddRange(WriteMaps);
                if (this.J1939Configuration.InUse || this.J1939ReadRules.Count > 0 || this.J1939WriteRules.Count > 0) //NOTE: This may not even matter, since the don't add an item to the counted list if it's not of interest
                {
                    fwList.AddRange(J1939ReadRules);
                    fwList.AddRange(J1939WriteRules);
                    fwList.Add(this.J1939Configuration);
                }


                // A lazy query that is re-run on each ToList below.
                temp = fwList.Where(x => x.FWPartNumberCompatibility.Count < defaultlist.Count).Select(x => x.FWPartNumberCompatibility);

                rtnVal = defaultlist;
                if (temp != null)
                {
                    if (temp.ToList().Count > 0)
                    {
                        // OrderBy is stable and ascending, so First gives the shortest list, and
                        // the earliest item wins ties.
                        var temp2 = temp.ToList().OrderBy(coll => coll.Count);
                        if (temp2 != null)
                        {
                            if (temp2.ToList().Count > 0)
                                rtnVal = temp2.First();
                        }
                    }
                }
                
                return rtnVal;
            }
        }
        #endregion
    }
}
