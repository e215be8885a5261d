/*
 * Provides a read-only list of MEDIA records, loaded either from a REST API reader or by SQL
 * through the CSLA data portal, depending on AppConfig. Unfiltered requests are cached in static
 * fields, keyed to the current master entity code. A case-insensitive dictionary built from that
 * cached list backs single-item lookups by line number. Filtered requests skip the cache: their
 * filters become SQL through a system query definition, which runs on the data portal.
 * InvalidateCache clears the list and the dictionary so that the next lookup reloads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Csla;
using Csla.Data;
using Csla.Security;
using Csla.Serialization;
using static JALRATO.Ctx;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using System.Threading.Tasks;

namespace JALRATO.BO.CRM
{
  [Serializable]
  public class MEDIAInfoList : ReadOnlyListBase<MEDIAInfoList, MEDIAInfo>
  {
    #region Private Filed

    /// <summary>
    /// Master entity code that the cached list was loaded for; it is also passed as the database
    /// code in the criteria of every SQL fetch.
    /// </summary>
    private static string _DTB = string.Empty;
    [NonSerialized]
    private static MEDIAInfoList _list = null;
    [NonSerialized]
    private static Dictionary<string, MEDIAInfo> _dic;
    [NotUndoable]
    [NonSerialized]
    private static object _lockObj = new object();

    #endregion

    #region Factory Methods

    [RunLocal]
    [Create]
    private void Create()
    { }

    public static async Task<MEDIAInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
    {
      if (pFilters == null || pFilters.Count == 0)
      {
        // Reload when nothing is cached or the master entity code has changed since the last load,
        // for example when the context switches to another entity after the first load.
        if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(MEDIA)))
        {
          _DTB = EntityInfo.GetMasterEntityCode(typeof(MEDIA));
          _list = await FetchInfoListAsync(pFilters);
          _dic = null;
        }
        return _list;
      }
      else
      {
        // Filtered results are never stored, so every filtered call hits the data source.
        return await FetchInfoListAsync(pFilters);
      }
    }

    private static async Task<MEDIAInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
    {
      // To use API Data Portal
      if (AppConfig.UseAPIDataPortal(typeof(MEDIA).ToString()))
      {
        return await APIDataPortalFetchAsync(pFilters);
      }

      string lsSQLText = MEDIAInfoList.Query.BuildSQLText(pFilters);
      // With no filters lsSQLText is empty, which makes DataPortal_Fetch fall back to selecting
      // the whole table for _DTB.
      return await DataPortal.FetchAsync<MEDIAInfoList>(new QueryCriteria { DB = _DTB, SqlText = lsSQLText });
    }

    private static MEDIAInfoList FetchInfoList(Dictionary<string, string> pFilters)
    {
      // To use API Data Portal
      if (AppConfig.UseAPIDataPortal(typeof(MEDIA).ToString()))
      {
        return APIDataPortalFetch(pFilters);
      }

      string lsSQLText = MEDIAInfoList.Query.BuildSQLText(pFilters);
      return DataPortal.Fetch<MEDIAInfoList>(new QueryCriteria { DB = _DTB, SqlText = lsSQLText });
    }

    public static async Task<MEDIAInfo> GetMEDIAInfoAsync(string pLineNo, bool EmptyInfo = false)
    {
      if ((await GetInfoDicAsync()).TryGetValue(pLineNo, out var lvItem))
        return lvItem;
      // With EmptyInfo set, a missing key returns a placeholder for the requested line number
      // instead of null.
      return EmptyInfo ? MEDIAInfo.EmptyMEDIAInfo(pLineNo) : null;
    }

    public static async Task<bool> ContainsCodeAsync(string pLineNo)
    {
      return (await GetInfoDicAsync()).ContainsKey(pLineNo);
    }

    internal static void InvalidateCache()
    {
      // _DTB is kept, and the next unfiltered call reloads because _list is null.
      _list = null;
      _dic = null;
    }
    #endregion

    #region API Execution

    private static async Task<MEDIAInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
    {
      return ReadJSON(await JALRATO.API.RESTDataPortal.FetchAsync<JALRATO.API.APIListReader>("velvatix_bo_crm_media", pFilters));
    }

    private static MEDIAInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
    {
      return ReadJSON(JALRATO.API.RESTDataPortal.Fetch<JALRATO.API.APIListReader>("velvatix_bo_crm_media", pFilters));
    }

    private static MEDIAInfoList ReadJSON(JALRATO.API.APIListReader reader)
    {
      // A null reader or null Data yields an empty list rather than null.
      MEDIAInfoList loObjectList = DataPortal.Create<MEDIAInfoList>();

      if (reader != null && reader.Data != null)
      {
        // The list is unlocked and its change notifications are muted only while items are added;
        // both are restored once all items are in.
        loObjectList.IsReadOnly = false;
        loObjectList.RaiseListChangedEvents = false;
        foreach (var loItemData in reader.Data)
        {
          var loChildMEDIAInfo = MEDIAInfo.GetMEDIAInfo(loItemData);
          loObjectList.Add(loChildMEDIAInfo);
        }
        loObjectList.IsReadOnly = true;
        loObjectList.RaiseListChangedEvents = true;
      }
      return loObjectList;
    }

    #endregion

    #region DataPortal

    private void DataPortal_Fetch(QueryCriteria criteria)
    {
      // The lock object is static, so fetches on all instances run one at a time.
      lock (_lockObj)
      {
        this.RaiseListChangedEvents = false;
        this.IsReadOnly = false;
        using (var cn = ConnectionFactory.GetDBConnection(true))
        {
          using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
          {
            cm.CommandType = System.Data.CommandType.Text;
            // An empty SqlText means an unfiltered load, and the table name is the fixed prefix
            // followed by criteria.DB.
            cm.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? $"SELECT * FROM pbs_CRM_MEDIA_{criteria.DB}" : criteria.SqlText;
            using (var dr = new SafeDataReader(cm.ExecuteReader()))
            {
              while (dr.Read())
              {
                var lvItem = MEDIAInfo.GetMEDIAInfo(dr);
                this.Add(lvItem);
              }
            }
          }
        }
        this.IsReadOnly = true;
        this.RaiseListChangedEvents = true;
      }

    }
    #endregion

    #region Get Static Item 

    private static async Task<Dictionary<string, MEDIAInfo>> GetInfoDicAsync()
    {
      // Works on a local copy, so an InvalidateCache that sets _dic to null during the call cannot
      // change the value returned.
      var dic = _dic;
      if (dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(MEDIA)))
      {
        var loInfoList = await GetInfoListAsync(null);
        // Keys are each item's ToString and are compared ignoring case; when keys collide, the
        // first item read is kept and later ones are skipped.
        dic = new Dictionary<string, MEDIAInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var lvItem in loInfoList)
        {
          if (!dic.ContainsKey(lvItem.ToString()))
          {
            dic.Add(lvItem.ToString(), lvItem);
          }
        }
        _dic = dic;
      }
      return dic;
    }
    #endregion

    #region Class Query

    [Serializable()]
    class QueryCriteria : CRB<QueryCriteria>
    {
      /// <summary>
      /// Carries the prebuilt SQL to DataPortal_Fetch; an empty value there selects the default
      /// table.
      /// </summary>
      public static readonly PropertyInfo<string> SqlTextProperty =
          RegisterProperty<string>(c => c.SqlText);
      public string SqlText
      {
        get { return ReadProperty(SqlTextProperty); }
        set { LoadProperty(SqlTextProperty, value); }
      }
    }

    /// <summary>
    ///define a query for search
    /// </summary>
    [Serializable]
    class Query
    {
      internal static System.String BuildSQLText(Dictionary<string, string> pFilters)
      {
        // The empty string tells DataPortal_Fetch to use its default whole-table query.
        if (pFilters == null || pFilters.Count == 0) return string.Empty;

        var lvSQLQuery = JALRATO.QD.QD.GetSystemQD("MEDIA_QUERY");
        lvSQLQuery.Descriptn = "System query";
        lvSQLQuery.AnalQ0 = "MEDIA";
        lvSQLQuery.InsertUpdateFilterDictionary(pFilters);
        // The "$Entity" system key in the filters picks the database; when it is absent the value
        // is an empty string.
        lvSQLQuery.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
        lvSQLQuery.AddSelectedField("*");
        return lvSQLQuery.BuildSQL("", "");
      }
    }
    #endregion
  }
}
