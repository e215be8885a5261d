using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Csla.Reflection;
using JALRATO.Services;

namespace JALRATO.Helper.Extension
{
    /// <summary>Values kept as XML (settings-like rows, presets, child items) and the objects they come from.</summary>
    public static class XmlExtensions
    {
        /// <summary>The text of the child element <paramref name="pName"/> ("" when there is none).</summary>
        public static string GetString(this XElement pElement, string pName)
        {
            return pElement?.Element(pName)?.Value ?? string.Empty;
        }

        /// <summary>The value of the attribute <paramref name="pName"/> ("" when there is none).</summary>
        public static string GetStringAttribute(this XElement pElement, string pName)
        {
            return pElement?.Attribute(pName)?.Value ?? string.Empty;
        }

        /// <summary>Adds a child element holding the value as text.</summary>
        public static void AddWithValue(this XElement pElement, string pName, object pValue)
        {
            pElement.Add(new XElement(pName, pValue?.ToString() ?? string.Empty));
        }

        public static void AddAttribute(this XElement pElement, string pName, object pValue)
        {
            pElement.SetAttributeValue(pName, pValue?.ToString() ?? string.Empty);
        }

        /// <summary>The text compressed (<see cref="Compressor.Compress"/>).</summary>
        public static string Compress(this string pText) => Compressor.Compress(pText);

        /// <summary>The text decompressed (<see cref="Compressor.Decompress"/>).</summary>
        public static string Decompress(this string pText) => Compressor.Decompress(pText);

        /// <summary>The business properties of an object: its own, not those of the framework's bases.</summary>
        private static PropertyInfo[] BusinessProperties(Type pType)
        {
            return pType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.DeclaringType.Assembly != typeof(Csla.Core.BusinessBase).Assembly
                    && p.DeclaringType.Assembly != typeof(XmlExtensions).Assembly
                    && (p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive || p.PropertyType == typeof(decimal)))
                .ToArray();
        }

        /// <summary>The object as an element <paramref name="pName"/>: its business properties as attributes (or child elements).</summary>
        public static XElement ToXml(this object pBO, string pName, bool pIncludeEmpty, bool pAsAttributes)
        {
            var element = new XElement(pName);
            foreach (var property in BusinessProperties(pBO.GetType()))
            {
                var text = property.GetValue(pBO)?.ToString() ?? string.Empty;
                if (text.Length == 0 && !pIncludeEmpty) continue;
                if (pAsAttributes) element.SetAttributeValue(property.Name, text);
                else element.Add(new XElement(property.Name, text));
            }
            return element;
        }

        /// <summary>
        /// Sets the object's settable business properties from an element made by <see cref="ToXml"/> (attribute or child element
        /// of the property's name); with <paramref name="pSkipMissing"/>, a property the element does not name keeps its value.
        /// </summary>
        public static void ApplyPresetFormXml(this object pBO, XElement pElement, bool pSkipMissing)
        {
            if (pBO == null || pElement == null) return;
            foreach (var property in BusinessProperties(pBO.GetType()).Where(p => p.GetSetMethod() != null))
            {
                var text = pElement.Attribute(property.Name)?.Value ?? pElement.Element(property.Name)?.Value;
                if (text == null && pSkipMissing) continue;
                property.SetValue(pBO, ValueConverter.ConvertTo(text ?? string.Empty, property.PropertyType));
            }
        }

        /// <summary>Whether every business object of a child list is valid.</summary>
        public static bool IsValid(this IEnumerable pList)
        {
            return pList == null || pList.OfType<Csla.Core.BusinessBase>().All(i => i.IsValid);
        }

        /// <summary>Whether a business object of a child list has changes to save.</summary>
        public static bool IsDirty(this IEnumerable pList)
        {
            return pList != null && pList.OfType<Csla.Core.BusinessBase>().Any(i => i.IsDirty);
        }
    }
}
