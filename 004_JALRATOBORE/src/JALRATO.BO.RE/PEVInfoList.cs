/*
 * Loads read-only lists of PEV info records, either by running SQL through a CSLA data portal
 * fetch or by reading a REST API, depending on configuration. An unfiltered list is cached in
 * static fields together with a lookup dictionary keyed by each item's ToString value. Both are
 * reloaded when the master entity code for PEV differs from the one stored in _DTB. Filtered
 * requests skip the cache and fetch each time. InvalidateCache clears both cached objects, so the
 * next unfiltered call or lookup fetches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Csla;
using Csla.Serialization;
using Csla.Serialization.Mobile;
using JALRATO.CORE;
using JALRATO.QD;
using JALRATO.Database;
using static JALRATO.Ctx;
using System.Data;
using JALRATO.Helper.Extension;
using Csla.Data;
using JALRATO.API;
using System.Threading;



namespace JALRATO.BO.RE
{
    [Serializable()]
    public class PEVInfoList : ReadOnlyListBase<PEVInfoList, PEVInfo>
    {
        #region [Factory, Constructor & Access]
        
        //----------------------------------------------------------------
        [RunLocal, Create]
        private void Create()
        {
            //do nothing, except marking the object as created as by default it is new
        }
        public PEVInfoList()
        { }

        /// <summary>
        /// Master entity code the cached list was loaded for. The SQL path also passes it as the
        /// Criteria DB value, so it is set before FetchInfoList runs.
        /// </summary>
        private static string _DTB = string.Empty;
        /// <summary>
        /// Shared by every instance, so only one DataPortal_Fetch body fills a list at a time.
        /// </summary>
        [NonSerialized]
        [NotUndoable]
        private static Object _lockObj = new object();

        [NonSerialized]
        private static PEVInfoList _list;
        [NonSerialized]
        private static Dictionary<String, PEVInfo> _dic;
        public static PEVInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                // Example: if the cached list was loaded for code A and the master code is now B,
                // the list is fetched again. _dic is cleared so the next lookup rebuilds it with
                // its own unfiltered fetch.
                if (_list == null || (_DTB != EntityInfo.GetMasterEntityCode(typeof(PEV))))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(PEV));
                    _list = FetchInfoList(pFilters);
                    _dic = null;
                }
                return _list;
            }
            else
                return FetchInfoList(pFilters);
        }
        private static PEVInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(PEV).ToString()))
            {//Use API Reader
                return APIDataPortalFetch(pFilters);
            }
            else
            {
                // With no filters this is an empty string, which makes DataPortal_Fetch use its
                // default query on the DTB column.
                string sqlText = Query.BuildSQLText(pFilters);

                return DataPortal.Fetch<PEVInfoList>(new Criteria() { DB = _DTB, SqlText = sqlText });

            }



        }
        private static PEVInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {

            PEVInfoList list = DataPortal.Create<PEVInfoList>();

            // This path does not use _DTB. A null response or null Data leaves the created list
            // empty.
            APIListReader data = RESTDataPortal.Fetch<APIListReader>("pbs_bo_re_pev", pFilters, null, new CancellationToken());
            if (data != null && data.Data != null)
            {
                // The list is read-only once built, so adding is only possible with IsReadOnly
                // lifted. Change events are held back during the loop and both flags are restored
                // afterwards.
                list.IsReadOnly = false;
                list.RaiseListChangedEvents = false;
                foreach (Dictionary<string, object> map in data.Data)
                {
                    PEVInfo info = PEVInfo.GetPEVInfo(map);
                    list.Add(info);
                }
                list.IsReadOnly = true;
                list.RaiseListChangedEvents = true;
            }

            return list;
        }

        /// <summary>
        /// Looks up the cached dictionary by exact key with the default string comparer. A missing
        /// key gives a placeholder from EmptyPEVInfo when EmptyInfo is true, otherwise null.
        /// </summary>
        public static PEVInfo GetPEVInfo(string pLineNo, bool EmptyInfo = false)
        {
            PEVInfo item;
            if (GetInfoDic().TryGetValue(pLineNo, out item))
                return item;
            else
            {
                if (EmptyInfo)
                    return PEVInfo.EmptyPEVInfo(pLineNo);
                else
                    return null;
            }

        }
        public static bool ContainsCode(string pLineNo)
        {
            return GetInfoDic().ContainsKey(pLineNo);

        }

        #endregion

        #region [Cached List & Dictionary]
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }
        /// <summary>
        /// Rebuilds the dictionary from a fresh unfiltered fetch when it is missing or the master
        /// code changed. It also stores that list in _list, so GetInfoList can reuse it.
        /// </summary>
        private static Dictionary<String, PEVInfo> GetInfoDic()
        {

            if (_dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(PEV)))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(PEV));
                var cachedList = FetchInfoList(null);
                var dic = new Dictionary<string, PEVInfo>();
                foreach (var item in cachedList)
                {
                    // Items whose ToString values repeat keep the first one fetched; later ones
                    // are not added.
                    if (!dic.ContainsKey(item.ToString()))
                        dic.Add(item.ToString(), item);
                }
                _list = cachedList;
                _dic = dic;
                return dic;
            }
            return _dic;

        }

        #endregion






        #region [CRB & Query]
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText);

            public String SqlText { get { return ReadProperty(SqlTextProperty); } set { LoadProperty(SqlTextProperty, value); } }

            public Criteria() { }

        }
        [Serializable()]
        private class Query
        {

            //Build SQL Select
            internal static string BuildSQLText(Dictionary<String, String> pFilters)
            {
                // The empty result tells DataPortal_Fetch to use its own parameterized default
                // query.
                if (pFilters == null || pFilters.Count == 0) return String.Empty;
                JALRATO.QD.QD qd = JALRATO.QD.QD.GetSystemQD("PEV_QUERY");
                qd.Descriptn = "System query";
                qd.AnalQ0 = "PEV";

                qd.InsertUpdateFilterDictionary(pFilters);
                // The target database comes from the filters' "$Entity" system key, with an empty
                // default.
                qd.XL_DTB = DictionaryExtension.GetSystemKey(pFilters, "$Entity", String.Empty);
                qd.AddSelectedField("*");

                return qd.BuildSQL("", "");


            }
        }
        #endregion
        #region [Fetch from DataBase]
        private void DataPortal_Fetch(Criteria criteria)
        {
            // Adding to this instance needs IsReadOnly lifted; the static lock keeps these bodies
            // from overlapping across instances.
            lock (_lockObj)
            {

                this.RaiseListChangedEvents = false;
                this.IsReadOnly = false;


                using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
                {
                    using (IDbCommand com = cn.CreateSQLCommand(CommandType.Text))
                    {
                        com.CommandType = CommandType.Text;
                        // The default query binds DB as a parameter. A null DB is sent as DBNull,
                        // so no row matches it.
                        if (String.IsNullOrWhiteSpace(criteria.SqlText))
                        {
                            com.CommandText = "SELECT * FROM pbs_REM_EVENT WHERE DTB = @DTB";
                            IDbDataParameter dtbParam = com.CreateParameter();
                            dtbParam.ParameterName = "@DTB";
                            dtbParam.Value = (object)criteria.DB ?? DBNull.Value;
                            com.Parameters.Add(dtbParam);
                        }
                        else
                            com.CommandText = criteria.SqlText;
                    using (SafeDataReader r = new SafeDataReader(com.ExecuteReader()))
                        {

                            while (r.Read())
                            {
                                // Each row becomes one PEVInfo, added in reader order.
                                PEVInfo info = PEVInfo.GetPEVInfo(r);
                                this.Add(info);

                            }
                        }
                    }
                }

                this.IsReadOnly = true;
                this.RaiseListChangedEvents = true;
            }
            
        }
        #endregion

    }
}
