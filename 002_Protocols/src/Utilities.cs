/*
 * Returns the text of an enum member's DescriptionAttribute, found by reflection on the field
 * named after the value, or the member's name when that attribute is absent.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace Protocols
{
    public static class Utilities
    {
        public static string GetDescriptionFromEnumValue(Enum value)
        {
            DescriptionAttribute attribute = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .SingleOrDefault() as DescriptionAttribute;

            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
