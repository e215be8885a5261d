/*
 * Shows a list of offline handover items held by a view model and routes string commands from
 * buttons to page actions. List taps, swipe starts and button clicks each store the touched item
 * in _current, which the BuyerInfo and SubmitHandover commands later read. A button click takes
 * its command from CommandParameter and AutomationId via Str.DNz, fills any boxed variables from
 * the current item's properties, then hands it to LaunchActionAsync. Submitting and refreshing
 * both end by reloading the view model.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JALRATO;
using JALRATO.ViewModel;
using JALRATO.Services.UI;
using static JALRATO.BO.RE.HandOverStatus;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Interfaces;
using Syncfusion.ListView.XForms;

namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineHOs : ContentPage, ICommandRouter, IHasActivityIndicator
    {
        private Handover.Model.OfflineHOsVM model => BindingContext as Handover.Model.OfflineHOsVM;
        private UnitHandOver _current = null;
        private bool _refresh = false;

        public OfflineHOs()
        {
            InitializeComponent();
            // The view model must be set before ItemsSource, because the model property reads
            // BindingContext and would be null otherwise.
            BindingContext = Handover.Model.OfflineHOsVM.NewVM();
            this.AList.ItemTapped += AList_ItemTapped;
            this.AList.SwipeStarted += AList_SwipeStarted;
            this.AList.ItemsSource = model.Items;
        }

        JALRATO.CORE.ActivityIndicatorModel IHasActivityIndicator.AI => model.AI;

        protected override async void OnAppearing()
        {
            try
            {
                // Swiping is only switched on when the app is not offline, and nothing on this
                // page switches it back off.
                if (!JALRATO.Ctx.AppConfig.IsOffline) { this.AList.AllowSwiping = true; }
                await (model as IViewModel).LoadAsync();
            }
            catch (Exception e)
            {
                // Load failures become a toast, so the exception does not escape this async void
                // override.
                AlertService.Toast(e.Message);
            }
        }

        async Task ICommandRouter.LaunchActionAsync(string CmdUrl)
        {
            try
            {
                CmdArg Arg = new CmdArg(CmdUrl);
                // Only the first shortcut segment picks the action, and unknown names do nothing.
                switch (Arg.GetShortCutSegment(0))
                {
                    case "Refresh":
                        await (this as ICommandRouter).RefreshAfterRunCmd();
                        break;
                    case "SubmitHandover":
                        await SubmitHandoverAsync();
                        break;
                    case "BuyerInfo":
                        // This needs _current to have been set by an earlier tap, swipe or button
                        // click on a row.
                        await RunURLService.RunAsync(new CmdArg("Handover.Functions.BuyerInfo?Client=" + this._current.Client));
                        break;
                    case "Back":
                        // The close request is sent as a message carrying this page's Id.
                        MessagingCenter.Send(this as ICommandRouter, "ClosePageAsync", this.Id.ToString());
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
        }

        async Task ICommandRouter.RefreshAfterRunCmd()
        {
            try
            {
                await (this.model as IViewModel).LoadAsync();
            }
            catch (Exception e)
            {
                AlertService.Toast(e.Message);
            }
        }

        Task ICommandRouter.ForceRefreshWhenActive()
        {
            this._refresh = true;
            return Task.CompletedTask;
        }

        #region Private Method
        private async Task SubmitHandoverAsync()
        {
            // The open swipe row is closed before the item is submitted.
            this.AList.ResetSwipe();
            // With no selected item nothing is submitted, but the list is still reloaded.
            if (this._current != null) { await this._current.SubmitOfflineDataAsync(); }
            await (this as ICommandRouter).RefreshAfterRunCmd();
        }

        #endregion

        #region Events
        private void AList_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            this._current = e.ItemData as UnitHandOver;
        }

        private void AList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            this._current = e.ItemData as UnitHandOver;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            string CmdUrl = "";
            if (sender is Button btn)
            {
                CmdUrl = Str.DNz(btn.CommandParameter, btn.AutomationId);
            }
            else if (sender is ImageButton Ibtn)
            {
                CmdUrl = Str.DNz(Ibtn.CommandParameter, Ibtn.AutomationId);
            }
            // Obtain data item
            if (sender is View View)
            {
                // Inside a row template the button's BindingContext is that row's item, so this
                // runs before the variable filling below, which reads _current.
                if (View.BindingContext is UnitHandOver Item) { this._current = Item; }
            }
            // Send Command to control
            if (!string.IsNullOrEmpty(CmdUrl))
            {
                if(CmdUrl.GetBoxedVariables().Count > 0)
                {
                    // For example, a command holding a boxed Client variable gets the current
                    // item's Client value put in its place.
                    CmdUrl = CmdUrl.DecorateWithDictionary(this._current.Obj2Dictionary());
                }
                await (this as ICommandRouter).LaunchActionAsync(CmdUrl);
            }
        }
        #endregion

    }
}
