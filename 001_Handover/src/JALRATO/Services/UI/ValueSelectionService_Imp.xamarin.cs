/*
 * Asks the user for a value and picks the dialog from the first shortcut segment of a CmdArg built
 * from a list code or from an in-memory list. The SelectAsync overloads go through AskUserAsync
 * and return a string. The SelectObjectAsync overloads go straight to ValueSelector and return the
 * chosen object.
 */
using Acr.UserDialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;

namespace JALRATO.Services.UI
{
    public class ValueSelectionService_Imp : IValueSelectionService
    {
        async Task<string> IValueSelectionService.SelectAsync(string pListCode, string question, string defaultValue)
        {
            CmdArg _arg = new CmdArg(pListCode);
            _arg.Merge("$title", question, true);
            _arg.Merge("$defaultvalue", defaultValue, true);
            return await AskUserAsync(_arg);
        }
        async Task<string> IValueSelectionService.SelectAsync(IList pList, string question, string defaultValue)
        {
            string schema = "";
            if (pList != null && pList.Count > 0)
            {
                // The schema name comes from the first item's type, so a null or empty list leaves
                // it empty.
                schema = pList[0].GetType().ToClassSchemaName();
            }
            CmdArg _arg = new CmdArg(schema) { _bo = pList };
            _arg.Merge("$title", question, true);
            _arg.Merge("$defaultvalue", defaultValue, true);
            return await AskUserAsync(_arg);
        }

        private static async Task<string> AskUserAsync(CmdArg arg)
        {
            string ret;

            string Title = arg.GetValueBySystemKey("$title", "");
            string defaultValue = arg.GetValueBySystemKey("$defaultValue", "");

            // Calendar and Period are matched case-sensitively and both open DateSelector, with
            // the third argument selecting period mode. Time and Hour match in any letter case.
            if (arg.GetShortCutSegment(0) == "Calendar")
            {
                ret = await JALRATO.Views.Dialog.DateSelector.AskUserAsync(Title, defaultValue, "");
            }
            else if (arg.GetShortCutSegment(0) == "Period")
            {
                ret = await JALRATO.Views.Dialog.DateSelector.AskUserAsync(Title, defaultValue, "Period");
            }
            else if (arg.GetShortCutSegment(0).Equals("Time", StringComparison.OrdinalIgnoreCase) ||
                    arg.GetShortCutSegment(0).Equals("Hour", StringComparison.OrdinalIgnoreCase))
            {
                // The default text goes through Nz with N and then through SmartTime, and is
                // formatted as HH:mm:ss for TimeSpan.TryParse. If that parse fails, _initTime
                // stays TimeSpan.Zero.
                SmartData.SmartTime _defTime = new SmartData.SmartTime(defaultValue.Nz("N"));
                TimeSpan.TryParse(_defTime.ToString("HH:mm:ss"), out TimeSpan _initTime);
                TimePromptConfig _timeConfig = new TimePromptConfig()
                {
                    Title = Title,
                    SelectedTime = _initTime,
                    Use24HourClock = true
                };
                var _result = await UserDialogs.Instance.TimePromptAsync(_timeConfig);
                if (_result?.Ok == true)
                {
                    // A confirmed 2:30 PM comes back from TimeSpan.ToString as 14:30:00. A
                    // cancelled prompt gives an empty string.
                    ret = _result?.Value.ToString();
                }
                else
                {
                    ret = "";
                }
            }
            else
            {
                var _retBo = await JALRATO.Views.Dialog.ValueSelector.SelectValueDialogAsync(arg);
                if (_retBo != null)
                {
                    // Items implementing IInfo yield their Code, and other items yield their
                    // ToString text.
                    if (_retBo is JALRATO.Interfaces.IInfo info) ret = info.Code;
                    else ret = _retBo.ToString();
                }
                else
                {
                    ret = "";
                }
            }
            return ret;
        }

        Task<object> IValueSelectionService.SelectObjectAsync(string pListCode, string question, string defaultValue)
        {
            CmdArg _arg = new CmdArg(pListCode);
            _arg.Merge("$title", question, true);
            _arg.Merge("$defaultvalue", defaultValue, true);
            // Returns the dialog's object as it is, so Calendar or Time codes get no special
            // handling here.
            return JALRATO.Views.Dialog.ValueSelector.SelectValueDialogAsync(_arg);
        }

        Task<object> IValueSelectionService.SelectObjectAsync(IList pList, string question, string defaultValue)
        {
            // An empty schema is used here whatever the type of the list's items.
            CmdArg _arg = new CmdArg("") { _bo = pList };
            _arg.Merge("$title", question, true);
            _arg.Merge("$defaultvalue", defaultValue, true);
            return JALRATO.Views.Dialog.ValueSelector.SelectValueDialogAsync(_arg);
        }
    }
}
