/*
 * A page that turns button clicks into commands named by the button's AutomationId. Only "back" is
 * acted on: it sends a "ClosePageAsync" message through MessagingCenter with the page's Id as
 * text, for a subscriber to handle. The router's refresh hooks do nothing.
 */
using JALRATO.Helper.Extension;
using JALRATO.Services.UI;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoneRound2 : ContentPage, JALRATO.Interfaces.ICommandRouter
    {
        public DoneRound2()
        {
            InitializeComponent();

        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var view = sender as View;
            if (view == null)
                return;
            // The task is not awaited, so the click handler returns at once.
            LaunchActionAsync(view.AutomationId).TaskFireAndForget();
        }

        public System.Threading.Tasks.Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lowercasing makes "Back" or "BACK" match too; a null Cmd throws here and is
                // shown by the catch as an error.
                Cmd = Cmd.ToLower();
                if (Cmd == "back")
                    MessagingCenter.Send<JALRATO.Interfaces.ICommandRouter, string>(this, "ClosePageAsync", Id.ToString());
            }
            catch (System.Exception ex)
            {
                AlertService.ShowError(ex);
            }
            // All work above is synchronous, so an already completed task is returned.
            return System.Threading.Tasks.Task.CompletedTask;
        }


        System.Threading.Tasks.Task JALRATO.Interfaces.ICommandRouter.RefreshAfterRunCmd()
        {
           return System.Threading.Tasks.Task.CompletedTask;
        }

        System.Threading.Tasks.Task JALRATO.Interfaces.ICommandRouter.ForceRefreshWhenActive()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
