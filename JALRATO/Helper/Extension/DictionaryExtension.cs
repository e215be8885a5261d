using System.Collections.Generic;

namespace JALRATO.Helper.Extension
{
    /// <summary>Filter dictionaries, called as plain static methods.</summary>
    public static class DictionaryExtension
    {
        /// <summary>A system key ("$Entity" ...) of a filter dictionary (see <see cref="Conversions.GetSystemKey"/>).</summary>
        public static string GetSystemKey(IDictionary<string, string> pDic, string pKey, string pDefault = "")
        {
            return pDic.GetSystemKey(pKey, pDefault);
        }
    }
}
