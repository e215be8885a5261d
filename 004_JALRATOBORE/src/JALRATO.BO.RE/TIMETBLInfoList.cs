/*
 * Loads and caches the full set of timetable rows for the current master entity code, and resolves
 * the timetable for one handover person on one date. Rows come either from a REST endpoint or from
 * SQL through the CSLA data portal, depending on configuration. An unfiltered load is cached in
 * static fields along with a case-insensitive line-number dictionary and a dictionary grouping
 * rows by combined key. Each cache is rebuilt when the entity code changes or after
 * InvalidateCache. GetTimeTable builds a key from the requested date, looks up the matching group,
 * picks the newest effective row for the person or else a row with no person, and builds a
 * TimeTable from that row's slot data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Csla;
using Csla.Serialization;
using Csla.Data;
using JALRATO.BO;
using JALRATO.CORE;
using JALRATO.Interfaces;
using JALRATO.BO.Helper;
using static JALRATO.Ctx;
using JALRATO.BO.RE;
using JALRATO.Database;
using JALRATO.API;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// TIMETBLInfoList (read only list).<br />
    /// This is a generated <see cref="TIMETBLInfoList"/> business object.
    /// </summary>
    /// <remarks>
    /// The items of the collection are <see cref="TIMETBLInfo"/> objects.
    /// </remarks>
    [Serializable]
    public class TIMETBLInfoList : ReadOnlyListBase<TIMETBLInfoList, TIMETBLInfo>
    {
        #region Cached Property
        /// <summary>
        /// The entity code used for the cached _list. It is compared with the current master entity
        /// code on each call, so switching entity forces a reload.
        /// </summary>
        static string _DTB = String.Empty;
        /// <summary>
        /// The unfiltered list, shared by all callers until the entity code changes or the cache is
        /// invalidated.
        /// </summary>
        [NonSerialized]
        static TIMETBLInfoList _list = null;
        /// <summary>
        /// Serialises DataPortal_Fetch so only one SQL load fills a list at a time.
        /// </summary>
        [NonSerialized]
        [NotUndoable]
        static object _lockObj = new object();
        /// <summary>
        /// Line-number lookup built from _list. It is set to null whenever _list is reloaded, so it
        /// is rebuilt on next use.
        /// </summary>
        [NonSerialized]
        static Dictionary<string, TIMETBLInfo> _dic;

        /// <summary>
        /// Does nothing. It exists so DataPortal.Create can produce an empty list for ReadJSON.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        { /* require use of factory method */ }

        /// <summary>
        /// With no filters, the cached list is used and reloaded only if it is missing or belongs
        /// to another entity code. With filters, a fresh fetch runs on every call and nothing is
        /// cached. Both paths return the result through DataFilter.FilterInfoList.
        /// </summary>
        public static async Task<TIMETBLInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                if (_list == null || TIMETBLInfoList._DTB != EntityInfo.GetMasterEntityCode(typeof(TIMETBL)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(TIMETBL));
                    _list = await FetchInfoListAsync(pFilters);
                    _dic = null;
                }
                return DataFilter.FilterInfoList<TIMETBLInfoList>(_list);
            }
            else
                return DataFilter.FilterInfoList<TIMETBLInfoList>(await FetchInfoListAsync(pFilters));
        }

        /// <summary>
        /// Synchronous counterpart of GetInfoListAsync with the same caching rules.
        /// </summary>
        public static TIMETBLInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                if (_list == null || TIMETBLInfoList._DTB != EntityInfo.GetMasterEntityCode(typeof(TIMETBL)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(TIMETBL));
                    _list = FetchInfoList(pFilters);
                    _dic = null;
                }
                return DataFilter.FilterInfoList<TIMETBLInfoList>(_list);
            }
            else
                return DataFilter.FilterInfoList<TIMETBLInfoList>(FetchInfoList(pFilters));
        }

        private static async Task<TIMETBLInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            // The configuration decides per type whether rows come from the REST endpoint instead
            // of SQL.
            if (AppConfig.UseAPIDataPortal(typeof(TIMETBL).ToString()))
            {
                return await APIDataPortalFetchAsync(pFilters);
            }
            var pSqlText = TIMETBLInfoList.Query.BuildSQLText(pFilters);
            // DB is set to _DTB, replacing the entity code the criteria constructor assigned.
            var criteria = new QueryCriteria() { DB = _DTB, SqlText = pSqlText };
            return await DataPortal.FetchAsync<TIMETBLInfoList>(criteria);
        }

        private static TIMETBLInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(TIMETBL).ToString()))
            {
                return APIDataPortalFetch(pFilters);
            }
            var pSqlText = TIMETBLInfoList.Query.BuildSQLText(pFilters);
            var criteria = new QueryCriteria() { DB = _DTB, SqlText = pSqlText };
            return DataPortal.Fetch<TIMETBLInfoList>(criteria);
        }

        /// <summary>
        /// Looks up a line number case-insensitively in the cached dictionary. A miss returns a
        /// placeholder holding only that line number when EmptyInfo is true, and null otherwise.
        /// </summary>
        public static async Task<TIMETBLInfo> GetTIMETBLInfoAsync(string pLineNo, bool EmptyInfo = false)
        {
            TIMETBLInfo info;
            return (await GetInfoDicAsync()).TryGetValue(pLineNo, out info) ? info : EmptyInfo ? TIMETBLInfo.EmptyTIMETBLInfo(pLineNo) : null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pLineNo"></param>
        /// <returns></returns>
        public static async Task<bool> ContainsCodeAsync(string pLineNo)
        {
            // Checks only the cached unfiltered rows, ignoring case.
            return (await GetInfoDicAsync()).ContainsKey(pLineNo);
        }

        /// <summary>
        /// Clears all three caches. The stored entity codes are left as they are, and the null
        /// checks alone trigger the reload.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
            _timeTables = null;
        }

        private static async Task<Dictionary<string, TIMETBLInfo>> GetInfoDicAsync()
        {
            // Rebuilding calls GetInfoListAsync(null), which refreshes _list for the current
            // entity code first.
            if (_dic == null || TIMETBLInfoList._DTB != EntityInfo.GetMasterEntityCode(typeof(TIMETBL)))
            {
                var infoList = await GetInfoListAsync(null);
                var dic = new Dictionary<string, TIMETBLInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (TIMETBLInfo info in infoList)
                {
                    // When line numbers repeat, the first row seen is kept and later ones are
                    // skipped.
                    if (!dic.ContainsKey(info.ToString()))
                    {
                        dic.Add(info.ToString(), info);
                    }
                }
                _dic = dic;
                return dic;
            }
            return _dic;
        }
        #endregion


        #region Code-based Data Access Method

        private static async Task<TIMETBLInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
            return ReadJSON(await RESTDataPortal.FetchAsync<APIListReader>("velvatix_bo_re_timetbl", pFilters));
        }

        private static TIMETBLInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            return ReadJSON(RESTDataPortal.Fetch<APIListReader>("velvatix_bo_re_timetbl", pFilters));
        }

        /// <summary>
        /// Always returns a list. A null reader or null data gives an empty one.
        /// </summary>
        private static TIMETBLInfoList ReadJSON(APIListReader reader)
        {
            var pInfoList = DataPortal.Create<TIMETBLInfoList>();
            if (reader != null)
            {
                var dics = reader.Data;
                if (dics != null)
                {
                    // The list is made writable with change events off while items are added, then
                    // locked and re-enabled.
                    pInfoList.IsReadOnly = false;
                    pInfoList.RaiseListChangedEvents = false;
                    foreach (var pInfoDic in dics)
                    {
                        var pInfo = TIMETBLInfo.GetTIMETBLInfo(pInfoDic);
                        pInfoList.Add(pInfo);
                    }
                    pInfoList.IsReadOnly = true;
                    pInfoList.RaiseListChangedEvents = true;
                }
            }
            return pInfoList;
        }

        /// <summary>
        /// Loads a <see cref="TIMETBLInfoList"/> collection from the database.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        private void DataPortal_Fetch(QueryCriteria criteria)
        {
            // The list is marked writable and events are muted for the load. Both are restored at
            // the end inside the lock.
            lock (_lockObj)
            {
                this.RaiseListChangedEvents = false;
                this.IsReadOnly = false;
                using (var cnn = ConnectionFactory.GetDBConnection(true))
                {
                    using (var cmd = cnn.CreateSQLCommand(CommandType.Text))
                    {
                        cmd.CommandType = CommandType.Text;
                        // An empty SqlText falls back to selecting every row with REC_TYPE 'HO'
                        // from the table named after criteria.DB. BuildSQLText returns empty when
                        // there are no filters, so unfiltered loads take this path.
                        cmd.CommandText = String.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_TIMETABLE_" + criteria.DB + " WHERE REC_TYPE = 'HO' " : criteria.SqlText;
                        using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                var info = TIMETBLInfo.GetTIMETBLInfo(dr);
                                Add(info);
                            }
                        }
                    }
                }
                this.IsReadOnly = true;
                this.RaiseListChangedEvents = true;
            }
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Carries the SQL text alongside the DB value inherited from CRB.
        /// </summary>
        [Serializable]
        private class QueryCriteria : CRB<QueryCriteria>
        {
            #region Properties
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText);

            public string SqlText
            {
                get { return ReadProperty(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }
            #endregion

            #region Constructor
            internal QueryCriteria()
            {
                // Starts with the current master entity code as DB. The fetch methods then
                // overwrite it with _DTB.
                DB = EntityInfo.GetMasterEntityCode(typeof(TIMETBL));
            }
            #endregion
        }
        #endregion

        #region Query
        [Serializable]
        class Query
        {
            #region "Query Methods"
            /// <summary>
            /// Returns an empty string for no filters, so the caller falls back to the default
            /// query. Otherwise it configures the system query "TIMETBL_QUERY" and builds the SQL
            /// from the filters.
            /// </summary>
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                if (pFilters == null || pFilters.Count == 0)
                    return string.Empty;
                var qdo = JALRATO.QD.QD.GetSystemQD("TIMETBL_QUERY");
                qdo.Descriptn = "System query";
                qdo.AnalQ0 = "HOTIMETBL";
                // Rows store the handover person in the CODE column, so that filter value is
                // copied under "CODE". This writes into the caller's dictionary.
                if (pFilters.ContainsKey("HandoverPerson"))
                {
                    pFilters.InsertUpdate("CODE", pFilters["HandoverPerson"]);
                }
                qdo.InsertUpdateFilterDictionary(pFilters);
                // The target database comes from the "$Entity" system key and defaults to an empty
                // string.
                qdo.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
                qdo.AddSelectedField("*");

                return qdo.BuildSQL("", "");
            }
            #endregion
        }
        #endregion

        #region Timetable
        /// <summary>
        /// Groups rows by GetCombinedKey. It is cached separately under _timeTablesDTB and cleared
        /// by InvalidateCache.
        /// </summary>
        [NonSerialized]
        static Dictionary<string, List<TIMETBLInfo>> _timeTables = null;
        static string _timeTablesDTB = String.Empty;
        /// <summary>
        /// Rebuilds the grouping when it is missing or the master entity code has changed.
        /// Otherwise the cached grouping is returned.
        /// </summary>
        private static Dictionary<string, List<TIMETBLInfo>> GetTimeTableDictionary()
        {
            string dtb = EntityInfo.GetMasterEntityCode(typeof(TIMETBL));
            if (_timeTables == null || _timeTablesDTB != dtb)
            {
                var timeTables = new Dictionary<string, List<TIMETBLInfo>>(StringComparer.OrdinalIgnoreCase);
                // An empty filter dictionary has Count 0, so this goes through GetInfoList's
                // cached unfiltered path.
                foreach (TIMETBLInfo info in GetInfoList(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)))
                {
                    string key = info.GetCombinedKey();
                    // Rows with the same combined key are collected into one list in load order.
                    if (!timeTables.ContainsKey(key))
                    {
                        List<TIMETBLInfo> infos = new List<TIMETBLInfo>();
                        infos.Add(info);
                        timeTables.Add(key, infos);
                    }
                    else
                    {
                        timeTables[key].Add(info);
                    }
                }
                _timeTables = timeTables;
                _timeTablesDTB = dtb;
                return timeTables;
            }
            return _timeTables;
        }

        /// <summary>
        /// Async counterpart of GetTimeTableDictionary with the same rebuild rule and grouping.
        /// </summary>
        private static async Task<Dictionary<string, List<TIMETBLInfo>>> GetTimeTableDictionaryAsync()
        {
            string dtb = EntityInfo.GetMasterEntityCode(typeof(TIMETBL));
            if (_timeTables == null || _timeTablesDTB != dtb)
            {
                var timeTables = new Dictionary<string, List<TIMETBLInfo>>(StringComparer.OrdinalIgnoreCase);
                foreach (TIMETBLInfo info in await GetInfoListAsync(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)))
                {
                    string key = info.GetCombinedKey();
                    if (!timeTables.ContainsKey(key))
                    {
                        List<TIMETBLInfo> infos = new List<TIMETBLInfo>();
                        infos.Add(info);
                        timeTables.Add(key, infos);
                    }
                    else
                    {
                        timeTables[key].Add(info);
                    }
                }
                _timeTables = timeTables;
                _timeTablesDTB = dtb;
                return timeTables;
            }
            return _timeTables;
        }

        /// <summary>
        /// Builds the most specific key for a date string. It always includes the calendar
        /// category, the two-digit day of week and DBValue. For a working Monday the key is
        /// "HO.W.01.&lt;DBValue&gt;".
        /// </summary>
        private static string GetCombinedKey(string pDate)
        {
            List<string> keys = new List<string>();
            keys.Add("HO");
            SmartDate date = new SmartDate(pDate);
            if (Calendar.IsWorkingDay(date.Date))
                keys.Add("W");
            else if (Calendar.IsAHoliday(date.Date))
                keys.Add("H");
            else if (Calendar.IsWeekend(date.Date))
                keys.Add("E");
            else
                keys.Add("");
            keys.Add(string.Format("{0:00}", System.Convert.ToInt32(date.Date.DayOfWeek)));
            keys.Add(date.DBValue.ToString());
            if (keys.Count > 0)
            {
                return string.Join(".", keys.ToArray());
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Resolves the timetable for one handover person on one date. It falls back to a new empty
        /// TimeTable for "HO" when nothing matches.
        /// </summary>
        public static CRM.TimeTable GetTimeTable(string pHandoverPerson, string pDate)
        {
            string pKey = GetCombinedKey(pDate);
            // The full date key is resolved through GetValueByHierarchyKey, which returns the row
            // group to consider or null.
            var timeTables = GetTimeTableDictionary().GetValueByHierarchyKey<List<TIMETBLInfo>>(pKey);
            if (timeTables != null)
            {
                // Keeps rows already effective on the requested date and sorts the newest
                // effective date first. Ties are ordered by LineNo as text, so "9" comes ahead of
                // "10".
                var timeTableInfos = from info in timeTables
                                     where info.SEffectiveDate().Date <= new SmartDate(pDate).Date
                                     orderby info.SEffectiveDate().Date descending, info.LineNo descending
                                     select info;
                if (timeTableInfos.Count() > 0)
                {
                    foreach (TIMETBLInfo info in timeTableInfos)
                    {
                        // A row for this exact person wins first, compared case-sensitively.
                        if (info.HandoverPerson.Equals(pHandoverPerson))
                        {
                            return CRM.TimeTable.CreateHOTimeTable(pHandoverPerson, pDate, info.TimeSlotsData);
                        }
                    }
                    foreach (TIMETBLInfo info in timeTableInfos)
                    {
                        // Otherwise the newest row with no handover person serves as the shared
                        // default.
                        if (string.IsNullOrEmpty(info.HandoverPerson))
                        {
                            return CRM.TimeTable.CreateHOTimeTable(pHandoverPerson, pDate, info.TimeSlotsData);
                        }
                    }
                }
            }
            return new CRM.TimeTable(pDate, "HO", pHandoverPerson);
        }

        /// <summary>
        /// Async counterpart of GetTimeTable with the same matching order and fallback.
        /// </summary>
        public static async Task<CRM.TimeTable> GetTimeTableAsync(string pHandoverPerson, string pDate)
        {
            string pKey = GetCombinedKey(pDate);
            var timeTables = (await GetTimeTableDictionaryAsync()).GetValueByHierarchyKey<List<TIMETBLInfo>>(pKey);
            if (timeTables != null)
            {
                var timeTableInfos = from info in timeTables
                                     where info.SEffectiveDate().Date <= new SmartDate(pDate).Date
                                     orderby info.SEffectiveDate().Date descending, info.LineNo descending
                                     select info;
                if (timeTableInfos.Count() > 0)
                {
                    foreach (TIMETBLInfo info in timeTableInfos)
                    {
                        if (info.HandoverPerson.Equals(pHandoverPerson))
                        {
                            return CRM.TimeTable.CreateHOTimeTable(pHandoverPerson, pDate, info.TimeSlotsData);
                        }
                    }
                    foreach (TIMETBLInfo info in timeTableInfos)
                    {
                        if (string.IsNullOrEmpty(info.HandoverPerson))
                        {
                            return CRM.TimeTable.CreateHOTimeTable(pHandoverPerson, pDate, info.TimeSlotsData);
                        }
                    }
                }
            }
            return new CRM.TimeTable(pDate, "HO", pHandoverPerson);
        }
        #endregion
    }
}
