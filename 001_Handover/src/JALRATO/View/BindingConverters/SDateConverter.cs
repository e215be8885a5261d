/*
 * Formats bound dates through SmartDate. Convert applies the parameter as an output format, or
 * returns the parsed text when there is no parameter. ConvertBack always stores the value as
 * yyyy-MM-dd, whatever the parameter.
 */
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALRATO.View.BindingConverters;

public class SDateConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null becomes empty text so that SmartDate always receives a string.
        var sDate = new SmartDate() { Text = value?.ToString() ?? string.Empty };

        string vParameter = parameter.DNz(string.Empty);
        if (!string.IsNullOrEmpty(vParameter))
            return sDate.ToString(vParameter);

        return sDate.Text;
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // formato fijo interno.
        return new SmartDate() { Text = value.ToString() }.ToString("yyyy-MM-dd");
    }
}
