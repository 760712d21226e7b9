/*
 * Holds one node's site survey counts. The auto-properties raise nothing when set, so callers set
 * the values and then call NotifyAll. NotifyAll raises PropertyChanged for all five properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DX80
{
    public class SiteSurveyData : INotifyPropertyChanged
    {
        public int NodeID { get; set; }
        public int Green { get; set; }
        public int Yellow { get; set; }
        public int Red { get; set; }
        public int Missed { get; set; }
        public void NotifyAll()
        {
            OnPropertyChanged("Green");
            OnPropertyChanged("Yellow");
            OnPropertyChanged("Red");
            OnPropertyChanged("Missed");
            OnPropertyChanged("NodeID");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
