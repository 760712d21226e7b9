using System;
using System.ComponentModel;

namespace DXMTool.CustomControlViewModels
{
    /// <summary>
    /// View model for the units field (UnitsField.xaml). A change made through UnitsField is handed to the
    /// owner's callback; ExternalSetUnits only shows the units of a newly selected register.
    /// </summary>
    public class UnitsFieldVM : INotifyPropertyChanged
    {
        private readonly Action<string> _unitsChanged;
        private string _unitsField = "None";

        public UnitsFieldVM(Action<string> unitsChanged)
        {
            _unitsChanged = unitsChanged;
        }

        public string UnitsField
        {
            get { return _unitsField; }
            set
            {
                _unitsField = value;
                NotifyPropertyChanged("UnitsField");
                _unitsChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Shows the given units without calling back.
        /// </summary>
        public void ExternalSetUnits(string units)
        {
            _unitsField = units;
            NotifyPropertyChanged("UnitsField");
        }

        #region PropChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
