/*
 * Serves the set of handover procedure records as a read-only list that is cached in static fields
 * for the current master entity code. The first call, or a change of entity code, fetches the list
 * either from the database through DataPortal_Fetch or from the REST data portal, depending on
 * configuration. Callers may filter the cached list. They may also look records up by trimmed code
 * through a dictionary that is rebuilt whenever the cached list instance changes. InvalidateCache
 * drops both caches so the next request refetches.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Csla;
using Csla.Data;
using Csla.Serialization;
using System.Threading.Tasks;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.BO.Serializer;
using JALRATO.API;
using JALRATO.Interfaces;

namespace JALRATO.BO.RE
{
    /// <summary>
	/// HOP (read only list).<br/>
    ///  
        ///Handover Procedure ( HOP )
	/// This is a generated <see cref="HOPInfoList"/> business object.
        /// </summary>
	/// <remarks>
	///Handover Procedure ( HOP )
	///</remarks>

	[Serializable]

	
	public class HOPInfoList
		: ReadOnlyListBase<HOPInfoList, HOPInfo>
    {
        #region " Properties and Methods "
		
		#region " Business "
		#endregion
		#region " Code "
		
        #region " List template "

		#region " Criteria "

        /// <summary>
        /// The criteria carry a SQL text property; the fetch path sets only the inherited DB value.
        /// </summary>
        [Serializable]
        private class QueryCriteria : CRB<QueryCriteria>
        {


			public string SqlText
			{
				get { return ReadProperty(SqlTextProperty); }
				set { LoadProperty(SqlTextProperty, value); }
			}
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty(c => c.SqlText, "");
		}
		#endregion
		#region " Datasource queries "

        [Serializable]
        private class Query
        {
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                // With no filters no query is built and an empty string is returned.
                if (pFilters == null || pFilters.Count == 0) return string.Empty;

                JALRATO.QD.QD _qd = JALRATO.QD.QD.GetSystemQD("HOP_QUERY");
                _qd.Descriptn = "System query";
                _qd.AnalQ0 = "HOP";

                _qd.InsertUpdateFilterDictionary(pFilters);

                // The target database is taken from the "$Entity" system key of the filters,
                // defaulting to empty.
                _qd.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
                
                _qd.AddSelectedField("*");
                
                return _qd.BuildSQL();

            }
      }
        #endregion
        #endregion
        #endregion

    /// <summary>
    /// Remembers which master entity code the cached list was fetched for.
    /// </summary>
    private static string _DTB = string.Empty;
    [NonSerialized]
    static HOPInfoList _list = null;

	[NotUndoable]
	[NonSerialized]
	static object _lockObj = new object();

    private static string GetDTB()
    {
        return EntityInfo.GetMasterEntityCode(typeof(HOP));
    }

	[RunLocal]
	[Create]
	private void Create()
	{	}

    public static HOPInfoList GetInfoList(Dictionary<string, string> pFilters)
    {
        // The list is refetched when none is cached or the entity code has changed; for example,
        // switching from entity A to B reloads it.
        if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(HOP)))
		{
			_DTB = EntityInfo.GetMasterEntityCode(typeof(HOP));
			_list = FetchInfoList();
		}
		// Without filters, the shared cached instance itself is returned.
		if (pFilters == null || pFilters.Count == 0) return _list;
		return DataFilter.FilterInfoList<HOPInfoList>(_list, "", pFilters);
		}

        public static async Task<HOPInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(HOP)))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(HOP));
                _list = await FetchInfoListAsync();
            }
            // Unlike the synchronous version, filters go to FilterInfoList even when null or
            // empty.
            return DataFilter.FilterInfoList<HOPInfoList>(_list, "", pFilters);
        }
        private static HOPInfoList FetchInfoList()
        {
            // The REST path is chosen per type name of HOP; otherwise the database is queried for
            // the current entity code.
            if (AppConfig.UseAPIDataPortal(typeof(HOP).ToString())) return APIDataPortalFetch();
            var criteria = new QueryCriteria();
            criteria.DB = GetDTB();
            return DataPortal.Fetch<HOPInfoList>(criteria);
        }
        private static async Task<HOPInfoList> FetchInfoListAsync()
        {
            if (AppConfig.UseAPIDataPortal(typeof(HOP).ToString())) return await APIDataPortalFetchAsync();
            var criteria = new QueryCriteria();
            criteria.DB = GetDTB();
            return await DataPortal.FetchAsync<HOPInfoList>(criteria);
        }

#region APIDataPortal
		private static async Task<HOPInfoList> APIDataPortalFetchAsync()
		{
               var reader = await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_re_hop");
               return ReadJSON(reader);
		}
		private static HOPInfoList APIDataPortalFetch()
		{
            var reader =  RESTDataPortal.Fetch<APIListReader>("pbs_bo_re_hop");
            return ReadJSON(reader);
		}
#endregion
            
        private static HOPInfoList ReadJSON(APIListReader reader)
        {
			var obj = DataPortal.Create<HOPInfoList>();
            if (reader != null && reader.Data != null)
            {
                // A read-only list rejects Add, so it is opened for the bulk load with change
                // events muted, then closed and unmuted again.
                obj.IsReadOnly = false;
                obj.RaiseListChangedEvents = false;
                foreach (var dic in reader.Data)
                {
                    var item = HOPInfo.GetHOPInfo(dic);
                    obj.Add(item);
                }
                obj.IsReadOnly = true;
                obj.RaiseListChangedEvents = true;

            }
			return obj;
		}


		private void DataPortal_Fetch(QueryCriteria criteria)
        {
            // The static lock serialises database loads of this list.
            lock (_lockObj)
            {
                this.RaiseListChangedEvents = false;
                this.IsReadOnly = false;
                using (var cn = ConnectionFactory.GetDBConnection(true))
                using (var cm = cn.Get_RFMSC_FetchAllCommand(criteria.DB, "HOP"))
                {
                    using (var dr = new SafeDataReader(cm.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            // Each row becomes a HOPInfo through the reader factory, which decodes
                            // the PSM_DATA blob.
                            var item = HOPInfo.GetHOPInfo(dr);
                            this.Add(item);
                        }
                    }
                }
                this.IsReadOnly = true;
                this.RaiseListChangedEvents = true;
            }
        }


	/// <summary>
	/// The dictionary is built from the cached list, and _dicList records which list instance it
	/// came from.
	/// </summary>
	[NonSerialized]static Dictionary<string, HOPInfo> _dic = null;
	[NonSerialized]static HOPInfoList _dicList = null;
	private static Dictionary<string, HOPInfo> GetInfoDic()
	{
		var lst = GetInfoList(null);
		// The instance comparison detects a refetch, since GetInfoList returns a new list object
		// after reloading.
		if (_dic == null || _dicList != lst)
		{
			_dicList = lst;
			var dic = new Dictionary<string, HOPInfo>();
			foreach (var obj in lst)
			{
				// Keys are the trimmed codes from ToString; when codes repeat, the first record
				// wins.
				if (!dic.ContainsKey(obj.ToString()))
					dic.Add(obj.ToString(), obj);
				 
			}
			_dic = dic;
			return dic;
		}
		return _dic;
	}

	public static HOPInfo GetHOPInfo(string pCode, bool EmptyInfo = false)
	{

		HOPInfo _hopinfo;
		// An unknown code gives null, or a placeholder carrying only that code when EmptyInfo is
		// true.
		if (!GetInfoDic().TryGetValue(pCode, out _hopinfo))
		{

			if (!EmptyInfo) return null;
			return HOPInfo.EmptyHOPInfo(pCode);
		}
		return _hopinfo;
	}

	public static bool ContainsCode(string pCode)
	{

		return GetInfoDic().ContainsKey(pCode);

	}

	internal static void InvalidateCache()
	{
		 // _DTB is left as is, but the null list alone forces the next GetInfoList to refetch and
		 // the dictionary to rebuild.
		 _list = null;
		 _dic = null;
	}

        #endregion
}
}
