using Xamarin.Forms;

namespace JALRATO.Helper.Extension
{
    /// <summary>A colour name or hex code as a colour (<see cref="Transform.ColorConverter.String2Color"/>).</summary>
    public static class ColorExtensions
    {
        public static Color String2Color(this string pColorName) => Transform.ColorConverter.String2Color(pColorName);
    }
}
