/*
 * Builds a display string from a bound value and a converter parameter. TranslationConverter uses
 * it. The parameter acts as a template: a quoted literal, a bracketed property path, a "="
 * formula, or text whose boxed variables are filled from the value's properties. On error it logs,
 * shows a toast and returns whatever result was set so far, usually empty.
 */
using Newtonsoft.Json.Serialization;
using JALRATO.BO.MA;
using JALRATO.BO.PS;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.ViewModel;
using System;
using Xamarin.Forms;
using Convert = JALRATO.Helper.Transform.Convert;

namespace JALRATO.View.BindingConverters;

public class ResolveBindingParameter
{
    internal static string GetBindingStringValue(object value, object parameter)
    {
        string vResult = "";

        try
        {
            string vParameter = parameter.DNz("");

            if (value == null)
            {
                // With no value, the parameter is used as literal text. Any form that needs a
                // value to resolve (brackets, a formula, or boxed variables) collapses to empty.
                vResult = vParameter;

                if (vResult.InsideBoxBracket() || vResult.StartsWith("=") || vResult.GetBoxedVariables().Count > 0)
                    vResult = "";


            }
            else if (value is string vValue)
            {
                // String values skip template parsing, and "[0]" is the only substitution: "Item
                // [0]" with "x" gives "Item x".
                if (!string.IsNullOrEmpty(vParameter) && vParameter.Contains("[0]"))
                    vResult = vParameter.Replace("[0]", vValue);
                else
                    vResult = vValue;
            }
            else if (vParameter.InsideApostrophe())
            {
                vResult = vParameter.RemoveApostrophe();
            }
            else if (vParameter.InsideBoxBracket())
            {
                // The bracket form reads one property by its path, and a missing value becomes
                // empty.
                vResult = DataMapper.GetPropertyValue(value, vParameter.RemoveBoxBracket(), "").DNz("");

            }
            else if (vParameter.StartsWith("=", StringComparison.OrdinalIgnoreCase))
            {
                vResult = FormulaService.Evaluate(vParameter, value).DNz("");
            }
            else
            {
                vResult = vParameter.DecorateWithDictionary(Convert.Obj2Dictionary(value));
            }

        }
        catch (Exception ex)
        {
            TextLogger.Log(ex);
            AlertService.Toast(ex.Message);
        }

        return vResult;
    }
}
