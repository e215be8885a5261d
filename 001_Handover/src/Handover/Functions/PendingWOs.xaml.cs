/*
 * A Xamarin.Forms page that lists pending work-order groups from its view model, lets the user
 * filter them by typed text, and opens a report or a defect checklist when a row is tapped. On
 * appearing, it reloads the view model with the dictionary from its CmdArg and binds the list to
 * HOCheckItems. The command-router methods reload the same way. Search input is debounced through
 * a shared CancellationTokenSource, so only a keystroke followed by 500 ms of quiet applies the
 * filter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Threading;
using System.Threading.Tasks;

using JALRATO;
using JALRATO.Helper.Transform;
using JALRATO.Helper.Extension;
using JALRATO.Helper.SQLite;
using JALRATO.BO.CRM;
using JALRATO.Cache;
using JALRATO.Cloud;
using JALRATO.CORE;
using JALRATO.CORE.COM;

using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.Services.Attachment;
using JALRATO.Services.ImageHandler;
using JALRATO.Services.Apps;

using JALRATO.Interfaces;
using JALRATO.BO.RE;
using JALRATO.CORE.UsrMan;
using Handover.Localization;
using Handover.BO;
using Handover.BO.ICVChecklist;
using Handover.ViewModel;

namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendingWOs : ContentPage, ICommandRouter, IHasActivityIndicator
    {
        /// <summary>
        /// Both constructors fall back to an empty CmdArg, so every reload can call GetDictionary
        /// on it.
        /// </summary>
        CmdArg _arg;
        String _searchingText;
        /// <summary>
        /// Holds the token of the pending debounce delay; each keystroke swaps in a new source and
        /// cancels the old one.
        /// </summary>
        CancellationTokenSource cts = new CancellationTokenSource();

        public PendingWOs()
        {
            this.BindingContext = new PendingWOsVM();
            InitializeComponent();
            SearchTextBox.TextChanged += Search_TextChanged;
            // In this constructor _arg is still unset here, so it is always given an empty CmdArg.
            if (_arg == null) _arg = new CmdArg("");
        }

        public PendingWOs(CmdArg arg)
        {
            this.BindingContext = new PendingWOsVM();
            InitializeComponent();
            SearchTextBox.TextChanged += Search_TextChanged;
            _arg = arg;
            if (_arg == null) _arg = new CmdArg("");
        }
        private PendingWOsVM GetVM() { return this.BindingContext as PendingWOsVM; }
        ActivityIndicatorModel IHasActivityIndicator.AI { get { return GetVM().AI; } }

        // =================================================================
        protected async override void OnAppearing()
        {
            try
            {
                // Translation is not awaited, so the data reload starts at once.
                this.TranslateAsync().TaskFireAndForget();
                await GetVM()?.ReloadDataAsync(_arg.GetDictionary());
                // Items are bound only after the reload finishes; any exception from either step
                // is shown as an error alert.
                ListView.ItemsSource = GetVM().HOCheckItems;
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // ImageButton and Button are tested before the general View case because both are
            // Views; other views route by AutomationId alone.
            if (sender is ImageButton _ib)
            {
                await LaunchActionAsync(_ib.CommandParameter.DNz(_ib.AutomationId));
                return;
            }
            if (sender is Button _bt)
            {
                await LaunchActionAsync(_bt.CommandParameter.DNz(_bt.AutomationId));
                return;
            }
            if (sender is View _vi)
            {
                await LaunchActionAsync(_vi.AutomationId);
                return;
            }
        }
        // =======ICommandRouter===========================================================
        public Task ForceRefreshWhenActive()
        {
            return GetVM()?.ReloadDataAsync(_arg.GetDictionary());
        }
        public Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Commands are matched after lowering, so "Back" and "back" both send
                // ClosePageAsync with this page's Id; other commands do nothing.
                Cmd = Cmd.Nz("").ToLower();
                if (Cmd == "back") MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", this.Id.ToString());
            }
            catch (Exception _e)
            {
                TextLogger.Log(_e);
            }
            finally
            {
                // The activity indicator is cleared for every command, including one that threw.
                GetVM().AI.Done();
            }
            return Task.CompletedTask;
        }
        public Task RefreshAfterRunCmd()
        {
            return GetVM()?.ReloadDataAsync(_arg.GetDictionary());
        }

        private async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Routing depends on WOCount: above one opens the FREP report with commas turned into
            // pipes, so "A,B" becomes "<<A|B"; a count of zero or less does nothing.
            if (e.ItemData is JALRATO.BO.RE.PendingWOs.HOWO hwo)
            {
                // Start checklist if there is only one WO
                if (hwo.WOCount > 1)
                {
                    await RunURLService.RunAsync(new CmdArg($"{typeof(JALRATO.BO.EAM.FREP)}?ReportNo=<<{hwo.WorkOrders.Replace(',', '|')}"));
                }
                else if (hwo.WOCount == 1)
                {
                    await RunURLService.RunAsync(new CmdArg($"{typeof(Defect)}?ReportNo={hwo.WorkOrders}"));
                }
            }
        }
        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Exchange returns the previous source, and cancelling it ends that delay as
                // cancelled, so its OnlyOnRanToCompletion continuation never runs.
                CancellationTokenSource source = Interlocked.Exchange(ref cts, new CancellationTokenSource());
                source.Cancel();
                // The continuation runs on the captured UI context so the ListView is touched on
                // the UI thread, and it filters by the text from this keystroke.
                Task.Delay(TimeSpan.FromMilliseconds(500), cts.Token).ContinueWith((task) =>
                {
                    // Filter here ...
                    ApplyFilter(e.NewTextValue);
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception)
            {
            }
        }
        private void ApplyFilter(string searchText)
        {
            _searchingText = searchText;
            // FilterData reads _searchingText, so the text must be stored before RefreshFilter
            // re-evaluates the items.
            ListView.DataSource.Filter = FilterData;
            ListView.DataSource.RefreshFilter();
        }

        private bool FilterData(object obj)
        {
            // An empty or null search shows every item.
            if (string.IsNullOrEmpty(_searchingText)) return true;
            return DataFilter.IsObjectContainsText(obj, _searchingText);
        }
    }
}
