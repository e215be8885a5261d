// Stand-in for Xamarin.Forms BindableObject / BindableProperty / Binding / IValueConverter, written from how the
// Handover app uses them: bindable properties with defaults, propertyChanged and coerce callbacks, local values
// over style values, dynamic resources, and bindings (dotted paths, indexers, converters, StringFormat,
// x:Reference sources, TwoWay write-back through INotifyPropertyChanged).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        /// <summary>Value to return from a coerce callback or converter meaning "no value" (as in Xamarin.Forms).</summary>
        public static readonly object UnsetValue = new object();

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        /// <summary>
        /// This stub always reports false because it has no CreateReadOnly. In Xamarin.Forms,
        /// IsReadOnly is true for a property made with CreateReadOnly or CreateAttachedReadOnly,
        /// and calling SetValue on such a property throws.
        /// </summary>
        public bool IsReadOnly => false;
        internal bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue;
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal CoerceValueDelegate CoerceValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode,
            ValidateValueDelegate validate, BindingPropertyChangedDelegate changed, BindingPropertyChangingDelegate changing,
            CoerceValueDelegate coerce, CreateDefaultValueDelegate creator, bool attached)
        {
            PropertyName = name ?? throw new ArgumentNullException(nameof(name));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue)
                     && BindingExpression.TryConvert(defaultValue, returnType, out var converted))
                defaultValue = converted;
            DefaultValue = defaultValue;
            DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
            ValidateValue = validate; PropertyChanged = changed; PropertyChanging = changing;
            CoerceValue = coerce; DefaultValueCreator = creator; IsAttached = attached;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true);

        public override string ToString() => (DeclaringType?.Name ?? "?") + "." + PropertyName;
    }

    /// <summary>An object whose properties can be bound; the base of every element.</summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        sealed class Slot
        {
            public object Value;
            public bool IsSet;          // a local (or style) value is stored
            public bool FromStyle;      // the stored value came from a style setter
            public BindingExpression Binding;
            public string DynamicKey;   // set through DynamicResource
        }

        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null);

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        object _bindingContext;
        bool _contextExplicit;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => _bindingContext;
            set { _contextExplicit = true; ApplyBindingContext(value); }
        }

        /// <summary>Gives <paramref name="bindable"/> its parent's binding context unless it has its own.</summary>
        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable != null && !bindable._contextExplicit) bindable.ApplyBindingContext(value);
        }

        void ApplyBindingContext(object value)
        {
            if (ReferenceEquals(_bindingContext, value)) return;
            _bindingContext = value;
            foreach (var slot in _slots.Values.ToList())
                if (slot.Binding != null && slot.Binding.UsesBindingContext) slot.Binding.Apply();
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged() { }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        Slot GetSlot(BindableProperty p, bool create)
        {
            if (!_slots.TryGetValue(p, out var s) && create) _slots[p] = s = new Slot();
            return s;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property == BindingContextProperty) return BindingContext;
            var s = GetSlot(property, false);
            if (s != null && s.IsSet) return s.Value;
            if (property.DefaultValueCreator != null)
            {
                s = GetSlot(property, true);
                s.Value = property.DefaultValueCreator(this); s.IsSet = true; s.FromStyle = true;
                return s.Value;
            }
            return property.DefaultValue;
        }

        /// <summary>Sets a local value. Like Xamarin.Forms, this drops a OneWay binding and a dynamic resource on the property.</summary>
        public void SetValue(BindableProperty property, object value)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property == BindingContextProperty) { BindingContext = value; return; }
            var s = GetSlot(property, false);
            if (s != null)
            {
                s.DynamicKey = null;
                if (s.Binding != null)
                {
                    var mode = s.Binding.Mode;
                    if (mode == BindingMode.OneWay || mode == BindingMode.OneTime) { s.Binding.Unapply(); s.Binding = null; }
                }
            }
            SetValueCore(property, value, fromBinding: false, fromStyle: false);
        }

        internal void SetValueFromStyle(BindableProperty property, object value)
        {
            var s = GetSlot(property, false);
            if (s != null && s.IsSet && !s.FromStyle) return; // a local value wins over a style
            if (s != null && s.Binding != null) return;
            SetValueCore(property, value, false, true);
        }

        internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, true, false);

        void SetValueCore(BindableProperty property, object value, bool fromBinding, bool fromStyle)
        {
            if (value == BindableProperty.UnsetValue) return;
            if (value != null && !property.ReturnType.IsInstanceOfType(value))
            {
                // If the value can't be converted, this stub throws ArgumentException.
                // Xamarin.Forms instead logs a warning and leaves the property as it was.
                if (BindingExpression.TryConvert(value, property.ReturnType, out var conv)) value = conv;
                else throw new ArgumentException($"Value of type {value.GetType()} can't be converted to {property.ReturnType} for {property}");
            }
            if (value == null && property.ReturnType.IsValueType && Nullable.GetUnderlyingType(property.ReturnType) == null)
                value = property.DefaultValue;
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));

            var old = GetValue(property);
            var s = GetSlot(property, true);
            bool same = Equals(old, value);
            // Only the property's own propertyChanging callback runs here. Unlike the
            // Xamarin.Forms BindableObject, this stub has no PropertyChanging event and no
            // OnPropertyChanging override, so code outside the property hears of a change only
            // afterwards, through PropertyChanged.
            if (!same) property.PropertyChanging?.Invoke(this, old, value);
            s.Value = value; s.IsSet = true; s.FromStyle = fromStyle;
            if (!same)
            {
                property.PropertyChanged?.Invoke(this, old, value);
                OnPropertyChanged(property.PropertyName);
            }
            if (!fromBinding && s.Binding != null) s.Binding.ApplyToSource();
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var s = GetSlot(targetProperty, true);
            s.Binding?.Unapply();
            s.DynamicKey = null;
            // This cast accepts only Binding. Xamarin.Forms SetBinding also takes other
            // BindingBase kinds such as TemplateBinding, which fail here with
            // InvalidCastException.
            s.Binding = new BindingExpression(this, targetProperty, (Binding)binding);
            s.Binding.Apply();
        }

        // ---- dynamic resources ----
        internal void SetDynamicResourceKey(BindableProperty property, string key, bool fromStyle)
        {
            var s = GetSlot(property, true);
            if (fromStyle && s.IsSet && !s.FromStyle) return;
            s.Binding?.Unapply(); s.Binding = null;
            s.DynamicKey = key;
            RefreshDynamicResource(property, s, fromStyle);
        }

        void RefreshDynamicResource(BindableProperty property, Slot s, bool fromStyle)
        {
            var key = s.DynamicKey;
            if (key == null) return;
            if (ResourceLookup.TryFind(this, key, out var value))
            {
                SetValueCore(property, value, false, fromStyle || s.FromStyle);
                s.DynamicKey = key;
            }
        }

        /// <summary>Re-reads every dynamic resource of this object (called when dictionaries up the tree change).</summary>
        internal void RefreshDynamicResources()
        {
            foreach (var kv in _slots.ToList())
                if (kv.Value.DynamicKey != null) RefreshDynamicResource(kv.Key, kv.Value, kv.Value.FromStyle);
        }
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter;
            StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
        public override string ToString() => "{Binding " + Path + "}";
    }

    /// <summary>A live binding: keeps a target property in step with a path on a source object.</summary>
    internal sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        public readonly Binding Binding;
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler handler)> _subscriptions =
            new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        bool _applying;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target; _property = property; Binding = binding;
        }

        public bool UsesBindingContext => Binding.Source == null;

        public BindingMode Mode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

        object SourceRoot => Binding.Source ?? _target.BindingContext;

        // Path tokens: names, or "[index]" for indexers.
        List<string> Tokens()
        {
            var result = new List<string>();
            var path = (Binding.Path ?? ".").Trim();
            if (path == "." || path == "") return result;
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < path.Length; i++)
            {
                char c = path[i];
                if (c == '.') { if (sb.Length > 0) result.Add(sb.ToString().Trim()); sb.Clear(); }
                else if (c == '[')
                {
                    if (sb.Length > 0) result.Add(sb.ToString().Trim()); sb.Clear();
                    int end = path.IndexOf(']', i);
                    if (end < 0) end = path.Length;
                    result.Add("[" + path.Substring(i + 1, end - i - 1).Trim() + "]");
                    i = end;
                }
                else sb.Append(c);
            }
            if (sb.Length > 0) result.Add(sb.ToString().Trim());
            return result;
        }

        void Unsubscribe()
        {
            foreach (var (obj, h) in _subscriptions) obj.PropertyChanged -= h;
            _subscriptions.Clear();
        }

        void Subscribe(object obj, string token)
        {
            if (!(obj is INotifyPropertyChanged npc) || Mode == BindingMode.OneTime) return;
            PropertyChangedEventHandler h = (s, e) =>
            {
                var n = e.PropertyName;
                if (string.IsNullOrEmpty(n) || n == token || (token.StartsWith("[") && n.StartsWith("Item")))
                    Apply();
            };
            npc.PropertyChanged += h;
            _subscriptions.Add((npc, h));
        }

        /// <summary>Walks the path; returns false when a step is missing. <paramref name="owner"/> is the object holding the last step.</summary>
        bool Resolve(out object value, out object owner, out string last)
        {
            Unsubscribe();
            var tokens = Tokens();
            object current = SourceRoot;
            owner = null; last = null; value = null;
            if (tokens.Count == 0) { value = current; return current != null || Binding.Source != null || _target.BindingContext != null; }
            for (int i = 0; i < tokens.Count; i++)
            {
                if (current == null) return false;
                Subscribe(current, tokens[i]);
                owner = current; last = tokens[i];
                if (!TryGetMember(current, tokens[i], out var next)) return false;
                current = next;
            }
            value = current;
            return true;
        }

        public void Apply()
        {
            if (_applying) return;
            _applying = true;
            try
            {
                if (SourceRoot == null)
                {
                    // as Xamarin.Forms does, a binding to the context itself runs its converter on a null context too
                    // ("{Binding Converter={StaticResource Translate}, ConverterParameter=...}" on a page without one)
                    Unsubscribe();
                    if (Binding.Converter == null || Tokens().Count > 0 || Mode == BindingMode.OneWayToSource) return;
                    object converted;
                    try { converted = ConvertForTarget(null); } catch (Exception) { return; }
                    if (converted != null && converted != BindableProperty.UnsetValue) _target.SetValueFromBinding(_property, converted);
                    return;
                }
                bool ok = Resolve(out var value, out _, out _);
                if (Mode == BindingMode.OneWayToSource) { ApplyToSource(); return; }
                object result;
                if (!ok) result = Binding.FallbackValue ?? _property.DefaultValue;
                else result = ConvertForTarget(value);
                if (result == BindableProperty.UnsetValue) return;
                try { _target.SetValueFromBinding(_property, result); }
                catch (Exception ex) { Log.Warn($"binding {Binding.Path} -> {_property}: {ex.Message}"); }
            }
            finally { _applying = false; }
        }

        object ConvertForTarget(object value)
        {
            var targetType = _property.ReturnType;
            if (Binding.Converter != null)
                value = Binding.Converter.Convert(value, targetType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == BindableProperty.UnsetValue) return Binding.FallbackValue ?? BindableProperty.UnsetValue;
            if (value == null && Binding.TargetNullValue != null) value = Binding.TargetNullValue;
            if (!string.IsNullOrEmpty(Binding.StringFormat) && value != null)
                value = string.Format(CultureInfo.CurrentCulture, Binding.StringFormat, value);
            if (value == null) return targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null ? _property.DefaultValue : null;
            if (targetType.IsInstanceOfType(value)) return value;
            if (TryConvert(value, targetType, out var converted)) return converted;
            Log.Warn($"binding {Binding.Path}: can't convert {value.GetType().Name} to {targetType.Name}");
            return _property.DefaultValue;
        }

        /// <summary>Pushes the target's value back to the source (TwoWay and OneWayToSource).</summary>
        public void ApplyToSource()
        {
            var mode = Mode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) return;
            if (_applying && mode != BindingMode.OneWayToSource) return;
            if (SourceRoot == null) return;
            bool wasApplying = _applying;
            _applying = true;
            try
            {
                var tokens = Tokens();
                if (tokens.Count == 0) return;
                object current = SourceRoot;
                for (int i = 0; i < tokens.Count - 1 && current != null; i++)
                    if (!TryGetMember(current, tokens[i], out current)) return;
                if (current == null) return;
                var value = _target.GetValue(_property);
                var last = tokens[tokens.Count - 1];
                var memberType = GetMemberType(current, last);
                if (memberType == null) return;
                if (Binding.Converter != null)
                    value = Binding.Converter.ConvertBack(value, memberType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == BindableProperty.UnsetValue) return;
                if (value != null && !memberType.IsInstanceOfType(value) && !TryConvert(value, memberType, out value)) return;
                TrySetMember(current, last, value);
            }
            catch (Exception ex) { Log.Warn($"binding {Binding.Path} <- {_property}: {ex.Message}"); }
            finally { _applying = wasApplying; }
        }

        public void Unapply() => Unsubscribe();

        // ---- reflection helpers ----
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            foreach (var i in type.GetInterfaces())
            {
                var p = i.GetProperty(name);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static PropertyInfo FindIndexer(Type type, string index, out object key)
        {
            key = index;
            var indexers = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 1).ToList();
            if (int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
            {
                var pi = indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(int));
                if (pi != null) { key = n; return pi; }
            }
            var ps = indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(string))
                     ?? indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(object));
            return ps;
        }

        static bool TryGetMember(object obj, string token, out object value)
        {
            value = null;
            try
            {
                if (token.StartsWith("["))
                {
                    var idx = token.Substring(1, token.Length - 2);
                    var pi = FindIndexer(obj.GetType(), idx, out var key);
                    if (pi != null) { value = pi.GetValue(obj, new[] { key }); return true; }
                    if (obj is IList list && int.TryParse(idx, out var n)) { value = n < list.Count ? list[n] : null; return n < list.Count; }
                    if (obj is IDictionary dict) { value = dict.Contains(idx) ? dict[idx] : null; return true; }
                    return false;
                }
                var p = FindProperty(obj.GetType(), token);
                if (p != null && p.CanRead && p.GetMethod.IsPublic) { value = p.GetValue(obj); return true; }
                var f = obj.GetType().GetField(token, BindingFlags.Public | BindingFlags.Instance);
                if (f != null) { value = f.GetValue(obj); return true; }
                if (obj is IDictionary<string, object> d2 && d2.TryGetValue(token, out value)) return true;
                return false;
            }
            catch (TargetInvocationException ex)
            {
                Log.Warn($"binding: reading {token} threw {ex.InnerException?.Message}");
                return false;
            }
        }

        static Type GetMemberType(object obj, string token)
        {
            if (token.StartsWith("["))
                return FindIndexer(obj.GetType(), token.Substring(1, token.Length - 2), out _)?.PropertyType ?? typeof(object);
            var p = FindProperty(obj.GetType(), token);
            if (p != null) return p.PropertyType;
            return obj.GetType().GetField(token, BindingFlags.Public | BindingFlags.Instance)?.FieldType;
        }

        static void TrySetMember(object obj, string token, object value)
        {
            if (token.StartsWith("["))
            {
                var pi = FindIndexer(obj.GetType(), token.Substring(1, token.Length - 2), out var key);
                if (pi != null && pi.CanWrite) pi.SetValue(obj, value, new[] { key });
                return;
            }
            var p = FindProperty(obj.GetType(), token);
            if (p != null)
            {
                if (p.CanWrite && p.SetMethod.IsPublic) p.SetValue(obj, value);
                return;
            }
            var f = obj.GetType().GetField(token, BindingFlags.Public | BindingFlags.Instance);
            f?.SetValue(obj, value);
        }

        /// <summary>Converts a value for a property: strings through the XAML type converters, numbers, implicit operators.</summary>
        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (type.IsInstanceOfType(value)) return true;
            var under = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (under == typeof(string)) { result = value.ToString(); return true; }
                if (value is string s)
                {
                    if (Xaml.TypeConversion.TryConvertString(s, under, null, out result)) return true;
                }
                var op = FindImplicit(value.GetType(), under);
                if (op != null) { result = op.Invoke(null, new[] { value }); return true; }
                if (value.GetType().IsPrimitive && (op = FindImplicit(typeof(double), under)) != null)
                {
                    result = op.Invoke(null, new object[] { System.Convert.ToDouble(value, CultureInfo.InvariantCulture) });
                    return true;
                }
                if (under.IsEnum)
                {
                    result = value is string es ? Enum.Parse(under, es, true) : Enum.ToObject(under, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(under))
                {
                    result = System.Convert.ChangeType(value, under, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception) { }
            result = null;
            return false;
        }

        static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (var t in new[] { to, from })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == to)
                    {
                        var ps = m.GetParameters();
                        if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from)) return m;
                    }
            return null;
        }
    }

    internal static class Log
    {
        static readonly bool Enabled = Environment.GetEnvironmentVariable("XAMARIN_FORMS_TRACE") == "1";
        public static void Warn(string message)
        {
            if (Enabled) Console.Error.WriteLine("[Xamarin.Forms] " + message);
        }
    }
}
