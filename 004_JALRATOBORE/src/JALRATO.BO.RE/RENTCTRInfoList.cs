/*
 * Loads RENTCTRInfo records into a read-only list, either from the database through the CSLA data
 * portal or from a REST data portal, depending on configuration. Calls without filters go through
 * a static list that is cached per master entity code and reloaded when that code changes. Calls
 * with filters build SQL from a system query definition and are always fetched fresh. A separate
 * static dictionary, keyed by each item's ToString and kept with its own entity code, answers
 * single-record lookups. InvalidateCache drops both caches.
 */
using System;
using System.Collections.Generic;
using Csla;
using Csla.Serialization;
using Csla.Data;
using System.Data;
using JALRATO.Database;
using System.IO;
using JALRATO.Helper.Extension;
using JALRATO.API;
using JALRATO.CORE;

namespace JALRATO.BO.RE
{
    [Serializable()]
    public class RENTCTRInfoList : ReadOnlyListBase<RENTCTRInfoList, RENTCTRInfo>
    {
        /// <summary>
        /// Entity code the cached _list was loaded for, so a change of current code forces a
        /// reload.
        /// </summary>
        private static string _DTB = string.Empty;
        [NonSerialized]
        private static RENTCTRInfoList _list = null;
        [NonSerialized]
        [NotUndoable]
        private static object _lockObj = new object();
        [NonSerialized]
        private static Dictionary<string, RENTCTRInfo> _dic;
        /// <summary>
        /// Tracked apart from _DTB, so the dictionary and the list can each be reloaded on their
        /// own.
        /// </summary>
        private static string _dicDTB = string.Empty;

        /// <summary>
        /// The code is passed as Criteria.DB and becomes the table-name suffix in the fallback
        /// query.
        /// </summary>
        private static string GetDTB()
        {
            return JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(RENTCTR));
        }

        #region authorization

        /// <summary>
        /// Empty create operation so that DataPortal.Create can produce an empty list for
        /// APIDataPortalFetch to fill.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        #endregion authorization

        public static RENTCTRInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            // Example: after a load under code "A", a call with no filters while the current code
            // is "B" refetches and stores "B".
            if (pFilters == null || pFilters.Count == 0)
            {
                if (_list == null || _DTB != JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(RENTCTR)))
                {
                    _DTB = JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(RENTCTR));
                    _list = FetchInfoList(pFilters);
                }
                return _list;
            }
            else
            {
                // Filtered results are never stored, so each filtered call hits the source.
                return FetchInfoList(pFilters);
            }
        }

        private static RENTCTRInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (JALRATO.Ctx.AppConfig.UseAPIDataPortal(typeof(RENTCTR).ToString()))
                return APIDataPortalFetch(pFilters);
            else
            {
                // With no filters this returns an empty string, which makes DataPortal_Fetch use
                // its SELECT * fallback.
                String _sqlText = RENTCTRInfoList.Query.BuildSQLText(pFilters);
                return DataPortal.Fetch<RENTCTRInfoList>(new Criteria() { DB = GetDTB(), SqlText = _sqlText });
            }
        }

        public static RENTCTRInfo GetRENTCTRInfo(string pContractId, bool EmptyInfo = false)
        {
            RENTCTRInfo _info;
            // A missing id gives null, or a placeholder from EmptyRENTCTRInfo when EmptyInfo is
            // true.
            if (!GetInfoDic().TryGetValue(pContractId, out _info))
                if (!EmptyInfo) return null;
                else
                    return RENTCTRInfo.EmptyRENTCTRInfo(pContractId);
            return _info;
        }

        public static bool ContainsCode(string pContractId)
        {
            return GetInfoDic().ContainsKey(pContractId);
        }

        /// <summary>
        /// Only the references are cleared, and the next read through either cache reloads it.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }

        private static RENTCTRInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            RENTCTRInfoList _obj = DataPortal.Create<RENTCTRInfoList>();
            APIListReader _listReader = RESTDataPortal.Fetch<APIListReader>("pbs_bo_re_rentctr", pFilters);
            // A null reader or null Data gives back an empty list rather than failing.
            if (_listReader != null && _listReader.Data != null)
            {
                // The list is made writable with change events off while adding, then both are
                // restored.
                _obj.IsReadOnly = false;
                _obj.RaiseListChangedEvents = false;

                foreach (Dictionary<string, object> _objInfo in _listReader.Data)
                {
                    RENTCTRInfo _info = RENTCTRInfo.GetRENTCTRInfo(_objInfo);
                    _obj.Add(_info);
                }

                _obj.IsReadOnly = true;
                _obj.RaiseListChangedEvents = true;
            }
            return _obj;
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            lock (_lockObj)
            {
                RaiseListChangedEvents = false;
                IsReadOnly = false;
                using (IDbConnection dbConnection = ConnectionFactory.GetDBConnection(true))
                {
                    using (IDbCommand dbCommand = dbConnection.CreateSQLCommand(CommandType.Text))
                    {
                        dbCommand.CommandType = CommandType.Text;
                        // Blank SqlText falls back to reading the whole table for the criteria's
                        // entity code.
                        dbCommand.CommandText = String.IsNullOrWhiteSpace(criteria.SqlText) ?
                            "SELECT * FROM pbs_RE_RENTCTR_" + criteria.DB + " " :
                            criteria.SqlText;
                        using (var dataReader = new SafeDataReader(dbCommand.ExecuteReader()))
                        {
                            while (dataReader.Read())
                            {
                                RENTCTRInfo _info = RENTCTRInfo.GetRENTCTRInfo(dataReader);
                                Add(_info);
                            }
                        }
                    }
                }
                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }

        private static Dictionary<string, RENTCTRInfo> GetInfoDic()
        {
            // The dictionary is filled from FetchInfoList(null), not from _list, so it does its
            // own unfiltered fetch.
            if (_dic == null || _dicDTB != JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(RENTCTR)))
            {
                _dicDTB = JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(RENTCTR));
                RENTCTRInfoList _temp = RENTCTRInfoList.FetchInfoList(null);
                var dic = new Dictionary<string, RENTCTRInfo>();
                foreach (RENTCTRInfo _info in _temp)
                {
                    // When items share a ToString key, the first one read is kept and later ones
                    // are skipped.
                    if (!dic.ContainsKey(_info.ToString()))
                    {
                        dic.Add(_info.ToString(), _info);
                    }
                }
                // The static field is set only once the dictionary is fully built.
                _dic = dic;
                return dic;
            }
            return _dic;
        }


        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
            #region db property

            /// <summary>
            /// Defaults to an empty string, so criteria without SQL text take the fallback query.
            /// </summary>
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, string.Empty);
            public string SqlText
            {
                get { return ReadProperty(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }

            #endregion db property
        }

        [Serializable()]
        private class Query
        {
            /// <summary>
            /// Fills the "RENTCTR_QUERY" system query with the filters and the "$Entity" filter
            /// value (empty if absent), then selects all fields.
            /// </summary>
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                if (pFilters == null || pFilters.Count == 0) return string.Empty;
                JALRATO.QD.QD _qd = JALRATO.QD.QD.GetSystemQD("RENTCTR_QUERY");
                _qd.Descriptn = "System query";
                _qd.AnalQ0 = "RENTCTR";
                _qd.InsertUpdateFilterDictionary(pFilters);
                _qd.XL_DTB = pFilters.GetSystemKey("$Entity", "");
                _qd.AddSelectedField("*");
                String _sqlText = _qd.BuildSQL("", "");
                return _sqlText;
            }
        }
    }
}
