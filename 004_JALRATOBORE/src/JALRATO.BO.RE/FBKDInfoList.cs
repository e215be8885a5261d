/*
 * Provides a read-only list of FBKDInfo records, loaded either through a REST data portal or by
 * SQL through the CSLA data portal, as the application config decides for the FBKD type.
 * Unfiltered results are cached in static fields together with the master entity code they were
 * loaded for, and are reloaded when that code changes. Filtered requests always go to the source
 * and leave the cache alone. A case-insensitive dictionary built from the cached list serves
 * lookups by key, and InvalidateCache drops both caches so the next unfiltered call reloads.
 */
using JALRATO.API;
using static JALRATO.Helper.Extension.Reflect;
using System;
using System.Collections.Generic;
using System.Data;
using Csla;
using Csla.Data;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Reflection;
using JALRATO.QD;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.CORE;
using JALRATO.CORE.Services;
using JALRATO.Database;

namespace JALRATO.BO.RE
{
    [Serializable]
    public class FBKDInfoList : ReadOnlyListBase<FBKDInfoList, FBKDInfo>
    {
        #region  Business Methods 
        /// <summary>
        /// Master entity code that the cached _list was loaded for; a mismatch with the current
        /// code forces a reload.
        /// </summary>
        private static string _DTB = string.Empty;

        [NonSerialized]
        private static FBKDInfoList _list = null;

        [NonSerialized]
        private static Dictionary<string, FBKDInfo> _dic;

        [NonSerialized]
        [NotUndoable]
        private static object _lockObj = new Object();

        #endregion

        #region  Factory Methods 

        [RunLocal]
        [Create]
        private void Create()
        {
        }

