/*
 * Keeps a read-only list of news entries and a process-wide cache of it for lookups by line
 * number. GetInfoListAsync without filters returns the cached list, refetching when the master
 * entity code for NEWS changes or after InvalidateCache; with filters it fetches anew and caches
 * nothing. A fetch goes either to a REST data portal, whose items ReadJSON turns into entries, or
 * to the database through DataPortal_Fetch, which runs SQL from Query.BuildSQLText or a default
 * SELECT. GetInfoDicAsync builds a case-insensitive dictionary from the cached list for
 * GetNEWSInfoAsync and ContainsCodeAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Csla;
using Csla.Data;
using JALRATO.API;
using JALRATO.BO.Serializer;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Services;
using JALRATO.SmartData;
using StaticExtensions;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using Criteria = System.Collections.Specialized.NameValueCollection;
using System.Threading.Tasks;

namespace JALRATO.BO.CRM
{
[Serializable]
public class NEWSInfoList : ReadOnlyListBase<NEWSInfoList, NEWSInfo>
{
        public static async Task<NEWSInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            // A null or empty filter set selects the cached path; any filter bypasses the cache.
            if (pFilters == null || pFilters.Count == 0)
            {
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(NEWS)))
                {
                    // _DTB must be set before fetching, because FetchInfoListAsync passes it as
                    // the criteria's DB value.
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(NEWS));

                    _list = await FetchInfoListAsync(pFilters);
                    // Clears the dictionary so GetInfoDicAsync rebuilds it from the new list.
                    _dic = null;
                }

                return _list;
            }

            return await FetchInfoListAsync(pFilters);
        }

        private static async Task<NEWSInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            // Configuration decides per type whether to call the REST portal or the database.
            if (AppConfig.UseAPIDataPortal(typeof(NEWS).ToString()))
            {
                return await APIDataPortalFetchAsync(pFilters);
            }

            // Gives an empty string when there are no filters, which makes DataPortal_Fetch use
            // its default SELECT.
            var cm = Query.BuildSQLText(pFilters);

            return await DataPortal.FetchAsync<NEWSInfoList>(new QueryCriteria { DB = _DTB, SqlText = cm });
        }

        /// <summary>
        /// Synchronous twin of FetchInfoListAsync with the same branching.
        /// </summary>
        private static NEWSInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(NEWS).ToString()))
            {
                return APIDataPortalFetch(pFilters);
            }

            var cm = Query.BuildSQLText(pFilters);

            return DataPortal.Fetch<NEWSInfoList>(new QueryCriteria { DB = _DTB, SqlText = cm });
        }

        public static async Task<NEWSInfo> GetNEWSInfoAsync(string pLineNo, bool EmptyInfo = false)
        {
            // Looks the line number up case-insensitively; when it is missing, it returns an empty
            // entry carrying that number if EmptyInfo is true, else null.
            return (await GetInfoDicAsync()).TryGetValue(pLineNo, out NEWSInfo info) ? info : EmptyInfo ? NEWSInfo.EmptyNEWSInfo(pLineNo) : null;
        }

        public static async Task<bool> ContainsCodeAsync(string pLineNo)
        {
            return (await GetInfoDicAsync()).ContainsKey(pLineNo);
        }

        /// <summary>
        /// Drops both caches; the next unfiltered list request or lookup fetches again.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }

        [RunLocal]
        [Create]
        private void Create()
        {

        }

        #region Factory Methods

        #region " API DataPortal "

        private static async Task<NEWSInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
            var reader = await RESTDataPortal.FetchAsync<JALRATO.API.APIListReader>("velvatix_bo_crm_news", pFilters);

            return ReadJSON(reader);
        }

        private static NEWSInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            var reader = RESTDataPortal.Fetch<JALRATO.API.APIListReader>("velvatix_bo_crm_news", pFilters);

            return ReadJSON(reader);
        }

        /// <summary>
        /// A null reader or null Data gives an empty list; otherwise the list is unlocked and
        /// change events are muted while items are added, then both are restored.
        /// </summary>
        private static NEWSInfoList ReadJSON(JALRATO.API.APIListReader reader)
        {
            var list = DataPortal.Create<NEWSInfoList>();

            if (reader != null && reader.Data != null)
            {
                list.IsReadOnly = false;
                list.RaiseListChangedEvents = false;

                foreach (Dictionary<string, object> dic in reader.Data)
                {
                    NEWSInfo info = NEWSInfo.GetNEWSInfo(dic);
                    list.Add(info);
                }

                list.IsReadOnly = true;
                list.RaiseListChangedEvents = true;
            }

            return list;
        }

        #endregion

        #region " Server side DB call "

        private void DataPortal_Fetch(QueryCriteria criteria)
        {
            // The lock object is static, so fetches running on any instance at the same time go
            // through it one by one.
            lock (_lockObj)
            {
                RaiseListChangedEvents = false;
                IsReadOnly = false;

                using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
                {
                    using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
                    {
                        cm.CommandType = CommandType.Text;
                        // Without SQL text it selects the whole table for the entity: DB "ABC"
                        // gives "SELECT * FROM pbs_CRM_NEWS_ABC -- WHERE '".
                        cm.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_NEWS_" + criteria.DB + " -- WHERE '" : criteria.SqlText;

                        using (var dr = new SafeDataReader(cm.ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                // Each row becomes one entry through NEWSInfo.FetchObject, in
                                // reader order.
                                NEWSInfo info = NEWSInfo.GetNEWSInfo(dr);
                                this.Add(info);
                            }
                        }
                    }
                }

                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }

        #endregion

        #endregion

        #region " Info Caching "

        /// <summary>
        /// Entity code the cached list was fetched for; a mismatch with the current master code
        /// forces a refetch.
        /// </summary>
        private static string _DTB = string.Empty;
        [NonSerialized]
        private static NEWSInfoList _list = null;
        [NonSerialized]
        [NotUndoable]
        private static object _lockObj = new object();
        //cache info dic
        [NonSerialized]
        private static Dictionary<string, NEWSInfo> _dic = null;

        /// <summary>
        /// Copies _dic into a local so the check and the return use the same dictionary even if
        /// another call resets the field meanwhile.
        /// </summary>
        private static async Task<Dictionary<string, NEWSInfo>> GetInfoDicAsync()
        {
            var dic = _dic;
            if (dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(NEWS)))
            {
                var list = await GetInfoListAsync(null);

                // Keys ignore case, so "a1" and "A1" find the same entry.
                dic = new Dictionary<string, NEWSInfo>(StringComparer.OrdinalIgnoreCase);

                foreach (NEWSInfo info in list)
                {
                    // Keys come from NEWSInfo.ToString, the trimmed line number; when two entries
                    // share a key, the first stays.
                    if (!dic.ContainsKey(info.ToString()))
                    {
                        dic.Add(info.ToString(), info);
                    }
                }
                _dic = dic;
            }

            return dic;
        }

        #endregion

        #region " Criteria "

        [Serializable]
        private class QueryCriteria : CRB<QueryCriteria>
        {
            /// <summary>
            /// Holds the SQL text that DataPortal_Fetch runs, set next to the DB value from
            /// FetchInfoListAsync.
            /// </summary>
            public static readonly Csla.PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText);

            public string SqlText
            {
                get { return ReadProperty<string>(SqlTextProperty); }
                set { LoadProperty<string>(SqlTextProperty, value); }
            }
        }

        #endregion

        #region " Prepare SQL "

        [Serializable]
        class Query
        {
            static internal string BuildSQLText(Dictionary<string, string> pFilters)
            {
                // No filters means no query text, leaving DataPortal_Fetch to build its default
                // SELECT.
                if (pFilters == null || pFilters.Count == 0)
                    return string.Empty;

                // always use queryDefinition
                var myQD = QD.QD.GetSystemQD("NEWS_QUERY");

                myQD.Descriptn = "System query";

                myQD.AnalQ0 = "NEWS";

                myQD.InsertUpdateFilterDictionary(pFilters);

                // The entity comes from the "$Entity" system key of the filters, defaulting to an
                // empty string.
                myQD.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);

                // Selects all fields so every column FetchObject reads is present.
                myQD.AddSelectedField("*");

                return myQD.BuildSQL("", "");
            }
        }

        #endregion
}
}
