// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: property metadata
// (PropertyInfo<T>, IPropertyInfo, RelationshipTypes) and the per-type registry behind RegisterProperty.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Csla.Core;

namespace Csla.Core
{
    /// <summary>What every registered property tells about itself.</summary>
    public interface IPropertyInfo
    {
        string Name { get; }
        string FriendlyName { get; }
        Type Type { get; }
        object DefaultValue { get; }
        RelationshipTypes RelationshipType { get; }
    }
}

namespace Csla
{
    [Flags]
    public enum RelationshipTypes
    {
        None = 0,
        Child = 1,
        LazyLoad = 2
    }

    /// <summary>A registered (managed) property of a business object. Strings default to "".</summary>
    [Serializable]
    public class PropertyInfo<T> : IPropertyInfo
    {
        private readonly string _name;
        private readonly string _friendlyName;
        private readonly T _defaultValue;
        private readonly RelationshipTypes _relationship;

        internal PropertyInfo(string name, string friendlyName, T defaultValue, RelationshipTypes relationship)
        {
            _name = name;
            _friendlyName = string.IsNullOrEmpty(friendlyName) ? name : friendlyName;
            if (defaultValue == null && typeof(T) == typeof(string))
                defaultValue = (T)(object)string.Empty;
            _defaultValue = defaultValue;
            _relationship = relationship;
        }

        public string Name => _name;
        public string FriendlyName => _friendlyName;
        public Type Type => typeof(T);
        public T DefaultValue => _defaultValue;
        object IPropertyInfo.DefaultValue => _defaultValue;
        public RelationshipTypes RelationshipType => _relationship;

        public override string ToString() => _name;

        /// <summary>Completes a registration made without a type argument (<see cref="PropertyRegistration"/>).</summary>
        public static implicit operator PropertyInfo<T>(PropertyRegistration registration)
        {
            return PropertyInfoManager.Register(registration.OwnerType,
                new PropertyInfo<T>(registration.Name, null, default(T), RelationshipTypes.None));
        }
    }

    /// <summary>
    /// Result of RegisterProperty called without a type argument and with a lambda typed as returning object;
    /// it becomes a PropertyInfo&lt;T&gt; (and is registered) when assigned to a PropertyInfo&lt;T&gt; field.
    /// </summary>
    public sealed class PropertyRegistration
    {
        internal PropertyRegistration(Type ownerType, string name)
        {
            OwnerType = ownerType;
            Name = name;
        }

        internal Type OwnerType { get; }
        internal string Name { get; }
    }

    /// <summary>Per-type list of registered properties (static: never serialized).</summary>
    internal static class PropertyInfoManager
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, List<IPropertyInfo>> _byType = new Dictionary<Type, List<IPropertyInfo>>();
        private static readonly Dictionary<Type, List<IPropertyInfo>> _allByType = new Dictionary<Type, List<IPropertyInfo>>();

        internal static PropertyInfo<P> Register<P>(Type ownerType, PropertyInfo<P> info)
        {
            lock (_lock)
            {
                if (!_byType.TryGetValue(ownerType, out var list))
                    _byType[ownerType] = list = new List<IPropertyInfo>();
                list.Add(info);
                _allByType.Clear();
            }
            return info;
        }

        internal static PropertyInfo<P> Register<T, P>(Expression<Func<T, object>> lambda, string friendlyName, P defaultValue, RelationshipTypes relationship)
            => Register(typeof(T), new PropertyInfo<P>(GetName(lambda), friendlyName, defaultValue, relationship));

        internal static PropertyInfo<P> Register<T, P>(Expression<Func<T, P>> lambda, string friendlyName, P defaultValue, RelationshipTypes relationship)
            => Register(typeof(T), new PropertyInfo<P>(GetName(lambda), friendlyName, defaultValue, relationship));

        internal static PropertyRegistration Pending<T>(Expression<Func<T, object>> lambda)
            => new PropertyRegistration(typeof(T), GetName(lambda));

        /// <summary>All properties registered for the type and its base types (base ones first).</summary>
        internal static List<IPropertyInfo> GetRegisteredProperties(Type type)
        {
            lock (_lock)
            {
                if (_allByType.TryGetValue(type, out var cached)) return cached;
            }
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                chain.Insert(0, t);
            // Static PropertyInfo fields are only created when the class is initialised: make sure it is.
            foreach (var t in chain)
                if (!t.ContainsGenericParameters) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            lock (_lock)
            {
                var all = new List<IPropertyInfo>();
                foreach (var t in chain)
                    if (_byType.TryGetValue(t, out var list)) all.AddRange(list);
                _allByType[type] = all;
                return all;
            }
        }

        private static string GetName(LambdaExpression lambda)
        {
            Expression body = lambda.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;
            if (body is MemberExpression member) return member.Member.Name;
            throw new ArgumentException("RegisterProperty needs a lambda naming a property, like c => c.Name; got " + lambda);
        }
    }
}
