/*
 * Copies the values of one API row onto an object's settable properties by reflection, converting
 * each value to the property's type on the way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.Serializer
{
    /// <summary>Fills business objects from data read through the product's API (a dictionary per object).</summary>
    public static class JsonSerialization
    {
        /// <summary>Sets each property named by a key (the property's name or its column name) to the key's value.</summary>
        public static void PopulateObjectData(object pObject, Dictionary<string, object> pData)
        {
            if (pObject == null || pData == null) return;
            // Any setter counts, private ones included, and indexers are left out because they
            // cannot be set without index arguments.
            var properties = pObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(p => p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0).ToList();
            foreach (var entry in pData)
            {
                // An exact name match in any case wins over a match on the column name from
                // GuessFieldName; if several properties match, the first one found is used.
                var property = properties.FirstOrDefault(p => p.Name.Equals(entry.Key, StringComparison.OrdinalIgnoreCase))
                    ?? properties.FirstOrDefault(p => p.Name.GuessFieldName().Equals(entry.Key, StringComparison.OrdinalIgnoreCase));
                if (property == null) continue;
                var value = entry.Value;
                var targetType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // Values already of the property's type, and nulls, are set as they are. Enum
                // strings are parsed by name, and numbers go through the enum's underlying type.
                // Other values go through Convert.ChangeType with the invariant culture, so "1.5"
                // becomes 1.5 on any locale. A value that cannot be converted throws.
                if (value != null && !property.PropertyType.IsInstanceOfType(value))
                    value = property.PropertyType == typeof(string) ? value.ToString()
                        : targetType.IsEnum ? (value is string text ? Enum.Parse(targetType, text) : Enum.ToObject(targetType, Convert.ChangeType(value, Enum.GetUnderlyingType(targetType), CultureInfo.InvariantCulture)))
                        : Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
                property.SetValue(pObject, value);
            }
        }
    }
}
