/*
 * Validation attributes for DataAnnotations that test email addresses, VINs, North American phone
 * and toll-free numbers, and personal names. The phone, toll-free, name and VIN checks let null
 * pass, so a separate required rule decides whether a value is present. The email check fails on
 * null. Any cast or parse exception becomes a failed validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;

namespace Lorlarix.Annotations
{
    public class IsValidEmail : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            try
            {
                // The MailAddress constructor is used only as a parser: a null, empty or malformed
                // string throws and so fails, as does a non-string value at the cast.
                new MailAddress((String)value);
                return true;
            }
            catch { return false; }
        }
    }

    public class IsValidVIN : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            try
            {
                return Misc.IsVINValid((string)value);
            }
            catch { return false; }
        }
    }

    public class IsValidPhone : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return IsPhone(value, @"[2-9]\d\d");
        }

        /// <summary>
        /// North American number: optional leading 1, area code, exchange not starting with 0 or 1, four digits.
        /// </summary>
        internal static bool IsPhone(object value, string areaCode)
        {
            if (value == null) return true; // if null, let required handle validation.
            // Accepts forms such as "(555) 234-5678" or "1.555.234.5678"; each separator is an
            // optional single space, dot or hyphen, and the area code pattern is spliced in both
            // with and without parentheses.
            return Regex.IsMatch(value.ToString(),
                @"^(1[ .-]?)?(\(" + areaCode + @"\)|" + areaCode + @")[ .-]?[2-9]\d\d[ .-]?\d{4}$");
        }
    }

    public class IsValidTollFree : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return IsValidPhone.IsPhone(value, "8(00|33|44|55|66|77|88)");
        }
    }

    public class IsValidName : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value == null) return true; // if null, let required handle validation.
            // Letter runs must be joined by exactly one space, apostrophe, dot or hyphen, so
            // "Mary-Jane O'Neil" passes and "Dr. Smith" fails because two separators sit together.
            return Regex.IsMatch(value.ToString(), @"^\p{L}+([ '.-]\p{L}+)*$");
        }
    }
}
