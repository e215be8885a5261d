using System;
using JALRATO.Helper;

namespace JALRATO.CORE.Annotation
{
    /// <summary>The kind of data a property holds on a data entry form.</summary>
    public enum CellDataType
    {
        None, String, Text, TEXT = Text, FLOAT, Combo
    }

    /// <summary>How a property shows on a data entry form: caption or lookup class, data and control type, group, tips.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class CellInfoAttribute : Attribute
    {
        public CellInfoAttribute() { }

        public CellInfoAttribute(string memberTitle)
        {
            CellCaption = memberTitle;
        }

        /// <summary>A property whose values come from the lookup <paramref name="refType"/> (a class name).</summary>
        public CellInfoAttribute(string refType, string memberTitle = null) : this(memberTitle ?? refType)
        {
            RefType = refType;
        }

        public CellInfoAttribute(string memberTitle, CellDataType cellDataType) : this(memberTitle)
        {
            DataType = cellDataType;
        }

        public CellInfoAttribute(string memberTitle, CellDataType cellDataType, string refType, CtrlType controlType = default) : this(memberTitle, cellDataType)
        {
            RefType = refType;
            ControlType = controlType;
        }

        /// <summary>The caption, or the lookup (a class name, "Calendar" ...) the property takes its values from.</summary>
        public string CellCaption { get; set; }
        public string RefType { get; set; }
        public CellDataType DataType { get; set; }
        public CtrlType ControlType { get; set; }
        public string GroupName { get; set; }
        public string Tips { get; set; }
        public bool Hidden { get; set; }
        public bool Required { get; set; }
        public string InputOptions { get; set; }
    }
}
