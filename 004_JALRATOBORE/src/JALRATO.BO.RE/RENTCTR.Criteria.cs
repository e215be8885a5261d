using System;
using JALRATO.CORE;
using Csla;
using System.ComponentModel.DataAnnotations;
using JALRATO.Helper.Exceptions;
namespace JALRATO.BO.RE
{
    public partial class RENTCTR
    {
        #region Inner class
        /// <summary>
        /// Criteria for <see cref="RENTCTR"/> item
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            #region Properties
            public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);

            public string ContractId
            {
                get { return ReadProperty<string>(ContractIdProperty); }
                // LoadProperty stores the value without running business rules or authorization
                // checks, so the key is not validated when set.
                set { LoadProperty<string>(ContractIdProperty, value); }
            }

            #endregion

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String"/> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                // Trailing padding is dropped, so "C001   " becomes "C001"; a ContractId loaded as
                // null throws here.
                return ContractId.TrimEnd();
            }
        }

        #endregion
    }
}
