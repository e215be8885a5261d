/*
 * Loads contract rows as a read-only CSLA list of CTRInfo items, either from a REST API or by SQL
 * through the data portal, and keeps two static caches. Unfiltered list requests reuse one cached
 * list, and single-item lookups use a case-insensitive dictionary keyed by each item's ToString().
 * Each cache records the master entity code it was built for and reloads when that code changes or
 * after InvalidateCache clears it. Filtered requests skip the caches: Query.BuildSQLText turns the
 * filters into SQL and DataPortal_Fetch runs it under a lock, because it writes the shared _DTB
 * field.
 */
using Csla;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using static JALRATO.Ctx;
using JALRATO.CORE;
using JALRATO.QD;
using JALRATO.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace JALRATO.BO.RE
{
    [System.SerializableAttribute]
    public class CTRInfoList : ReadOnlyListBase<CTRInfoList, CTRInfo>
    {
        /// <summary>
        /// Lookup cache built by GetInfoDic or GetInfoDicAsync; keys compare ordinally ignoring
        /// case, so "C01" and "c01" find the same entry.
        /// </summary>
        [NonSerialized]
        private static Dictionary<string, CTRInfo> _dic;






        /// <summary>
        /// Entity code the next SQL fetch sends as criteria.DB; the Get methods set it before an
        /// unfiltered fetch, and filtered fetches use whatever value it last held.
        /// </summary>
        private static string _DTB = string.Empty;
        /// <summary>
        /// Entity code _list was loaded for; a mismatch with the current master entity code forces
        /// a reload.
        /// </summary>
        private static string _listDTB = string.Empty;
        /// <summary>
        /// Entity code _dic was built for, checked the same way as _listDTB but separately, so the
        /// two caches can reload at different times.
        /// </summary>
        private static string _dicDTB = string.Empty;
        [NonSerialized]
        private static CTRInfoList _list = null;
        /// <summary>
        /// Guards DataPortal_Fetch so concurrent fetches do not interleave writes to _DTB.
        /// </summary>
        [NonSerialized][NotUndoable]
        private static Object _lockObj = new Object();
        /// <summary>
        /// Empty create handler; ReadJSON calls DataPortal.Create to get an empty list to fill.
        /// </summary>
        [RunLocal()]
        [Create()]
        private void Create()
        {

        }



        /// <summary>
        /// With null or empty filters, returns the cached list, fetching it first if it is missing
        /// or was loaded for another entity code; any other filters trigger a fresh fetch whose
        /// result is not cached.
        /// </summary>
        public async static Task<CTRInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                if ((_list == null) || (_listDTB != EntityInfo.GetMasterEntityCode(typeof(CTR))))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(CTR));
                    _listDTB = _DTB;
                    _list = await FetchInfoListAsync(pFilters);
                }
                return DataFilter.FilterInfoList<CTRInfoList>(_list, "Dag", pFilters);
            }
            else
                return DataFilter.FilterInfoList<CTRInfoList>(await FetchInfoListAsync(pFilters), "Dag", pFilters);
        }

        /// <summary>
        /// Synchronous twin of GetInfoListAsync with the same caching rules.
        /// </summary>
        public static CTRInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                if ((_list == null) || (_listDTB != EntityInfo.GetMasterEntityCode(typeof(CTR))))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(CTR));
                    _listDTB = _DTB;
                    _list = FetchInfoList(pFilters);
                }
                return DataFilter.FilterInfoList<CTRInfoList>(_list, "Dag", pFilters);
            }
            else
                return DataFilter.FilterInfoList<CTRInfoList>(FetchInfoList(pFilters), "Dag", pFilters);
        }

        /// <summary>
        /// Uses the REST API when configuration enables it for the CTR type name; otherwise it
        /// builds SQL, which is empty when there are no filters, so DataPortal_Fetch falls back to
        /// its default query.
        /// </summary>
        private async static Task<CTRInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(CTR).ToString()))
                return await APIDataPortalFetchAsync(pFilters);

            string sqlText = Query.BuildSQLText(pFilters);
            return await DataPortal.FetchAsync<CTRInfoList>(new QueryCriteria { DB = _DTB, SqlText = sqlText });
        }
        private static CTRInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(CTR).ToString()))
                return APIDataPortalFetch(pFilters);

            string sqlText = Query.BuildSQLText(pFilters);
            return DataPortal.Fetch<CTRInfoList>(new QueryCriteria { DB = _DTB, SqlText = sqlText });
        }

        /// <summary>
        /// Looks the id up in the cached dictionary, ignoring case; on a miss, EmptyInfo true
        /// returns a placeholder from CTRInfo.EmptyCTRInfo, otherwise null. For example, if the
        /// cache holds "C001", a call with "c001" returns that item.
        /// </summary>
        public static CTRInfo GetCTRInfo(string pContractId, bool EmptyInfo = false)
        {
            if (GetInfoDic().TryGetValue(pContractId, out CTRInfo info))
                return info;
            else if (EmptyInfo)
                return CTRInfo.EmptyCTRInfo(pContractId);
            else
                return null;
        }

        public async static Task<CTRInfo> GetCTRInfoAsync(string pContractId, bool EmptyInfo = false)
        {
            Dictionary<string, CTRInfo> dic = await GetInfoDicAsync();
            if (dic.TryGetValue(pContractId, out CTRInfo info))
                return info;
            else if (EmptyInfo)
                return CTRInfo.EmptyCTRInfo(pContractId);
            else
                return null;
        }

        /// <summary>
        /// Loads or reuses the dictionary cache first, so the answer reflects the current entity
        /// code and the same case-insensitive key rules.
        /// </summary>
        public async static Task<bool> ContainsCodeAsync(string pContractId)
        {
            Dictionary<string, CTRInfo> dic = await GetInfoDicAsync();
            return dic.ContainsKey(pContractId);
        }



        /// <summary>
        /// Nulling both caches is enough to force a refetch, because each Get method reloads
        /// whenever its cache is null, whatever the stored entity code.
        /// </summary>
        internal static void InvalidateCache()
        {
            CTRInfoList._list = null;
            CTRInfoList._dic = null;
        }




        #region InfoList API

        private async static Task<CTRInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
            JALRATO.API.APIListReader reader = await JALRATO.API.RESTDataPortal.FetchAsync<JALRATO.API.APIListReader>("pbs_bo_re_ctr", pFilters);
            return ReadJSON(reader);
        }
        private static CTRInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            JALRATO.API.APIListReader reader = JALRATO.API.RESTDataPortal.Fetch<JALRATO.API.APIListReader>("pbs_bo_re_ctr", pFilters);
            return ReadJSON(reader);
        }
        /// <summary>
        /// Returns an empty list when the reader or its Data is null. Otherwise it unlocks the list
        /// and turns off change events for the bulk add, then restores both, so callers get a
        /// read-only list.
        /// </summary>
        private static CTRInfoList ReadJSON(JALRATO.API.APIListReader reader)
        {
            CTRInfoList list = Csla.DataPortal.Create<CTRInfoList>();

            if (reader != null && reader.Data != null)
            {
                list.IsReadOnly = false;
                list.RaiseListChangedEvents = false;

                foreach (var row in reader.Data)
                {
                    CTRInfo info = CTRInfo.GetCTRInfo(row);
                    list.Add(info);
                }

                list.IsReadOnly = true;
                list.RaiseListChangedEvents = true;
            }

            return list;
        }

        #endregion



        #region InfoList FetchList
        /// <summary>
        /// Carries the SQL text to DataPortal_Fetch; the DB value it also carries is inherited from
        /// the base type.
        /// </summary>
        [Serializable()]
        private class QueryCriteria : CRB<QueryCriteria>
        {
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, "");
            public string SqlText
            {
                get { return ReadProperty<string>(SqlTextProperty); }
                set { LoadProperty<string>(SqlTextProperty, value); }
            }
        }

        /// <summary>
        /// Fills this list from SQL. It first copies criteria.DB into the shared _DTB, which is why
        /// the whole body holds _lockObj.
        /// </summary>
        private void DataPortal_Fetch(QueryCriteria criteria)
        {
            lock (_lockObj)
            {
                _DTB = criteria.DB;

                RaiseListChangedEvents = false;
                IsReadOnly = false;

                using (var ctx = ConnectionFactory.GetDBConnection(true))
                {
                    using (var cmd = ctx.CreateSQLCommand(CommandType.Text))
                    {
                        cmd.CommandType = CommandType.Text;
                        // Empty SQL text selects every pbs_CONTRACT row for the current entity
                        // code; non-empty text is run as given, with no parameters added.
                        cmd.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? @"SELECT * FROM pbs_CONTRACT WHERE DTB=@DTB" : criteria.SqlText;
                        if (string.IsNullOrWhiteSpace(criteria.SqlText))
                        {
                            var param = cmd.CreateParameter();
                            param.ParameterName = "@DTB";
                            // A null entity code is sent as DBNull rather than left unset.
                            param.Value = (object)_DTB ?? DBNull.Value;
                            cmd.Parameters.Add(param);
                        }

                        // SafeDataReader returns default values for null columns, so
                        // CTRInfo.GetCTRInfo does not have to check for DBNull.
                        using (var dr = new Csla.Data.SafeDataReader(cmd.ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                CTRInfo info = CTRInfo.GetCTRInfo(dr);
                                Add(info);
                            }
                        }
                    }
                }

                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }
        #endregion



        #region Info Cache
        /// <summary>
        /// Builds the dictionary from its own unfiltered fetch, independent of _list, and stores it
        /// only after it is complete, so readers never see a half-filled cache.
        /// </summary>
        private async static Task<Dictionary<string, CTRInfo>> GetInfoDicAsync()
        {
            if ((_dic == null) || (_dicDTB != EntityInfo.GetMasterEntityCode(typeof(CTR))))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(CTR));
                _dicDTB = _DTB;

                CTRInfoList infoList = await FetchInfoListAsync(null);
                var dic = new Dictionary<string, CTRInfo>(StringComparer.OrdinalIgnoreCase);

                foreach (CTRInfo item in infoList)
                {
                    // When two items share a key, the first one wins; the ContainsKey check keeps
                    // Add from throwing on the duplicate.
                    if (!dic.ContainsKey(item.ToString()))
                        dic.Add(item.ToString(), item);
                }
                _dic = dic;
                return dic;
            }

            return CTRInfoList._dic;
        }

        private static Dictionary<string, CTRInfo> GetInfoDic()
        {
            if ((_dic == null) || (_dicDTB != EntityInfo.GetMasterEntityCode(typeof(CTR))))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(CTR));
                _dicDTB = _DTB;

                CTRInfoList infoList = FetchInfoList(null);
                var dic = new Dictionary<string, CTRInfo>(StringComparer.OrdinalIgnoreCase);

                foreach (CTRInfo item in infoList)
                {
                    if (!dic.ContainsKey(item.ToString()))
                        dic.Add(item.ToString(), item);
                }
                _dic = dic;
                return dic;
            }

            return CTRInfoList._dic;
        }
        #endregion



        #region Query
        [Serializable()]
        class Query
        {
            /// <summary>
            /// Returns empty text for null or empty filters, which tells DataPortal_Fetch to use
            /// its default query. Otherwise it starts from the system query "CTR_QUERY" and loads
            /// the filters into it. It then sets the entity from the "$Entity" system key and
            /// builds a select-all SQL statement.
            /// </summary>
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                if (pFilters == null || pFilters.Count == 0)
                    return string.Empty;

                JALRATO.QD.QD qd = JALRATO.QD.QD.GetSystemQD("CTR_QUERY");
                qd.Descriptn = "System query";
                qd.AnalQ0 = "CTR";

                if (pFilters != null)
                {
                    // The friendly keys ContractType and InterestProfile are written back as
                    // AnalO8 and AnalO9 into the caller's own dictionary, so the caller sees these
                    // added entries after the call.
                    if (pFilters.ContainsKey("ContractType"))
                        pFilters.InsertUpdate("AnalO8", pFilters["ContractType"]);

                    if (pFilters.ContainsKey("InterestProfile"))
                        pFilters.InsertUpdate("AnalO9", pFilters["InterestProfile"]);
                }
                qd.InsertUpdateFilterDictionary(pFilters);

                qd.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);

                // If none of the supplied keys became a query filter, a CONTRACT_ID filter with
                // FilterFrom "<ALL>" is added so that the query still has a filter.
                if (qd.Filters.Count == 0)
                {
                    QD.Field field = QD.Field.GetField("", "CTR/CONTRACT_ID", ""
                        , "", false);
                    field.FilterFrom = "<ALL>";
                    qd.AddFilter(field);
                }

                qd.AddSelectedField("*");
                return qd.BuildSQL(string.Empty, string.Empty);
            }
        }
        #endregion
    } //CTRInfoList
}
