/*
 * Buttons on this page route commands by their AutomationId, and only "back" acts, by sending a
 * ClosePageAsync message that carries this page's Id.
 */
using JALRATO.BO.CRM;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoneRound1 : ContentPage, ICommandRouter
    {
        public DoneRound1()
        {
            InitializeComponent();
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            if (sender is View view)
            {
                var automationId = view.AutomationId;
                // The handler returns void and cannot await, so the task goes to
                // TaskFireAndForget.
                LaunchActionAsync(automationId).TaskFireAndForget();
            }

        }
        public Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lower-casing makes the match ignore case, so "Back" also matches; a null Cmd
                // throws here and the catch reports it.
                Cmd = Cmd.ToLower();
                if (Cmd == "back")
                    MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", this.Id.ToString());
            }
            catch (Exception exp)
            {
                exp.ShowError();
            }

            // All the work above is synchronous, so the task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Both refresh hooks do nothing and finish at once.
        /// </summary>
        Task ICommandRouter.RefreshAfterRunCmd()
        {
            return Task.CompletedTask;
        }

        Task ICommandRouter.ForceRefreshWhenActive()
        {
            return Task.CompletedTask;
        }
    }
}
