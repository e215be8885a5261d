/*
 * Loads floor records into a read-only list and keeps a process-wide cache of them for each master
 * entity code. Unfiltered requests reuse the static list, and single-code lookups use a
 * case-insensitive dictionary built from a fetch. Both are rebuilt when the entity code from
 * EntityInfo changes, and InvalidateCache drops them. Filtered requests always fetch fresh data. A
 * fetch goes to the REST API when AppConfig enables it for FLR; otherwise it runs through
 * DataPortal to DataPortal_Fetch, which uses the SQL built by Query or a whole-table select when
 * that text is empty.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.Helper.Transform;
using JALRATO.Helper.Extension;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.QD;
using JALRATO.Interfaces;
using static JALRATO.Ctx;
using JALRATO.API;

namespace JALRATO.BO.RE
{
        [Serializable()]
        public class FLRInfoList : ReadOnlyListBase<FLRInfoList, FLRInfo>
        {
        	/// <summary>
        	/// The entity code the cache was filled for; it is also passed as the database in fetch
        	/// criteria, so it must be set before fetching.
        	/// </summary>
        	private static string _DTB = string.Empty;
            [NonSerialized]
            private static FLRInfoList _list = null;
            /// <summary>
            /// Shared by every instance, so server-side fetches run one at a time.
            /// </summary>
            [NonSerialized, NotUndoable]
            static object _lockObj = new object();
            [RunLocal]
        	[Create]
        	private void Create()
        	{
        	}
        	public static async Task<FLRInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        	{
        		// Only unfiltered requests use the cache, because a filtered result would not be
        		// valid for other callers.
        		if (pFilters == null || pFilters.Count == 0)
				{
        		    // Fetches again when nothing is cached or when the master entity code has
        		    // changed since the last fetch.
        		    if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(FLR)))
        		    {
        		        _DTB = EntityInfo.GetMasterEntityCode(typeof(FLR));
        			    _list = await FetchInfoListAsync(pFilters);
        			    // Clearing the dictionary forces the next code lookup to rebuild it from
        			    // fresh data.
        			    _dic = null;
					}
				    return DataFilter.FilterInfoList<FLRInfoList>(_list, "", pFilters);
				}
				// Filtered requests always hit the source and leave the cache untouched.
				var list = await FetchInfoListAsync(pFilters);
				return DataFilter.FilterInfoList<FLRInfoList>(list, "", pFilters);
        	}
        	
        	/// <summary>
        	/// Synchronous twin of GetInfoListAsync with the same caching rules.
        	/// </summary>
        	public static FLRInfoList GetInfoList(Dictionary<string, string> pFilters)
        	{
        		if (pFilters == null || pFilters.Count == 0)
				{
        		    if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(FLR)))
        		    {
        		        _DTB = EntityInfo.GetMasterEntityCode(typeof(FLR));
        			    _list = FetchInfoList(pFilters);
        			    _dic = null;
					}
				    return DataFilter.FilterInfoList<FLRInfoList>(_list, "", pFilters);
				}
				var list = FetchInfoList(pFilters);
				return DataFilter.FilterInfoList<FLRInfoList>(list, "", pFilters);
        	}
        	private static async Task<FLRInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        	{
        		// The REST API route takes precedence and skips SQL building entirely.
        		if (AppConfig.UseAPIDataPortal(typeof(FLR).ToString()))
					return await APIDataPortalFetchAsync(pFilters); 
				
				// Null or empty filters yield an empty string, which makes DataPortal_Fetch select
				// the whole floor table.
				var sql = FLRInfoList.Query.BuildSQLText(pFilters);
				return await DataPortal.FetchAsync<FLRInfoList>(new Criteria() { DB = _DTB, SqlText = sql });
        	}
        		
        	private static FLRInfoList FetchInfoList(Dictionary<string, string> pFilters)
        	{
        		if (AppConfig.UseAPIDataPortal(typeof(FLR).ToString()))
					return APIDataPortalFetch(pFilters);

				var sql = FLRInfoList.Query.BuildSQLText(pFilters);
				return DataPortal.Fetch<FLRInfoList>(new Criteria() { DB = _DTB, SqlText = sql });
        	}
        	
        	public static async Task<FLRInfo> GetFLRInfoAsync(string pFloorCode, bool EmptyInfo = false)
            {
            	// Looks the code up case-insensitively in the cached dictionary. An unknown code
            	// returns null, or a placeholder holding just that code when EmptyInfo is true.
            	return (await GetInfoDicAsync()).TryGetValue(pFloorCode, out FLRInfo info) ? info : EmptyInfo ? FLRInfo.EmptyFLRInfo(pFloorCode) : null;
            }

            public static FLRInfo GetFLRInfo(string pFloorCode, bool EmptyInfo = false)
            {
            	return GetInfoDic().TryGetValue(pFloorCode, out FLRInfo info) ? info : EmptyInfo ? FLRInfo.EmptyFLRInfo(pFloorCode) : null;
            }

            public static async Task<bool> ContainsCodeAsync(string pFloorCode)
			{
			    return (await GetInfoDicAsync()).ContainsKey(pFloorCode);
			}

            //used to flush cache
            internal static void InvalidateCache()
            {
                // Drops both caches; the next call to GetInfoList or a code lookup fetches again.
                _list = null;
        		_dic = null;
            }
        	
        	#region API Methods
        	private static async Task<FLRInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
			{
				return ReadJSON(await RESTDataPortal.FetchAsync<APIListReader>("velvatix_bo_re_flr", pFilters));
			}
			
			private static FLRInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
			{
				return ReadJSON(RESTDataPortal.Fetch<APIListReader>("velvatix_bo_re_flr", pFilters));
			}
			
			/// <summary>
			/// The list is briefly made writable with change events off while rows are added, then
			/// locked again; a null reader or a null Data gives an empty list.
			/// </summary>
			private static FLRInfoList ReadJSON(APIListReader reader)
			{
				var list = DataPortal.Create<FLRInfoList>();
				if (reader != null && reader.Data != null)
				{
                    list.IsReadOnly = false;
                    list.RaiseListChangedEvents = false;
				    foreach (var row in reader.Data)
				    {
				        FLRInfo item = FLRInfo.GetFLRInfo(row);
				        list.Add(item);
				    }
				    list.IsReadOnly = true;
				    list.RaiseListChangedEvents = true;
                }
				return list;
			}
        	#endregion
        		#region server isolation
		[Serializable]
		private class Criteria : CRB<Criteria>
		{
			/// <summary>
			/// Carries the SQL text across the data portal next to the database code held in DB.
			/// </summary>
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
				// No filters means no query; the empty string signals the default whole-table
				// select.
				if(pFilters == null || pFilters.Count == 0)
					return string.Empty;
					
				var dq = JALRATO.QD.QD.GetSystemQD("FLR_QUERY");
				dq.Descriptn = "System query";

				dq.AnalQ0 = "FLR";
				dq.InsertUpdateFilterDictionary(pFilters);
				// The $Entity system key, when present, picks the database the query targets;
				// otherwise it stays empty.
				dq.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty); 			
				dq.AddSelectedField("*");//Full retrieval
			
				return dq.BuildSQL("", "");
			}
		}
        private void DataPortal_Fetch(Criteria criteria)
		{
			// The list is writable only inside this block and raises no change events while it is
			// being filled.
			lock (_lockObj)
			{
				this.RaiseListChangedEvents = false;
				this.IsReadOnly = false;
				using (var cn = ConnectionFactory.GetDBConnection(true))
				{
					using (var cm = cn.CreateSQLCommand())
					{
						cm.CommandType = CommandType.Text;
						// For example, DB "E1" with no SQL text runs SELECT * FROM
						// pbs_RE_FLOOR_E1.
						cm.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_RE_FLOOR_" + criteria.DB: criteria.SqlText; 
						
						using (var dr = new SafeDataReader(cm.ExecuteReader()))
						{
							while (dr.Read())
							{
								FLRInfo item = FLRInfo.GetFLRInfo(dr);
								Add(item);
							}
						}
					}
				}
				this.IsReadOnly = true;
				this.RaiseListChangedEvents = true;
			}
		}
		#endregion
		#region Cached Dictionary
		[NonSerialized]
		private static Dictionary<string, FLRInfo> _dic;
        private static async Task<Dictionary<string, FLRInfo>> GetInfoDicAsync()
        {
            if (_dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(FLR)))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(FLR));
                var infoList = await FetchInfoListAsync(null);
                _list = infoList;
        		// Keys come from ToString, i.e. the trimmed FloorCode, and compare
        		// case-insensitively, so "f1" finds "F1".
        		var dic = new Dictionary<string, FLRInfo>(StringComparer.OrdinalIgnoreCase);//Create Lookup Dictionary
        		foreach (var info in infoList)
        		{
        			// When two rows share a key ignoring case, only the first one read is kept.
        			if (!dic.ContainsKey(info.ToString()))
        			    dic.Add(info.ToString(), info);
        		}
        		_dic = dic;
        		return dic;
            }
            return _dic;
        }
        
        /// <summary>
        /// Synchronous twin of GetInfoDicAsync; it also replaces the cached list with the
        /// unfiltered fetch.
        /// </summary>
        private static Dictionary<string, FLRInfo> GetInfoDic()
        {
            if (_dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(FLR)))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(FLR));
                var infoList = FetchInfoList(null);
                _list = infoList;
        		var dic = new Dictionary<string, FLRInfo>(StringComparer.OrdinalIgnoreCase);//Create Lookup Dictionary
        		foreach (var info in infoList)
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
