/*
 * Loads and caches project records for the current master entity, either from SQL or from the API
 * data portal. An unfiltered request returns a shared cached list, and code lookups go through a
 * shared dictionary built from a fresh unfiltered fetch. Both caches are static, are reloaded when
 * the master entity code changes, and are cleared by InvalidateCache. Filtered requests are
 * fetched on every call and never cached.
 */
using System;
using System.Collections.Generic;
using Csla;
using Csla.Data;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using Csla.Reflection;

namespace JALRATO.BO.RE
{
    [Serializable]
    public class PRJInfoList : ReadOnlyListBase<PRJInfoList,PRJInfo>
    {
        #region Static and Constructor

        /// <summary>
        /// Master entity code used for the cached list and passed as the database for every fetch,
        /// filtered or not.
        /// </summary>
        static string _DTB = string.Empty;
        /// <summary>
        /// Master entity code the dictionary was built for; it is kept apart from _DTB so the list
        /// cache and the dictionary cache can each detect a change of entity.
        /// </summary>
        static string _dicDTB = string.Empty;
        /// <summary>
        /// Cached result of the last unfiltered fetch, shared by all callers.
        /// </summary>
        static PRJInfoList _list = null;

        /// <summary>
        /// Maps the trimmed project code to its record; rebuilt whenever it is null or the entity
        /// code changes.
        /// </summary>
        [NonSerialized]
        static Dictionary<string, PRJInfo> _dic = null;

        /// <summary>
        /// Serializes DataPortal_Fetch runs within this process, so concurrent fetches fill their
        /// lists one at a time.
        /// </summary>
        [NonSerialized]
        [NotUndoable]
        static object _lockObj = new object();

		#endregion 
		#region Factory Methods

        [RunLocal]
        [Create]
        void Create() { }

        /// <summary>
        /// Clear memory if info changed (ex, saving)
        /// </summary>
        internal static void InvalidateCache()
        {
            // Nulling both caches forces the next list or lookup call to fetch again; _DTB is left
            // as it is because every reload sets it anew.
            _list = null;
			_dic = null;
        }

        #endregion // Factory Methods

        #region Retrieval Methods

