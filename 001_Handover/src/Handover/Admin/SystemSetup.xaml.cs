/*
 * Admin page that binds to a new LocalDBVM and reloads it whenever it appears. Button clicks are
 * sent through the page's own ICommandRouter, which creates the local database, opens the commands
 * view or navigates back.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JALRATO;
using JALRATO.Helper.Extension;
using JALRATO.CORE;
using JALRATO.ViewModel;

using Handover.Model;
using JALRATO.Interfaces;

namespace Handover.Admin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemSetup : ContentPage, ICommandRouter, IHasActivityIndicator
    {
        public SystemSetup()
        {
            InitializeComponent();
            this.BindingContext = LocalDBVM.NewLocalDBVM();
        }

        LocalDBVM model
        {
            // Yields null if the BindingContext is replaced by anything other than a LocalDBVM.
            get { return this.BindingContext as LocalDBVM; }
        }

        ActivityIndicatorModel IHasActivityIndicator.AI => model.AI;

        void Button_Clicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;

            if (btn != null)
            {
                ((ICommandRouter)this).LaunchActionAsync(btn.CommandParameter.DNz(btn.AutomationId));
            }

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ((IViewModel)model).SetParamaters(null);

            await ((IViewModel)model).LoadAsync();
        }

        Task ICommandRouter.ForceRefreshWhenActive() => Task.CompletedTask;

        async Task ICommandRouter.LaunchActionAsync(string pAction)
        {
            if (pAction == "SetupLocalDB" || pAction == "CreateLocalDB")
            {
                await model.CreateLocalDBAsync();
            }

            if (pAction == "Commands")
            {
                // Asks listeners to close this page, identified by its Id, before starting the
                // commands view without awaiting it.
                MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", this.Id.ToString());
                JALRATO.Services.UI.RunURLService.RunAsync(new CmdArg("JALRATO.Views.Commands")).TaskFireAndForget();
            }
            else
            if (pAction == "Back")
            {
                await this.Navigation.PopAsync();

            }
        }

        /// <summary>
        /// Nothing to refresh after a command, so this returns an already completed task.
        /// </summary>
        Task ICommandRouter.RefreshAfterRunCmd() => Task.CompletedTask;
    }
}
