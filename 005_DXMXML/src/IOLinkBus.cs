/*
 * Configures one IO-Link port: its mode, device validation, port cycle time, expected vendor and
 * device IDs, and the advanced behavior of its two inputs. The port number is fixed by the
 * constructor. Setting PortMode derives which settings and inputs are active and whether input 1
 * acts as an output. Input 1 options are kept as bits in a single Input1AdvancedConfig flags
 * value, and four properties present those bits as separate integers or booleans, each setter
 * changing only its own bits. Every property change raises PropertyChanged and then FileChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace DXMXML
{
    /// <summary>
    /// IO-Link bus configuration
    /// </summary>
    public class IOLinkBus : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="port">Port</param>
        public IOLinkBus(UInt16 port)
        {
            // Port is assigned before Clear because Clear does not touch it; its setter is private
            // and no other member here sets it.
            Port = port;
            Clear();
        }

        /// <summary>
        /// Clear all data
        /// </summary>
        public void Clear()
        {
            // PortMode goes first because its setter also sets EnabledSettings, Input1Enabled,
            // Input2Enabled and Input1IsOutputMode; Autostart leaves input 1 disabled and input 2
            // enabled.
            PortMode = IOLinkPortMode.Autostart;
            ValidationBackup = IOLinkValidationBackup.NoCheck;
            Input2IQBehavior = IOLinkIQBehavior.Disabled;
            PortCycleTime = 0;
            VendorID = 0;
            DeviceID = 0;
            // Input 1 is reset through its four bit views, which clears the PNP, NPN,
            // DiagnosticInput, InvertedInput and InputType2 bits; Input1AdvancedConfig itself is
            // not assigned here.
            Input1OutputType = 0;
            Input1IsDiagnostic = false;
            Input1IsInverted = false;
            Input1Type = 0;
            Input2AdvancedConfig = IOLinkInput2AdvancedConfig.Normal;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Enabled settings
        /// </summary>
        public IOLinkEnabledSettings EnabledSettings
        {
            get => _enabledSettings;
            set
            {
                _enabledSettings = value;
                OnPropertyChanged(nameof(EnabledSettings));
                OnPropertyChanged(nameof(EnabledSettingsUshort));
            }
        }
        /// <summary>
        /// Returns the enum's underlying number, so All gives 2. It has no setter, and its
        /// notification comes from the EnabledSettings setter.
        /// </summary>
        public UInt16 EnabledSettingsUshort
        {
            get
            {
                return Convert.ToUInt16(this.EnabledSettings);
            }
        }

        /// <summary>
        /// Input1Enabled
        /// </summary>
        public bool Input1Enabled
        {
            get => _input1Enabled;
            set
            {
                _input1Enabled = value;
                OnPropertyChanged(nameof(Input1Enabled));
            }
        }

        /// <summary>
        /// Input1 is Output
        /// </summary>
        public bool Input1IsOutputMode
        {
            get => _input1IsOutputMode;
            set
            {
                _input1IsOutputMode = value;
                OnPropertyChanged(nameof(Input1IsOutputMode));
            }
        }

        /// <summary>
        /// Input2Enabled
        /// </summary>
        public bool Input2Enabled
        {
            get => _input2Enabled;
            set
            {
                _input2Enabled = value;
                OnPropertyChanged(nameof(Input2Enabled));
            }
        }
        /// <summary>
        /// <para>Port</para>
        /// <para>Set only through the constructor</para>
        /// </summary>
        public UInt16 Port
        {
            get => _port;
            // Private, so the port number can come only from the constructor; the notification it
            // raises fires before any handler can be attached.
            private set
            {
                _port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        /// <summary>
        /// PortMode (Configuration setup)
        /// </summary>
        public IOLinkPortMode PortMode
        {
            get => _portMode;
            set
            {
                // The mode is stored before the derived properties change, so handlers reacting to
                // their notifications already see the new mode.
                _portMode = value;

                // Manual enables All settings while the other active modes enable
                // AllExceptValidation. Input 1 is enabled only in the two digital modes and is an
                // output only in DigitalOut_1. A value outside the five named modes matches no
                // case and leaves the derived properties as they were.
                switch (value)
                {
                    case IOLinkPortMode.Deactivated:
                        {
                            // Deactivated turns every setting and both inputs off.
                            EnabledSettings = IOLinkEnabledSettings.None;
                            Input1Enabled = false;
                            Input2Enabled = false;
                            Input1IsOutputMode = false;
                            break;
                        }
                    case IOLinkPortMode.Manual:
                        {
                            EnabledSettings = IOLinkEnabledSettings.All;
                            Input1Enabled = false;
                            Input2Enabled = true;
                            Input1IsOutputMode = false;
                            break;
                        }
                    case IOLinkPortMode.Autostart:
                        {
                            EnabledSettings = IOLinkEnabledSettings.AllExceptValidation;
                            Input1Enabled = false;
                            Input2Enabled = true;
                            Input1IsOutputMode = false;
                            break;
                        }
                    case IOLinkPortMode.DigitalIn_1:
                        {
                            EnabledSettings = IOLinkEnabledSettings.AllExceptValidation;
                            Input1Enabled = true;
                            Input2Enabled = true;
                            Input1IsOutputMode = false;
                            break;
                        }
                    case IOLinkPortMode.DigitalOut_1:
                        {
                            EnabledSettings = IOLinkEnabledSettings.AllExceptValidation;
                            Input1Enabled = true;
                            Input2Enabled = true;
                            Input1IsOutputMode = true;
                            break;
                        }
                }

                OnPropertyChanged(nameof(PortMode));
            }
        }

        /// <summary>
        /// ValidationBackup for Configuration
        /// </summary>
        public IOLinkValidationBackup ValidationBackup
        {
            get => _validationBackup;
            set
            {
                _validationBackup = value;
                OnPropertyChanged(nameof(ValidationBackup));
            }
        }
        /// <summary>
        /// Stored as given; setting it does not change Input2Enabled.
        /// </summary>
        public IOLinkIQBehavior Input2IQBehavior
        {
            get => _input2IQBehavior;
            set
            {
                _input2IQBehavior = value;
                OnPropertyChanged(nameof(Input2IQBehavior));
            }
        }
        /// <summary>
        /// PortCycleTime, VendorID and DeviceID are stored without range checks.
        /// </summary>
        public UInt16 PortCycleTime
        {
            get => _portCycleTime;
            set
            {
                _portCycleTime = value;
                OnPropertyChanged(nameof(PortCycleTime));
            }
        }
        public UInt16 VendorID
        {
            get => _vendorID;
            set
            {
                _vendorID = value;
                OnPropertyChanged(nameof(VendorID));
            }
        }
        /// <summary>
        /// <para>Device ID</para>
        /// </summary>
        public uint DeviceID
        {
            get => _deviceID;
            set
            {
                _deviceID = value;
                OnPropertyChanged(nameof(DeviceID));
            }
        }
        /// <summary>
        /// Assigning this directly replaces all input 1 bits at once and raises only this name, not
        /// the four bit views below that read from it.
        /// </summary>
        public IOLinkInput1AdvancedConfig Input1AdvancedConfig
        {
            get => _input1AdvancedConfig;
            set
            {
                _input1AdvancedConfig = value;
                OnPropertyChanged(nameof(Input1AdvancedConfig));
            }
        }

        #region Input 1 View Model

        #region Output Type

        /// <summary>
        /// Output type: 0 = PushPull, 1 = PNP, 2 = NPN
        /// </summary>
        public Int32 Input1OutputType
        {
            get
            {
                // PNP is checked first, so a value with both PNP and NPN set reads as 1. PushPull
                // is 0 and has no bit of its own; it is the case where neither bit is set.
                if (this.Input1AdvancedConfig.HasFlag(IOLinkBus.IOLinkInput1AdvancedConfig.PNP))
                {
                    return 1;
                }
                else if (this.Input1AdvancedConfig.HasFlag(IOLinkBus.IOLinkInput1AdvancedConfig.NPN))
                {
                    return 2;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // Each branch clears the opposite bit before setting its own, so this property
                // never leaves PNP and NPN set together, and other bits are kept. For example, 0x6
                // (NPN plus DiagnosticInput) set to 1 becomes 0x4 and then 0x5. Any value other
                // than 1 or 2 clears both bits, which reads back as 0.
                switch (value)
                {
                    case 1:
                        {
                            // Each compound assignment goes through the Input1AdvancedConfig
                            // setter, so every step raises its own notifications before
                            // Input1OutputType is raised.
                            this.Input1AdvancedConfig &= ~IOLinkBus.IOLinkInput1AdvancedConfig.NPN; //clear out NPN
                            this.Input1AdvancedConfig |= IOLinkBus.IOLinkInput1AdvancedConfig.PNP;
                            break;
                        }
                    case 2:
                        {
                            this.Input1AdvancedConfig &= ~IOLinkBus.IOLinkInput1AdvancedConfig.PNP; //clear out PNP
                            this.Input1AdvancedConfig |= IOLinkBus.IOLinkInput1AdvancedConfig.NPN;
                            break;
                        }
                    default:
                        {
                            this.Input1AdvancedConfig &= ~(IOLinkBus.IOLinkInput1AdvancedConfig.NPN | IOLinkBus.IOLinkInput1AdvancedConfig.PNP);
                            break;
                        }
                }

                OnPropertyChanged(nameof(Input1OutputType));
            }
        }

        #endregion

        #region IsDiagnostic

        /// <summary>
        /// 0 = Normal, 1 = Diagnostic
        /// </summary>
        public bool Input1IsDiagnostic
        {
            // Reads the 0x4 bit; the setter sets or clears only that bit and leaves the rest of
            // the flags alone.
            get => this.Input1AdvancedConfig.HasFlag(IOLinkInput1AdvancedConfig.DiagnosticInput);
            set
            {
                if (value)
                {
                    this.Input1AdvancedConfig |= IOLinkInput1AdvancedConfig.DiagnosticInput;
                }
                else
                {
                    this.Input1AdvancedConfig &= ~IOLinkInput1AdvancedConfig.DiagnosticInput;
                }

                OnPropertyChanged(nameof(Input1IsDiagnostic));
            }
        }

        #endregion

        #region IsInverted

        /// <summary>
        /// 0 = Normal, 1 = Inverted
        /// </summary>
        public bool Input1IsInverted
        {
            // Same pattern as Input1IsDiagnostic, applied to the 0x8 bit.
            get => this.Input1AdvancedConfig.HasFlag(IOLinkInput1AdvancedConfig.InvertedInput);
            set
            {
                if (value)
                {
                    this.Input1AdvancedConfig |= IOLinkInput1AdvancedConfig.InvertedInput;
                }
                else
                {
                    this.Input1AdvancedConfig &= ~IOLinkInput1AdvancedConfig.InvertedInput;
                }

                OnPropertyChanged(nameof(Input1IsInverted));
            }
        }

        #endregion

        #region Type

        /// <summary>
        /// 0 = type1, 1 = type2
        /// </summary>
        public Int32 Input1Type
        {
            get
            {
                if (Input1AdvancedConfig.HasFlag(IOLinkBus.IOLinkInput1AdvancedConfig.InputType2))
                {
                    return 1;
                }

                return 0;
            }
            set
            {
                // Only exactly 1 sets InputType2 (0x10); every other integer, including 2, clears
                // it.
                if (value == 1)
                {
                    this.Input1AdvancedConfig |= IOLinkBus.IOLinkInput1AdvancedConfig.InputType2;
                }
                else
                {
                    this.Input1AdvancedConfig &= ~IOLinkBus.IOLinkInput1AdvancedConfig.InputType2;
                }

                OnPropertyChanged(nameof(Input1Type));
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Input2AdvancedConfig
        /// </summary>
        public IOLinkInput2AdvancedConfig Input2AdvancedConfig
        {
            // Unlike input 1, input 2's options are a single plain enum value rather than
            // combinable flags, so only one of them can be chosen.
            get => _input2AdvancedConfig;
            set
            {
                _input2AdvancedConfig = value;
                OnPropertyChanged(nameof(Input2AdvancedConfig));
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Varaible to keep track of enabled settings
        /// </summary>
        private IOLinkEnabledSettings _enabledSettings;
        /// <summary>
        /// Varaible to keep track of enabled input 1 state
        /// </summary>
        private bool _input1Enabled;
        /// <summary>
        /// Varaible to keep track of enabled input 1 output mode
        /// </summary>
        private bool _input1IsOutputMode;
        /// <summary>
        /// Varaible to keep track of enabled input 2 state
        /// </summary>
        private bool _input2Enabled;
        /// <summary>
        /// Variable to keep track of port
        /// </summary>
        private UInt16 _port;
        /// <summary>
        /// Variable to keep track of port mode
        /// </summary>
        private IOLinkPortMode _portMode;
        /// <summary>
        /// Variable to keep track of validation backup
        /// </summary>
        private IOLinkValidationBackup _validationBackup;
        /// <summary>
        /// Variable to keep track of input 2 iq behavior
        /// </summary>
        private IOLinkIQBehavior _input2IQBehavior;
        /// <summary>
        /// Variable to keep track of port cycle time
        /// </summary>
        private UInt16 _portCycleTime;
        /// <summary>
        /// Variable to keep track of vendor id
        /// </summary>
        private UInt16 _vendorID;
        /// <summary>
        /// Variable to keep track of device id
        /// </summary>
        private uint _deviceID;
        /// <summary>
        /// Variable to keep track of input 1 advanced configuration
        /// </summary>
        private IOLinkInput1AdvancedConfig _input1AdvancedConfig;
        /// <summary>
        /// Variable to keep track of input 2 advanced configuration
        /// </summary>
        private IOLinkInput2AdvancedConfig _input2AdvancedConfig;

        #endregion

        #region Enums

        /// <summary>
        /// Enabled settings
        /// </summary>
        public enum IOLinkEnabledSettings : ushort
        {
            /// <summary>
            /// These underlying values are what EnabledSettingsUshort returns.
            /// </summary>
            None = 0,
            AllExceptValidation = 1,
            All = 2
        }

        /// <summary>
        /// Port mode
        /// </summary>
        public enum IOLinkPortMode : ushort
        {
            /// <summary>
            /// Assigning a mode through PortMode also sets the enabled settings and input states;
            /// see that setter for the mapping.
            /// </summary>
            [System.ComponentModel.Description("Deactivated")]
            Deactivated = 0,
            [System.ComponentModel.Description("IO-Link - Manual")]
            Manual = 1,
            [System.ComponentModel.Description("IO-Link - Autostart")]
            Autostart = 2,
            [System.ComponentModel.Description("Digital In (Input 1 / Pin 4)")]
            DigitalIn_1 = 3,
            [System.ComponentModel.Description("Digital Out (Input 1 / Pin 4)")]
            DigitalOut_1 = 4
        }

        /// <summary>
        /// Validation backup
        /// </summary>
        public enum IOLinkValidationBackup : ushort
        {
            [System.ComponentModel.Description("No Device Check")]
            NoCheck = 0,
            [System.ComponentModel.Description("Type compatible Device V1.0")]
            Device_v1_0 = 1,
            [System.ComponentModel.Description("Type compatible Device V1.1")]
            Device_v1_1 = 2,
            [System.ComponentModel.Description("Type compatible Device V1.1, Backup + Restore")]
            Device_v1_1_BR = 3,
            /// <summary>
            /// Device_v1_1_R has no explicit value, so it takes 4.
            /// </summary>
            [System.ComponentModel.Description("Type compatible Device V1.1, Restore")]
            Device_v1_1_R
        }

        /// <summary>
        /// Input 2 IQ behavior
        /// </summary>
        public enum IOLinkIQBehavior : ushort
        {
            [System.ComponentModel.Description("Disabled")]
            Disabled = 0,
            [System.ComponentModel.Description("Digital Input")]
            DigitalInput = 1,
            [System.ComponentModel.Description("Digital Output")]
            DigitalOutput = 2
        }

        /// <summary>
        /// Input 1 advanced configuration data
        /// </summary>
        [Flags]
        public enum IOLinkInput1AdvancedConfig : UInt32
        {
            /// <summary>
            /// Bits combined in Input1AdvancedConfig: PNP and NPN select the output type, with
            /// neither meaning push-pull, while 0x4, 0x8 and 0x10 are independent options. Because
            /// PushPull is 0, HasFlag(PushPull) is true for every value, so the getters test the
            /// other bits instead.
            /// </summary>
            PushPull = 0x0, //000000

            PNP = 0x1,      //000001

            NPN = 0x2,      //000010

            DiagnosticInput = 0x4, //000100
            InvertedInput = 0x8, //001000

            InputType2 = 0x10, //010000
        }

        /// <summary>
        /// Input 2 advanced configuration data
        /// </summary>
        public enum IOLinkInput2AdvancedConfig : UInt32
        {
            [System.ComponentModel.Description("Normal")]
            Normal = 0,
            [System.ComponentModel.Description("Diagnostic Input")]
            DiagnosticInput = 1,
            [System.ComponentModel.Description("Inverted Input")]
            InvertedInput = 2
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every notification is followed by FileChanged with null arguments, so a PortMode change
        /// raises FileChanged once for each property it touches.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }
        #endregion

        #region IFileChanged Implementation

        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }

        #endregion

        #region IMinFirmwaveVersion Implementation

        public Version MinFirmwareVersion => new Version("1.0.0");

        public FirmwareNotification.Reason SourceOfConcern => (FirmwareNotification.Reason.Value);

        public List<string> Verbiage => new List<string>()
        {
            "IO-Link supported since 1.0"
        };

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                // Only these two part-number prefixes are reported as compatible, and a new list
                // is built on each read.
                return new List<FirmwareNotification.DXMPrefix>()
                {
                    FirmwareNotification.DXMPrefix.DXMR904K,
                    FirmwareNotification.DXMPrefix.DXMR1108K
                };
            }
        }

        #endregion
    }
}
