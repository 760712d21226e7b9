using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DXMXML
{
    /// <summary>
    /// String, culture and collection helpers shared by the configuration classes, the controller library and the tool.
    /// Text written to the controller and its configuration files uses ApplicationOutputCulture and StringEncoding.
    /// </summary>
    public static class DXMConfigUtilities
    {
        /// <summary>
        /// The kinds of text checked by LegalCharacters; each allows its own set of characters.
        /// </summary>
        public enum CharactersToCheck
        {
            Standard,
            Notes,
            FileName,
            FileNameAndExtension,
            HTTPHeader,
            IPAddress,
            COMMON,
            DXMScript,
            DeviceFilesOnly,
            ExtendedANSI,
            FirmwareTransfer
        }

        /// <summary>
        /// Numbers and dates written to the controller and its files do not follow the user's culture.
        /// </summary>
        public static CultureInfo ApplicationOutputCulture { get; } = CultureInfo.InvariantCulture;

        /// <summary>
        /// The controller stores text as single-byte characters.
        /// </summary>
        public static Encoding StringEncoding { get; } = Encoding.Latin1;

        private const string FileNameSymbols = "_-. ()";

        /// <summary>
        /// True when every character of the text belongs to the set allowed for that kind of text. Null is not legal;
        /// an empty text is.
        /// </summary>
        public static bool LegalCharacters(this string value, CharactersToCheck check = CharactersToCheck.Standard)
        {
            if (value == null)
            {
                return false;
            }

            switch (check)
            {
                case CharactersToCheck.FileName:
                case CharactersToCheck.FileNameAndExtension:
                case CharactersToCheck.DeviceFilesOnly:
                case CharactersToCheck.FirmwareTransfer:
                case CharactersToCheck.DXMScript:
                    // No path separators or drive letters, and no parent folder.
                    return !value.Contains("..") && value.All(c => char.IsAsciiLetterOrDigit(c) || FileNameSymbols.Contains(c));
                case CharactersToCheck.IPAddress:
                    return value.All(c => char.IsAsciiDigit(c) || c == '.');
                case CharactersToCheck.HTTPHeader:
                    // Anything printable; a line break would end the header.
                    return value.All(c => c >= 0x20 && c <= 0x7E);
                case CharactersToCheck.Notes:
                    return value.All(c => (c >= 0x20 && c <= 0x7E) || c == '\r' || c == '\n' || c == '\t');
                case CharactersToCheck.ExtendedANSI:
                    return value.All(c => c >= 0x20 && c <= 0xFF && c != 0x7F);
                case CharactersToCheck.COMMON:
                    return value.All(c => c >= 0x20 && c <= 0x7E);
                case CharactersToCheck.Standard:
                default:
                    // Printable characters, less those that mark up text on the controller's pages.
                    return value.All(c => c >= 0x20 && c <= 0x7E && c != '<' && c != '>' && c != '&' && c != '"' && c != '\\');
            }
        }

        /// <summary>
        /// True when the text holds nothing but the digits 0-9 (an empty text holds none else).
        /// </summary>
        public static bool IntegerNumericsOnly(string value)
        {
            return value != null && value.All(char.IsAsciiDigit);
        }

        /// <summary>
        /// The [Description] text of an enum value, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>
        /// Adds a new element at the end of the collection unless it already holds max elements. The element is made by
        /// create when it is given, else by T's parameterless constructor. Returns true when an element was added.
        /// </summary>
        public static bool ConstrainedAddNewElement<T>(this ObservableCollection<T> collection, int max, Func<T> create = null) where T : new()
        {
            if (collection == null || collection.Count >= max)
            {
                return false;
            }
            collection.Add(create != null ? create() : new T());
            return true;
        }

        /// <summary>
        /// Removes the element from the collection, first releasing the registers it holds. Returns true when it was
        /// removed.
        /// </summary>
        public static bool DeleteBusinessObject<T>(this ObservableCollection<T> collection, T element)
        {
            if (collection == null || element == null || !collection.Contains(element))
            {
                return false;
            }
            if (element is IDXMConfigCleanUp cleanUp)
            {
                cleanUp.ClearRegisterUsageLists();
            }
            return collection.Remove(element);
        }
    }
}
