/*
 * Loads and caches the read-only list of PRO records for the current master entity code, and
 * answers code lookups from a dictionary built over that list. Unfiltered requests reuse the
 * static _list until it is cleared or the master entity code of PRO changes. Filtered requests
 * always fetch fresh and are never cached. A fetch goes either through the REST data portal, which
 * turns each returned record into a PROInfo, or through the CSLA data portal into
 * DataPortal_Fetch, which runs a default per-entity query or SQL built from the filters. _DTB,
 * _list and _dic are shared statics, and _DTB must be set before a fetch because the query
 * criteria read it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JALRATO.API;
using JALRATO.CORE;
using JALRATO.CORE.Services;
using JALRATO.Database;
using JALRATO.Helper.Transform;
using JALRATO.Helper.Extension;
using JALRATO.QD;

using System.Threading.Tasks;

using Csla;
using Csla.Data;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// PRO (read only list).<br/>
    /// This is a generated <see cref="PROInfoList"/> business object.
    /// </summary>
    /// <remarks>
    /// The items of the collection are <see cref="PROInfo"/> objects.
    /// </remarks>
    [Serializable]
    public class PROInfoList : ReadOnlyListBase<PROInfoList, PROInfo>
    {
        #region Business Properties

        /// <summary>
        /// Master entity code that _list and _dic were loaded for; each unfiltered request and
        /// lookup compares it with the current code, and fetches pass it as QueryCriteria.DB.
        /// </summary>
        private static string _DTB = string.Empty; //Cache DTB

        #endregion

        #region Static Fields
        /// <summary>
        /// Cached unfiltered list; null means the next unfiltered read or lookup fetches again.
        /// </summary>
        [NonSerialized]
        private static PROInfoList _list = null;

        /// <summary>
        /// Every DataPortal_Fetch takes this one static lock, whichever instance it fills.
        /// </summary>
        [NonSerialized]
        [NotUndoable]
        private static object _lockObj = new object();

        #endregion

        #region Dictionary

        /// <summary>
        /// Code-keyed index over the cached list, built lazily by GetInfoDic; it is set to null
        /// whenever _list is refetched, so it never indexes an older list.
        /// </summary>
        [NonSerialized]
        private static System.Collections.Generic.Dictionary<string, PROInfo> _dic; //Cache info dictionary

        #endregion

        #region Factory Methods

        /// <summary>
        /// Empty creation hook that lets DataPortal.Create in ReadJSON build a blank list locally.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        /// <summary>
        /// Asynchronously gets a collection of <see cref="PROInfo"/> matching the specified criteria.
        /// </summary>
        public static async Task<PROInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            // Null or empty filters take the cached path; a single filter entry is enough to
            // bypass the cache.
            if (pFilters == null || pFilters.Count == 0) 
            { 
                //return _list
                if (_list == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(PRO)))
                {
                    // _DTB is updated before fetching because FetchInfoListAsync passes it as the
                    // criteria's DB.
                    _DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(PRO)); //track DTB of cache
                    _list = await FetchInfoListAsync(pFilters); //cache it
                    // The dictionary indexed the old list, so it is dropped and GetInfoDic
                    // rebuilds it on the next lookup.
                    _dic = null;
                }
                // The cached list still goes through DataFilter.FilterInfoList with the same
                // filters as the uncached branch.
                return DataFilter.FilterInfoList(_list, "Dag", pFilters);
            }
            else
            {
                //filtered list
                return DataFilter.FilterInfoList(await FetchInfoListAsync(pFilters), "Dag", pFilters); 
            }
        }

        /// <summary>
        /// Synchronously gets a collection of <see cref="PROInfo"/> matching the specified criteria.
        /// </summary>
        public static PROInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            // Same decision as GetInfoListAsync, but the fetch blocks.
            if (pFilters == null || pFilters.Count == 0) 
            { 
                //return _list
                if (_list == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(PRO)))
                {
                    _DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(PRO)); //track DTB of cache
                    _list = FetchInfoList(pFilters); //cache it
                    _dic = null;
                }
                return DataFilter.FilterInfoList(_list, "Dag", pFilters);
            }
            else
            {
                //filtered list
                return DataFilter.FilterInfoList(FetchInfoList(pFilters), "Dag", pFilters); 
            }
        }

        #endregion

        #region Data Access

        #region  Fetch asynchronously at local on using data portal
        /// <summary>
        /// Picks the transport from configuration for PRO: the REST API portal, or the CSLA data
        /// portal with SQL from Query.BuildSQLText. With no filters that SQL is empty, and
        /// DataPortal_Fetch falls back to its per-entity query.
        /// </summary>
        private static async Task<PROInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (JALRATO.Ctx.AppConfig.UseAPIDataPortal(typeof(PRO).ToString()))
            {
                return await APIDataPortalFetchAsync(pFilters); //DataPortal fetch using api at client
            }
            else
            {
                string sqlText = Query.BuildSQLText(pFilters);
                // Filtered calls still carry the current _DTB, but DataPortal_Fetch ignores DB
                // whenever SqlText is non-empty.
                return await DataPortal.FetchAsync<PROInfoList>(new QueryCriteria() { DB = PROInfoList._DTB, SqlText = sqlText });
            }
        }
        #endregion

        #region  Fetch synchronously at local using data portal
        /// <summary>
        /// Synchronous twin of FetchInfoListAsync with the same transport choice.
        /// </summary>
        private static PROInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (JALRATO.Ctx.AppConfig.UseAPIDataPortal(typeof(PRO).ToString()))
            {
                return APIDataPortalFetch(pFilters); //DataPortal fetch using api at client
            }
            else
            {
                string sqlText = Query.BuildSQLText(pFilters);
                return DataPortal.Fetch<PROInfoList>(new QueryCriteria() { DB = PROInfoList._DTB, SqlText = sqlText });
            }
        }
        #endregion
        #endregion

        #region Get PROInfo from Cache for From ID Lookup

        /// <summary>
        /// Get from Cache (no db trip)
        /// </summary>
        /// <returns>An info object, or if not found, null, or an empty info object with the code and entity stamped.</returns>
        /// <param name="pPropertyId"></param>
        /// <param name="EmptyInfo"></param>
        public static PROInfo GetPROInfo(string pPropertyId, bool EmptyInfo=false)
        {			
			 // Getting the dictionary may first trigger a synchronous fetch, when it is missing or
			 // the master entity code has changed.
			 System.Collections.Generic.Dictionary<string, PROInfo> InfoDic = GetInfoDic();
			 PROInfo info;
			 // A miss returns null by default; with EmptyInfo true it returns a placeholder from
			 // PROInfo.EmptyPROInfo that carries the requested id.
			 if (!(InfoDic.TryGetValue(pPropertyId, out info)))
				 return EmptyInfo ? PROInfo.EmptyPROInfo(pPropertyId) : null;
			 else
				 return info;			 
        }
				

        /// <summary>
        /// Check if the collection contains an object with the specified Code.
        /// </summary>
        /// <param name="pPropertyId">The Code to search for.</param>
        /// <returns>True if and only if an object is found in the collection matching the specified code.</returns>
        public static bool ContainsCode(string pPropertyId)
        {
			// Uses the same dictionary as GetPROInfo, so a key is present only if some PROInfo's
			// ToString() equals it.
			System.Collections.Generic.Dictionary<string, PROInfo> InfoDic = GetInfoDic();
            return InfoDic.ContainsKey(pPropertyId);
        }

        /// <summary>
        /// Clears both caches but leaves _DTB alone; the next unfiltered read or lookup refetches.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null; 
            _dic = null;
        }

        #endregion

        #region Server-Side Data Portal Methods

        #region For APIDataPortal()
        /// <summary>
        /// Fetches through the REST portal under the resource name shown, passes the filters on,
        /// and converts the reply with ReadJSON.
        /// </summary>
        private static async Task<PROInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
            return ReadJSON(await RESTDataPortal.FetchAsync<APIListReader>("velvatix_bo_re_pro", pFilters));
        }

        private static PROInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            return ReadJSON(RESTDataPortal.Fetch<APIListReader>("velvatix_bo_re_pro", pFilters));
        }

        /// <summary>
        /// Builds the list from the API reply; a null reader or null Data gives an empty list, not
        /// null.
        /// </summary>
        private static PROInfoList ReadJSON(APIListReader reader)
        {
            var bobj = DataPortal.Create<PROInfoList>();
            if (reader != null && reader.Data != null)
            {
                // The list is read-only once created, so it is unlocked and its change events are
                // muted for the adds, then both are restored.
                bobj.IsReadOnly = false;
                bobj.RaiseListChangedEvents = false;
                foreach (var pk in reader.Data)
                {
                    var pi = PROInfo.GetPROInfo(pk);
                    bobj.Add(pi);
                }
                bobj.IsReadOnly = true;
                bobj.RaiseListChangedEvents = true;
            }
            return bobj;
        }
        #endregion


        /// <summary>
        /// Criteria for DataPortal_Fetch: SqlText holds the filter query, and DB from the base
        /// class holds the master entity code used by the default query.
        /// </summary>
        [Serializable]
        class QueryCriteria : CRB<QueryCriteria>
        {
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, "");

            public string SqlText
            {
                get { return ReadProperty(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }

        }

        [Serializable]
        class Query
        {
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                // The empty string tells DataPortal_Fetch to use its default query by entity code.
                if (pFilters == null || pFilters.Count == 0) { return string.Empty; }
                JALRATO.QD.QD QD = JALRATO.QD.QD.GetSystemQD("PRO_QUERY"); //SpQd
                QD.Descriptn = "System query";
                QD.AnalQ0 = "PRO"; //Entity, for filter
                QD.InsertUpdateFilterDictionary(pFilters);
                // XL_DTB comes from the "$Entity" system key in the filters, and is empty when
                // that key is absent.
                QD.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
                QD.AddSelectedField("*");
                return QD.BuildSQL();
            }         
        }

        /// <summary>
        /// Load PROInfoList from the table 'velvatix_REM_PROPERTY'
        /// </summary>
        private void DataPortal_Fetch(QueryCriteria criteria)
        {
            // The lock is held for the whole load, so concurrent fetches run one at a time.
            lock (_lockObj)
            {
                this.RaiseListChangedEvents = false;
                this.IsReadOnly = false;
                using (var cnn = ConnectionFactory.GetDBConnection(true))
                {
                    using (IDbCommand cmd = cnn.CreateSQLCommand(CommandType.Text))
                    {
                        cmd.CommandType = CommandType.Text;
                        // Without filter SQL, every row for the entity code is loaded, with the
                        // code sent as a parameter; a null DB is sent as an empty string.
                        if (string.IsNullOrWhiteSpace(criteria.SqlText))
                        {
                            cmd.CommandText = "SELECT * FROM pbs_REM_PROPERTY WHERE DTB=@DTB";
                            IDbDataParameter dtbParam = cmd.CreateParameter();
                            dtbParam.ParameterName = "@DTB";
                            dtbParam.Value = criteria.DB ?? string.Empty;
                            cmd.Parameters.Add(dtbParam);
                        }
                        else
                        {
                            // Filter SQL from Query.BuildSQLText runs as given, with no
                            // parameters.
                            cmd.CommandText = criteria.SqlText;
                        }
                        using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                        {
                            // Each row becomes one PROInfo, added in reader order.
                            while (dr.Read())
                            {
                                PROInfo item = PROInfo.GetPROInfo(dr);
                                this.Add(item);
                            }
                        }
                    }
                }
                // Read-only mode and change events are restored even when no rows were read.
                this.IsReadOnly = true;
                this.RaiseListChangedEvents = true;
            }
        }

        /// <summary>
        /// Rebuilds when _dic is null or the entity code has moved: it fetches an unfiltered list
        /// synchronously, replaces _list with it, and indexes the items by ToString(). Duplicate
        /// keys keep the first item; if two items both render as "P1", only the earlier one is in
        /// the dictionary.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, PROInfo> GetInfoDic()
        {
            if (_dic == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(PRO)))
            {
				// _DTB is set first so that FetchInfoList(null) builds criteria for the new entity
				// code.
				_DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(PRO)); 
                PROInfoList list = FetchInfoList(null);
                _list = list;
                var dic = new System.Collections.Generic.Dictionary<string, PROInfo>();
                foreach (PROInfo info in list)
                {
                    if (!dic.ContainsKey(info.ToString()))
                        dic.Add(info.ToString(), info);
                }
                _dic = dic;
                return dic;
            }
            return _dic;
        }

        #endregion
    }
}
