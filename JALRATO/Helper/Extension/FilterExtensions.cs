using System;
using System.Collections.Generic;
using System.Data;

namespace JALRATO.Helper.Extension
{
    /// <summary>Filter dictionaries and the rows the query screens read.</summary>
    public static class FilterExtensions
    {
        /// <summary>A copy of the dictionary (keys compared ignoring case when <paramref name="pIgnoreCase"/>).</summary>
        public static Dictionary<string, string> CloneDic(this IDictionary<string, string> pDic, bool pIgnoreCase = true)
        {
            var ret = new Dictionary<string, string>(pIgnoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            if (pDic != null) foreach (var item in pDic) ret[item.Key] = item.Value;
            return ret;
        }

        /// <summary>Sets each value of <paramref name="pValues"/> in the dictionary (replacing the ones there); gives the dictionary.</summary>
        public static Dictionary<string, string> Merge(this Dictionary<string, string> pDic, IDictionary<string, string> pValues)
        {
            if (pValues != null) foreach (var item in pValues) pDic[item.Key] = item.Value;
            return pDic;
        }

        /// <summary>The values as a "one of" criteria of the filter language: the prefix ("&lt;&lt;") and the values joined by "|".</summary>
        public static string ConvertToParameter(this IEnumerable<string> pValues, string pPrefix = "<<")
        {
            return pPrefix + string.Join("|", pValues ?? Array.Empty<string>());
        }

        /// <summary>The column's value as text ("" for NULL).</summary>
        public static string GetString(this DataRow pRow, string pColumn)
        {
            var value = pRow[pColumn];
            return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
