/*
 * Resolves an image from a bound value, treating the parameter as a mode. "F" gives a font icon,
 * "E" an embedded resource, "O" an Office icon and "D" an empty string. Any other non-empty
 * parameter is a template in which "[0]" is replaced by the value. With no parameter, the code
 * falls back to prefix detection like ImageConverter, except that font icons are tinted gray.
 * Exceptions are logged and return null.
 */
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Images;
using JALRATO.Services;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALRATO.View.BindingConverters;

public class ResImgConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null and empty values yield no image before any mode is checked.
        if (value.DNz("") == "")
            return null;

        try
        {
            string vProp = parameter.DNz("");
            string vValue = value.ToString();

            switch (vProp)
            {
                case "F":
                    return FontIcons.GetFontImage(value.ToString());
                case "E":
                         return EmbededFiles.GetResourceImage(value.ToString());
                case "D": return "";
                case "O":
                    return ImageConverter.GetOfficeImage(value.ToString());
                case "":
                         // With no parameter, http and https values are returned as they are;
                         // other values break out to the detection below.
                         if (vValue.MatchesRegExp(@"^http\:|^https\:")) return vValue;
                    break;
                default:
                    // For example, parameter "icons/[0].png" with value "save" returns the string
                    // "icons/save.png".
                    return vProp.Replace("[0]", vValue);
            }

         if (vValue.MatchesRegExp(@"^O\:")) return ImageConverter.GetOfficeImage(vValue);
            if (vValue.Contains("/") || vValue.Contains("\\")) return ImageConverter.GetOfficeImage(vValue);
            
            if (vValue.MatchesRegExp(@"^F\:.+$"))
            {
                // Replace removes every "F:" in the string, not only the leading prefix.
                vValue = vValue.Replace("F:", string.Empty);
                var fic = FontIcons.GetFontImage(vValue);
                fic.Color = Color.Gray;
                return fic;
                
            }

            return ImageConverter.GetEmbededImage(vValue);

        }
        catch (Exception ex)
        {
            TextLogger.Log(ex);
            return null;

        }
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return string.Empty;
    }
}
