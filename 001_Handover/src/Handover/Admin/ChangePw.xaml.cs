/*
 * Changes a password: the page binds to a ChangePassword object created through the CSLA data
 * portal, translates itself when shown, and routes button clicks by command name. A click passes
 * Str.DNz of the button's CommandParameter and AutomationId to LaunchActionAsync. That method
 * either closes the page at once, or validates and saves the model before closing. Errors are
 * reported through AlertService.
 */
using Csla;
using Handover.Localization;
using JALRATO.Cloud.Members;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Application;

namespace Handover.Admin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePw : ContentPage, ICommandRouter
    {
        public ChangePw()
        {
            InitializeComponent();
            // model reads this back by casting, so it becomes null if BindingContext is later set
            // to another type.
            BindingContext = DataPortal.Create<ChangePassword>();
        }

        private ChangePassword model => BindingContext as ChangePassword;

        protected override async void OnAppearing()
        {
            try
            {
                await this.TranslateAsync();
            }
            catch (Exception Err)
            {
                AlertService.ShowError(Err);
            }
            finally
            {
                // Running base.OnAppearing in finally means it is called even when translation
                // throws.
                base.OnAppearing();
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if (sender is Button B){
                await LaunchActionAsync(Str.DNz(B.CommandParameter, B.AutomationId));
            }
            else if (sender is ImageButton I)
            {
                await LaunchActionAsync(Str.DNz(I.CommandParameter, I.AutomationId));
            }
        }

        Task ICommandRouter.RefreshAfterRunCmd()
        {
            return Task.CompletedTask;
        }
        Task ICommandRouter.ForceRefreshWhenActive()
        {
            return Task.CompletedTask;
        }
        public async Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lower-casing makes command names case-insensitive; a null Cmd throws here and is
                // reported by the catch.
                Cmd = Cmd.ToLower();
                switch (Cmd)
                {
                    case "back":
                        {
                            MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", this.Id.ToString());
                            break;
                        }
                    case "changepassword":
                        {
                            // Invalid input shows the broken rules as a toast and skips saving,
                            // leaving the page open.
                            if (!model.IsValid)
                            {
                                AlertService.Toast(model.GetBrokenRules().ToString());
                                break;
                            }
                            model.AI.Wait(Voca.Translate("Changing password", "en") , "...");
                            await model.SaveBOAsync();
                            // The close message is sent only after SaveBOAsync completes; a failed
                            // save throws into the catch, so the page stays open.
                            MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", this.Id.ToString());
                            break;
                        }
            }
            
            } catch (Exception Err)
            {
                AlertService.ShowError(Err);
            }
            finally
            {
                // Done runs on every path, including back and invalid input, where Wait was never
                // called.
                model.AI.Done();
            }
        }

    }
}
