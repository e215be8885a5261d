/*
 * Maps a bound code to a looked-up field through SLookup_Imp, with the parameter written as
 * "lookupCode|outField". ConvertBack strips a trailing dot, or a dot plus one final character,
 * from the edited text.
 */
using FlexCel.Report;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Report.Tags;
using JALRATO.Services;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JALRATO.View.BindingConverters;

public class SLookupConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return string.Empty;

        // For example, "COUNTRY|Name" gives lookup code "COUNTRY" and output field "Name". Without
        // a lookup code the value is shown unchanged.
        string[] vParameters = parameter.DNz(string.Empty).Split('|');

        string lookupCode = string.Empty;
        string outField = string.Empty;

        if (vParameters.Count() > 0)
            lookupCode = vParameters[0];

        if (vParameters.Count() > 1)
            outField = vParameters[1];

        if (string.IsNullOrEmpty(lookupCode))
            return value.ToString();

        var vRes = new SLookup_Imp().Evaluate(new object[] { lookupCode, value, outField });
        return vRes.DNz(string.Empty).ToString();
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // With no parameter, the value passes back untouched.
        if (parameter == null || string.IsNullOrWhiteSpace(parameter.ToString()))
            return value;

        // After trailing spaces are trimmed, the pattern removes a final "." or a dot followed by
        // one character that is not a dot, a pipe or whitespace. For example, "ES.x " becomes
        // "ES".
        var vRes = value.ToString().TrimEnd().RegExpReplace(@"\.[^.|\s]$|\.$", string.Empty);
        return vRes;
    }
}