        /// <summary>
        /// Carries the database code (DB, from the base class) and an optional SQL text to
        /// DataPortal_Fetch.
        /// </summary>
        [Serializable]
        private class Criteria : JALRATO.CORE.CRB<Criteria>
        {
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, "");
            public string SqlText
            {
                get { return ReadProperty<string>(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }
        }


        /// <summary>
        /// Load a list of info using filters
        /// </summary>
        /// <param name="pFilters">Dictionnary of filters</param>
        /// <returns></returns>
        public static PRJInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            // Null and empty filters are treated alike: both go through the cached path.
            if (pFilters == null || pFilters.Count == 0)
            {
                // Refetches when nothing is cached yet or the master entity code has changed since
                // the last fetch.
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(PRJ)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(PRJ));
                    _list = FetchInfoList(pFilters);
                }
                return _list;
            }
            else
                return FetchInfoList(pFilters);
        }

        /// <summary>
        /// Returns the cached record for the code, or a placeholder when EmptyInfo is true, or
        /// otherwise null; the match is exact and case-sensitive on the trimmed code.
        /// </summary>
        public static PRJInfo GetPRJInfo(string pProjectCode, bool EmptyInfo = false)
        {
            PRJInfo result;
            if (GetInfoDic().TryGetValue(pProjectCode, out result))
                return result;
            if (EmptyInfo)
                return PRJInfo.EmptyPRJInfo(pProjectCode);
            return null;
        }

        public static bool ContainsCode(string pProjectCode)
        {
            return GetInfoDic().ContainsKey(pProjectCode);
        }

        private static PRJInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            // The API path ignores _DTB and passes the filters straight to the REST call; the SQL
            // path turns them into SQL text.
            if (AppConfig.UseAPIDataPortal(typeof(PRJ).ToString()))
                return APIDataPortalFetch(pFilters);
            else
            {
                // With no filters this yields an empty string, which makes DataPortal_Fetch fall
                // back to selecting the whole project table.
                string lSql = Query.BuildSQLText(pFilters);
                return DataPortal.Fetch<PRJInfoList>(new Criteria() { DB = _DTB, SqlText = lSql });
            }
        }


        /// <summary>
        /// Used to retrieve list of info via API Data Portal
        /// </summary>
        /// <param name="pFilters">Dictionary of filters</param>
        /// <returns></returns>
        private static PRJInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            // The list starts empty, so a null response or null Data returns an empty list and not
            // null.
            PRJInfoList lList = DataPortal.Create<PRJInfoList>();
            var lResult = JALRATO.API.RESTDataPortal.Fetch<JALRATO.API.APIListReader>("velvatix_bo_re_prj", pFilters);

            if (lResult != null && lResult.Data != null)
            {
                // The read-only flag must be off for Add to succeed, and list-changed events are
                // muted so that no event fires per item; both are restored afterwards.
                lList.IsReadOnly = false;
                lList.RaiseListChangedEvents = false;
                foreach (Dictionary<string, object> lKV in lResult.Data)
                {
                    var lItem = PRJInfo.GetPRJInfo(lKV);
                    lList.Add(lItem);
                }
                lList.IsReadOnly = true;
                lList.RaiseListChangedEvents = true;
            }

            return lList;
        }


        /// <summary>
        /// Runs through DataPortal.Fetch and fills this list row by row from the reader.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            lock (_lockObj)
            {
                RaiseListChangedEvents = false;
                IsReadOnly = false;
                using (var ctx = ConnectionFactory.GetDBConnection(true))
                {
                    using (var cmd = ctx.CreateSQLCommand(System.Data.CommandType.Text))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        // Blank SqlText falls back to the whole table for the entity; for example,
                        // DB "ABC" selects from pbs_RE_PROJECT_ABC.
                        cmd.CommandText = String.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_RE_PROJECT_" + criteria.DB : criteria.SqlText;

                        using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                PRJInfo lItem = PRJInfo.GetPRJInfo(dr);
                                Add(lItem);
                            }
                        }
                    }
                }
                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }

        /// <summary>
        /// Builds the dictionary from an unfiltered fetch and replaces the cached list with that
        /// same fetch, so the two caches stay in step.
        /// </summary>
        private static Dictionary<string, PRJInfo> GetInfoDic()
        {
            // The check uses _dicDTB, so a change of master entity rebuilds the dictionary even if
            // _list was already reloaded for the new entity.
            if (_dic == null || _dicDTB != EntityInfo.GetMasterEntityCode(typeof(PRJ)))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(PRJ));
                _dicDTB = _DTB;
                var lList = FetchInfoList(null);
                _list = lList;

                var dic = new Dictionary<string, PRJInfo>();

                foreach (PRJInfo pInf in lList)
                {
                    // When codes repeat after trimming, the first record keeps the key and later
                    // ones are dropped.
                    if (!dic.ContainsKey(pInf.ToString()))
                        dic.Add(pInf.ToString(), pInf);
                }
                _dic = dic;
                return dic;
            }
            return _dic;
        }

         #region SQL query

        /// <summary>
        /// SQL Query Builder for looking up project information
        /// </summary>
        [Serializable]
        class Query
        {
            /// <summary>
            /// Build the right Select with all the right filters to retrieve project information
            /// </summary>
            /// <param name="pFilters">Dictionnary of all the filters</param>
            /// <returns></returns>
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                // Empty text here tells DataPortal_Fetch to use its default full-table query.
                if (pFilters == null || pFilters.Count == 0)
                    return String.Empty;

                JALRATO.QD.QD lQD = JALRATO.QD.QD.GetSystemQD("PRJ_QUERY");
                lQD.Descriptn = "System query";
                lQD.AnalQ0 = "PRJ";
                lQD.InsertUpdateFilterDictionary(pFilters);
                // The $Entity key among the filters chooses the database for the query, and an
                // empty string is used when that key is missing.
                lQD.XL_DTB = pFilters.GetSystemKey("$Entity", String.Empty);
                
                lQD.AddSelectedField("*");
                return lQD.BuildSQL("", "");
            }
        }

        #endregion

        #endregion  // Retrieval   
    }
}
