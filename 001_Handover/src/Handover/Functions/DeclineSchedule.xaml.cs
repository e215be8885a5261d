/*
 * Shows the employee record named by the "PersonInCharge" value of its command argument, loaded
 * and bound each time the page appears. Button taps are routed by the tapped view's AutomationId,
 * and "back" asks subscribers via MessagingCenter to close this page by its Id.
 */
using JALRATO;
using JALRATO.BO.HR;
using JALRATO.CORE.Services;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Handover.Functions
{
    public partial class DeclineSchedule : ContentPage, ICommandRouter
    {
        private CmdArg _arg;

        public DeclineSchedule(CmdArg arg)
        {
            InitializeComponent();
            // A null argument becomes an empty CmdArg so later GetValueByKey calls need no null
            // check.
            _arg = arg ?? new CmdArg("");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A missing key makes the lookup use an empty string.
            var m = await EMPInfoList.GetEMPInfoAsync(_arg.GetValueByKey("PersonInCharge", ""), true);
            BindingContext = m;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            if (sender is View btn)
                LaunchActionAsync(btn.AutomationId).TaskFireAndForget();
        }

        public Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lowercasing lets "Back" or "BACK" match; a null AutomationId throws here and is
                // reported by ShowError.
                Cmd = Cmd.ToLower();
                if (Cmd == "back")
                {
                    // The sender is cast to ICommandRouter so subscribers registered for that
                    // interface type receive the message.
                    MessagingCenter.Send(this as ICommandRouter, "ClosePageAsync", this.Id.ToString());
                }
            }
            catch (Exception xe)
            {
                AlertService.ShowError(xe);
            }
            return Task.CompletedTask;
        }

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
