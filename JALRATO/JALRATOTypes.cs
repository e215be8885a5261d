/*
 * Maps the program's concrete, non-generic classes by full name through reflection: one map of
 * IEditable business objects, one of IRunable commands, each built on first request and then
 * reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRATO.Interfaces;

namespace JALRATO
{
    /// <summary>The program's classes by full name: the business objects that can be edited and the commands that can run.</summary>
    public static class JALRATOTypes
    {
        private static Dictionary<string, Type> _editable;
        private static Dictionary<string, Type> _runable;

        private static bool IsProgram(string pAssembly) => pAssembly.StartsWith("JALRATO") || pAssembly == "Handover";

        private static Dictionary<string, Type> Find(Func<Type, bool> pWhich)
        {
            // Loading the referenced program assemblies first brings them into the domain, so
            // their types are found even if none was loaded yet.
            foreach (var reference in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetReferencedAssemblies()).Where(r => IsProgram(r.Name)).ToList())
                System.Reflection.Assembly.Load(reference);
            // Keys ignore case, and a later type with the same full name replaces an earlier one.
            var types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => IsProgram(a.GetName().Name)))
            {
                foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && pWhich(t)))
                    types[type.ToString()] = type;
            }
            return types;
        }

        public static Dictionary<string, Type> GetEditableTypes() => _editable ??= Find(t => typeof(IEditable).IsAssignableFrom(t));

        public static Dictionary<string, Type> GetRunableTypes() => _runable ??= Find(t => typeof(IRunable).IsAssignableFrom(t));
    }
}
