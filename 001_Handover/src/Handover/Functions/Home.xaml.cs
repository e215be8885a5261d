/*
 * Home page code-behind that binds to the shared home view model, loads it and translates the UI
 * on each appearance, and titles the page with the current entity code. The busy indicator is
 * exposed through the page interfaces and driven by the model's AI object. Tapping a view forwards
 * its AutomationId as a command to LaunchActionAsync, which signs the user out for exit or logout.
 */
using Handover.Localization;
using JALRATO;
using static JALRATO.Ctx;
using JALRATO.Helper;
using JALRATO.Helper.DataExchange;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Security;
using JALRATO.Services;
using JALRATO.Services.UI;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage, IPageView, ICommandRouter, IHasActivityIndicator
    {
        public Home()
        {
            InitializeComponent();
            BindingContext = Model.HomeVM.GetHomeVM();
            // This must follow the BindingContext assignment, because model reads BindingContext
            // and would be null before it.
            AIViewer.BindingContext = model.AI;
        }
        Model.HomeVM model => BindingContext as Model.HomeVM;
        /// <summary>
        /// async void: nothing awaits this, so failures are caught here and shown as alerts.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                await ((JALRATO.ViewModel.IViewModel)model).LoadAsync();
                TranslateUIExtensions.TranslateAsync(this).TaskFireAndForget();
                Title = Voca.Translate("HomePage") + "(" + EntityInfo.CurrentBECode + ")";
            }
            catch (Exception ex) { AlertService.ShowError(ex); }
        }
        string IPageView.PageId => this.Id.ToString();
        string IPageView.Title { get => Voca.Translate("Home"); set { } }

        #region Activity Indicator Section
        JALRATO.CORE.ActivityIndicatorModel IHasActivityIndicator.AI => model.AI;
        void IPageView.ShowWaiting(string pText, string pDetail) => model.AI.Wait(pText, pDetail);
        void IPageView.WaitingDone() => model.AI.Done();
        #endregion


        #region Command Set
        public async Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lower-casing makes matching case-insensitive, so "Logout" hits the logout case.
                // Unknown commands do nothing but still reach the finally.
                Cmd = Cmd.ToLower();
                switch (Cmd)
                {
                    case "exit":
                    case "logout":
                        // The name is read before sign-out so the farewell toast can still include
                        // it.
                        string UserName = UserInfo.GetInfo("Name");
                        await Logout.SignOutAsync();
                        SystemServicesRegister.UnRegisterDBDependentServices();
                        AlertService.Toast(Voca.Translate("Goodbye {0}!!!"), UserName);
                        // Sends false on SwitchNavigationStack from this router for subscribers to
                        // switch navigation.
                        MessagingCenter.Send<ICommandRouter, bool>(this, "SwitchNavigationStack", false);
                        break;
                }
            }
            catch (Exception ex) { TextLogger.Log(ex); }
            finally { model.AI.Done(); }
        }
        private void Loggout_Clicked(object sender, EventArgs e)
        {
            if (sender is View v)
            {
                model.AI.Wait(Voca.Translate("Change Language"), Voca.Translate(v.AutomationId));
                Task.Delay(100);
                LaunchActionAsync(v.AutomationId).TaskFireAndForget();
            }
        }
        /// <summary>
        /// This page has nothing to refresh after a command, so it completes at once.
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
