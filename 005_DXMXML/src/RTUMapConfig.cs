namespace DXMXML
{
    /// <summary>
    /// The largest number of RTU and J1939 read and write rules a configuration may hold.
    /// </summary>
    public class RTUMapConfig
    {
        public int MaxJ1939ReadCount { get; set; }
        public int MaxJ1939WriteCount { get; set; }
        public int MaxReadCount { get; set; }
        public int MaxWritecount { get; set; }
    }
}
