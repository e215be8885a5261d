/*
 * Reports whether a bound value is an empty list. Null and collections with zero items give true,
 * any other object gives false, and a flag parameter can invert the result.
 */
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace JALRATO.View.BindingConverters;

public class IsEmptyListConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        bool vResult;
        if (value == null)
            vResult = true;
        else if (value is ICollection vCollection)
            vResult = vCollection.Count == 0;
        else
            vResult = false;

        // A missing parameter is replaced by "N" before it is read as the invert flag.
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
