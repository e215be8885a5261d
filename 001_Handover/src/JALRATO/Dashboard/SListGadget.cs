/*
 * A Syncfusion list view that serves as a dashboard gadget: it loads rows from a data URL, draws
 * each row with a XAML layout chosen by code, and turns item gestures into URL commands. On the
 * first OnLoading, the URL is filled in from the nearest parent variable bag. Question
 * placeholders left unfilled are widened to all values, then the rows are fetched and the item
 * template is built once. RefreshGadgetAsync reloads only when the UseSurveyQuestions filter
 * allows it, and it restores the selected row and scroll offset afterwards. Tap, double-tap and
 * hold each store the touched item in _currentItem, which feeds both the command URL and the
 * reselection after a reload.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using System.Text.RegularExpressions;
using JALRATO.Interfaces;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Helper;
using static JALRATO.Ctx;
using JALRATO.BO.PS;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Collections.Generic;
using JALRATO.Services.UI;
using JALRATO.UI.Base;
using JALRATO.Services;

namespace JALRATO.Dashboard
{
    public class SListGadget : SfListView, IDBGadget
    {
        public SListGadget() : base()
        {
            this.ItemDoubleTapped += SListGadget_ItemDoubleTapped;
            this.ItemTapped += SListGadget_ItemTapped;
            this.ItemHolding += SListGadget_ItemHolding;
            this.AutoFitMode = AutoFitMode.DynamicHeight;
            // Each instance gets a fresh GUID as its id. The GadgetId setter ignores empty values,
            // so this default survives a later blank assignment.
            this.SetValue(GadgetIdProperty, Guid.NewGuid().ToString());
        }

        private void SListGadget_ItemDoubleTapped(object sender, ItemDoubleTappedEventArgs e)
        {
            _currentItem = e.ItemData;
            // The item is stored before the command starts because RunUrlCommandIfDefinedAsync
            // reads _currentItem, not the event data. The task goes to TaskFireAndAlertIfError
            // instead of being awaited, since the handler returns void.
            RunUrlCommandIfDefinedAsync(this.DoubleTapCommandUrl).TaskFireAndAlertIfError();
        }

        private void SListGadget_ItemHolding(object sender, ItemHoldingEventArgs e)
        {
            _currentItem = e.ItemData;
            RunUrlCommandIfDefinedAsync(this.HoldCommandUrl).TaskFireAndAlertIfError();
        }

        private void SListGadget_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            _currentItem = e.ItemData;
            RunUrlCommandIfDefinedAsync(this.TapCommandUrl).TaskFireAndAlertIfError();
        }

        string IGadget.DataName
        {
            get
            {
                return this.GadgetId;
            }
            set
            {
                // The GadgetId setter drops null or empty values, so the generated id is kept
                // unless a real name is given.
                this.GadgetId = value.Nz(this.GadgetId);
            }
        }

        /// <summary>
        /// These hold the $CloudLayout and $LocalLayout system keys read during OnLoading. They
        /// stay empty when no parent variable bag is found.
        /// </summary>
        private string _searchCloudLayout = "";
        private string _useOnlyLocalLayout = "";

        async Task IGadget.OnLoading()
        {
            // An empty DataUrl makes loading do nothing. _isFirstLoad then stays true, so a later
            // call that has a URL still performs the first fetch.
            if (!string.IsNullOrEmpty(this.DataUrl))
            {
                try
                {
                    string query = this.DataUrl;

                    // The variables of the nearest parent IVariableBag fill the URL first. Without
                    // a bag, the URL is used as written.
                    if (this.GetParentInterfaceOf<IVariableBag>() is IVariableBag iq && iq != null)
                    {
                        var args = iq.GetVariables();
                        query = query.DecorateWithDictionary(args);
                        _useOnlyLocalLayout = args.GetSystemKey("$LocalLayout", "");
                        _searchCloudLayout = args.GetSystemKey("$CloudLayout", "");
                    }

                    // This runs after decoration, so only the placeholders the variables left
                    // unfilled become <ALL>.
                    query = AllForUnansweredQuestions(query);

                    CmdArg q = new CmdArg(query);

                    // Data is fetched only on the first call. Later OnLoading calls just re-read
                    // the layout keys, and reloading is left to RefreshGadgetAsync.
                    if (_isFirstLoad)
                    {
                        await Task.Delay(100);
                        var datasource = await BOFactory.GetDataListAsync(q);
                        this.ItemsSource = datasource;
                        if (datasource != null)
                        {
                            _type = datasource.GetType();

                            await LoadLayoutAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in decoration, fetching or layout is shown to the user. The
                    // finally block still clears _isFirstLoad, so OnLoading does not retry a
                    // failed first load.
                    AlertService.ShowError(ex);
                }
                finally
                {
                    _isFirstLoad = false;
                }
            }
        }

        /// <summary>
        /// The template is built only when none exists, so a template set in XAML or by an earlier
        /// call is kept.
        /// </summary>
        private Task LoadLayoutAsync()
        {
            if (this.ItemTemplate == null)
            {
                // The layout text is looked up once and captured by the factory, so every cell
                // parses the same string.
                var theLayoutStr = EmbededFiles.GetLayoutString(this.LayoutCode);
                DataTemplate dt = new DataTemplate(() =>
                {
                    try
                    {
                        var cell = new ViewCell();
                        cell.LoadFromXaml(theLayoutStr);
                        return cell;
                    }
                    catch (Exception ex)
                    {
                        // A layout that fails to parse gives a cell that shows the exception
                        // message in red, instead of throwing while the list renders.
                        return new ViewCell()
                        {
                            View = new Editor()
                            {
                                Text = ex.Message,
                                TextColor = Color.Red,
                                HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
                            }
                        };
                    }
                });
                this.ItemTemplate = dt;
            }

            return Task.CompletedTask;
        }

        async Task IDBGadget.RefreshGadgetAsync(System.Collections.Generic.List<string> pParameters)
        {
            // An empty UseSurveyQuestions reloads on every refresh, and "-" turns refresh off. Any
            // other value is a list of names, and the gadget reloads only when at least one name
            // appears in pParameters.
            if (string.IsNullOrEmpty(this.UseSurveyQuestions))
            {
                await ReloadGadgetDataAsync();
            }
            else
            {
                if (UseSurveyQuestions == "-")
                {
                    return;
                }
                // The stripped value is written back to the bindable property. For example, " Q1;
                // Q2 " becomes "Q1;Q2" and splits on comma, semicolon or pipe into [Q1, Q2].
                UseSurveyQuestions = UseSurveyQuestions.Replace(" ", "");
                var names = UseSurveyQuestions.Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // The names are compared case-sensitively. With [Q1, Q2] and pParameters [Q2, Q5],
                // the count is 1 and the gadget reloads; with [Q5] alone, nothing happens.
                var count = names.Intersect(pParameters).Count();
                if (count > 0)
                {
                    await ReloadGadgetDataAsync();
                }
            }
        }

        private Task ScrollToViewIndexAsync()
        {
            // _viewIndex is the vertical scroll offset that MarkCurrentViewIndex saved before the
            // reload, and it is passed back to ScrollTo.
            if (_viewIndex != null)
            {      
                this.SelectedItem = _currentItem;

                this.ScrollTo(_viewIndex.Value, true);
            }
            // After a reload, the saved item can be a different instance from every new row, so
            // rows are matched by their ToString() text and the first match is selected.
            if(_currentItem!= null && this.ItemsSource is System.Collections.IEnumerable)
            {
                foreach(var row in this.ItemsSource as System.Collections.IEnumerable)
                {
                    if (row.ToString() == _currentItem.ToString())
                    {
                        this.SelectedItem = row;
                        break;
                    }
                }
            }
            return Task.CompletedTask;
        }

        private void MarkCurrentViewIndex()
        {
            // The offset is recorded only while the list already shows items. Otherwise _viewIndex
            // keeps its earlier value.
            if (this.DataSource?.DisplayItems != null)
            {
                // If no scroll view is found, null is stored, and ScrollToViewIndexAsync then
                // skips scrolling.
                this._viewIndex = this.GetScrollView()?.ScrollY;
            }
        }

        /// <summary>The data url with each question placeholder left unfilled ([Qn]) taken as all values.</summary>
        private static string AllForUnansweredQuestions(string query)
        {
            // Every placeholder such as [Q12] becomes <ALL>.
            query = Regex.Replace(query, "\\[Q[0-9]+\\]", "<ALL>");
            // A range whose two ends were both left unfilled collapses to one marker: "[Q1]..[Q2]"
            // becomes "<ALL>..<ALL>" and then "<ALL>". The two dots are regex wildcards, so any
            // two characters between the markers match.
            query = Regex.Replace(query, "<ALL>..<ALL>", "<ALL>");
            // A "<<" prefix in front of an unfilled placeholder, as in "<<[Q3]", is dropped, which
            // leaves "<ALL>".
            query = Regex.Replace(query, "<<<ALL>", "<ALL>");
            return query;
        }

        private async Task ReloadGadgetDataAsync()
        {
            // Unlike OnLoading, this path neither re-reads the layout keys nor touches the item
            // template.
            var query = this.DataUrl;

            if (this.GetParentInterfaceOf<IVariableBag>() is IVariableBag iq && iq != null)
            {
                query = query.DecorateWithDictionary(iq.GetVariables());
            }
            // The check comes after decoration, so a URL that decorates to empty stops here before
            // any fetch.
            if (string.IsNullOrEmpty(query))
            {
                return;
            }
            query = AllForUnansweredQuestions(query);

            CmdArg q = new CmdArg(query);

            this.ShowWaiting(ResStrConst.LoadingItem("Gadget Data"), q.GetShortCutSegment(0));

            var ds = await BOFactory.GetDataListAsync(q);

            // The scroll offset and the current item are captured before ItemsSource is replaced,
            // so that ScrollToViewIndexAsync can restore them afterwards.
            this.MarkCurrentViewIndex();

            _currentItem = this.CurrentItem;
            // Setting null first makes the bindable property register a change even when the fetch
            // returns the same instance.
            this.ItemsSource = null;
            this.ItemsSource = ds;

            // The page is laid out again for the new dynamic-height rows, and the items are
            // refreshed before the selection and offset are restored.
            this.GetParentOf<ContentPage>().ForceLayout();
            this.RefreshListViewItem(-1, -1, false);
            await this.ScrollToViewIndexAsync();

        }

        /// <summary>
        /// This flag is cleared after the first OnLoading call that has a DataUrl, whether that
        /// load succeeded or not.
        /// </summary>
        private bool _isFirstLoad = true;
        /// <summary>
        /// This is the item last touched, or the list's current item captured before a reload.
        /// RunUrlCommandIfDefinedAsync and ScrollToViewIndexAsync both read it.
        /// </summary>
        private object _currentItem = null;
        private Type _type;
        /// <summary>
        /// This is the vertical scroll offset saved before a reload; null means there is nothing to
        /// restore.
        /// </summary>
        private double? _viewIndex = null;

        /// <summary>
        /// The default is null, but the constructor always assigns a GUID.
        /// </summary>
        public static readonly BindableProperty GadgetIdProperty = BindableProperty.Create("GadgetId", typeof(string), typeof(SListGadget), null);
        public string GadgetId
        {
            get
            {
                return (string)GetValue(GadgetIdProperty);
            }
            set
            {
                // Empty values are ignored, so the id can never be cleared.
                if (!string.IsNullOrEmpty(value))
                    SetValue(GadgetIdProperty, value);
            }
        }

        public static readonly BindableProperty SubFormProperty = BindableProperty.Create("SubForm", typeof(string), typeof(SListGadget), string.Empty);
        public string SubForm
        {
            get
            {
                return (string)GetValue(SubFormProperty);
            }
            set
            {
                SetValue(SubFormProperty, value.Nz(""));
            }
        }

        public static readonly BindableProperty DataUrlProperty = BindableProperty.Create("DataUrl", typeof(string), typeof(SListGadget), string.Empty);
        public string DataUrl
        {
            get
            {
                return (string)GetValue(DataUrlProperty);
            }
            set
            {
                SetValue(DataUrlProperty, value.Nz(""));
            }
        }

        /// <summary>
        /// These names are separated by commas, semicolons or pipes and matched against refresh
        /// parameters; RefreshGadgetAsync handles the empty and "-" cases.
        /// </summary>
        public static readonly BindableProperty UseSurveyQuestionsProperty = BindableProperty.Create("UseSurveyQuestions", typeof(string), typeof(SListGadget), string.Empty);
        public string UseSurveyQuestions
        {
            get
            {
                return (string)GetValue(UseSurveyQuestionsProperty);
            }
            set
            {
                SetValue(UseSurveyQuestionsProperty, value.Nz(""));
            }
        }


        /// <summary>
        /// The touched item's properties fill this command URL before it runs. An empty URL makes
        /// the gesture do nothing.
        /// </summary>
        public static readonly BindableProperty DoubleTapCommandUrlProperty = BindableProperty.Create("DoubleTapCommandUrl", typeof(string), typeof(SListGadget), string.Empty);
        public string DoubleTapCommandUrl
        {
            get
            {
                return (string)GetValue(DoubleTapCommandUrlProperty);
            }
            set
            {
                SetValue(DoubleTapCommandUrlProperty, value.Nz(""));
            }
        }

        public static readonly BindableProperty TapCommandUrlProperty = BindableProperty.Create("TapCommandUrl", typeof(string), typeof(SListGadget), string.Empty);
        public string TapCommandUrl
        {
            get
            {
                return (string)GetValue(TapCommandUrlProperty);
            }
            set
            {
                SetValue(TapCommandUrlProperty, value.Nz(""));
            }
        }

        public static readonly BindableProperty HoldCommandUrlProperty = BindableProperty.Create("HoldCommandUrl", typeof(string), typeof(SListGadget), string.Empty);
        public string HoldCommandUrl
        {
            get
            {
                return (string)GetValue(HoldCommandUrlProperty);
            }
            set
            {
                SetValue(HoldCommandUrlProperty, value.Nz(""));
            }
        }

        /// <summary>
        /// This is the key passed to EmbededFiles.GetLayoutString when the template is first built.
        /// Changing it after ItemTemplate is set has no effect.
        /// </summary>
        public static readonly BindableProperty LayoutCodeProperty = BindableProperty.Create("LayoutCode", typeof(string), typeof(SListGadget), string.Empty);
        public string LayoutCode
        {
            get
            {
                return (string)GetValue(LayoutCodeProperty);
            }
            set
            {
                SetValue(LayoutCodeProperty, value.Nz(""));
            }
        }

        /// <summary>
        /// Nothing runs without both a URL and a touched item. The item's properties become a
        /// dictionary that fills the URL placeholders, and the filled URL is run as a command.
        /// </summary>
        private async Task RunUrlCommandIfDefinedAsync(string pUrlCommand)
        {
            if (!string.IsNullOrEmpty(pUrlCommand) && _currentItem != null)
            {
                var theDic = _currentItem.Obj2Dictionary(false);
                await RunURLService.RunAsync(new CmdArg(pUrlCommand.DecorateWithDictionary(theDic, false)));
            }
        }

        private void ShowWaiting(string pTitle, string pDetail)
        {
        }


    }
}
