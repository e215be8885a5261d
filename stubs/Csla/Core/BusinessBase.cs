// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: the editable business object
// (status flags, Mark*, Get/SetProperty(+Convert), BypassPropertyChecks, rules, n-level undo, save).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Csla.Reflection;
using Csla.Rules;

namespace Csla.Core
{
    [Serializable]
    public abstract class BusinessBase : ManagedObjectBase, IChildObject
    {
        private bool _isNew = true;
        private bool _isDirty = true;
        private bool _isDeleted;
        private bool _isChild;
        private int _bypassCount;
        private BusinessRules _businessRules;
        private List<UndoState> _undoStack;

        protected BusinessBase() { }

        #region Status

        [Browsable(false)]
        public bool IsNew => _isNew;

        [Browsable(false)]
        public bool IsDeleted => _isDeleted;

        [Browsable(false)]
        public bool IsChild => _isChild;

        /// <summary>This object's own fields changed (children not counted).</summary>
        [Browsable(false)]
        public virtual bool IsSelfDirty => _isDirty;

        /// <summary>This object or any child object changed.</summary>
        [Browsable(false)]
        public virtual bool IsDirty => IsSelfDirty || ChildObjects().Any(c => c.IsDirty);

        /// <summary>No broken rule of severity Error on this object itself.</summary>
        [Browsable(false)]
        public virtual bool IsSelfValid => BusinessRules.IsValid;

        /// <summary>This object and all child objects are valid.</summary>
        [Browsable(false)]
        public virtual bool IsValid => IsSelfValid && ChildObjects().All(c => c.IsValid);

        /// <summary>
        /// IsSavable here is only IsDirty and IsValid, unlike CSLA, which also requires that the
        /// user may edit, create or delete the object and that the object is not busy.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsSavable => IsDirty && IsValid;

        /// <summary>Number of BeginEdit calls not yet matched by ApplyEdit or CancelEdit.</summary>
        private int EditLevel => _undoStack?.Count ?? 0;

        private IEnumerable<IChildObject> ChildObjects() => Fields.Values.OfType<IChildObject>();

        #endregion

        #region Mark*

        protected virtual void MarkNew()
        {
            _isNew = true;
            _isDeleted = false;
            MarkDirty();
        }

        protected virtual void MarkOld()
        {
            _isNew = false;
            MarkClean();
        }

        protected void MarkClean()
        {
            _isDirty = false;
            OnUnknownPropertyChanged();
            OnMetaPropertyChanged(nameof(IsDirty));
        }

        /// <summary>A state of the object itself (IsDirty ...) has changed.</summary>
        protected virtual void OnMetaPropertyChanged(string propertyName) { }

        protected void MarkDirty()
        {
            MarkDirty(false);
        }

        private void MarkDirty(bool suppressEvent)
        {
            _isDirty = true;
            if (!suppressEvent) OnUnknownPropertyChanged();
            OnMetaPropertyChanged(nameof(IsDirty));
        }

        protected void MarkDeleted()
        {
            _isDeleted = true;
            MarkDirty();
        }

        protected void MarkAsChild()
        {
            _isChild = true;
        }

        /// <summary>Marks a root object for deletion; the next Save deletes it.</summary>
        public void Delete()
        {
            if (IsChild)
                throw new InvalidOperationException("A child object can not be deleted directly; remove it from its parent list.");
            MarkDeleted();
        }

        internal void PortalMarkNew() => MarkNew();
        internal void PortalMarkOld() => MarkOld();
        internal void PortalMarkAsChild() => MarkAsChild();
        void IChildObject.MarkChild() => MarkAsChild();
        internal void DeleteChild() => MarkDeleted();

        /// <summary>
        /// An empty body: the parent is not kept, unlike CSLA, which stores it so that the child
        /// can reach its parent.
        /// </summary>
        void IChildObject.SetParent(object parent) { }

        #endregion

        #region Properties

