/*
 * Loads read-only lists of appointment summaries, either through a REST data portal or through a
 * SQL query run by the CSLA data portal, chosen per call from AppConfig. Unfiltered loads are
 * cached in static fields together with the master entity code they were built for. A
 * case-insensitive dictionary keyed by trimmed line number is built from that cached list for
 * single lookups. A change of entity code, or a call to InvalidateCache, makes the next request
 * reload. Filtered requests always go to the source and leave the cache untouched.
 */
using System;
using System.Collections.Generic;
using Csla;
using Csla.Data;
using JALRATO.Interfaces;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using JALRATO.CORE;
using JALRATO.API;
using System.Threading;
using static JALRATO.Ctx;
using JALRATO.Helper.Extension;
using JALRATO.Database;

namespace JALRATO.BO.CRM
{
  [Serializable()]
  public class APTMInfoList : ReadOnlyListBase<APTMInfoList, APTMInfo>
  {
    /// <summary>
    /// Master entity code that the cached _list and _dic belong to. Comparing it with the current
    /// code on each request is what discards a cache built for another entity.
    /// </summary>
    private static String _DTB = String.Empty;

    [NonSerialized]
    private static APTMInfoList _list = null;
    /// <summary>
    /// Static, so it serializes DataPortal_Fetch across all instances.
    /// </summary>
    [NonSerialized]
    [NotUndoable]
    private static Object _lockObj = new Object();

    public APTMInfoList() { /* Require use of factory methods */ }

    #region Factory Methods

