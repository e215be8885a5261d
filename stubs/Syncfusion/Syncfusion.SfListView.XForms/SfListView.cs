// Stand-in for Syncfusion.ListView.XForms (SfListView, GridLayout, the item event args) and
// Syncfusion.ListView.XForms.Control.Helpers (GetScrollView), written from how the Handover app and its XAML use
// them. No renderer: the host (001_Handover/Host/TextHost.cs) prints the list through IHostItemsView:
//  - rows in display order: the DataSource's items after its Filter; when grouped, each group's header row
//    (GroupHeaderTemplate with the GroupResult as BindingContext, or its Key) followed by its items unless the
//    group is collapsed. A row is ItemTemplate's content with the item as BindingContext; when AllowSwiping is on,
//    the Left/RightSwipeTemplate content follows it in the same row (pressing a button there raises SwipeStarted
//    for the item first, as the swipe that revealed it would have); with SelectionMode Multiple a selected item's
//    row ends with "(selected)".
//  - `tap N` on an item: CurrentItem, selection (SelectionGesture Tap), then ItemTapped. A list that handles only
//    ItemDoubleTapped (no ItemTapped handler) takes that tap as a double tap too (ItemDoubleTapped), since the host
//    has no double-tap; SendItemDoubleTapped / SendItemHolding perform those gestures for a caller.
//  - `tap N` on a group header: the header's own TapGestureRecognizer if it has one, else expand/collapse when
//    AllowGroupExpandCollapse.
// Rows are made on first use and kept until the items, templates or AllowSwiping change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }
    public enum TouchGesture { Tap, DoubleTap, Hold }
    public enum AutoFitMode { None, Height, DynamicHeight }

    /// <summary>How items are laid out (no effect on the printout).</summary>
    public abstract class LayoutBase : BindableObject { }

    public class GridLayout : LayoutBase
    {
        /// <summary>
        /// SpanCount is only stored here and the printout stays one row per item, while
        /// Syncfusion's GridLayout places items in that many columns.
        /// </summary>
        public static readonly BindableProperty SpanCountProperty = BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 1);
        public int SpanCount { get => (int)GetValue(SpanCountProperty); set => SetValue(SpanCountProperty, value); }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
    }

    public class ItemDoubleTappedEventArgs : EventArgs
    {
        public ItemDoubleTappedEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
    }

    public class ItemHoldingEventArgs : EventArgs
    {
        public ItemHoldingEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        public SwipeStartedEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
    }

    public class SfListView : View, IHostItemsView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).ResetRows());
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).ResetRows());
        public static readonly BindableProperty LeftSwipeTemplateProperty = BindableProperty.Create(nameof(LeftSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).ResetRows());
        public static readonly BindableProperty RightSwipeTemplateProperty = BindableProperty.Create(nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).ResetRows());
        public static readonly BindableProperty AllowSwipingProperty = BindableProperty.Create(nameof(AllowSwiping), typeof(bool), typeof(SfListView), false,
            propertyChanged: (b, o, n) => ((SfListView)b).ResetRows());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);
        public static readonly BindableProperty SelectionGestureProperty = BindableProperty.Create(nameof(SelectionGesture), typeof(TouchGesture), typeof(SfListView), TouchGesture.Tap);
        /// <summary>
        /// SelectionBackgroundColor and the layout and sizing properties down to
        /// IsStickyGroupHeader only keep their values, since no code here reads them; Syncfusion
        /// uses them to color selected rows, lay out, size and space the rows, and pin group
        /// headers.
        /// </summary>
        public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);
        public static readonly BindableProperty LayoutManagerProperty = BindableProperty.Create(nameof(LayoutManager), typeof(LayoutBase), typeof(SfListView), null);
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d);
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(SfListView), default(Thickness));
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(SfListView), 0d);
        public static readonly BindableProperty IsStickyGroupHeaderProperty = BindableProperty.Create(nameof(IsStickyGroupHeader), typeof(bool), typeof(SfListView), false);
        public static readonly BindableProperty AllowGroupExpandCollapseProperty = BindableProperty.Create(nameof(AllowGroupExpandCollapse), typeof(bool), typeof(SfListView), false);

        readonly Dictionary<object, ListRow> _rows = new Dictionary<object, ListRow>(ReferenceEqualityComparer.Instance);
        readonly ScrollView _scroll = new ScrollView();
        global::Syncfusion.DataSource.DataSource _dataSource;
        bool _syncingSelection;
        object _swipedItem;

        public SfListView()
        {
            DataSource = new global::Syncfusion.DataSource.DataSource();
            SelectedItems.CollectionChanged += (s, e) => UpdateMarkers();
        }

        /// <summary>The items (an object, as in Syncfusion: a list, or anything that is not shown).</summary>
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public DataTemplate LeftSwipeTemplate { get => (DataTemplate)GetValue(LeftSwipeTemplateProperty); set => SetValue(LeftSwipeTemplateProperty, value); }
        public DataTemplate RightSwipeTemplate { get => (DataTemplate)GetValue(RightSwipeTemplateProperty); set => SetValue(RightSwipeTemplateProperty, value); }
        public bool AllowSwiping { get => (bool)GetValue(AllowSwipingProperty); set => SetValue(AllowSwipingProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public TouchGesture SelectionGesture { get => (TouchGesture)GetValue(SelectionGestureProperty); set => SetValue(SelectionGestureProperty, value); }
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        public LayoutBase LayoutManager { get => (LayoutBase)GetValue(LayoutManagerProperty); set => SetValue(LayoutManagerProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public bool IsStickyGroupHeader { get => (bool)GetValue(IsStickyGroupHeaderProperty); set => SetValue(IsStickyGroupHeaderProperty, value); }
        public bool AllowGroupExpandCollapse { get => (bool)GetValue(AllowGroupExpandCollapseProperty); set => SetValue(AllowGroupExpandCollapseProperty, value); }

        /// <summary>The item last tapped (or double-tapped / held).</summary>
        public object CurrentItem { get; private set; }

        /// <summary>The filtered and grouped view of ItemsSource (its Source is kept equal to ItemsSource).</summary>
        public global::Syncfusion.DataSource.DataSource DataSource
        {
            get => _dataSource;
            set
            {
                if (ReferenceEquals(_dataSource, value)) return;
                if (_dataSource != null) _dataSource.Source = null;
                _dataSource = value;
                if (_dataSource != null) _dataSource.Source = ItemsSource as IEnumerable;
                ResetRows();
            }
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemDoubleTappedEventArgs> ItemDoubleTapped;
        public event EventHandler<ItemHoldingEventArgs> ItemHolding;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;

        internal ScrollView ScrollView => _scroll;

        public void CollapseGroup(GroupResult group) { if (group != null) group.IsExpand = false; }
        public void ExpandGroup(GroupResult group) { if (group != null) group.IsExpand = true; }

        /// <summary>Scrolls to a vertical offset (kept in GetScrollView().ScrollY).</summary>
        public void ScrollTo(double offset, bool animated = false) => _scroll.ScrollToAsync(0, offset, animated);

        /// <summary>Closes the open swipe view: the next swipe button pressed raises SwipeStarted again.</summary>
        public void ResetSwipe(bool animated = true) => _swipedItem = null;

        /// <summary>Makes the rows again (all when startIndex is negative, else those of DisplayItems[startIndex..endIndex]).</summary>
        public void RefreshListViewItem(int startIndex = -1, int endIndex = -1, bool canReload = false)
        {
            if (startIndex < 0 || DataSource == null) { ResetRows(); return; }
            var shown = DataSource.DisplayItems;
            for (int i = startIndex; i <= Math.Min(endIndex < 0 ? shown.Count - 1 : endIndex, shown.Count - 1); i++) DropRow(shown[i]);
        }

        /// <summary>A double tap on an item: CurrentItem, selection (SelectionGesture DoubleTap), ItemDoubleTapped.</summary>
        public void SendItemDoubleTapped(object item)
        {
            CurrentItem = item;
            if (SelectionGesture == TouchGesture.DoubleTap) Select(item);
            ItemDoubleTapped?.Invoke(this, new ItemDoubleTappedEventArgs(item));
        }

        /// <summary>A long press on an item: CurrentItem, selection (SelectionGesture Hold), ItemHolding.</summary>
        public void SendItemHolding(object item)
        {
            CurrentItem = item;
            if (SelectionGesture == TouchGesture.Hold) Select(item);
            ItemHolding?.Invoke(this, new ItemHoldingEventArgs(item));
        }

        /// <summary>A tap on an item: CurrentItem, selection (SelectionGesture Tap), ItemTapped.</summary>
        public void SendItemTapped(object item)
        {
            CurrentItem = item;
            if (SelectionGesture == TouchGesture.Tap) Select(item);
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
        }

        // ---------------- selection ----------------

        void Select(object item)
        {
            // No SelectionChanging or SelectionChanged event is raised for any change made here,
            // unlike Syncfusion's SfListView, which raises both around a selection made by a
            // gesture.
            switch (SelectionMode)
            {
                case SelectionMode.None:
                    return;
                case SelectionMode.Multiple:
                    _syncingSelection = true;
                    try
                    {
                        if (SelectedItems.Contains(item)) { SelectedItems.Remove(item); SelectedItem = SelectedItems.LastOrDefault(); }
                        else { SelectedItems.Add(item); SelectedItem = item; }
                    }
                    finally { _syncingSelection = false; }
                    return;
                case SelectionMode.SingleDeselect when Equals(SelectedItem, item):
                    SelectedItem = null;
                    return;
                default:
                    SelectedItem = item;
                    return;
            }
        }

        void OnSelectedItemChanged(object item)
        {
            if (_syncingSelection) return;
            if (SelectionMode == SelectionMode.Multiple) { if (item != null && !SelectedItems.Contains(item)) SelectedItems.Add(item); return; }
            SelectedItems.Clear();
            if (item != null) SelectedItems.Add(item);
        }

        void UpdateMarkers()
        {
            foreach (var kv in _rows) UpdateMarker(kv.Value, kv.Key);
        }

        void UpdateMarker(ListRow row, object item)
            => row.Marker.IsVisible = SelectionMode == SelectionMode.Multiple && !(item is GroupResult) && SelectedItems.Contains(item);

        // ---------------- rows ----------------

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            if (DataSource != null) DataSource.Source = newValue;
            ResetRows();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset) { ResetRows(); return; }
            if (e.OldItems != null) foreach (var item in e.OldItems) DropRow(item);
        }

        void DropRow(object item)
        {
            if (item == null || !_rows.TryGetValue(item, out var row)) return;
            _rows.Remove(item);
            OnChildRemoved(row);
        }

        void ResetRows()
        {
            foreach (var row in _rows.Values.ToList()) OnChildRemoved(row);
            _rows.Clear();
        }

        Element MakeContent(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, this);
            return template?.CreateContent() as Element;
        }

        /// <summary>The row shown for an item or a group header (made on first use, then kept).</summary>
        ListRow GetRow(object item)
        {
            if (item == null) return null;
            if (_rows.TryGetValue(item, out var row)) return row;
            row = new ListRow { BindingContext = item };
            if (item is GroupResult g)
                row.Add(MakeContent(GroupHeaderTemplate, item) ?? new Label { Text = g.Key?.ToString() });
            else
            {
                row.Add(MakeContent(ItemTemplate, item) ?? new Label { Text = item.ToString() });
                if (AllowSwiping)
                    foreach (var template in new[] { LeftSwipeTemplate, RightSwipeTemplate })
                    {
                        var swipe = MakeContent(template, item);
                        if (swipe == null) continue;
                        HookSwipeButtons(swipe, item);
                        row.Add(swipe);
                    }
                row.Add(row.Marker);
            }
            _rows[item] = row;
            OnChildAdded(row);
            UpdateMarker(row, item);
            return row;
        }

        void HookSwipeButtons(Element e, object item)
        {
            if (e is Button b) b.Pressed += (s, a) => OnSwipe(item);
            else if (e is ImageButton ib) ib.Pressed += (s, a) => OnSwipe(item);
            foreach (var c in e.LogicalChildren) HookSwipeButtons(c, item);
        }

        void OnSwipe(object item)
        {
            if (ReferenceEquals(_swipedItem, item)) return;
            _swipedItem = item;
            SwipeStarted?.Invoke(this, new SwipeStartedEventArgs(item));
        }

        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_rows.Values);

        // ---------------- the host ----------------

        IEnumerable<object> IHostItemsView.HostItems
        {
            get
            {
                var list = new List<object>();
                if (DataSource == null) { if (ItemsSource is IEnumerable items) list.AddRange(items.Cast<object>()); return list; }
                if (DataSource.Groups.Count == 0) { list.AddRange(DataSource.DisplayItems); return list; }
                foreach (var g in DataSource.Groups)
                {
                    list.Add(g);
                    if (g.IsExpand) list.AddRange(g.Items);
                }
                return list;
            }
        }

        Element IHostItemsView.HostRowFor(object item) => GetRow(item);

        void IHostItemsView.HostTap(object item)
        {
            if (item is GroupResult g)
            {
                var header = GetRow(g).Parts.FirstOrDefault() as View;
                var tap = header?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null) tap.SendTapped(header);
                else if (AllowGroupExpandCollapse) g.IsExpand = !g.IsExpand;
                return;
            }
            SendItemTapped(item);
            // Syncfusion raises ItemDoubleTapped only for a real double tap; here one tap raises
            // it right after the tap steps, and CurrentItem is set to the same item twice.
            if (ItemTapped == null && ItemDoubleTapped != null) SendItemDoubleTapped(item);
        }

        /// <summary>One printed row: the template content (+ swipe contents) and the "(selected)" mark (Multiple).</summary>
        sealed class ListRow : View
        {
            readonly List<Element> _parts = new List<Element>();
            public readonly Label Marker = new Label { Text = "(selected)", IsVisible = false };
            public IReadOnlyList<Element> Parts => _parts;
            public void Add(Element part) { _parts.Add(part); OnChildAdded(part); }
            public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(_parts);
        }
    }
}

namespace Syncfusion.ListView.XForms.Control.Helpers
{
    public static class SfListViewHelpers
    {
        /// <summary>The list's scroll view (ScrollY is the offset last scrolled to).</summary>
        public static ScrollView GetScrollView(this SfListView listView) => listView?.ScrollView;
    }
}
