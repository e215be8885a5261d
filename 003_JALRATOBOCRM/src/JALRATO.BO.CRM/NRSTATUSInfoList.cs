/*
 * Serves NRSTATUS info records as a read-only list loaded through the CSLA data portal, with a
 * static cache tied to the current master entity code. Unfiltered requests reuse the cached list
 * when its entity code still matches; filtered requests build SQL from a system query definition
 * and always fetch. DataPortal_Fetch runs either that SQL or a default query on a per-entity
 * table, and records the entity code in _DTB, which later filtered fetches reuse. A
 * case-insensitive dictionary keyed by each item's ToString serves single-record lookups, and
 * InvalidateCache drops both the list and the dictionary.
 */
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using System.Collections.Generic;
using System;
using System.Data;
using System.Threading.Tasks;

namespace JALRATO.BO.CRM
{
    [Serializable]
    public class NRSTATUSInfoList : ReadOnlyListBase<NRSTATUSInfoList, NRSTATUSInfo>
    {
        #region Factory Methods

        [RunLocal]
        [Create]
        private void Create() { }

        /// <summary>
        /// Entity code of the most recent load; filtered fetches pass it as Criteria.DB, so before
        /// any load it is empty.
        /// </summary>
        static string _DTB = string.Empty;
        /// <summary>
        /// The cached _list counts as valid only while this equals the current master entity code.
        /// </summary>
        static string _listDTB = string.Empty;
        [NonSerialized]
        static NRSTATUSInfoList _list = null;
        [NotUndoable, NonSerialized]
        static object _lockObj = new object();

