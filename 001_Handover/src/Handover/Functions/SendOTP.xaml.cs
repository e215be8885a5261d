/*
 * Page that creates an OTP_TA model as its binding context, starts that model's SendOTPAsync on a
 * button tap and then opens VerifyOTP with the same model instance. A country text box drives the
 * flag image shown beside it.
 */
using JALRATO.Helper.Extension;
using JALRATO.Services;
using JALRATO.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Handover.ViewModel;
using Csla;
using Handover.Localization;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Ioc;

namespace Handover.Functions
{
	public partial class SendOTP : ContentPage, ICommandRouter
    {
        public SendOTP()
        {
            InitializeComponent();
            // The model property below reads this value back by casting, so button handling
            // depends on this assignment.
            BindingContext = DataPortal.Create<OTP_TA>();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await this.TranslateAsync();
        }

        OTP_TA model => BindingContext as OTP_TA;

        private void Button_Clicked(object sender, EventArgs e)
        {
            try
            {

                // The send is started without awaiting, so VerifyOTP opens at once, sharing this
                // model instance.
                model.SendOTPAsync().TaskFireAndForget();
                Navigation.PushAsync(new VerifyOTP(model));
            }catch(Exception ex)
            {
                TextLogger.Log(ex);
            }
        }

        private void country_TextChanged(object sender, EventArgs e)
        {
            // The trimmed country text becomes part of the image file name, e.g. text " 44 "
            // yields flag44.png.
            flag.Source = $"https://media.example/IMAGE/flag{country.Text.Trim()}.png";
        }

        /// <summary>
        /// The ICommandRouter members do no work and return completed tasks.
        /// </summary>
        Task ICommandRouter.ForceRefreshWhenActive()
        {
            return Task.CompletedTask;
        }

        Task ICommandRouter.LaunchActionAsync(string Cmd)
        {
            return Task.CompletedTask;
        }

        Task ICommandRouter.RefreshAfterRunCmd()
        {
            return Task.CompletedTask;
        }
    }
}
