/*
 * Wraps a URL in a UrlCommand for command bindings. A non-empty string value is used directly.
 * Otherwise a string parameter serves as a URL template whose boxed variables are filled from the
 * value's properties. ConvertBack returns the command's string form.
 */
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.ViewModel;
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;
using Convert = JALRATO.Helper.Transform.Convert;

namespace JALRATO.View.BindingConverters;

public class UrlCommandConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value != null)
            if (value is string vValue)
            {
                if (vValue != "")
                    return new UrlCommand(vValue);
            }

        if (parameter != null)
            if (parameter is string vUrl)
            {
                // This branch is also reached when the value is an empty string or a non-string
                // object, so the template reads properties from whatever was bound.
                var oDictionary = Convert.Obj2Dictionary(value);
                vUrl = vUrl.DecorateWithDictionary(oDictionary);
                return new UrlCommand(vUrl);
            }

        // With neither a usable value nor a string parameter, an empty command is returned instead
        // of null.
        return new UrlCommand("");
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value != null)
            if (value is UrlCommand vURL) return vURL.ToString();

        return string.Empty;

    }
}
