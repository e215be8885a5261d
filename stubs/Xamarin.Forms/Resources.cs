// Stand-in for Xamarin.Forms ResourceDictionary, Style / Setter, OnPlatform<T> / On,
// ContentPropertyAttribute and XmlnsDefinitionAttribute, written from how the Handover app and its XAML use them:
// keyed and implicit styles, merged dictionaries (themes) whose changes re-apply DynamicResources, and values
// that depend on the platform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Maps a XAML namespace URI to a CLR namespace of the assembly carrying it (e.g. the toolkit's schema).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute : Attribute
    {
        public XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace) { XmlNamespace = xmlNamespace; ClrNamespace = clrNamespace; }
        public string XmlNamespace { get; }
        public string ClrNamespace { get; }
        public string AssemblyName { get; set; }
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        readonly ObservableCollection<ResourceDictionary> _merged = new ObservableCollection<ResourceDictionary>();
        object _owner;

        public ResourceDictionary()
        {
            _merged.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (ResourceDictionary d in e.OldItems) d.Changed -= OnChanged;
                if (e.NewItems != null) foreach (ResourceDictionary d in e.NewItems) d.Changed += OnChanged;
                OnChanged();
            };
        }

        /// <summary>The element or application whose Resources this is; told when something changes.</summary>
        internal object Owner
        {
            get => _owner;
            set => _owner = value;
        }

        internal event Action Changed;

        void OnChanged()
        {
            Changed?.Invoke();
            if (_owner is Element e) ResourceLookup.RefreshSubtree(e);
        }

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var v)) return v;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set { _inner[key] = value; OnChanged(); }
        }

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value);
            OnChanged();
        }

        /// <summary>An implicit style: applies to every element of its TargetType under this dictionary.</summary>
        public void Add(Style implicitStyle)
        {
            if (implicitStyle?.TargetType == null) throw new ArgumentException("An implicit style needs a TargetType");
            _inner[implicitStyle.TargetType.FullName] = implicitStyle;
            OnChanged();
        }

        public void Add(ResourceDictionary mergedResourceDictionary) => _merged.Add(mergedResourceDictionary);

        /// <summary>Own entries first, then the merged dictionaries (the last added first).</summary>
        public bool TryGetValue(string key, out object value)
        {
            if (key != null && _inner.TryGetValue(key, out value)) return true;
            for (int i = _merged.Count - 1; i >= 0; i--)
                if (_merged[i].TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) { var r = _inner.Remove(key); if (r) OnChanged(); return r; }
        public void Clear() { _inner.Clear(); OnChanged(); }
        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public bool IsReadOnly => false;
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A value from a DynamicResource, looked up (again) when resources change.</summary>
    public sealed class DynamicResource
    {
        public DynamicResource(string key) { Key = key; }
        public string Key { get; }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        /// <summary>Set by the XAML loader when the target type has a plain property (no BindableProperty) of this name.</summary>
        internal string ClrPropertyName { get; set; }

        internal void Apply(BindableObject target)
        {
            if (Property != null)
            {
                if (Value is DynamicResource dr) target.SetDynamicResourceKey(Property, dr.Key, true);
                else if (Value is BindingBase b) target.SetBinding(Property, b);
                else target.SetValueFromStyle(Property, Value);
            }
            else if (ClrPropertyName != null)
            {
                var p = BindingExpression.FindProperty(target.GetType(), ClrPropertyName);
                if (p != null && p.CanWrite && !(Value is DynamicResource))
                {
                    var v = Value;
                    if (v == null || p.PropertyType.IsInstanceOfType(v) || BindingExpression.TryConvert(v, p.PropertyType, out v)) p.SetValue(target, v);
                }
            }
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        /// <summary>
        /// Only the setters are applied, in list order. A Xamarin.Forms Style also carries BasedOn,
        /// Triggers and Behaviors, which this stub has no counterpart for.
        /// </summary>
        internal void ApplyTo(BindableObject target)
        {
            foreach (var s in Setters) s.Apply(target);
        }
    }

    [ContentProperty("Value")]
    public class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        public OnPlatform() { Platforms = new List<On>(); }
        /// <summary>
        /// Platforms are searched in list order, and the first On naming Device.RuntimePlatform
        /// wins, so with this stub's default platform an On for Android is picked unless the host
        /// sets PlatformServices.
        /// </summary>
        public IList<On> Platforms { get; }
        public T Default { get; set; }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
            {
                if (on.Platform == null || !on.Platform.Contains(Device.RuntimePlatform)) continue;
                var v = on.Value;
                if (v is T t) return t;
                if (BindingExpression.TryConvert(v, typeof(T), out var c)) return (T)c;
            }
            return onPlatform.Default;
        }
    }
}
