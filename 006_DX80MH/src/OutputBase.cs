/*
 * Holds one output's settings as nullable register words, keyed by OutputOffset, and exposes them
 * as bindable properties that raise PropertyChanged. Turning Enabled off cascades into turning
 * flash off. FlashIndex is shown as 1-based but stored as 0-based. Clear nulls every slot, resets
 * the port number and time slice, and notifies every property so that bound views re-read them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static DX80_MH.Radio;

namespace DX80_MH
{
    public class OutputBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Keys of _BaseOffset. The constructor and Clear iterate every member, so a new member
        /// gets a slot automatically.
        /// </summary>
        public enum OutputOffset : ushort
        {
            Enable = 1,
            FlashOutputEnable = 2,
            FlashIndex = 3,
            OutputOutOfSync = 4,
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each slot starts as null, which reads as false or as index 1. TimeSlice keeps the enum's
        /// default value until Clear sets it to Fortyms.
        /// </summary>
        public OutputBase()
        {
            _BaseOffset = new Dictionary<OutputOffset, ushort?>();
            foreach (OutputOffset val in Enum.GetValues(typeof(OutputOffset)))
            {
                _BaseOffset.Add(val, null);
            }
        }

        #region Common Radio Interpreter

        public int IONumber { get; set; } // the output number: i.e the internal port number assigned to the output
        public TimeSlice TimeSlice
        {
            get
            {
                return _TimeSlice;
            }
            set
            {
                _TimeSlice = value;
                OnPropertyChanged("TimeSlice");
            }
        }
        public bool OutOfSyncEnabled
        {
            get
            {
                // Null, and any value other than 1, reads as false.
                return (_BaseOffset[OutputOffset.OutputOutOfSync] == 1) ? true : false;
            }
            set
            {
                _BaseOffset[OutputOffset.OutputOutOfSync] = Convert.ToUInt16(value ? 1 : 0);
                OnPropertyChanged("OutOfSyncEnabled");
            }
        }
        public bool Enabled
        {
            get
            {
                return (_BaseOffset[OutputOffset.Enable] == 1) ? true : false;
            }
            set
            {
                _BaseOffset[OutputOffset.Enable] = Convert.ToUInt16(value ? 1 : 0);
               
                // Disabling an output also turns flashing off, through the FlashOutputEnabled
                // setter and its own notifications.
                if(!value && FlashOutputEnabled)
                {
                    FlashOutputEnabled = false;
                }
                OnPropertyChanged("Enabled");
            }
        }
        public bool FlashOutputEnabled
        {
            get
            {
                return (_BaseOffset[OutputOffset.FlashOutputEnable] == 1) ? true : false;
            }
            set
            {
                _BaseOffset[OutputOffset.FlashOutputEnable] = Convert.ToUInt16(value ? 1 : 0);
                if (!value && FlashIndex != 0)
                {
                    FlashIndex = 0;
                }

                OnPropertyChanged("FlashOutputEnabled");
            }
        }
        public int FlashIndex
        {
            get
            {
                // The stored value is 0-based, so null or 0 reads as 1.
                return _BaseOffset[OutputOffset.FlashIndex].GetValueOrDefault() + 1;

            }
            set
            {
                // Only 1 to 14 is stored, as value minus 1 (3 is stored as 2). Values outside that
                // range are ignored but still notified, so a bound view re-reads the unchanged
                // index.
                if (value >= 1 && value <= 14)
                {
                    _BaseOffset[OutputOffset.FlashIndex] = Convert.ToUInt16(value - 1);
                }
                OnPropertyChanged("FlashIndex");
            }
        }
        
        public virtual void Clear()
        {
            
            // Every slot is nulled before IONumber and TimeSlice are reset. FireAllBaseProps then
            // covers the properties the setters did not notify.
            foreach (OutputOffset val in Enum.GetValues(typeof(OutputOffset)))
            {
                _BaseOffset[val] = null;
            }

            IONumber = 0;
            TimeSlice = TimeSlice.Fortyms;
            FireAllBaseProps();
        }

        protected virtual void FireAllBaseProps()
        {
            OnPropertyChanged("TimeSlice");
            OnPropertyChanged("FlashIndex");
            OnPropertyChanged("FlashOutputEnabled");
            OnPropertyChanged("Enabled");
            OnPropertyChanged("OutOfSyncEnabled");

        }

        #endregion
        #region Radio Agnostic Properties and Methods

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // Copies the handler to a local so that a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler propchange = PropertyChanged;
            if (propchange != null)
            {
                propchange(this, new PropertyChangedEventArgs(name));
            }
        }
        protected Dictionary<OutputOffset, ushort?> _BaseOffset;
        private TimeSlice _TimeSlice;
        #endregion
    }
}