        public static async Task<FBKDInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {

            if (pFilters == null || pFilters.Count == 0)
            {
                // Reloads when nothing is cached or the master entity code has changed since the
                // last load, so switching entity code makes the next unfiltered call refetch.
                if (_list == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(FBKD)))
                {
                    _DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(FBKD));
                    _list = await FetchInfoListAsync(pFilters);
                    // Clearing the dictionary makes the next lookup rebuild it from the freshly
                    // loaded list.
                    _dic = null;
                }
                return DataFilter.FilterInfoList<FBKDInfoList>(_list, "", null);
            }
            else
            {
                // Filtered results are not stored, so the cached unfiltered list stays valid.
                var result = await FetchInfoListAsync(pFilters);
                return DataFilter.FilterInfoList<FBKDInfoList>(result, "", null);
            }
        }



        /// <summary>
        /// Synchronous counterpart of GetInfoListAsync, with the same caching rules.
        /// </summary>
        public static FBKDInfoList GetInfoList(Dictionary<string, string> pFilters)
        {

            if (pFilters == null || pFilters.Count == 0)
            {
                if (_list == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(FBKD)))
                {
                    _DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(FBKD));
                    _list = FetchInfoList(pFilters);
                    _dic = null;
                }
                return DataFilter.FilterInfoList<FBKDInfoList>(_list, "", null);
            }
            else
            {
                var result = FetchInfoList(pFilters);
                return DataFilter.FilterInfoList<FBKDInfoList>(result, "", null);
            }
        }


        private static async Task<FBKDInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {

            // The FBKD type name decides whether rows come from the REST API or from SQL.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(FBKD).ToString()))
            {
                return await APIDataPortalFetchAsync(pFilters);
            }
            else
            {
                // With null or empty filters this yields an empty string, which DataPortal_Fetch
                // treats as a request for every row in the entity table.
                string sqlString = FBKDInfoList.Query.BuildSQLText(pFilters);
                QueryCriteria crit = new QueryCriteria(){SqlText = sqlString};
                return await DataPortal.FetchAsync<FBKDInfoList>(crit);
            }
        }

        private static FBKDInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(FBKD).ToString()))
            {
                return APIDataPortalFetch(pFilters);
            }
            else
            {
                string sqlString = FBKDInfoList.Query.BuildSQLText(pFilters);
                QueryCriteria crit = new QueryCriteria(){SqlText = sqlString};
                return DataPortal.Fetch<FBKDInfoList>(crit);
            }
        }

        /// <summary>
        /// The lookup ignores case; a missing key gives null, or a placeholder from
        /// FBKDInfo.EmptyFBKDInfo when EmptyInfo is true.
        /// </summary>
        public static async Task <FBKDInfo> GetFBKDInfoAsync(string pLineNo, bool EmptyInfo=false)
        {
            var InfoDic = await GetInfoDicAsync();
            if (InfoDic.TryGetValue(pLineNo, out var val))
                return val;
            else
            {
                if (!EmptyInfo)
                    return null;
                else
                    return FBKDInfo.EmptyFBKDInfo(pLineNo);
            }
        }

        public static async Task<bool> ContainsCodeAsync(string pLineNo)
        {
            return (await GetInfoDicAsync()).ContainsKey(pLineNo);
        }

        /// <summary>
        /// Only _list and _dic are reset; _DTB keeps its value, but the null _list alone is enough
        /// to force the next unfiltered load.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }

        private static async Task<FBKDInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
            // Fetches the "pbs_bo_re_fbkd" resource with the same filter dictionary used for SQL
            // queries.
            return ReadJSON(await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_re_fbkd", pFilters));
        }

        private static FBKDInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            return ReadJSON(RESTDataPortal.Fetch<APIListReader>("pbs_bo_re_fbkd", pFilters));
        }

        /// <summary>
        /// A null reader or null Data yields an empty list rather than null.
        /// </summary>
        private static FBKDInfoList ReadJSON(APIListReader reader)
        {
            FBKDInfoList instance = DataPortal.Create<FBKDInfoList>();
            if (reader != null && reader.Data != null)
            {
                // The list is opened for the bulk Add and change events are muted, then both
                // settings are restored once all rows are added.
                instance.IsReadOnly = false;
                instance.RaiseListChangedEvents = false;
                foreach (Dictionary<string, object> dic in reader.Data)
                {
                    var child =  FBKDInfo.GetFBKDInfo(dic);
                    instance.Add(child);
                }
                instance.IsReadOnly = true;
                instance.RaiseListChangedEvents = true;
            }

            return instance;
        }


        #endregion

        #region 资料查询

        /// <summary>
        /// Carries the SQL text to DataPortal_Fetch; the constructor stamps DB with the current
        /// master entity code, which names the fallback table.
        /// </summary>
        [Serializable]
        private class QueryCriteria : CRB<QueryCriteria>
        {
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty((Expression<Func<QueryCriteria, object>>)(c => c.SqlText));
            public string SqlText
            {
                get { return ReadProperty(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }

            internal QueryCriteria()
            {
                DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(FBKD));
            }

        }

        /// <summary>
        /// Runs when DataPortal.Fetch or FetchAsync is called with a QueryCriteria; the list is
        /// made writable only while the rows are read.
        /// </summary>
        private void DataPortal_Fetch(QueryCriteria criteria)
        {
            lock (_lockObj)
            {
                RaiseListChangedEvents = false;
                IsReadOnly = false;
                using (var ctx = ConnectionFactory.GetDBConnection(true))
                {
                    using (var cmd = ctx.CreateSQLCommand(CommandType.Text))
                    {
                        cmd.CommandType = CommandType.Text;
                        // Empty SQL text falls back to selecting every row of the entity's table;
                        // for DB "X" that is pbs_RE_FBKD_X.
                        cmd.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? ($"SELECT * FROM pbs_RE_FBKD_{criteria.DB} ") : criteria.SqlText;
                        using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                var newObject = FBKDInfo.GetFBKDInfo(dr);
                                this.Add(newObject);
                            }
                        }
                    }
                }

                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }

        private static async Task<Dictionary<string, FBKDInfo>> GetInfoDicAsync()
        {
            // Same staleness test as the list cache, so a change of entity code rebuilds the
            // dictionary as well.
            if (_dic == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(FBKD)))
            {
                // A null filter goes through the cached unfiltered path, reusing _list when it is
                // still current.
                FBKDInfoList list = await GetInfoListAsync(null);
                var dic = new Dictionary<string, FBKDInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (FBKDInfo item in list)
                {
                    // Keys come from ToString; when two items give keys that differ only in case,
                    // the first one is kept.
                    if (!dic.ContainsKey(item.ToString()))
                    {
                        dic.Add(item.ToString(), item);
                    }
                }
                _dic = dic;
                return dic;
            }
            return _dic;
        }


        [Serializable]
        private class Query
        {
            /// <summary>
            /// Builds SQL from the system query definition "FBKD_QUERY" with the filters applied;
            /// empty filters return an empty string instead of a query.
            /// </summary>
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                if (pFilters == null || pFilters.Count == 0)
                    return string.Empty;
                JALRATO.QD.QD qd = JALRATO.QD.QD.GetSystemQD("FBKD_QUERY");
                qd.Descriptn = "System query";
                qd.AnalQ0 = "REFBKD";
                qd.InsertUpdateFilterDictionary(pFilters);
                // The "$Entity" system key picks the entity database for the query and defaults to
                // empty.
                qd.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
                qd.AddSelectedField("*");
                return qd.BuildSQL("", "");
            }
        }

        #endregion
    }

}
