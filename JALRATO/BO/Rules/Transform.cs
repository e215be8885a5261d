using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace JALRATO.BO.Rules
{
    /// <summary>
    /// A transform profile: how the values of an object of one class (the source, as a dictionary by property name) make the
    /// values of a new object of another class (the target). Each target property takes the first non-empty of its source fields.
    /// The program's own ("system") profiles are the classes deriving from this one.
    /// </summary>
    public abstract class TransformProfile
    {
        private readonly List<KeyValuePair<string, string[]>> _mappings = new List<KeyValuePair<string, string[]>>();

        protected TransformProfile(string pCode, string pSourceType, string pTargetType)
        {
            Code = pCode;
            SourceType = pSourceType;
            TargetType = pTargetType;
        }

        public string Code { get; }

        /// <summary>The full name of the source class.</summary>
        public string SourceType { get; }

        /// <summary>The full name of the target class.</summary>
        public string TargetType { get; }

        /// <summary>Target property <paramref name="pTarget"/> takes the first non-empty of <paramref name="pSources"/>.</summary>
        protected void Map(string pTarget, params string[] pSources)
        {
            _mappings.Add(new KeyValuePair<string, string[]>(pTarget, pSources));
        }

        /// <summary>The target's values made from the source's (a target property whose sources are all empty is left out).</summary>
        public Dictionary<string, string> GetTransformTargetData(Dictionary<string, string> pSourceData)
        {
            var source = new Dictionary<string, string>(pSourceData ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            var target = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var mapping in _mappings)
            {
                var value = mapping.Value.Select(f => source.TryGetValue(f, out var v) ? v : null).FirstOrDefault(v => !string.IsNullOrEmpty(v));
                if (value != null) target[mapping.Key] = value;
            }
            return target;
        }
    }

    /// <summary>The transforms between business objects.</summary>
    public static class Transform
    {
        /// <summary>The profile classes of the loaded assemblies.</summary>
        private static List<TransformProfile> SystemProfiles()
        {
            var profiles = new List<TransformProfile>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => !t.IsAbstract && typeof(TransformProfile).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
                    profiles.Add((TransformProfile)Activator.CreateInstance(type));
            }
            return profiles;
        }

        /// <summary>The program's own profile <paramref name="pCode"/> from class <paramref name="pSourceType"/> to <paramref name="pTargetType"/>; null when there is none.</summary>
        public static TransformProfile GetSystemTransformProfile(string pCode, string pSourceType, string pTargetType)
        {
            return SystemProfiles().FirstOrDefault(p => string.Equals(p.Code, pCode, StringComparison.OrdinalIgnoreCase)
                && p.SourceType == pSourceType && p.TargetType == pTargetType);
        }
    }
}
