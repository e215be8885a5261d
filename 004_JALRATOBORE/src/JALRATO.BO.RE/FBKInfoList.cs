/*
 * Loads a read-only list of FBK records, either from a REST endpoint or by a SQL query against an
 * entity-specific table. The unfiltered result is cached in static fields and reused until the
 * master entity code changes. Filtered requests always fetch fresh and never touch the cache. Key
 * lookups use a case-insensitive dictionary built from the cached list, and InvalidateCache clears
 * both so the next call reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Csla;
using Csla.Configuration;
using Csla.Data;
using JALRATO.API;
using static JALRATO.Ctx;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Error;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.QD;

namespace JALRATO.BO.RE
{
    [Serializable]
    public class FBKInfoList : ReadOnlyListBase<FBKInfoList, FBKInfo>
    {
        #region Business Methods — Cache

        /// <summary>
        /// Entity code the cached list was loaded for; a mismatch with the current master entity
        /// code forces a reload.
        /// </summary>
        static string _DTB = string.Empty;
        [NonSerialized()]
        private static FBKInfoList _list = null;
        [NotUndoable]
        [NonSerialized()]
        private static object _lockObj = new object();
        [NonSerialized]
        private static Dictionary<string, FBKInfo> _dic;

        #endregion

        #region Factory Methods
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        public static async Task<FBKInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            // Only use cache when no filters are specified
            if (pFilters == null || pFilters.Count == 0)
            {
                // Reloads when nothing is cached yet or the master entity code has changed since
                // the last load.
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(FBK)))
                {
                    // _DTB is updated before fetching so the DB-mode criteria built in
                    // FetchInfoListAsync carries the new entity code.
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(FBK));
                    _list = await FetchInfoListAsync(pFilters);
                    // Dropping the dictionary makes the next key lookup rebuild it from the
                    // freshly loaded list.
                    _dic = null;
                }

                return _list;
            }
            else
            {
                // Filtered results are returned directly and not stored, so they never replace the
                // cached unfiltered list.
                return await FetchInfoListAsync(pFilters);
            }
        }

        private static async Task<FBKInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            // API mode — async
            if (AppConfig.UseAPIDataPortal(typeof(FBK).ToString()))
            {
                return await APIDataPortalFetchAsync(pFilters);
            }

            // DB mode
            string sqlText = Query.BuildSQLText(pFilters);
            // With no filters sqlText is empty, so DataPortal_Fetch falls back to its default
            // SELECT on the entity table.
            return await DataPortal.FetchAsync<FBKInfoList>(new QueryCriteria() { DB = _DTB, SqlText = sqlText });
        }

        public static async Task<FBKInfo> GetFBKInfoAsync(string pLineNo, bool EmptyInfo = false)
        {
            // Lookup ignores case; a missing key yields a placeholder built from pLineNo when
            // EmptyInfo is true, otherwise null.
            return (await GetInfoDicAsync()).TryGetValue(pLineNo, out var value) ? value : (EmptyInfo ? FBKInfo.EmptyFBKInfo(pLineNo) : null);
        }

        public static async Task<bool> ContainsCodeAsync(string pLineNo)
        {
            return (await GetInfoDicAsync()).ContainsKey(pLineNo);
        }

        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }

        private static async Task<FBKInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
            return ReadJSON(await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_re_fbk", pFilters));
        }

        private static FBKInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            return ReadJSON(RESTDataPortal.Fetch<APIListReader>("pbs_bo_re_fbk", pFilters));
        }

        private static FBKInfoList ReadJSON(APIListReader reader)
        {
            // The list is created empty, so a null reader or null Data returns an empty list
            // rather than null.
            var list = DataPortal.Create<FBKInfoList>();
            if (reader != null && reader.Data != null)
            {
                // Read-only is lifted only while adding, and change events are suppressed so no
                // notification fires per item.
                list.IsReadOnly = false;
                list.RaiseListChangedEvents = false;
                foreach (var dic in reader.Data)
                {
                    var info = FBKInfo.GetFBKInfo(dic);                     
                    list.Add(info);
                }
                list.IsReadOnly = true;
                list.RaiseListChangedEvents = true;
            }
            return list;
        }

        private void DataPortal_Fetch(QueryCriteria criteria)
        {
            // The static lock serializes database fetches across all instances in the process.
            lock (_lockObj)
            {
                this.RaiseListChangedEvents = false;
                IsReadOnly = false;
                using (var cn = ConnectionFactory.GetDBConnection(true))
                using (var cmd = cn.CreateSQLCommand(CommandType.Text))
                {
                    cmd.CommandType = CommandType.Text;
                    // For example, DB "01" with no SqlText gives "SELECT * FROM pbs_RE_FBK_01 ".
                    cmd.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_RE_FBK_" + criteria.DB + " " : criteria.SqlText;
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            var x = FBKInfo.GetFBKInfo(dr);
                            this.Add(x);
                        }
                    }
                }
                IsReadOnly = true;
                this.RaiseListChangedEvents = true;
            }
        }

        private static async Task<Dictionary<string, FBKInfo>> GetInfoDicAsync()
        {
            // Works on a local copy so an InvalidateCache that nulls _dic mid-call does not affect
            // this result.
            var dic = _dic;
            if (dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(FBK)))
            {
                var list = await GetInfoListAsync(null);
                dic = new Dictionary<string, FBKInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (var lk in list)
                {
                    // Keys come from each item's ToString; on a duplicate, ignoring case, the
                    // first item wins and later ones are skipped.
                    if (!dic.ContainsKey(lk.ToString()))
                        dic.Add(lk.ToString(), lk);
                }
                _dic = dic;
            }

            return dic;
        }
        #endregion

        #region Criteria
        [Serializable]
        private class QueryCriteria : CRB<QueryCriteria>
        {
            public string SqlText { get => ReadProperty(SqlTextProperty); set => LoadProperty(SqlTextProperty, value); }

            /// <summary>
            /// DB defaults to the current master entity code; the object initializer in
            /// FetchInfoListAsync then overwrites it with _DTB.
            /// </summary>
            internal QueryCriteria()
            {
                DB = EntityInfo.GetMasterEntityCode(typeof(FBK));
            }
            
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText);
        }
        #endregion

        #region QD-Based Query
        [Serializable]
        private class Query
        {
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                // An empty string tells DataPortal_Fetch to use its default table query.
                if (pFilters == null || pFilters.Count == 0)
                    return string.Empty;

                var qd = QD.QD.GetSystemQD("FBK_QUERY");
                qd.Descriptn = "System query";
                qd.AnalQ0 = "REFBK";

                qd.InsertUpdateFilterDictionary(pFilters);

                // The "$Entity" filter picks the target database, defaulting to an empty string
                // when absent.
                qd.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);

                qd.AddSelectedField("*");

                var sqlText = qd.BuildSQL("", "");

                return sqlText;
            }
        }
        #endregion
    }
}
