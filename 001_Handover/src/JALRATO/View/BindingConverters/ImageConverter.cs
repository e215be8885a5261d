/*
 * Turns a binding value or converter parameter into an image source. Convert picks an image code,
 * fills any boxed variables from the bound object's properties, and passes the code to
 * GetImageSource. GetImageSource chooses the source by prefix: http or https strings pass through,
 * "O:" codes and any code containing a slash go to a remote Office icon URL, "M:" goes to a
 * per-entity media URL, "F:" goes to a font icon, and anything else is treated as an embedded
 * resource. ResImgConverter reuses these static helpers.
 */
using JALRATO.BO.PS;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Images;
using JALRATO.Helper.Transform;
using JALRATO.Services;
using System;
using System.Globalization;
using Xamarin.Forms;
using Convert = JALRATO.Helper.Transform.Convert;

namespace JALRATO.View.BindingConverters;

public class ImageConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The parameter takes priority over the value. The value becomes the code only when no
        // parameter is given and the value is a non-empty string; in every other case there is no
        // image.
        string vImageCode = Str.DNz(parameter, "");
        if (string.IsNullOrEmpty(vImageCode))
        {
            if (value is string vValueString && !string.IsNullOrEmpty(vValueString))
                vImageCode = vValueString;
            else
                return null;
        }

        // Substitution runs only when the code holds boxed variables and there is a bound object
        // to read them from.
        if (vImageCode.GetBoxedVariables().Count > 0 && value != null)
            vImageCode = vImageCode.DecorateWithDictionary(Convert.Obj2Dictionary(value));

        return GetImageSource(vImageCode);
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return string.Empty;
    }

    public static ImageSource GetImageSource(string pImageCode)
    {
        // The order of these checks matters: prefix checks run before the slash check, so "M:a/b"
        // reaches the media branch, not the Office one. Returning the string relies on the
        // implicit string-to-ImageSource conversion.
        if (pImageCode.MatchesRegExp("^http\\:|^https\\:"))
            return pImageCode;

        if (pImageCode.MatchesRegExp("^O\\:"))
            return GetOfficeImage(pImageCode);

        if (pImageCode.MatchesRegExp("^M\\:"))
            return GetMediaImage(pImageCode);

        if (pImageCode.MatchesRegExp(@"^F\:.+$"))
            return GetFontImage(pImageCode);

        if (pImageCode.Contains("/") || pImageCode.Contains("\\"))
            return GetOfficeImage(pImageCode);

        return GetEmbededImage(pImageCode);
    }

    public static ImageSource GetFontImage(string pCode, string pColor = "")
    {
        return FontIcons.GetFontImage(pCode.RegExpReplace(@"^F\:", string.Empty), pColor);
    }

    public static ImageSource GetEmbededImage(string pCode)
    {
        return EmbededFiles.GetResourceImage(pCode.GetFileWithouExtension());
    }

    public static ImageSource GetOfficeImage(string pCode)
    {
        pCode = pCode.RegExpReplace(@"^O\:", string.Empty);
        // Backslashes become forward slashes, so "O:Actions\Add" yields
        // ".../Office2013/Actions/Add_32x32.png".
        pCode = pCode.Replace(@"\", "/");
        return ImageSource.FromUri(new Uri("https://images.example/images/Office2013/" + pCode + "_32x32.png"));
    }

    public static ImageSource GetMediaImage(string pCode)
    {
        pCode = pCode.RegExpReplace(@"^M\:", string.Empty);
        pCode = pCode.Replace(@"\", "/");
        // Media is grouped by the entity's registered tax id, with a fixed fallback folder when
        // that id is empty. A code with no extension gets ".png" added, so "M:logo" becomes
        // ".../<id>/logo.png".
        string vIdSCORS = EntitySettings.GetEntitySettings().RegistratedTaxID;
        if (string.IsNullOrEmpty(vIdSCORS))
            vIdSCORS = "media0000000000";
        if (pCode.GetFileExtension() == "")
            pCode += ".png";
        return ImageSource.FromUri(new Uri("https://media.example/" + vIdSCORS + "/" + pCode));
    }
}
