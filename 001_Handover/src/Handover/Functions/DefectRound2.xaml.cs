/*
 * Routes button presses to named commands, using each button's AutomationId as the command name.
 * LaunchActionAsync acts only on "back", by sending this page's Id under the "ClosePageAsync"
 * message. Both refresh hooks complete immediately.
 */
using System;

using JALRATO.Interfaces;
using JALRATO.Helper.Extension;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static JALRATO.Services.UI.AlertService;


namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefectRound2 : ContentPage, ICommandRouter
    {
        public DefectRound2()
        {
            InitializeComponent();
        }

        #region "Command Handling"
        void Button_Clicked(object sender, EventArgs e)
        {
            // Senders that are not a View are ignored, and the task is not awaited here.
            var v = sender as View;
            if (v != null) {
                string Command = v.AutomationId;
                this.LaunchActionAsync(Command).TaskFireAndForget();
            }
        }

        public Task LaunchActionAsync(string Cmd)
        {
            try 
            {
                // Lowercasing lets "Back" and "BACK" match; a null command throws here and goes to
                // ShowError.
                Cmd = Cmd.ToLower();
                if (Cmd == "back") {
                    // The page does not close itself: it sends its Id as a string for any
                    // MessagingCenter subscriber to act on.
                    MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", this.Id.ToString());
                }
            }
            catch (Exception exc) 
            {
                ShowError(exc);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is refreshed, because the page holds no data to reload.
        /// </summary>
        async Task ICommandRouter.RefreshAfterRunCmd()
        {
            await Task.CompletedTask;
            return;
        }

        async Task ICommandRouter.ForceRefreshWhenActive()
        {
            await Task.CompletedTask;
            return;
        }
        #endregion

    }
}
