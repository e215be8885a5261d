/*
 * A search bar gadget that filters another list on the same page, which it finds by ListName
 * during OnLoading. An SfListView is filtered through its DataSource filter, while a plain
 * ListView gets its ItemsSource replaced by a text search. Typing is debounced, so filtering runs
 * on the UI context 500 ms after the last change; the search button reapplies the filter at once.
 * RefreshGadgetAsync is empty, so the gadget reacts only to user input.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Interfaces;
using JALRATO.Services;

namespace JALRATO.Dashboard
{
    public class SearchGadget : SearchBar, IDBGadget
    {
        /// <summary>
        /// The default is null, but the constructor assigns a new GUID.
        /// </summary>
        public static readonly BindableProperty DataNameProperty = BindableProperty.Create("DataName", typeof(string), typeof(SearchBar), null);
        public string DataName
        {
            get
            {
                return (string)GetValue(DataNameProperty);
            }
            set
            {
                SetValue(DataNameProperty, value.Nz(""));
            }
        }

        public static readonly BindableProperty ListNameProperty = BindableProperty.Create("ListName", typeof(string), typeof(SearchBar), string.Empty);
        public string ListName
        {
            get
            {
                return (string)GetValue(ListNameProperty);
            }
            set
            {
                // Empty values are ignored, so the last list name is kept.
                if (!string.IsNullOrEmpty(value))
                    SetValue(ListNameProperty, value);
            }
        }

        /// <summary>
        /// OnLoading sets cmdList when the named element is an SfListView, and sets lv only when it
        /// is not.
        /// </summary>
        private SfListView cmdList = null;
        private ListView lv = null;

        public SearchGadget()
        {
            this.Placeholder = "Input search text".Translate();
            this.SearchButtonPressed += SearchGadget_SearchButtonPressed;
            this.TextChanged += SearchGadget_TextChanged;
            this.DataName = Guid.NewGuid().ToString();
        }

        private string _searchingText = null;
        private CancellationTokenSource cts = new CancellationTokenSource();

        private void SearchGadget_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Each keystroke swaps in a fresh token source and cancels the old one. The
                // earlier delay is then cancelled, and its OnlyOnRanToCompletion continuation
                // never runs. For example, typing "ab" quickly filters once, for "ab", 500 ms
                // after the "b".
                var cancellation = Interlocked.Exchange(ref cts, new CancellationTokenSource());
                cancellation.Cancel();
                // The continuation runs on the captured UI synchronization context because it
                // changes the list.
                Task.Delay(TimeSpan.FromMilliseconds(500), cts.Token)
                    .ContinueWith(c => ApplyFilter(e.NewTextValue), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());

            }
            catch (Exception)
            {
            }
        }

        private void ApplyFilter(string searchText)
        {
            // FilterData reads this stored text for each item when the SfListView filter runs.
            _searchingText = searchText;
            if (lv != null)
            {
                // A plain ListView is searched from the items saved by the first button press, so
                // deleting text widens the results again. Before that save, a list that is itself
                // a gadget is reloaded instead.
                if(originalList != null)
                {
                    lv.ItemsSource = this.originalList.SearchText(searchText);
                }
                else if (lv is IGadget iListGadget)
                {
                    iListGadget.OnLoading();
                }
            }
            else if(cmdList != null)
            {
                if(cmdList.DataSource!= null)
                {
                    // RefreshFilter reapplies FilterData to every item.
                    cmdList.DataSource.Filter = FilterData;
                    cmdList.DataSource.RefreshFilter();
                }
            }
        }

        private bool FilterData(object obj)
        {
            // Empty text lets every item through, which clears the filter.
            if (string.IsNullOrEmpty(_searchingText))
                return true;
            return obj.IsObjectContainsText(_searchingText);
        }

        private void SearchGadget_SearchButtonPressed(object sender, EventArgs e)
        {
            var searchingText = this.Text;
            if (cmdList != null)
            {
                if(cmdList.DataSource!= null)
                {
                    cmdList.DataSource.Filter = FilterData;
                    cmdList.DataSource.RefreshFilter();
                }
            }
            else if (lv != null)
            {
                if (lv.ItemsSource != null)
                {
                    // The unfiltered items are saved only once, so originalList keeps the first
                    // source seen.
                    if (originalList == null)
                    {
                        this.originalList = lv.ItemsSource;
                    }
                    lv.ItemsSource = lv.ItemsSource.SearchText(searchingText);
                }
            }
        }

        private System.Collections.IEnumerable originalList = null;

        async Task IGadget.OnLoading()
        {
            try
            {
                var page = this.GetParentOf<ContentPage>();
                if (page != null)
                {
                    var list = page.FindByName<SfListView>(this.ListName);
                    if (list != null)
                    {
                        cmdList = list;
                    }
                    else
                    {
                        var el = page.FindByName(this.ListName);
                        if (el != null)
                        {
                            if (el is ListView _lv)
                            {
                                lv = _lv;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Lookup failures are only logged. If neither list was found, search input has no
                // effect.
                TextLogger.Log(ex);
            }
        }

        async Task IDBGadget.RefreshGadgetAsync(System.Collections.Generic.List<string> pParameters)
        {
        }
    }
}
