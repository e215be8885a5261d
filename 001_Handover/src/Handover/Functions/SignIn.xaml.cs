/*
 * A Xamarin.Forms sign-in page whose binding context is a view model created through the CSLA data
 * portal. When the page appears, it loads that model, translates the page and highlights the
 * button for the current UI language. Each button's AutomationId is the command name passed to
 * LaunchActionAsync. The commands sign in, open the reset-password page, or switch between
 * Vietnamese and English and save that choice under the "language" key. Exceptions are shown
 * through AlertService rather than rethrown.
 */
using System;
using JALRATO.ViewModel;
using Csla;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Globalization;
using System.Threading;
using JALRATO.Functions;
using Handover.Admin;
using Handover.Localization;
using JALRATO.Helper.Extension;
using JALRATO.Services.UI;

namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignIn : ContentPage, JALRATO.Interfaces.ICommandRouter
    {
        public SignIn()
        {
            InitializeComponent();
            // GetModel and LoadDataAsync cast this context, so it must stay a
            // JALRATO.ViewModel.SignIn that also implements IViewModel.
            BindingContext = DataPortal.Create<JALRATO.ViewModel.SignIn>();
        }

        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                await LoadDataAsync();
                // Translation runs after loading, so it acts on the page once the model's data is
                // in place.
                await this.TranslateAsync();
                string language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                // The two-letter culture name and "en" go through Str.Nz, and the result picks
                // which language button is highlighted.
                SetActiveLanguage(JALRATO.Helper.Extension.Str.Nz(language, "en"));

            }
            catch (Exception e)
            {
                AlertService.ShowError(e);
            }
            finally
            {
                // The finally block calls Done whether loading succeeded or failed. The null check
                // skips the call when the context is not the expected view model.
                if (GetModel() != null) GetModel().AI.Done();
            }
        }
        JALRATO.ViewModel.SignIn GetModel()
        {
            return BindingContext as JALRATO.ViewModel.SignIn;
        }
        async Task LoadDataAsync()
        {
            // If the context is not an IViewModel, the cast gives null and the call throws, which
            // OnAppearing's catch then reports.
            await(this.BindingContext as JALRATO.ViewModel.IViewModel).LoadAsync();

        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var requestButton = sender as Button;
            // Senders that are not Buttons are ignored.
            if (requestButton != null)
                LaunchActionAsync(requestButton.AutomationId).TaskFireAndAlertIfError();
        }
        public async Task LaunchActionAsync(String Cmd)
        {
            try
            {
                switch (Cmd)
                {
                    case "SignIn":
                        {
                            await GetModel()?.DoLoginAsync();
                            // Only an authenticated user after login triggers the
                            // "SwitchNavigationStack" message with true, so a failed login leaves
                            // the user on this page.
                            if (ApplicationContext.User.Identity.IsAuthenticated)
                                MessagingCenter.Send<JALRATO.Interfaces.ICommandRouter, bool>(this, "SwitchNavigationStack", true);
                            break;

                        }
                    case "ResetPassword":
                        {
                            // This replaces the whole MainPage instead of pushing a page onto a
                            // navigation stack.
                            Application.Current.MainPage = new ResetPw();
                            break;
                        }
                    case "Vietnamese":
                        {
                            // Both the thread default and the current thread are set, so this
                            // thread and threads created later resolve the same culture before the
                            // page is translated.
                            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("vi");
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("vi");
                            await this.TranslateAsync();
                            await JALRATO.Services.Storage.UserRepositoryService.SaveToRepositoryAsync("language", "vi");
                            SetActiveLanguage("vi");
                            break;
                        }
                    case "English":
                        {
                            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en");
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                            await this.TranslateAsync();
                            await JALRATO.Services.Storage.UserRepositoryService.SaveToRepositoryAsync("language", "en");
                            SetActiveLanguage("en");
                            break;
                        }
                    // Unknown commands do nothing.
                    default:
                        break;
                }

            }
            catch (Exception e)
            {
                AlertService.ShowError(e);
            }

        }
        /// <summary>
        /// The comparison is case-insensitive, so "VI" gives the Vietnamese button teal #00afbc and
        /// the English button grey #969FAA. A code such as "fr" greys both buttons, and all other
        /// buttons keep their colour.
        /// </summary>
        private void SetActiveLanguage(string pLanguageCode)
        {
            var listbtn = this.GetChildrenItems<Button>();
            var deactiveColor = JALRATO.Helper.Transform.ColorConverter.String2Color("#969FAA");
            var activeColor = JALRATO.Helper.Transform.ColorConverter.String2Color("#00afbc");
            foreach (var button in listbtn)
            {
                if (button.AutomationId == "English")
                {
                    if (pLanguageCode.ToLower() == "en")
                    {
                        button.TextColor = activeColor;

                    }
                    else
                    {
                        button.TextColor = deactiveColor;
                    }
                }
                else if (button.AutomationId == "Vietnamese")
                {
                    if (pLanguageCode.ToLower() == "vi")
                    {
                        button.TextColor = activeColor;
                    }
                    else
                    {
                        button.TextColor = deactiveColor;
                    }
                }
            }
        }

        /// <summary>
        /// Both router hooks finish at once because this page has nothing to refresh.
        /// </summary>
        Task JALRATO.Interfaces.ICommandRouter.RefreshAfterRunCmd()
        {
            return Task.CompletedTask;
        }

        Task JALRATO.Interfaces.ICommandRouter.ForceRefreshWhenActive()
        {
            return Task.CompletedTask;
        }
    }
}
