/*
 * Lists units from handover check rows filtered to record type D and internal status Corrective,
 * one line per unit with the count and list of its work orders. SetParameters merges caller
 * filters into a case-insensitive dictionary that GetParams returns. GetBOListAsync passes a clone
 * of those parameters to Query.BuildSQLText, which adds the fixed filters to a system query
 * definition. It then runs the SQL and folds the rows by unit code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace JALRATO.BO.RE
{
    using Csla;

    using JALRATO.Database;
    using JALRATO.CORE;
    using JALRATO.Helper;
    using JALRATO.Helper.Extension;
    using JALRATO.Interfaces;

    [LanletecCommand(Desc = "Handover with pending WO")]
    public class PendingWOs : BaseQueryBO
    {
        private Dictionary<string, string> _filters;


        protected override string APICommand
        {
            get
            {
                return "pbs_bo_re_pendingWOs";
            }
        }

        public override void SetParameters(Dictionary<string, string> param)
        {
            // Created on first use; each call merges the new parameters into those set by earlier
            // calls.
            if (_filters == null)
            {
                _filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            _filters = _filters.Merge(param);
        }

        protected override Dictionary<string, string> GetParams()
        {
            // GetParams can run before any SetParameters, so it also creates the empty dictionary.
            if (_filters == null)
            {
                _filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            return _filters;
        }


        public override Type ChildrenType => typeof(HOWO);
        public override Csla.Core.IObservableBindingList ItemsSource
        {
            get
            {
                if (_itemSource == null)
                    _itemSource = new Csla.Core.ObservableBindingList<HOWO>();
                return _itemSource;
            }
        }

        private Dictionary<string, HOWO> _list;
        public async override Task<IList> GetBOListAsync()
        {
            // The query is built from a clone of the stored filters.
            Dictionary<string, string> param = GetParams().CloneDic(true);

            AI.Wait(ResStrConst.LoadingItem("Handovers"), "...");

            // Rebuilt on every call; nothing is cached between loads.
            _list = new Dictionary<string, HOWO>();
            string sql = Query.BuildSQLText(param);
            var dt = await SQLCommander.ExtractAsync(sql);
            foreach (DataRow dr in dt.Rows)
            {
                // Rows are grouped by trimmed unit code. For example, rows U1/W1, U1/W2 and U2/W3
                // give U1 with count 2 and "W1,W2", and U2 with count 1 and "W3".
                string unitCode = dr.GetString("PROPERTY_CODE").Trim();

                if (_list.ContainsKey(unitCode))
                {
                    HOWO pWO = _list[unitCode];
                    pWO.WOCount++;
                    pWO.WorkOrders += "," + dr.GetString("WO_NUM").Trim();
                }
                else
                {
                    HOWO ho = new HOWO();
                    ho.UnitCode = unitCode;
                    // The caption comes from the first row seen for the unit.
                    ho.Description = dr.GetString("CAPTION").Trim();
                    ho.WOCount = 1;
                    ho.WorkOrders = dr.GetString("WO_NUM").Trim();

                    _list.Add(unitCode, ho);
                }
            }

            return _list.Values.ToList();
        }

        [Serializable]
        public class HOWO : IInfo
        {
            string IInfo.Code => UnitCode;

            string IInfo.Lookup => WOCount.ToString();

            string IInfo.Status => WorkOrders;

            public string UnitCode { get; set; }
            public string Description { get; set; }

            public int WOCount { get; set; }
            public string WorkOrders { get; set; }

            public override string ToString()
            {
                return UnitCode;
            }
        }

        [Serializable]
        private class Query
        {
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                // Starts from the stored system query definition, then applies the caller filters
                // and takes the target from the $Entity system key.
                QD.QD ret = QD.QD.GetSystemQD("HOCHK_QUERY");
                ret.Descriptn = "System query";
                ret.AnalQ0 = "HOCHI";
                ret.InsertUpdateFilterDictionary(pFilters);
                ret.XL_DTB = pFilters.GetSystemKey("$Entity");

                // Fixed filters on record type, internal status and work order number are added
                // after the caller filters.
                QD.Field rectypeF = QD.Field.GetField("", "HOCHI/REC_TYPE");
                rectypeF.FilterFrom = "D";
                rectypeF.IsFixFilter = true;
                ret.AddFilter(rectypeF);

                QD.Field statusf = QD.Field.GetField("", "HOCHI/INTERNAL_STATUS");
                statusf.FilterFrom = "Corrective";
                statusf.IsFixFilter = true;
                ret.AddFilter(statusf);

                QD.Field wof = QD.Field.GetField("", "HOCHI/WO_NUM");
                wof.FilterFrom = "<>!";
                wof.IsFixFilter = true;
                ret.AddFilter(wof);

                // Output.
                ret.AddSelectedField("HOCHI/PROPERTY_CODE");
                ret.AddSelectedField("HOCHI/PRO/CAPTION");
                ret.AddSelectedField("HOCHI/WO_NUM");


                return ret.BuildSQL();
            }

        }

    }
}
