/*
 * A reusable selector panel with a title, a searchable list whose item layout is built at runtime
 * from a XAML string, and buttons. Tap, double-tap and button actions are not handled here: each
 * is sent as a named command to the nearest ancestor implementing ICommandRouter. Typing in the
 * search box re-filters the list's data source.
 */
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Interfaces;
using Syncfusion.ListView.XForms;
using System;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALRATO.Views.BaseView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListSelectorView : ContentView
    {
        public ListSelectorView()
        {
            InitializeComponent();

            // A single tap sends "ItemTapped", and a double tap sends "Select", the same command
            // as the Select button.
            list.ItemTapped += List_ItemTapped;
            list.ItemDoubleTapped += List_ItemDoubleTapped;
            sb.TextChanged += Sb_TextChanged;
        }

        public SfListView GetListView()
        {
            return list;
        }

        public void SetTitle(string pTitle)
        {
            this.SelectorTitle.Text = pTitle;
        }

        public void AssignData(IList data)
        {
            // Clearing the source first means the assignment is still a change when the same
            // collection is passed again.
            list.ItemsSource = null;
            list.ItemsSource = data;
        }

        public Task LoadLayoutAsync(String theLayoutStr)
        {
            // This factory runs for each cell the list creates, so the XAML is parsed once per
            // cell. A parse failure shows its message in a red Editor instead of throwing, so
            // rendering carries on.
            DataTemplate myItemTemplate = new DataTemplate(() =>
            {
                try
                {
                    ViewCell r = new ViewCell();
                    r.LoadFromXaml(theLayoutStr);
                    return r;
                }
                catch (Exception pEx)
                {
                    ViewCell error = new ViewCell();
                    error.View = new Editor() { Text = pEx.Message, TextColor = Color.Red, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                    return error;
                }

            });
            list.ItemTemplate = myItemTemplate;

            // All the work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            // If no ancestor implements ICommandRouter, the click does nothing. The returned task
            // is not awaited.
            var theSiteOfAction = ElementExtensions.GetParentInterfaceOf<ICommandRouter>(this);
            theSiteOfAction?.LaunchActionAsync("Close").TaskFireAndAlertIfError();
        }

        private void SelectButton_Clicked(object sender, EventArgs e)
        {
            var theSiteOfAction = this.GetParentInterfaceOf<ICommandRouter>();
            theSiteOfAction?.LaunchActionAsync("Select").TaskFireAndAlertIfError();
        }

        private void List_ItemDoubleTapped(object sender, ItemDoubleTappedEventArgs e)
        {
            var theSiteOfAction = this.GetParentInterfaceOf<ICommandRouter>();
            theSiteOfAction?.LaunchActionAsync("Select").TaskFireAndAlertIfError();
        }

        private void List_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var theSiteOfAction = this.GetParentInterfaceOf<ICommandRouter>();
            theSiteOfAction?.LaunchActionAsync("ItemTapped").TaskFireAndAlertIfError();
        }

        private void Sb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Before any items are bound, DataSource is null and typing has no effect. Otherwise
            // the filter is set and re-run on every keystroke.
            if (list.DataSource != null)
            {
                list.DataSource.Filter = FilterData;
                list.DataSource.RefreshFilter();
            }
        }

        private bool FilterData(object obj)
        {
            // With no search box or null text, every item passes the filter.
            if (!(sb != null && sb.Text != null))
                return true;

            return DataFilter.IsObjectContainsText(obj, sb.Text);
        }

        public Object GetCurrentItem()
        {
            return list.CurrentItem;
        }
    }
}
