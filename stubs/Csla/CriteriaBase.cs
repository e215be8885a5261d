// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: a criteria object with registered
// properties (Read/LoadProperty), passed to DataPortal.Create/Fetch/Delete.
using System;

namespace Csla
{
    [Serializable]
    public abstract class CriteriaBase<T> : Core.ManagedObjectBase<T> where T : CriteriaBase<T>
    {
    }
}
