/*
 * Holds a read-only snapshot of one customer group for lists and lookups; all setters are private
 * to the class. An instance is filled from a reader row in the layout CustomerGroup writes (key
 * column plus compressed XML), from a field dictionary, or as a placeholder that carries only a
 * code. Through IInfo it exposes Name as the description, SeqCode as the lookup and an empty
 * status.
 */
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Helper.Expections;
using JALRATO.Helper.Extension;
using System;
using System.Collections.Generic;
using JALRATO.Services;
using System.ComponentModel;
using JALRATO.Interfaces;

namespace JALRATO.BO.CRM
{
    [Serializable]
    public class CustomerGroupInfo : RBOInfo<CustomerGroupInfo>, JALRATO.Interfaces.IInfo
    {
        #region " csla "

        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        [DataObjectField(true, false)]
        public string Code
        {
            get { return ReadProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public string Name
        {
            get { return ReadProperty(NameProperty); }
            private set { LoadProperty(NameProperty, value); }
        }

        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        public string Dag
        {
            get { return ReadProperty(DagProperty); }
            private set { LoadProperty(DagProperty, value); }
        }

        public static readonly PropertyInfo<string> SeqCodeProperty = RegisterProperty<string>(c => c.SeqCode);
        public string SeqCode
        {
            get { return ReadProperty(SeqCodeProperty); }
            private set { LoadProperty(SeqCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> AllowTaxCodeDuplicationProperty = RegisterProperty<string>(c => c.AllowTaxCodeDuplication);
        public bool AllowTaxCodeDuplication
        {
            get { return ReadProperty(AllowTaxCodeDuplicationProperty).ToBoolean(); }
            // Stores "Y" or "N", the same form CustomerGroup writes into its XML.
            private set { LoadProperty(AllowTaxCodeDuplicationProperty, value ? "Y" : "N"); }
        }

        #endregion

        #region " Overrides "

        public override string ToString()
        {
            // Trimmed code, e.g. "VIP  " becomes "VIP".
            return Code.TrimEnd();
        }

        #region " i Info "
        string IInfo.Description { get { return Name; } }
        /// <summary>
        /// Lookup maps to SeqCode, not to the code or the name.
        /// </summary>
        string IInfo.Lookup { get { return SeqCode; } }
        string JALRATO.Interfaces.IInfo.Status { get { return ""; } }
        #endregion

        #endregion

        #region " Factory methods "

        /// <summary>
        /// Placeholder that carries only the code, with every other field at its default;
        /// CustomerGroupInfoList returns it when an empty info is asked for on a missing code.
        /// </summary>
        internal static CustomerGroupInfo EmptyCustomerGroupInfo(string pCode = "")
        {
            var info = DataPortal.Create<CustomerGroupInfo>();
            info.LoadProperty(CodeProperty, pCode);
            return info;
        }

        /// <summary>
        /// Builds an info from a field dictionary by mapping its entries onto the matching
        /// properties.
        /// </summary>
        internal static CustomerGroupInfo GetCustomerGroupInfo(Dictionary<string, object> pDic)
        {
            var _Info = DataPortal.Create<CustomerGroupInfo>();
            DataMapper.Map(pDic, _Info, true);
            return _Info;
        }

        /// <summary>
        /// Reads one row the caller has already positioned: the code from KEY_FIELDS, then the
        /// other fields from the decompressed XML in PSM_DATA.
        /// </summary>
        protected override void FetchObject(SafeDataReader dr)
        {
            LoadProperty(CodeProperty, dr.GetString("KEY_FIELDS").TrimEnd());

            var _data = dr.GetString("PSM_DATA").TrimEnd();
            // Blank data leaves every field except the code unset; a decompression or parse
            // failure is caught and ignored.
            if (!string.IsNullOrWhiteSpace(_data))
            {
                try
                {
                    var _XML = System.Xml.Linq.XElement.Parse(Compressor.Decompress(_data));
                    Name = _XML.GetString("Name").TrimEnd();
                    Dag = _XML.GetString("Dag").TrimEnd();
                    SeqCode = _XML.GetString("SeqCode").TrimEnd();
                    AllowTaxCodeDuplication = _XML.GetString("AllowTaxCodeDuplication").ToBoolean();
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