        public static async Task<NRSTATUSInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                string lDTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(NRSTATUS));
                NRSTATUSInfoList lList;
                // Reads the cache under the lock, so the list and its entity code are checked as
                // one pair.
                lock (_lockObj)
                    lList = (_list != null && _listDTB == lDTB) ? _list : null;
                if (lList == null)
                {
                    // Filters are empty here, so BuildSQLText returns an empty string and
                    // DataPortal_Fetch falls back to the default table query.
                    lList = await DataPortal.FetchAsync<NRSTATUSInfoList>(new Criteria { DB = lDTB, SqlText = Query.BuildSQLText(pFilters) });
                    lock (_lockObj)
                    {
                        _DTB = lDTB;
                        _list = lList;
                        _listDTB = lDTB;
                    }
                }
                return Helper.Transform.DataFilter.FilterInfoList<NRSTATUSInfoList>(lList, "", null);
            }
            else
                return Helper.Transform.DataFilter.FilterInfoList<NRSTATUSInfoList>(await FetchInfoListAsync(pFilters), "", null);
        }

        /// <summary>
        /// Synchronous twin of GetInfoListAsync with the same cache rules.
        /// </summary>
        public static NRSTATUSInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                string lDTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(NRSTATUS));
                NRSTATUSInfoList lList;
                lock (_lockObj)
                    lList = (_list != null && _listDTB == lDTB) ? _list : null;
                if (lList == null)
                {
                    lList = DataPortal.Fetch<NRSTATUSInfoList>(new Criteria { DB = lDTB, SqlText = Query.BuildSQLText(pFilters) });
                    lock (_lockObj)
                    {
                        _DTB = lDTB;
                        _list = lList;
                        _listDTB = lDTB;
                    }
                }
                return Helper.Transform.DataFilter.FilterInfoList<NRSTATUSInfoList>(lList, "", null);
            }
            else
                return Helper.Transform.DataFilter.FilterInfoList<NRSTATUSInfoList>(FetchInfoList(pFilters), "", null);
        }

        /// <summary>
        /// Uses _DTB, the code of the last load, rather than reading the current master entity
        /// code.
        /// </summary>
        static async Task<NRSTATUSInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            string lSqlText = Query.BuildSQLText(pFilters);
            return await DataPortal.FetchAsync<NRSTATUSInfoList>(new Criteria { DB = _DTB, SqlText = lSqlText });
        }

        static NRSTATUSInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            string lSqlText = Query.BuildSQLText(pFilters);
            return DataPortal.Fetch<NRSTATUSInfoList>(new Criteria { DB = _DTB, SqlText = lSqlText });
        }
        #endregion

        [Serializable]
        class Criteria : CRB<Criteria>          // Inherits CriteriaBase
        {
            /// <summary>
            /// The empty default makes DataPortal_Fetch use the full-table query.
            /// </summary>
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, string.Empty);
            public string SqlText
            {
                get { return ReadProperty(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }
        }

        [NonSerialized]
        static Dictionary<string, NRSTATUSInfo> _dic;
        static string _dicDTB = string.Empty;

        /// <summary>
        /// On a miss it returns null, or a placeholder for the key from
        /// NRSTATUSInfo.EmptyNRSTATUSInfo when EmptyInfo is true.
        /// </summary>
        public static async Task<NRSTATUSInfo> GetNRSTATUSInfoAsync(string pLineNo, bool EmptyInfo = false)
        {
            NRSTATUSInfo Value;
            bool lResult = (await GetInfoDicAsync()).TryGetValue(pLineNo, out Value);
            if (lResult)
                return Value;
            else
                return EmptyInfo ? NRSTATUSInfo.EmptyNRSTATUSInfo(pLineNo) : null;
        }

        public static async Task<bool> ContainsCodeAsync(string pLineNo)
        {
            return (await GetInfoDicAsync()).ContainsKey(pLineNo);
        }

        /// <summary>
        /// Nulling both caches forces the next call to refetch; the stored entity codes are left as
        /// they are.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }

        [Serializable()]
        private class Query
        {
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                // The empty result tells DataPortal_Fetch to use its default query.
                if (pFilters == null || pFilters.Count == 0) return string.Empty;
                QD.QD lQD = QD.QD.GetSystemQD("NRSTATUS_QUERY");
                lQD.Descriptn = "System query";
                lQD.AnalQ0 = "NRSTATUS";
                lQD.InsertUpdateFilterDictionary(pFilters);
                // The "$Entity" system key picks the entity for the query, defaulting to empty.
                lQD.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
                lQD.AddSelectedField("*");
                return lQD.BuildSQL("", "");
            }
        }

        void DataPortal_Fetch(Criteria criteria)
        {
            _DTB = criteria.DB;
            lock (_lockObj)
            {
                // Loading needs the list writable and its change events silenced; both are
                // restored once all rows are added.
                RaiseListChangedEvents = false;
                IsReadOnly = false;

                using (var cn = ConnectionFactory.GetDBConnection(true))
                {
                    using (var cm = cn.CreateSQLCommand(CommandType.Text))
                    {
                        cm.CommandType = CommandType.Text;

                        // With DB "ABC" and no SqlText, the command is "SELECT * FROM
                        // pbs_CRM_NREADSTATUS_ABC".
                        cm.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_NREADSTATUS_" + criteria.DB : criteria.SqlText;
                        using (var dr = new SafeDataReader(cm.ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                NRSTATUSInfo info = NRSTATUSInfo.GetNRSTATUSInfo(dr);
                                Add(info);
                            }
                        }
                    }
                }

                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }

        static async Task<Dictionary<string, NRSTATUSInfo>> GetInfoDicAsync()
        {
            var dic = _dic;
            // The entity code is checked on every call, so a switch of master entity rebuilds the
            // map.
            if (dic == null || _dicDTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(NRSTATUS)))
            {
                _dicDTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(NRSTATUS));
                NRSTATUSInfoList ic = await GetInfoListAsync(null);
                dic = new Dictionary<string, NRSTATUSInfo>(StringComparer.OrdinalIgnoreCase);
                // Keys ignore case, so items whose ToString values differ only by case, or repeat,
                // keep just the first item.
                foreach (NRSTATUSInfo di in ic)
                    if (!dic.ContainsKey(di.ToString()))
                        dic.Add(di.ToString(), di);
                // Published only after it is complete, so callers never see a half-built map.
                _dic = dic;
            }
            return dic;
        }

    }
}
