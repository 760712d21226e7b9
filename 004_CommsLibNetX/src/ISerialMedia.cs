namespace CommsLibNetX
{
    /// <summary>
    /// Parity choices of a radio's serial port, as the radio stores them.
    /// </summary>
    public enum ParityWrapper { Unknown, None, EvenParity, MultiDrop };

    /// <summary>
    /// A link that runs over a serial port, whose baud rate and parity can be changed while it is
    /// in use.
    /// </summary>
    public interface ISerialMedia
    {
        uint BaudRate { get; set; }
        ParityWrapper Parity { get; set; }
    }
}
