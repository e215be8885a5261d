/*
 * Loads a read-only list of prospect info records and keeps a static cache of the unfiltered list,
 * tied to the master entity code it was loaded for. Unfiltered requests reuse that cached list
 * until the entity code changes or InvalidateCache clears it, while filtered requests always fetch
 * fresh results. Fetching goes through the REST API portal when configured for PROS; otherwise it
 * goes through the CSLA data portal, where DataPortal_Fetch runs SQL built from the filters.
 * Single-record lookups use a case-insensitive dictionary built on demand from the cached list.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Collections.Generic;
using Csla;
using Csla.Data;

using static JALRATO.Ctx;
using JALRATO.API;
using JALRATO.CORE;
using JALRATO.QD;
using JALRATO.Database;
using JALRATO.DataBus;
using JALRATO.Helper;
using JALRATO.Helper.Extension;


namespace JALRATO.BO.CRM
{
	[Serializable]
	public class PROSInfoList : ReadOnlyListBase<PROSInfoList, PROSInfo>
	{
		#region Dictionary
		/// <summary>
		/// Derived from _list and keyed by each record's ToString(); it is reset whenever _list
		/// reloads, so it is never built from an older list.
		/// </summary>
		[NonSerialized] private static Dictionary<string, PROSInfo> _dic;
		[NonSerialized] private static PROSInfoList _list = null;
		[NonSerialized] [NotUndoable] private static object _lockObj = new object();
		#endregion

		#region DataSource Name
		/// <summary>
		/// The master entity code the cached _list belongs to; a mismatch with the current code
		/// forces a reload.
		/// </summary>
		static string _DTB = string.Empty;
		#endregion

		#region Business Rules
		[RunLocal]
		[Create]
		private void Create()
		{
		}
		#endregion

		#region Factory Methods

		/// <summary>
		/// Get a list of PROS (Prospect) with respect to filters passing in as dictionary 
		/// </summary>
		/// <param name="pFilters">Dictionary of filters</param>
		/// <remarks>
		/// If there are no filters and the list has already been loaded for the current entity, return the cached list 
		/// otherwise call the server to fetch the list
		/// </remarks>
		public static async Task<PROSInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
		{
			if (pFilters == null || pFilters.Count == 0)
			{
				// For example, if the list was cached under code A and the current code is now B,
				// the list is fetched again and _DTB becomes B.
				if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(PROS)))
				{
					_DTB = EntityInfo.GetMasterEntityCode(typeof(PROS));
					_list = await FetchInfoListAsync(pFilters);
					// Clearing the dictionary makes the next GetInfoDicAsync rebuild it from the
					// new list.
					_dic = null;
				}
				return _list;
			}
			// Filtered results bypass the cache and never replace _list.
			return await FetchInfoListAsync(pFilters);
		}

		private static async Task<PROSInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
		{
			if (AppConfig.UseAPIDataPortal(typeof(PROS).ToString()))
				return await APIDataPortalFetchAsync(pFilters);
			// For null or empty filters this returns an empty string, which DataPortal_Fetch
			// replaces with a select of the whole prospect table.
			var strCM = Query.BuildSQLText(pFilters);
			return await DataPortal.FetchAsync<PROSInfoList>(new QueryCriteria { SqlText = strCM });
		}

		private static PROSInfoList FetchInfoList(Dictionary<string, string> pFilters)
		{
			if (AppConfig.UseAPIDataPortal(typeof(PROS).ToString()))
				return APIDataPortalFetch(pFilters);
			var strCM = Query.BuildSQLText(pFilters);
			return DataPortal.Fetch<PROSInfoList>(new QueryCriteria { SqlText = strCM });
		}

		/// <summary>
		/// Get a PROS (Prospect) in a suitable format to display in UI
		/// </summary>
		/// <param name="pLineNo">LineNo of PROS object that needs to be displayed</param>
		/// <param name="EmptyInfo">If there's no record for the input LineNo, return an empty record or not</param>
		public static async Task<PROSInfo> GetPROSInfoAsync(string pLineNo, bool EmptyInfo = false)
		{
			var dic = await GetInfoDicAsync();
			// Matching ignores case; a missing key gives a placeholder record when EmptyInfo is
			// true, otherwise null.
			return dic.TryGetValue(pLineNo, out PROSInfo info) ? info : EmptyInfo ? PROSInfo.EmptyPROSInfo(pLineNo) : null;
		}

		public static async Task<bool> ContainsCodeAsync(string pLineNo)
		{
			var dic = await GetInfoDicAsync();
			return dic.ContainsKey(pLineNo);
		}

		/// <summary>
		/// _DTB is left unchanged, but the null list still forces the next unfiltered call to
		/// reload.
		/// </summary>
		internal static void InvalidateCache()
		{
			_list = null;
			_dic = null;
		}

		#endregion

		#region Data Access

		[Serializable]
		class QueryCriteria : CRB<QueryCriteria>
		{
			#region Properties

			public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText);
			public string SqlText
			{
				get { return ReadProperty(SqlTextProperty); }
				set { LoadProperty(SqlTextProperty, value); }
			}
			#endregion
			internal QueryCriteria()
			{
				// Each criteria object records the business entity code current at the moment it
				// is created.
				DB = EntityInfo.CurrentBECode;
			}
		}

		[Serializable]
		class Query
		{
			internal static string BuildSQLText(Dictionary<string, string> pFilters)
			{
				if (pFilters == null || pFilters.Count == 0)
					return String.Empty;
				var qd = QD.QD.GetSystemQD("PROS_QUERY");
				qd.Descriptn = "System query";
				qd.AnalQ0 = "PROS";
				qd.InsertUpdateFilterDictionary(pFilters);
				// The query's entity comes from the "$Entity" system key in the filters, or is
				// empty when that key is absent.
				qd.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
				qd.AddSelectedField("*");
				return qd.BuildSQL("", "");
			}
		}
		#endregion

		private void DataPortal_Fetch(QueryCriteria criteria)
		{
			// The static lock keeps fetches one at a time across every instance of this list.
			lock (_lockObj)
			{
				// Change events are muted and read-only is lifted only while rows are added, then
				// both are restored after the reader is done.
				RaiseListChangedEvents = false;
				IsReadOnly = false;
				using (IDbConnection Cnn = ConnectionFactory.GetDBConnection(true))
				{
					using (var cmd = Cnn.CreateSQLCommand(CommandType.Text))
					{
						cmd.CommandType = CommandType.Text;
						cmd.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_PROSPECT_" + EntityInfo.GetMasterEntityCode(typeof(PROS)) : criteria.SqlText;

						using (var dr = new SafeDataReader(cmd.ExecuteReader()))
						{
							while (dr.Read())
							{
								PROSInfo eInfo = PROSInfo.GetPROSInfo(dr);
								Add(eInfo);
							}
						}
					}
				}
				IsReadOnly = true;
				RaiseListChangedEvents = true;
			}
		}

		#region API Data Portal
		private static async Task<PROSInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
		{
			return ReadJSON(await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_crm_pros", pFilters));
		}

		private static PROSInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
		{
			return ReadJSON(RESTDataPortal.Fetch<APIListReader>("pbs_bo_crm_pros", pFilters));
		}

		private static PROSInfoList ReadJSON(APIListReader reader)
		{
			PROSInfoList dList = DataPortal.Create<PROSInfoList>();
			// A null reader or null Data yields an empty list instead of failing.
			if (reader != null && reader.Data != null)
			{
				dList.IsReadOnly = false;
				dList.RaiseListChangedEvents = false;
				foreach (var data in reader.Data)
				{
					PROSInfo dr = PROSInfo.GetPROSInfo(data);
					dList.Add(dr);
				}
				dList.IsReadOnly = true;
				dList.RaiseListChangedEvents = true;
			}
			return dList;
		}
		#endregion

		private static async Task<Dictionary<string, PROSInfo>> GetInfoDicAsync()
		{
			var dic = _dic;
			if (dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(PROS)))
			{
				var list = await GetInfoListAsync(null);
				dic = new Dictionary<string, PROSInfo>(StringComparer.OrdinalIgnoreCase);
				foreach (var dr in list)
				{
					// When two records share a key, the first one read is kept.
					if (!dic.ContainsKey(dr.ToString()))
						dic.Add(dr.ToString(), dr);
				}
				// The dictionary is published only after it is fully built, so readers never see
				// it half-filled.
				_dic = dic;
			}
			return dic;
		}
	}
}