        /// <summary>While the returned scope is open, SetProperty only stores (and marks dirty): no rules, no events.</summary>
        protected IDisposable BypassPropertyChecks => new BypassScope(this);

        private bool IsBypassingPropertyChecks => _bypassCount > 0;

        [Serializable]
        private sealed class BypassScope : IDisposable
        {
            private BusinessBase _target;

            internal BypassScope(BusinessBase target)
            {
                _target = target;
                _target._bypassCount++;
            }

            public void Dispose()
            {
                if (_target == null) return;
                _target._bypassCount--;
                _target = null;
            }
        }

        protected P GetProperty<P>(PropertyInfo<P> propertyInfo) => ReadProperty(propertyInfo);

        /// <summary>Gets the field (type F) converted to P.</summary>
        protected P GetPropertyConvert<F, P>(PropertyInfo<F> propertyInfo) => ReadPropertyConvert<F, P>(propertyInfo);

        protected void SetProperty<P>(PropertyInfo<P> propertyInfo, P newValue)
        {
            SetPropertyValue(propertyInfo, NormalizeValue(propertyInfo, newValue));
        }

        /// <summary>Sets the property (type P) from a value of type V, converted.</summary>
        protected void SetPropertyConvert<P, V>(PropertyInfo<P> propertyInfo, V newValue)
        {
            SetProperty(propertyInfo, ValueConverter.ConvertTo<P>(newValue));
        }

        private void SetPropertyValue(IPropertyInfo propertyInfo, object newValue)
        {
            var exists = Fields.TryGetValue(propertyInfo, out var oldValue);
            if (!exists) oldValue = propertyInfo.DefaultValue;
            if (Equals(oldValue, newValue))
            {
                if (!exists) StoreValue(propertyInfo, newValue);
                return;
            }
            StoreValue(propertyInfo, newValue);
            if (IsBypassingPropertyChecks)
                _isDirty = true;
            else
                PropertyHasChanged(propertyInfo);
        }

        /// <summary>After SetProperty changed a value: marks dirty, checks the property's rules, raises PropertyChanged.</summary>
        protected virtual void PropertyHasChanged(IPropertyInfo property)
        {
            MarkDirty(true);
            var names = BusinessRules.CheckRules(property);
            OnPropertyChanged(property);
            foreach (var name in names)
                if (name != property.Name) OnPropertyChanged(name);
        }

        /// <summary>Old-CSLA identity value; not used by this stand-in itself.</summary>
        protected virtual object GetIdValue() => null;

        #endregion

        #region Rules

        protected BusinessRules BusinessRules => _businessRules ??= new BusinessRules(this);

        internal BusinessRules Rules => BusinessRules;

        /// <summary>Adds this type's rules with BusinessRules.AddRule; called once per type.</summary>
        protected virtual void AddBusinessRules() { }

        internal void InvokeAddBusinessRules() => AddBusinessRules();

        [Browsable(false)]
        public virtual BrokenRulesCollection BrokenRulesCollection => BusinessRules.GetBrokenRules();

        public BrokenRulesCollection GetBrokenRules() => BrokenRulesCollection;

        #endregion

        #region Undo

        [Serializable]
        private sealed class UndoState
        {
            internal Dictionary<string, object> Values;
            internal Dictionary<string, object> Fields;
            internal bool IsNew, IsDirty, IsDeleted;
        }

        /// <summary>Remembers the current values; CancelEdit goes back to them.</summary>
        public void BeginEdit()
        {
            ((IChildObject)this).CopyState();
        }

        /// <summary>Restores the values remembered by the last BeginEdit.</summary>
        public void CancelEdit()
        {
            ((IChildObject)this).UndoChanges();
            OnUnknownPropertyChanged();
        }

        /// <summary>Keeps the changes made since the last BeginEdit (nothing to do without one).</summary>
        public void ApplyEdit()
        {
            ((IChildObject)this).AcceptChanges();
        }

