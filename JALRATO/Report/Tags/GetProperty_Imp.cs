using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using JALRATO.Helper.Extension;

namespace JALRATO.Report.Tags
{
    /// <summary>Values of the settings objects for reports and captions.</summary>
    public static class GetProperty_Imp
    {
        /// <summary>
        /// A setting by "Class.Property" ("JALRATO.BO.RE.Settings.HandoverUnitCaption"): the property of the class's settings
        /// object, which its static Get{Class}() gives. Empty when the class is not in the program.
        /// </summary>
        public static string GetSettingProperty(string pPath)
        {
            var dot = (pPath ?? string.Empty).LastIndexOf('.');
            if (dot <= 0) return string.Empty;
            var type = pPath.Substring(0, dot).GetClassType();
            if (type == null) return string.Empty;
            var get = type.GetMethod("Get" + type.Name, BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
            object settings;
            try { settings = get?.Invoke(null, null); }
            catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
            if (settings == null) return string.Empty;
            return type.GetProperty(pPath.Substring(dot + 1), BindingFlags.Public | BindingFlags.Instance)?.GetValue(settings).DNz() ?? string.Empty;
        }
    }
}
