/*
 * Loads a read-only list of appointment info items, either through a REST data portal or by
 * running SQL against a database connection, and keeps an unfiltered copy in static fields.
 * Unfiltered requests reuse that cached list while the entity code recorded in _DTB still matches
 * the current master entity code for APTM; filtered requests always fetch anew and leave the cache
 * alone. A case-insensitive dictionary keyed by each item's ToString is built from the cached list
 * for lookups by line number. Helpers narrow the booked appointments for a date by location or
 * resource, and a separate method reads from a local SQLite connection. InvalidateCache clears
 * both list and dictionary so the next request reloads them.
 */
using Csla;
using Csla.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks; 
using JALRATO.API;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.DataExchange.DataPortal;
using JALRATO.GM; 
using JALRATO.Helper.Extension;
using JALRATO.QD;
using JALRATO.Services.UI; 

namespace JALRATO.BO.RE
{ 
    /// <summary>
    /// Items are added only inside the fetch and read routines, which lift IsReadOnly and suppress
    /// list-changed events while filling, then restore both.
    /// </summary>
    [Serializable]
    public class APTMInfoList : ReadOnlyListBase<APTMInfoList, APTMInfo>
    { 
        #region Factory Methods

        /// <summary>
        /// Define the synchronous Create method to run on the client 
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        } 

        #endregion

