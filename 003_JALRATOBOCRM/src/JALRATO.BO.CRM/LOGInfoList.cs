/*
 * Provides a read-only list of log entries, read either through a REST API portal or through SQL,
 * as configured for the LOG type. An unfiltered request is cached in static fields along with the
 * master entity code it was read for, and is reread when that code changes. A filtered request is
 * fetched fresh every time. Lookups by line number use a case-insensitive dictionary built lazily
 * from the cached list, and InvalidateCache clears both.
 */
using Csla;
using JALRATO.API;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static JALRATO.Ctx;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// Read only information list for LOG
    /// </summary>
    [Serializable]
    public class LOGInfoList : ReadOnlyListBase<LOGInfoList, LOGInfo>
    {
        #region " supports Cached / singletone / ro "

        #region Business Methods

        public static async Task<LOGInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            // Only an unfiltered call uses and fills the cache.
            if (pFilters == null || pFilters.Count == 0)//不帶过滤条件
            {
                // The cached list is reused only while the master entity code is unchanged;
                // switching entity forces a reread.
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(LOG)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(LOG));
                    // With null or empty filters, BuildSQLText returns an empty string, so
                    // DataPortal_Fetch falls back to selecting every row of the entity's log
                    // table.
                    _list = await FetchInfoListAsync(pFilters);
                    // The old dictionary was built from the previous list, so it is cleared here
                    // for GetInfoDicAsync to rebuild.
                    _dic = null;
                }
                return _list;
            }
            // Filtered results are returned without being cached.
            return await FetchInfoListAsync(pFilters);
        }

        private static async Task<LOGInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            // Configuration decides, by type name, whether to call the API instead of the
            // database.
            if (AppConfig.UseAPIDataPortal(typeof(LOG).ToString()))
            {
                return await APIDataPortalFetchAsync(pFilters);
            }
            var _QueryText = Query.BuildSQLText(pFilters);
            // QueryCriteria sets DB to the master entity code in its constructor; DataPortal_Fetch
            // uses it when no SQL text is given.
            return await DataPortal.FetchAsync<LOGInfoList>(new QueryCriteria { SqlText = _QueryText });
        }

        /// <summary>
        /// Synchronous twin of FetchInfoListAsync, with the same branching.
        /// </summary>
        private static LOGInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(LOG).ToString()))
            {
                return APIDataPortalFetch(pFilters);
            }
            var _QueryText = Query.BuildSQLText(pFilters);
            return DataPortal.Fetch<LOGInfoList>(new QueryCriteria { SqlText = _QueryText });
        }

        public static async Task<LOGInfo> GetLOGInfoAsync(string pLineNo, bool EmptyInfo = false)
        {
            LOGInfo _Info;
            var _InfoDic = await GetInfoDicAsync();
            // A missing line number gives null, or a placeholder holding it when EmptyInfo is
            // true; matching ignores case.
            return _InfoDic.TryGetValue(pLineNo, out _Info) ? _Info : (EmptyInfo ? LOGInfo.EmptyLOGInfo(pLineNo) : null);
        }

        /// <summary>
        /// Determines whether the info list contains certain code
        /// </summary>
        public static async Task<bool> ContainsCodeAsync(string pLineNo)
        {
            var _InfoDic = await GetInfoDicAsync();
            return _InfoDic.ContainsKey(pLineNo);
        }

        //新增UPDATE REMOVE方法时候 应当刷新
        internal static void InvalidateCache()
        {
            // Clears both fields, so the next unfiltered call or lookup fetches again.
            _list = null; _dic = null;
        }

        #endregion


        static async Task<LOGInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
            // Calls the API resource "pbs_bo_crm_log" with the same filters and converts the
            // returned rows.
            return ReadJSON(await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_crm_log", pFilters));
        }

        static private LOGInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            return ReadJSON(RESTDataPortal.Fetch<APIListReader>("pbs_bo_crm_log", pFilters));
        }

        /// <summary>
        /// Returns an empty list, not null, when the reader or its data is missing; otherwise it
        /// adds one item per row dictionary while the list is unlocked and change events are muted.
        /// </summary>
        private static LOGInfoList ReadJSON(APIListReader reader)
        {
            LOGInfoList _List = DataPortal.Create<LOGInfoList>();
            if (reader != null && reader.Data != null)
            {
                _List.IsReadOnly = false; _List.RaiseListChangedEvents = false;
                foreach (var dic in reader.Data)
                {
                    var _item = LOGInfo.GetLOGInfo(dic);
                    _List.Add(_item);
                }
                _List.IsReadOnly = true; _List.RaiseListChangedEvents = true;
            }
            return _List;
        }

        /// <summary>
        /// Empty create handler, so DataPortal.Create can build a blank list locally.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        private void DataPortal_Fetch(QueryCriteria criteria)
        {
            // The static lock lets only one fetch fill a list at a time.
            lock (_lockObj)
            {
                this.RaiseListChangedEvents = false; this.IsReadOnly = false;
                using (IDbConnection connection = ConnectionFactory.GetDBConnection(true))
                using (IDbCommand command = connection.CreateSQLCommand(System.Data.CommandType.Text))
                {
                    command.CommandType = System.Data.CommandType.Text;
                    // With no SQL text, the table name is built from the entity code, e.g. DB
                    // "ABC" selects from pbs_CRM_LOG_ABC.
                    command.CommandText =
                      string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_LOG_" + criteria.DB + " " : criteria.SqlText;

                    using (var dataReader = new Csla.Data.SafeDataReader(command.ExecuteReader()))
                    {
                        while (dataReader.Read())
                        {

                            LOGInfo _Info = LOGInfo.GetLOGInfo(dataReader);
                            Add(_Info);
                        }
                    }
                }
                //...return model
                this.IsReadOnly = true; this.RaiseListChangedEvents = true;
            }
        }

        /// <summary>
        /// Internal fetch tool method
        /// </summary>
        private static async Task<Dictionary<string, LOGInfo>> GetInfoDicAsync()
        {
            // Works on a local copy, so a concurrent InvalidateCache setting _dic to null does not
            // affect this call.
            var dic = _dic;
            if (dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(LOG)))
            {
                // This call may refetch and reset _dic when the entity changed, which is why the
                // new dictionary is assigned afterwards.
                var _InfoList = await GetInfoListAsync(null);
                dic = new Dictionary<string, LOGInfo>(System.StringComparer.OrdinalIgnoreCase);
                foreach (var i in _InfoList)
                {
                    // Keys are the items' ToString values; when keys collide, including ones
                    // differing only in case, the first item wins.
                    if (!dic.ContainsKey(i.ToString()))
                    {
                        dic.Add(i.ToString(), i);
                    }
                }
                _dic = dic;
            }
            return dic;
        }

        #endregion

        #region Data Access
        /// <summary>
        /// Master entity code the cached list was read for; it is compared on every unfiltered call
        /// and lookup.
        /// </summary>
        static string _DTB = string.Empty;
        [NonSerialized]//csla requirement
        static LOGInfoList _list = null;
        [NonSerialized]
        static Dictionary<string, LOGInfo> _dic;
        [NotUndoable] [NonSerialized] static object _lockObj = new object();
        /// <summary>
        /// 查询条件
        /// </summary>
        [Serializable]
        private class QueryCriteria : CRB<QueryCriteria>
        {
            /// <summary>
            /// Full SQL text to run; an empty value means read the whole table for DB.
            /// </summary>
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText);
            public string SqlText
            {
                get { return ReadProperty(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }
            public QueryCriteria()
            {
                DB = EntityInfo.GetMasterEntityCode(typeof(LOG));
            }
        }
        #endregion


        #region Private Tools

        /// <summary>
        /// 查询帮助方法
        /// </summary>
        [Serializable]
        private class Query
        {
            //动态构造post语句
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                if (pFilters == null || pFilters.Count == 0)
                {
                    return string.Empty;
                }
                // Starts from the system query definition LOG_QUERY and adds the filters to it.
                var _SQL = QD.QD.GetSystemQD("LOG_QUERY");
                _SQL.Descriptn = "System query";
                _SQL.AnalQ0 = "LOG";
                _SQL.InsertUpdateFilterDictionary(pFilters);
                // The "$Entity" system key from the filters, or an empty string, sets XL_DTB.
                _SQL.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
                // Selects all fields of the matching rows.
                _SQL.AddSelectedField("*");
                return _SQL.BuildSQL("", "");
            }

        }
        #endregion
    }
}
