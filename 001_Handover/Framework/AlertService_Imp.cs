/*
 * Shows the app's messages. Alerts and yes/no confirmations are raised on the main thread over the
 * page currently on screen, and toasts go through the dialogs library. When no page can be found,
 * an alert is skipped and a confirmation answers false.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using JALRATO.Interfaces;
using Xamarin.Forms;

namespace JALRATO.Services.UI
{
    /// <summary>The app's messages: alerts and yes/no confirmations on the current page, toasts through the dialogs library.</summary>
    public class AlertService_Imp : IAlertService, IConfirmService
    {
        private static Page CurrentPage => (Application.Current as IMainApp)?.GetCurrentPage() ?? Application.Current?.MainPage;

        private static Task ShowAsync(string pTitle, string pMessage)
        {
            var page = CurrentPage;
            if (page == null) return Task.CompletedTask;
            return Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => page.DisplayAlert(pTitle, pMessage, "OK"));
        }

        /// <summary>
        /// The alert task is not awaited here or in ShowError, so both return before the user
        /// closes the alert.
        /// </summary>
        void IAlertService.Alert(string pMessage) => ShowAsync(string.Empty, pMessage);

        void IAlertService.ShowError(Exception pException)
        {
            TextLogger.Log(pException);
            ShowAsync(Helper.Voca.Translate("Error"), pException.Message);
        }

        void IAlertService.Toast(string pMessage) => UserDialogs.Instance.Toast(pMessage);

        async Task<bool> IConfirmService.ConfirmAsync(string pMessage)
        {
            var page = CurrentPage;
            return page != null && await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => page.DisplayAlert(string.Empty, pMessage, "Yes", "No"));
        }
    }
}
