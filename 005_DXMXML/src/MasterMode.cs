/*
 * Models a client-mode buffer layout as three integers, Opt, Map and Flags, and maps them to one
 * of five labeled choices in a shared static list. Each choice is a tuple of label, Opt, Map and
 * Flags. Setting Selected43 copies those numbers in, and the getter searches the list for the
 * tuple that matches the current numbers. Map and Flags each carry a presence flag; when either is
 * absent the real numbers live only in the backing fields, and the firmware members then report
 * 1.0.0 instead of 2.1.1. Only Selected43, Clear and UpdateSelected43 raise notifications.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Linq;

namespace DXMXML
{
    public class MasterMode : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        public void UpdateSelected43()
        {
            // With Opt 0 and either attribute absent, the stored values are forced to Map 0 and
            // Flags 1, which Selected43 then resolves to "Group by Device – Inputs".
            if (Opt == 0)
            {
                if (!FlagsIsPresent || !MapIsPresent)
                {
                    _Flags = 1;
                    _Map = 0;
                }
            }
            OnPropertyChanged("Selected43");
        }
        static MasterMode()
        {
            // Built once and shared by all instances; the two choices kept in their own properties
            // let Selected43 recognize them by reference.
            Buffer43 = new ObservableCollection<Tuple<string, int, int, int>>();
            Buffer43None = new Tuple<string, int, int, int>("None", 1, 0, 0);
            Buffer43.Add(Buffer43None);
            Buffer43DevieGroupInputs = new Tuple<string, int, int, int>("Group by Device – Inputs", 0, 0, 1);
            Buffer43.Add(Buffer43DevieGroupInputs);
            Buffer43.Add(new Tuple<string, int, int, int>("Group by Device – In/Out", 0, 0, 0));
            Buffer43.Add(new Tuple<string, int, int, int>("Group by In/Out – Inputs", 0, 1, 1));
            Buffer43.Add(new Tuple<string, int, int, int>("Group by In/Out – In/Out", 0, 1, 0));

        }

        public MasterMode()
        {
            Clear();
        }
        public void Clear()
        {
            // Opt is set first because a positive Opt clears both presence flags, and the Map and
            // Flags setters then mark themselves present, so the explicit false assignments must
            // come after them.
            Opt = 1;
            State = 0;
            Map = 0;
            Flags = 0;
            MapIsPresent = false;
            FlagsIsPresent = false;
            OnPropertyChanged("Selected43");
        }


        public static Tuple<string, int, int, int> Buffer43None { get; private set; }
        private static Tuple<string, int, int, int> Buffer43DevieGroupInputs { get; set; }
        public static ObservableCollection<Tuple<string, int, int, int>> Buffer43 { get; private set; }
        public Action Buffer43_Deactivated { get; set; }
        public Action Buffer43_Activated { get; set; }

        public Tuple<string, int, int, int> Selected43
        {
            get
            {
                Tuple<string, int, int, int> ret = Buffer43None;
                // First matches on the values the getters expose; when either attribute is absent
                // it matches on the backing fields instead, since the getters would report 0.
                // After "Group by Device – Inputs" is chosen, _Map is 0 and _Flags is 1 with
                // neither present, and the second search finds that same choice. When nothing
                // matches, the None choice is returned.
                var enumerable = Buffer43.Where(x => x.Item2 == Opt && x.Item3 == Map && x.Item4 == Flags);

                if (!FlagsIsPresent || !MapIsPresent)
                {
                    enumerable = Buffer43.Where(x => x.Item2 == Opt && x.Item3 == _Map && x.Item4 == _Flags);
                }

                if (enumerable.ToList().Count != 0)
                {
                    ret = enumerable.First();
                }

                return ret;

            }
            set
            {
                if (value != null)
                {
                    // Tracing "Group by In/Out – Inputs" (0, 1, 1): Opt 0 leaves the presence
                    // flags alone, then Map and Flags become present with 1 and 1, which raises
                    // the firmware requirement to 2.1.1.
                    Opt = value.Item2;
                    Map = value.Item3;
                    Flags = value.Item4;
                    // The == operator on Tuple compares references, so only the shared instances
                    // from Buffer43 take these branches. Both branches drop the presence flags, so
                    // those two choices need no attributes and report firmware 1.0.0.
                    if (value == Buffer43None)
                    {
                        MapIsPresent = false;
                        FlagsIsPresent = false;
                    }
                    else if (value == Buffer43DevieGroupInputs)
                    {
                        MapIsPresent = false;
                        FlagsIsPresent = false;
                    }
                }
                OnPropertyChanged("Selected43");
            }
        }
        int _state;
        public int State
        {
            get { return _state; }
            set { _state = value; }
        }
        int _opt;
        public int Opt
        {
            get { return _opt; }
            set
            {
                // Any positive value becomes 1 and clears both presence flags; zero or a negative
                // value becomes 0 and leaves them as they are.
                if (value > 0)
                {
                    _opt = 1;
                    MapIsPresent = false;
                    FlagsIsPresent = false;
                }
                else
                {
                    _opt = 0;
                }

            }
        }
        public int Map
        {
            get
            {

                // Returns the stored value only when it is present and Opt is 0; otherwise 0.
                if (MapIsPresent && Opt != 1)
                {
                    return _Map;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // Only 0 or 1 is accepted, and accepting it marks the attribute present; any other
                // value changes nothing.
                if (value == 0 || value == 1)
                {
                    MapIsPresent = true;
                    _Map = value;
                }

            }
        }
        int _Map;
        public bool MapIsPresent { get; set; }
        public int Flags
        {
            get
            {
                if (FlagsIsPresent && Opt != 1)
                {
                    return _Flags;
                }
                else
                {
                    return 0;
                }

            }
            set
            {
                if (value == 0 || value == 1)
                {
                    FlagsIsPresent = true;
                    _Flags = value;
                }

            }
        }
        int _Flags;

        public bool FlagsIsPresent { get; set; }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
            // FileChanged is raised even when no PropertyChanged handler is attached.
            OnFileChanged(null);
        }

        #endregion

        #region IFileChanged Implementation

        public event EventHandler FileChanged;
        /// <summary>
        /// Call when the file has changed
        /// </summary>
        /// <param name="e"></param>
        public void OnFileChanged(EventArgs e)
        {
            if (FileChanged != null)
            {
                FileChanged(this, e);
            }
        }

        #endregion
        #region IMinFirmwaveVersion Implementation

        public Version MinFirmwareVersion
        {
            get
            {
                // Either attribute being present raises the requirement, and SourceOfConcern
                // switches to Attribute to match.
                if (FlagsIsPresent || MapIsPresent)
                {
                    return new Version("2.1.1");
                }
                else
                {
                    return new Version("1.0.0");
                }
            }
        }

        public FirmwareNotification.Reason SourceOfConcern => FlagsIsPresent || MapIsPresent ? (FirmwareNotification.Reason.Attribute) : (FirmwareNotification.Reason.Value);

        public List<string> Verbiage
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (MapIsPresent) { sb.Append("Map "); }
                if (FlagsIsPresent) { sb.Append("Flags "); }
                // With both attributes present the message reads "Map Flags attributes supported
                // since 2.1.1.".
                if (MapIsPresent || FlagsIsPresent) { return new List<string>() { sb.ToString() + "attributes supported since 2.1.1." }; }
                return new List<string>()
                {
                    "Client mode supported since 1.0"
                };
            }
        }

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> results = new List<FirmwareNotification.DXMPrefix>();
                results.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));

                return results;
            }
        }



        #endregion
    }
}
