/*
 * Loads read-only lists of HOCHI info records either through a REST API portal or through a direct
 * SQL query, and caches the unfiltered list and a lookup dictionary in static fields. Unfiltered
 * requests reuse the cached list until the master entity code from EntityInfo changes or
 * InvalidateCache clears it, while filtered requests go to the source on every call. The fetch
 * helpers pick the API or the database according to AppConfig. The database path builds SQL
 * through a system QD and runs it in DataPortal_Fetch, falling back to a default table query when
 * no SQL was built. Line lookups go through a case-insensitive dictionary built from the cached
 * list.
 */
using System;
using Csla;
using System.Data;
using Csla.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRATO.CORE;
using JALRATO.QD;
using JALRATO.Helper;
using JALRATO.SmartData;
using JALRATO.API;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper.Transform;
using JALRATO.Helper.Extension;
using JALRATO.BO.Serializer;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// HOCHKLIST CRUD. 
    /// EntityCode and StatusFlag should be adjusted in AobjectConfig.xml file.
    /// DataTable should be defined in LookupSchema.xml file.
    /// ReportFields should be defined in ReportConfig.xml file.
    /// RecType should be defined in RecTypeInfoList.cs.
    /// </summary>
    [Serializable()]
    public class HOCHIInfoList : ReadOnlyListBase<HOCHIInfoList, HOCHIInfo>
    {       
        #region " Factory Method "
        
        /// <summary>
        /// Empty create handler that runs locally; ReadJSON calls DataPortal.Create to get a blank
        /// list, which it then fills.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }
        
        /// <summary>
        /// Get HOCHKLIST List "Dynamically" based on the EntityCode(Database).
        /// Cache the result when filter is empty.
        /// </summary>
        /// <param name="pFilters"></param>
        /// <returns></returns>
        public static async Task<HOCHIInfoList> GetInfoListAsync(Dictionary<string,string> pFilters)
        {
            //Create System Query if filter is empty.
            if (pFilters == null || pFilters.Count == 0)
            {
                // The cache is tied to the master entity code: if that code differs from the one
                // stored in _DTB, the cached list belongs to another database and is reloaded.
                // _DTB is updated before the fetch because FetchInfoListAsync passes it as the
                // criteria DB. Clearing _dic forces GetInfoDicAsync to rebuild from the new list.
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(HOCHI))){
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(HOCHI));
                    _list = await FetchInfoListAsync(pFilters);
                    _dic = null;
                }
                // The cached list is stored without DataFilter applied, so FilterInfoList runs
                // again on every return.
                return DataFilter.FilterInfoList<HOCHIInfoList>(_list);
            }
            else
                return DataFilter.FilterInfoList<HOCHIInfoList>(await FetchInfoListAsync(pFilters));
        }

        /// <summary>
        /// Get HOCHKLIST List "Dynamically" based on the EntityCode(Database).
        /// Cache the result when filter is empty.
        /// </summary>
        /// <param name="pFilters"></param>
        /// <returns></returns>
        public static HOCHIInfoList GetInfoList(Dictionary<string,string> pFilters)
        {
            //Create System Query if filter is empty.
            if (pFilters == null || pFilters.Count == 0)
            {
                // Same caching rule as the async version: _DTB must be set before FetchInfoList
                // reads it, and _dic is reset so the dictionary follows the new list.
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(HOCHI))){
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(HOCHI));
                    _list = FetchInfoList(pFilters);
                    _dic = null;
                }
                return DataFilter.FilterInfoList<HOCHIInfoList>(_list);
            }
            else
                return DataFilter.FilterInfoList<HOCHIInfoList>(FetchInfoList(pFilters));
        }
        
        /// <summary>
        /// Chooses the source through AppConfig using the HOCHI type name: the REST portal receives
        /// the raw filters, while the database path turns them into SQL first.
        /// </summary>
        private static async Task<HOCHIInfoList> FetchInfoListAsync(Dictionary<string,string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(HOCHI).ToString()))
            {
                return await APIDataPortalFetchAsync(pFilters);
            }
            else
            {
                // Null or empty filters yield empty SQL text, which makes DataPortal_Fetch use its
                // default table query for _DTB.
                string vSQLText = Query.BuildSQLText(pFilters);
                return await DataPortal.FetchAsync<HOCHIInfoList>(new QueryCriteria{DB  = _DTB, SqlText = vSQLText});
            }
        }
        
        private static HOCHIInfoList FetchInfoList(Dictionary<string,string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(HOCHI).ToString()))
            {
                return APIDataPortalFetch(pFilters);
            }
            else
            {
                string vSQLText = Query.BuildSQLText(pFilters);
                return DataPortal.Fetch<HOCHIInfoList>(new QueryCriteria{DB  = _DTB, SqlText = vSQLText});
            }
        }

        /// <summary>
        /// Criteria passed to DataPortal_Fetch. SqlText carries the built query, and DB is not
        /// declared here, so it comes from the base type.
        /// </summary>
        [Serializable]
        private class QueryCriteria : CRB<QueryCriteria>
        {
            public static readonly PropertyInfo<String> SqlTextProperty = RegisterProperty<String>(c => c.SqlText, "");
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
            /// Build SQL Text for HOCHKLIST LIST based on the Filters.
            /// Enable to redefine system query using AVIEW feature.
            /// </summary>
            /// <param name="pFilters"></param>
            /// <returns></returns> 
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                // An empty string here signals DataPortal_Fetch to use its default query; it is
                // not an error.
                if (pFilters == null || pFilters.Count == 0)
                    return string.Empty;
                else
                {
                    //Create System QD.
                    JALRATO.QD.QD vQD = JALRATO.QD.QD.GetSystemQD("HOCHI_QUERY");
                    vQD.Descriptn = "System query";
                    vQD.AnalQ0 = "HOCHI";
                    vQD.InsertUpdateFilterDictionary(pFilters);
                    
                    // The target database is taken from the "$Entity" system key in the filters,
                    // with string.Empty passed as the fallback, and it does not depend on _DTB.
                    vQD.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
                    vQD.AddSelectedField("*");
                        
                    return vQD.BuildSQL("", "");
                }
            }
        }

        #endregion

        #region " GetHOCHKLISTInfo "
        /// <summary>
        /// Get pLineNo's HOCHKLISTInfo.
        /// </summary>
        /// <param name="pLineNo"></param>
        /// <param name="EmptyInfo">True to retrun Empty Info</param>
        /// <returns></returns>
        public static async Task<HOCHIInfo> GetHOCHIInfoAsync(string pLineNo, bool EmptyInfo = false)
        {
            HOCHIInfo vExist;
            // Lookup ignores case because the dictionary uses OrdinalIgnoreCase. When the key is
            // missing, EmptyInfo true returns HOCHIInfo.EmptyHOCHIInfo(pLineNo) and false returns
            // null, so callers must handle null.
            return (await GetInfoDicAsync()).TryGetValue(pLineNo, out vExist) ? vExist : (EmptyInfo ? HOCHIInfo.EmptyHOCHIInfo(pLineNo) : null);
        }

        /// <summary>
        /// Check if pLineNo exist.
        /// </summary>
        /// <param name="pLineNo"></param>
        /// <returns></returns>
        public static async Task<bool> ContainsCodeAsync(string pLineNo)
        {
            return (await GetInfoDicAsync()).ContainsKey(pLineNo);
        }

        #endregion

        #region " InvalidateCache "
        /// <summary>
        /// Clears the cached list and the dictionary but keeps _DTB. The next unfiltered
        /// GetInfoList or GetInfoDicAsync call refetches because _list or _dic is null.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }
        #endregion
        
        #region " Private Fields "
        
        public HOCHIInfoList()
        { 
        }
        /// <summary>
        /// Master entity code that the cached _list was loaded for; it also supplies the table
        /// suffix for the default query.
        /// </summary>
        private static string _DTB = string.Empty;
        [NonSerialized]
        private static HOCHIInfoList _list = null;
        [NonSerialized]
        private static Dictionary<string, HOCHIInfo> _dic;
        /// <summary>
        /// Taken only inside DataPortal_Fetch, so database fetches that reach it run one at a time.
        /// </summary>
        [NonSerialized]
        [NotUndoable]
        private static object _lockObj = new object();
        
        #endregion

        #region " API "
        private static async Task<HOCHIInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
          APIListReader vList = await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_re_hochi", pFilters, null);
          return ReadJSON(vList);
        }
        private static HOCHIInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
          APIListReader vList = RESTDataPortal.Fetch<APIListReader>("pbs_bo_re_hochi", pFilters, null);
          return ReadJSON(vList);
        }
        /// <summary>
        /// Builds a list from API rows. CSLA read-only lists reject additions while IsReadOnly is
        /// true, so it is lifted and change events are muted while children are added, then both
        /// are restored. A null reader or null Data yields an empty list.
        /// </summary>
        private static HOCHIInfoList ReadJSON(APIListReader reader)
        {
          HOCHIInfoList obj = DataPortal.Create<HOCHIInfoList>();
          if (reader != null && reader.Data != null)
          {
            obj.IsReadOnly = false;
            obj.RaiseListChangedEvents = false;

            foreach (var item in reader.Data)
            {
              var child = HOCHIInfo.GetHOCHIInfo(item);
              obj.Add(child);
            }
            obj.IsReadOnly = true;
            obj.RaiseListChangedEvents = true;
          }
          return obj;
        }
        #endregion

        #region " Data Access "
        private void DataPortal_Fetch(QueryCriteria criteria)
        {
            lock (_lockObj)
            {
                this.RaiseListChangedEvents = false;		
                this.IsReadOnly = false;
                using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
                {
                    using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
                    {
                        cm.CommandType = CommandType.Text;
                        // Blank SqlText means no filters were given, so every REC_TYPE 'D' row is
                        // read from the entity's table. For example, DB "ABC" gives SELECT * FROM
                        // pbs_RE_HOCHKLIST_ABC WHERE REC_TYPE='D'.
                        cm.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_RE_HOCHKLIST_" + criteria.DB + " WHERE REC_TYPE='D'" : criteria.SqlText;
                        using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                        {
                            while (dr.Read()) 
                            {
                                var child = HOCHIInfo.GetHOCHIInfo(dr);
                                this.Add(child);
                            }
                        }
                    }
                }
                // Relocks the list and re-enables change notifications once every row has been
                // added.
                this.IsReadOnly = true;		
                this.RaiseListChangedEvents = true;

            }

        }
        #endregion
        #region " InfoDic "
        private static async Task<Dictionary<string, HOCHIInfo>> GetInfoDicAsync()
        {
            // Rebuilds when no dictionary exists or the entity code has changed.
            // GetInfoListAsync(null) may itself reload _list and reset _dic, so _dic is assigned
            // only after the new dictionary is complete.
            if (_dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(HOCHI)))
            {
                //11022 - Cache Dictionary
                HOCHIInfoList list = await GetInfoListAsync(null);
                var dic = new Dictionary<String,HOCHIInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (HOCHIInfo info in list)
                {
                    // Keys are info.ToString() compared without case, and the first row wins on
                    // duplicates. For example, rows keyed "L1" and "l1" keep only the first.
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
    }
}
