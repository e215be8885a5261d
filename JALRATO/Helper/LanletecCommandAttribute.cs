using System;

namespace JALRATO.Helper
{
    /// <summary>Marks a class that the command page lists: its description, icon and whether it is hidden.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public class LanletecCommandAttribute : Attribute
    {
        public string Desc { get; set; }
        public string ImageCode { get; set; }
        public bool Hide { get; set; }
    }
}
