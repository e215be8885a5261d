/*
 * Lets a user request a password reset by email from a Xamarin.Forms page. Each button click
 * passes its command name to RouteCommandAsync, which either returns to the SignIn page or checks
 * the typed address and sends it, with a derived security code, to ResetPasswordService through
 * JALRATODataPortal. The ChangePassword object created as the binding context supplies the wait
 * indicator shown around that call. Errors go to AlertService, and the indicator is always ended
 * in a finally block.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using Csla;
using Handover.Functions;
using Handover.Localization;
using JALRATO.API;
using JALRATO.Cloud.Members;
using JALRATO.Helper.Extension;
using JALRATO.Services.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Handover.Admin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPw : ContentPage
    {
        public ResetPw()
        {
            InitializeComponent();
            this.BindingContext = DataPortal.Create<ChangePassword>();
        }
        /// <summary>
        /// Yields null if the BindingContext is replaced with an object that is not a
        /// ChangePassword.
        /// </summary>
        ChangePassword model => this.BindingContext as ChangePassword;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await this.TranslateAsync();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (sender is Button b)
            {
                await RouteCommandAsync(b.CommandParameter.DNz(b.AutomationId));
            }
        }
        private async Task RouteCommandAsync(string Cmd)
        {
            try
            {
                // Any other command name falls through and does nothing.
                switch (Cmd)
                {
                    case "Back":
                        Application.Current.MainPage = new SignIn();
                        break;
                    case "SubmitEmail":
                        var op = new System.Collections.Generic.Dictionary<string, string>();
                        // The address is lowercased and trimmed before validation, so the same
                        // form is sent as userid and used for the security code.
                        var userid = Email.Text.Nz().ToLower().Trim();
                        if (!string.IsNullOrEmpty(userid) && IsValidEmail(userid))
                        {
                            op.Add("userid", userid);
                            op.Add("securitycode", userid.CRCToBase36());
                            this.model.AI.Wait(JALRATO.Helper.Voca.Translate("Request to change password", "en", ""), "...");
                            var rs = await JALRATODataPortal.RunAsync("ResetPasswordService", op);
                            this.model.AI.Done();
                            // A value starting with "100" is treated as success; any other value
                            // is shown as a toast.
                            if (rs != null && rs.Data != null && rs.Data.TryGetValue("value", out object v))
                            {
                                if (v.DNz("").StartsWith("100"))
                                {
                                    await JALRATO.Services.UI.ConfirmService.ConfirmAsync(JALRATO.Helper.Voca.Translate("Request to reset password has been sent", "en", ""));
                                }
                                else
                                {
                                    AlertService.Toast(v.DNz(""));
                                }
                            }

                            // The page returns to SignIn after any completed request, whatever the
                            // service answered.
                            Application.Current.MainPage = new SignIn();
                            // Leaving here skips the invalid-email toast below.
                            break;
                        }
                        AlertService.Toast(JALRATO.Helper.Voca.Translate("Please enter a valid email", "en", ""));
                        break;
                }
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
            finally
            {
                // Ends the indicator even when the service call throws.
                this.model.AI.Done();
            }
        }
        /// <summary>
        /// The MailAddress constructor throws on a malformed address, and any exception here is
        /// reported as invalid.
        /// </summary>
        private static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
