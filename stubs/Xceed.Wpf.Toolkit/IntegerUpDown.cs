// Stand-in for Xceed.Wpf.Toolkit.IntegerUpDown (outside library, not served): an integer spinner stepping by one.
namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int?>
    {
        /// <summary>
        /// Always steps by one; Xceed's IntegerUpDown steps by its Increment property, which
        /// defaults to one.
        /// </summary>
        protected override void OnIncrement() => Step((Value ?? DefaultValue ?? 0) + 1);
        protected override void OnDecrement() => Step((Value ?? DefaultValue ?? 0) - 1);
        protected override string ConvertValueToText() => Value?.ToString() ?? string.Empty;

        protected override bool TryConvertTextToValue(string text, out int? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text)) return true;
            if (!int.TryParse(text.Trim(), out int parsed)) return false;
            value = parsed;
            return true;
        }

        protected override int Compare(int? a, int? b) => Nullable.Compare(a, b);
    }
}