        #region List Factory Methods 
        /// <summary>
        /// Null or empty filters go to the shared cache, which is rebuilt when it is empty or when
        /// the master entity code differs from _DTB; any filtered call bypasses the cache and does
        /// not update it.
        /// </summary>
        public static async Task<APTMInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0 )
            {
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(APTM)))
                {
                    // _DTB is set before fetching because the async fetch passes it as the
                    // Criteria DB value.
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(APTM));
                    _list = await FetchInfoListAsync(pFilters);
                    // Clearing _dic makes the next dictionary lookup rebuild from the freshly
                    // loaded list.
                    _dic = null;
                }
                return _list;
            }
            else
            {
                return await FetchInfoListAsync(pFilters);
            }
        }

        /// <summary>
        /// Synchronous twin of GetInfoListAsync, sharing the same static cache fields.
        /// </summary>
        public static APTMInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0 )
            {
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(APTM)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(APTM));
                    _list = FetchInfoList(pFilters);
                    _dic = null;
                }
                return _list;
            }
            else
            {
                return FetchInfoList(pFilters);
            }
        }
        private static async Task<APTMInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            // When configuration routes APTM through the API data portal, SQL building and the
            // script preview are skipped entirely.
            if (AppConfig.UseAPIDataPortal(typeof(APTM).ToString()) == true)
            {
                return await APIDataPortalFetchAsync(pFilters);
            }

            // Yields an empty string for null or empty filters, which makes DataPortal_Fetch
            // select the whole appointment table.
            var SqlText = Query.BuildSQLText(pFilters);
            // A true showscripts system key shows the generated SQL before it runs; this path
            // awaits a confirmation, the synchronous path shows an alert.
            if (pFilters.GetSystemKey("showscripts","").ToBoolean() == true)
                await ConfirmService.ConfirmAsync(SqlText);

            return await DataPortal.FetchAsync<APTMInfoList>(new Criteria { DB = _DTB, SqlText = SqlText });

        }
         
        private static APTMInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(APTM).ToString()) == true)
            {
                return APIDataPortalFetch(pFilters);
            }

            var SqlText = Query.BuildSQLText(pFilters);
            if (pFilters.GetSystemKey("showscripts","").ToBoolean() == true)
                AlertService.Alert(SqlText);

            // DB is not set here; the Criteria constructor fills it from the current master entity
            // code.
            return DataPortal.Fetch<APTMInfoList>(new Criteria { SqlText = SqlText});

        }
         

        /// <summary>
        /// Looks the line number up in the cached dictionary, ignoring case; a miss returns null
        /// unless EmptyInfo asks for a placeholder built for that line number.
        /// </summary>
        public static async Task<APTMInfo> GetAPTMInfoAsync(string pLineNo, bool EmptyInfo = false)
        {
            var infoDic = await GetInfoDicAsync();
            if (infoDic.TryGetValue(pLineNo, out APTMInfo info))
                return info;
            else
                return EmptyInfo ? APTMInfo.EmptyAPTMInfo(pLineNo) : null;
        }

        /// <summary>
        /// Unlike the async version, a miss always returns the placeholder item rather than null.
        /// </summary>
        internal static APTMInfo GetAPTMInfo(string pLineNo)
        {
            var infoDic = GetInfoDic();
            if (infoDic.TryGetValue(pLineNo, out APTMInfo info))
                return info;
            else
                return APTMInfo.EmptyAPTMInfo(pLineNo);
        }

        /// <summary>
        /// Loads the full cached list first if the dictionary needs rebuilding.
        /// </summary>
        public static async Task<bool> ContainsCodeAsync(string pLineNo)
        {
            var infoDic = await GetInfoDicAsync();
            return infoDic.ContainsKey(pLineNo);
        }
        /// <summary>
        /// _DTB is left as is; the next unfiltered request reloads simply because _list is null.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }

        #endregion

        #region API Data Portal Methods 
        private static async Task<APTMInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        { 
            // Both API paths use the same resource name and pass the filters through unchanged.
            var reader = await RESTDataPortal.FetchAsync<APIListReader>("velvatix_bo_re_aptm", pFilters);
            return ReadJSON(reader);
        }

        private static APTMInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            var reader = RESTDataPortal.Fetch<APIListReader>("velvatix_bo_re_aptm", pFilters);
            return ReadJSON(reader);
        }

        /// <summary>
        /// A null reader or null Data yields an empty list, never null.
        /// </summary>
        private static APTMInfoList ReadJSON(APIListReader reader)
        {
            var ret = DataPortal.Create<APTMInfoList>();
            if (reader != null && reader.Data != null)
            {
                // Unlocked only for the duration of the loop, so consumers see one finished list
                // and no per-item change notifications.
                ret.IsReadOnly = false;
                ret.RaiseListChangedEvents = false;

                foreach (var v in reader.Data)
                {
                    var InfoItem = APTMInfo.GetAPTMInfo(v);
                    ret.Add(InfoItem);
                }

                ret.IsReadOnly = true;
                ret.RaiseListChangedEvents = true;
            }
            return ret;
             
        }
        #endregion 

        #region CRUD Data Access Methods

        /// <summary>
        /// Fill routine reached through DataPortal with a Criteria; the static lock serialises
        /// fills across all instances.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            lock (_lockObj)
            {
                this.RaiseListChangedEvents = false;
                IsReadOnly = false;

                using (var ctx = ConnectionFactory.GetDBConnection(true))
                {
                    using (var cmd = ctx.CreateSQLCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        // Blank SQL reads every row of the table whose name ends in the criteria
                        // DB code; for DB "X1" the query is SELECT * FROM pbs_CRM_APPOINTMENT_X1.
                        cmd.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_APPOINTMENT_" + criteria.DB : criteria.SqlText;                 //Data Table Name to get!!

                        // CSLA's SafeDataReader returns default values instead of DBNull, so item
                        // construction does not need null checks per column.
                        using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                var InfoItem = APTMInfo.GetAPTMInfo(dr);
                                Add(InfoItem);
                            }
                        }
                    }
                }
                IsReadOnly = true;
                this.RaiseListChangedEvents = true;

            }
        } 
        #endregion

        #region Data Access Common

        /// <summary>
        /// Entity code recorded at the last unfiltered load; every cache access compares it to
        /// detect a switch of entity.
        /// </summary>
        private static string _DTB = string.Empty;

        [NonSerialized]
        private static APTMInfoList _list = null;

        /// <summary>
        /// Shared by all instances to guard DataPortal_Fetch.
        /// </summary>
        [NonSerialized]
        [NotUndoable]
        private static object _lockObj = new object();

        [NonSerialized]
        private static Dictionary<string, APTMInfo> _dic = null;
         
        /// <summary>
        /// On duplicate keys, compared ignoring case, the first item in list order is kept and
        /// later ones are skipped; items "A1" then "a1" leave only "A1".
        /// </summary>
        private static async Task<Dictionary<string, APTMInfo>> GetInfoDicAsync()
        {
            if (_dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(APTM)))
            {
                var list = await GetInfoListAsync(null);
                var dic = new Dictionary<string, APTMInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (APTMInfo info in list)
                {
                    if (!dic.ContainsKey(info.ToString()))
                        dic.Add(info.ToString(), info);
                }
                // Stored only after the dictionary is complete, so readers never see a half-filled
                // one.
                _dic = dic;
                return dic;
            }
            return _dic;
        }

        /// <summary>
        /// Synchronous twin of GetInfoDicAsync with the same rebuild rule and duplicate handling.
        /// </summary>
        private static Dictionary<string, APTMInfo> GetInfoDic()
        {
            if (_dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(APTM)))
            {
                var list = GetInfoList(null);
                var dic = new Dictionary<string, APTMInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (APTMInfo info in list)
                {
                    if (!dic.ContainsKey(info.ToString()))
                        dic.Add(info.ToString(), info);
                }
                _dic = dic;
                return dic;
            }
            return _dic;
        }

        /// <summary>
        /// Get the list of REAPTM for a given date and Property
        /// </summary>
        public static List<APTMInfo> GetBookedAppointmentsByLocation(string pDate, string pLocation)
        {
            // Fetches with a date filter, then keeps only items whose PropertyId equals pLocation
            // ignoring case; this filtered fetch never touches the cache.
            var pList = new List<APTMInfo>();
            var list = GetBookedAppointments(pDate);
            foreach (APTMInfo v in list)
            {
                if (v.PropertyId.Equals(pLocation, StringComparison.OrdinalIgnoreCase))
                    pList.Add(v);
            }
            return pList;
        }

        /// <summary>
        /// Same date fetch, narrowed by EmplCode instead of PropertyId.
        /// </summary>
        public static List<APTMInfo> GetBookedAppointmentsByResource(string pDate, string pResource)
        {
            var pList = new List<APTMInfo>();
            var list = GetBookedAppointments(pDate);
            foreach (APTMInfo v in list)
            {
                if (v.EmplCode.Equals(pResource, StringComparison.OrdinalIgnoreCase))
                    pList.Add(v);
            }
            return pList;
        }

        /// <summary>
        /// Async form of the resource filter, sharing the same date and status filters.
        /// </summary>
        public static async Task<List<APTMInfo>> GetBookedAppointmentsByResourceAsync(string pDate, string pResource)
        {
            var ret = new List<APTMInfo>();
            var list = await GetBookedAppointmentsAsync(pDate);
            foreach (APTMInfo v in list)
            {
                if (v.EmplCode.Equals(pResource, StringComparison.OrdinalIgnoreCase))
                    ret.Add(v);
            }
            return ret;
        }

        private static APTMInfoList GetBookedAppointments(string pDate)
        {
            // The Status value "<>Cancel" is handed to the query builder as given; its operator
            // prefix is left for the query description to interpret.
            var filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "ApDate", pDate }, { "Status", "<>Cancel" } };
            return GetInfoList(filters);
        }
        private static async Task<APTMInfoList> GetBookedAppointmentsAsync(string pDate)
        {
            var filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "ApDate", pDate }, { "Status", "<>Cancel" } };
            return await GetInfoListAsync(filters);
        }

        /// <summary>
        /// Reads from the local SQLite connection, never from the REST portal or the cache, and has
        /// no lock or showscripts preview.
        /// </summary>
        public static APTMInfoList GetInfoList_FromLocalStorage(Dictionary<string, string> filters)
        {
            var SqlText = Query.BuildSQLText(filters);
            var ret = DataPortal.Create<APTMInfoList>();
            ret.RaiseListChangedEvents = false;
            ret.IsReadOnly = false;

            using (var ctx = SqliteProvider.GetConnection())
            {
                using (var cmd = ctx.CreateSQLCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Without SQL the table suffix comes straight from the current master entity
                    // code, not from _DTB.
                    cmd.CommandText = string.IsNullOrWhiteSpace(SqlText) ? "SELECT * FROM pbs_CRM_APPOINTMENT_" + EntityInfo.GetMasterEntityCode(typeof(APTM)) : SqlText;

                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            var InfoItem = APTMInfo.GetAPTMInfo(dr);
                            ret.Add(InfoItem);
                        }
                    }

                }
            }

            ret.IsReadOnly = true;
            ret.RaiseListChangedEvents = true;
            return ret;
        }
        #endregion

        #region Nested class : Criteria

        /// <summary>
        /// Carries the SQL text alongside the DB code; the constructor defaults DB, so callers
        /// override it only when needed.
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
            public Criteria()
            {
                this.DB = EntityInfo.GetMasterEntityCode(typeof(APTM));
            }
        }

        #endregion

        #region Query

        [Serializable]
        private class Query
        {
            /// <summary>
            /// Loads the system query description "APTM_QUERY", sets its description and AnalQ0,
            /// copies PropertyId and EmplCode onto LOCATION_ID and RESOURCE_ID keys, merges all
            /// filters, sets XL_DTB from the $Entity key, selects all fields and builds the SQL.
            /// </summary>
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                if (pFilters == null || pFilters.Count == 0)
                    return String.Empty;

                //Collect Extended Filters - If provided
                var qd = QD.QD.GetSystemQD("APTM_QUERY");
                qd.Descriptn = "System query";
                qd.AnalQ0 = "HOAPTM";
                if (pFilters != null)
                {

                    if (pFilters.ContainsKey("PropertyId"))
                    {
                        // InsertUpdate is called on the caller's own dictionary, so whatever it
                        // changes remains there after the call.
                        pFilters.InsertUpdate("LOCATION_ID", pFilters["PropertyId"]);
                    }

                    if (pFilters.ContainsKey("EmplCode"))
                    {
                        pFilters.InsertUpdate("RESOURCE_ID", pFilters["EmplCode"]);
                    }
                }
                qd.InsertUpdateFilterDictionary(pFilters);

                // Falls back to an empty string when the $Entity system key is absent.
                qd.XL_DTB = pFilters.GetSystemKey("$Entity",string.Empty);
                qd.AddSelectedField("*");
                return qd.BuildSQL("", "");
            }

        }
        #endregion

    }



}
