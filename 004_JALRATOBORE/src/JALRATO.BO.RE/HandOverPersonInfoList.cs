/*
 * Keeps a process-wide cached list of hand-over persons built from the "CRM_RESRC" lookup category
 * in code order, plus a dictionary by employee code derived from that list. Both caches are static
 * and are rebuilt when null or when the HandOverPerson master entity code differs from _DTB.
 * InvalidateCache clears both caches and the lookup category cache. Code lookups return an empty
 * placeholder for unknown codes instead of null, and scheduling callers can get the list filtered
 * by a criteria string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using Csla;
using Csla.Security;
using JALRATO.BO.CRM;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.DAL.RE;
using JALRATO.ENTITIES.Common;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Lookup;

namespace JALRATO.BO.RE
{
    [Serializable()]
    public class HandOverPersonInfoList : ReadOnlyListBase<HandOverPersonInfoList, HandOverPersonInfo>
    {
        [NonSerialized()]
        private static HandOverPersonInfoList _list;
        [NonSerialized()]
        private static Dictionary<string, HandOverPersonInfo> _HandOverPersonDic;
        private static string _DTB = string.Empty;

        #region Data Access

        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
        }

        [RunLocal]
        [Create]
        private void Create()
        {
            /* Nothing to do, but allows access to data portal. */
        }

        #endregion

        #region Override Methods

        public static HandOverPersonInfo GetHandOverPersonInfo(string pCode)
        {
            // The bool from ContainsCode is ignored, so the result is either the cached person or
            // a placeholder carrying the requested code.
            ContainsCode(pCode, out HandOverPersonInfo result);
            return result;
        }

        public static string GetDescription(string pCode)
        {
           // For an unknown code such as "X9", the placeholder is returned and the description is
           // "Description". A null code throws from the dictionary lookup.
           return GetHandOverPersonInfo(pCode).Name;
        }

        #endregion

        #region IResources Members

        public static HandOverPersonInfoList GetInfoList()
        {
            // The non-short-circuit '|' evaluates both sides, so the master entity code is fetched
            // on every call.
            if ((_list == null) | (_DTB != EntityInfo.GetMasterEntityCode(typeof(HandOverPerson))))
            {
                _list = DataPortal.Create<HandOverPersonInfoList>();
                // Events are turned off and the list is made writable only while filling, because
                // the read-only list rejects Add. Both settings are restored afterwards.
                _list.RaiseListChangedEvents = false;
                _list.IsReadOnly = false;

                LOOKUPInfoList CatList = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory("CRM_RESRC", false);
                var itemList = new List<string>();
                // Ordering by code gives the list, and the dictionary built from it, code order.
                foreach (var item in CatList.OrderBy(itm => itm.Code))
                {
                    HandOverPersonInfo Info = HandOverPersonInfo.GetHandOverPersonInfo(item);
                    _list.Add(Info);
                    itemList.Add(Info.EmplCode);
                }
                _list.IsReadOnly = true;
                _list.RaiseListChangedEvents = true;
            }
            return _list;
        }


        public static void InvalidateCache()
        {
            // Setting these to null forces the next GetInfoList or GetHandOverPersonDic call to
            // rebuild. Clearing the lookup category cache as well makes that rebuild read the
            // lookup data again.
            _list = null;
            _HandOverPersonDic = null;
            LOOKUPInfoList.InvalidateCategoryCache("CRM_RESRC");
        }

        public static bool ContainsCode(string pCode, out HandOverPersonInfo RetInfo)
        {
            if (GetHandOverPersonDic().TryGetValue(pCode, out HandOverPersonInfo itemInfo))
            {
                RetInfo = itemInfo;
                return true;
            }
            else
            {
                RetInfo = HandOverPersonInfo.EmptyHandOverPersonInfo(pCode);
                return false;
            }
        }

        private static Dictionary<string, HandOverPersonInfo> GetHandOverPersonDic()
        {
            if (_HandOverPersonDic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(HandOverPerson)))
            {
                // Uses the default case-sensitive comparer, so "e01" does not find "E01". Two
                // lookup entries with the same code make Add throw.
                var dic = new Dictionary<string, HandOverPersonInfo>();
                foreach (HandOverPersonInfo item in GetInfoList())
                {
                    dic.Add(item.EmplCode, item);
                }
                _HandOverPersonDic = dic;
                return dic;
            }
            return _HandOverPersonDic;
        }

        internal static List<ISchedulingResource> GetUsableHandOverPersonInfoList(string pResCriteria)
        {
            var resources = new List<ISchedulingResource>();

            foreach (HandOverPersonInfo item in GetInfoList())
            {
                // A null or empty criteria returns every person; otherwise only codes for which
                // FallsIn succeeds are kept.
                if (!string.IsNullOrEmpty(pResCriteria))
                {
                    if (item.EmplCode.FallsIn(pResCriteria, true))
                        resources.Add(item);
                }
                else
                    resources.Add(item);
            }

            return resources;
        }

        #endregion
    }
}
