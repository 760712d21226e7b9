/*
 * Holds one named, numbered data store with its kind (input, output or storage) and an optional
 * link to a LocalRegisterPresenter. Each property setter stores its value and then calls
 * OnPropertyChanged, which raises PropertyChanged and then FileChanged. Any edit therefore marks
 * the containing file as changed without extra calls from callers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DXMXML
{
    public class DataStore : INotifyPropertyChanged, IFileChanged
    {
        private string _name;
        private int _id;
        private LocalRegisterPresenter _localRegister;
        private DataAbstractionType _abstractionType;

        public enum DataAbstractionType
        {
            Input,
            Output,
            Storage
        }

        /// <summary>
        /// Assigns through the properties, so both events fire here too, though no handler can be
        /// attached yet.
        /// </summary>
        public DataStore(int id, string name, DataAbstractionType abstractionType)
        {
            ID = id;
            Name = name;
            AbstractionType = abstractionType;
        }

        public string Name 
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public int ID
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                OnPropertyChanged("ID");
            }
        }

        public LocalRegisterPresenter LocalRegister
        {
            get
            {
                return _localRegister;
            }

            set
            {
                _localRegister = value;
                OnPropertyChanged("LocalRegister");
            }
        }

        public DataAbstractionType AbstractionType
        {
            get
            {
                return _abstractionType;
            }

            set
            {
                _abstractionType = value;
                OnPropertyChanged("AbstractionType");
            }
        }

        /// <summary>
        /// Computed on each read from the backing field, so it turns false as soon as
        /// ClearLocalRegister runs.
        /// </summary>
        public bool LinkedToRegister
        {
            get
            {
                return _localRegister != null;
            }
        }

        /// <summary>
        /// Goes through the LocalRegister setter rather than the field so listeners and the
        /// file-changed event are notified.
        /// </summary>
        public void ClearLocalRegister()
        {
            LocalRegister = null;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// FileChanged is raised after PropertyChanged, with null passed as its event arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }
        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }



    }
}
