using System;
using System.Reflection;

namespace JALRATO.Helper
{
    /// <summary>Reads and sets the values of an object's properties by name.</summary>
    public static class DataMapper
    {
        /// <summary>The value of the property <paramref name="pPropertyName"/> of the object (name case-blind), or <paramref name="pDefault"/> when it has none.</summary>
        public static object GetPropertyValue(object pObject, string pPropertyName, object pDefault)
        {
            if (pObject == null || string.IsNullOrEmpty(pPropertyName)) return pDefault;
            var property = pObject.GetType().GetProperty(pPropertyName.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property == null || property.GetIndexParameters().Length > 0 ? pDefault : property.GetValue(pObject);
        }

        /// <summary>Sets the property <paramref name="pPropertyName"/> of the object (name case-blind) to the value, converted to the property's type; a property it lacks or cannot set is left alone.</summary>
        public static void SetPropertyValue(object pObject, string pPropertyName, object pValue)
        {
            if (pObject == null || string.IsNullOrEmpty(pPropertyName)) return;
            var property = pObject.GetType().GetProperty(pPropertyName.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property?.GetSetMethod() == null || property.GetIndexParameters().Length > 0) return;
            property.SetValue(pObject, Csla.Reflection.ValueConverter.ConvertTo(pValue, property.PropertyType));
        }
    }
}
