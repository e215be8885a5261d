using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JALRATO.BO;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;

namespace JALRATO.Report.Tags
{
    /// <summary>
    /// The SLookup tag of reports, layouts and formulas: SLookup(list, key, field) gives the value of the item of the list whose
    /// code is the key. The list is a class URL ("JALRATO.BO.RE.HandOverPerson?..." or the old "pbs." names: the class's info
    /// list, its parameters the filters) or a lookup category ("HOSTATUS": the lookup values of <see cref="LOOKUPInfoList"/>).
    /// The field names a property of the item; when it names none the item's description is given. A settings class (one
    /// with a static Get{Class}()) gives its property named by the key. When nothing is found, the third parameter is the default.
    /// </summary>
    public class SLookup_Imp
    {
        /// <summary>SLookup(list, key [, field or default]).</summary>
        public object Evaluate(object[] parameters)
        {
            if (parameters == null || parameters.Length < 2) return null;
            var list = parameters[0].DNz("");
            var key = parameters[1].DNz("");
            var field = parameters.Length > 2 ? parameters[2].DNz("") : string.Empty;
            // a list is read on a worker thread: the caller may be the UI thread, waiting here
            return Task.Run(() => LookupAsync(list, key, field)).GetAwaiter().GetResult() ?? (field.Length > 0 && IsDefault(list, field) ? field : null);
        }

        /// <summary>The text to show for a value looked up in a list: the field (else the description) of its item, the value itself when there is none.</summary>
        public static async Task<string> LookForSingleValueAsync(string pLookupUrl, string pValue, string pDisplay)
        {
            if (string.IsNullOrEmpty(pValue)) return string.Empty;
            var found = await Task.Run(() => LookupAsync(pLookupUrl, pValue, pDisplay ?? string.Empty));
            return found.DNz("").Nz(pValue);
        }

        private static string ClassName(string pList) => pList.Trim().RegExpReplace("^pbs\\.", "JALRATO.", true);

        /// <summary>Whether the third parameter stands as the default: it names no property of the list's items.</summary>
        private static bool IsDefault(string pList, string pField)
        {
            var className = new CmdArg(ClassName(pList)).GetShortCutSegment(0);
            var type = className.Contains(".") ? className.GetClassType() : typeof(LOOKUPInfo);
            var itemType = type?.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>))?.GetGenericArguments()[0];
            return (itemType ?? type)?.GetProperty(pField, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) == null;
        }

        private static async Task<object> LookupAsync(string pList, string pKey, string pField)
        {
            if (string.IsNullOrWhiteSpace(pList) || string.IsNullOrEmpty(pKey)) return null;
            var arg = new CmdArg(ClassName(pList));
            var className = arg.GetShortCutSegment(0);

            if (!className.Contains("."))
                return ValueOf(LOOKUPInfoList.GetLOOKUPInfo(className, pKey), pField);

            var type = className.GetClassType();
            if (type != null && type.GetMethod("Get" + type.Name, BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null) != null)
                return GetProperty_Imp.GetSettingProperty(className + "." + pKey).Nz(null);

            if (!(await BOFactory.GetInfoListAsync(className, arg.GetDictionary()) is IEnumerable items)) return null;
            var item = items.Cast<object>().FirstOrDefault(i => string.Equals((i as IInfo)?.Code ?? i?.ToString(), pKey, StringComparison.OrdinalIgnoreCase));
            return ValueOf(item, pField);
        }

        private static object ValueOf(object pItem, string pField)
        {
            if (pItem == null) return null;
            var property = string.IsNullOrEmpty(pField) ? null : pItem.GetType().GetProperty(pField, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property != null) return property.GetValue(pItem);
            if (pItem is IInfo info) return info.Description;
            return pItem.GetType().GetProperty("Description")?.GetValue(pItem) ?? pItem.GetType().GetProperty("Descriptn")?.GetValue(pItem) ?? pItem.ToString();
        }
    }
}
