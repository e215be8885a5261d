using System;
using System.IO;
using System.Text.RegularExpressions;

namespace JALRATO.Helper.Extension
{
    /// <summary>String and object extensions the program calls everywhere.</summary>
    public static class Str
    {
        /// <summary>The text, or <paramref name="pDefault"/> when it is null or empty.</summary>
        public static string Nz(this string pText, string pDefault = "")
        {
            return string.IsNullOrEmpty(pText) ? pDefault : pText;
        }

        /// <summary>The value as text, or <paramref name="pDefault"/> when it is null, DBNull or empty.</summary>
        public static string DNz(this object pValue, string pDefault = "")
        {
            var text = pValue == null || pValue is DBNull ? null : pValue.ToString();
            return string.IsNullOrEmpty(text) ? pDefault : text;
        }

        public static bool MatchesRegExp(this string pText, string pPattern, bool pIgnoreCase = false)
        {
            return pText != null && Regex.IsMatch(pText, pPattern, pIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        public static string RegExpReplace(this string pText, string pPattern, string pReplacement, bool pIgnoreCase = false)
        {
            return pText == null ? null : Regex.Replace(pText, pPattern, pReplacement, pIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        /// <summary>The key made fit for a file name: characters a file name can't hold become "_".</summary>
        public static string NormalizeFileName(this string pKey)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var chars = (pKey ?? string.Empty).ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if (Array.IndexOf(invalid, chars[i]) >= 0 || chars[i] == '*' || chars[i] == '?' || chars[i] == ':') chars[i] = '_';
            return new string(chars);
        }

        /// <summary>The text made safe inside a quoted SQL string.</summary>
        public static string PreventSQLInjection(this string pText)
        {
            return (pText ?? string.Empty).Replace("'", "''");
        }

        /// <summary>The file name of a path.</summary>
        public static string FileName(this string pPath)
        {
            return Path.GetFileName(pPath ?? string.Empty);
        }
    }
}
