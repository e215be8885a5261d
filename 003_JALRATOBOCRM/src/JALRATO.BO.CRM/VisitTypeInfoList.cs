/*
 * Caches the read-only list of visit types for the current master entity code, loaded from the
 * generic settings table with table code "CVT". GetInfoList reloads when nothing is cached or the
 * entity code has changed since the last load, and returns a filtered copy when filters are given.
 * GetInfoDic builds a lookup keyed by each item's ToString from the same cached list.
 * InvalidateCache clears both, so the next call reloads from the database.
 */
#define BO

using System;
using System.Collections.Generic;

using Csla;
using Csla.Data;

using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.CORE.Services;
using JALRATO.API;
using static JALRATO.Ctx;
using JALRATO.Services;
using BO = JALRATO.BO.CRM;

namespace JALRATO.BO.CRM
{
    [Serializable]
    public class VisitTypeInfoList : ReadOnlyListBase<VisitTypeInfoList, VisitTypeInfo>
    {
        //local variable
        [NonSerialized]
        private static Dictionary<string, VisitTypeInfo> _dic;
        /// <summary>
        /// Entity code the cache was loaded for. Each call compares it with the current code to
        /// notice a switch, and DataPortal_Fetch reads it as the query key, so it must be set
        /// before fetching.
        /// </summary>
        private static string _DTB = string.Empty;
        [NonSerialized]
        private static VisitTypeInfoList _list = null;
        /// <summary>
        /// Lets only one DataPortal_Fetch fill a list at a time.
        /// </summary>
        [NonSerialized, NotUndoable]
        private static System.Object _lockObj = new System.Object();

        //local classes
        [Serializable]
        private class QueryCriteria : CRB<QueryCriteria>
        {
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText);
            public string SqlText
            {
                get { return ReadProperty(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }
            public QueryCriteria()
            {
                // The criteria picks up the master entity code of VisitType when it is built.
                DB = EntityInfo.GetMasterEntityCode(typeof(VisitType));
            }
        }

        [RunLocal]
        [Create]
        private void Create()
        {

        }

        public static VisitTypeInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            // For example, the first call finds _list null and fetches. A later call with the same
            // code reuses the list. If the code changes from A to B, the list is reloaded for B.
            if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(VisitType)))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(VisitType));
                _list = FetchInfoList();
                // The dictionary is dropped so GetInfoDic rebuilds it from the new list.
                _dic = null;
            }
            if (pFilters == null || pFilters.Count == 0)
            {
                return _list;
            }
            else
            {
                // A filtered call builds a new list from the matches and leaves the cached full
                // list untouched.
                return DataFilter.CreateInfoListFrom(DataFilter.FilterInfoList_BySearchingCriteria(_list, pFilters)) as VisitTypeInfoList;
            }
        }

        private static VisitTypeInfoList FetchInfoList()
        {
            var criteria = new QueryCriteria();
            return DataPortal.Fetch<VisitTypeInfoList>(criteria);
        }
        /// <summary>
        /// Looks the code up in the shared dictionary. A missing code returns a placeholder from
        /// EmptyVisitTypeInfo when EmptyInfo is true, or null otherwise.
        /// </summary>
        public static VisitTypeInfo GetVisitTypeInfo(string pVisitType, bool EmptyInfo = false)
        {
            VisitTypeInfo rtnObject;
            if (GetInfoDic().TryGetValue(pVisitType, out rtnObject))
            {
                return rtnObject;
            }
            else
            {
                if (EmptyInfo)
                {
                    return VisitTypeInfo.EmptyVisitTypeInfo(pVisitType);
                }
                else
                {
                    return null;
                }
            }
        }

        public static bool ContainsCode(string pVisitType)
        {
            return GetInfoDic().ContainsKey(pVisitType);
        }

        /// <summary>
        /// Clears the list and the dictionary, so the next lookup rereads the database.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }

        private void DataPortal_Fetch(QueryCriteria criteria)
        {
            lock (_lockObj)
            {
                // Change events and the read-only flag are switched off only while rows are added;
                // both are restored after the reader closes.
                this.RaiseListChangedEvents = false;
                IsReadOnly = false;
                using (var cm = ConnectionFactory.GetDBConnection(true))
                {
                    // Reads every row stored under the cached entity code and table code "CVT".
                    using (var cn = cm.Get_RFMSC_FetchAllCommand(_DTB, "CVT"))
                    {
                        using (var dr = new SafeDataReader((cn).ExecuteReader()))
                        {
                            while (dr.Read())
                            {
                                VisitTypeInfo pbsVisitTypeInfo = VisitTypeInfo.GetVisitTypeInfo(dr);
                                this.Add(pbsVisitTypeInfo);
                            }
                        }
                    }
                }


                IsReadOnly = true;
                this.RaiseListChangedEvents = true;
            }
        }

        private static Dictionary<string, VisitTypeInfo> GetInfoDic()
        {
            // Working on a local copy means a concurrent InvalidateCache cannot turn the returned
            // value into null halfway through.
            var dic = _dic;
            // The dictionary is rebuilt when missing or when the entity code has changed, the same
            // test GetInfoList uses.
            if ((dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(VisitType))))
            {
                VisitTypeInfoList list = VisitTypeInfoList.GetInfoList(null);
                dic = new Dictionary<string, VisitTypeInfo>();
                foreach (VisitTypeInfo pbsVisitType in list)
                {
                    // When two items share a ToString key, the first one read is kept and later
                    // ones are skipped instead of throwing.
                    if (!dic.ContainsKey(pbsVisitType.ToString()))
                    {
                        dic.Add(pbsVisitType.ToString(), pbsVisitType);
                    }
                }
                // The field is published only after the dictionary is fully built.
                _dic = dic;
            }

            return dic;
        }

     }
}
