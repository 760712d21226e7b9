// Stand-in for Xceed.Wpf.Toolkit.TimeSpanUpDown and its DateTimePart (outside library, not served): a time-span
// spinner that steps the part of the time its CurrentDateTimePart names.
using System;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>The part of a time the spinner steps.</summary>
    public enum DateTimePart
    {
        Hour24,
        Minute,
        Second,
        Other
    }

    public class TimeSpanUpDown : UpDownBase<TimeSpan?>
    {
        public DateTimePart CurrentDateTimePart { get; set; } = DateTimePart.Other;

        private TimeSpan PartStep()
        {
            switch (CurrentDateTimePart)
            {
                case DateTimePart.Hour24: return TimeSpan.FromHours(1);
                case DateTimePart.Minute: return TimeSpan.FromMinutes(1);
                default: return TimeSpan.FromSeconds(1);
            }
        }

        protected override void OnIncrement() => Step((Value ?? DefaultValue ?? TimeSpan.Zero) + PartStep());
        protected override void OnDecrement() => Step((Value ?? DefaultValue ?? TimeSpan.Zero) - PartStep());
        protected override string ConvertValueToText() => Value?.ToString() ?? string.Empty;

        protected override bool TryConvertTextToValue(string text, out TimeSpan? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text)) return true;
            if (!TimeSpan.TryParse(text.Trim(), out TimeSpan parsed)) return false;
            value = parsed;
            return true;
        }

        protected override int Compare(TimeSpan? a, TimeSpan? b) => Nullable.Compare(a, b);
    }
}
