/*
 * Supplies read-only lists of CPPInfo, fetched either from a REST API or by SQL through the CSLA
 * DataPortal, depending on configuration. Unfiltered results are cached in static fields tied to
 * the current master entity code. A separate static dictionary keyed on line-number text serves
 * single-item lookups. Filter dictionaries are turned into SQL by the nested Query class. The
 * shared static state is reset by InvalidateCache.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.API;
using System.Data;
using JALRATO.CORE;
using JALRATO.QD;

namespace JALRATO.BO.RE
{
  [Serializable()]
  public class CPPInfoList : ReadOnlyListBase<CPPInfoList, CPPInfo>
  {
    #region Factory Methods

    /// <summary>
    /// _DTB is the entity code the next SQL fetch passes in its criteria. _listDTB records which
    /// entity code the cached _list was built for.
    /// </summary>
    private static string _DTB = string.Empty;
    private static string _listDTB = string.Empty;
    [RunLocal]
    [Create]
    void Create()
    {
    }

    /// <summary>
    /// A null or empty filter set returns the cached list, refetching when the cache is empty or
    /// the master entity code has changed. A refetch also clears _dic. Non-empty filters always
    /// fetch fresh and never touch the cache.
    /// </summary>
    public static async Task<CPPInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
    {
      {
        if (pFilters == null || pFilters.Count == 0)
        {
          if (_list == null || _listDTB != EntityInfo.GetMasterEntityCode(typeof(CPP)))
          {
            _DTB = EntityInfo.GetMasterEntityCode(typeof(CPP));
            _listDTB = _DTB;
            _list = await CPPInfoList.FetchInfoListAsync(pFilters);
            _dic = null;
          }
          return _list;
        }
        return await CPPInfoList.FetchInfoListAsync(pFilters);
      }
    }


    private static async Task<CPPInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
    {
      // The route is chosen per type name, so one configuration switch moves every fetch between
      // the API and SQL.
      if (AppConfig.UseAPIDataPortal(typeof(CPP).ToString()))
        return await APIDataPortalFetchAsync(pFilters);
      else
      {
        var txt = Query.BuildSQLText(pFilters);
            // When the filters are empty, BuildSQLText returns an empty string, and
            // DataPortal_Fetch then falls back to its default query by entity code.
            return await DataPortal.FetchAsync<CPPInfoList>(new Criteria { DB = _DTB, SqlText = txt });
      }
    }

    private static async Task<CPPInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
    {
      CPPInfoList ret = DataPortal.Create<CPPInfoList>();
      var reader = await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_re_cpp", pFilters);
      if (reader != null && reader.Data != null)
      {
        // The list is unlocked and change events are silenced while rows are added, then both are
        // restored. If reader or its Data is null, an empty list is returned.
        ret.IsReadOnly = false; ret.RaiseListChangedEvents = false;
        foreach (var item in reader.Data)
        {
          var info = CPPInfo.GetCPPInfo(item);
          ret.Add(info);
        }
        ret.IsReadOnly = true; ret.RaiseListChangedEvents = true;
      }
      return ret;
    }
    #endregion

    #region Data Access

    private void DataPortal_Fetch(Criteria criteria)
    {
      // _lockObj is static, so fetches are serialized across all instances.
      lock (_lockObj)
      {
        RaiseListChangedEvents = false; IsReadOnly = false;
        using (var ctx = ConnectionFactory.GetDBConnection(true))
        {
          using (var cmd = ctx.CreateSQLCommand(CommandType.Text))
          {
            cmd.CommandType = CommandType.Text;
            if (string.IsNullOrWhiteSpace(criteria.SqlText))
            {
              // The default query filters only by DTB, passed as a parameter. A null DB becomes an
              // empty string.
              cmd.CommandText = "SELECT * FROM pbs_CONTRACT_PAYMENT_PLAN WHERE DTB=@DTB";
              var dtbParam = cmd.CreateParameter();
              dtbParam.ParameterName = "@DTB";
              dtbParam.Value = criteria.DB ?? string.Empty;
              cmd.Parameters.Add(dtbParam);
            }
            else
              cmd.CommandText = criteria.SqlText;
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                      while (dr.Read())
              {
                var info = CPPInfo.GetCPPInfo(dr);
                Add(info);
              }
            }
          }
        }
        IsReadOnly = true; RaiseListChangedEvents = true;
      }
    }
    #endregion

    #region Cache Management

    [NonSerialized]
    private static CPPInfoList _list = null;
    [NonSerialized]
    [NotUndoable]
    private static object _lockObj = new object();

    private static async Task<Dictionary<string, CPPInfo>> GetInfoDicAsync()
    {
      // The dictionary is rebuilt when it is empty or the entity code has changed. The rebuild
      // uses the unfiltered fetch, and its keys ignore case. When two items share a key, the first
      // one wins.
      if (_dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(CPP)))
      {
        _DTB = EntityInfo.GetMasterEntityCode(typeof(CPP));
        var fetchList = await FetchInfoListAsync(null);
        var dic = new Dictionary<string, CPPInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in fetchList)
          if (!dic.ContainsKey(item.ToString()))
            dic.Add(item.ToString(), item);
        _dic = dic;
        return dic;
      }
      return _dic;
    }

    [NonSerialized]
    private static Dictionary<string, CPPInfo> _dic;

    public static async Task<CPPInfo> GetCPPInfoAsync(string pLineNo, bool EmptyInfo = false)
    {
      // For pLineNo "5": a cached item is returned if present. Otherwise EmptyInfo true gives a
      // placeholder with LineNo 5, and false gives null.
      return (await GetInfoDicAsync()).TryGetValue(pLineNo, out CPPInfo info) ? info : (EmptyInfo ? CPPInfo.EmptyCPPInfo(pLineNo) : null);
    }
    public static async Task<bool> ContainsCodeAsync(string pLineNo)
    {
      return (await GetInfoDicAsync()).ContainsKey(pLineNo);
    }

    // called to reload the cache when save changes may cause cached
    // data to be invalid
    internal static void InvalidateCache()
    {
        // Clearing both caches forces the next unfiltered list call or lookup to refetch.
        _list = null; 
        _dic = null;
    }

    #endregion

    [Serializable()]
    private class Criteria : CRB<Criteria>
    {
      /// <summary>
      /// SqlText defaults to an empty string, which selects the default query in DataPortal_Fetch.
      /// </summary>
      public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, "");
      public string SqlText
      {
        get { return ReadProperty(SqlTextProperty); }
        set { LoadProperty(SqlTextProperty, value); }
      }
    }

    [Serializable()]
    private class Query
    {

      internal static string BuildSQLText(Dictionary<string, string> pFilters)
      {
        // Null or empty filters yield an empty string, so callers get the default query instead of
        // a system query.
        if ((pFilters?? new Dictionary<string, string>() ).Count == 0) return string.Empty;
        var qd = JALRATO.QD.QD.GetSystemQD("CPP_QUERY");
        qd.Descriptn = "System query";
        qd.AnalQ0 = "CPP";
        qd.InsertUpdateFilterDictionary(pFilters);
        // The entity code for the query comes from the "$Entity" filter key, falling back to an
        // empty string.
        qd.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
        qd.AddSelectedField("*");
        return qd.BuildSQL();
      }
    }
  }
}
