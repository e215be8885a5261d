// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: the typed editable business object
// (RegisterProperty, Save/SaveAsync, Clone).
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Csla.Serialization;

namespace Csla
{
    [Serializable]
    public abstract class BusinessBase<T> : Core.BusinessBase where T : BusinessBase<T>
    {
        #region RegisterProperty

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, string friendlyName = null, P defaultValue = default)
            => PropertyInfoManager.Register(propertyLambdaExpression, friendlyName, defaultValue, RelationshipTypes.None);

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambdaExpression, RelationshipTypes relationship)
            => PropertyInfoManager.Register(propertyLambdaExpression, null, default(P), relationship);

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, P>> propertyLambdaExpression, string friendlyName = null, P defaultValue = default)
            => PropertyInfoManager.Register(propertyLambdaExpression, friendlyName, defaultValue, RelationshipTypes.None);

        #endregion

        /// <summary>Saves the object (insert, update or delete) and returns it.</summary>
        public virtual T Save()
        {
            SaveObject();
            return (T)this;
        }

        public virtual async Task<T> SaveAsync()
        {
            return Save();
        }

        /// <summary>A deep copy (BinaryFormatter round trip).</summary>
        public virtual T Clone()
        {
            return (T)ObjectCloner.Clone(this);
        }
    }
}
