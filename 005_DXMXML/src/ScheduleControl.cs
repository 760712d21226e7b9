/*
 * Holds the scheduler control flags. It exposes the dynamic-scheduler bit as a bool and converts
 * the flags to and from a ctrl XML element whose flags attribute is the unsigned value in
 * invariant digits. Flag changes made through the property setter, or by a successful XML load, go
 * through OnPropertyChanged. That raises PropertyChanged and then FileChanged, so listeners learn
 * of both the binding change and the edited configuration. The firmware members report that this
 * feature needs version 2.0.0 on every part-number prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Xml.Schema;

namespace DXMXML
{
    public class ScheduleControl : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        #region XSD key/field strings
        protected static class XMLRoot
        {
            public static string RootElement { get { return @"ctrl"; } }
            public static string FlagsAttribute { get { return @"flags"; } }
        }
        #endregion
        [Flags]
        public enum ControlFlags : uint
        {
            None = 0,
            /// <summary>
            /// Bit 0. None is the only zero value, so this bit alone is enough to make InUse true.
            /// </summary>
            DynamicEnabled = 1 << 0
        }

        /// <summary>
        /// Backing store for all flags; Clear resets the dynamic bit through the property.
        /// </summary>
        ControlFlags _Flag;
        #region Constructors
        public ScheduleControl()
        {
            Clear();
        }
        public void Clear()
        {
            DynamicSchedulerEnabled = false;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Whether the dynamic scheduler is enabled
        /// </summary>
        public bool DynamicSchedulerEnabled
        {
            get
            {
                return _Flag.HasFlag(ControlFlags.DynamicEnabled);
            }
            set
            {
                // vvvvv Parentheses for Code Fold vvvvv
                if (value)
                {
                    // Read-modify-write keeps any other bits already set, e.g. flags 2 becomes 3.
                    ControlFlags flags = this._Flag;
                    flags |= ControlFlags.DynamicEnabled;
                    this._Flag = flags;
                }
                else
                {
                    ControlFlags flags = this._Flag;
                    // Clears only bit 0, e.g. flags 3 masked with ~1 gives 2.
                    flags &= ~ControlFlags.DynamicEnabled;
                    this._Flag = flags;
                }
                // Raised even when the value is unchanged, so Clear in the constructor also
                // signals FileChanged.
                OnPropertyChanged("DynamicSchedulerEnabled");
            }
        }

        public IEnumerable<XElement> XElementScheduleControl
        {
            get
            {
                // The single element is wrapped in an array so the getter and setter share the
                // IEnumerable type.
                return new[]
                    {
                        new XElement(XMLRoot.RootElement,
                            new XAttribute(XMLRoot.FlagsAttribute,      ((UInt32)_Flag).ToString(NumberFormatInfo.InvariantInfo)))
                    };
            }
            set
            {
                if (value != null)
                {
                    // Reads the ctrl child of the first supplied element, so callers pass the
                    // parent of ctrl, not ctrl itself.
                    XElement element = value.Select(x => x.Element(XMLRoot.RootElement)).ToArray().First();
                    if (element != null)
                    {
                        // Notifies only if the attribute parses as a UInt32 and that number's text
                        // then parses as ControlFlags, e.g. flags="1" yields DynamicEnabled.
                        if (XMLUtilities.ParseIntegerAttribute(element, XMLRoot.FlagsAttribute,
                                XMLUtilities.NumberToParse.Uint32, out UInt32 convert)
                                is Int32 dummyNulllableInteger && Enum.TryParse(convert.ToString(NumberFormatInfo.InvariantInfo), out _Flag))
                            OnPropertyChanged("DynamicSchedulerEnabled");
                    }
                }
            }
        }
        #endregion
        #region Extra properties methods
        /// <summary>
        /// True for any nonzero value, including bits that no named flag defines.
        /// </summary>
        public bool InUse { get { return _Flag != ControlFlags.None; } }
        #endregion
        #region INotifyPropertyChanged, IFileChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
            // FileChanged follows every property notification and receives null event args.
            OnFileChanged(null);
        }

        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            EventHandler handler = FileChanged;
            if (handler != null)
                handler(this, e);
        }

        public System.Version MinFirmwareVersion
        {
            get
            {
                // A new Version object is built on each read.
                return new System.Version("2.0.0");
            }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                return FirmwareNotification.Reason.Value;
            }
        }

        public List<string> Verbiage
        {
            get
            {
                return new List<string>() { "Scheduler dynamic control supported since 2.0" };
            }
        }

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> prefixList = new List<FirmwareNotification.DXMPrefix>();
                // Lists every DXMPrefix value, so the 2.0.0 requirement applies to all part
                // numbers.
                prefixList.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                return prefixList;
            }
        }
        #endregion
    }
}
