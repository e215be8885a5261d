// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: a criteria object with registered
// properties (Read/LoadProperty), passed to DataPortal.Create/Fetch/Delete.
using System;
using System.Linq.Expressions;

namespace Csla
{
    [Serializable]
    public abstract class CriteriaBase<T> : Core.ManagedObjectBase where T : CriteriaBase<T>
    {
        #region RegisterProperty

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, string friendlyName = null, P defaultValue = default)
            => PropertyInfoManager.Register(propertyLambdaExpression, friendlyName, defaultValue, RelationshipTypes.None);

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, RelationshipTypes relationship)
            => PropertyInfoManager.Register(propertyLambdaExpression, null, default(P), relationship);

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, string friendlyName, P defaultValue, RelationshipTypes relationship)
            => PropertyInfoManager.Register(propertyLambdaExpression, friendlyName, defaultValue, relationship);

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, P>> propertyLambdaExpression, string friendlyName = null, P defaultValue = default)
            => PropertyInfoManager.Register(propertyLambdaExpression, friendlyName, defaultValue, RelationshipTypes.None);

        protected static PropertyRegistration RegisterProperty(Expression<Func<T, object>> propertyLambdaExpression)
            => PropertyInfoManager.Pending(propertyLambdaExpression);

        #endregion
    }
}
