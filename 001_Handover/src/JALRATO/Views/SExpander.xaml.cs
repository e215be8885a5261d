/*
 * Expander used as a layout gadget: its header text doubles as the gadget's DataName, and its icon
 * code is chosen from keywords in the group name when none is set. BuildGroupExpander creates a
 * translated group header with a gray separator line as its first child. AddElementToContent
 * lazily gives the expander a StackLayout body and appends children to it, or places them by
 * column and row when the body is a Grid.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;

using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Helper;

namespace JALRATO.Views
{
    public partial class SExpander : Expander, IGadget
    {
        /// <summary>
        /// Bindings write through SetValue directly, so only assignments through the HeaderText
        /// property pass through Str.Nz.
        /// </summary>
        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(SExpander), string.Empty, BindingMode.TwoWay);
        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, Str.Nz(value, "")); }
        }

        public static readonly BindableProperty ImageCodeProperty = BindableProperty.Create(nameof(ImageCode), typeof(string), typeof(SExpander), string.Empty, BindingMode.TwoWay);
        public string ImageCode
        {
            get { return (string)GetValue(ImageCodeProperty); }
            set { SetValue(ImageCodeProperty, Str.Nz(value, "")); }
        }

        public SExpander()
        {
            InitializeComponent();

            // Collapse animates over 200 ms, and new expanders start open.
            CollapseAnimationLength = 200;
            IsExpanded = true;
        }

        string IGadget.DataName { get => HeaderText; set => HeaderText = value; }

        Task IGadget.OnLoading()
        {
            // An icon code already set, for example by BuildGroupExpander or the layout, is kept.
            // Only an empty one is derived from the header text.
            if (string.IsNullOrEmpty(ImageCode))
            {
                ImageCode = GetGroupImageCode(HeaderText);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Spaces become underscores, and the keyword checks run in the order listed, with the
        /// first match deciding the icon. A name matching none, such as "Sales Data", falls through
        /// to "F:Sales_Data".
        /// </summary>
        private static string GetGroupImageCode(string pGroupName)
        {
            string groupNameNoSpace = pGroupName.Replace(" ", "_");
            if (groupNameNoSpace.MatchesRegExp("Address", true))
                return "F:AddressBookO";
            else if (groupNameNoSpace.MatchesRegExp("Inventory", true))
                return "F:Box";
            else if (groupNameNoSpace.MatchesRegExp("Delivery", true))
                return "F:Basket";
            else if (groupNameNoSpace.MatchesRegExp("Assets", true))
                return "F:Cab";
            else if (groupNameNoSpace.MatchesRegExp("Accounting", true))
                return "F:Money";
            else if (groupNameNoSpace.MatchesRegExp("Rules", true))
                return "F:Sitemap";
            else if (groupNameNoSpace.MatchesRegExp("Budget", true))
                return "F:Briefcase";
            else if (groupNameNoSpace.MatchesRegExp("Contact", true))
                return "F:Phone1";
            else if (groupNameNoSpace.MatchesRegExp("Ext", true))
                return "F:AlphaXBox";
            else if (groupNameNoSpace.MatchesRegExp("Info", true))
                return "F:InfoCircled";
            else if (groupNameNoSpace.MatchesRegExp("Detail", true))
                return "F:AlphaDBox";
            else if (groupNameNoSpace.MatchesRegExp("General", true))
                return "F:AlphaGBox";
            else if (groupNameNoSpace.MatchesRegExp("Approval", true))
                return "F:Ok";
            else if (groupNameNoSpace.MatchesRegExp("Reference", true))
                return "F:Star";
            else if (groupNameNoSpace.MatchesRegExp("Supplier", true))
                return "F:Users";
            else if (groupNameNoSpace.MatchesRegExp("System", true))
                return "F:Wrench";
            else if (groupNameNoSpace.MatchesRegExp("Analysis", true))
                return "F:Cubes";
            else if (groupNameNoSpace.MatchesRegExp("Date", true))
                return "F:Calendar";

            return "F:" + groupNameNoSpace;
        }

        public static SExpander BuildGroupExpander(string pGroupName)
        {
            var result = new SExpander
            {
                HeaderText = Voca.Translate(pGroupName),
                ImageCode = GetGroupImageCode(pGroupName)
            };

            var lineSeprator = new BoxView
            {
                HeightRequest = 0.5,
                BackgroundColor = Color.Gray
            };
            // On a new expander Content is normally still null, so a StackLayout is created, the
            // separator becomes its first child, and 0,0 is ignored.
            result.AddElementToContent(lineSeprator, 0, 0);
            
            return result;
        }

        public void AddElementToContent(Xamarin.Forms.View pView, int col, int row)
        {
            // Null views are ignored.
            if (pView == null)
                return;

            if (Content == null)
            {
                Content = new StackLayout();
            }

            if (Content is StackLayout stackLayout)
            {
                stackLayout.Children.Add(pView);
                return;
            }

            // Column and row are used only for a Grid body. With any other content type the view
            // is not added.
            if (Content is Grid grid)
            {
                grid.Children.Add(pView, col, row);
            }
        }
    }
}
