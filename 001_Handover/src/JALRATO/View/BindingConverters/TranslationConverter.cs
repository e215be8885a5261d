/*
 * Translates text for display. The value and parameter are first resolved to one string by
 * ResolveBindingParameter. That string then goes to Voca.Translate with the culture's two-letter
 * language code, such as "es".
 */
using JALRATO.Helper;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALRATO.View.BindingConverters;

public class TranslationConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        string vValue = ResolveBindingParameter.GetBindingStringValue(value, parameter);

        string vCode = culture.TwoLetterISOLanguageName;
        return Voca.Translate(vValue, vCode);
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return string.Empty;
    }
}
