/*
 * Extension checks that a whole string is non-empty and holds only decimal digits, or only
 * hexadecimal digits.
 */
using System.Text.RegularExpressions;

namespace TALDAREN.Writer
{
    internal static class StringExtension
    {
        public static bool IsDeciaml(this string str)
        {
            return Regex.IsMatch(str,@"^[0-9]+$");
        }

        public static bool IsHexadecimal(this string str)
        {
            return Regex.IsMatch(str, @"^[A-Fa-f0-9]+$");
        }
    }
}
