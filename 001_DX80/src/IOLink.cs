using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DX80
{
    /// <summary>
    /// Tracks one link from an input point on a source radio to an output point on a destination
    /// radio. Raises change notifications so bound views refresh.
    /// </summary>
    public class IOLink : INotifyPropertyChanged
    {
        protected LinkedRadio _FromDevice;
        protected int _FromIOPoint;
        protected LinkedRadio _ToDevice;
        protected int _ToIOPoint;
        protected bool _SourcePacked;
        /// <summary>
        /// New links start with WriteIOLink set, so they are queued for writing until the flag is
        /// cleared.
        /// </summary>
        public IOLink()
        {
            // Source input 1 and destination output 9 are the lowest values the setters accept for
            // each side.
            SourceDevice = LinkedRadio.None;
            DestinationDevice = LinkedRadio.None;
            SourceIOPoint = 1;
            DestinationIOPoint = 9;
            WriteIOLink = true;
        }

        /// <summary>
        /// Indicates if the link has been modified since the last time it was saved
        /// </summary>
        public bool WriteIOLink { get; set; }

        /// <summary>
        /// Identifies the opto input for the radio which stores this link
        /// </summary>
        public LinkedRadio SourceDevice
        {
            get
            {
                return _FromDevice;

            }
            set
            {
                _FromDevice = value;
                // This setter does not touch WriteIOLink, unlike the destination setters.
                OnPropertyChanged("SourceDevice");
            }
        }

        /// <summary>
        /// The opto in.
        /// </summary>
        public int SourceIOPoint
        {
            get
            {
                return _FromIOPoint;
            }
            set
            {
                // Only inputs 1–8 are accepted. Other values keep the old point, but the change
                // event still fires so a bound control snaps back.
                if (value >= 1 && value <= 8)
                {
                    _FromIOPoint = value;
                }
                OnPropertyChanged("SourceIOPoint");
            }
        }

        /// <summary>
        /// The radio ID for where data is sent
        /// </summary>
        public virtual LinkedRadio DestinationDevice
        {
            get
            {
                return _ToDevice;
            }
            set
            {
                _ToDevice = value;
                // A link with no destination cannot carry packed source data, so clearing the
                // destination also clears the flag.
                if (value == LinkedRadio.None)
                {
                    SourcePacked = false;
                }
                WriteIOLink = true;
                // InUse and DestinationIOPoint are derived from the destination, so listeners are
                // told about them as well.
                OnPropertyChanged("DestinationDevice");
                OnPropertyChanged("InUse");
                OnPropertyChanged("DestinationIOPoint");
            }
        }

        /// <summary>
        /// The int value for the radio where data is sent.
        /// Radio IDs 1 - 47 and 100 are accepted, bit 128 marks the source as packed.
        /// Other values leave the destination unchanged.
        /// </summary>
        public int DestinationDeviceInt
        {
            get
            {
                // Zero is returned whenever there is no destination, whatever SourcePacked says.
                int x = 0;
                if (DestinationDevice != LinkedRadio.None)
                {
                    x = (int)DestinationDevice;
                    if (SourcePacked)
                    {
                        // Bit 7 carries the packed flag. For example, radio 5 with SourcePacked
                        // reads 133.
                        x |= 128;
                    }
                }
                return x;
            }
            set
            {
                // Bit 7 is split off before the ID is checked. For example, 133 gives radio 5 with
                // the packed flag set.
                bool sourcePacked = (value & 128) == 128;
                int radioID = value & 127;
                if (radioID == 100 || (radioID >= 1 && radioID <= 47))
                {
                    SourcePacked = sourcePacked;
                    if (value == 100)
                    {
                        DestinationDevice = LinkedRadio.gateway;
                        return;
                    }
                    else
                    {
                        DestinationDevice = (LinkedRadio)radioID;
                        return;
                    }
                }
                
                // An out-of-range ID still clears the packed flag, but it leaves the destination
                // as it was.
                SourcePacked = false;
            }
        }
    
        /// <summary>
        /// The IO point where data is copied
        /// </summary>
        public virtual int DestinationIOPoint
        {
            get
            {
                return _ToIOPoint;
            }
            set
            {
                // Zero or outputs 9–16 are accepted. Only an accepted value marks the link for
                // writing, but the event always fires.
                if (value == 0 || (value >= 9 && value <= 16))
                {
                    _ToIOPoint = value;
                    WriteIOLink = true;
                }
                OnPropertyChanged("DestinationIOPoint");
            }
        }

        /// <summary>
        /// returns 0 if the destination device is NONE, 
        /// and the _ToIOPoint value if the destination is not NONE.
        /// if not NONE the _ToIOPoint should have a valid value.
        /// </summary>
        public int DestinationIOPointInt
        {
            get
            {
                int x = _ToIOPoint;
                // With no destination the stored output point is ignored and 0 is reported.
                if (_ToDevice == LinkedRadio.None)
                {
                    x = 0;
                }
                return x;
            }
        }
        public bool SourcePacked
        {
            get
            {
                return _SourcePacked;
            }
            set
            {
                _SourcePacked = value;
                OnPropertyChanged("SourcePacked");
            }
        }

        public bool InUse
        {
            get
            {
                // True whenever the destination enum's byte value is non-zero.
                return (byte)DestinationDevice != 0;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
