/*
 * Loads lists of visit booking records and keeps an unfiltered copy, plus a dictionary keyed by
 * line number, in static fields. Both are reused until the master entity code for VBKG changes or
 * InvalidateCache runs. Filtered requests build SQL from a system query definition and always
 * fetch afresh. Unfiltered requests leave the SQL empty, so DataPortal_Fetch falls back to
 * selecting the whole table named from the criteria's DB value. Each row becomes a VBKGInfo, and
 * lookups by line number go through the dictionary built from the cached list.
 */
using JALRATO.QD;
using System.Collections.Generic;
using JALRATO.Helper.Extension;
using System.Data;
using Csla;
using Csla.Data;
using System;
using JALRATO.Database;
using static JALRATO.Ctx;
using Csla.Reflection;
using System.Threading.Tasks;


namespace JALRATO.BO.CRM
{
[Serializable]
public class VBKGInfoList : ReadOnlyListBase<VBKGInfoList, VBKGInfo>
{
  #region Variables
  /// <summary>
  /// _DTB records the master entity code that _list and _dic were built for; when the current code
  /// differs, both are rebuilt.
  /// </summary>
  private static string _DTB = string.Empty;
  [NonSerialized]
  private static VBKGInfoList _list = null;
  /// <summary>
  /// A shared lock that makes DataPortal_Fetch calls run one at a time across all instances.
  /// </summary>
  [NonSerialized()]
  [NotUndoable()]
  private static object _lockObj = new object();
  #endregion

  #region Factory Methods

	/// <summary>
	/// A parameterless constructor is required by the MobileFormatter.
	/// </summary>
	[Serializable()]
	private class QueryCriteria : CORE.CRB<QueryCriteria>
	{
    public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText);
    public string SqlText
    {
			get { return ReadProperty(SqlTextProperty); }
			set { LoadProperty(SqlTextProperty, value); }
		}


		/// <summary>
		/// The public parameterless constructor lets the fetch methods set SqlText with an object
		/// initializer.
		/// </summary>
		public QueryCriteria()
		{ /* Require use of factory method */ }
	}


  public VBKGInfoList()
  { /* Require use of factory methods */ }

  /// <summary>
  /// Asynchronously loads a list of the requested object type.
  /// </summary> 
  public static async Task<VBKGInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
  {
        // Only unfiltered calls use the cache; a call with filters always queries, and its result
        // is not stored.
        if (pFilters == null || pFilters.Count == 0)
        {
            if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(VBKG)))
            {
            _DTB = EntityInfo.GetMasterEntityCode(typeof(VBKG));

                _list = await FetchInfoListAsync(pFilters);
                // Clearing _dic after a reload makes GetInfoDicAsync rebuild the dictionary from
                // the new list.
                _dic = null;

            }
            return _list;

        }
        return await FetchInfoListAsync(pFilters);
  }
  private static async Task<VBKGInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
  {
      string sqlText = Query.BuildSQLText(pFilters);
      return await DataPortal.FetchAsync<VBKGInfoList>(new QueryCriteria { SqlText = sqlText});
  }
  private static VBKGInfoList FetchInfoList(Dictionary<string, string> pFilters)
  {
      string sqlText = Query.BuildSQLText(pFilters);
      return DataPortal.Fetch<VBKGInfoList>(new QueryCriteria { SqlText = sqlText});
  }


  /// <summary>
  /// Get Cached <see cref="VBKGInfo"/>
  /// </summary>
  /// <param name="pLineNo">Line NO</param>
  /// <returns>Info object</returns>
  public static async Task<VBKGInfo> GetVBKGInfoAsync(string pLineNo, bool EmptyInfo = false)
  {
    VBKGInfo info;
    // A missing line gives null, or a placeholder from EmptyVBKGInfo when EmptyInfo is true.
    return ((await GetInfoDicAsync()).TryGetValue(pLineNo, out info)) ? info : (EmptyInfo ? VBKGInfo.EmptyVBKGInfo(pLineNo) : null);
  }

  /// <summary>
  /// Checks if a Line No exists in cache
  /// </summary>
  /// <param name="pLineNo">Line No</param>
  /// <returns>True if the Line No exists</returns>
  public static async Task<bool> ContainsCodeAsync(string pLineNo)
  {
    return (await GetInfoDicAsync()).ContainsKey(pLineNo);
  }

  internal static void InvalidateCache()
  {
    _list = null;
    _dic = null;
  }

  #endregion
  #region Data Access
  /// <summary>
  /// A private construction class used to construct our database calls to DAC
  /// to be used in the DataPortal_Fetch
  /// </summary>
  [Serializable()]
  private class Query
  {
    internal static string BuildSQLText(Dictionary<string, string> pFilters)
    {
      // Returning empty text tells DataPortal_Fetch to use its default whole-table query.
      if (pFilters == null || pFilters.Count == 0)
        return string.Empty;
      JALRATO.QD.QD qd = JALRATO.QD.QD.GetSystemQD("VBKG_QUERY");
      qd.Descriptn = "System query";
      qd.AnalQ0 = "VBKG";


      qd.InsertUpdateFilterDictionary(pFilters);
      // XL_DTB is set from the filters' $Entity system key, with "" passed as the fallback
      // argument.
      qd.XL_DTB = pFilters.GetSystemKey("$Entity", "");
      qd.AddSelectedField("*");

      return qd.BuildSQL("", "");
    }
  }
  #endregion
  #region Private Fetch Methods
  private void DataPortal_Fetch(QueryCriteria criteria)
  {
    lock (_lockObj)
    {

      // List-changed events are muted and the read-only flag is lifted so that Add can fill the
      // list in bulk; both are restored after the reader is drained.
      RaiseListChangedEvents = false;
      IsReadOnly = false;
      
      using (var cm = ConnectionFactory.GetDBConnection(true))
      {
        using (var cn = cm.CreateSQLCommand(CommandType.Text))
        {
          cn.CommandType = CommandType.Text;
          // With no filter SQL, the table name is built by appending the criteria's DB value.
          cn.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? ("SELECT * FROM pbs_CRM_VISIT_BOOKING_" + criteria.DB + " -- WHERE '") : criteria.SqlText;

          using (var dr = new SafeDataReader(cn.ExecuteReader()))
          {
            while (dr.Read())
            {
              Add(VBKGInfo.GetVBKGInfo(dr));
            }
          }
        }
      }

      IsReadOnly = true;
      RaiseListChangedEvents = true;
    }
  }
  #endregion
  #region Private Methods
  [NonSerialized]
  private static Dictionary<string, VBKGInfo> _dic;
  private static async Task<Dictionary<string, VBKGInfo>> GetInfoDicAsync()
  {
            // Copying _dic into a local means that an InvalidateCache call between the check and
            // the return cannot make this method return null.
            var dic = _dic;
            if (dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(VBKG)))
         {
    var list = await GetInfoListAsync(null);
    // Keys compare case-insensitively and come from VBKGInfo.ToString; when a line number repeats,
    // the first record is kept, e.g. two rows with LINE_NO 7 leave only the first under "7".
    dic = new Dictionary<string, VBKGInfo>(StringComparer.OrdinalIgnoreCase);
    foreach (var item in list)
    {
      if (!dic.ContainsKey((item.ToString())))
                dic.Add((item.ToString()), item);
    }
    _dic = dic;
         }
    return dic;
  }
  #endregion
}
}
