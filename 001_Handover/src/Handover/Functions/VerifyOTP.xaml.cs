/*
 * Lets the user enter an OTP code and either verify it or ask for it to be resent, with an OTP_TA
 * model as the page's binding context. Typing and button taps both go through LaunchActionAsync,
 * which picks the action by command name. On a correct code the page removes itself and sends
 * messages telling listeners to close pages and switch navigation stack. The model's AI indicator
 * is cleared when every command ends.
 */
using System;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using Csla;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Handover.ViewModel;
using Syncfusion.Licensing;
using JALRATO.Helper;
using JALRATO.Views;

namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyOTP : ContentPage, ICommandRouter
    {
        public VerifyOTP(OTP_TA pOTP)
        {
            InitializeComponent();

            // With no model passed in, a new one is created through the CSLA data portal so the
            // page still has something to bind.
            if (pOTP == null)
                pOTP = DataPortal.Create<OTP_TA>();

            BindingContext = pOTP;
        }

        #region Properties

        private OTP_TA model => this.BindingContext as OTP_TA;

        #endregion Properties

        #region VIew Events

        private async void OTPEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Verification starts once the trimmed text reaches four characters; for example "12
            // 34" trims to 5 and triggers, but the untrimmed text is what gets stored.
            if (e.NewTextValue.Trim().Length >= 4)
            {
                model.OtpCode = e.NewTextValue;
                await LaunchActionAsync("verify");
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The button's AutomationId is the command name, such as "resend"; the task is not
            // awaited.
            if (sender is View v)
                LaunchActionAsync(v.AutomationId).TaskFireAndForget();
        }

        #endregion VIew Events

        #region Methods

        #region ICommandRouter
        System.Threading.Tasks.Task ICommandRouter.ForceRefreshWhenActive()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public async Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lowercasing lets "Verify" match; unknown commands do nothing.
                Cmd = Cmd.ToLower();

                switch (Cmd)
                {
                    case "verify"://xác thực OTP
                        if (await this.model.IsOTPCorrectAsync())
                        {
                            await Navigation.PopAsync();
                            // The page's Id lets receivers tell which page asked to close.
                            MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", this.Id.ToString());
                            MessagingCenter.Send<ICommandRouter, bool>(this, "SwitchNavigationStack", true);
                        }
                        else
                            AlertService.Toast("OTP Code is not correct");
                        break;

                    case "resend"://Gửi mã OTP
                        if (this.model.IsTelephoneValid())
                        {
                            this.model.AI.Wait(ResStrConst.SendingItem("OTP"), this.model.PhoneNo);
                            await this.model.SendOTPAsync();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
            finally
            {
                // Done runs on every path, including errors and verify, which never called Wait.
                this.model.AI.Done();
            }
        }
        System.Threading.Tasks.Task ICommandRouter.RefreshAfterRunCmd()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        #endregion ICommandRouter

        #endregion Methods
    }
}
