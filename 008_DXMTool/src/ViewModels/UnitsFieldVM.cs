using System;
using System.ComponentModel;

namespace DXMTool.ViewModels
{
    /// <summary>
    /// View model of the units field (CustomControlViews.UnitsField): the units text of a register.
    /// A change made in the field is handed to the owner's callback; ExternalSetUnits shows the
    /// units of a newly selected register without calling it back.
    /// </summary>
    public class UnitsFieldVM : INotifyPropertyChanged
    {
        private readonly Action<string> _onUnitsChanged;
        private string _unitsField;

        public UnitsFieldVM(Action<string> onUnitsChanged)
        {
            _onUnitsChanged = onUnitsChanged;
        }

        public string UnitsField
        {
            get { return _unitsField; }
            set
            {
                _unitsField = value;
                NotifyPropertyChanged("UnitsField");
                _onUnitsChanged?.Invoke(value);
            }
        }

        public void ExternalSetUnits(string units)
        {
            _unitsField = units;
            NotifyPropertyChanged("UnitsField");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
