using System;

namespace JALRATO.Helper
{
    /// <summary>The control a property is edited with (every spelling the business objects use).</summary>
    public enum CtrlType
    {
        None, Text, TextBox, Textbox = TextBox, TEXTBOX = TextBox, TextEditor, TextArea, TEXTAREA = TextArea,
        MultiLine, MultiLineText, MemoEdit, MEMO = MemoEdit, memo = MemoEdit, BigStringNoResize, RichEdit, RichTextEditor,
        LookupEdit, LookUpEdit = LookupEdit, Lookup, ComboBox, COMBO = ComboBox, PhbList,
        CheckBox, CHECK = CheckBox, CHECK_BOX = CheckBox, BooleanCheckBox, ToggleSwitch, TrueFalse,
        Hidden, Password, Event, TOP
    }

    /// <summary>The table a business object is kept in ("XXX" stands for the entity code).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DBAttribute : Attribute
    {
        public string TableName { get; set; }
    }

    /// <summary>A validation rule declared on a property.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class RuleAttribute : Attribute
    {
        public bool Required { get; set; }
        public string RegexPattern { get; set; }
        /// <summary>The pattern under the name some classes give it.</summary>
        public string RegexRule { get => RegexPattern; set => RegexPattern = value; }
    }

    /// <summary>Names the group of a child list on a data entry form.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
    public class TableRangeInfoAttribute : Attribute
    {
        public TableRangeInfoAttribute(string pCaption)
        {
            Caption = pCaption;
        }

        public string Caption { get; }
    }
}
