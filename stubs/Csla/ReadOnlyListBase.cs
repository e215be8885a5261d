// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: the read-only list (the *InfoList
// classes). Read only from the start: the fetch code sets IsReadOnly = false, adds, and sets it back.
using System;

namespace Csla
{
    [Serializable]
    public abstract class ReadOnlyListBase<T, C> : Core.ObservableBindingList<C> where T : ReadOnlyListBase<T, C>
    {
        protected ReadOnlyListBase()
        {
            IsReadOnly = true;
        }
    }
}
