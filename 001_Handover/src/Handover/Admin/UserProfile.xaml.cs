/*
 * Code-behind for a Xamarin.Forms page that shows and edits the signed-in user's profile. When the
 * page appears with no binding context, it creates the view model through the CSLA data portal and
 * loads the profile. On every appearance it translates the page and highlights the button for the
 * current UI language. When the page disappears, a save of the profile is started without waiting
 * for it. Button taps and entry-cell taps pass the control's AutomationId to LaunchActionAsync,
 * which routes it as a command: back, change password, switch language or log out.
 */
using Csla;
using Handover.Helpers;
using Handover.Localization;
using JALRATO.Bo.Common.UserManagement;
using static JALRATO.Ctx;
using JALRATO.Frm;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Security;
using JALRATO.Services;
using JALRATO.Services.Storage;
using JALRATO.Services.UI;
using JALRATO.UI.Themes;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Handover.Admin
{
    public partial class UserProfile : ContentPage, ICommandRouter
    {
        public UserProfile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts BindingContext with as, so this is null until OnAppearing assigns a context;
        /// OnDisappearing and LaunchActionAsync use it without a null check and rely on that having
        /// happened.
        /// </summary>
        private Handover.ViewModel.UserProfile model { get { return base.BindingContext as Handover.ViewModel.UserProfile; } }

        protected override async void OnAppearing()
        {
            try
            {
                // Creation and loading happen once per page instance; later appearances keep the
                // loaded model and only retranslate and re-highlight.
                if (BindingContext == null)
                {
                    BindingContext = DataPortal.Create<Handover.ViewModel.UserProfile>();
                    model.AI.Wait(ResStrConst.LoadingItem("User Profile"), "...");
                    await model.GetUserProfileAsync();
                }

                await this.TranslateAsync();

                // The two-letter code, such as "vi" for a Vietnamese culture, decides which
                // language button SetActiveLanguage highlights.
                var lang = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                SetActiveLanguage(lang.Nz("en"));
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
            finally
            {
                // Runs in finally, so the base call still happens after a failed load has shown
                // its error.
                base.OnAppearing();
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // The save is started but not awaited, so the page finishes disappearing while it
                // runs; failures after its first await cannot reach this catch.
                model.SaveUserProfileAsync().TaskFireAndAlertIfError();
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
            finally
            {
                base.OnDisappearing();
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var view = sender as View;

            if (view != null)
            {
                // The button's AutomationId serves both as the translated text for AI.Wait and as
                // the command name.
                model.AI.Wait("Change Language".Translate(), view.AutomationId.Translate());
                Task.Delay(100);
                LaunchActionAsync(view.AutomationId).TaskFireAndForget();
            }
        }

        private void EntryCell_Tapped(object sender, EventArgs e)
        {
            var view = sender as EntryCell;

            // Cells without an AutomationId are ignored; Button_Clicked makes no such check.
            if (view != null && !string.IsNullOrEmpty(view.AutomationId))
            {
                LaunchActionAsync(view.AutomationId).TaskFireAndForget();
            }
        }

        public async Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lowercasing lets AutomationIds like "Vietnamese" and "English" match the cases.
                // An unknown command matches none and only reaches the finally block.
                Cmd = Cmd.ToLower();
                switch (Cmd)
                {
                    case "back":
                        MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", this.Id.ToString());
                        break;

                    case "changepassword":
                        await (Application.Current as IMainApp).OpenPageAsync(new ChangePw());
                        break;

                    case "vietnamese":
                        {
                            // The profile is saved with the upper-case code first. Both the
                            // default UI culture for new threads and the current thread's culture
                            // are set before TranslateAsync, so the retranslation uses the new
                            // language. The lower-case code is stored under "language".
                            model.Language = "VI";
                            await model.SaveUserProfileAsync();
                            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("vi");
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("vi");
                            await this.TranslateAsync();
                            await UserRepositoryService.SaveToRepositoryAsync("language", "vi");
                            SetActiveLanguage("vi");
                        }
                        break;

                    case "english":
                        {
                            model.Language = "EN";
                            await model.SaveUserProfileAsync();
                            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en");
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                            await this.TranslateAsync();
                            await UserRepositoryService.SaveToRepositoryAsync("language", "en");

                            SetActiveLanguage("en");
                        }
                        break;

                    case "logout":
                        {
                            // The name is read before SignOutAsync and used afterwards for the
                            // farewell toast.
                            string UserName = UserInfo.GetInfo("Name");
                            await Logout.SignOutAsync();

                            JALRATO.SystemServicesRegister.UnRegisterDBDependentServices();

                            AlertService.Toast("Goodbye {0}!!!".Translate(), UserName);
                            MessagingCenter.Send<ICommandRouter, bool>(this, "SwitchNavigationStack", false);
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions here are only logged, not shown to the user as OnAppearing's are.
                TextLogger.Log(ex);
            }
            finally
            {
                // AI.Done runs for every command, including ones started from EntryCell_Tapped
                // without a preceding Wait.
                model.AI.Done();
            }
        }

        /// <summary>
        /// The comparison lowercases its argument, so "VI" and "vi" behave alike. For "vi", the
        /// Vietnamese button gets "SButton" and the English button gets "EditorDisableTextColor".
        /// Any other code, such as "fr", leaves both with the disabled colour.
        /// </summary>
        private void SetActiveLanguage(string pLanguageCode)
        {
            var items = this.GetChildrenItems<Button>();

            foreach (var btn in items)
            {
                if (btn.AutomationId == "English")
                {
                    if (pLanguageCode.ToLower() == "en")
                        btn.BackgroundColor = Theme.GetColor("SButton");
                    else
                        btn.BackgroundColor = Theme.GetColor("EditorDisableTextColor");
                }
                else if (btn.AutomationId == "Vietnamese")
                {
                    if (pLanguageCode.ToLower() == "vi")
                        btn.BackgroundColor = Theme.GetColor("SButton");
                    else
                        btn.BackgroundColor = Theme.GetColor("EditorDisableTextColor");
                }
            }
        }

        /// <summary>
        /// Both ICommandRouter hooks do nothing and return already-completed tasks.
        /// </summary>
        Task ICommandRouter.RefreshAfterRunCmd() => Task.CompletedTask;

        Task ICommandRouter.ForceRefreshWhenActive() => Task.CompletedTask;
    }
}
