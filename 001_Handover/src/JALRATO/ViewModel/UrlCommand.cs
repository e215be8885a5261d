/*
 * Turns a URL-style command string into an ICommand. Its availability is a permission check, and
 * running it hands the command to RunURLService. The string is rewritten once at construction.
 * Each call then builds a CmdArg from it, merged with the parameter. The parameter may be a
 * dictionary or a parameter string; anything else counts as no parameters.
 */
using JALRATO.Helper.Extension;
using JALRATO.Security;
using JALRATO.Services.UI;
using JALRATO.UsrMan;
using System.Collections.Generic;

namespace JALRATO.ViewModel
{
    public class UrlCommand : System.Windows.Input.ICommand
    {
        private readonly string _UrlCommand;

        /// <summary>
        /// Handlers are discarded, so the event is never raised and bound controls don't re-query
        /// CanExecute on their own.
        /// </summary>
        event System.EventHandler System.Windows.Input.ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }

        public UrlCommand(string pCommandURL)
        {
            _UrlCommand = TransformUrl(pCommandURL);
        }

        private static string TransformUrl(string pDesktopCmd)
        {
            // Example: "pbs.BO.SQLBuilder.Query" becomes "JALRATO.BO.SQLBuilder.Query", then
            // "JALRATO.QD.Query". The first step replaces only a leading prefix.
            pDesktopCmd = pDesktopCmd.RegExpReplace("^pbs\\.", "JALRATO.", true);
            pDesktopCmd = pDesktopCmd.RegExpReplace("BO\\.SQLBuilder\\.", "QD.", true);
            return pDesktopCmd;
        }

        public override string ToString()
        {
            return _UrlCommand;
        }

        private static Dictionary<string, string> GetParamDic(object parameter)
        {
            if (parameter is Dictionary<string, string>)
            {
                // The caller's dictionary is returned as is; a string is split into pairs, and
                // anything else gives an empty case-insensitive dictionary.
                return (Dictionary<string, string>)parameter;
            }
            else if (parameter is string)
            {
                return ((string)parameter).SplitToParaDic();
            }
            else
            {
                return new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            }
        }

        bool System.Windows.Input.ICommand.CanExecute(object parameter)
        {
            string ShortCut = _UrlCommand.DNz();
            if (ShortCut != "")
            {
                var theOd = new CmdArg(ShortCut);
                theOd.Merge(GetParamDic(parameter), true);
                // After the parameters are merged, permission is checked on the first shortcut
                // segment together with the command's action.
                return Permission.CanAccess(theOd.GetShortCutSegment(0), theOd.Action);
            }
            else
            {
                return false;
            }
        }

        void System.Windows.Input.ICommand.Execute(object parameter)
        {
            string ShortCut = _UrlCommand.DNz();
            if (ShortCut != "")
            {
                var iPara = GetParamDic(parameter);
                // Placeholders are filled before the CmdArg is parsed, and the parameters are
                // merged again afterwards. The run isn't awaited, and its errors go to
                // TaskFireAndAlertIfError.
                ShortCut = ShortCut.DecorateWithDictionary(iPara);
                var theOd = new CmdArg(ShortCut);
                theOd.Merge(iPara, true);
                RunURLService.RunAsync(theOd).TaskFireAndAlertIfError();
            }
        }
    }
}
