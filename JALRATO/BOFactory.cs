using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace JALRATO
{
    /// <summary>
    /// Business objects by class name: the class's own static factory methods (<c>ExistsAsync</c>, <c>Get{X}Async</c>,
    /// <c>New{X}Async</c>, <c>{X}InfoList.GetInfoListAsync</c>, else the list's <c>GetInfoList</c> or other static method giving it) are called,
    /// their parameters filled from a dictionary by name ("pCode" takes the value of "Code"; a dictionary parameter takes the dictionary).
    /// </summary>
    public static class BOFactory
    {
        /// <summary>The class of a full name, searched in the program's assemblies; null when none has it.</summary>
        public static Type GetClassType(this string pClassName, bool pIgnoreCase = false)
        {
            if (string.IsNullOrWhiteSpace(pClassName)) return null;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(pClassName.Trim(), false, pIgnoreCase))
                .FirstOrDefault(t => t != null);
        }

        private static string ParameterKey(string pName) => pName.Length > 1 && pName[0] == 'p' && char.IsUpper(pName[1]) ? pName.Substring(1) : pName;

        private static object[] Arguments(MethodInfo pMethod, IDictionary<string, string> pValues)
        {
            return pMethod.GetParameters().Select(p =>
            {
                var key = pValues.Keys.FirstOrDefault(k => k.Equals(ParameterKey(p.Name), StringComparison.OrdinalIgnoreCase));
                if (key != null) return p.ParameterType == typeof(string) ? pValues[key] : Csla.Reflection.ValueConverter.ConvertTo(pValues[key] ?? string.Empty, p.ParameterType);
                if (p.ParameterType.IsInstanceOfType(pValues)) return pValues;
                return p.HasDefaultValue ? p.DefaultValue : (p.ParameterType == typeof(string) ? string.Empty : null);
            }).ToArray();
        }

        private static async Task<object> CallAsync(Type pType, string pMethod, IDictionary<string, string> pValues)
        {
            var method = pType.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == pMethod)
                ?? throw new MissingMethodException(pType.ToString(), pMethod);
            var result = method.Invoke(null, Arguments(method, pValues));
            if (result is Task task)
            {
                await task;
                return task.GetType().GetProperty("Result")?.GetValue(task);
            }
            return result;
        }

        /// <summary>The object the values name by key: fetched when it exists, else new; the other values are set on it.</summary>
        public static async Task<object> CreateBOIfNotExistsAsync(string pClassName, Dictionary<string, string> pValues)
        {
            var type = GetClassType(pClassName) ?? throw new TypeLoadException(pClassName);
            var exists = type.GetMethod("ExistsAsync");
            // an object without ExistsAsync is the one of its entity (settings): its static getter gives it
            var bo = exists == null ? type.GetMethod("Get" + type.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null)
                : await CallAsync(type, ((bool)await CallAsync(type, "ExistsAsync", pValues) ? "Get" : "New") + type.Name + "Async", pValues);
            var keys = exists?.GetParameters().Select(p => ParameterKey(p.Name)).ToList() ?? new List<string>();
            foreach (var value in pValues.Where(v => !keys.Contains(v.Key, StringComparer.OrdinalIgnoreCase)))
            {
                var property = type.GetProperty(value.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property?.SetMethod != null) property.SetValue(bo, Csla.Reflection.ValueConverter.ConvertTo(value.Value ?? string.Empty, property.PropertyType));
            }
            return bo;
        }

        /// <summary>A new object of a class, made by its New{X}Async with the values its parameters name; the other values are set on it.</summary>
        public static async Task<object> NewBOAsync(string pClassName, Dictionary<string, string> pValues)
        {
            var type = GetClassType(pClassName) ?? throw new TypeLoadException(pClassName);
            pValues = pValues ?? new Dictionary<string, string>();
            var create = type.GetMethod("New" + type.Name + "Async", BindingFlags.Public | BindingFlags.Static);
            if (create == null)
            {
                var sample = CreateSample(type);
                sample.ApplyPreset(pValues);
                return sample;
            }
            var bo = await CallAsync(type, create.Name, pValues);
            var keys = create.GetParameters().Select(p => ParameterKey(p.Name)).ToList();
            bo.ApplyPreset(pValues.Where(v => !keys.Contains(v.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(v => v.Key, v => v.Value));
            return bo;
        }

        /// <summary>The list a command names: the class (or its info list) of the short cut's first segment, its parameters the filters.</summary>
        public static Task<object> GetDataListAsync(CmdArg pArg)
        {
            return GetInfoListAsync(pArg.GetShortCutSegment(0), pArg.GetDictionary());
        }

        /// <summary>The list a URL names: "ClassName?Key=Value&amp;..." (the class or its info list, the parameters its filters).</summary>
        public static Task<object> GetInfoListAsync(string pUrl)
        {
            var arg = new CmdArg(pUrl);
            return GetInfoListAsync(arg.ShortCut, arg.GetDictionary());
        }

        /// <summary>The list of a class (or of its info list) with filters.</summary>
        public static Task<object> GetInfoListAsync(string pClassName, Dictionary<string, string> pFilters)
        {
            var type = GetClassType(pClassName);
            var listType = type != null && type.Name.EndsWith("InfoList") ? type : GetClassType(pClassName + "InfoList")
                ?? throw new TypeLoadException(pClassName + "InfoList");
            return CallListAsync(listType, pFilters ?? new Dictionary<string, string>());
        }

        private static async Task<object> CallListAsync(Type pListType, Dictionary<string, string> pFilters)
        {
            var method = pListType.GetMethod("GetInfoListAsync", new[] { typeof(Dictionary<string, string>) })
                ?? pListType.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.ReturnType == pListType).OrderBy(m => m.Name != "GetInfoList").First();
            var result = method.Invoke(null, Arguments(method, pFilters));
            if (!(result is Task task)) return result;
            await task;
            return task.GetType().GetProperty("Result").GetValue(task);
        }

        /// <summary>Sets the object's public settable properties that the dictionary names (by name, any case) to its values.</summary>
        public static void ApplyPreset(this object pBO, Dictionary<string, string> pPreset)
        {
            if (pBO == null || pPreset == null) return;
            foreach (var preset in pPreset)
            {
                var property = pBO.GetType().GetProperty(preset.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property?.GetSetMethod() == null || property.GetIndexParameters().Length > 0) continue;
                property.SetValue(pBO, Csla.Reflection.ValueConverter.ConvertTo(preset.Value ?? string.Empty, property.PropertyType));
            }
        }

        /// <summary>A new, empty object of a class, made through the class's data portal.</summary>
        public static object CreateSample(Type pType)
        {
            var create = typeof(Csla.DataPortal).GetMethod(nameof(Csla.DataPortal.Create));
            return create.MakeGenericMethod(pType).Invoke(null, new object[] { Array.Empty<object>() });
        }
    }
}
