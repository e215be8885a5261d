/*
 * Offline-functions page that turns taps on its controls into commands. The click handler shows
 * the busy indicator and fires LaunchActionAsync without awaiting it, using the tapped view's
 * AutomationId as the command. For "exit" or "logout" it signs out, unregisters database-dependent
 * services, shows a goodbye toast and asks subscribers to switch the navigation stack. The same
 * indicator is exposed through IPageView, so other code can show or clear waiting on this page.
 */
using JALRATO;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Security;
using JALRATO.Services;
using JALRATO.Services.UI;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Handover.Functions
{
    public partial class HomeLocal : ContentPage, JALRATO.Interfaces.ICommandRouter, JALRATO.Interfaces.IPageView
    {
        /// <summary>
        /// Busy-indicator model shared by the IPageView waiting calls, the click handler and
        /// LaunchActionAsync.
        /// </summary>
        readonly ActivityIndicatorModel AI = null;
        public HomeLocal()
        {
            InitializeComponent();
            AI = ActivityIndicatorModel.NewAI();

            // Binding happens after InitializeComponent because AIViewer exists only once the XAML
            // is loaded.
            this.AIViewer.BindingContext = this.AI;
            AI.IsRunning = false;
        }

        #region Page events

        string JALRATO.Interfaces.IPageView.PageId { get { return this.Id.ToString(); } }
        string JALRATO.Interfaces.IPageView.Title { get { return Voca.Translate("HomeLocal"); } set { } }
        void JALRATO.Interfaces.IPageView.ShowWaiting(string pText, string pDetail) { AI?.Wait(pText, pDetail); }
        void JALRATO.Interfaces.IPageView.WaitingDone() { AI?.Done(); }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set on every appearance, so the title shows whichever entity code is current at that
            // moment.
            this.Title = $"{Voca.Translate("OfflineFunctions")}({Ctx.EntityInfo.CurrentBECode})";
        }

        #endregion

        public async Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lowercasing makes matching case-insensitive: "Logout" and "EXIT" both reach the
                // sign-out case, and unknown commands do nothing.
                Cmd = Cmd.ToLower();
                switch (Cmd)
                {
                    case "exit":
                    case "logout":
                        {
                            // The name is read before signing out so the farewell toast can still
                            // use it.
                            string UserName = Ctx.UserInfo.GetInfo("Name");
                            await Logout.SignOutAsync();
                            JALRATO.SystemServicesRegister.UnRegisterDBDependentServices();
                            AlertService.Toast(Voca.Translate("Goodbye {0}!!!"), UserName);
                            // Sends false on "SwitchNavigationStack" to subscribers listening for
                            // ICommandRouter senders.
                            MessagingCenter.Send<JALRATO.Interfaces.ICommandRouter, bool>(this, "SwitchNavigationStack", false);
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown because the click handler never awaits
                // this task.
                TextLogger.Log(ex);
            }
            finally
            {
                // Runs on every path, including unknown commands and failures, so the indicator
                // shown by the click handler is always cleared.
                AI.Done();
            }
        }

        private void Loggout_Clicked(object sender, EventArgs e)
        {
            if (sender is View v)
            {
                AI.Wait(Voca.Translate("Change Language"), Voca.Translate(v.AutomationId));
                Task.Delay(100);
                // The tapped view's AutomationId serves as the command name.
                this.LaunchActionAsync(v.AutomationId).TaskFireAndForget();
            }
        }

        /// <summary>
        /// Nothing on this page needs refreshing, so both router hooks complete immediately.
        /// </summary>
        Task JALRATO.Interfaces.ICommandRouter.RefreshAfterRunCmd() => Task.CompletedTask;
        Task JALRATO.Interfaces.ICommandRouter.ForceRefreshWhenActive() => Task.CompletedTask;
    }
}
