using System;
using System.Reflection;

namespace JALRATO.Helper
{
    /// <summary>Reads the values of an object's properties by name.</summary>
    public static class DataMapper
    {
        /// <summary>The value of the property <paramref name="pPropertyName"/> of the object (name case-blind), or <paramref name="pDefault"/> when it has none.</summary>
        public static object GetPropertyValue(object pObject, string pPropertyName, object pDefault)
        {
            if (pObject == null || string.IsNullOrEmpty(pPropertyName)) return pDefault;
            var property = pObject.GetType().GetProperty(pPropertyName.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property == null || property.GetIndexParameters().Length > 0 ? pDefault : property.GetValue(pObject);
        }
    }
}
