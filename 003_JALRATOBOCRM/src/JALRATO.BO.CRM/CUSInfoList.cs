/*
 * Loads the customer list, either all rows of the entity's customer table or the rows that a
 * filter query selects. Only the unfiltered list is cached. BuildSQLText returns no text when
 * there are no filters, and DataPortal_Fetch then falls back to a plain SELECT on
 * pbs_CRM_CUSTOMER_ plus the entity code. Both the sync and async getters pass the fetched list
 * through FilterInfoList. GetCUSInfo looks customers up in the cached dictionary, and
 * InvalidateCache drops both the list and dictionary entries so the next read refetches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using static JALRATO.ServicesContainer.ShortCut;

namespace JALRATO.BO.CRM
{
	/// <summary>The customers, cached unfiltered; filters are properties or columns of pbs_CRM_CUSTOMER_&lt;entity&gt; (QD alias CUS).</summary>
	[Serializable]
	public class CUSInfoList : RBOInfoList<CUSInfoList, CUSInfo>
	{
		/// <summary>
		/// A static lock, so every fetch of this list in the process runs one at a time, whatever
		/// the instance.
		/// </summary>
		[NonSerialized][NotUndoable] static private object _lockObj = new object();

		class Query
		{
			internal static string BuildSQLText(Dictionary<string, string> pFilters)
			{
				// With no filters the fetch gets empty SQL text and uses its default full-table
				// query instead.
				if (pFilters == null || pFilters.Count == 0) return string.Empty;
				QD.QD lQD = QD.QD.GetSystemQD("CUS_QUERY");
				lQD.Descriptn = "System query";
				lQD.AnalQ0 = "CUS";
				lQD.InsertUpdateFilterDictionary(pFilters);
				// The entity comes from the "$Entity" system key of the filters, and is empty when
				// that key is absent.
				lQD.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
				lQD.AddSelectedField("*");
				return lQD.BuildSQL();
			}
		}

		private void DataPortal_Fetch(Criteria criteria)
		{
			this._DTB = criteria.DB;
			lock (_lockObj)
			{
				// List-changed events are turned off while loading so that each Add raises no
				// event. The list is made writable only for the load and set read-only again
				// afterwards.
				this.RaiseListChangedEvents = false;
				this.IsReadOnly = false;
				using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
				using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
				{
					// For example, with _DTB "ABC" and no SqlText, the command is "SELECT * FROM
					// pbs_CRM_CUSTOMER_ABC".
					cm.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_CUSTOMER_" + this._DTB : criteria.SqlText;
					using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
					{
						while (dr.Read()) Add(CUSInfo.GetInfo(dr));
					}
				}
				this.IsReadOnly = true;
				this.RaiseListChangedEvents = true;
			}
		}

		public static async Task<CUSInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
		{
			if (pFilters == null || pFilters.Count == 0)
			{
				// Only the unfiltered call shares the cache entry. A filtered call always reads
				// the database, because each filter set gives a different list.
				return (await Cache.GetAsync(GetCacheKeyInfoList(), () => FetchInfoListAsync(pFilters))).FilterInfoList<CUSInfoList>();
			}
			return (await FetchInfoListAsync(pFilters)).FilterInfoList<CUSInfoList>();
		}

		public static CUSInfoList GetInfoList(Dictionary<string, string> pFilters)
		{
			if (pFilters == null || pFilters.Count == 0)
			{
				return Cache.Get(GetCacheKeyInfoList(), () => FetchInfoList(pFilters)).FilterInfoList<CUSInfoList>();
			}
			return FetchInfoList(pFilters).FilterInfoList<CUSInfoList>();
		}

		private static Task<CUSInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
		{
			return DataPortal.FetchAsync<CUSInfoList>(new Criteria { SqlText = Query.BuildSQLText(pFilters) });
		}

		private static CUSInfoList FetchInfoList(Dictionary<string, string> pFilters)
		{
			return DataPortal.Fetch<CUSInfoList>(new Criteria { SqlText = Query.BuildSQLText(pFilters) });
		}

		/// <summary>A customer from the cached list; when it is not there, null, or an empty info with the code when <paramref name="EmptyInfo"/>.</summary>
		public static CUSInfo GetCUSInfo(string pCustomerCode, bool EmptyInfo = false)
		{
			// A null code is looked up as the empty string. EmptyInfo still receives the code
			// exactly as it was given.
			if (GetInfoDic().TryGetValue(pCustomerCode ?? string.Empty, out var info)) return info;
			return EmptyInfo ? CUSInfo.EmptyCUSInfo(pCustomerCode) : null;
		}

		internal static void InvalidateCache()
		{
			// Both keys are removed so that neither a stale list nor a stale lookup dictionary is
			// served after a change.
			Cache.Remove(GetCacheKeyInfoList());
			Cache.Remove(GetCacheKeyInfoDictionary());
		}
	}
}
