// Stand-in for the Xamarin.CommunityToolkit.UI.Views the Handover app uses (BadgeView, UniformGrid, DockLayout with
// the attached DockLayout.Dock, Expander, TabView / TabViewItem), written from the app's XAML and C#
// (EApartment, Home, HomeLocal, SystemSetup, SignIn, SExpander, TranslateUIExtensions). They keep their children and
// properties; nothing is measured or drawn. The text host walks their logical children:
//  - BadgeView prints its Text ("[badgeview badge] 3") then its Content;
//  - UniformGrid and DockLayout are layouts: their children in order;
//  - Expander: its Header (inside a tappable holder: `tap` on the header text toggles IsExpanded, raises Tapped and
//    runs Command), then its Content, which is hidden while collapsed;
//  - TabView: each TabViewItem prints its Text, then its Content.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty("Content")]
    public class BadgeView : View
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(BadgeView), null,
            propertyChanged: (b, o, n) => ((BadgeView)b).SwapChild((View)o, (View)n));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BadgeView), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BadgeView), Color.Default);
        public static readonly BindableProperty BadgeColorProperty = BindableProperty.Create(nameof(BadgeColor), typeof(Color), typeof(BadgeView), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BadgeView), -1d);
        public static readonly BindableProperty AutoHideProperty = BindableProperty.Create(nameof(AutoHide), typeof(bool), typeof(BadgeView), true);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BadgeColor { get => (Color)GetValue(BadgeColorProperty); set => SetValue(BadgeColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        /// <summary>Hides the badge when Text is empty or "0" (the host prints Text as it is).</summary>
        public bool AutoHide { get => (bool)GetValue(AutoHideProperty); set => SetValue(AutoHideProperty, value); }

        void SwapChild(View oldView, View newView)
        {
            if (oldView != null) OnChildRemoved(oldView);
            if (newView != null) OnChildAdded(newView);
        }

        public override IEnumerable<Element> LogicalChildren => Content == null ? base.LogicalChildren : base.LogicalChildren.Concat(new Element[] { Content });
    }

    /// <summary>Lays its children out in equal cells (here: keeps them in order).</summary>
    public class UniformGrid : Layout<View> { }

    public enum Dock { Left, Top, Right, Bottom }

    /// <summary>Docks each child to a side (DockLayout.Dock); the last one fills the rest when LastChildFill.</summary>
    public class DockLayout : Layout<View>
    {
        public static readonly BindableProperty DockProperty = BindableProperty.CreateAttached("Dock", typeof(Dock), typeof(DockLayout), Dock.Left);
        public static readonly BindableProperty LastChildFillProperty = BindableProperty.Create(nameof(LastChildFill), typeof(bool), typeof(DockLayout), true);

        public bool LastChildFill { get => (bool)GetValue(LastChildFillProperty); set => SetValue(LastChildFillProperty, value); }
        public static Dock GetDock(BindableObject view) => (Dock)view.GetValue(DockProperty);
        public static void SetDock(BindableObject view, Dock value) => view.SetValue(DockProperty, value);
    }

    [ContentProperty("Content")]
    public class Expander : View
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null,
            propertyChanged: (b, o, n) => { var x = (Expander)b; x._header.Content = (View)n; x._header.IsVisible = n != null; });
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), null,
            propertyChanged: (b, o, n) => ((Expander)b)._content.Content = (View)n);
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b)._content.IsVisible = (bool)n);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Expander), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Expander), null);
        /// <summary>
        /// Kept but never read in this stub, so expanding and collapsing happen at once, unlike the
        /// toolkit Expander, which animates over these lengths in milliseconds.
        /// </summary>
        public static readonly BindableProperty ExpandAnimationLengthProperty = BindableProperty.Create(nameof(ExpandAnimationLength), typeof(uint), typeof(Expander), 250u);
        public static readonly BindableProperty CollapseAnimationLengthProperty = BindableProperty.Create(nameof(CollapseAnimationLength), typeof(uint), typeof(Expander), 250u);

        // the header and the content sit in holders: tapping the header's holder toggles, the content's holder hides
        readonly ContentView _header = new ContentView { IsVisible = false };
        readonly ContentView _content = new ContentView { IsVisible = false };

        public Expander()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnHeaderTapped();
            _header.GestureRecognizers.Add(tap);
            OnChildAdded(_header);
            OnChildAdded(_content);
        }

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public uint ExpandAnimationLength { get => (uint)GetValue(ExpandAnimationLengthProperty); set => SetValue(ExpandAnimationLengthProperty, value); }
        public uint CollapseAnimationLength { get => (uint)GetValue(CollapseAnimationLengthProperty); set => SetValue(CollapseAnimationLengthProperty, value); }

        public event EventHandler Tapped;

        void OnHeaderTapped()
        {
            if (!IsEnabled) return;
            IsExpanded = !IsExpanded;
            Tapped?.Invoke(this, EventArgs.Empty);
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }

        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(new Element[] { _header, _content });
    }

    [ContentProperty("TabItems")]
    public class TabView : View
    {
        /// <summary>
        /// Stored here but changes nothing, since every item's content stays in the tree, unlike
        /// the toolkit TabView, which uses it to pick the one tab that is shown.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), 0);

        public TabView() { TabItems = new ElementCollection<TabViewItem>(this); }

        public IList<TabViewItem> TabItems { get; }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(TabItems);
    }

    [ContentProperty("Content")]
    public class TabViewItem : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem), null);
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem), null,
            propertyChanged: (b, o, n) =>
            {
                var item = (TabViewItem)b;
                if (o != null) item.OnChildRemoved((View)o);
                if (n != null) item.OnChildAdded((View)n);
            });

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => Content == null ? base.LogicalChildren : base.LogicalChildren.Concat(new Element[] { Content });
    }
}
