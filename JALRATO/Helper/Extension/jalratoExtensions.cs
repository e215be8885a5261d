using System;

namespace JALRATO.Helper.Extension
{
    /// <summary>Naming rules called by their class name.</summary>
    public static class jalratoExtensions
    {
        /// <summary>The editable class an info or info-list class belongs to (see <see cref="Conversions.ToEditableClassName"/>).</summary>
        public static string ToEditableClassName(Type pType) => Conversions.ToEditableClassName(pType);
    }
}
