/*
 * WPF markup extension that turns an enum type into an array of value and display-text pairs for
 * lists bound in XAML. The constructors check the type. ProvideValue walks the enum's values,
 * sorted if asked, and GetDescription takes each member's text from its DescriptionAttribute or
 * falls back to its name.
 */
using System;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

namespace DXMTool.ViewModels
{
    public class EnumerationExtension : MarkupExtension
    {
        private Type _enumType;
        public bool SortLowestToHighest { get; set; } = false;

        public EnumerationExtension(Type enumType)
        {
            if(enumType == null)
            {
                throw new ArgumentNullException("enumType");
            }

            EnumType = enumType;
        }

        public EnumerationExtension(Type enumType, bool sortLowestToHighest)
        {
            SortLowestToHighest = sortLowestToHighest;

            if(enumType == null)
            {
                throw new ArgumentNullException("enumType");
            }

            EnumType = enumType;
        }

        public Type EnumType
        {
            get
            {
                return this._enumType;
            }
            // Assigning the same type again is ignored. A nullable enum passes the check through
            // its underlying type, but the type is stored as given.
            private set
            {
                if(_enumType == value)
                    return;

                Type enumType = Nullable.GetUnderlyingType(value) ?? value;

                if(enumType.IsEnum == false)
                    throw new ArgumentException("Type must be an Enum.");

                _enumType = value;
            }
        }

        public ObservableCollection<Enum> EnumCollection
        {
            get;
            set;
        }

        /// <summary>
        /// One entry of the array that ProvideValue returns: Value holds the enum value itself and
        /// Description holds the text to show.
        /// </summary>
        public class EnumerationMember
        {
            public string Description 
            { 
                get; 
                set;
            }
            public object Value
            {
                get; 
                set; 
            }
        }

        /// <summary>
        /// Method to convert an enum type to its Name and Value
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var enumValues = Enum.GetValues(EnumType);

            // Without sorting, values keep the order in which Enum.GetValues returns them.
            if(!SortLowestToHighest)
            {
                return (from object enumValue in enumValues
                        select new EnumerationMember
                        {
                            Value = enumValue,
                            Description = GetDescription(enumValue)
                        }).ToArray();
            }
            else
            {
                // Array.Sort compares the enum values themselves, so entries are ordered by
                // numeric value rather than by name.
                Array.Sort(enumValues);

                return (from object enumValue in enumValues
                        select new EnumerationMember
                        {
                            Value = enumValue,
                            Description = GetDescription(enumValue)
                        }).ToArray();
            }
        }

        /// <summary>
        /// Method to get the description from an enum
        /// </summary>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public string GetDescription(object enumValue)
        {
            // The value's name is used to find its field, and only a DescriptionAttribute declared
            // on that field is read.
            var descriptionAttribute = EnumType.GetField(enumValue.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .FirstOrDefault() as DescriptionAttribute;

            // A member without the attribute is shown by its name; for example, a member Low with
            // no description appears as Low.
            if (descriptionAttribute == null)
            {
                return enumValue.ToString();
            }

            return descriptionAttribute.Description;
        }
    }
}
