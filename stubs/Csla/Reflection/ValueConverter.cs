// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: the one conversion helper behind
// Get/Set/Load/ReadPropertyConvert, SafeDataReader and DataMapper. The callers convert between the
// JALRATO.SmartData types (SmartDate, SmartInt32, SmartFloat, SmartTime, ...) and string/int/decimal/DateTime,
// and between whatever a database driver returns and the type asked for.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Csla.Reflection
{
    /// <summary>
    /// Converts a value to another type, in this order: same type as is; null to the default
    /// (string: ""); a user-defined implicit/explicit operator on either type; a public constructor
    /// of the target taking the value; target string: ToString(); an empty string to the default;
    /// System.Convert.ChangeType for IConvertible values (enums and Nullable too); two steps through
    /// an operator or constructor whose other side ChangeType can reach.
    /// </summary>
    public static class ValueConverter
    {
        private static readonly ConcurrentDictionary<(Type, Type), Func<object, object>> _plans =
            new ConcurrentDictionary<(Type, Type), Func<object, object>>();

        public static T ConvertTo<T>(object value) => (T)ConvertTo(value, typeof(T));

        public static object ConvertTo(object value, Type targetType)
        {
            if (targetType == null) throw new ArgumentNullException(nameof(targetType));
            if (value == null || value is DBNull) return DefaultOf(targetType);
            var sourceType = value.GetType();
            if (targetType.IsAssignableFrom(sourceType)) return value;

            var underlying = Nullable.GetUnderlyingType(targetType);
            if (underlying != null)
            {
                if (value is string s && string.IsNullOrWhiteSpace(s)) return null;
                return ConvertTo(value, underlying);
            }

            var plan = _plans.GetOrAdd((sourceType, targetType), key => MakePlan(key.Item1, key.Item2));
            return plan(value);
        }

        private static object DefaultOf(Type type)
        {
            if (type == typeof(string)) return string.Empty;
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        }

        private static Func<object, object> MakePlan(Type source, Type target)
        {
            // 1. a user-defined operator from the source type to the target type
            var op = FindOperator(source, target);
            if (op != null) return v => Invoke(op, v);

            // 2. a public constructor of the target taking the source
            var ctor = target.GetConstructors().FirstOrDefault(c =>
            {
                var ps = c.GetParameters();
                return ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(source);
            });
            if (ctor != null) return v => Invoke(ctor, v);

            // 3. to string
            if (target == typeof(string))
                return v => v is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes) : v.ToString();

            return v =>
            {
                // 4. an empty string means "no value"
                if (v is string text && string.IsNullOrWhiteSpace(text)) return DefaultOf(target);
                // 5. IConvertible
                if (TryChangeType(v, target, out var result)) return result;
                // 6. two steps: operator/constructor on the target from a type the value converts to ...
                foreach (var m in Converters(target, toTarget: true))
                {
                    var middle = m.GetParameters()[0].ParameterType;
                    if (TryChangeType(v, middle, out var step) && TryInvoke(m, step, out result)) return result;
                }
                // ... or operator on the source to a type that converts to the target
                foreach (var m in Converters(source, toTarget: false))
                {
                    var middle = ((MethodInfo)m).ReturnType;
                    var step = Invoke(m, v);
                    if (step == null) return DefaultOf(target);
                    if (target.IsAssignableFrom(middle)) return step;
                    if (TryChangeType(step, target, out result)) return result;
                }
                throw new InvalidCastException($"Cannot convert '{v}' ({source.FullName}) to {target.FullName}.");
            };
        }

        private static MethodInfo FindOperator(Type source, Type target)
        {
            foreach (var owner in new[] { target, source })
            {
                foreach (var name in new[] { "op_Implicit", "op_Explicit" })
                {
                    var m = owner.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x =>
                        x.Name == name && x.ReturnType == target &&
                        x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsAssignableFrom(source));
                    if (m != null) return m;
                }
            }
            return null;
        }

        /// <summary>Operators and constructors of a type that take (toTarget) or give (!toTarget) a ChangeType-able type; string last.</summary>
        private static MethodBase[] Converters(Type type, bool toTarget)
        {
            var ops = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.GetParameters().Length == 1)
                .Where(m => toTarget ? m.ReturnType == type && IsChangeable(m.GetParameters()[0].ParameterType)
                                     : m.GetParameters()[0].ParameterType == type && IsChangeable(m.ReturnType))
                .Cast<MethodBase>();
            if (toTarget)
                ops = ops.Concat(type.GetConstructors().Where(c => c.GetParameters().Length == 1 && IsChangeable(c.GetParameters()[0].ParameterType)));
            return ops.OrderBy(m => (toTarget ? m.GetParameters()[0].ParameterType : ((MethodInfo)m).ReturnType) == typeof(string) ? 1 : 0).ToArray();
        }

        private static bool IsChangeable(Type t) => typeof(IConvertible).IsAssignableFrom(t) && t != typeof(object);

        private static bool TryChangeType(object value, Type target, out object result)
        {
            result = null;
            try
            {
                if (target.IsEnum)
                {
                    result = value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
                    return true;
                }
                if (value is IConvertible && IsChangeable(target))
                {
                    result = System.Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
                    return true;
                }
            }
            catch (FormatException) { }
            catch (InvalidCastException) { }
            catch (OverflowException) { }
            catch (ArgumentException) { }
            return false;
        }

        private static bool TryInvoke(MethodBase method, object value, out object result)
        {
            try
            {
                result = Invoke(method, value);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                result = null;
                return false;
            }
        }

        private static object Invoke(MethodBase method, object value)
        {
            try
            {
                return method is ConstructorInfo ctor ? ctor.Invoke(new[] { value }) : method.Invoke(null, new[] { value });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
