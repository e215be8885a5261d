/*
 * Value converters for Xamarin.Forms bindings. Three of them treat the binding parameter as a
 * command template: they rewrite a leading "velvatix." to "JALRATO.", turn the bound object into a
 * key dictionary and fill the template from it. They then start an asynchronous load and return
 * its task wrapped in a TaskCompletionNotifier for the binding to observe. The rest map a bound
 * value to a color, formatted text, a boolean or one of two labels, and each ConvertBack returns a
 * string rather than rebuilding the source value.
 */
using JALRATO.BO;
using JALRATO.BO.CommonLookups;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Tasks;
using JALRATO.Helper.Transform;
using JALRATO.Report;
using System;
using System.Data;
using Xamarin.Forms;
using static JALRATO.BO.RE.HandOverStatus;

namespace JALRATO.View.BindingConverters
{
    public class DataTableConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-string parameter yields null, so the binding gets no notifier and
            // nothing is loaded.
            if ((parameter != null) && (parameter is string))
            {
                // Only a leading "velvatix." prefix is rewritten; the rest of the command text is
                // kept as written.
                var cmdText = ((string)parameter).RegExpReplace("^velvatix\\.", "JALRATO.", true);

                // The same key dictionary fills the template and is then passed to the fetch, so
                // both see the bound object's values.
                var keys = JALRATO.Helper.Transform.Convert.Obj2Dictionary(value);

                cmdText = cmdText.DecorateWithDictionary(keys);

                var vArg = new CmdArg(cmdText);

                // The notifier is returned at once, and the table reaches the binding only when
                // GetDataTableAsync completes.
                return new TaskCompletionNotifier<DataTable>(DataTableFactory.GetDataTableAsync(cmdText, keys));
            }

            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return String.Empty;
        }
    }

    public class BOConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((parameter != null) && (parameter is string))
            {
                var cmdText = ((string)parameter).RegExpReplace("^velvatix\\.", "JALRATO.", true);

                var keys = JALRATO.Helper.Transform.Convert.Obj2Dictionary(value);

                cmdText = cmdText.DecorateWithDictionary(keys);

                var vArg = new CmdArg(cmdText);

                // NewBOAsync receives segment 0 of the filled command plus the command's own
                // argument dictionary, not the key dictionary built from the bound value.
                return new TaskCompletionNotifier<Object>(BOFactory.NewBOAsync(vArg.GetShortCutSegment(0), vArg.GetDictionary()));
            }

            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return String.Empty;
        }
    }

    public class BOListConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((parameter != null) && (parameter is string))
            {
                var cmdText = ((string)parameter).RegExpReplace("^velvatix\\.", "JALRATO.", true);

                var keys = JALRATO.Helper.Transform.Convert.Obj2Dictionary(value);

                cmdText = cmdText.DecorateWithDictionary(keys);

                // Unlike BOConverter, the whole parsed CmdArg is handed to the factory.
                return new TaskCompletionNotifier<Object>(BOFactory.GetDataListAsync(new CmdArg(cmdText)));
            }

            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return String.Empty;
        }
    }

    public class GetColorConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The flag is resolved from the value and the parameter together, so either can supply
            // it.
            var colorFlag = ResolveBindingParameter.GetBindingStringValue(value, parameter);

            // Only a non-empty flag is looked up in the color list; an empty one makes
            // String2Color receive an empty string.
            if (!String.IsNullOrEmpty(colorFlag))
                return ColorConverter.String2Color(ColorLKUInfoList.GetColorLKUInfo(colorFlag).Color);

            return ColorConverter.String2Color("");
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return String.Empty;
        }
    }

    public class FormatTextConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value gives empty text before the parameter is even read.
            if (value == null)
                return String.Empty;

            var format = Str.DNz(parameter, String.Empty);

            // A parameter of at most 15 characters with no "[" or "]" names a format: it is looked
            // up in FormatedTextInfoList, and if no entry exists the name itself is returned.
            // Anything longer, or anything with a bracket, such as "[Code]", is treated as a
            // template and filled from the value's dictionary.
            if (format.Length <= 15 && !format.MatchesRegExp("\\[|\\]"))
            {
                var formatedTextInfo = FormatedTextInfoList.GetFormatedTextInfo(format);

                if (formatedTextInfo != null)
                    return formatedTextInfo.GetFormatedTextFromObj(value);
                else
                    return format.ToString();
            }
            else
            {
                var keys = JALRATO.Helper.Transform.Convert.Obj2Dictionary(value);
                return format.DecorateWithDictionary(keys);
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Str.DNz(value, String.Empty);
        }
    }

    public class BoolConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null counts as false, a bool is used as is, and any other value goes through its
            // string form and ToBoolean.
            bool bo;
            if (value == null)
                bo = false;
            else if (value is bool)
                bo = (bool)value;
            else
                bo = (value.ToString()).ToBoolean();

            // A parameter of exactly "!" inverts the result, so one converter serves both visible
            // and hidden bindings.
            if (Str.DNz(parameter, "") == "!")
                return !bo;

            return bo;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Str.DNz(value, String.Empty);
        }
    }

    public class Bool2TextConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool bo;
            if (value == null)
                bo = false;
            else if (value is bool)
                bo = (bool)value;
            else
                bo = (value.ToString()).ToBoolean();

            // The parameter splits on '|' or ';' into the true and false texts. "Yes|No" gives
            // "Yes" or "No"; with only "Yes", false falls back to "N".
            var splitString = Str.DNz(parameter, "").Split('|', ';');

            if (bo)
                return splitString.Count() > 0 ? splitString[0] : "Y";
            else
                return splitString.Count() > 1 ? splitString[1] : "N";
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Str.DNz(value, String.Empty);
        }
    }


    public class APTMColorConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as cast yields null for any other type, so a null or non-UnitHandOver value is
            // drawn "Red".
            var appt = value as UnitHandOver;

            if (appt is UnitHandOver)
            {
                return ColorConverter.String2Color(GetAppointmentColor(appt.AppointmentStatus));
            }
            else
            {
                return ColorConverter.String2Color("Red");
            }

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return String.Empty;
        }

        private static string GetAppointmentColor(string pStatus)
        {
            // "Done" and "Cancel" share one color, and any other status, null included, gets the
            // second.
            if (pStatus == "Done" || pStatus == "Cancel")
                return "#969FAA";
            else
                return "#00AFBC";
        }
    }
}
