// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: the static data portal, always
// local. It makes the object with its (non-public) parameterless constructor and calls its
// DataPortal_Create / DataPortal_Fetch / DataPortal_Delete (or [Create] / [Fetch] methods, or
// Child_Create) whose parameters match the arguments, by reflection; a method returning a Task is
// awaited; exceptions thrown inside come out unwrapped. Also the attributes those methods carry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Csla
{
    public static class DataPortal
    {
        private enum Operation { Create, Fetch, Delete, CreateChild }

        /// <summary>A new object: its create method runs, then it is marked new.</summary>
        public static T Create<T>(params object[] criteria) => Run<T>(Operation.Create, criteria, sync: true).GetAwaiter().GetResult();

        public static Task<T> CreateAsync<T>(params object[] criteria) => Run<T>(Operation.Create, criteria, sync: false);

        /// <summary>An existing object: its fetch method runs, then it is marked old (and clean).</summary>
        public static T Fetch<T>(params object[] criteria) => Run<T>(Operation.Fetch, criteria, sync: true).GetAwaiter().GetResult();

        public static Task<T> FetchAsync<T>(params object[] criteria) => Run<T>(Operation.Fetch, criteria, sync: false);

        /// <summary>Runs the object's DataPortal_Delete with the criteria.</summary>
        public static void Delete<T>(params object[] criteria) => Run<T>(Operation.Delete, criteria, sync: true).GetAwaiter().GetResult();

        public static Task DeleteAsync<T>(params object[] criteria) => Run<T>(Operation.Delete, criteria, sync: false);

        /// <summary>A new child object: Child_Create (else its create method) runs, then it is marked child and new.</summary>
        public static T CreateChild<T>(params object[] parameters) => Run<T>(Operation.CreateChild, parameters, sync: true).GetAwaiter().GetResult();

        private static async Task<T> Run<T>(Operation operation, object[] args, bool sync)
        {
            args ??= new object[] { null };
            var obj = (T)Activator.CreateInstance(typeof(T), nonPublic: true);

            var method = FindMethod(typeof(T), operation, args);
            if (method == null && operation == Operation.CreateChild)
                method = FindMethod(typeof(T), Operation.Create, args);

            if (method != null)
            {
                var result = Invoke(method, obj, args);
                if (result is Task task)
                {
                    if (sync) task.GetAwaiter().GetResult();
                    else await task.ConfigureAwait(false);
                }
            }
            else if ((operation == Operation.Create || operation == Operation.CreateChild) && args.Length == 0)
            {
                if (obj is Core.BusinessBase bb) bb.Rules.CheckRules();
            }
            else
            {
                throw new MissingMethodException(
                    $"{typeof(T).FullName} has no {MethodNames(operation)} method taking ({string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"))}).");
            }

            switch (operation)
            {
                case Operation.Create:
                    if (obj is Core.BusinessBase created) created.PortalMarkNew();
                    break;
                case Operation.CreateChild:
                    if (obj is Core.IChildObject child) child.MarkChild();
                    if (obj is Core.BusinessBase newChild) newChild.PortalMarkNew();
                    break;
                case Operation.Fetch:
                    if (obj is Core.BusinessBase fetched) fetched.PortalMarkOld();
                    break;
            }
            return obj;
        }

        private static string MethodNames(Operation operation) => operation switch
        {
            Operation.Create => "DataPortal_Create or [Create]",
            Operation.Fetch => "DataPortal_Fetch or [Fetch]",
            Operation.Delete => "DataPortal_Delete",
            _ => "Child_Create"
        };

        private static bool IsFor(MethodInfo m, Operation operation) => operation switch
        {
            Operation.Create => m.Name == "DataPortal_Create" || m.IsDefined(typeof(CreateAttribute), true),
            Operation.Fetch => m.Name == "DataPortal_Fetch" || m.IsDefined(typeof(FetchAttribute), true),
            Operation.Delete => m.Name == "DataPortal_Delete",
            _ => m.Name == "Child_Create"
        };

        /// <summary>The most derived matching method; among several, the one whose parameter types fit the arguments best.</summary>
        private static MethodInfo FindMethod(Type type, Operation operation, object[] args)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => IsFor(m, operation) && !m.ContainsGenericParameters && Fits(m, args))
                    .OrderByDescending(m => ExactCount(m, args))
                    .ToList();
                if (candidates.Count > 0) return candidates[0];
            }
            return null;
        }

        private static bool Fits(MethodInfo m, object[] args)
        {
            var ps = m.GetParameters();
            if (ps.Length != args.Length) return false;
            for (var i = 0; i < ps.Length; i++)
            {
                var p = ps[i].ParameterType;
                if (args[i] == null ? p.IsValueType && Nullable.GetUnderlyingType(p) == null : !p.IsInstanceOfType(args[i]))
                    return false;
            }
            return true;
        }

        private static int ExactCount(MethodInfo m, object[] args)
            => m.GetParameters().Where((p, i) => args[i] != null && p.ParameterType == args[i].GetType()).Count();

        private static object Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }

    /// <summary>Marks a data portal method that runs on the client (here everything does).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RunLocalAttribute : Attribute { }

    /// <summary>Marks the method DataPortal.Create (and CreateChild without Child_Create) calls.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CreateAttribute : Attribute { }

    /// <summary>Marks the method DataPortal.Fetch calls.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class FetchAttribute : Attribute { }

    /// <summary>A field that BeginEdit/CancelEdit leave alone.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NotUndoableAttribute : Attribute { }
}
