// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: the observable list that the
// business lists build on and that query objects hand to the UI as ItemsSource
// (RaiseListChangedEvents, IsReadOnly, AddNew/AddNewCore), plus the other collections the callers name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Csla.Core
{
    /// <summary>A list the UI can bind to (ItemsSource of the query objects).</summary>
    public interface IObservableBindingList : IList, INotifyCollectionChanged, INotifyPropertyChanged
    {
        object AddNew();
    }

    [Serializable]
    public class ObservableBindingList<T> : ObservableCollection<T>, IObservableBindingList
    {
        private bool _raiseListChangedEvents = true;
        private bool _changedWhileSilent;
        private bool _isReadOnly;

        /// <summary>False: no CollectionChanged/PropertyChanged while loading; set back to true, one Reset is raised if anything changed.</summary>
        [Browsable(false)]
        public bool RaiseListChangedEvents
        {
            get => _raiseListChangedEvents;
            set
            {
                if (_raiseListChangedEvents == value) return;
                _raiseListChangedEvents = value;
                if (value && _changedWhileSilent)
                {
                    _changedWhileSilent = false;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        /// <summary>While true, adding, replacing or removing items throws NotSupportedException.</summary>
        [Browsable(false)]
        public bool IsReadOnly
        {
            get => _isReadOnly;
            protected set => _isReadOnly = value;
        }

        /// <summary>Adds a new item made by AddNewCore and returns it.</summary>
        public T AddNew() => AddNewCore();

        object IObservableBindingList.AddNew() => AddNew();

        protected virtual T AddNewCore()
        {
            var item = (T)Activator.CreateInstance(typeof(T), true);
            Add(item);
            return item;
        }

        private protected void CheckWritable()
        {
            if (_isReadOnly) throw new NotSupportedException("The list is read only.");
        }

        protected override void InsertItem(int index, T item)
        {
            CheckWritable();
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            CheckWritable();
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            CheckWritable();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            CheckWritable();
            base.ClearItems();
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            CheckWritable();
            base.MoveItem(oldIndex, newIndex);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_raiseListChangedEvents) base.OnCollectionChanged(e);
            else _changedWhileSilent = true;
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_raiseListChangedEvents) base.OnPropertyChanged(e);
        }
    }

    /// <summary>A BindingList (the callers use Add, AddingNew and enumeration).</summary>
    [Serializable]
    public class ExtendedBindingList<T> : BindingList<T>
    {
    }

    /// <summary>A serializable dictionary.</summary>
    [Serializable]
    public class MobileDictionary<K, V> : Dictionary<K, V>
    {
        public MobileDictionary() { }

        protected MobileDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
