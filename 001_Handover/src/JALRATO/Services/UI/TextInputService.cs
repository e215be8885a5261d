/*
 * Prompts the user for a line of text through Acr.UserDialogs and accepts it only when it passes
 * an optional regular expression.
 */
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Acr.UserDialogs;

namespace JALRATO.Services.UI
{
    public class TextInputService : IUserInputService
    {
        async Task<string> IUserInputService.GetStringMatchRegexAsync(string RegexRule, string Tips, string question, string defaultValue)
        {
            var result = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(new Acr.UserDialogs.PromptConfig
            {
                Message=question,
                Placeholder =defaultValue,
                Title =Tips,
                OkText="OK"
            });

            // Cancel, empty input or a failed match all give string.Empty; a null RegexRule
            // accepts any non-empty text, and an unanchored pattern may match anywhere.
            if (result.Ok && !string.IsNullOrEmpty(result.Text) && (RegexRule == null || Regex.IsMatch(result.Text, RegexRule)))
            {
                 return result.Text;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
