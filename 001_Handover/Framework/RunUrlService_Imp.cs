using System;
using System.IO;
using System.Threading.Tasks;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using JALRATO.Views;
using Xamarin.Forms;

namespace JALRATO.Services
{
    /// <summary>
    /// Runs a command URL for the app: a link (mail, SMS, web, file, other app) is handed to the app's launchers, a page,
    /// view or list that <see cref="ViewFactory"/> finds for it is opened, "$Action=Update" on a business object saves the
    /// values given (if they change it), "Create"/"TransferIn" with objects handed on (<see cref="CmdArg._bo"/>) that have no
    /// page of their own (only the list) saves each as the object edit service returns it (a new one first taking its next
    /// reference), a command (<see cref="IRunable"/>) runs, and a plain word is an action of the current page.
    /// The app hears the messages this sends ("NavigateTo", "ShowDialog", "Launch*", "OpenFile").
    /// </summary>
    public class RunUrlService_Imp : IRunURLService
    {
        async Task IRunURLService.RunAsync(CmdArg pArg)
        {
            var url = pArg?.ShortCut ?? string.Empty;
            if (url.Length == 0) return;
            if (url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) { MessagingCenter.Send(this, "LaunchMail", pArg); return; }
            if (url.StartsWith("sms:", StringComparison.OrdinalIgnoreCase)) { MessagingCenter.Send(this, "LaunchSMS", pArg); return; }
            if (url.MatchesRegExp("^https?://", true)) { MessagingCenter.Send(this, "LaunchBrowser", pArg); return; }
            if (url.Contains("://")) { MessagingCenter.Send(this, "LaunchApp", pArg); return; }
            if (Path.IsPathRooted(url) && (File.Exists(url) || Directory.Exists(url))) { MessagingCenter.Send(this, "OpenFile", pArg); return; }

            if (pArg.Action.Equals("Update", StringComparison.OrdinalIgnoreCase) && JALRATOTypes.GetEditableTypes().ContainsKey(pArg.GetShortCutSegment(0)))
            {
                var bo = await BOFactory.CreateBOIfNotExistsAsync(pArg.GetShortCutSegment(0), pArg.GetDictionary()) as IEditable;
                if ((bo as Csla.Core.BusinessBase)?.IsDirty != false) await bo.SaveBOAsync();
                return;
            }

            var page = await ViewFactory.SearchSuitableViewForAsync(pArg);
            if (page is InfoList && pArg._bo != null && (pArg.Action.Equals("Create", StringComparison.OrdinalIgnoreCase) || pArg.Action.Equals("TransferIn", StringComparison.OrdinalIgnoreCase)))
            {
                foreach (var bo in pArg._bo as System.Collections.IList ?? new[] { pArg._bo })
                {
                    var edited = await ServicesContainer.Get<IObjectEditService>().EditObjectAsync(bo, pArg.GetDictionary());
                    if (edited is ISupportAutoReference reference) await reference.TakeNextReferenceAsync();
                    if (edited is IEditable editable) await editable.SaveBOAsync();
                }
                return;
            }
            if (page != null)
            {
                MessagingCenter.Send(this, pArg.Action.Equals("Dialog", StringComparison.OrdinalIgnoreCase) ? "ShowDialog" : "NavigateTo", page);
                return;
            }

            if (JALRATOTypes.GetRunableTypes().TryGetValue(pArg.GetShortCutSegment(0), out var runable))
            {
                await ((IRunable)Activator.CreateInstance(runable, true)).RunAsync(pArg);
                if (!string.IsNullOrEmpty(pArg.AlertText)) AlertService.Toast(pArg.AlertText);
                return;
            }

            if (!url.Contains(".") && !url.Contains("/"))
            {
                MessagingCenter.Send(this, "LaunchAction", url);
                return;
            }
            AlertService.Alert(Voca.Translate("{0} is not a function of this app"), url);
        }
    }
}
