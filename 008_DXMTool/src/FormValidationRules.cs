/*
 * WPF validation rules that check text typed into form fields, plus a converter between bool and
 * int. Each rule runs its checks in a fixed order and returns on the first failure, so that
 * check's message is the one shown. EmailAddressValidation passes each address's domain through
 * DomainMapper to get its ASCII form before matching a pattern. The two share the invalid flag,
 * which Validate resets on every call. SimpleTextValidation picks its checks from its flags, and
 * its two length limits constrain each other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Data;
using DXMXML;

namespace DXMTool
{
    /// <summary>
    /// Empty or null input is valid; otherwise every address in the text must pass.
    /// </summary>
    class EmailAddressValidation : ValidationRule
    {
        /// <summary>
        /// Null, zero or negative means one address. Any value above 1 only turns on comma
        /// splitting; the number of parts is not compared with it.
        /// </summary>
        public int? MaxNumberOfRecipients { get; set; }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // For example, 3 stays 3, while null, 0 or -2 become 1.
            int MaxNum = (MaxNumberOfRecipients ?? 0) > 0 ? MaxNumberOfRecipients ?? 1 : 1;
            string emailAddress = value as string;
            List<string> addresses = new List<string>();
            // DomainMapper only ever sets this to true, so without the reset one bad domain would
            // fail every later call.
            invalid = false;

            if (string.IsNullOrEmpty(emailAddress))
                return new ValidationResult(true, null);

            if (MaxNum > 1)
            {
                try
                {
                    addresses.AddRange(emailAddress.Split(','));
                    for (int i = 0; i < addresses.Count; i++)
                    {
                        addresses[i] = addresses[i].Trim();
                    }
                }
                catch
                {
                    return new ValidationResult(false, $"");
                }
            }
            else
            {
                addresses.Add(emailAddress.Trim());
            }

            var result = false;

            // Check for the @ at the end and everything before it.
            foreach (string s in addresses)
            {
                string target;
                try
                {
                    // Rewrites the text after the first @, so an international domain reaches the
                    // pattern in its xn-- ASCII form. A text without @ is left unchanged and fails
                    // the pattern. A match slower than 200 ms is reported as too long.
                    target = Regex.Replace(s, @"(@)(.+)$", this.DomainMapper,
                                           RegexOptions.None, TimeSpan.FromMilliseconds(200));
                }
                catch (RegexMatchTimeoutException)
                {
                    return new ValidationResult(false, "E-mail address is too long.");
                }

                // DomainMapper reports an unconvertible domain only through this flag.
                if (invalid)
                    return new ValidationResult(false, "Enter a properly formed e-mail address.");

                // Validate the email address.
                try
                {
                    result = Regex.IsMatch(target,
                        @"^(?(" + "\")" + "(" + "\"" + @".+?(?<!\\)" + "\"" + @"@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                        @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                        RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                    if (result == false)
                    {
                        return new ValidationResult(false, "Unable to validate e-mail address.");
                    }
                }
                catch (RegexMatchTimeoutException)
                {
                    return new ValidationResult(false, "E-mail address is too long.");
                }
            }
            if (result)
            {
                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, "Unknown error.");
            }
        }

        private bool invalid = false;
        /// <summary>
        /// Group 1 is the @ and group 2 is the rest. When GetAscii throws ArgumentException, the
        /// unconverted text is returned and the failure is left in invalid.
        /// </summary>
        private string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                invalid = true;
            }
            return match.Groups[1].Value + domainName;
        }
    }

    /// <summary>
    /// Guarantees a validly formatted GUID or no GUID was entered
    /// </summary>
    class GUIDValidation : ValidationRule
    {
        /// <summary>
        /// Blank input passes. Anything else must be the hyphenated 8-4-4-4-12 hex form of format
        /// D, so braces or 32 bare digits are rejected.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string check = (value as string);
            System.Guid guidTest = new Guid();
            if (false == string.IsNullOrEmpty(check) && ("" != check.Trim()))
            {
                if (false == System.Guid.TryParseExact(check, "D", out guidTest))
                {
                    return new ValidationResult(false, string.Format("Please enter a GUID consisting of 32 digits separated by hyphens."));
                }
            }
            return new ValidationResult(true, null);
        }
    }

    class SimpleTextValidation : ValidationRule
    {
        public bool AllowEmptyValues { get; set; }
        public bool IsNotesValidation { get; set; }
        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                // A value that is not above MinLength, or is above 255, is ignored without error.
                if (value > this._minLength && value <= 255)
                    _maxLength = value;
            }
        }
        public int MinLength
        {
            get { return _minLength; }
            set
            {
                // Likewise, a value outside 1 to MaxLength-1 is dropped, so setting order matters:
                // with MaxLength already 10, MinLength 12 is ignored and the previous minimum
                // stays.
                if (value > 0 && value < _maxLength)
                    _minLength = value;
            }
        }
        private int _maxLength = LocalRegister.NAMELENGTH;
        private int _minLength = 1;
        public bool IsPhoneNumber { get; set; }
        public bool IsFileName { get; set; }
        public bool IsHTTPHeader { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string fieldTest = (value as string);
            if (IsNotesValidation == false)
            {
                if (!AllowEmptyValues && string.IsNullOrWhiteSpace(fieldTest))
                {
                    return new ValidationResult(false, "Enter a non-blank value.");
                }
                // With AllowEmptyValues the minimum is not enforced, so a one-character value
                // passes even with MinLength 5.
                if (false == AllowEmptyValues && fieldTest.Length < this.MinLength)
                {
                    return new ValidationResult(false, String.Format("Please enter at least {0} characters.", this.MinLength));
                }
                if (fieldTest.Length > this.MaxLength)
                {
                    return new ValidationResult(false, String.Format("Please enter at most {0} characters", this.MaxLength));
                }
                // Whitespace at either end is refused rather than trimmed.
                if (fieldTest.TrimStart() != fieldTest)
                {
                    return new ValidationResult(false, "Remove leading blank characters.");
                }
                if (fieldTest.TrimEnd() != fieldTest)
                {
                    return new ValidationResult(false, "Remove trailing blank characters.");
                }
                // Phone numbers need 7 to 15 characters, all numeric. An empty one passes when
                // AllowEmptyValues is set, as an empty array meets the digit test. Char.IsNumber
                // also accepts non-ASCII numerals.
                if (IsPhoneNumber == true)      //Phone numbers greater than 15 digits, or fewer than 7 in length, do not conform to ITU stds
                {
                    if (fieldTest.Length > 15)
                    {
                        return new ValidationResult(false, "15 digits max for phone numbers.");
                    }
                    if (fieldTest.Length < 7)
                    {
                        if (AllowEmptyValues == false || fieldTest.Length > 0)
                            return new ValidationResult(false, "7 digits minimum for phone numbers");
                    }
                    char[] fieldTestArray = fieldTest.ToCharArray();
                    if (Array.FindAll(fieldTestArray, c => (Char.IsNumber(c))).Length != fieldTestArray.Length)
                    {
                        return new ValidationResult(false, "Numbers only, no dashes or spaces.");
                    }
                }
                // Phone numbers skip both character-set checks. HTTP header fields use their own
                // set, and all other fields use the common one.
                if (IsHTTPHeader == true && IsPhoneNumber == false)
                {
                    if (DXMConfigUtilities.LegalCharacters(fieldTest, DXMConfigUtilities.CharactersToCheck.HTTPHeader) == false)
                        return new ValidationResult(false, "String contains illegal characters.");
                }
                if (IsPhoneNumber == false && IsHTTPHeader == false)
                {
                    if (DXMConfigUtilities.LegalCharacters(fieldTest, DXMConfigUtilities.CharactersToCheck.COMMON) == false)
                    {
                        return new ValidationResult(false, "String contains illegal characters.");
                    }
                }
            }
            else if( IsNotesValidation == true )
            {
                // Notes skip the blank, trim and length-limit rules above; only the 4096-character
                // cap and the Notes set apply.
                if (fieldTest.Length > 4096)
                {
                    return new ValidationResult(false, "Shorten entry.  Only 4096 characters allowed");
                }
                if (DXMConfigUtilities.LegalCharacters(fieldTest, DXMConfigUtilities.CharactersToCheck.Notes) == false)
                    return new ValidationResult(false, "String contains illegal characters.");
            }
            return new ValidationResult(true, null);
        }
    }

    class UsernameValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string fieldTest = (value as string);
            if (string.IsNullOrWhiteSpace(fieldTest))
            {
                return new ValidationResult(false, string.Format("Please enter a valid username."));
            }
            // This is the same NAMELENGTH that SimpleTextValidation uses as its default maximum.
            if( fieldTest.Length > LocalRegister.NAMELENGTH )
            {
                return new ValidationResult(false, string.Format("Username too long."));
            }

            if (fieldTest.TrimStart() != fieldTest)
            {
                return new ValidationResult(false, string.Format("Remove leading white space."));
            }

            if (fieldTest.TrimEnd() != fieldTest)
            {
                return new ValidationResult(false, string.Format("Remove tailing white space."));
            }
            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Any int above zero converts back to true, and zero or a negative converts to false. The
    /// casts need a boxed bool or int.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(System.Int32))]
    class BoolToInt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            return ((bool)value == false ? 0 : 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((int)value > 0 ? true : false);
        }
    }
}
