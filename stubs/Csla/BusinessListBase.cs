// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: the editable child list
// (MEDIAs, HOCHIs, CPPs, FBKDs ...): removed items go to DeletedList, Parent is the owning object,
// AddNewCore makes the new line, status and undo cascade to the items.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Csla.Core;

namespace Csla
{
    /// <summary>
    /// Child list over ObservableBindingList. Inserting or replacing an item marks it as a child
    /// whose parent is this list. Removing, replacing or clearing calls DeleteChild on each
    /// affected item and keeps the ones that are not new in DeletedList, which IsDirty counts. Undo
    /// keeps a stack of item and deleted snapshots: CopyState pushes one and cascades, UndoChanges
    /// pops one and rebuilds both lists with _restoring set so nothing is re-marked or deleted, and
    /// AcceptChanges drops the top snapshot.
    /// </summary>
    [Serializable]
    public abstract class BusinessListBase<T, C> : ObservableBindingList<C>, IChildObject
        where T : BusinessListBase<T, C>
        where C : Core.BusinessBase
    {
        private List<C> _deletedList;
        private object _parent;
        private bool _isChild;
        private bool _restoring;
        private List<ListState> _undoStack;

        /// <summary>Items removed from the list that were already in the database.</summary>
        protected List<C> DeletedList => _deletedList ??= new List<C>();

        /// <summary>The object this list belongs to (set when the list is stored in its property).</summary>
        [Browsable(false)]
        public object Parent => _parent;

        [Browsable(false)]
        public bool IsChild => _isChild;

        protected void MarkAsChild()
        {
            _isChild = true;
        }

        void IChildObject.MarkChild() => MarkAsChild();

        /// <summary>An item or a removed item changed.</summary>
        [Browsable(false)]
        public virtual bool IsDirty => (_deletedList != null && _deletedList.Count > 0) || this.Any(item => item.IsDirty);

        [Browsable(false)]
        public virtual bool IsValid => this.All(item => item.IsValid);

        void IChildObject.SetParent(object parent) => _parent = parent;

        protected override C AddNewCore()
        {
            var item = DataPortal.CreateChild<C>();
            Add(item);
            return item;
        }

        protected override void InsertItem(int index, C item)
        {
            CheckWritable();
            if (!_restoring)
            {
                item.PortalMarkAsChild();
                ((IChildObject)item).SetParent(this);
            }
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, C item)
        {
            CheckWritable();
            var old = this[index];
            if (!_restoring && !ReferenceEquals(old, item))
            {
                item.PortalMarkAsChild();
                ((IChildObject)item).SetParent(this);
                Removed(old);
            }
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            CheckWritable();
            var item = this[index];
            base.RemoveItem(index);
            if (!_restoring) Removed(item);
        }

        protected override void ClearItems()
        {
            CheckWritable();
            var items = this.ToList();
            base.ClearItems();
            if (!_restoring) foreach (var item in items) Removed(item);
        }

        private void Removed(C item)
        {
            item.DeleteChild();
            if (!item.IsNew) DeletedList.Add(item);
        }

        #region Undo (cascaded from the owning object's BeginEdit / CancelEdit / ApplyEdit)

        [Serializable]
        private sealed class ListState
        {
            internal C[] Items;
            internal C[] Deleted;
        }

        void IChildObject.CopyState()
        {
            var state = new ListState { Items = this.ToArray(), Deleted = DeletedList.ToArray() };
            (_undoStack ??= new List<ListState>()).Add(state);
            foreach (var item in state.Items.Concat(state.Deleted)) ((IChildObject)item).CopyState();
        }

        void IChildObject.UndoChanges()
        {
            if (_undoStack == null || _undoStack.Count == 0) return;
            var state = _undoStack[_undoStack.Count - 1];
            _undoStack.RemoveAt(_undoStack.Count - 1);
            var wasReadOnly = IsReadOnly;
            _restoring = true;
            IsReadOnly = false;
            try
            {
                Clear();
                foreach (var item in state.Items) Add(item);
                DeletedList.Clear();
                DeletedList.AddRange(state.Deleted);
            }
            finally
            {
                _restoring = false;
                IsReadOnly = wasReadOnly;
            }
            foreach (var item in state.Items.Concat(state.Deleted)) ((IChildObject)item).UndoChanges();
        }

        void IChildObject.AcceptChanges()
        {
            if (_undoStack != null && _undoStack.Count > 0) _undoStack.RemoveAt(_undoStack.Count - 1);
            foreach (var item in this.Concat(DeletedList)) ((IChildObject)item).AcceptChanges();
        }

        #endregion
    }
}