        void IChildObject.CopyState()
        {
            var state = new UndoState
            {
                Values = Fields.CopyValues(),
                Fields = UndoableFields.Read(this),
                IsNew = _isNew,
                IsDirty = _isDirty,
                IsDeleted = _isDeleted
            };
            (_undoStack ??= new List<UndoState>()).Add(state);
            foreach (var child in state.Values.Values.OfType<IChildObject>()) child.CopyState();
        }

        void IChildObject.UndoChanges()
        {
            if (EditLevel == 0) return;
            var state = _undoStack[_undoStack.Count - 1];
            _undoStack.RemoveAt(_undoStack.Count - 1);
            Fields.RestoreValues(state.Values);
            UndoableFields.Write(this, state.Fields);
            _isNew = state.IsNew;
            _isDirty = state.IsDirty;
            _isDeleted = state.IsDeleted;
            foreach (var child in state.Values.Values.OfType<IChildObject>()) child.UndoChanges();
            BusinessRules.CheckRules();
        }

        void IChildObject.AcceptChanges()
        {
            if (EditLevel > 0) _undoStack.RemoveAt(_undoStack.Count - 1);
            foreach (var child in ChildObjects()) child.AcceptChanges();
        }

        #endregion

        #region Data portal methods

        protected virtual void DataPortal_Insert()
        {
            throw new NotSupportedException(GetType().Name + " does not implement DataPortal_Insert.");
        }

        protected virtual void DataPortal_Update()
        {
            throw new NotSupportedException(GetType().Name + " does not implement DataPortal_Update.");
        }

        protected virtual void DataPortal_DeleteSelf()
        {
            throw new NotSupportedException(GetType().Name + " does not implement DataPortal_DeleteSelf.");
        }

        /// <summary>Saves through the local data portal: deleted -> DataPortal_DeleteSelf, new -> DataPortal_Insert, else DataPortal_Update.</summary>
        internal void SaveObject()
        {
            if (IsChild)
                throw new InvalidOperationException("A child object can not be saved directly; save its parent.");
            if (EditLevel > 0)
                throw new InvalidOperationException("The object is still being edited (BeginEdit without ApplyEdit or CancelEdit).");
            if (!IsValid && !IsDeleted)
                throw new ValidationException("The object is not valid and can not be saved: " + BrokenRulesCollection);
            if (!IsDirty) return;
            if (IsDeleted)
            {
                if (!IsNew) DataPortal_DeleteSelf();
                MarkNew();
            }
            else if (IsNew)
            {
                // Insert, update and delete run on this very instance, which Save then returns,
                // unlike CSLA, whose data portal by default works on a clone and returns a new
                // object, so that callers must use the result of Save.
                DataPortal_Insert();
                MarkOld();
            }
            else
            {
                DataPortal_Update();
                MarkOld();
            }
        }

        #endregion
    }

    /// <summary>The plain instance fields that undo remembers: those declared by the callers' classes, less [NotUndoable] and [NonSerialized] ones.</summary>
    internal static class UndoableFields
    {
        private static IEnumerable<FieldInfo> Of(Type type)
        {
            for (var t = type; t != null && t.Assembly != typeof(UndoableFields).Assembly; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsDefined(typeof(NotUndoableAttribute), false)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    yield return f;
                }
            }
        }

        private static string Key(FieldInfo f) => f.DeclaringType.FullName + "!" + f.Name;

        internal static Dictionary<string, object> Read(object target)
        {
            var values = new Dictionary<string, object>();
            foreach (var f in Of(target.GetType())) values[Key(f)] = f.GetValue(target);
            return values;
        }

        internal static void Write(object target, Dictionary<string, object> values)
        {
            foreach (var f in Of(target.GetType()))
                if (!f.IsInitOnly && values.TryGetValue(Key(f), out var v)) f.SetValue(target, v);
        }
    }
}
