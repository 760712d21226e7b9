namespace DXMXML
{
    /// <summary>
    /// The largest number of weekly and one-time events a configuration may hold.
    /// </summary>
    public class ScheduleConfig
    {
        public int MaxOneTimeEvents { get; set; }
        public int MaxWeeklyEvents { get; set; }
    }
}
