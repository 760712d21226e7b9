/*
 * Abstract base for configuration objects that point at ranges of data stores: input, output,
 * write-value and a counter. Every property setter raises PropertyChanged with the property's own
 * name and then FileChanged, so one assignment tells both bound views and the owning file that
 * something changed. Subclasses provide the two-way mapping between register numbers and data
 * stores. A separate static event lets code refresh properties shared by all instances.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DXMXML
{
    public abstract class UsesDataStoreBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Subclasses fill in register numbers from the data store references they hold and report
        /// the outcome as a bool.
        /// </summary>
        public abstract bool AssignRegisterNumbersFromDataStores();
        /// <summary>
        /// The reverse mapping, from one register number to the data store given, reported as a
        /// bool.
        /// </summary>
        public abstract bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore);
        public UsesDataStoreBase()
        {
        }

        private DataStore _dataStoreInStart;
        public DataStore DataStoreInStart
        {
            get { return _dataStoreInStart; }
            set
            {
                // The setter notifies even when the new value equals the old one; the other data
                // store setters below work the same way.
                _dataStoreInStart = value;
                OnPropertyChanged();
            }
        }

        private DataStore _dataStoreInEnd;
        public DataStore DataStoreInEnd
        {
            get { return _dataStoreInEnd; }
            set
            {
                _dataStoreInEnd = value;
                OnPropertyChanged();
            }
        }

        private DataStore _dataStoreOutStart;
        public DataStore DataStoreOutStart
        {
            get { return _dataStoreOutStart; }
            set
            {
                _dataStoreOutStart = value;
                OnPropertyChanged();
            }
        }

        private DataStore _dataStoreOutEnd;
        public DataStore DataStoreOutEnd
        {
            get { return _dataStoreOutEnd; }
            set
            {
                _dataStoreOutEnd = value;
                OnPropertyChanged();
            }
        }
        private DataStore _dataStoreWriteValueStart;
        public DataStore DataStoreWriteValueStart
        {
            get { return _dataStoreWriteValueStart; }
            set
            {
                _dataStoreWriteValueStart = value;
                OnPropertyChanged();
            }
        }

        private DataStore _dataStoreWriteValueEnd;
        public DataStore DataStoreWriteValueEnd
        {
            get { return _dataStoreWriteValueEnd; }
            set
            {
                _dataStoreWriteValueEnd = value;
                OnPropertyChanged();
            }
        }
        private DataStore _dataStoreCounter;
        public DataStore DataStoreCounter
        {
            get { return _dataStoreCounter; }
            set
            {
                _dataStoreCounter = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Resets all seven references to null through their setters, so seven PropertyChanged and
        /// seven FileChanged events fire, one pair per property.
        /// </summary>
        public void ClearDataStoreBase()
        {
            DataStoreInStart = null;
            DataStoreInEnd = null;
            DataStoreOutStart = null;
            DataStoreOutEnd = null;

            DataStoreWriteValueStart = null;
            DataStoreWriteValueEnd = null;
            DataStoreCounter = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument and still raise the right property name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // FileChanged always gets null EventArgs from this path, so its handlers must not read
            // the arguments.
            OnFileChanged(null);
        }

        #region static property changed event
        /// <summary>
        /// Static event for notifying any static passing properties used by every instance of this class
        /// property name will be what needs to be refreshed
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        #endregion

        #region property changed member functions

        /// <summary>
        /// Triggered whenever a property is changed
        /// </summary>
        public event EventHandler FileChanged;

        /// <summary>
        /// Fire the event whenever the property is changed
        /// </summary>
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        /// <summary>
        /// function to call the static property changed event
        /// </summary>
        /// <param name="propertyName">string value of the propertyt name to trigger</param>
        public static void OnStaticPropertyChanged(string propertyName)
        {
            // The sender is null because the event is static and no instance raises it.
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
