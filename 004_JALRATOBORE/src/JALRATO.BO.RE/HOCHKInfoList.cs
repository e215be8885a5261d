/*
 * Loads lists of HOCHKInfo rows either from the REST API, when AppConfig selects it for the HOCHK
 * type, or from SQL through the CSLA data portal. An unfiltered request is cached in static fields
 * tagged with the master entity code it was loaded for, and it reloads when that code changes. A
 * filtered request is fetched fresh each time. A case-insensitive dictionary keyed by line number
 * is built lazily from the cached list and serves single-row lookups. InvalidateCache clears both
 * caches, and a separate path reads the same rows from local SQLite storage without caching.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.API;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.QD;
using JALRATO.SmartData;

namespace JALRATO.BO.RE {
    [Serializable]
	public class HOCHKInfoList: ReadOnlyListBase<HOCHKInfoList, HOCHKInfo>
	{
		#region Variables
        
        /// <summary>
        /// Entity code of the cached list; it is also the DB value passed in Criteria for SQL
        /// fetches.
        /// </summary>
        private static string _DTB = string.Empty;
        [NonSerialized]
        private static HOCHKInfoList _list = null;
        /// <summary>
        /// A static lock, so SQL fetches for every instance of this list run one at a time.
        /// </summary>
        [NonSerialized]
        [NotUndoable()] private static Object _lockObj = new Object();
        [NonSerialized]
        private static Dictionary<string, HOCHKInfo> _dic = null;

        #endregion

		#region Factory Methods
        
        [RunLocal]
        [Create]
        private void Create()
        {
            
        }

        /// <summary>
        /// Carries the SQL text to DataPortal_Fetch; the DB value assigned alongside it belongs to
        /// the base type.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, "");
            public string SqlText
            {
                get { return ReadProperty(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }
        }

        [Serializable]
        private class Query
        {
            /// <summary>
            /// Starts from the system query definition, merges the caller's filters, takes the
            /// target entity from the "$Entity" system key (empty if absent) and selects all
            /// fields.
            /// </summary>
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                QD.QD _QDef = QD.QD.GetSystemQD("HOCHK_QUERY");
                _QDef.Descriptn = "System query";
                _QDef.AnalQ0 = "HOCHK";

                _QDef.InsertUpdateFilterDictionary(pFilters);

                _QDef.XL_DTB = pFilters.GetSystemKey("$Entity", String.Empty);
                _QDef.AddSelectedField("*");
                return _QDef.BuildSQL();
            }
        }

		public static async Task<HOCHKInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
		{
            // Only the unfiltered case uses the cache; any filter forces a fresh fetch that is not
            // stored.
            if (pFilters == null || pFilters.Count == 0)
            {
                // Reloads when nothing is cached yet or the master entity code has changed since
                // the last load.
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(HOCHK)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(HOCHK));
                    _list = await FetchInfoListAsync(pFilters);
                    // Clearing the dictionary makes GetInfoDicAsync rebuild it from the new list
                    // rather than serve stale rows.
                    _dic = null;
                }
                return _list.FilterInfoList(); 
            }

            var pInfoList = await FetchInfoListAsync(pFilters);

            return pInfoList.FilterInfoList();  
		}
        
        /// <summary>
        /// Synchronous twin of GetInfoListAsync with the same cache rules and the same shared
        /// static fields.
        /// </summary>
        public static HOCHKInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(HOCHK)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(HOCHK));
                    _list = FetchInfoList(pFilters);
                    _dic = null;
                }
                return _list.FilterInfoList(); 
            }
            
            var pInfoList = FetchInfoList(pFilters);

            return pInfoList.FilterInfoList();  
        }

        #endregion

        #region Factory Helpers

        private static async Task<HOCHKInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            // The source is chosen per call from configuration, so switching the setting takes
            // effect on the next fetch.
            if (AppConfig.UseAPIDataPortal(typeof(HOCHK).ToString()))
            {
                return await APIDataPortalFetchAsync(pFilters);
            }
            else
            {
                var _sqlText = HOCHKInfoList.Query.BuildSQLText(pFilters);
                // The SQL path sends the current _DTB, which the unfiltered path sets before it
                // fetches.
                return await DataPortal.FetchAsync<HOCHKInfoList>(new Criteria {DB = _DTB, SqlText = _sqlText});
            }
        }

        private static HOCHKInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(HOCHK).ToString()))
            {
                return APIDataPortalFetch(pFilters);
            }
            else
            {
                var _sqlText = HOCHKInfoList.Query.BuildSQLText(pFilters);
                return DataPortal.Fetch<HOCHKInfoList>(new Criteria {DB = _DTB, SqlText = _sqlText});
            }
        }

        #endregion

        #region Common Code
        
        public static async Task<HOCHKInfo> GetHOCHKInfoAsync(string pLineNo, Boolean EmptyInfo = false)
        {
                var pInfo = await GetInfoDicAsync();
                // A missing key returns an empty placeholder carrying the requested line number
                // when EmptyInfo is true, and null otherwise.
                if (pInfo.TryGetValue(pLineNo, out var _ret))
                    return _ret;
                else
                    return EmptyInfo ? HOCHKInfo.EmptyHOCHKInfo(pLineNo) : null;
        }
        
        public static async Task<Boolean> ContainsCodeAsync(string pLineNo)
        {
            var pInfo = await GetInfoDicAsync();
            return pInfo.ContainsKey(pLineNo);
        }

        /// <summary>
        /// Clearing both fields forces the next lookup or unfiltered list request to reload from
        /// the source.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }

        private static async Task<HOCHKInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
            APIListReader response = await RESTDataPortal.FetchAsync<APIListReader>("velvatix_bo_re_hochk", pFilters);
            return ReadJSON(response);
        }
        
        private static HOCHKInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            APIListReader response = RESTDataPortal.Fetch<APIListReader>("velvatix_bo_re_hochk", pFilters);
            return ReadJSON(response);
        }

        /// <summary>
        /// A null reader or null Data gives an empty list instead of an exception.
        /// </summary>
        private static HOCHKInfoList ReadJSON(APIListReader reader)
        {
            HOCHKInfoList _list = DataPortal.Create<HOCHKInfoList>();
            if (reader != null && reader.Data != null)
            {
                // The list is unlocked and change events are muted while rows are added, then both
                // are restored so callers get a read-only list.
                _list.IsReadOnly = false;
                _list.RaiseListChangedEvents = false;
                foreach (Dictionary<string, object> item in reader.Data)
                {
                    HOCHKInfo _child = HOCHKInfo.GetHOCHKInfo(item);
                    _list.Add(_child);
                }
                _list.IsReadOnly = true;
                _list.RaiseListChangedEvents = true;
            }
            return _list;
        }

        #endregion
        #region Data Access - Fetch
        
        /// <summary>
        /// Fills this instance in place; read-only mode and events are switched off for the load
        /// and restored at the end.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            lock (_lockObj)
            {
                RaiseListChangedEvents = false;
                IsReadOnly = false;
                using (var connection = ConnectionFactory.GetDBConnection(true))
                using (var command = connection.CreateSQLCommand(CommandType.Text))
                {
                    command.CommandType = CommandType.Text;
                    // When the query text is blank, it falls back to selecting every row of the
                    // entity-suffixed table named by criteria.DB whose REC_TYPE is 'H'.
                    command.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText)
                        ? "SELECT * FROM pbs_RE_HOCHKLIST_" + criteria.DB + " WHERE REC_TYPE='H' "
                        : criteria.SqlText;
                    using (var dr = new SafeDataReader(command.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            var _child = HOCHKInfo.GetHOCHKInfo(dr);
                            Add(_child);
                        }
                    }
                }

                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }

        #endregion

        private static async Task<Dictionary<string, HOCHKInfo>> GetInfoDicAsync()
        {
            var _result = _dic;
            // Rebuilds when there is no dictionary or the entity code changed; the rebuild goes
            // through the cached unfiltered list.
            if (_result == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(HOCHK)))
            {
                var _dataSource = await GetInfoListAsync(null);
                _result = new Dictionary<string, HOCHKInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (HOCHKInfo item in _dataSource)
                {
                    // On duplicate keys the first row wins, e.g. two rows with line number "5"
                    // keep only the earlier one.
                    if (!_result.ContainsKey(item.ToString()))
                    {
                        _result.Add(item.ToString(), item);
                    }
                }
                _dic = _result;
            }
            return _result;
        }

        #region LocalStorage

        /// <summary>
        /// Reads from SQLite with the same query builder, but the result is never cached and the
        /// fallback table uses the current master entity code directly instead of _DTB.
        /// </summary>
        public static HOCHKInfoList GetInfoList_FromLocalStorage(Dictionary<string, string> filters)
        {
            var _sqlText = HOCHKInfoList.Query.BuildSQLText(filters);
            HOCHKInfoList _list = DataPortal.Create<HOCHKInfoList>();
                
            // Events are muted and the list is unlocked before adding, mirroring DataPortal_Fetch.
            _list.RaiseListChangedEvents = false;
            _list.IsReadOnly = false;
            using (var connection = SqliteProvider.GetConnection())
            using (var command = connection.CreateSQLCommand(CommandType.Text))
            {
                command.CommandType = CommandType.Text;
                command.CommandText = string.IsNullOrWhiteSpace(_sqlText) ? "SELECT * FROM pbs_RE_HOCHKLIST_" + EntityInfo.GetMasterEntityCode(typeof(HOCHK)) + " WHERE REC_TYPE='H' " : _sqlText;
                using var dr = new SafeDataReader(command.ExecuteReader());
                while (dr.Read())
                {
                    var _child = HOCHKInfo.GetHOCHKInfo(dr);
                    _list.Add(_child);
                }
            }
            _list.IsReadOnly = true;
            _list.RaiseListChangedEvents = true;
            return _list;
        }

        #endregion
	}

}
