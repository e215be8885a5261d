/*
 * Shows IInfo objects as one line combining code, description, lookup and status, e.g. "A1. Box.
 * BX Active". Other values use ToString and null becomes empty. Converting back just returns null.
 */
using JALRATO.Interfaces;
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace JALRATO.View.BindingConverters;

public class SInfoConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return string.Empty;

        if (value is IInfo info)
        {
            return info.Code + ". " + info.Description + ". " + info.Lookup + " " + info.Status;
        }
        else
        {
            return value.ToString();
        }

    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
