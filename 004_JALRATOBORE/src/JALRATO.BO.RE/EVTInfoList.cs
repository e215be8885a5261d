/*
 * Loads and caches the event-type info records, either from a REST endpoint or from a database
 * fetch through the data portal, as AppConfig decides. Two static caches are shared by all
 * callers: the list, which is returned filtered on "DataAccessGroup" using the caller's filters,
 * and a dictionary keyed by each item's ToString() for code lookups. Each cache remembers the
 * master entity code it was loaded for and reloads when that code changes. InvalidateCache clears
 * both caches so that the next access refetches.
 */
namespace JALRATO.BO.RE
{
	using Csla;
	using Csla.Data;
	using System;
	using System.Threading.Tasks;
	using System.Collections.Generic;
	using JALRATO.Database;
	using JALRATO.CORE;
	using JALRATO.CORE.Services;
	using JALRATO.API;
	using JALRATO.CORE.Common;
	using static JALRATO.Ctx;
	using JALRATO.Helper.Extension;
	using JALRATO.Helper.Transform;


	[Serializable]
	public class EVTInfoList : ReadOnlyListBase<EVTInfoList, EVTInfo>
	{
		/// <summary>
		/// Master entity code the cached _list was loaded for. A mismatch with the current code
		/// forces a reload.
		/// </summary>
		private static string _DTB = string.Empty;

        [NonSerialized]
        private static EVTInfoList _list = null;

        /// <summary>
        /// Serializes the bodies of DataPortal_Fetch calls, so concurrent fetches in one process
        /// add their rows one list at a time.
        /// </summary>
        [NonSerialized, NotUndoable]
        private static object _lockObj = new object();

        [NonSerialized]
        private static Dictionary<string, EVTInfo> _dic;

        /// <summary>
        /// Tracked separately from _DTB, so the dictionary refreshes on its own schedule and can
        /// hold data from a different fetch than _list.
        /// </summary>
        private static string _dicDTB = string.Empty;

		private static string GetDTB()
		{
			return EntityInfo.GetMasterEntityCode(typeof(EVT));
		}

        #region factory methods

		[RunLocal]
		[Create]
		private void Create() { }

        public static async Task<EVTInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            // Reload when nothing is cached yet or the master entity code has changed since the
            // last load. If both match, the cached list is reused.
            if (_list == null || _DTB != GetDTB())
            {
                _DTB = GetDTB();
                _list = await FetchInfoListAsync();
            }
            // The cache holds the unfiltered data, so filtering runs on every call with the
            // caller's filters.
            return DataFilter.FilterInfoList<EVTInfoList>(_list, "DataAccessGroup", pFilters);
        }

        public static EVTInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(EVT)))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(EVT));
                _list = FetchInfoList();
            }
            return DataFilter.FilterInfoList<EVTInfoList>(_list, "DataAccessGroup", pFilters);
        }

        #endregion

		#region internal

        private static async Task<EVTInfoList> FetchInfoListAsync()
        {
            if (AppConfig.UseAPIDataPortal(typeof(EVT).ToString()))
            {
                return await APIDataPortalFetchAsync();
            }
            else
            {
                return await DataPortal.FetchAsync<EVTInfoList>(new Criteria() { DB = GetDTB() });
            }
        }

        private static EVTInfoList FetchInfoList()
        {
            if (AppConfig.UseAPIDataPortal(typeof(EVT).ToString()))
            {
                return APIDataPortalFetch();
            }
            else
            {
                return DataPortal.Fetch<EVTInfoList>(new Criteria() { DB = GetDTB() });
            }
        }

        /// <summary>
        /// Looks up through the dictionary cache, which may trigger a full fetch on first use or
        /// after the master entity code changes.
        /// </summary>
        public static EVTInfo GetEVTInfo(string pEventType, bool EmptyInfo = false)
        {
            EVTInfo info;
            if (!GetInfoDic().TryGetValue(pEventType, out info))
            {
                // For an unknown code, EmptyInfo chooses between a placeholder info built for that
                // code and null.
                if (EmptyInfo)
                {
                    return EVTInfo.EmptyEVTInfo(pEventType);
                }
                else
                {
                    return null;
                }
            }
            else return info;
        }

        public static bool ContainsCode(string pEventType)
        {
            return GetInfoDic().ContainsKey(pEventType);
        }

        /// <summary>
        /// Clears both caches. The next GetInfoList, GetInfoListAsync, GetEVTInfo or ContainsCode
        /// call refetches.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }

        #endregion

        #region api portal

        private static async Task<EVTInfoList> APIDataPortalFetchAsync()
        {
            return ReadJSON(await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_re_evt"));
        }

        private static EVTInfoList APIDataPortalFetch()
        {
            return ReadJSON(RESTDataPortal.Fetch<APIListReader>("pbs_bo_re_evt"));
        }

        /// <summary>
        /// If the reader or its Data is null, the empty list created below is returned as is.
        /// </summary>
        private static EVTInfoList ReadJSON(APIListReader reader)
        {
            EVTInfoList o = DataPortal.Create<EVTInfoList>();
            if (reader != null && reader.Data != null)
            {
                // The list is unlocked and change notifications are muted only while rows are
                // added, then both are restored.
                o.IsReadOnly = false;
                o.RaiseListChangedEvents = false;
                foreach (var d in reader.Data)
                {
					EVTInfo info = EVTInfo.GetEVTInfo(d);
                    o.Add(info);
                }
                o.IsReadOnly = true;
                o.RaiseListChangedEvents = true;
            }
            return o;
        }

        #endregion

        #region Data Access

        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public readonly static PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, "");
            public string SqlText
            {
                get { return ReadProperty(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }
        }

        /// <summary>
        /// Used on the non-API path. criteria.DB carries the master entity code taken from GetDTB.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            lock (_lockObj)
            {
                // Same unlock, load and relock sequence as ReadJSON, done inside the lock.
                RaiseListChangedEvents = false;
                IsReadOnly = false;
                using (var ctx = ConnectionFactory.GetDBConnection(true))
                {
                    using (var cmd = ctx.Get_RFMSC_FetchAllCommand(criteria.DB, "PEV"))
                    {
                        using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                EVTInfo info = EVTInfo.GetEVTInfo(dr);
                                Add(info);
                            }
                        }
                    }
                }
                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }
        #endregion

		private static Dictionary<string, EVTInfo> GetInfoDic()
		{
            if (_dic == null || _dicDTB != EntityInfo.GetMasterEntityCode(typeof(EVT)))
            {
                _dicDTB = EntityInfo.GetMasterEntityCode(typeof(EVT));
                // Builds the dictionary from its own fetch rather than from _list, so filling it
                // can query the source again.
                var list = FetchInfoList();
                var dic = new Dictionary<string, EVTInfo>();
                foreach (EVTInfo item in list)
                {
                    // When two items share a ToString() key, the first one read is kept and later
                    // ones are skipped, which avoids the exception Add would throw.
                    if (!dic.ContainsKey(item.ToString()))
                    {
                        dic.Add(item.ToString(), item);
                    }
                }
                _dic = dic;
                return dic;
            }
            return _dic;
		}

	}
}
