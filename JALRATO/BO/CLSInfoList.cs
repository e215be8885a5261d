using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JALRATO.Helper;
using JALRATO.Interfaces;

namespace JALRATO.BO
{
    /// <summary>
    /// A class the command page offers: its full name (the command URL), description (its <see cref="LanletecCommandAttribute"/>
    /// Desc, else its name), module (the assembly) and group ("Command" for a command, "Business Object" for an editable object).
    /// </summary>
    [Serializable]
    public class CLSInfo : IInfo
    {
        internal CLSInfo(Type pType, string pGroup)
        {
            var attribute = pType.GetCustomAttribute<LanletecCommandAttribute>(false);
            Code = pType.ToString();
            Description = string.IsNullOrEmpty(attribute?.Desc) ? pType.Name : attribute.Desc;
            ClassModule = pType.Assembly.GetName().Name;
            ClassGroup = pGroup;
            Hidden = attribute?.Hide == true;
        }

        public string Code { get; }
        public string Description { get; }
        public string ClassModule { get; }
        public string ClassGroup { get; }
        internal bool Hidden { get; }

        string IInfo.Lookup => ClassModule;
        string IInfo.Status => ClassGroup;

        public override string ToString() => Code;
    }

    /// <summary>The classes the command page offers: the program's commands, then its editable business objects, by description.</summary>
    [Serializable]
    public class CLSInfoList : List<CLSInfo>
    {
        public const string CommandGroup = "Command";
        public const string BusinessObjectGroup = "Business Object";

        /// <summary>
        /// The commands (<see cref="JALRATOTypes.GetRunableTypes"/>) and business objects (<see cref="JALRATOTypes.GetEditableTypes"/>)
        /// the program holds now, less those marked hidden.
        /// </summary>
        public static CLSInfoList GetCommandsList()
        {
            var list = new CLSInfoList();
            list.AddRange(JALRATOTypes.GetRunableTypes().Values.Select(t => new CLSInfo(t, CommandGroup)).Where(c => !c.Hidden).OrderBy(c => c.Description, StringComparer.OrdinalIgnoreCase));
            list.AddRange(JALRATOTypes.GetEditableTypes().Values.Where(t => !JALRATOTypes.GetRunableTypes().ContainsKey(t.ToString()))
                .Select(t => new CLSInfo(t, BusinessObjectGroup)).Where(c => !c.Hidden).OrderBy(c => c.Description, StringComparer.OrdinalIgnoreCase));
            return list;
        }
    }
}
