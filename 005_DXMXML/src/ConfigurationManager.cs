/*
 * Holds the gateway's configuration objects and moves their settings between them and the
 * generated XML configuration schema, in both directions. Each loader first resets every child
 * with Clear and then copies in only the attributes the XML actually contains. AddElementsToSchema
 * writes the children back out and shapes the RTU and IO-Link nodes according to the current
 * device type. CurrentDeviceType therefore has to be set before a load or a save, because it
 * decides port names, bus counts and the special port-0 handling. Poll times leave through the
 * constructor's callback, and one FileChangedHandler is attached to every registered child's
 * FileChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;

namespace DXMXML
{
    /// <summary>
    /// Also acts as an IMinFirmwareVersion in its own right: its MinFirmwareVersion,
    /// SourceOfConcern, Verbiage and part-number list are built from its children's values. It
    /// raises FileChanged itself from OnPropertyChanged, which is why it also registers itself as
    /// one of the FileChanged sources.
    /// </summary>
    public class ConfigurationManager : IMinFirmwareVersion, INotifyPropertyChanged, IFileChanged
    {
        #region Private Consts and Fields
        /// <summary>
        /// Receives a poll time and a bus port number. SelectMinimumPollTime calls it once per UART
        /// bus through Invoke, without a null check. The constructor reaches that call through the
        /// CurrentDeviceType setter, so the delegate passed in must not be null.
        /// </summary>
        private System.Action<double, ushort> UpdatePollTimeAction { get; set; }

        /// <summary>
        /// Progress sink for short status strings such as "Parsing GPS". Every use goes through
        /// ?.Report, so null simply means no reports are sent. Each loader replaces it with its own
        /// prog argument, and that value is then also used by later saves.
        /// </summary>
        private IProgress<string> AddToAppWatcherAction = null;

        /// <summary>
        /// Every object whose FileChanged event should reach FileChangedHandler: the child
        /// configuration objects, the RS-485 device, each UART bus, the Modbus server and this
        /// instance itself. The IO-Link buses and the timekeepers are not in it.
        /// </summary>
        private List<IFileChanged> fileChangedCollection;
        /// <summary>
        /// The handler that was last attached through FileChangedHandler. It is kept so the setter
        /// can detach exactly that delegate before attaching a new one.
        /// </summary>
        private EventHandler fileChangedHandler;

        //mirror an enum in the .Net Micro Framework
        //only unique enumeration names will be replicated, actual values can overlap but will not be the same when they get to the FmW
        const int NUM_TIMEKEEPERS = 3; //no attribute currently
        const int NUM_ASTROCLOCK = 1; //no attribute currently
        const int NUM_GPS = 1; //no attribute currently
        const int NUM_MASTERMODE = 1; //no attribute currently
        const int NUM_RTUDEVICE = 1; //no attribute currently
        const int NUM_RTUSERVER = 1; //no attribute currently
        const int NUM_SCRIPTS = 1; //no attribute currently

        /// <summary>
        /// Sets how many RTUBus objects the constructor creates, with ports 0 through 5. It is also
        /// the length of the poll-time array in SelectMinimumPollTime, where array index i is
        /// paired with AllUARTBuses[i].
        /// </summary>
        const ushort MAX_NUM_UARTBUSES = 6;
        #endregion

        #region public Constructor
        /// <summary>
        /// The build order matters. The RS-485 device and all UART buses must exist before
        /// CurrentDeviceType is first assigned, because its setter runs SelectMinimumPollTime and
        /// UpdateUARTBusSettings, and both read those objects. FileChangedHandler is not attached
        /// here; it only reaches the objects that are in fileChangedCollection at the time the
        /// property is set.
        /// </summary>
        public ConfigurationManager(System.Action<double, ushort> updatePollAction, IProgress<string> progress = null)
        {
            this.UpdatePollTimeAction = updatePollAction;

            //initialize object members
            this.fileChangedCollection = new List<IFileChanged>();

            //Configuration child items
            this.MasterMode = new MasterMode();
            // Registering the child here lets a later FileChangedHandler assignment subscribe to
            // its FileChanged event.
            this.fileChangedCollection.Add(this.MasterMode);

            this.ScriptFile = new Script();
            this.fileChangedCollection.Add(this.ScriptFile);

            this.AstroClock = new AstroClock();
            this.fileChangedCollection.Add(this.AstroClock);

            this.GPSDevice = new GPS();
            this.fileChangedCollection.Add(this.GPSDevice);

            // The list is created with exactly NUM_TIMEKEEPERS blank entries. TimeKeeperDefault
            // then overwrites the entries at indexes 0, 1 and 2 with the external, internal and
            // network defaults.
            this.TimeKeeperCollection = new List<TimeKeeper>(NUM_TIMEKEEPERS);
            for (var c = 0; c < NUM_TIMEKEEPERS; c++)
            {
                this.TimeKeeperCollection.Add(new TimeKeeper());
            }

            this.TimeKeeperDefault();

            //RTU Objects
            this.RS485Bus = new RTUDevice();
            // Whenever the RS-485 device reports a line-silence change, poll times are recomputed
            // for every bus, not only for this device.
            RS485Bus.UpdateLineSilence = SelectMinimumPollTime;

            this.AllUARTBuses = new List<RTUBus>();
            for (uint i = 0; i < MAX_NUM_UARTBUSES; i++)
            {
                // Port numbers match list positions, so AllUARTBuses[n].Port == n. The new-schema
                // loader relies on this when it uses a port number as an index. Each bus gets the
                // same recompute callback as the RS-485 device.
                AllUARTBuses.Add(new RTUBus((ushort)i, "4", SelectMinimumPollTime));
            }

            // At this point _currentDeviceType still holds the enum's default value. The names and
            // CommType set here are replaced a few lines later when CurrentDeviceType is assigned,
            // because that setter calls UpdateUARTBusSettings again.
            UpdateUARTBusSettings();
            OnPropertyChanged("AllUARTBusPortOptions");

            //this only works if the device is set to the Exosense right away, otherwise it will get scrambled when the DXM prefix is selected
            this.MasterMode.Buffer43_Deactivated = () => { this.RS485Bus.ThisUnit = 0; };
            // Both lambdas read CurrentDeviceType when they are invoked, not when they are
            // created. Activation therefore gives ThisUnit 0 on DXM700 and DXM1200 and 1 on every
            // other prefix, based on whatever type is set at that moment.
            this.MasterMode.Buffer43_Activated = () => { this.RS485Bus.ThisUnit = (CurrentDeviceType == FirmwareNotification.DXMPrefix.DXM700 || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXM1200) ? 0 : 1; }; //Your a Client if it is a DXM100/200

            // This runs the full setter. Poll times go out through UpdatePollTimeAction, UART port
            // names and CommType are refreshed, and PropertyChanged and FileChanged fire. That is
            // why every bus has to be built before this line.
            CurrentDeviceType = FirmwareNotification.DXMPrefix.DXM100; // this prevents an I/O Link subnode.

            fileChangedCollection.Add(RS485Bus);
            foreach (RTUBus rb in AllUARTBuses)
            {
                fileChangedCollection.Add(rb);
            }

            this.ModbusSlave = new RTUServer();

            AllIOLinkBuses = new List<IOLinkBus>();
            // IO-Link buses are numbered from 1 up to MaxIOBusCount and all of them are created no
            // matter which device is selected. IOLinkBuses later exposes only the first
            // IOLinkBusCount of them.
            for (ushort i = 1; i <= CompatibilityCheck.MaxIOBusCount; i++)
            {
                AllIOLinkBuses.Add(new IOLinkBus(i));
            }
            OnPropertyChanged("IOLinkBuses");

            this.fileChangedCollection.Add(this.ModbusSlave);

            // Because this instance is in its own collection, FileChangedHandler also receives the
            // FileChanged events raised by OnPropertyChanged.
            this.fileChangedCollection.Add(this);

            // The reporter is stored last, so none of the setup work above is reported through it.
            this.AddToAppWatcherAction = progress;
        }
        /// <summary>
        /// Gives each UART bus a display name and CommType that suit the current device. The name
        /// defaults to "Port " plus the port number, for example "Port 2". It is replaced only when
        /// RTUBusPortsByDevice has an entry for both the device type and that port. CommType comes
        /// from the device alone, so every bus gets the same value.
        /// </summary>
        public void UpdateUARTBusSettings()
        {
            foreach (RTUBus rb in AllUARTBuses)
            {
                string name = "Port " + rb.Port;
                if (CompatibilityCheck.RTUBusPortsByDevice.ContainsKey(CurrentDeviceType) && CompatibilityCheck.RTUBusPortsByDevice[CurrentDeviceType].ContainsKey(rb.Port))
                {
                    name = CompatibilityCheck.RTUBusPortsByDevice[CurrentDeviceType][rb.Port];
                }
                rb.PortName = name;
                rb.CommType = CompatibilityCheck.GetRTUBusCommTypeByDevice(CurrentDeviceType);
            }
        }
        #endregion

        #region public Properties
        public EventHandler FileChangedHandler
        {
            get { return fileChangedHandler; }
            set
            {
                // First detaches the previously stored handler, then attaches the new one on each
                // registered source. Assigning null therefore unsubscribes everything, and
                // assigning the same handler twice does not leave a duplicate subscription.
                foreach (IFileChanged item in fileChangedCollection)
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

                // The field is updated only after the loop, because the loop still needs the old
                // value to unsubscribe it.
                fileChangedHandler = value;
            }
        }

        public GPS GPSDevice { get; }
        public AstroClock AstroClock { get; }
        public MasterMode MasterMode { get; }
        public RTUServer ModbusSlave { get; }
        public RTUDevice RS485Bus { get; }
        public List<RTUBus> AllUARTBuses { get; }
        /// <summary>
        /// The subset of AllUARTBuses whose port appears in RTUBase.UARTPortOptions, in list order.
        /// A new list is built on every read, so adding to the result does not change AllUARTBuses.
        /// </summary>
        public List<RTUBus> UARTBuses { get { return AllUARTBuses.Cast<RTUBus>().Where(x => RTUBase.UARTPortOptions.Contains(x.Port)).ToList(); } }
        /// <summary>
        /// Port numbers of all UART buses in list order; after construction this is 0, 1, 2, 3, 4,
        /// 5. It returns an empty list when AllUARTBuses is null.
        /// </summary>
        public List<ushort> AllUARTBusPortOptions
        {
            get
            {
                var _options = new List<ushort>();
                if (AllUARTBuses != null)
                {
                    foreach (RTUBus item in AllUARTBuses)
                    {
                        _options.Add(item.Port);
                    }
                }

                return _options;
            }
        }

        public List<IOLinkBus> AllIOLinkBuses { get; }
        /// <summary>
        /// The first IOLinkBusCount entries for the current device. For example, a count of 2
        /// returns the buses for ports 1 and 2. GetRange throws if that count is larger than the
        /// number of buses built from MaxIOBusCount.
        /// </summary>
        public List<IOLinkBus> IOLinkBuses { get { return AllIOLinkBuses.GetRange(0, (int)CompatibilityCheck.IOLinkBusCount(this.CurrentDeviceType)); } }
        public Script ScriptFile { get; }
        /// <summary>
        /// Holds the timekeeper entries; TimeKeeperDefault keeps the list at NUM_TIMEKEEPERS. The
        /// loaders replace entries by position and never change the list's length.
        /// </summary>
        private List<TimeKeeper> TimeKeeperCollection { get; set; }

        private FirmwareNotification.DXMPrefix _currentDeviceType { get; set; }
        /// <summary>
        /// Internal device selector that drives port naming, bus counts and which schema nodes are
        /// written. Each assignment triggers poll-time callbacks and change notifications, even
        /// when the value does not change.
        /// </summary>
        internal FirmwareNotification.DXMPrefix CurrentDeviceType
        {
            get { return _currentDeviceType; }
            set
            {
                _currentDeviceType = value;
                SelectMinimumPollTime(); //this will just trick the application watcher into thinking there is a new value, which it will consider when checking compatibility or generating a message
                // Port names and CommType depend on the device, so they are recomputed after every
                // change of device type.
                UpdateUARTBusSettings(); 
                OnPropertyChanged("CurrentDeviceType");
                OnPropertyChanged("IOLinkBuses");
            }
        }


        #endregion

        #region public Methods
        /// <summary>
        /// Writes each section into element [0] of its schema collection, either by adding that
        /// element or by replacing whatever was there. The sections are astro clock, GPS, client
        /// mode, RTU device and buses, RTU server, script, timekeepers, and IO-Link when the device
        /// supports it. It returns true on every path that finishes.
        /// </summary>
        public bool AddElementsToSchema(LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm xmlSchema)
        {
            // Added to make sure there are only one of certain nodes when crossing over from a DXM_R2 gateway
            this.AddToAppWatcherAction?.Report("Add astro clock");
            // This add-or-replace step repeats for every section. Only index 0 is written, so any
            // content previously held under that element is replaced by the fresh one.
            if (xmlSchema.Astro_Clocks.Count == 0)
            {
                xmlSchema.Astro_Clocks.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Astro_ClockElm());
            }
            else
            {
                xmlSchema.Astro_Clocks[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Astro_ClockElm();
            }

            // DSTBool becomes byte 0 or 1, and ZoneEnum becomes its signed numeric value, so
            // offsets west of UTC can be negative.
            xmlSchema.Astro_Clocks[0].Set = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Astro_ClockElm.SetElm()
            {
                Dst = Convert.ToByte(AstroClock.DSTBool),
                Lat = AstroClock.LatDouble,
                Lon = AstroClock.LonDouble,
                Zone = Convert.ToSByte(AstroClock.ZoneEnum)
            };

            this.AddToAppWatcherAction?.Report("Add GPS");
            if (xmlSchema.Gpss.Count == 0)
            {
                xmlSchema.Gpss.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.GpsElm());
            }
            else
            {
                xmlSchema.Gpss[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.GpsElm();
            }

            // GPS values are copied field by field. Addr and Enabled are narrowed to bytes, and
            // Flags, LogRate and Poll are passed through unchanged.
            xmlSchema.Gpss[0].Unit = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.GpsElm.UnitElm()
            {
                Addr = Convert.ToByte(GPSDevice.Addr),
                Enabled = Convert.ToByte(GPSDevice.Enabled),
                Flags = GPSDevice.Flags,
                Lograte = GPSDevice.LogRate,
                Poll = GPSDevice.Poll
            };

            this.AddToAppWatcherAction?.Report("Add client mode");
            if (xmlSchema.Master_Modes.Count == 0)
            {
                xmlSchema.Master_Modes.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Master_ModeElm());
            }
            else
            {
                xmlSchema.Master_Modes[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Master_ModeElm();
            }

            xmlSchema.Master_Modes[0].Mode = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Master_ModeElm.ModeElm()
            {
                Opt = Convert.ToByte(MasterMode.Opt),
                State = Convert.ToByte(MasterMode.State)
            };
            // Flags and Map are written only when the object reports them present and Opt is not
            // 1. With Opt equal to 1 the Mode element carries only Opt and State.
            if (MasterMode.FlagsIsPresent && MasterMode.Opt != 1)
            {
                xmlSchema.Master_Modes[0].Mode.Flags = Convert.ToByte(MasterMode.Flags);
            }
            if (MasterMode.MapIsPresent && MasterMode.Opt != 1)
            {
                xmlSchema.Master_Modes[0].Mode.Map = Convert.ToByte(MasterMode.Map);
            }

            this.AddToAppWatcherAction?.Report("Add RTU device");
            if (xmlSchema.Rtu_Devices.Count == 0)
            {
                xmlSchema.Rtu_Devices.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Rtu_DeviceElm());
            }
            else
            {
                xmlSchema.Rtu_Devices[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Rtu_DeviceElm();
            }
            // Dev is written only on devices that use the RTU device node. On the others the
            // Rtu_Device element stays empty unless buses are added below.
            if (CompatibilityCheck.UsesRTUDev(_currentDeviceType))
            {
                // Derives ThisUnit from client mode on every save. Opt 0 gives ThisUnit 1 and any
                // other Opt gives 0, which replaces any value the Buffer43 lambdas set earlier.
                RS485Bus.ThisUnit = this.MasterMode.Opt == 0 ? 1 : 0; //Exosense is a client!!!

                // On DXM1200B2 and DXM1200X2 the RTU device takes its line settings from the UART
                // bus on port 0, while Commtype and ThisUnit still come from RS485Bus.
                if (CurrentDeviceType == FirmwareNotification.DXMPrefix.DXM1200B2 || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXM1200X2)
                {
                    RTUBus b2Port0 = UARTBuses.Find(rtuBus => rtuBus.Port == 0);

                    // If port 0 is not among UARTBuses, Dev is not written and the freshly created
                    // element keeps whatever defaults the schema class gives it.
                    if (b2Port0 != null)
                    {
                        xmlSchema.Rtu_Devices[0].Dev = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Rtu_DeviceElm.DevElm()
                        {
                            Baud = Convert.ToUInt32(b2Port0.Baud),
                            Commtype = RS485Bus.CommType,
                            Data = Convert.ToByte(b2Port0.DataBits),
                            Parity = Convert.ToByte(b2Port0.Parity),
                            Stop = Convert.ToByte(b2Port0.StopBits),
                            Rate = b2Port0.Rate,
                            ThisUnit = Convert.ToByte(RS485Bus.ThisUnit),
                            Timeout = b2Port0.TimeOut
                        };
                    }
                }
                else
                {
                    xmlSchema.Rtu_Devices[0].Dev = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Rtu_DeviceElm.DevElm()
                    {
                        Baud = Convert.ToUInt32(RS485Bus.Baud),
                        Commtype = RS485Bus.CommType,
                        Data = Convert.ToByte(RS485Bus.DataBits),
                        Parity = Convert.ToByte(RS485Bus.Parity),
                        Stop = Convert.ToByte(RS485Bus.StopBits),
                        Rate = RS485Bus.Rate,
                        ThisUnit = Convert.ToByte(RS485Bus.ThisUnit),
                        Timeout = RS485Bus.TimeOut
                    };
                }
            }
            // Each UART bus that the device supports is written as its own Bus child, taking line
            // settings from the bus itself.
            if (CompatibilityCheck.UsesRTUBus(_currentDeviceType))
            {
                foreach (RTUBus item in UARTBuses)
                {
                    if (CompatibilityCheck.SupportsRTUPort(_currentDeviceType, item.Port))
                    {
                        var inBus = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Rtu_DeviceElm.BusElm()
                        {
                            Baud = Convert.ToUInt32(item.Baud),
                            Commtype = CompatibilityCheck.GetRTUBusCommTypeByDevice(_currentDeviceType), //only use firmware defaults (hide the value, no option to show physical port on screen)
                            Data = Convert.ToByte(item.DataBits),
                            Parity = Convert.ToByte(item.Parity),
                            Stop = Convert.ToByte(item.StopBits),
                            Rate = item.Rate,
                            ThisUnit = Convert.ToByte(item.ThisUnit),
                            Timeout = item.TimeOut
                        };
                        // The Port attribute is written only when the device has more than one RTU
                        // bus. A single-bus file leaves it out, and the new-schema loader maps a
                        // bus without a port back to port 0.
                        if (CompatibilityCheck.RTUBusCount(_currentDeviceType) > 1)
                        {
                            inBus.Port = item.Port;
                        }

                        xmlSchema.Rtu_Devices[0].Buses.Add(inBus);
                    }
                }
            }

            this.AddToAppWatcherAction?.Report("Add RTU server");
            if (xmlSchema.Rtu_Servers.Count == 0)
            {
                xmlSchema.Rtu_Servers.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Rtu_ServerElm());
            }
            else
            {
                xmlSchema.Rtu_Servers[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Rtu_ServerElm();
            }

            //B2:1200X2 uses the gateway to master the B2
            if (CurrentDeviceType == FirmwareNotification.DXMPrefix.DXM1200B2 || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXM1200X2)
            {
                // On B2 and X2 devices the Modbus server also uses port 0's line settings, with
                // only CommType taken from ModbusSlave. No Rate is written for the server.
                RTUBus b2Port0 = UARTBuses.Find(rtuBus => rtuBus.Port == 0);

                if (b2Port0 != null)
                {
                    xmlSchema.Rtu_Servers[0].Dev = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Rtu_ServerElm.DevElm()
                    {
                        Baud = Convert.ToUInt32(b2Port0.Baud),
                        Commtype = ModbusSlave.CommType,
                        Data = Convert.ToByte(b2Port0.DataBits),
                        Parity = Convert.ToByte(b2Port0.Parity),
                        Stop = Convert.ToByte(b2Port0.StopBits),
                        Timeout = b2Port0.TimeOut
                    };
                }
            }
            else //B2:700 - normal Modbus server from old models
            {
                // On the other devices every server field comes from ModbusSlave, which uses a
                // property named Timeout rather than TimeOut.
                xmlSchema.Rtu_Servers[0].Dev = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Rtu_ServerElm.DevElm()
                {
                    Baud = Convert.ToUInt32(ModbusSlave.Baud),
                    Commtype = ModbusSlave.CommType,
                    Data = Convert.ToByte(ModbusSlave.DataBits),
                    Parity = Convert.ToByte(ModbusSlave.Parity),
                    Stop = Convert.ToByte(ModbusSlave.StopBits),
                    Timeout = ModbusSlave.Timeout
                };
            }

            this.AddToAppWatcherAction?.Report("Add scriptfiles");
            if (xmlSchema.Scripts.Count == 0)
            {
                xmlSchema.Scripts.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.ScriptsElm());
            }
            else
            {
                xmlSchema.Scripts[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.ScriptsElm();
            }

            xmlSchema.Scripts[0].Script = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.ScriptsElm.ScriptElm()
            {
                Enabled = Convert.ToByte(ScriptFile.Enabled),
                Path = ScriptFile.Path,
                Baud = Convert.ToUInt32(ScriptFile.Baud),
                Data = Convert.ToByte(ScriptFile.DataBits),
                Parity = Convert.ToByte(ScriptFile.Parity),
                Stop = Convert.ToByte(ScriptFile.StopBits)
            };
            // Delay is written only when positive and Flow only when non-zero, so zero values
            // leave those optional attributes out of the file.
            if (ScriptFile.Delay > 0)
            {
                xmlSchema.Scripts[0].Script.Delay = ScriptFile.Delay;
            }
            if (ScriptFile.FlowControl != 0)
            {
                xmlSchema.Scripts[0].Script.Flow = ScriptFile.FlowControl;
            }
            // The TCP client, TCP server and UDP attributes and the flag byte are written only
            // while the script is enabled (Enabled == 1). Each transport also needs its own
            // Enabled flag to be set.
            if (ScriptFile.Enabled == 1) //script running
            {
                if (ScriptFile.TCPClientEnabled)
                {
                    xmlSchema.Scripts[0].Script.Ipc = Convert.ToString(ScriptFile.TCPClientIPAddress);
                    xmlSchema.Scripts[0].Script.Tcpc = Convert.ToByte(ScriptFile.TCPClientEnabledInt);
                    xmlSchema.Scripts[0].Script.Portc = ScriptFile.TCPClientPort;
                }
                if (ScriptFile.TCPServerEnabled)
                {
                    xmlSchema.Scripts[0].Script.Ips = Convert.ToString(ScriptFile.TCPServerIPAddress);
                    xmlSchema.Scripts[0].Script.Tcps = Convert.ToByte(ScriptFile.TCPServerEnabledInt);
                    xmlSchema.Scripts[0].Script.Ports = ScriptFile.TCPServerPort;
                }
                if (ScriptFile.UDPEnabled)
                {
                    xmlSchema.Scripts[0].Script.Ipu = Convert.ToString(ScriptFile.UDPIPAddress);
                    xmlSchema.Scripts[0].Script.Udp = Convert.ToByte(ScriptFile.UDPEnabledInt);
                    xmlSchema.Scripts[0].Script.Portu = ScriptFile.UDPPort;
                }
                // The whole Flags enum is converted to one byte. It is written only when at least
                // one bit is set.
                if ((uint)ScriptFile.Flag != 0)
                {
                    xmlSchema.Scripts[0].Script.Flags = Convert.ToByte(ScriptFile.Flag);
                }
                
            }

            this.AddToAppWatcherAction?.Report("Add timekeepers");
            // After TimeKeeperDefault the collection always holds three entries, so in practice
            // this branch always runs and writes three Timekeeper children.
            if (TimeKeeperCollection.Count > 0)
            {
                // Added to make sure there are only one of certain nodes when crossing over from a DXM_R2 gateway
                if (xmlSchema.Timekeepers.Count == 0)
                {
                    xmlSchema.Timekeepers.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.TimekeepersElm());
                }
                else
                {
                    xmlSchema.Timekeepers[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.TimekeepersElm();
                }
                foreach (TimeKeeper item in TimeKeeperCollection)
                {
                    var newTimekeeper = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.TimekeepersElm.TimekeeperElm()
                    {
                        Name = item.Name,
                        Interval = item.Interval,
                        Enabled = Convert.ToByte(item.Enabled),
                        Address = item.AddressIP.ToString(),
                        Priority = Convert.ToByte(item.Priority)
                    };
                    xmlSchema.Timekeepers[0].Timekeepers.Add(newTimekeeper);
                }
            }

            //If FW version then add IO-Link Configuration
            if (CompatibilityCheck.UsesIOLink(this.CurrentDeviceType))
            {
                this.AddToAppWatcherAction?.Report("Add IO-Link");
                if (this.IOLinkBuses.Count > 0)
                {
                    if (xmlSchema.Io_Links.Count == 0)
                    {
                        xmlSchema.Io_Links.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Io_LinkElm());
                    }
                    else
                    {
                        xmlSchema.Io_Links[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Io_LinkElm();
                    }

                    foreach (IOLinkBus item in this.IOLinkBuses)
                    {
                        // Enum settings are written as their numeric values, ushort for mode,
                        // validation and IQ behaviour and uint for the input configs. The loader
                        // casts those numbers back to the same enums.
                        var newBus = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Io_LinkElm.BusElm()
                        {
                            Mode = (ushort)item.PortMode,
                            Validate = (ushort)item.ValidationBackup,
                            Iq = (ushort)item.Input2IQBehavior,
                            Cycle = item.PortCycleTime,
                            Vendor = item.VendorID,
                            Device = item.DeviceID,
                            Input1 = (uint)item.Input1AdvancedConfig,
                            Input2 = (uint)item.Input2AdvancedConfig,
                            Port = item.Port
                        };
                        xmlSchema.Io_Links[0].Buses.Add(newBus);
                    }
                }
            }

            // There is no false return here; any failure during conversion surfaces as an
            // exception instead.
            return true;
        }
        /// <summary>
        /// Works out one poll time per UART bus and pushes each one out through
        /// UpdatePollTimeAction. Each bus starts from the RS-485 rate and is raised to its own rate
        /// when it holds valid UART data and uses RTU buses. For example, RS-485 at 0.5 with port 1
        /// valid at 2.0 sends (2.0, 1), while port 2 at 0.2 sends (0.5, 2).
        /// </summary>
        private void SelectMinimumPollTime()
        {
            double[] pollTimes = new double[MAX_NUM_UARTBUSES];

            //Set some defaults for UARTing USB as compared to native serial port
            for (ushort i = 0; i < AllUARTBuses.Count; i++)
            {
                pollTimes[i] = RS485Bus.RateDouble; //defaulted to RS485 first in case there is an issue in the loop
            }

            // Bus rates are considered only on devices that use RTU buses. On other devices every
            // port receives the RS-485 rate.
            if (CompatibilityCheck.UsesRTUBus(this.CurrentDeviceType))
            {
                for (var i = 0; i < AllUARTBuses.Count; i++)
                {
                    if (AllUARTBuses[i].ValidUARTData && AllUARTBuses[i].RateDouble > pollTimes[i])
                    {
                        pollTimes[i] = AllUARTBuses[i].RateDouble;
                    }
                }
            }

            for (ushort i = 0; i < AllUARTBuses.Count; i++)
            {
                // The callback is invoked for every bus on every recompute, including buses whose
                // value did not change.
                UpdatePollTimeAction.Invoke(pollTimes[i], AllUARTBuses[i].Port);
            }
        }
        /// <summary>
        /// Returns the larger of the RS-485 rate and the rate of the bus on the given port. The bus
        /// rate counts only when it is valid and the device uses RTU buses. For example, with
        /// RS-485 at 1.0 and port 0 valid at 3.0 the result is 3.0; if port 0's data is not valid
        /// the result is 1.0. The loop stops at the first matching port whose rate is higher.
        /// </summary>
        public double GetMinimumPollTime(ushort port = 0)
        {
            var validRate = this.RS485Bus.RateDouble;
            if (CompatibilityCheck.UsesRTUBus(this.CurrentDeviceType))
            {
                foreach (RTUBus item in this.AllUARTBuses)
                {
                    if (item.Port == port && item.ValidUARTData && item.RateDouble > validRate)
                    {
                        validRate = item.RateDouble;
                        break;
                    }
                }
            }

            return validRate;
        }

        /// <summary>
        /// Reports whether the timekeepers differ from a fresh TimeKeeper. Each entry is compared
        /// with the == operator of TimeKeeper.
        /// </summary>
        private bool TimeKeeperInitialized()
        {
            var result = true;
            var dfltTimeKeeper = new TimeKeeper();
            var matchCount = 0;

            foreach (TimeKeeper item in TimeKeeperCollection)
            {
                if (item == dfltTimeKeeper)
                {
                    matchCount++;
                }
            }

            // The result is false when all three entries equal the blank instance, or when the
            // list holds fewer than three entries. Any other combination gives true.
            if (matchCount == NUM_TIMEKEEPERS || TimeKeeperCollection.Count < NUM_TIMEKEEPERS)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Forces the list to exactly NUM_TIMEKEEPERS entries, padding with blank TimeKeepers or
        /// keeping only the first three. It then overwrites those three with fixed defaults,
        /// changing the existing objects in place rather than replacing them.
        /// </summary>
        private void TimeKeeperDefault()
        {
            //Only allow the first 3 TimeKeepers as newer DXM 6.3.16 does allow more and DXM 100 does not allow any
            if (TimeKeeperCollection.Count < NUM_TIMEKEEPERS)
            {
                while (TimeKeeperCollection.Count < NUM_TIMEKEEPERS)
                {
                    TimeKeeperCollection.Add(new TimeKeeper());
                }
            }
            if (TimeKeeperCollection.Count > NUM_TIMEKEEPERS)
            {
                // Take builds a new list, so the list object held before this line is not the one
                // kept.
                TimeKeeperCollection = TimeKeeperCollection.Take(NUM_TIMEKEEPERS).ToList();
            }

            // Index 0 is the only timekeeper enabled by default. Its priority of 3 is the highest
            // of the three, and internal and network get 2 and 1.
            TimeKeeperCollection[0].Enabled = 1;
            TimeKeeperCollection[0].Interval = 0;
            TimeKeeperCollection[0].Priority = 3;
            TimeKeeperCollection[0].Name = "external";
            TimeKeeperCollection[0].Address = "";

            TimeKeeperCollection[1].Enabled = 0;
            TimeKeeperCollection[1].Interval = 0;
            TimeKeeperCollection[1].Priority = 2;
            TimeKeeperCollection[1].Name = "internal";
            TimeKeeperCollection[1].Address = "";

            TimeKeeperCollection[2].Enabled = 0;
            TimeKeeperCollection[2].Interval = 0;
            TimeKeeperCollection[2].Priority = 1;
            TimeKeeperCollection[2].Name = "network";
            TimeKeeperCollection[2].Address = "0.0.0.0";
        }

        /// <summary>
        /// Resets every child to its own defaults and the timekeepers to TimeKeeperDefault. IO-Link
        /// buses are cleared in place. CurrentDeviceType and the registered event handlers are left
        /// untouched, so the device has to be chosen before a load and stays chosen after it.
        /// </summary>
        public void Clear()
        {
            this.MasterMode.Clear();
            this.GPSDevice.Clear();
            this.RS485Bus.Clear();
            foreach (RTUBus rb in this.AllUARTBuses)
            {
                rb.Clear();
            }
            this.ModbusSlave.Clear();
            this.ScriptFile.Clear();
            this.AstroClock.Clear();
            // Timekeepers have no Clear of their own here; they are reset by rewriting the three
            // default entries.
            this.TimeKeeperDefault();

            foreach (IOLinkBus ib in this.AllIOLinkBuses)
            {
                ib.Clear();
            }
        }

        /// <summary>
        /// Loads the current-generation schema in this order: IO-Link, timekeepers, script, RTU
        /// device with buses and server, client mode, GPS, astro clock. Only attributes present in
        /// the XML overwrite the cleared defaults. It returns false only for a null schema, and
        /// true otherwise.
        /// </summary>
        public bool LoadElementsFromNewSchema(LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {
            if (xmlSchema == null)
                return false;

            // Clearing first means a setting missing from this file cannot keep its value from a
            // previously loaded file.
            Clear();
            // The new reporter replaces the one given to the constructor and stays in place for
            // later saves, even when it is null.
            AddToAppWatcherAction = prog;

            #region IO-Link
            if (xmlSchema.Io_Links.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing IO-Link");
                // Entries are matched by position, not by Port. At most one entry per existing
                // IO-Link bus is read, so extra XML entries are ignored.
                var busCollection = xmlSchema.Io_Links[0].Buses.Take(this.AllIOLinkBuses.Count);
                int i = 0;
                foreach (LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Io_LinkElm.BusElm bus in busCollection)
                {
                    // An entry without a Port leaves the cleared bus in its slot, but i still
                    // advances. The next entry therefore still goes to the following slot.
                    if (bus.Port.HasValue)
                    {
                        // A new IOLinkBus replaces the cleared one, so any attribute absent from
                        // the XML takes the IOLinkBus constructor default. Because the whole
                        // object is swapped, anything holding a reference to the old bus no longer
                        // sees it.
                        var iobus = new IOLinkBus(bus.Port.GetValueOrDefault());

                        if (bus.Mode.HasValue)
                        {
                            iobus.PortMode = (IOLinkBus.IOLinkPortMode)bus.Mode.GetValueOrDefault();
                        }
                        if (bus.Validate.HasValue)
                        {
                            iobus.ValidationBackup = (IOLinkBus.IOLinkValidationBackup)bus.Validate.GetValueOrDefault();
                        }
                        if (bus.Iq.HasValue)
                        {
                            iobus.Input2IQBehavior = (IOLinkBus.IOLinkIQBehavior)bus.Iq.GetValueOrDefault();
                        }
                        if (bus.Cycle.HasValue)
                        {
                            iobus.PortCycleTime = bus.Cycle.GetValueOrDefault();
                        }
                        if (bus.Vendor.HasValue)
                        {
                            iobus.VendorID = bus.Vendor.GetValueOrDefault();
                        }
                        if (bus.Device.HasValue)
                        {
                            iobus.DeviceID = bus.Device.GetValueOrDefault();
                        }
                        if (bus.Input1.HasValue)
                        {
                            iobus.Input1AdvancedConfig = (IOLinkBus.IOLinkInput1AdvancedConfig)bus.Input1.GetValueOrDefault();
                        }
                        if (bus.Input2.HasValue)
                        {
                            iobus.Input2AdvancedConfig = (IOLinkBus.IOLinkInput2AdvancedConfig)bus.Input2.GetValueOrDefault();
                        }
                        this.AllIOLinkBuses[i] = iobus;
                    }
                    i++;
                }

                // The notification tells bindings that the IOLinkBuses list was rebuilt.
                OnPropertyChanged("IOLinkBuses");
            }
            #endregion

            #region Timekeepers
            if (xmlSchema.Timekeepers.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing timekeepers");
                // At most three entries are read, each filling slot 0, 1 or 2 in order. With one
                // XML timekeeper, slot 0 is replaced and slots 1 and 2 keep the internal and
                // network defaults from Clear.
                var tkCollection = xmlSchema.Timekeepers[0].Timekeepers.Take(NUM_TIMEKEEPERS);
                TimeKeeper newTimeKeeper;
                int i = 0;
                foreach (LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.TimekeepersElm.TimekeeperElm item in tkCollection)
                {
                    // A blank TimeKeeper is used instead of the slot's default. Attributes missing
                    // from a supplied entry therefore take the TimeKeeper constructor values, not
                    // the external, internal or network defaults.
                    newTimeKeeper = new TimeKeeper();
                    if (item.Interval.HasValue)
                    {
                        newTimeKeeper.Interval = (int)item.Interval.GetValueOrDefault();
                    }
                    if (item.Enabled.HasValue)
                    {
                        newTimeKeeper.Enabled = Convert.ToInt32(item.Enabled);
                    }
                    IPAddress ip = new IPAddress(0); //seed value so that we can attempt to parse a ip address from incoming text
                    // An address that cannot be parsed leaves AddressIP at the new TimeKeeper's
                    // value instead of failing the load.
                    if (item.Address != null && IPAddress.TryParse(item.Address, out ip))
                    {
                        newTimeKeeper.AddressIP = ip;
                    }
                    if (item.Priority.HasValue)
                    {
                        newTimeKeeper.Priority = item.Priority.GetValueOrDefault();
                    }
                    if (item.Name != null)
                    {
                        newTimeKeeper.Name = item.Name;
                    }

                    // The slot is replaced with a new object, so the default instance that was
                    // there before is dropped.
                    TimeKeeperCollection[i] = newTimeKeeper;
                    i++;
                }
            }
            #endregion

            #region ScriptFiles
            if (xmlSchema.Scripts.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing scriptfiles");
                if (xmlSchema.Scripts[0].Script != null)
                {
                    var xmlScriptFile = xmlSchema.Scripts[0].Script;

                    if (xmlScriptFile.Enabled.HasValue)
                    {
                        ScriptFile.Enabled = Convert.ToInt32(xmlScriptFile.Enabled);
                    }
                    if (xmlScriptFile.Path != null)
                    {
                        ScriptFile.Path = xmlScriptFile.Path;
                    }
                    if (xmlScriptFile.Baud.HasValue)
                    {
                        ScriptFile.Baud = (uint)xmlScriptFile.Baud.GetValueOrDefault();
                    }
                    if (xmlScriptFile.Data.HasValue)
                    {
                        ScriptFile.DataBits = Convert.ToInt32(xmlScriptFile.Data);
                    }
                    if (xmlScriptFile.Parity.HasValue)
                    {
                        ScriptFile.Parity = Convert.ToInt32(xmlScriptFile.Parity);
                    }
                    if (xmlScriptFile.Stop.HasValue)
                    {
                        ScriptFile.StopBits = Convert.ToInt32(xmlScriptFile.Stop);
                    }
                    if (xmlScriptFile.Flow.HasValue)
                    {
                        ScriptFile.FlowControl = xmlScriptFile.Flow.GetValueOrDefault();
                    }

                    if (xmlScriptFile.Tcpc.HasValue)
                    {
                        ScriptFile.TCPClientEnabledInt = Convert.ToInt32(xmlScriptFile.Tcpc);
                    }
                    if (xmlScriptFile.Tcps.HasValue)
                    {
                        ScriptFile.TCPServerEnabledInt = Convert.ToInt32(xmlScriptFile.Tcps);
                    }
                    if (xmlScriptFile.Udp.HasValue)
                    {
                        ScriptFile.UDPEnabledInt = Convert.ToInt32(xmlScriptFile.Udp);
                    }

                    if (xmlScriptFile.Portc.HasValue)
                    {
                        ScriptFile.TCPClientPort = xmlScriptFile.Portc.GetValueOrDefault();
                    }
                    if (xmlScriptFile.Ports.HasValue)
                    {
                        ScriptFile.TCPServerPort = xmlScriptFile.Ports.GetValueOrDefault();
                    }
                    if (xmlScriptFile.Portu.HasValue)
                    {
                        ScriptFile.UDPPort = xmlScriptFile.Portu.GetValueOrDefault();
                    }
                    //new can have multiple flags, need to masks these out
                    if (xmlScriptFile.Flags.HasValue)
                    {    //alarmscriptstate, alarmonscripterror, autorun, restartonscripterror
                        // Every defined Script.Flags value whose bits overlap the XML byte is ORed
                        // into ScriptFile.Flag. For example, a byte holding the bits of two flag
                        // values sets both. An enum member whose value is 0 can never match this
                        // test.
                        foreach (Script.Flags item in Enum.GetValues(typeof(Script.Flags)))
                        {
                            if ((xmlScriptFile.Flags.GetValueOrDefault() & Convert.ToByte(item)) > 0)
                            {
                                ScriptFile.Flag |= item;
                            }
                        }
                    }
                    IPAddress ip = new IPAddress(0x0); //seed value so that we can attempt to parse a ip address from incoming text
                    if (xmlScriptFile.Ipc != null && IPAddress.TryParse(xmlScriptFile.Ipc, out ip))
                    {
                        ScriptFile.TCPClientIPAddress = ip;
                    }
                    if (xmlScriptFile.Ips != null && IPAddress.TryParse(xmlScriptFile.Ips, out ip))
                    {
                        ScriptFile.TCPServerIPAddress = ip;
                    }
                    if (xmlScriptFile.Ipu != null && IPAddress.TryParse(xmlScriptFile.Ipu, out ip))
                    {
                        ScriptFile.UDPIPAddress = ip;
                    }

                    // Unlike the other fields, Delay is set explicitly to 0 when the attribute is
                    // missing, rather than being left at whatever Clear set.
                    if (xmlScriptFile.Delay.HasValue)
                    {
                        ScriptFile.Delay = xmlScriptFile.Delay.GetValueOrDefault();
                    }
                    else
                    {
                        ScriptFile.Delay = 0;
                    }
                }
            }
            #endregion

            #region RTU Device
            if (xmlSchema.Rtu_Devices.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing RTU device(s)");
                //New ones need to check for both buses and the single bus Rtu_Device
                //temporarily remove the update silence so that not any update causes an event to fire OnPropertyChanged
                RS485Bus.UpdateLineSilence = null;
                foreach (RTUBus item in AllUARTBuses)
                {
                    item.UpdateLineSilence = null;
                }

                // Keeps the last Bus entry with Port 0 among the entries that are read. Only B2
                // and X2 devices use it, to feed the RS-485 device and the server.
                LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.Rtu_DeviceElm.BusElm port0Settings = null;
                if (xmlSchema.Rtu_Devices[0].Buses != null)
                {
                    // At most as many entries as there are UART buses (six after construction) are
                    // processed, whatever the file contains.
                    for (var i = 0; i < Math.Min(this.AllUARTBuses.Count, xmlSchema.Rtu_Devices[0].Buses.Count); i++)
                    {
                        var newBus = xmlSchema.Rtu_Devices[0].Buses[i];

                        // An entry with no Port updates bus 0 below but is not stored here,
                        // because a missing Port does not compare equal to 0.
                        if (newBus.Port == 0)
                        {
                            port0Settings = newBus;
                        }

                        //the configuraiton doesnt know how many ports, it is firmware or user dependant, only parse what the code can legally support
                        var dictPosition = -1;
                        foreach (RTUBus item in this.AllUARTBuses)
                        {
                            // A missing Port maps to port 0, which matches single-bus files
                            // written without the attribute. A port not present among
                            // AllUARTBuses, for example 9, leaves dictPosition at -1 and the entry
                            // is skipped.
                            if (newBus.Port == null && item.Port == 0 || newBus.Port == item.Port)
                            {
                                dictPosition = item.Port;
                                break;
                            }
                        }

                        if (dictPosition >= 0)
                        {
                            if (newBus.Baud.HasValue)
                            {
                                // The port number is used directly as a list index. That works
                                // because the constructor gives the bus at index n port n.
                                AllUARTBuses[dictPosition].Baud = (uint)newBus.Baud.GetValueOrDefault();
                            }
                            if (newBus.Data.HasValue)
                            {
                                AllUARTBuses[dictPosition].DataBits = Convert.ToInt32(newBus.Data);
                            }
                            if (newBus.Parity.HasValue)
                            {
                                AllUARTBuses[dictPosition].Parity = Convert.ToInt32(newBus.Parity);
                            }
                            if (newBus.Stop.HasValue)
                            {
                                AllUARTBuses[dictPosition].StopBits = Convert.ToInt32(newBus.Stop);
                            }
                            if (newBus.Timeout.HasValue)
                            {
                                AllUARTBuses[dictPosition].TimeOut = (double)newBus.Timeout;
                            }
                            if (newBus.Rate.HasValue)
                            {
                                AllUARTBuses[dictPosition].Rate = (int)newBus.Rate.GetValueOrDefault();
                            }
                        }
                    }
                }

                // Announces that the port list may have changed, which also raises FileChanged
                // through OnPropertyChanged.
                OnPropertyChanged("AllUARTBusPortOptions");

                // This branch needs the device type to be set before loading and a Port 0 bus
                // entry in the file. When both hold, Dev and the Rtu_Servers section are ignored
                // and port 0's settings feed both RS485Bus and ModbusSlave.
                if ((CurrentDeviceType == FirmwareNotification.DXMPrefix.DXM1200B2 || CurrentDeviceType == FirmwareNotification.DXMPrefix.DXM1200X2) && port0Settings != null)
                {
                    this.AddToAppWatcherAction?.Report("Parsing RTU client based on RTU bus for Port 0");
                    if (port0Settings.Baud.HasValue)
                    {
                        RS485Bus.Baud = (uint)port0Settings.Baud.GetValueOrDefault();
                    }
                    if (port0Settings.Data.HasValue)
                    {
                        RS485Bus.DataBits = Convert.ToInt32(port0Settings.Data);
                    }
                    if (port0Settings.Parity.HasValue)
                    {
                        RS485Bus.Parity = Convert.ToInt32(port0Settings.Parity);
                    }
                    if (port0Settings.Stop.HasValue)
                    {
                        RS485Bus.StopBits = Convert.ToInt32(port0Settings.Stop);
                    }
                    if (port0Settings.Timeout.HasValue)
                    {
                        RS485Bus.TimeOut = (double)port0Settings.Timeout;
                    }
                    if (port0Settings.Rate.HasValue)
                    {
                        RS485Bus.Rate = (int)port0Settings.Rate.GetValueOrDefault();
                    }

                    this.AddToAppWatcherAction?.Report("Parsing RTU server based on RTU bus for Port 0");
                    if (port0Settings.Baud.HasValue)
                    {
                        ModbusSlave.Baud = (uint)port0Settings.Baud.GetValueOrDefault();
                    }
                    if (port0Settings.Data.HasValue)
                    {
                        ModbusSlave.DataBits = Convert.ToInt32(port0Settings.Data);
                    }
                    if (port0Settings.Parity.HasValue)
                    {
                        ModbusSlave.Parity = Convert.ToByte(port0Settings.Parity);
                    }
                    if (port0Settings.Stop.HasValue)
                    {
                        ModbusSlave.StopBits = Convert.ToInt32(port0Settings.Stop);
                    }
                    if (port0Settings.Timeout.HasValue)
                    {
                        ModbusSlave.Timeout = (double)port0Settings.Timeout;
                    }
                    // CommType for the server can only come from port 0's entry here; RS485Bus
                    // keeps its cleared CommType in this branch.
                    if (port0Settings.Commtype != null)
                    {
                        ModbusSlave.CommType = port0Settings.Commtype;
                    }
                }
                else //standard behavior
                {
                    // On all other devices, or when no port 0 entry was found, RS485Bus is read
                    // from Dev. A missing Dev is reported but does not stop the load.
                    if (xmlSchema.Rtu_Devices[0].Dev != null)
                    {
                        var xmlRTUDevice = xmlSchema.Rtu_Devices[0].Dev;

                        if (xmlRTUDevice.Baud.HasValue)
                        {
                            RS485Bus.Baud = (uint)xmlRTUDevice.Baud.GetValueOrDefault();
                        }
                        if (xmlRTUDevice.Data.HasValue)
                        {
                            RS485Bus.DataBits = Convert.ToInt32(xmlRTUDevice.Data);
                        }
                        if (xmlRTUDevice.Parity.HasValue)
                        {
                            RS485Bus.Parity = Convert.ToInt32(xmlRTUDevice.Parity);
                        }
                        if (xmlRTUDevice.Stop.HasValue)
                        {
                            RS485Bus.StopBits = Convert.ToInt32(xmlRTUDevice.Stop);
                        }
                        if (xmlRTUDevice.Timeout.HasValue)
                        {
                            RS485Bus.TimeOut = (double)xmlRTUDevice.Timeout;
                        }
                        if (xmlRTUDevice.Rate.HasValue)
                        {
                            RS485Bus.Rate = (int)xmlRTUDevice.Rate.GetValueOrDefault();
                        }
                    }
                    else
                    {
                        this.AddToAppWatcherAction?.Report("Missing rtu_device device entry");
                    }

                    // Because this sits inside the Rtu_Devices block, server settings are read
                    // only when the file also contains an Rtu_Device element.
                    if (xmlSchema.Rtu_Servers.Count > 0)
                    {
                        this.AddToAppWatcherAction?.Report("Parsing RTU server");
                        if (xmlSchema.Rtu_Servers[0].Dev != null)
                        {
                            var xmlRTUServer = xmlSchema.Rtu_Servers[0].Dev;

                            if (xmlRTUServer.Baud.HasValue)
                            {
                                ModbusSlave.Baud = (uint)xmlRTUServer.Baud.GetValueOrDefault();
                            }
                            if (xmlRTUServer.Data.HasValue)
                            {
                                ModbusSlave.DataBits = Convert.ToInt32(xmlRTUServer.Data);
                            }
                            if (xmlRTUServer.Parity.HasValue)
                            {
                                ModbusSlave.Parity = Convert.ToByte(xmlRTUServer.Parity);
                            }
                            if (xmlRTUServer.Stop.HasValue)
                            {
                                ModbusSlave.StopBits = Convert.ToInt32(xmlRTUServer.Stop);
                            }
                            if (xmlRTUServer.Timeout.HasValue)
                            {
                                ModbusSlave.Timeout = (double)xmlRTUServer.Timeout;
                            }
                            if (xmlRTUServer.Commtype != null)
                            {
                                ModbusSlave.CommType = xmlRTUServer.Commtype;
                            }
                        }
                    }
                }

                // The single recompute after all the assignments sends poll times once per bus.
                // The callbacks are then reattached so later user edits trigger recomputation
                // again.
                SelectMinimumPollTime();
                RS485Bus.UpdateLineSilence = SelectMinimumPollTime;
                foreach (RTUBus item in AllUARTBuses)
                {
                    item.UpdateLineSilence = SelectMinimumPollTime;
                }
            }
            #endregion

            #region Supervisor Modes/Client Mode
            if (xmlSchema.Master_Modes.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing client mode");
                if (xmlSchema.Master_Modes[0].Mode != null)
                {
                    var xmlMasterMode = xmlSchema.Master_Modes[0].Mode;

                    if (xmlMasterMode.Opt.HasValue)
                    {
                        MasterMode.Opt = Convert.ToInt32(xmlMasterMode.Opt);
                    }
                    if (xmlMasterMode.State.HasValue)
                    {
                        MasterMode.State = Convert.ToInt32(xmlMasterMode.State);
                    }
                    if (xmlMasterMode.Flags.HasValue)
                    {
                        MasterMode.Flags = Convert.ToInt32(xmlMasterMode.Flags);
                    }
                    if (xmlMasterMode.Map.HasValue)
                    {
                        MasterMode.Map = Convert.ToInt32(xmlMasterMode.Map);
                    }

                    // Called after Opt, State, Flags and Map have all been assigned, so it sees
                    // the final set of loaded values.
                    MasterMode.UpdateSelected43();
                }
            }
            #endregion

            #region GPS
            if (xmlSchema.Gpss.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing GPS");
                if (xmlSchema.Gpss[0].Unit != null)
                {
                    var xmlGpsUnit = xmlSchema.Gpss[0].Unit;

                    if (xmlGpsUnit.Enabled.HasValue)
                    {
                        GPSDevice.Enabled = Convert.ToInt32(xmlGpsUnit.Enabled);
                    }
                    if (xmlGpsUnit.Addr.HasValue)
                    {
                        GPSDevice.Addr = Convert.ToInt32(xmlGpsUnit.Addr);
                    }
                    if (xmlGpsUnit.Flags.HasValue)
                    {
                        GPSDevice.Flags = xmlGpsUnit.Flags.GetValueOrDefault();
                    }
                    // Lograte and Poll are reference values, so they are checked against null
                    // rather than HasValue.
                    if (xmlGpsUnit.Lograte != null)
                    {
                        GPSDevice.LogRate = xmlGpsUnit.Lograte;
                    }
                    if (xmlGpsUnit.Poll != null)
                    {
                        GPSDevice.Poll = xmlGpsUnit.Poll;
                    }
                }
            }
            #endregion

            #region Astro
            if (xmlSchema.Astro_Clocks.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing astro clock");
                if (xmlSchema.Astro_Clocks[0].Set != null)
                {
                    var xmlAstroClock = xmlSchema.Astro_Clocks[0].Set;

                    if (xmlAstroClock.Dst.HasValue)
                    {
                        AstroClock.DSTBool = Convert.ToBoolean(xmlAstroClock.Dst);
                    }
                    if (xmlAstroClock.Lat.HasValue)
                    {
                        AstroClock.LatDouble = xmlAstroClock.Lat.GetValueOrDefault();
                    }
                    if (xmlAstroClock.Lon.HasValue)
                    {
                        AstroClock.LonDouble = xmlAstroClock.Lon.GetValueOrDefault();
                    }
                    // A zone is accepted only when its number is a defined AstroClock.UTCOffset
                    // member. Any other value leaves the cleared zone in place.
                    if (xmlAstroClock.Zone.HasValue && Enum.IsDefined(typeof(AstroClock.UTCOffset), Convert.ToInt32(xmlAstroClock.Zone)))
                    {
                        AstroClock.ZoneEnum = (AstroClock.UTCOffset)xmlAstroClock.Zone.GetValueOrDefault();
                    }
                }

            }
            #endregion

            return true;
        }

        /// <summary>
        /// Loads the older R2 schema. It has no IO-Link section and no B2 or X2 port-0 handling.
        /// The RTU server is read on its own, even without an RTU device element, and the single
        /// Bus element always maps to UART bus 0. It returns false only for a null schema.
        /// </summary>
        public bool LoadElementsFromOldSchema(LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {
            if (xmlSchema == null)
                return false;

            this.Clear();
            this.AddToAppWatcherAction = prog;

            #region Timekeepers
            if (xmlSchema.Timekeepers.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing timekeepers");
                // Timekeepers follow the same positional rules as the new schema: up to three
                // entries, and unfilled slots keep their defaults.
                var tkCollection = xmlSchema.Timekeepers[0].Timekeepers.Take(NUM_TIMEKEEPERS);
                TimeKeeper newTimeKeeper;
                int i = 0;
                foreach (LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm.TimekeepersElm.TimekeeperElm item in tkCollection)
                {
                    newTimeKeeper = new TimeKeeper();
                    if (item.Interval.HasValue)
                    {
                        newTimeKeeper.Interval = (int)item.Interval.GetValueOrDefault();
                    }
                    if (item.Enabled.HasValue)
                    {
                        newTimeKeeper.Enabled = Convert.ToInt32(item.Enabled);
                    }
                    IPAddress ip = new IPAddress(0); //seed value so that we can attempt to parse a ip address from incoming text
                    if (item.Address != null && IPAddress.TryParse(item.Address, out ip))
                    {
                        newTimeKeeper.AddressIP = ip;
                    }
                    if (item.Priority.HasValue)
                    {
                        newTimeKeeper.Priority = item.Priority.GetValueOrDefault();
                    }
                    if (item.Name != null)
                    {
                        newTimeKeeper.Name = item.Name;
                    }

                    TimeKeeperCollection[i] = newTimeKeeper;
                    i++;
                }
            }
            #endregion

            #region ScriptFiles
            if (xmlSchema.Scripts.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing scriptfiles");
                if (xmlSchema.Scripts[0].Script != null)
                {
                    var xmlScriptFile = xmlSchema.Scripts[0].Script;

                    if (xmlScriptFile.Enabled.HasValue)
                    {
                        ScriptFile.Enabled = Convert.ToInt32(xmlScriptFile.Enabled);
                    }
                    if (xmlScriptFile.Path != null)
                    {
                        ScriptFile.Path = xmlScriptFile.Path;
                    }
                    // Comparing a nullable value with null is the same as checking HasValue, so
                    // these lines behave like the HasValue tests used elsewhere.
                    if (xmlScriptFile.Baud != null)
                    {
                        ScriptFile.Baud = (uint)xmlScriptFile.Baud.GetValueOrDefault();
                    }
                    if (xmlScriptFile.Data != null)
                    {
                        ScriptFile.DataBits = Convert.ToInt32(xmlScriptFile.Data);
                    }
                    if (xmlScriptFile.Parity != null)
                    {
                        ScriptFile.Parity = Convert.ToInt32(xmlScriptFile.Parity);
                    }
                    if (xmlScriptFile.Stop != null)
                    {
                        ScriptFile.StopBits = Convert.ToInt32(xmlScriptFile.Stop);
                    }
                    if (xmlScriptFile.Flow.HasValue)
                    {
                        ScriptFile.FlowControl = xmlScriptFile.Flow.GetValueOrDefault();
                    }

                    if (xmlScriptFile.Tcpc.HasValue)
                    {
                        ScriptFile.TCPClientEnabledInt = Convert.ToInt32(xmlScriptFile.Tcpc);
                    }
                    if (xmlScriptFile.Tcps.HasValue)
                    {
                        ScriptFile.TCPServerEnabledInt = Convert.ToInt32(xmlScriptFile.Tcps);
                    }
                    if (xmlScriptFile.Udp.HasValue)
                    {
                        ScriptFile.UDPEnabledInt = Convert.ToInt32(xmlScriptFile.Udp);
                    }

                    if (xmlScriptFile.Portc.HasValue)
                    {
                        ScriptFile.TCPClientPort = xmlScriptFile.Portc.GetValueOrDefault();
                    }
                    if (xmlScriptFile.Ports.HasValue)
                    {
                        ScriptFile.TCPServerPort = xmlScriptFile.Ports.GetValueOrDefault();
                    }
                    if (xmlScriptFile.Portu.HasValue)
                    {
                        ScriptFile.UDPPort = xmlScriptFile.Portu.GetValueOrDefault();
                    }
                    //old can have multiple flags, need to masks these out
                    if (xmlScriptFile.Flags.HasValue)
                    {    //alarmscriptstate, alarmonscripterror, autorun, restartonscripterror
                        foreach (Script.Flags item in Enum.GetValues(typeof(Script.Flags)))
                        {
                            if ((xmlScriptFile.Flags.GetValueOrDefault() & Convert.ToByte(item)) > 0)
                            {
                                ScriptFile.Flag |= item;
                            }
                        }
                    }
                    IPAddress ip = new IPAddress(0x0); //seed value so that we can attempt to parse a ip address from incoming text
                    if (xmlScriptFile.Ipc != null && IPAddress.TryParse(xmlScriptFile.Ipc, out ip))
                    {
                        ScriptFile.TCPClientIPAddress = ip;
                    }
                    if (xmlScriptFile.Ips != null && IPAddress.TryParse(xmlScriptFile.Ips, out ip))
                    {
                        ScriptFile.TCPServerIPAddress = ip;
                    }
                    if (xmlScriptFile.Ipu != null && IPAddress.TryParse(xmlScriptFile.Ipu, out ip))
                    {
                        ScriptFile.UDPIPAddress = ip;
                    }
                }
            }
            #endregion

            #region RTU Server
            // In this schema the server section stands on its own, so it is parsed whether or not
            // an Rtu_Device element exists.
            if (xmlSchema.Rtu_Servers.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing RTU server");
                if (xmlSchema.Rtu_Servers[0].Dev != null)
                {
                    var xmlRTUServer = xmlSchema.Rtu_Servers[0].Dev;

                    if (xmlRTUServer.Baud.HasValue)
                    {
                        ModbusSlave.Baud = (uint)xmlRTUServer.Baud.GetValueOrDefault();
                    }
                    if (xmlRTUServer.Data.HasValue)
                    {
                        ModbusSlave.DataBits = Convert.ToInt32(xmlRTUServer.Data);
                    }
                    if (xmlRTUServer.Parity.HasValue)
                    {
                        ModbusSlave.Parity = Convert.ToByte(xmlRTUServer.Parity);
                    }
                    if (xmlRTUServer.Stop.HasValue)
                    {
                        ModbusSlave.StopBits = Convert.ToInt32(xmlRTUServer.Stop);
                    }
                    if (xmlRTUServer.Timeout.HasValue)
                    {
                        ModbusSlave.Timeout = (double)xmlRTUServer.Timeout;
                    }
                    if (xmlRTUServer.Commtype != null)
                    {
                        ModbusSlave.CommType = xmlRTUServer.Commtype;
                    }
                }
            }
            #endregion

            #region RTU Device
            if (xmlSchema.Rtu_Devices.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing RTU device");
                //temporarily remove the update silence so that not any update causes an event to fire OnPropertyChanged
                RS485Bus.UpdateLineSilence = null;
                foreach (RTUBus item in AllUARTBuses)
                {
                    item.UpdateLineSilence = null;
                }

                if (xmlSchema.Rtu_Devices[0].Dev != null)
                {
                    var xmlRTUDevice = xmlSchema.Rtu_Devices[0].Dev;

                    if (xmlRTUDevice.Baud.HasValue)
                    {
                        RS485Bus.Baud = (uint)xmlRTUDevice.Baud.GetValueOrDefault();
                    }
                    if (xmlRTUDevice.Data.HasValue)
                    {
                        RS485Bus.DataBits = Convert.ToInt32(xmlRTUDevice.Data);
                    }
                    if (xmlRTUDevice.Parity.HasValue)
                    {
                        RS485Bus.Parity = Convert.ToInt32(xmlRTUDevice.Parity);
                    }
                    if (xmlRTUDevice.Stop.HasValue)
                    {
                        RS485Bus.StopBits = Convert.ToInt32(xmlRTUDevice.Stop);
                    }
                    if (xmlRTUDevice.Timeout.HasValue)
                    {
                        RS485Bus.TimeOut = (double)xmlRTUDevice.Timeout;
                    }
                    if (xmlRTUDevice.Rate.HasValue)
                    {
                        RS485Bus.Rate = (int)xmlRTUDevice.Rate.GetValueOrDefault();
                    }
                }
                else
                {
                    this.AddToAppWatcherAction?.Report("Missing rtu_device device entry");
                }

                // The old format has one Bus element and no per-port list. It is always applied to
                // AllUARTBuses[0], and a bus 0 is created if the list is empty.
                if (xmlSchema.Rtu_Devices[0].Bus != null)
                {
                    var xmlRTUDeviceBus = xmlSchema.Rtu_Devices[0].Bus;

                    if (AllUARTBuses.Count == 0)
                    {
                        AllUARTBuses.Add(new RTUBus((ushort)0, "4", SelectMinimumPollTime));
                        OnPropertyChanged("AllUARTBusPortOptions");
                    }
                    if (xmlRTUDeviceBus.Baud.HasValue)
                    {
                        AllUARTBuses[0].Baud = (uint)xmlRTUDeviceBus.Baud.GetValueOrDefault();
                    }
                    if (xmlRTUDeviceBus.Data.HasValue)
                    {
                        AllUARTBuses[0].DataBits = Convert.ToInt32(xmlRTUDeviceBus.Data);
                    }
                    if (xmlRTUDeviceBus.Parity.HasValue)
                    {
                        AllUARTBuses[0].Parity = Convert.ToInt32(xmlRTUDeviceBus.Parity);
                    }
                    if (xmlRTUDeviceBus.Stop.HasValue)
                    {
                        AllUARTBuses[0].StopBits = Convert.ToInt32(xmlRTUDeviceBus.Stop);
                    }
                    if (xmlRTUDeviceBus.Timeout.HasValue)
                    {
                        AllUARTBuses[0].TimeOut = (double)xmlRTUDeviceBus.Timeout;
                    }
                    if (xmlRTUDeviceBus.Rate.HasValue)
                    {
                        AllUARTBuses[0].Rate = (int)xmlRTUDeviceBus.Rate.GetValueOrDefault();
                    }
                    // Port is forced to 0 at the end, so the bus written here is the port-0 bus
                    // whatever it held before.
                    AllUARTBuses[0].Port = 0;
                }

                SelectMinimumPollTime();
                RS485Bus.UpdateLineSilence = SelectMinimumPollTime;
                foreach (RTUBus item in AllUARTBuses)
                {
                    item.UpdateLineSilence = SelectMinimumPollTime;
                }
            }
            #endregion

            #region Supervisor Modes/Client Mode
            if (xmlSchema.Master_Modes.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing client mode");
                if (xmlSchema.Master_Modes[0].Mode != null)
                {
                    var xmlMasterMode = xmlSchema.Master_Modes[0].Mode;

                    if (xmlMasterMode.Opt.HasValue)
                    {
                        MasterMode.Opt = Convert.ToInt32(xmlMasterMode.Opt);
                    }
                    if (xmlMasterMode.State.HasValue)
                    {
                        MasterMode.State = Convert.ToInt32(xmlMasterMode.State);
                    }
                    if (xmlMasterMode.Flags.HasValue)
                    {
                        MasterMode.Flags = Convert.ToInt32(xmlMasterMode.Flags);
                    }
                    if (xmlMasterMode.Map.HasValue)
                    {
                        MasterMode.Map = Convert.ToInt32(xmlMasterMode.Map);
                    }

                    MasterMode.UpdateSelected43();
                }
            }
            #endregion

            #region GPS
            if (xmlSchema.Gpss.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing GPS");
                if (xmlSchema.Gpss[0].Unit != null)
                {
                    var xmlGpsUnit = xmlSchema.Gpss[0].Unit;

                    if (xmlGpsUnit.Enabled.HasValue)
                    {
                        GPSDevice.Enabled = Convert.ToInt32(xmlGpsUnit.Enabled);
                    }
                    if (xmlGpsUnit.Addr.HasValue)
                    {
                        GPSDevice.Addr = Convert.ToInt32(xmlGpsUnit.Addr);
                    }
                    if (xmlGpsUnit.Flags.HasValue)
                    {
                        GPSDevice.Flags = xmlGpsUnit.Flags.GetValueOrDefault();
                    }
                    if (xmlGpsUnit.Lograte != null)
                    {
                        GPSDevice.LogRate = xmlGpsUnit.Lograte;
                    }
                    if (xmlGpsUnit.Poll != null)
                    {
                        GPSDevice.Poll = xmlGpsUnit.Poll;
                    }
                }
            }
            #endregion

            #region Astro
            if (xmlSchema.Astro_Clocks.Count > 0)
            {
                this.AddToAppWatcherAction?.Report("Parsing astro clock");
                if (xmlSchema.Astro_Clocks[0].Set != null)
                {
                    var xmlAstroClock = xmlSchema.Astro_Clocks[0].Set;

                    if (xmlAstroClock.Dst.HasValue)
                    {
                        AstroClock.DSTBool = Convert.ToBoolean(xmlAstroClock.Dst);
                    }
                    if (xmlAstroClock.Lat.HasValue)
                    {
                        AstroClock.LatDouble = xmlAstroClock.Lat.GetValueOrDefault();
                    }
                    if (xmlAstroClock.Lon.HasValue)
                    {
                        AstroClock.LonDouble = xmlAstroClock.Lon.GetValueOrDefault();
                    }
                    if (xmlAstroClock.Zone.HasValue && Enum.IsDefined(typeof(AstroClock.UTCOffset), Convert.ToInt32(xmlAstroClock.Zone)))
                    {
                        AstroClock.ZoneEnum = (AstroClock.UTCOffset)xmlAstroClock.Zone.GetValueOrDefault();
                    }
                }
            }
            #endregion

            return true;
        }
        #endregion

        #region IMinFirmwareVersion members
        /// <summary>
        /// Returns the highest MinFirmwareVersion among the children, counting each UART bus and
        /// timekeeper but not the IO-Link buses. The result is "1.0.0" when none is higher. For
        /// example, children at 1.0.0, 2.1.0 and 2.3.0 give 2.3.0.
        /// </summary>
        public Version MinFirmwareVersion
        {
            get
            {
                var minVersion = new Version("1.0.0"); //the lowest possible gateway firmwarm
                var itemMinCollection = new List<IMinFirmwareVersion>
                {
                    this.ScriptFile,
                    this.ModbusSlave,
                    this.RS485Bus,
                    this.MasterMode,
                    this.AstroClock,
                    this.GPSDevice
                };
                itemMinCollection.AddRange(this.AllUARTBuses);
                itemMinCollection.AddRange(this.TimeKeeperCollection);

                // Children exactly at 1.0.0 are filtered out. When all of them are filtered out,
                // the baseline is returned.
                var resultCollection = itemMinCollection.Where(x => x.MinFirmwareVersion > minVersion);
                Version returnValue;
                if (resultCollection.ToList().Count == 0)
                {
                    returnValue = minVersion;
                }
                else
                {
                    var returnCollection = resultCollection.ToList();
                    returnCollection.Sort((x, y) => y.MinFirmwareVersion.CompareTo(x.MinFirmwareVersion));
                    returnValue = returnCollection.FirstOrDefault().MinFirmwareVersion;
                }

                return returnValue;
            }
        }
        /// <summary>
        /// Takes the reason from the child that needs the highest firmware. When no child needs
        /// more than 1.0.0, the first child in the list, ScriptFile, supplies it.
        /// </summary>
        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                var minVersion = new Version("1.0.0"); //the lowest possible gateway firmwarm
                var itemMinCollection = new List<IMinFirmwareVersion>
                {
                    this.ScriptFile,
                    this.ModbusSlave,
                    this.RS485Bus,
                    this.MasterMode,
                    this.AstroClock,
                    this.GPSDevice
                };
                itemMinCollection.AddRange(this.AllUARTBuses);
                itemMinCollection.AddRange(this.TimeKeeperCollection);

                var resultCollection = itemMinCollection.Where(x => x.MinFirmwareVersion > minVersion);
                FirmwareNotification.Reason returnValue;
                if (resultCollection.ToList().Count == 0)
                {
                    // FirstOrDefault cannot return null here, because the list always starts with
                    // six fixed children.
                    returnValue = itemMinCollection.FirstOrDefault().SourceOfConcern;
                }
                else
                {
                    var returnCollection = resultCollection.ToList();
                    returnCollection.Sort((x, y) => y.MinFirmwareVersion.CompareTo(x.MinFirmwareVersion));
                    returnValue = returnCollection.FirstOrDefault().SourceOfConcern;
                }

                return returnValue;
            }
        }
        /// <summary>
        /// Uses the same selection as SourceOfConcern, so the wording always comes from the same
        /// child that supplies the reason.
        /// </summary>
        public List<string> Verbiage
        {
            get
            {
                var minVersion = new Version("1.0.0"); //the lowest possible gateway firmwarm
                var itemMinCollection = new List<IMinFirmwareVersion>
                {
                    this.ScriptFile,
                    this.ModbusSlave,
                    this.RS485Bus,
                    this.MasterMode,
                    this.AstroClock,
                    this.GPSDevice
                };
                itemMinCollection.AddRange(this.AllUARTBuses);
                itemMinCollection.AddRange(this.TimeKeeperCollection);

                var resultCollection = itemMinCollection.Where(x => x.MinFirmwareVersion > minVersion);
                List<string> returnValue;
                if (resultCollection.ToList().Count == 0)
                {
                    returnValue = itemMinCollection.FirstOrDefault().Verbiage;
                }
                else
                {
                    var returnCollection = resultCollection.ToList();
                    returnCollection.Sort((x, y) => y.MinFirmwareVersion.CompareTo(x.MinFirmwareVersion));
                    returnValue = returnCollection.FirstOrDefault().Verbiage;
                }

                return returnValue;
            }
        }
        /// <summary>
        /// Children whose part-number list is shorter than the full DXMPrefix set are treated as
        /// restrictions. The shortest such list is returned. For example, if the full set has eight
        /// prefixes and ScriptFile allows five while GPS allows three, the GPS list is returned.
        /// With no restricting child the result is every prefix.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                var output = new List<FirmwareNotification.DXMPrefix>(); //by default set every part as false so that has to be overridden

                //this is a strange method as it is the opposite, other methods start with the lowest possible and select bigger
                //this one has to find the largest set, and then select the min from that since the lower values are sloppier as the list should be excluding more than it includes
                var itemMinCollection = new List<IMinFirmwareVersion>
                {
                    this.ScriptFile,
                    this.ModbusSlave,
                    this.RS485Bus,
                    this.MasterMode,
                    this.AstroClock,
                    this.GPSDevice
                };
                itemMinCollection.AddRange(this.AllUARTBuses);
                itemMinCollection.AddRange(this.TimeKeeperCollection);

                var supportEnumList = new List<FirmwareNotification.DXMPrefix>();
                supportEnumList.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);

                // The query is lazy, so each ToList or OrderBy below re-reads every child's
                // FWPartNumberCompatibility.
                var resultCollection = itemMinCollection.Where(x => x.FWPartNumberCompatibility.Count < supportEnumList.Count).Select(x => x.FWPartNumberCompatibility); ;

                output = supportEnumList;

                if (resultCollection != null && resultCollection.ToList().Count > 0)
                {
                    // Ordering ascending by Count and taking the first entry selects the most
                    // restrictive list. If two lists have the same length, the one earlier in the
                    // child order is chosen.
                    var maxCollection = resultCollection.OrderBy(coll => coll.Count);
                    if (maxCollection != null && maxCollection.ToList().Count > 0)
                    {
                        output = maxCollection.First();
                    }
                }

                return output;
            }
        }
        #endregion IMinFirmwareVersion members

        #region public Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged and then FileChanged with null arguments. Since this instance is
        /// registered in fileChangedCollection, FileChangedHandler hears every property
        /// notification as a file change.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

            //this does not look like a bug, the properties that use this are the ConfigurationManager objects which need to update
            //do not change to have this pass back a property name, if you need to update, you need to update the whole object
            this.OnFileChanged(null);
        }

        public event EventHandler FileChanged;
        /// <summary>
        /// Public, so callers can signal a file change directly. Handlers must accept null
        /// EventArgs, because OnPropertyChanged always passes null.
        /// </summary>
        public void OnFileChanged(System.EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        #endregion
    }
}
