// Stand-in for Syncfusion.DataSource (DataSource, GroupDescriptor) and Syncfusion.DataSource.Extensions
// (GroupResult), written from how the Handover app uses them: SfListView.DataSource with Filter + RefreshFilter(),
// GroupDescriptors (PropertyName="CheckGroup" in XAML), Groups (Key, IsExpand, Count in group headers) and
// DisplayItems.
// The view is computed again when Source is set, when Source raises CollectionChanged, when GroupDescriptors
// change and on RefreshFilter(); setting Filter alone applies it at the next of these. Items are kept in source
// order; groups come in the order their first item appears and keep their IsExpand across refreshes. Only the
// first GroupDescriptor groups (the app sets one).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
    public class GroupDescriptor
    {
        public GroupDescriptor() { }
        public GroupDescriptor(string propertyName) { PropertyName = propertyName; }

        /// <summary>The item property (a dotted path is allowed) whose value is the group key.</summary>
        public string PropertyName { get; set; }

        /// <summary>Gives the key of an item; used instead of PropertyName when set.</summary>
        public Func<object, object> KeySelector { get; set; }

        public object GetKey(object item)
        {
            if (KeySelector != null) return KeySelector(item);
            object value = item;
            if (string.IsNullOrEmpty(PropertyName)) return null;
            foreach (var part in PropertyName.Split('.'))
            {
                if (value == null) return null;
                var p = value.GetType().GetProperty(part);
                if (p == null) return null;
                value = p.GetValue(value);
            }
            return value;
        }
    }

    public class DataSource : INotifyPropertyChanged
    {
        static readonly object NullKey = new object();
        readonly Dictionary<object, GroupResult> _groupsByKey = new Dictionary<object, GroupResult>();
        IEnumerable _source;

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The items shown (SfListView sets it to its ItemsSource).</summary>
        public IEnumerable Source
        {
            get => _source;
            set
            {
                if (ReferenceEquals(_source, value)) return;
                if (_source is INotifyCollectionChanged o) o.CollectionChanged -= OnSourceChanged;
                _source = value;
                if (_source is INotifyCollectionChanged n) n.CollectionChanged += OnSourceChanged;
                Refresh();
            }
        }

        /// <summary>Keeps the items it returns true for (applied by RefreshFilter).</summary>
        public Predicate<object> Filter { get; set; }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        /// <summary>The items that pass the filter, in display order (group by group when grouped).</summary>
        public IReadOnlyList<object> DisplayItems { get; private set; } = Array.Empty<object>();

        /// <summary>The groups (empty when there is no group descriptor).</summary>
        public IReadOnlyList<GroupResult> Groups { get; private set; } = Array.Empty<GroupResult>();

        public void RefreshFilter() => Refresh();

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        /// <summary>Computes DisplayItems and Groups again from Source, Filter and GroupDescriptors.</summary>
        public void Refresh()
        {
            var items = new List<object>();
            if (_source != null)
                foreach (var o in _source.Cast<object>().ToList())
                    if (Filter == null || Filter(o)) items.Add(o);
            if (GroupDescriptors.Count == 0)
            {
                Groups = Array.Empty<GroupResult>();
                DisplayItems = items;
            }
            else
            {
                var descriptor = GroupDescriptors[0];
                var groups = new List<GroupResult>();
                var members = new Dictionary<GroupResult, List<object>>();
                foreach (var item in items)
                {
                    var key = descriptor.GetKey(item) ?? NullKey;
                    if (!_groupsByKey.TryGetValue(key, out var g))
                        _groupsByKey[key] = g = new GroupResult(key == NullKey ? null : key);
                    if (!members.TryGetValue(g, out var list)) { members[g] = list = new List<object>(); groups.Add(g); }
                    list.Add(item);
                }
                foreach (var g in groups) g.SetItems(members[g]);
                Groups = groups;
                DisplayItems = groups.SelectMany(g => g.Items).ToList();
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayItems)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Groups)));
        }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    /// <summary>One group of a grouped DataSource: its key, items and whether it is expanded.</summary>
    public class GroupResult : INotifyPropertyChanged
    {
        bool _isExpand = true;

        internal GroupResult(object key) { Key = key; }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Key { get; }
        public IReadOnlyList<object> Items { get; private set; } = Array.Empty<object>();
        public int Count => Items.Count;

        public bool IsExpand
        {
            get => _isExpand;
            set { if (_isExpand == value) return; _isExpand = value; Changed(nameof(IsExpand)); }
        }

        internal void SetItems(List<object> items)
        {
            var countChanged = items.Count != Items.Count;
            Items = items;
            Changed(nameof(Items));
            if (countChanged) Changed(nameof(Count));
        }

        void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public override string ToString() => Key?.ToString() ?? "";
    }
}