    /// <summary>
    /// With no filters and an unchanged entity code, the cached list is returned as is. After a
    /// code change the list is refetched and _dic is cleared, so the next lookup rebuilds the
    /// dictionary from the new list.
    /// </summary>
    public static async Task<APTMInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
    {
      if (pFilters == null || pFilters.Count == 0) // Ignore Cache if there are filters passed
      {
        if (_list == null || _DTB != JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(BO.CRM.APTM)))
        {
          _DTB = JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(BO.CRM.APTM));
          _list = await FetchInfoListAsync(pFilters);
          _dic = null;
        }
        return _list;
      }
      return await FetchInfoListAsync(pFilters);
    }

    static async Task<APTMInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
    {
      // API mode returns here. Otherwise an empty filter set yields empty SQL text, which
      // DataPortal_Fetch replaces with a full-table select.
      if (AppConfig.UseAPIDataPortal(typeof(APTM).ToString()))
      {
        return await APIDataPortalFetchAsync(pFilters);
      }

      // Prepare the query text
      String lSQL = APTMInfoList.Query.BuildSQLText(pFilters);
      var criteria = new QueryCriteria()
      {
        SqlText = lSQL,
      };
      return await Csla.DataPortal.FetchAsync<APTMInfoList>(criteria);
    }

    static APTMInfoList FetchInfoList(Dictionary<string, string> pFilters)
    {
      if (AppConfig.UseAPIDataPortal(typeof(APTM).ToString()))
      {
        return APIDataPortalFetch(pFilters);
      }

      // Prepare the query text
      String lSQL = APTMInfoList.Query.BuildSQLText(pFilters);
      var criteria = new QueryCriteria()
      {
        SqlText = lSQL,
      };
      return Csla.DataPortal.Fetch<APTMInfoList>(criteria);
    }

    /// <summary>
    /// A miss returns null, or, with EmptyInfo set, a placeholder carrying only pLineNo. Keys
    /// compare case-insensitively.
    /// </summary>
    public static async Task<APTMInfo> GetAPTMInfoAsync(String pLineNo, Boolean EmptyInfo = false)
    {
      APTMInfo lAPTMInfo;
      Dictionary<string, APTMInfo> lAPTMInfoDic = await GetInfoDicAsync();
      if (lAPTMInfoDic.TryGetValue(pLineNo, out lAPTMInfo))
        return lAPTMInfo;
      else
        return EmptyInfo ? APTMInfo.EmptyAPTMInfo(pLineNo) : null;
    }

    // Returns true if the id given as argument exits
    public static async Task<Boolean> ContainsCodeAsync(String pLineNo)
    {
      return (await GetInfoDicAsync()).ContainsKey(pLineNo);
    }

    [NonSerialized]
    private static Dictionary<string, APTMInfo> _dic;
    private static async Task<Dictionary<string, APTMInfo>> GetInfoDicAsync()
    {
      // Reading the field once into a local keeps the method working with a single dictionary
      // reference even if another call replaces _dic meanwhile.
      var dic = _dic;
      if (dic == null || _DTB != JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(BO.CRM.APTM)))
      {
        // Null filters mean the cached full list is used or refreshed, never a filtered subset.
        APTMInfoList lAPTMInfoList = await APTMInfoList.GetInfoListAsync(null);
        dic = new System.Collections.Generic.Dictionary<string, APTMInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (APTMInfo lInfo in lAPTMInfoList)
        {
          // When rows share a line number, the first one read is kept.
          if (!dic.ContainsKey(lInfo.ToString()))
          {
            dic.Add(lInfo.ToString(), lInfo);
          }
        }
        _dic = dic;
      }
      return dic;
    }

    /// <summary>
    /// After this, the next list or lookup request reloads from the source.
    /// </summary>
    internal static void InvalidateCache()
    {
      _list = null;
      _dic = null;
    }
    #endregion //Factory Methods

    #region API DataPortal 

    static async Task<APTMInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
    {
      APIListReader reader = await RESTDataPortal.FetchAsync<APIListReader>(
        "velvatix_bo_crm_aptm", pFilters, default(string), CancellationToken.None);
      return ReadJSON(reader);
    }

    static APTMInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
    {
      APIListReader reader = RESTDataPortal.Fetch<APIListReader>(
        "velvatix_bo_crm_aptm", pFilters, default(string), CancellationToken.None);
      return ReadJSON(reader);
    }

    static APTMInfoList ReadJSON(APIListReader reader)
    {
      APTMInfoList lList = Csla.DataPortal.Create<APTMInfoList>();

      // A null reader or missing data yields an empty list rather than an error.
      if (reader != null && reader.Data != null)
      {
        // The list must be writable for Add, and change events are muted while filling; both are
        // restored afterwards.
        lList.IsReadOnly = false;
        lList.RaiseListChangedEvents = false;
        foreach (var item in reader.Data)
        {
          APTMInfo lInfo = APTMInfo.GetAPTMInfo(item);
          lList.Add(lInfo);
        }
        lList.IsReadOnly = true;
        lList.RaiseListChangedEvents = true;
      }
      return lList;
    }

    #endregion

    #region Data Access

    [Serializable]
    class QueryCriteria : CRB<QueryCriteria>
    {
      public static readonly PropertyInfo<String> SqlTextProperty = RegisterProperty<String>(c => c.SqlText);
      public String SqlText
      {
        get { return this.ReadProperty(SqlTextProperty); }
        set { this.LoadProperty(SqlTextProperty, value); }
      }
      /// <summary>
      /// The entity code is captured when the criteria is built, so the default query reads that
      /// entity's table.
      /// </summary>
      public QueryCriteria()
      {
        this.DB = JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(BO.CRM.APTM));
      }
    }

    // Query class to generate SQL using the QD class
    [Serializable()]
    private class Query
    {
      /// <summary>
      /// No filters gives an empty string, which selects the default query in DataPortal_Fetch.
      /// Otherwise the SQL text comes from the APTM_QUERY system query, filled with the filters,
      /// the "$Entity" system key (empty when absent) and a selection of all fields.
      /// </summary>
      internal static String BuildSQLText(Dictionary<string, string> pFilters)
      {
        if (pFilters == null || pFilters.Count == 0)
        {
          return String.Empty;
        }
        QD.QD lQD = QD.QD.GetSystemQD("APTM_QUERY");
        lQD.Descriptn = "System query";
        lQD.AnalQ0 = typeof(BO.CRM.APTM).Name;
        lQD.InsertUpdateFilterDictionary(pFilters);
        lQD.XL_DTB = pFilters.GetSystemKey("$Entity", String.Empty);
        lQD.AddSelectedField("*");
        return lQD.BuildSQL("", "");
      }
    }

    private void DataPortal_Fetch(QueryCriteria criteria)
    {
      lock (_lockObj)
      {
        this.RaiseListChangedEvents = false;
        this.IsReadOnly = false;

        using (var ctx = JALRATO.Database.ConnectionFactory.GetDBConnection(true))
        {
          using (var cmd = ctx.CreateSQLCommand(System.Data.CommandType.Text))
          {
            cmd.CommandType = System.Data.CommandType.Text;
            // Empty criteria text falls back to selecting every column from the appointment table
            // suffixed with the entity code; for example, code 01 reads pbs_CRM_APPOINTMENT_01.
            cmd.CommandText = String.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_APPOINTMENT_" + criteria.DB : criteria.SqlText;
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
              // Each row becomes one APTMInfo through GetAPTMInfo.
              while (dr.Read())
              {
                APTMInfo lAPTMInfo = JALRATO.BO.CRM.APTMInfo.GetAPTMInfo(dr);
                this.Add(lAPTMInfo);
              }
            }
          }
        }
        this.IsReadOnly = true;
        this.RaiseListChangedEvents = true;
      }
    }
    #endregion //Data Access
  }
}
