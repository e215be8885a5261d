/*
 * Keeps a static, process-wide cache of HOStatusInfo items from the "HOSTATUS" lookup category, as
 * a list ordered by code and a dictionary keyed by code built from that list. Lookups by code go
 * through the dictionary, which builds the list first when needed. InvalidateCache drops both,
 * plus the category cache beneath them, so the next read reloads. Unknown codes yield a
 * placeholder item rather than null.
 */
using System;
using System.Collections.Generic;
using Csla;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using System.Linq;
using JALRATO.BO.SA;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Code List -Read Only (read only list).<br/>
    /// This is a generated <see cref="HOStatusInfoList"/> business object.
    /// </summary>
    [Serializable]
    public class HOStatusInfoList : ReadOnlyListBase<HOStatusInfoList, HOStatusInfo>
    {
        #region "Factory"

        [RunLocal]
        [Create]
        private void Create()
        {
        }

        #endregion
        #region "Methods"

        static string _DTB = string.Empty;
        [NonSerialized()]
        static HOStatusInfoList _list;
        public static HOStatusInfo GetHOStatusInfo(string pCode)
        {
            HOStatusInfo info;
            ContainsCode(pCode, out info);
            return info;
        }

        public static string GetDescription(string pCode)
        {
            return GetHOStatusInfo(pCode).Description;
        }

        [NonSerialized]
        static Dictionary<string, HOStatusInfo> _HOStatusDic ;

        public static HOStatusInfoList GetInfoList()
        {
            // The list is rebuilt when it is missing or when _DTB differs from the HOStatus master
            // entity code.
            if (_list == null  || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(HOStatus)))
            {
                _list = DataPortal.Create<HOStatusInfoList>();
                // Events are paused and the read-only flag lifted so Add can fill the list, and
                // both are restored afterwards.
                _list.RaiseListChangedEvents = false;
                _list.IsReadOnly = false;

                LOOKUPInfoList lookup = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory("HOSTATUS");
                var lstCode = new List<String>();

                // Items are added in ascending Code order.
                foreach (LOOKUPInfo info in (from rec in lookup orderby rec.Code select rec))
                {
                    HOStatusInfo HOStatusInfo = HOStatusInfo.GetHOStatusInfo(info);
                    _list.Add(HOStatusInfo);

                    lstCode.Add(HOStatusInfo.Code);
                }
                
                _list.IsReadOnly = true;
                _list.RaiseListChangedEvents = true;
            }
            return _list;
        }

        public static void InvalidateCache()
        {
            _list = null;
            _HOStatusDic = null;
            LOOKUPInfoList.InvalidateCategoryCache("HOSTATUS");
        }


        /// <summary>
        /// Determines whether the list contains the specified code.
        /// </summary>
        /// <param name="pCode">The code.</param>
        ///
        public static bool ContainsCode(string pCode, out HOStatusInfo RetInfo)
        {
            HOStatusInfo tmp;
            // TryGetValue throws on a null key, so pCode must not be null. A missing code returns
            // false together with a placeholder that keeps the code and has the description
            // "Description".
            if ( GetHOStatusDic().TryGetValue(pCode, out tmp))
            {
                RetInfo = tmp;
                return true;
            }
            else
            {
                RetInfo = HOStatusInfo.EmptyHOStatusInfo(pCode);
                return false;
            }
        }
        private static Dictionary<string, HOStatusInfo> GetHOStatusDic()
        {
            // The dictionary is rebuilt under the same condition as the list, reading through
            // GetInfoList.
            if (_HOStatusDic == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(HOStatus)))
            {
                var dic = new Dictionary<string, HOStatusInfo>();
                foreach (var x in GetInfoList())
                {
                    // Dictionary.Add throws on a repeated key, so each code may appear only once
                    // in the category.
                    dic.Add(x.Code, x);
                }
                _HOStatusDic = dic;
                return dic;
            }
            return _HOStatusDic;

        }


        #endregion

    }
}
