/*
 * Loads the news categories from the lookup entries in category "CRM_NWSCAT" and keeps them in a
 * static read-only list sorted by code. It also keeps a code-keyed dictionary built over that
 * list. Lookups go through the dictionary, which fills the list on first use. InvalidateCache
 * drops both caches and the lookup category cache, so the next lookup reloads everything.
 */
using System;
using Csla;
using System.Linq;
using System.Data;

using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using System.Collections.Generic;

namespace JALRATO.BO.CRM
{
	[Serializable]
	public class NewsCategoryInfoList : ReadOnlyListBase<NewsCategoryInfoList, NewsCategoryInfo>
	{
		[NonSerialized] static NewsCategoryInfoList _list;

		static string _DTB = string.Empty;

		[RunLocal]
		[Create]
		private void Create() { }

		public static NewsCategoryInfo GetNewsCategoryInfo(string pCode)
		{
            NewsCategoryInfo MatchItem;
            ContainsCode(pCode, out MatchItem);
            return MatchItem;
        }

        public static string GetDescription(string pCode) {
            return GetNewsCategoryInfo(pCode).Name;
        }
        #region Class methods
        public static NewsCategoryInfoList GetInfoList()
		{
			// The list is rebuilt when it is missing or when _DTB differs from the current master
			// entity code for NewsCategory.
			if (_list == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(NewsCategory)))
			{
				_list = Csla.DataPortal.Create<NewsCategoryInfoList>();
				// The list is unlocked for Add and change events are muted while it fills; both
				// are restored after the loop.
				_list.RaiseListChangedEvents = false;
				_list.IsReadOnly = false;

                List<string> cacheList = new List<string>();
                var list = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory("CRM_NWSCAT", false);
                foreach (var dr in list.OrderBy(itm => itm.Code))
                {
                    NewsCategoryInfo crit = NewsCategoryInfo.GetNewsCategoryInfo(dr);
                    _list.Add(crit);
                    cacheList.Add(crit.Code);
                }

				_list.IsReadOnly = true;
				_list.RaiseListChangedEvents = true;
			}

			return _list;
		}

        /// <summary>
        /// The lookup cache is cleared too, so the reload that follows does not reuse the old
        /// lookup entries.
        /// </summary>
        public static void InvalidateCache() {
            _list = null;
            _NewsCategoryDic = null;
            LOOKUPInfoList.InvalidateCategoryCache("CRM_NWSCAT");
        }


        #region Search items

        [NonSerialized]
        static Dictionary<string, NewsCategoryInfo> _NewsCategoryDic = null;

        public static bool ContainsCode(string pCode, out NewsCategoryInfo RetInfo)
        {
            NewsCategoryInfo matchInfo;
            if (GetNewsCategoryDic().TryGetValue(pCode, out matchInfo))
            {
                RetInfo = matchInfo;
                return true;
            }
            else
            {
                // An unknown code still gets a placeholder from EmptyNewsCategoryInfo that carries
                // the code, so GetDescription can read Name from it.
                RetInfo = NewsCategoryInfo.EmptyNewsCategoryInfo(pCode);
            }

            return false;
        }
        static Dictionary<string, NewsCategoryInfo> GetNewsCategoryDic()
        {
            // The field is read once into a local, so the method returns the same reference it
            // checked.
            var dic = _NewsCategoryDic;
            if ((dic == null) || (_DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(NewsCategory))))
            {
                dic = new Dictionary<string, NewsCategoryInfo>();
                foreach (var m in GetInfoList())
                    dic.Add(m.Code, m);
                _NewsCategoryDic = dic;
            }

            return dic;
        }
        #endregion //Search items


        #endregion //Class methods
        }
}
