/*
 * Shows a searchable list of customer handovers backed by a CustomerHOVM view model. Both
 * constructors wire the search and tap handlers, and page appearance and the refresh methods
 * reload data from the command argument's dictionary. Search input is debounced through a shared
 * CancellationTokenSource before a filter predicate is applied on the UI context.
 */
using Handover.Localization;
using Handover.ViewModel;
using JALRATO;
using static JALRATO.BO.RE.CustomerHandover;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.Views;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using static JALRATO.Helper.Extension.TasksExtensions;
using static JALRATO.Helper.Transform.DataFilter;

namespace Handover.Functions
{
    public partial class CustomerHandovers : ContentPage, ICommandRouter
    {
        /// <summary>
        /// Returns null when the binding context is not a CustomerHOVM.
        /// </summary>
        private CustomerHOVM GetVM() => BindingContext as CustomerHOVM;
        private CmdArg _arg;
        private string _searchingText;
        /// <summary>
        /// Replaced on every keystroke so only the latest search delay can finish.
        /// </summary>
        CancellationTokenSource cts = new CancellationTokenSource();

        public CustomerHandovers()
        {
            // Set before InitializeComponent so XAML bindings resolve against the view model.
            this.BindingContext = new CustomerHOVM();
            InitializeComponent();
            SearchTextBox.TextChanged += Search_TextChanged;
            ListView.ItemTapped += ListView_ItemTapped;
            // _arg is always null at this point, so an empty CmdArg is always created and later
            // GetDictionary calls have an argument to read.
            if (_arg == null)
            {
                _arg = new CmdArg("");
            }
        }
        public CustomerHandovers(CmdArg arg)
        {
            this.BindingContext = new CustomerHOVM();
            InitializeComponent();
            SearchTextBox.TextChanged += Search_TextChanged;
            ListView.ItemTapped += ListView_ItemTapped;
            _arg = arg;
            if (_arg == null)
            {
                _arg = new CmdArg("");
            }
        }
        protected override async void OnAppearing()
        {
            try
            {
                TaskFireAndForget(this.TranslateAsync());
                await GetVM()?.ReloadDataAsync(_arg.GetDictionary());
                // Assigned only after the reload has finished.
                this.ListView.ItemsSource = GetVM().Customers;
            }
            catch (Exception e)
            {
                AlertService.ShowError(e);
            }
        }

        public Task ForceRefreshWhenActive() => GetVM()?.ReloadDataAsync(_arg.GetDictionary());
        public Task LaunchActionAsync(string Cmd)
        {
            try
            {
                // Lowercasing makes "Back" and "BACK" match; any other command does nothing, but
                // AI.Done still runs in the finally block.
                Cmd = Cmd.ToLower();
                if (Cmd == "back")
                {
                    MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", Id.ToString());
                }
            }
            catch (Exception e)
            {
                TextLogger.Log(e);
            }
            finally
            {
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
            try
            {
                if (e.ItemData is CustomerHO c)
                {
                    // Only customers with at least one handover open the apartment list filtered
                    // by their id, and any failure is ignored.
                    if (c.Handovers > 0)
                    {
                        await RunURLService.RunAsync(new CmdArg($"{typeof(ApartmentList)}?Purchaser={c.CustomerId}"));
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The previous source is returned and cancelled, so its pending delay never
                // completes and its filter never runs. Typing "a" then "ab" within 500 ms filters
                // only once, by "ab".
                Interlocked.Exchange(ref cts, new CancellationTokenSource()).Cancel();
                Task.Delay(TimeSpan.FromMilliseconds(500), cts.Token)
                    .ContinueWith(c => ApplyFilter(e.NewTextValue),
                         CancellationToken.None,
                         TaskContinuationOptions.OnlyOnRanToCompletion,
                         TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception)
            {
            }
        }
        private void ApplyFilter(string searchText)
        {
            _searchingText = searchText;
            // The predicate reads _searchingText when it runs, so the field is set first.
            ListView.DataSource.Filter = new Predicate<object>(FilterData);
            ListView.DataSource.RefreshFilter();
        }
        private bool FilterData(object obj)
        {
            // A null or empty search keeps every item.
            if (string.IsNullOrEmpty(_searchingText))
            {
                return true;
            }
            return IsObjectContainsText(obj, _searchingText);
        }
    }
}
