/*
 * Evaluates the converter parameter as a formula against the bound value. With no parameter it
 * yields an empty string. ConvertBack returns null, so in effect the binding only converts one
 * way.
 */
using JALRATO.Helper.Extension;
using JALRATO.Services;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALRATO.View.BindingConverters;

public class SFormulaConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter == null)
            return string.Empty;

        string vParameter = parameter.DNz("");

        return FormulaService.Evaluate(vParameter, value, vParameter);
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
