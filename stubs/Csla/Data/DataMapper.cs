// Stand-in for CSLA .NET 5, written from its callers in 003/004 (DataMapper.Map(dictionary, bo[, true])
// fills an object from the name/value dictionary a REST reply gives): each key sets the public
// property of that name (private setters too), the value converted to the property's type.
using System;
using System.Collections;
using System.Reflection;
using Csla.Reflection;

namespace Csla.Data
{
    public static class DataMapper
    {
        /// <summary>
        /// Unlike CSLA, this stub has no overload taking a list of property names to skip.
        /// </summary>
        public static void Map(IDictionary source, object target)
        {
            Map(source, target, false);
        }

        /// <summary>With suppressExceptions, keys without a writable property and values that do not convert are skipped.</summary>
        public static void Map(IDictionary source, object target, bool suppressExceptions)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (target == null) throw new ArgumentNullException(nameof(target));
            foreach (DictionaryEntry entry in source)
            {
                var name = entry.Key?.ToString();
                try
                {
                    SetPropertyValue(target, name, entry.Value);
                }
                catch (Exception ex) when (suppressExceptions && !(ex is OutOfMemoryException))
                {
                }
            }
        }

        private static void SetPropertyValue(object target, string propertyName, object value)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            var type = target.GetType();
            var property = FindProperty(type, propertyName, flags)
                ?? FindProperty(type, propertyName, flags | BindingFlags.IgnoreCase);
            if (property == null || property.GetSetMethod(true) == null)
                throw new ArgumentException($"{type.Name} has no writable property '{propertyName}'.");
            property.SetValue(target, ValueConverter.ConvertTo(value, property.PropertyType));
        }

        private static PropertyInfo FindProperty(Type type, string name, BindingFlags flags)
        {
            try
            {
                return type.GetProperty(name, flags);
            }
            catch (AmbiguousMatchException)
            {
                // a property hidden with 'new' in a derived class: take the most derived one
                for (var t = type; t != null; t = t.BaseType)
                {
                    var p = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                    if (p != null) return p;
                }
                return null;
            }
        }
    }
}
