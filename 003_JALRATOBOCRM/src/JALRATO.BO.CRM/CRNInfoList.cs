/*
 * Loads CRN records as a read-only list and keeps a process-wide cache of the unfiltered list,
 * plus a case-insensitive dictionary keyed by line number. When no filters are given, the cached
 * list is reused until the master entity code changes or InvalidateCache runs. Filtered requests
 * always go to the database. Both kinds of request end in DataPortal_Fetch, which runs either the
 * generated SQL or a plain select from the entity's table.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Expressions;
using static JALRATO.Ctx;
using JALRATO.Helper;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using Csla;

namespace JALRATO.BO.CRM
{
	/// <summary>
	/// CRN Info List
	/// </summary>
	[Serializable]
	public class CRNInfoList : ReadOnlyListBase<CRNInfoList, CRNInfo>
	{
		#region Properties

		#endregion

		#region Methods
		/// <summary>
		/// Dictionary built lazily from the cached list; it is cleared whenever the list is
		/// reloaded or invalidated.
		/// </summary>
		[NonSerialized]
		private static Dictionary<string, CRNInfo> _dic = null;

		public CRNInfoList()
		{ }


		public static async Task<CRNInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
		{
			if (pFilters == null || pFilters.Count == 0)
			{
				// The cache is reloaded when it is empty or when the current master entity code
				// differs from the one it was loaded for.
				if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(CRN)))
				{
					_DTB = EntityInfo.GetMasterEntityCode(typeof(CRN));
					_list = await FetchInfoListAsync(pFilters);
					_dic = null;
				}
				return _list;
			}
			else
				return await FetchInfoListAsync(pFilters);

		}

		private static async Task<CRNInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
		{
			// With no filters BuildSQLText returns an empty string, which makes DataPortal_Fetch
			// fall back to its default select.
			var queryStr = CRNInfoList.Query.BuildSQLText(pFilters);
			return await DataPortal.FetchAsync<CRNInfoList>(new QueryCriteria { DB = _DTB, SqlText = queryStr });
		}

		private static CRNInfoList FetchInfoList(Dictionary<string, string> pFilters)
		{
			var queryStr = CRNInfoList.Query.BuildSQLText(pFilters);
			return DataPortal.Fetch<CRNInfoList>(new QueryCriteria { DB = _DTB, SqlText = queryStr });
		}

		public static async Task<CRNInfo> GetCRNInfoAsync(string pLineNo, bool EmptyInfo = false)
		{
			// A missing line number returns null, unless EmptyInfo is set, in which case a
			// placeholder that carries only that line number is returned.
			if ((await GetInfoDicAsync()).TryGetValue(pLineNo, out var s))
				return s;
			else if (EmptyInfo)
				return CRNInfo.EmptyCRNInfo(pLineNo);
			else
				return null;
		}

		public static async Task<bool> ContainsCodeAsync(string pLineNo)
		{
			return (await GetInfoDicAsync()).ContainsKey(pLineNo);
		}

        /// <summary>
        /// Clears both caches so that the next unfiltered request or lookup reloads the list from
        /// the database.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
			_dic = null;
        }
        #endregion

        #region Data Access

        [Serializable]
		private class QueryCriteria : CORE.CRB<QueryCriteria>
		{
			public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText);
			public string SqlText
			{
				get { return ReadProperty(SqlTextProperty); }
				set { LoadProperty(SqlTextProperty, value); }
			}
		}

		private static string _DTB = string.Empty;
		[NonSerialized]
		private static CRNInfoList _list = null;
		[NonSerialized, NotUndoable]
		private static object _lockObj = new object();

		private void DataPortal_Fetch(QueryCriteria criteria)
		{
			// Loading runs under a shared lock, so only one fetch into a list runs at a time.
			lock (_lockObj)
			{
				// Change notifications are suspended and the read-only flag is lifted only while
				// rows are added, then restored afterwards.
				this.RaiseListChangedEvents = false;
				this.IsReadOnly = false;

				using (var ctx = JALRATO.Database.ConnectionFactory.GetDBConnection(true))
				{
					using (var cmd = ctx.CreateSQLCommand(System.Data.CommandType.Text))
					{
						cmd.CommandType = System.Data.CommandType.Text;
						// With empty SQL text the command selects every row from the table named
						// "pbs_CRM_CRN_" followed by the criteria's DB value.
						cmd.CommandText = (string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM " + "pbs_CRM_CRN_" + criteria.DB : criteria.SqlText);
						using (var dr = new Csla.Data.SafeDataReader(cmd.ExecuteReader()))
						{
							while (dr.Read())
							{
								var info = CRNInfo.GetCRNInfo(dr);
								this.Add(info);
							}
						}
					}
				}
				this.IsReadOnly = true;
				this.RaiseListChangedEvents = true;
			}
		}

		private static async Task<Dictionary<string, CRNInfo>> GetInfoDicAsync()
		{
			// The static dictionary is read into a local variable first, so a concurrent
			// InvalidateCache cannot turn this call's result into null.
			var dic = _dic;
			if (dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(CRN)))
			{
				var list = await GetInfoListAsync(null);
				// Keys ignore case, and when two items share a line number the first one in the
				// list is kept.
				dic = new Dictionary<string, CRNInfo>(StringComparer.OrdinalIgnoreCase);
				foreach (var item in list)
				{
					if (!dic.ContainsKey(item.ToString()))
						dic.Add(item.ToString(), item);
				}
				_dic = dic;
			}
			return dic;
		}

		#endregion
		[Serializable]
		private class Query
		{
			internal static string BuildSQLText(Dictionary<string, string> pFilters)
			{
				// Null or empty filters give empty SQL text, which selects the default full-table
				// query.
				if (pFilters == null || pFilters.Count == 0)
					return string.Empty;

				JALRATO.QD.QD query = QD.QD.GetSystemQD("CRN_QUERY");
				query.Descriptn = "System query";
				query.AnalQ0 = "CRN";

				query.InsertUpdateFilterDictionary(pFilters);
				// The target database is taken from the "$Entity" system key in the filters, or is
				// empty if that key is absent.
				query.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
				query.AddSelectedField("*");
				var result = query.BuildSQL("", "");

				return result;
			}
		}
	}
}
