using System;

namespace JALRATO.Helper.Extension
{
    /// <summary>What the program reads from a class by reflection.</summary>
    public static class Reflect
    {
        /// <summary>The description a class gives in its LanletecCommand attribute, else its name.</summary>
        public static string LanletecCommandDesc(Type pType) => Conversions.LanletecCommandDesc(pType);
    }
}
