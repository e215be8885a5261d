// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: what BusinessBase, ReadOnlyBase and
// CriteriaBase share: the field manager holding the managed property values, Read/LoadProperty
// (+Convert forms) and property-changed notification.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Csla.Reflection;

namespace Csla.Core
{
    [Serializable]
    public abstract class ManagedObjectBase : INotifyPropertyChanged
    {
        private FieldDataManager _fieldManager;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The managed property values of this object.</summary>
        protected FieldDataManager FieldManager => _fieldManager ??= new FieldDataManager(this);

        internal FieldDataManager Fields => FieldManager;

        #region Notification

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(IPropertyInfo propertyInfo)
        {
            OnPropertyChanged(propertyInfo.Name);
        }

        /// <summary>Tells listeners that any property may have changed (empty property name).</summary>
        internal void OnUnknownPropertyChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        #endregion

        #region Read / Load

        protected P ReadProperty<P>(PropertyInfo<P> propertyInfo)
        {
            return FieldManager.TryGetValue(propertyInfo, out var value) ? (P)value : propertyInfo.DefaultValue;
        }

        /// <summary>Reads the field (type F) and returns it converted to P.</summary>
        protected P ReadPropertyConvert<F, P>(PropertyInfo<F> propertyInfo)
        {
            return ValueConverter.ConvertTo<P>(ReadProperty(propertyInfo));
        }

        /// <summary>Stores a value: no rules, no dirty marking, no notification.</summary>
        protected void LoadProperty<P>(PropertyInfo<P> propertyInfo, P newValue)
        {
            StoreValue(propertyInfo, NormalizeValue(propertyInfo, newValue));
        }


        /// <summary>Stores a value of type F converted to the property's type P.</summary>
        protected void LoadPropertyConvert<P, F>(PropertyInfo<P> propertyInfo, F newValue)
        {
            LoadProperty(propertyInfo, ValueConverter.ConvertTo<P>(newValue));
        }

        internal object ReadPropertyInternal(IPropertyInfo propertyInfo)
            => FieldManager.TryGetValue(propertyInfo, out var value) ? value : propertyInfo.DefaultValue;

        internal static object NormalizeValue<P>(PropertyInfo<P> propertyInfo, P value)
        {
            if (value == null && typeof(P) == typeof(string)) return string.Empty;
            return value;
        }

        /// <summary>Puts the value in the field manager; a child object gets this object as its parent.</summary>
        internal virtual void StoreValue(IPropertyInfo propertyInfo, object value)
        {
            FieldManager.SetValue(propertyInfo, value);
            if (value is IChildObject child) child.SetParent(this);
        }

        #endregion
    }

    /// <summary>Business objects and lists that can sit inside another object (parent, status, undo).</summary>
    internal interface IChildObject
    {
        void SetParent(object parent);
        void MarkChild();
        bool IsDirty { get; }
        bool IsValid { get; }
        void CopyState();
        void UndoChanges();
        void AcceptChanges();
    }

    /// <summary>The RegisterProperty forms of ReadOnlyBase and CriteriaBase (T: the class registering).</summary>
    [Serializable]
    public abstract class ManagedObjectBase<T> : ManagedObjectBase where T : ManagedObjectBase<T>
    {
        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, string friendlyName = null, P defaultValue = default)
            => PropertyInfoManager.Register(propertyLambdaExpression, friendlyName, defaultValue, RelationshipTypes.None);

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, RelationshipTypes relationship)
            => PropertyInfoManager.Register(propertyLambdaExpression, null, default(P), relationship);

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, P>> propertyLambdaExpression, string friendlyName = null, P defaultValue = default)
            => PropertyInfoManager.Register(propertyLambdaExpression, friendlyName, defaultValue, RelationshipTypes.None);

        protected static PropertyRegistration RegisterProperty(Expression<Func<T, object>> propertyLambdaExpression)
            => PropertyInfoManager.Pending(propertyLambdaExpression);
    }

    /// <summary>The managed property values of one object, keyed by property name.</summary>
    [Serializable]
    public sealed class FieldDataManager
    {
        private readonly ManagedObjectBase _owner;
        /// <summary>
        /// Values are kept under the property's name here, unlike CSLA .NET, which keeps them by
        /// the property's index.
        /// </summary>
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        internal FieldDataManager(ManagedObjectBase owner)
        {
            _owner = owner;
        }

        /// <summary>True once a value has been set or loaded for the property.</summary>
        public bool FieldExists(IPropertyInfo propertyInfo) => _values.ContainsKey(propertyInfo.Name);

        /// <summary>The registered property with that name, or null.</summary>
        public IPropertyInfo GetRegisteredProperty(string propertyName)
        {
            var all = GetRegisteredProperties();
            return all.FirstOrDefault(p => p.Name == propertyName)
                   ?? all.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
        }

        public List<IPropertyInfo> GetRegisteredProperties()
            => new List<IPropertyInfo>(PropertyInfoManager.GetRegisteredProperties(_owner.GetType()));

        internal bool TryGetValue(IPropertyInfo propertyInfo, out object value) => _values.TryGetValue(propertyInfo.Name, out value);

        internal void SetValue(IPropertyInfo propertyInfo, object value) => _values[propertyInfo.Name] = value;

        internal IEnumerable<object> Values => _values.Values;

        internal Dictionary<string, object> CopyValues() => new Dictionary<string, object>(_values);

        internal void RestoreValues(Dictionary<string, object> values) => _values = new Dictionary<string, object>(values);
    }
}
