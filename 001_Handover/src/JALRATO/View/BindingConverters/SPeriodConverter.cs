/*
 * Formats bound periods through SmartPeriod. Convert applies the parameter as the output format,
 * or returns the parsed text when there is no parameter. ConvertBack stores the value in the fixed
 * "yyyy-0MM" form.
 */
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALRATO.View.BindingConverters;

public class SPeriodConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null becomes empty text so that SmartPeriod always receives a string.
        var sPeriod = new SmartPeriod() { Text = value?.ToString() ?? string.Empty };

        string vParameter = parameter.DNz(string.Empty);

        if (!string.IsNullOrEmpty(vParameter))
            return sPeriod.ToString(vParameter);
        else
            return sPeriod.Text;

    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var sPeriod = new SmartPeriod() { Text = value.ToString() };
        return sPeriod.ToString("yyyy-0MM");
    }
}
