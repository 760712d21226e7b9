/*
 * Holds serial number, model number and production date as strings that UI bindings can watch. The
 * setters raise no events, so FireAllProps must follow any assignment that listeners should see.
 */
namespace DX80_MH;

using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using static System.Net.Mime.MediaTypeNames;
using static System.Net.WebRequestMethods;

public class ManufacturingInformation : INotifyPropertyChanged
{
    public ManufacturingInformation()
    {
        // Empty strings rather than null keep the copy constructor from failing on a default
        // instance.
        SerialNumber = "";
        ModelNumber = "";
        Productiondate = "";
    }

    public ManufacturingInformation(ManufacturingInformation from)
    {
        // Throws if from, or any of its three strings, is null.
        SerialNumber = new string(from.SerialNumber.ToCharArray());
        ModelNumber = new string(from.ModelNumber.ToCharArray());
        Productiondate = new string(from.Productiondate.ToCharArray());
        FireAllProps();
    }

    public string SerialNumber { get; set; }
    public string ModelNumber { get; set; }
    public string Productiondate { get; set; }

    public void FireAllProps()
    {
        OnPropertyChanged(nameof(SerialNumber));
        OnPropertyChanged(nameof(ModelNumber));
        OnPropertyChanged(nameof(Productiondate));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// The local copy of the event avoids a null call if the last handler unsubscribes after the
    /// check.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string name = "")
    {
        PropertyChangedEventHandler? handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
