/*
 * Serves read-only lists and lookups of customer groups from one cached copy of all rows. On a
 * cache miss, DataPortal_Fetch loads the full list. Each GetInfoList call then filters that list
 * by data access group, plus any search criteria. Code lookups go through GetInfoDic, and
 * InvalidateCache drops both cached entries after CustomerGroup saves.
 */
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.CORE.Context;
using JALRATO.CORE.Cache;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Expections;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Interfaces;
using JALRATO.Services;
using System;
using System.Collections.Generic;
using System.Data;
using static JALRATO.ServicesContainer;

namespace JALRATO.BO.CRM
{
    [Serializable]
    public class CustomerGroupInfoList : RBOInfoList<CustomerGroupInfoList, CustomerGroupInfo>
    {
        #region " supports Cached / Singleton "

        #region " Business Methods "

        /// <summary>
        /// A cache miss triggers one full fetch; each call then filters the cached list instead of
        /// querying again.
        /// </summary>
        public static CustomerGroupInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            return FilteredList(ShortCut.Cache.Get(GetCacheKeyInfoList(), () =>
            {
                return FetchInfoList();
            }), pFilters);
        }

        private static CustomerGroupInfoList FilteredList(CustomerGroupInfoList pList, Dictionary<string, string> pFilters)
        {
             
            // DAG filtering always runs first, even with no filters; a null pFilters gives only
            // the DAG-filtered result.
            var _Filtered = DataFilter.FilterByDAG("Dag", pList);//先按DAG过滤一遍
             if (pFilters != null && pFilters.Count != 0)
            {
                _Filtered = DataFilter.FilterInfoList_BySearchingCriteria(_Filtered, pFilters);//再按条件过滤一遍
            }
            // If the filter result is not a CustomerGroupInfoList, an empty list is returned
            // instead of null.
            return DataFilter.CreateInfoListFrom(_Filtered) as CustomerGroupInfoList
            ?? DataPortal.Create<CustomerGroupInfoList>();
        }

        static private CustomerGroupInfoList FetchInfoList()
        {
            return DataPortal.Fetch<CustomerGroupInfoList>(new Criteria());
        }

        public static CustomerGroupInfo GetCustomerGroupInfo(string pCode, bool EmptyInfo = false)
        {
            CustomerGroupInfo _Info;
            // A missing code gives null, or a placeholder holding that code when EmptyInfo is
            // true.
            return GetInfoDic().TryGetValue(pCode, out _Info) ? _Info : (EmptyInfo ? CustomerGroupInfo.EmptyCustomerGroupInfo(pCode) : null);
        }

        /// <summary>
        /// Determines whether the info list contains certain code
        /// </summary>
        public static bool ContainsCode(string pCode)
        {
            return GetInfoDic().ContainsKey(pCode);
        }

        internal static void InvalidateCache()
        {
            // Both the list and the dictionary built from it have to go, or lookups would still
            // see the old rows.
            ShortCut.Cache.Remove(GetCacheKeyInfoList());
            ShortCut.Cache.Remove(GetCacheKeyInfoDictionary());
        }
        #endregion

        #region " data access "
        [NonSerialized]//csla requirement
        static CustomerGroupInfoList _list = null;
        [NotUndoable]
        [NonSerialized]
        static object _lockObj = new object();//确保多线程中同一时刻，未知 _DTB与数据库中字段一致
        /// <summary>
        /// Reads every CUG row of the criteria's entity, unlocking the list and muting change
        /// events while adding, then locking it again.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            lock (_lockObj)
            {
                _DTB = criteria.DB;
                this.RaiseListChangedEvents = false; this.IsReadOnly = false;
                using (IDbConnection connection = ConnectionFactory.GetDBConnection(true))
                using (IDbCommand command = connection.Get_RFMSC_FetchAllCommand(_DTB, CustomerGroup.PBS_TB))
                {
                    using (var dataReader = new SafeDataReader(command.ExecuteReader()))
                    {
                        while (dataReader.Read())
                        {
                            // Each row becomes one info through the base GetInfo.
                            CustomerGroupInfo _Info = CustomerGroupInfo.GetInfo(dataReader);
                            Add(_Info);
                        }
                    }
                }
                //...return model
                this.IsReadOnly = true; this.RaiseListChangedEvents = true;
            }
        }
        #endregion
        #endregion
    }
}
