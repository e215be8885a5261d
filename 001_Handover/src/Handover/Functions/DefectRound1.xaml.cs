/*
 * A Xamarin.Forms page that turns button taps into commands named by each button's AutomationId.
 * The only command it handles is "back", which broadcasts a "ClosePageAsync" message carrying this
 * page's Id.
 */
using System;
using System.Threading.Tasks;
using JALRATO.CORE.Cache;
using JALRATO.CORE.UsrMan;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Handover.Functions
{
    public partial class DefectRound1 : ContentPage, ICommandRouter
    {
        public DefectRound1()
        {
            InitializeComponent();
        }
        #region "Command" event 
        void Button_Clicked(object sender, System.EventArgs e)
        {
            // Senders that are not a View are ignored, and the returned task is not awaited.
            View view = sender as View;
            if (view != null)
                LaunchActionAsync(view.AutomationId).TaskFireAndForget();
        }
        public Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lowercasing makes "Back" and "BACK" match. A null AutomationId throws here, and
                // the error is shown instead of propagated.
                Cmd = Cmd.ToLower();
                switch (Cmd)
                {
                    case "back":
                        {
                            MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", this.Id.ToString());
                            break;
                        }
                }

            }
            catch (Exception ex)
            {
                ex.ShowError();

            }
            // All the work runs synchronously, so callers get an already completed task.
            return Task.CompletedTask;
        }
        /// <summary>
        /// Both refresh hooks do nothing.
        /// </summary>
        Task ICommandRouter.RefreshAfterRunCmd()
        {
            return Task.CompletedTask;
        }
        Task ICommandRouter.ForceRefreshWhenActive()
        {
            return Task.CompletedTask;
        }
        #endregion
    }
}
