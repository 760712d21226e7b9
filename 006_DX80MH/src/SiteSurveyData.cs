/*
 * Holds site-survey counts for green, yellow and red results and for misses, plus a flag for
 * whether they were read from the radio, as an object that UI bindings can watch. The setters
 * raise no events, so FireAllProps announces all of them at once.
 */
namespace DX80_MH;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using static System.Net.Mime.MediaTypeNames;
using static System.Net.WebRequestMethods;

public class SiteSurveyData : INotifyPropertyChanged
{
    public SiteSurveyData()
    {
        Green = 0;
        Yellow = 0;
        Red = 0;
        Misses = 0;
        ReadFromRadio = false;
    }

    public SiteSurveyData(SiteSurveyData copyfrom)
    {
        Green = copyfrom.Green;
        Yellow = copyfrom.Yellow;
        Red = copyfrom.Red;
        Misses = copyfrom.Misses;
        ReadFromRadio = copyfrom.ReadFromRadio;
        FireAllProps();
    }

    /// <summary>
    /// Sums only the three colour counts and leaves Misses out: Green 5, Yellow 3 and Red 2 give
    /// 10. It has no setter, so FireAllProps names it explicitly to refresh it.
    /// </summary>
    public int SignalStrength { get { return Green + Yellow + Red; } }
    public int Green { get; set; }
    public int Yellow { get; set; }
    public int Red { get; set; }
    public int Misses { get; set; }
    public bool ReadFromRadio { get; set; }

    public void FireAllProps()
    {
        OnPropertyChanged(nameof(Green));
        OnPropertyChanged(nameof(Yellow));
        OnPropertyChanged(nameof(Red));
        OnPropertyChanged(nameof(Misses));
        OnPropertyChanged(nameof(ReadFromRadio));
        OnPropertyChanged(nameof(SignalStrength));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Copying the event to a local stops an unsubscribe from nulling it between the check and the
    /// call.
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
