/*
 * Defines the shared base for radios: an ID, a name that is forced to an uppercase, filtered
 * string of at most 18 characters, and eight input and eight output points. Setting Name always
 * sets WriteName to true, so constructors and Clear turn it off again after assigning a default.
 * Clear calls the virtual NotifyAll, so each subclass's override raises its own notifications.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;

namespace DX80;

public abstract class Radio : INotifyPropertyChanged
{
    protected string _Name;

    public int ID { get; protected set; }
    
    /// <summary>
    /// ConstructorActions must run first, because it creates the lists. Inputs are numbered 1–8 and
    /// outputs 9–16, and each point is given this radio's ID.
    /// </summary>
    public Radio(int id)
    {
        ConstructorActions(id);

        for (int x = 1; x < 9; x++)
            InputPoints.Add(new Input(x, ID));

        for (int x = 9; x < 17; x++)
            OutputPoints.Add(new Output(x, ID));
    }

    protected void ConstructorActions(int id)
    {
        ID = id;
        Name = "None";
        WriteName = false;
        InputPoints = [];
        OutputPoints = [];
    }

    public virtual void Clear()
    {
        Name = "None";
        WriteName = false;

        foreach (var input in InputPoints)
            input.Clear();

        foreach (var output in OutputPoints)
            output.Clear();

        NotifyAll();
    }

    /// <summary>
    /// Maps 1–8 to InputPoints[0–7] and 9–16 to OutputPoints[0–7], so 12 returns OutputPoints[3].
    /// Any other number throws.
    /// </summary>
    public IOPoint IOPointByNumber(int ioNumber)
    {
        if (ioNumber >= 1 && ioNumber <= 8)
            return InputPoints[ioNumber - 1];

        if (ioNumber >= 9 && ioNumber <= 16)
            return OutputPoints[ioNumber - 9];

        throw new IndexOutOfRangeException("Attempting to access a non-existent IO point");
    }

    public string Name
    {
        get => _Name;
        set
        {
            if (value is not null)
            {
                // Each character is cast to a byte, and ASCII decoding turns bytes 0x80 and above
                // into '?'. SterilizeName then replaces that '?' with a space. After uppercasing,
                // "pumpé" becomes "PUMP ". Null is stored as "NONE".
                value = value.ToUpper();

                value = value.Length > 18 ? value[..18] : value;

                var array = value.ToCharArray().Select(x => (byte)x).ToArray();

                var chars = Encoding.ASCII.GetChars(array);

                SterilizeName(ref chars);

                string resultString = new(chars);
                
                _Name = resultString;
                WriteName = true;
            }
            else
            {
                _Name = "NONE";
                WriteName = true;
            }

            OnPropertyChanged();
        }
    }

    public bool WriteName { get; set; }

    public List<Input> InputPoints { get; protected set; }

    public List<Output> OutputPoints { get; protected set; }

    /// <summary>
    /// The default "None" is stored uppercased by the Name setter, so the comparison uses "NONE".
    /// </summary>
    public virtual bool InUse
    {
        get
        {
            var retVal = Name != "None".ToUpperInvariant();

            if (!retVal)
            {
                var list = new List<IOPoint>();

                list.AddRange(InputPoints);
                list.AddRange(OutputPoints);

                var working = list.Where(x => x.InUse);

                retVal = working is not null && working.ToList().Count != 0;
            }

            return retVal;
        }
    }

    public virtual void NotifyAll()
    {
        OnPropertyChanged(nameof(Name));
    }

    /// <summary>
    /// Keeps letters, digits, whitespace and * + - &lt; &gt;, and replaces any other character with
    /// a space, so the length does not change.
    /// </summary>
    protected static void SterilizeName(ref char[] newName)
    {
        char[] nonAlphanumerics = ['*', '+', '-', '<', '>'];

        var temp = newName.Select(x => new { Original = x, Sterilized = (char.IsLetterOrDigit(x) || nonAlphanumerics.Contains(x) || char.IsWhiteSpace(x)) ? x : ' ' }).Select(x => x.Sterilized).ToArray();

        newName = temp;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name, for example "Name" from the Name
    /// setter.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string name = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
