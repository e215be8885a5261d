/*
 * Lists customers that have handover records, with one row per customer code giving the number of
 * handovers and a comma-joined list of unit codes. SetParameters merges each call's parameters
 * into _filters and keeps the Dates criteria, defaulting to "<ALL>". GetBOListAsync re-keys those
 * filters under "PRO/", adds fixed filters, has Query.BuildSQLText turn them into SQL, runs it and
 * folds the rows by trimmed CLIENT_CODE. The list is rebuilt on every call rather than cached.
 */
using Csla;
using Csla.Serialization;
using JALRATO.CORE.Interfaces;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Interfaces;
using JALRATO.Interfaces;
using JALRATO.QD;
using JALRATO.SmartData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace JALRATO.BO.RE
{
    [LanletecCommand(Desc = "Customers having Handover")]
    public class CustomerHandover : BaseQueryBO
    {
        /// <summary>
        /// Accumulates across SetParameters calls; GetParams creates it lazily so it is never null
        /// when read.
        /// </summary>
        Dictionary<string, string> _filters;
        string _dateCriteria = "";

        Dictionary<string, CustomerHO> _list;

        protected override string APICommand => "pbs_bo_re_customerhandover";

        public override void SetParameters(Dictionary<string, string> param)
        {
            if (_filters == null)
            {
                _filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            _filters = _filters.Merge(param);
            // A missing Dates key keeps the previous criteria, and an empty one falls back to
            // "<ALL>".
            _dateCriteria = param.GetValueByKey("Dates", _dateCriteria);
            if (string.IsNullOrEmpty(_dateCriteria)) _dateCriteria = "<ALL>";

        }
        protected override Dictionary<string, string> GetParams()
        {
            if (_filters == null)
            {
                _filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            return _filters;
        }

        public override Type ChildrenType => typeof(CustomerHO);
        [Serializable]
        public class CustomerHO : IInfo
        {
            string IInfo.Code => CustomerId;
            string IInfo.Lookup => Handovers.ToString();
            string IInfo.Description => Customer;
            string IInfo.Status => Units;
            public string CustomerId { get; set; }
            public string Customer { get; set; }
            public int Handovers { get; set; }
            public string Units { get; set; }

            public override string ToString()
            {
                return CustomerId;
            }
        }

        public override Csla.Core.IObservableBindingList ItemsSource
        {
            get
            {
                if (_itemSource == null)
                {
                    _itemSource = new Csla.Core.ObservableBindingList<CustomerHO>();
                }
                return _itemSource;
            }
        }

        public async override Task<IList> GetBOListAsync()
        {
            var filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var itm in GetParams().CloneDic())
            {
                // Each stored filter is re-keyed under the "PRO/" path.
                filters.Add("PRO/" + itm.Key, itm.Value);
            }
            // InsertUpdate overrides any filter already stored under these keys. Add is used for
            // Status because every user key carries the "PRO/" prefix, so that key cannot already
            // exist.
            filters.InsertUpdate("CLIENT_CODE", "<>!");
            filters.InsertUpdate("WAITAPTM/PROPERTY_ID", "<>!");
            filters.InsertUpdate("WAITAPTM/APPOINTMENT_DATE", _dateCriteria);
            filters.Add("Status", "<>Cancel");


            AI.Wait(ResStrConst.LoadingItem("Handovers"), "...");
            _list = new Dictionary<string, CustomerHO>();
            var dt = await Database.SQLCommander.ExtractAsync(Query.BuildSQLText(filters));
            foreach (DataRow dr in dt.Rows)
            {
                var custCode = dr.GetString("CLIENT_CODE").Trim();
                // A repeated customer code adds to the existing row, e.g. two rows with units A
                // and B give Handovers 2 and Units "A,B".
                if (_list.ContainsKey(custCode))
                {
                    var cust = _list[custCode];
                    cust.Handovers = cust.Handovers + 1;
                    cust.Units = cust.Units + "," + dr.GetString("PROPERTY_CODE").Trim();
                }
                else
                {
                    var ci = new CustomerHO();
                    ci.CustomerId = custCode;
                    ci.Customer = dr.GetString("NAME").Trim();
                    // Handovers starts at 0, so a new row begins at 1.
                    ci.Handovers = ci.Handovers + 1;
                    ci.Units = dr.GetString("PROPERTY_CODE").Trim();
                    _list.Add(custCode, ci);
                }
            }
            return _list.Values.ToList();
        }

        [Serializable]
        class Query
        {
            /// <summary>
            /// Builds SQL from the "HOCHK_QUERY" system query, selecting client code, customer name
            /// and property code; returns an empty string when no filters are given, which
            /// GetBOListAsync never does because it always adds fixed filters.
            /// </summary>
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                if (pFilters == null || pFilters.Count == 0) return string.Empty;
                QD.QD ret = QD.QD.GetSystemQD("HOCHK_QUERY");
                ret.Descriptn = "System query";
                ret.AnalQ0 = "HOCHK";
                ret.InsertUpdateFilterDictionary(pFilters);
                // The optional "$Entity" system key selects the database that the query targets.
                ret.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
                ret.AddSelectedField("HOCHK/CLIENT_CODE");
                ret.AddSelectedField("HOCHK/CUS/NAME");
                ret.AddSelectedField("HOCHK/PROPERTY_CODE");
                return ret.BuildSQL("", "");
            }
        }
    }
}
