/*
 * Formats numbers through SmartFloat. Convert returns empty for null, then either shows the parsed
 * text or applies the parameter as a format. ConvertBack parses the edited text and returns
 * SmartFloat's Float value.
 */
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALRATO.View.BindingConverters;

public class SValueConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null) return string.Empty;
        // Any bound type is parsed from its ToString text, not from its numeric value.
        var sValue = new SmartFloat() { Text = value.ToString() };
        string format = parameter.DNz(string.Empty);
        if (!string.IsNullOrEmpty(format))
        {
            return sValue.ToString(format);
        } else
            return sValue.Text;
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var sValue = new SmartFloat() { Text = value.ToString() };
        return sValue.Float;
    }
}
