using System;
using System.Globalization;
using System.Xml.Linq;

namespace DXMXML
{
    /// <summary>
    /// Reads numbers from the attributes of configuration elements. A missing or unreadable attribute gives null.
    /// </summary>
    public static class XMLUtilities
    {
        public enum NumberToParse
        {
            /// <summary>A signed 32-bit number.</summary>
            Int32,
            /// <summary>An unsigned 32-bit number; the out value holds it, the result its bits as signed.</summary>
            Uint32,
            /// <summary>A register number of any group of the current register file (floats and virtual included).</summary>
            FloatAndIntRegisters
        }

        /// <summary>
        /// Set by MainFile to its register file's InRange(value, allowPartialFloats, allowVirtualRegisters).
        /// </summary>
        public static Func<int, bool, bool, RegisterFile.RegisterGroup> RegisterInRangeDelegate { get; set; }

        /// <summary>
        /// Parses the attribute as an integer of the given kind. For FloatAndIntRegisters the number must be a register
        /// of the current register file; converted is then 1 when that register is not a float register, else 0.
        /// </summary>
        public static int? ParseIntegerAttribute(XElement element, string attribute, NumberToParse kind, out uint converted)
        {
            converted = 0;
            string text = element?.Attribute(attribute)?.Value;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim();

            switch (kind)
            {
                case NumberToParse.Uint32:
                    if (uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint u))
                    {
                        converted = u;
                        return unchecked((int)u);
                    }
                    return null;
                case NumberToParse.FloatAndIntRegisters:
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int reg))
                    {
                        if (RegisterInRangeDelegate == null)
                        {
                            return null;
                        }
                        RegisterFile.RegisterGroup group = RegisterInRangeDelegate(reg, true, true);
                        if (group == RegisterFile.RegisterGroup.None)
                        {
                            return null;
                        }
                        converted = group == RegisterFile.RegisterGroup.Float ? 0u : 1u;
                        return reg;
                    }
                    return null;
                case NumberToParse.Int32:
                default:
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                    {
                        converted = unchecked((uint)i);
                        return i;
                    }
                    return null;
            }
        }

        /// <summary>
        /// Parses the attribute as a number written in the invariant culture.
        /// </summary>
        public static double? ParseDoubleAttribute(XElement element, string attribute)
        {
            string text = element?.Attribute(attribute)?.Value;
            if (!string.IsNullOrWhiteSpace(text) && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
            {
                return d;
            }
            return null;
        }
    }
}
