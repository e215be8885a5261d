/*
 * Loads read-only notification records into a list, with the SQL built from caller filters through
 * a system query description. Unfiltered requests are served from a shared cache, and filtered
 * ones are fetched fresh each time. Both paths build SQL in Query, pass it in a Criteria to the
 * data portal, and DataPortal_Fetch fills the list row by row. Lookups by line number use the base
 * class dictionary, and InvalidateCache drops both the cached list and the dictionary.
 */
using Csla;
using JALRATO.Helper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRATO.CORE;
using static JALRATO.ServicesContainer;
using JALRATO.Helper.Transform;
using JALRATO.Helper.Extension;
using JALRATO.QD;
using JALRATO.Database;
using System.Data;
using Csla.Data;
using static JALRATO.ServicesContainer.ShortCut;

namespace JALRATO.BO.CRM
{
	[Serializable]
	public class NOTIInfoList: RBOInfoList<NOTIInfoList, NOTIInfo>
	{
		[NonSerialized]static private NOTIInfoList _list = null;
		/// <summary>
		/// Static, so every instance shares it and only one fetch fills a list at a time within the
		/// process.
		/// </summary>
		[NonSerialized][NotUndoable]static private object _lockObj = new object(); 
		
		[Serializable]
		class Query
		{
			internal static string BuildSQLText(Dictionary<string, string> pFilters)
			{
				QD.QD lQD = QD.QD.GetSystemQD("NOTI_QUERY");
				lQD.Descriptn = "System query";
				lQD.AnalQ0 = "CRMNOTI";

				// Null filters become an empty dictionary so the lookups below never run on null.
				pFilters = pFilters ?? new Dictionary<string, string>();
				lQD.AddFilterDictionary(pFilters);

				string mobileUser;
				// Only the presence of the DeviceNo key matters here; its value is not read.
				bool foundMobileUser = pFilters.TryGetValue("DeviceNo", out mobileUser);
				if (foundMobileUser)
				{
					lQD.AddFilter("CRMNOTI\\NRSTATUS\\DEVICE_NO", "", "!", ""); //all notifis with device
				}

				// Falls back to an empty string when the $Entity system key is absent.
				lQD.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);

				lQD.AddSelectedField("CRMNOTI\\LINE_NO");
				lQD.AddSelectedField("CRMNOTI\\NOTIFICATION_TYPE");
				lQD.AddSelectedField("CRMNOTI\\TITLE");
				lQD.AddSelectedField("CRMNOTI\\NOTICE");
				lQD.AddSelectedField("CRMNOTI\\TARGET_GROUP");
				lQD.AddSelectedField("CRMNOTI\\TARGET_USER_NAME");
				lQD.AddSelectedField("CRMNOTI\\CLICK_ACTION");
				lQD.AddSelectedField("CRMNOTI\\NOTICE_DATE");
				lQD.AddSelectedField("CRMNOTI\\PUBLISH_DATE");
				lQD.AddSelectedField("CRMNOTI\\UPDATED_BY");
				lQD.AddSelectedField("CRMNOTI\\UPDATED");

				// These two aggregates summarise the status rows of each notification: the count
				// of distinct readers and the highest device number.
				lQD.AddSelectedAgregatedField("DISTINCT COUNT", "CRMNOTI\\NRSTATUS\\READ_BY_MU_ID");
				lQD.AddSelectedAgregatedField("MAX", "CRMNOTI\\NRSTATUS\\DEVICE_NO");

				return lQD.BuildSQL("", "");
			}
		}
		private void DataPortal_Fetch(Criteria criteria)
		{
			// Needed for the fallback table name below, since FetchInfoList sets only SqlText on
			// the criteria.
			this._DTB = criteria.DB;

			lock (_lockObj)
			{
				// The list is opened for writing and its change events are silenced while rows are
				// added, then both are restored after the reader is drained.
				this.RaiseListChangedEvents = false;
				this.IsReadOnly = false;
				using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
				{
					using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
					{
						cm.CommandType = CommandType.Text;
						cm.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_NOTIFICATION_" + this._DTB : criteria.SqlText;

						using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
						{
							while (dr.Read())
							{
								var lnfo = RBOInfo<NOTIInfo>.GetInfo(dr);
								Add(lnfo);
							}
						}
					}
				}
				this.IsReadOnly = true;
				this.RaiseListChangedEvents = true;
			}
		}
		public static async Task<NOTIInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
		{
			// The cache key ignores filters, so only a null or empty filter set is cached, and any
			// non-empty set always hits the database.
			if (pFilters == null || pFilters.Count == 0)
			{
				return (await Cache.GetAsync(GetCacheKeyInfoList(), () => NOTIInfoList.FetchInfoListAsync(pFilters)))
						.FilterInfoList<NOTIInfoList>();
			}
			return (await NOTIInfoList.FetchInfoListAsync(pFilters)).FilterInfoList<NOTIInfoList>();
		}

		public static NOTIInfoList GetInfoList(Dictionary<string, string> pFilters)
		{
			if (pFilters == null || pFilters.Count == 0)
			{
				return (Cache.Get(GetCacheKeyInfoList(), () => NOTIInfoList.FetchInfoList(pFilters)))
						.FilterInfoList<NOTIInfoList>();
			}
			return NOTIInfoList.FetchInfoList(pFilters).FilterInfoList<NOTIInfoList>();
		}

		private static async Task<NOTIInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
		{
			string lsqlText = Query.BuildSQLText(pFilters);
			var mi = await DataPortal.FetchAsync<NOTIInfoList>(new Criteria { SqlText = lsqlText });
			return mi;
		}

		private static NOTIInfoList FetchInfoList(Dictionary<string, string> pFilters)
		{
			string lsqlText = Query.BuildSQLText(pFilters);
			var mi = DataPortal.Fetch<NOTIInfoList>(new Criteria { SqlText = lsqlText });
			return mi;
		}

		public static async Task<NOTIInfo> GetNOTIInfoAsync(string pLineNo, bool EmptyInfo = false)
		{
			var dic = await GetInfoDicAsync();
			// When the line number is missing, EmptyInfo true returns a placeholder for that
			// number instead of null.
			if (dic.TryGetValue(pLineNo, out var itemInfo))
			{
				return itemInfo;
			}
			return EmptyInfo ? NOTIInfo.EmptyNOTIInfo(pLineNo) : null;
		}

		public static async Task<bool> ContainsCodeAsync(string pLineNo)
		{
			var dic = await GetInfoDicAsync();
			return dic.ContainsKey(pLineNo);
		}

		internal static void InvalidateCache()
		{
			// Both keys are removed so the next list or dictionary lookup reloads from the
			// database.
			Cache.Remove(RBOInfoList<NOTIInfoList, NOTIInfo>.GetCacheKeyInfoList());
			Cache.Remove(RBOInfoList<NOTIInfoList, NOTIInfo>.GetCacheKeyInfoDictionary());
		}
	}
}
