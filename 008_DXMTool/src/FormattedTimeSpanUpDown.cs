/*
 * A TimeSpanUpDown spinner that rewrites typed text as hours and minutes, snaps spin steps onto a
 * grid set by Increment, and shows its value in a chosen Format. The Increment string is parsed
 * into _Step, which OnIncrement and OnDecrement use to round the base class's result up or down. A
 * zero step leaves the base result alone.
 */
using System;
using System.Linq;
using Xceed.Wpf.Toolkit;

namespace DXMTool
{
    public class FormattedTimeSpanUpDown : TimeSpanUpDown
    {
        private TimeSpan _Step;
        private string _Format;
        public string Format
        {
            get
            {
                if (!String.IsNullOrEmpty(_Format))
                    return _Format;
                return "hh\\:mm\\:ss";
            }
            set { _Format = value; }
        }
        public String Increment
        {
            get
            {
                TimeSpan nonNullableTime = _Step;
                // With the default format, a 90-minute step reads back as 01:30:00. hh shows only
                // the hours within a day, so a step of a day or more loses its days.
                return nonNullableTime.ToString(this.Format);
            }
            set
            {
                _Step = new TimeSpan(0, 0, 1);
                if (!TimeSpan.TryParse(value, out _Step))
                    throw new FormatException("Invalid TimeSpan format in Increment");
            }
        }

        protected override void OnTextChanged(string previousValue, string currentValue)
        {
            String[] timeInput = currentValue.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (timeInput.Length == 0)
            {
                base.OnTextChanged(previousValue, currentValue);
                return;
            }
            if (timeInput.Length == 1)
            {
                // A single part counts as minutes when the text starts with ':' and as hours
                // otherwise, so ':30' becomes 0:30 and '5' becomes 5:0.
                timeInput = currentValue.IndexOf(':') == 0 ? new[] { "00", (timeInput[0]) } : new[] { (timeInput[0]), "00" };
            }
            // Each part keeps at most its first two digits and the resulting time is capped at
            // Maximum. For example, "123" with Maximum 8h becomes "12" and then 8.
            if (!int.TryParse(timeInput[0].Substring(0, Math.Min(timeInput[0].Length, 2)), out int hours)
                || !int.TryParse(timeInput[1].Substring(0, Math.Min(timeInput[1].Length, 2)), out int minutes))
            {
                base.OnTextChanged(previousValue, currentValue);
                return;
            }
            // Minutes over 59 roll into hours, e.g. 1:75 becomes 2:15. A third part such as
            // seconds is dropped, and the rebuilt text is not zero-padded.
            TimeSpan entered = new TimeSpan(hours, minutes, 0);
            if (entered > Maximum)
                entered = Maximum.Value;
            string hr = ((int)entered.TotalHours).ToString();
            string min = entered.Minutes.ToString();
            // Two hour digits complete the hours, so the active part moves on to minutes.
            if (hr.Length == 2)
                this.CurrentDateTimePart = DateTimePart.Minute;
            String finalTime = hr + ":" + min;
            base.OnTextChanged(previousValue, finalTime);
        }

        protected override void OnIncrement()
        {
            base.OnIncrement();

            if (_Step != TimeSpan.Zero)
            {
                // rounding
                TimeSpan value = Value ?? _Step;
                // Rounds up onto the step grid after the base step: with a 15-minute step, 00:37
                // becomes 00:45. A value already on the grid is left as is.
                if (value.Ticks % _Step.Ticks != 0)
                {
                   long delta =  Math.DivRem(value.Ticks, _Step.Ticks, out long rem);
                    long newValue = value.Ticks - rem;
                    newValue += _Step.Ticks;
                    Value = new TimeSpan(newValue);
                }

                // Rounding up can pass Maximum, so the value is clipped back to it.
                if (ClipValueToMinMax)
                {
                    if (Maximum != null
                        && Value > (Maximum ?? TimeSpan.Zero))
                    {
                        Value = Maximum;
                    }
                }

                if (this.CurrentDateTimePart == DateTimePart.Other)
                    this.CurrentDateTimePart = DateTimePart.Minute;
            }
        }

        protected override void OnDecrement()
        {
            base.OnDecrement();

            if (_Step != TimeSpan.Zero)
            {
                // rounding
                TimeSpan value = Value ?? _Step;
                // Rounds down onto the grid, so with a 15-minute step 00:37 becomes 00:30.
                if (value.Ticks % _Step.Ticks != 0)
                {
                    long delta = Math.DivRem(value.Ticks, _Step.Ticks, out long rem);
                    long newValue = value.Ticks - rem;
                    Value = new TimeSpan(newValue);
                }

                if (ClipValueToMinMax)
                {
                    if (Maximum != null
                        && Value > (Maximum ?? TimeSpan.Zero))
                    {
                        Value = Maximum;
                    }
                }

                if (this.CurrentDateTimePart == DateTimePart.Other)
                    this.CurrentDateTimePart = DateTimePart.Minute;
            }
        }

        protected override string ConvertValueToText()
        {
            // Without an explicit Format, the base text is used rather than the default hh\:mm\:ss
            // that Format returns. A null Value shows as zero.
            if (string.IsNullOrEmpty(_Format))
                return base.ConvertValueToText();

            return (Value ?? new TimeSpan()).ToString(_Format);
        }
    }
}
