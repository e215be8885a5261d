using System.Collections.Generic;
using System.Reflection;

namespace JALRATO.Helper.Transform
{
    /// <summary>Objects turned into other shapes.</summary>
    public static class Convert
    {
        /// <summary>The object's public properties by name, as text (with <paramref name="pIncludeEmpty"/> false, empty ones are left out).</summary>
        public static Dictionary<string, string> Obj2Dictionary(this object pObject, bool pIncludeEmpty = true)
        {
            var dic = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            if (pObject == null) return dic;
            foreach (var property in pObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || property.GetGetMethod() == null) continue;
                object value;
                try { value = property.GetValue(pObject); } catch (TargetInvocationException) { continue; }
                var text = value?.ToString() ?? string.Empty;
                if (text.Length > 0 || pIncludeEmpty) dic[property.Name] = text;
            }
            return dic;
        }

    }
}
