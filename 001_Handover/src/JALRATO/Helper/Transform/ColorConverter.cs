/*
 * Parses a color string with Xamarin's ColorTypeConverter. Null or empty input returns a default
 * Color.
 */
using JALRATO.Helper;
using JALRATO.Services.UI;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JALRATO.Helper.Transform
{
  public class ColorConverter
  {
    public static Color String2Color(string pColorName)
    {
      Color tResult;

      if (!string.IsNullOrEmpty(pColorName))
      {
        try
        {
          tResult = (Color)new ColorTypeConverter().ConvertFromInvariantString(pColorName);
        }
        catch (Exception ex)
        {
          // If parsing fails, the exception message is shown as a toast, and a default Color is
          // returned instead of the exception being thrown.
          AlertService.Toast(ex.Message);
          tResult = new Color();
        }
      }
      else
        return new Color();
      return tResult;
    }
  }
}
