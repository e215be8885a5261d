/*
 * Gives true when the bound value's string form is non-empty and false for null or empty text.
 * Non-string objects are judged by their ToString result, and a flag parameter can invert the
 * outcome.
 */
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace JALRATO.View.BindingConverters;

public class NotEmptyStringBoolConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        bool vResult;
        // Only IsNullOrEmpty is checked, so a value of " " counts as non-empty and gives true.
        if (value == null)
            vResult = false;
        else if (string.IsNullOrEmpty(value.ToString()))
            vResult = false;
        else
            vResult = true;

        bool vInvert = parameter.DNz("N").ToBoolean();
        
        if (vInvert)
            return !vResult;
        else
            return vResult;
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value.DNz(string.Empty);
    }
}
