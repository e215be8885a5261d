/*
 * Shows the employee record named by the "PersonInCharge" argument, reloading it each time the
 * page appears. Buttons pass their AutomationId to LaunchActionAsync as the command name; only
 * "back" acts.
 */
using System;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using Xamarin.Forms;

namespace Handover.Functions
{
    public partial class ConfirmSchedule : ContentPage, ICommandRouter
    {
        CmdArg _arg;
        public ConfirmSchedule(CmdArg arg)
        {
            InitializeComponent();
            // A null argument becomes an empty CmdArg, so the lookup in OnAppearing still has an
            // object to query.
            _arg = arg ?? new CmdArg("");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
#pragma warning disable CS0618 // 類型或成員已經淘汰
            // If the key is absent, an empty string is passed as the lookup value.
            var vPersonInCharge = await JALRATO.BO.HR.EMPInfoList.GetEMPInfoAsync(_arg.GetValueByKey("PersonInCharge", ""), true);
#pragma warning restore CS0618 // 類型或成員已經淘汰
            BindingContext = vPersonInCharge;
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            var v = sender as View;
            if (v!=null)
            {
                // The task is not awaited, so the click handler returns at once.
                TasksExtensions.TaskFireAndForget(LaunchActionAsync(v.AutomationId));
            }
        }

        public Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lowercasing lets "Back" or "BACK" match; a null AutomationId throws here, and
                // the error is shown.
                Cmd = Cmd.ToLower();

                if (Cmd == "back")
                {
                     // Subscribers receive this page's Id as text and do the closing.
                     MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync",Id.ToString());
                }
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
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
