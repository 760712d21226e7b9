/*
 * Groups the CAN settings, the J1939 address attributes and the J1939 NAME fields into one
 * settings object. Clear resets all three parts, and InUse reports whether any part differs from
 * its cleared defaults. The constructor creates a single Attributes object and a single Name
 * object and also wraps each in a one-element list. Setters in the nested classes range-check or
 * mask their input, keep the old value when the input is rejected, and raise change notifications
 * either way. J1939Attributes also records validation warnings through NotifyBase's error helpers.
 * The class declares a minimum firmware version of 2.0.0 and lists every DXMPrefix value as
 * compatible.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DXMXML
{
    public class J1939Settings : NotifyBase, IMinFirmwareVersion
    {
        public J1939Settings()
        {
            CanConfiguration = new CanSettings();
            Attributes = new J1939Attributes();
            Name = new J1939Name();
            // Each list holds the same instance that the matching property exposes, so edits made
            // through either path change one object. Name has a public setter, and assigning it
            // later does not update J1939NameCollection.
            J1939AttributesCollection = new List<J1939Attributes> { Attributes };
            J1939NameCollection = new List<J1939Name> { Name };
            // Runs only after all three parts exist, because it calls Clear on each of them.
            // J1939Name's constructor does not clear itself, so this call is what sets
            // ArbitraryAddressCapable to true; without it a new Name would report InUse.
            Clear();
        }

        public CanSettings CanConfiguration { get; private set; }
        public J1939Attributes Attributes { get; private set; }
        public J1939Name Name { get; set; }

        public List<J1939Attributes> J1939AttributesCollection { get; private set; }
        public List<J1939Name> J1939NameCollection { get; private set; }

        /// <summary>
        /// True as soon as any one part has been changed from the values its Clear sets.
        /// </summary>
        public bool InUse => CanConfiguration.InUse || Attributes.InUse || Name.InUse;

        public void Clear()
        {
            CanConfiguration.Clear();
            Attributes.Clear();
            Name.Clear();
        }

        public Version MinFirmwareVersion => new Version("2.0.0");

        public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Value;

        public List<string> Verbiage => new List<string> { "J1939 name supported since 2.0" };

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility 
        { 
            get 
            {
                List<FirmwareNotification.DXMPrefix> ret = new List<FirmwareNotification.DXMPrefix>();
                // Adds every declared DXMPrefix value, so no prefix is excluded from
                // compatibility.
                ret.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                return ret;
            }
        }

        public class J1939Attributes : NotifyBase
        {
            /// <summary>
            /// Fixed number of single-address slots, exposed as ID1 to ID8.
            /// </summary>
            private const int NumberOfIDs = 8;
            private List<int> _IDs1_8;
            private int _BIP;//Default 25% BIP
            private int _StartIDRange;
            private int _EndIDRange;
            private bool _UseRangedAddressing;
            private J1939AttributesFlags _Flags;

            public J1939Attributes()
            {
                // The argument only sets capacity, so the list stays empty until Clear adds eight
                // zeros; reading ID1 to ID8 before that would index past the end.
                _IDs1_8 = new List<int>(NumberOfIDs);
                Clear();
            }

            /// <summary>
            /// ID1 to ID8 read indexes 0 to 7 directly and route every write through
            /// CollectionIDChanged, which validates the value and raises notifications.
            /// </summary>
            public int ID1
            {
                get => _IDs1_8[0];
                set => CollectionIDChanged(0, value);
            }

            public int ID2
            {
                get => _IDs1_8[1];
                set => CollectionIDChanged(1, value);
            }

            public int ID3
            {
                get => _IDs1_8[2];
                set => CollectionIDChanged(2, value);
            }

            public int ID4
            {
                get => _IDs1_8[3];
                set => CollectionIDChanged(3, value);
            }

            public int ID5
            {
                get => _IDs1_8[4];
                set => CollectionIDChanged(4, value);
            }

            public int ID6
            {
                get => _IDs1_8[5];
                set => CollectionIDChanged(5, value);
            }

            public int ID7
            {
                get => _IDs1_8[6];
                set => CollectionIDChanged(6, value);
            }

            public int ID8
            {
                get => _IDs1_8[7];
                set => CollectionIDChanged(7, value);
            }

            public int StartIDRange
            {
                get => _StartIDRange;
                set
                {
                    // A value outside 0 to 253 is dropped silently, but Validate and the
                    // notification still run, so a bound view re-reads and shows the unchanged
                    // value.
                    if (ValidAddress(value))
                        _StartIDRange = value;
                    Validate();
                    OnPropertyChanged(nameof(StartIDRange));
                }
            }

            private static readonly string WarningStartLessThanEnd = "End address will be ignored unless it is greater than start";

            public int EndIDRange
            {
                get => _EndIDRange;
                set
                {
                    if (ValidAddress(value))
                        _EndIDRange = value;
                    Validate();
                    OnPropertyChanged(nameof(EndIDRange));
                }
            }

            public int BabblingIdiotProtection
            {
                get => _BIP;
                set
                {
                    // Accepts 0 to 100 inclusive; anything else keeps the current value while
                    // still raising the notification.
                    if (value >= 0 && value <= 100)
                        _BIP = value;
                    OnPropertyChanged(nameof(BabblingIdiotProtection));
                }
            }

            public bool UseRangedAddressing
            {
                get => _UseRangedAddressing;
                set
                {
                    _UseRangedAddressing = value;
                    Validate();
                    OnPropertyChanged(nameof(UseRangedAddressing));
                }
            }

            public uint Flags
            {
                get => (uint)_Flags;

                set
                {
                    // The value is reset to MandatoryFlag first, so if the parse fails only the
                    // mandatory bit remains.
                    _Flags = J1939AttributesFlags.MandatoryFlag;                    

                    // A numeric string parses even when it contains undefined bits. For example, 1
                    // parses to PromiscuousMode, and the check below adds MandatoryFlag, so the
                    // stored value becomes 3.
                    if (Enum.TryParse(value.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat), out J1939AttributesFlags temp))
                    {
                        _Flags = temp;

                        if (!_Flags.HasFlag(J1939AttributesFlags.MandatoryFlag))
                        {
                            _Flags |= J1939AttributesFlags.MandatoryFlag;
                        }
                    }

                    OnPropertyChanged(nameof(Flags));
                    // AcceptPeerToPeerFromAnyAddress is read from bit 0 of the same field, so it
                    // has to be re-announced whenever Flags changes.
                    OnPropertyChanged(nameof(AcceptPeerToPeerFromAnyAddress));
                }
            }

            public bool AcceptPeerToPeerFromAnyAddress
            {
                get => _Flags.HasFlag(J1939AttributesFlags.PromiscuousMode);
                set
                {
                    if (value)
                    {
                        _Flags |= J1939AttributesFlags.PromiscuousMode;
                    }
                    else
                    {
                        // Clears bit 0 only, leaving MandatoryFlag and any other set bits in
                        // place.
                        _Flags &= (J1939AttributesFlags)(~J1939AttributesFlags.PromiscuousMode);
                    }

                    OnPropertyChanged(nameof(AcceptPeerToPeerFromAnyAddress));
                }
            }

            [Flags]
            public enum J1939AttributesFlags : uint
            {
                None = 0,
                PromiscuousMode = 1 << 0,
                MandatoryFlag = 1 << 1
            }

            public bool InUse
            {
                get
                {
                    // Counts the slots that still hold zero; any slot other than zero among the
                    // eight marks the attributes as in use. EndIDRange, UseRangedAddressing and
                    // Flags are not part of this check.
                    if (_IDs1_8.Cast<int>().Where(x => x == default).Count() != NumberOfIDs)
                        return true;
                    
                    if (StartIDRange != 0)
                        return true;
                    
                    // 25 is the value Clear assigns.
                    if (BabblingIdiotProtection != 25)
                        return true;

                    return false;
                }
            }

            public void Clear()
            {
                // Rebuilds the list as eight zeros instead of overwriting entries, which also
                // covers the first call, when the list is still empty.
                _IDs1_8.Clear();
                for (int i = 0; i < NumberOfIDs; i++)
                {
                    _IDs1_8.Add(default);
                }

                //BIP is a reciprocal of miliseconds for how often TX will occur.
                //If value of 25 is entered into device, that value results in 40 ms which is default J1939 BIP.
                BabblingIdiotProtection = 25; 
                StartIDRange = default;
                EndIDRange = default;
                // Goes through the Flags setter so that MandatoryFlag is forced and both flag
                // notifications fire.
                Flags = (uint)J1939AttributesFlags.MandatoryFlag;
                // Set last so that the final Validate call runs in ranged mode with start and end
                // already zero. Because start is zero, this removes any start/end warning. The
                // earlier setters validated under whatever mode was active before the reset.
                UseRangedAddressing = true;
            }

            private bool ValidAddress(int address)
            {
                // Accepted addresses are 0 to 253 inclusive.
                if (address < 0 || address > 253)
                    return false;

                return true;
            }

            private void CollectionIDChanged(int ID, int value)
            {
                // A rejected value leaves the slot's previous address in place.
                if (ValidAddress(value))
                {
                    _IDs1_8[ID] = value;
                }

                Validate(ID);

                // All eight IDs are announced, because the warning check in Validate can move its
                // error from one slot to another after a single edit.
                OnPropertyChanged(nameof(ID1));
                OnPropertyChanged(nameof(ID2));
                OnPropertyChanged(nameof(ID3));
                OnPropertyChanged(nameof(ID4));
                OnPropertyChanged(nameof(ID5));
                OnPropertyChanged(nameof(ID6));
                OnPropertyChanged(nameof(ID7));
                OnPropertyChanged(nameof(ID8));
            }

            private static readonly string WarningAddressWillBeIgnored = "Address will be ignored";
            /// <summary>
            /// In ranged mode, EndIDRange is flagged when start is nonzero and greater than end.
            /// For example, start 10 and end 5 raises the warning, while a start of 0 never does.
            /// Otherwise the range warning is removed. In non-ranged mode, earlier "ignored"
            /// warnings are cleared, and the slots are then scanned for the first zero slot that is
            /// directly followed by a nonzero one; the later slot is flagged. For example, with IDs
            /// 5, 0, 7 the warning goes on ID3. Only the first such gap is reported.
            /// </summary>
            private void Validate(int ID = -1)
            {
                if (UseRangedAddressing)
                {
                    if (_StartIDRange != default && _StartIDRange > _EndIDRange)
                    {
                        AddError(nameof(EndIDRange), WarningStartLessThanEnd, true);
                        HasErrors = true;
                    }
                    else
                    {
                        RemoveError(nameof(EndIDRange), WarningStartLessThanEnd);
                        HasErrors = false;
                    }
                }
                else
                {
                    RemoveError(nameof(EndIDRange), WarningStartLessThanEnd);
                    HasErrors = false;
                }
                OnPropertyChanged(nameof(EndIDRange));

                if (!UseRangedAddressing)
                {
                    // Matching keys are copied to an array first, so removing errors does not
                    // alter the collection while it is being enumerated.
                    foreach(string errKeys in ErrorCollection.Keys.Cast<string>().Where(x => x.Contains("ID")).ToArray())
                    {
                        RemoveError(errKeys, WarningAddressWillBeIgnored);
                    }

                    for (int i = 0; i < _IDs1_8.Count; i++)
                    {
                        if (_IDs1_8[i] == default && i+1 < _IDs1_8.Count && _IDs1_8[i + 1] != default)
                        {
                            AddError("ID" + (i + 2).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat), WarningAddressWillBeIgnored, true);
                            HasErrors = true;
                            break;
                        }
                        // HasErrors is reset on each pass without a gap, so it ends up false when
                        // the scan finds nothing. In this mode it overrides the range result,
                        // which was also false.
                        HasErrors = false;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the editable J1939 NAME fields. Each setter ignores negative input and masks the
        /// value to its NAME field width: 3 bits for industry group and ECU instance, 4 for vehicle
        /// system instance, 5 for function instance, 7 for vehicle system, 8 for function and 21
        /// for identity number. Masking wraps rather than clamps, so setting IndustryGroup to 9
        /// stores 1.
        /// </summary>
        public class J1939Name : NotifyBase
        {
            private int _IdentityNumber;
            private int _ECUInstance;
            private int _J1939Function;
            private int _FunctionInstance;
            private int _VehicleSystem;
            private int _VehicleSystemInstance;
            private int _IndustryGroup;
            private bool _ArbitraryAddressCapable;

            /// <summary>
            /// Leaves every field at its language default, including ArbitraryAddressCapable as
            /// false, until Clear runs.
            /// </summary>
            public J1939Name()
            {
            }

            public bool ArbitraryAddressCapable
            {
                get => _ArbitraryAddressCapable;
                set
                {
                    _ArbitraryAddressCapable = value;
                    OnPropertyChanged(nameof(ArbitraryAddressCapable));
                }
            }

            public int IndustryGroup
            {
                get => _IndustryGroup;
                set
                {
                    if (value >= 0)
                        _IndustryGroup = value & 7;
                    OnPropertyChanged(nameof(IndustryGroup));
                }
            }

            public int VehicleSystemInstance
            {
                get => _VehicleSystemInstance;
                set
                {
                    if (value >= 0)
                        _VehicleSystemInstance = value & 15;
                    OnPropertyChanged(nameof(VehicleSystemInstance));
                }
            }

            public int VehicleSystem
            {
                get => _VehicleSystem;
                set
                {
                    if (value >= 0)
                        _VehicleSystem = value & 127;
                    OnPropertyChanged(nameof(VehicleSystem));
                }
            }

            public int FunctionInstance
            {
                get => _FunctionInstance;
                set
                {
                    if (value >= 0)
                        _FunctionInstance = value & 31;
                    OnPropertyChanged(nameof(FunctionInstance));
                }
            }

            public int J1939Function
            {
                get => _J1939Function;
                set
                {

                    if (value >= 0)
                        _J1939Function = value & 255;
                    OnPropertyChanged(nameof(J1939Function));
                }
            }

            public int ECUInstance
            {
                get => _ECUInstance;
                set
                {
                    if (value >= 0)
                        _ECUInstance = value & 7;
                    OnPropertyChanged(nameof(ECUInstance));
                }
            }

            public int ManufacturerCode
            {
                get
                {
                    // Fixed value with no setter; Clear does not touch it and InUse does not check
                    // it.
                    return 758;
                }

            }

            public int IdentityNumber
            {
                get => _IdentityNumber;
                set
                {
                    if (value >= 0)
                        _IdentityNumber = value & 2097151;
                    OnPropertyChanged(nameof(IdentityNumber));
                }
            }

            public bool InUse
            {
                get
                {
                    // The cleared state has ArbitraryAddressCapable set to true, so false counts
                    // as a change.
                    if (!ArbitraryAddressCapable)
                        return true;
                    
                    if (IndustryGroup != default)
                        return true;
                    
                    if (VehicleSystem != default)
                        return true;
                    
                    if (VehicleSystemInstance != default)
                        return true;
                    
                    if (FunctionInstance != default)
                        return true;
                    
                    if (J1939Function != default)
                        return true;
                    
                    if (ECUInstance != default)
                        return true;
                    
                    if (IdentityNumber != default)
                        return true;

                    return false;
                }
            }

            public void Clear()
            {
                // Writes go through the property setters, so every field raises its change
                // notification.
                IndustryGroup = default;
                VehicleSystem = default;
                VehicleSystemInstance = default;
                FunctionInstance = default;
                J1939Function = default;
                ECUInstance = default;
                IdentityNumber = default;
                ArbitraryAddressCapable = true;
            }
        }
    }
}
