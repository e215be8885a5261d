// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: the read-only business object
// (the *Info classes): registered properties read with Get/Read/LoadProperty (+Convert).
using System;

namespace Csla
{
    [Serializable]
    public abstract class ReadOnlyBase<T> : Core.ManagedObjectBase<T> where T : ReadOnlyBase<T>
    {
        protected P GetProperty<P>(PropertyInfo<P> propertyInfo) => ReadProperty(propertyInfo);

        /// <summary>Gets the field (type F) converted to P.</summary>
        protected P GetPropertyConvert<F, P>(PropertyInfo<F> propertyInfo) => ReadPropertyConvert<F, P>(propertyInfo);

        /// <summary>Overridden (empty) by some Info classes; a read-only object has no rules to run.</summary>
        protected virtual void AddBusinessRules() { }

        /// <summary>Old-CSLA identity value; not used by this stand-in itself.</summary>
        protected virtual object GetIdValue() => null;
    }
}
