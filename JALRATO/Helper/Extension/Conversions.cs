using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using JALRATO.SmartData;

namespace JALRATO.Helper.Extension
{
    /// <summary>Conversions and naming rules the business objects call.</summary>
    public static class Conversions
    {
        /// <summary>The value as an int (0 when it is not a number; decimals are rounded down).</summary>
        public static int ToInteger(this object pValue)
        {
            switch (pValue)
            {
                case null: return 0;
                case int i: return i;
                case bool b: return b ? 1 : 0;
                case IConvertible c when !(pValue is string):
                    try { return c is double || c is float || c is decimal ? (int)Math.Truncate(Convert.ToDecimal(c, CultureInfo.InvariantCulture)) : Convert.ToInt32(c, CultureInfo.InvariantCulture); } catch (Exception) { return 0; }
            }
            var text = pValue.ToString().Trim();
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v)) return v;
            return decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? (int)Math.Truncate(d) : 0;
        }

        public static int ToInteger(this string pValue) => ToInteger((object)pValue);

        /// <summary>True for true, "true", "1", "Y", "Yes", "on"; false otherwise.</summary>
        public static bool ToBoolean(this object pValue)
        {
            if (pValue is bool b) return b;
            var text = (pValue?.ToString() ?? string.Empty).Trim();
            return text.Equals("true", StringComparison.OrdinalIgnoreCase) || text == "1" || text.Equals("Y", StringComparison.OrdinalIgnoreCase)
                || text.Equals("Yes", StringComparison.OrdinalIgnoreCase) || text.Equals("on", StringComparison.OrdinalIgnoreCase);
        }

        public static bool ToBoolean(this string pValue) => ToBoolean((object)pValue);

        /// <summary>The date as the database keeps it: an int yyyymmdd.</summary>
        public static int ToSunDate(this DateTime pDate) => new SmartDate(pDate).DBValue;

        /// <summary>The period of the date as the database keeps it: an int yyyyMM.</summary>
        public static int ToSunPeriod(this DateTime pDate) => new SmartPeriod(pDate).DBValue;

        public static string DateViewFormat(this SmartDate pDate) => pDate.Text;

        public static string PeriodViewFormat(this SmartPeriod pPeriod) => pPeriod.Text;

        public static string GetValueByKey(this IDictionary<string, string> pDic, string pKey, string pDefault = "")
        {
            if (pDic == null || pKey == null) return pDefault;
            if (pDic.TryGetValue(pKey, out var v)) return v;
            var match = pDic.FirstOrDefault(p => p.Key.Equals(pKey, StringComparison.OrdinalIgnoreCase));
            return match.Key == null ? pDefault : match.Value;
        }

        /// <summary>A system key ("$Entity" ...) of a filter dictionary.</summary>
        public static string GetSystemKey(this IDictionary<string, string> pDic, string pKey, string pDefault = "")
        {
            return GetValueByKey(pDic, pKey.StartsWith("$") ? pKey : "$" + pKey, pDefault);
        }

        public static void InsertUpdate(this IDictionary<string, string> pDic, string pKey, string pValue)
        {
            pDic[pKey] = pValue;
        }

        /// <summary>Adds a key, or replaces its value when <paramref name="pOverwrite"/> (keys compared as the dictionary does).</summary>
        public static void Merge(this IDictionary<string, string> pDic, string pKey, string pValue, bool pOverwrite)
        {
            if (pOverwrite || !pDic.ContainsKey(pKey)) pDic[pKey] = pValue;
        }

        /// <summary>The database column a property name stands for: "LineNo" -> "LINE_NO"; a name already in capitals stays.</summary>
        public static string GuessFieldName(this string pPropertyName)
        {
            if (string.IsNullOrEmpty(pPropertyName) || pPropertyName == pPropertyName.ToUpperInvariant()) return pPropertyName;
            var sb = new StringBuilder();
            for (int i = 0; i < pPropertyName.Length; i++)
            {
                var c = pPropertyName[i];
                if (i > 0 && char.IsUpper(c) && (char.IsLower(pPropertyName[i - 1]) || char.IsDigit(pPropertyName[i - 1])
                    || (i + 1 < pPropertyName.Length && char.IsLower(pPropertyName[i + 1]) && char.IsUpper(pPropertyName[i - 1]))))
                    sb.Append('_');
                sb.Append(char.ToUpperInvariant(c));
            }
            return sb.ToString();
        }

        /// <summary>The last segment of a dotted name.</summary>
        public static string Leaf(this string pName)
        {
            if (string.IsNullOrEmpty(pName)) return string.Empty;
            var i = pName.LastIndexOf('.');
            return i < 0 ? pName : pName.Substring(i + 1);
        }

        /// <summary>The editable class an info or info-list class belongs to: "NS.XInfoList" / "NS.XInfo" -> "NS.X".</summary>
        public static string ToEditableClassName(this Type pType) => Regex.Replace(pType?.ToString() ?? string.Empty, "(InfoList|Info)$", string.Empty);

        public static string ToClassSchemaName(this Type pType) => pType?.ToString() ?? string.Empty;

        /// <summary>The description a class gives in its LanletecCommand attribute, else its name.</summary>
        public static string LanletecCommandDesc(this Type pType)
        {
            var attribute = pType?.GetCustomAttribute<LanletecCommandAttribute>();
            return string.IsNullOrEmpty(attribute?.Desc) ? pType?.Name ?? string.Empty : attribute.Desc;
        }

        public static string LanletecCommandDesc(this object pObject) => LanletecCommandDesc(pObject?.GetType());

        /// <summary>A key as a sentence: "LineNo" -> "Line no", "OfflineHOs" -> "Offline HOs", "LINE_NO" -> "Line no"; a text with spaces stays.</summary>
        public static string ToSentence(this string pKey)
        {
            if (string.IsNullOrEmpty(pKey) || pKey.Contains(' ')) return pKey ?? string.Empty;
            if (pKey == pKey.ToUpperInvariant())
            {
                var lower = pKey.Replace('_', ' ').ToLowerInvariant();
                return char.ToUpperInvariant(lower[0]) + lower.Substring(1);
            }
            var words = System.Text.RegularExpressions.Regex.Split(pKey, "(?<=[a-z0-9])(?=[A-Z])");
            for (int i = 1; i < words.Length; i++)
                if (words[i].Length > 1 && words[i].Substring(1) == words[i].Substring(1).ToLowerInvariant()) words[i] = words[i].ToLowerInvariant();
            return string.Join(" ", words);
        }
    }
}
