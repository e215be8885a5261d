using System;
using System.Collections.Generic;
using System.Reflection;
using JALRATO.Helper;

namespace JALRATO.CORE
{
    /// <summary>A property of a business object as its class schema describes it: its validation from its [Rule] attributes.</summary>
    [Serializable]
    public class Field
    {
        public string PropertyName { get; set; }
        public bool Required { get; set; }
        public string RegexPattern { get; set; }
    }

    /// <summary>The schema of a business object class: its properties that carry validation ([Rule] attributes), by name.</summary>
    public static class ClassSchema<T>
    {
        public static readonly Dictionary<string, Field> _fieldList = Build();

        private static Dictionary<string, Field> Build()
        {
            var fields = new Dictionary<string, Field>();
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (var rule in property.GetCustomAttributes<RuleAttribute>())
                {
                    if (!fields.TryGetValue(property.Name, out var field)) fields[property.Name] = field = new Field { PropertyName = property.Name };
                    field.Required |= rule.Required;
                    if (!string.IsNullOrEmpty(rule.RegexPattern)) field.RegexPattern = rule.RegexPattern;
                }
            }
            return fields;
        }
    }
}
