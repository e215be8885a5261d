using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using JALRATO.SmartData;

namespace JALRATO.Helper.Extension
{
    /// <summary>Texts, criteria and keyed values the business objects work with.</summary>
    public static class TextExtensions
    {
        /// <summary><c>string.Format</c> with the text as the format.</summary>
        public static string FormatWith(this string pFormat, params object[] pArgs) => string.Format(CultureInfo.InvariantCulture, pFormat ?? string.Empty, pArgs);

        /// <summary>The first match of a pattern in the text ("" when none).</summary>
        public static string GetTextByRegExp(this string pText, string pPattern, bool pIgnoreCase = false)
        {
            if (pText == null) return string.Empty;
            var match = Regex.Match(pText, pPattern, pIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            return match.Success ? match.Value : string.Empty;
        }

        /// <summary>The duration as text, "" when it is empty.</summary>
        public static string SafeTextValue(this SmartDuration pDuration) => pDuration.Text;

        /// <summary>
        /// Whether a value meets a criteria in the filter language of the lists: "" or "&lt;ALL&gt;" anything, "!" not empty,
        /// "&lt;&gt;!" not empty too (as the lists' callers use it), "&lt;&gt;x" not x, "&lt;&lt;a|b" one of, "&lt;&lt;a..b" or "a..b" a range, "*" or "%" a pattern, else equal.
        /// </summary>
        public static bool FallsIn(this string pValue, string pCriteria, bool pIgnoreCase = false)
        {
            var value = pValue ?? string.Empty;
            var criteria = (pCriteria ?? string.Empty).Trim();
            var comparison = pIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (criteria.Length == 0 || criteria.Equals("<ALL>", StringComparison.OrdinalIgnoreCase)) return true;
            if (criteria == "!") return value.Trim().Length > 0;
            if (criteria == "<>!") return value.Trim().Length > 0;
            if (criteria.StartsWith("<>")) return !FallsIn(value, criteria.Substring(2), pIgnoreCase);
            if (criteria.StartsWith("<<")) criteria = criteria.Substring(2);
            var range = criteria.IndexOf("..", StringComparison.Ordinal);
            if (range >= 0)
            {
                var from = criteria.Substring(0, range).Trim();
                var to = criteria.Substring(range + 2).Trim();
                return string.Compare(value, from, comparison) >= 0 && string.Compare(value, to, comparison) <= 0;
            }
            var items = criteria.Split('|').Select(i => i.Trim());
            return items.Any(item => item.Contains("*") || item.Contains("%")
                ? Regex.IsMatch(value, "^" + Regex.Escape(item).Replace("\\*", ".*").Replace("%", ".*") + "$", pIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
                : value.Equals(item, comparison));
        }

        /// <summary>The text with each "{Key}" or "[Key]" of the dictionary replaced by its value (keys compared ignoring case).</summary>
        public static string DecorateWithDictionary(this string pText, IDictionary<string, string> pValues, bool pCaseSensitive = false, string pUnknown = null, bool pBlankUnknown = false)
        {
            if (string.IsNullOrEmpty(pText) || pValues == null) return pText;
            return Regex.Replace(pText, "\\{([^{}]+)\\}|\\[([^\\[\\]]+)\\]", m =>
            {
                var key = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                var match = pValues.FirstOrDefault(p => p.Key.Equals(key, pCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
                if (match.Key != null) return match.Value ?? string.Empty;
                return pBlankUnknown ? string.Empty : pUnknown ?? m.Value;
            });
        }

        /// <summary>
        /// The value of the most precise key: "A.B.C" is looked up, then "A.B", then "A"; the default of
        /// <typeparamref name="T"/> when none is found.
        /// </summary>
        public static T GetValueByHierarchyKey<T>(this IDictionary<string, T> pDic, string pKey)
        {
            var key = pKey ?? string.Empty;
            while (true)
            {
                if (pDic.TryGetValue(key, out var value)) return value;
                var dot = key.LastIndexOf('.');
                if (dot < 0) return default;
                key = key.Substring(0, dot);
            }
        }
    }
}
