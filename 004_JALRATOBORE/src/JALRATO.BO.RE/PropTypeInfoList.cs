using System;
using System.Collections.Generic;
using System.Linq;
using JALRATO.CORE;

using JALRATO.CORE.Services;
using Csla;
using Csla.Data;

namespace JALRATO.BO.RE
{
	/// <summary>
    /// PropType (read only list).<br/>
    /// This is a generated <see cref="PropTypeInfoList"/> business object.
    /// </summary>
	/// <remarks>
	/// The items of the collection are <see cref="PropTypeInfo"/> objects.
	/// </remarks>
	[Serializable]
	public class PropTypeInfoList : ReadOnlyListBase<PropTypeInfoList, PropTypeInfo>
	{

        /// <summary>
        /// Master entity code the cached list and dictionary were built for; a different code
        /// forces both to rebuild.
        /// </summary>
        private static string _DTB = string.Empty; //Cache DTB

        [NonSerialized] private static PropTypeInfoList _list;
		[NonSerialized]private static Dictionary<string, PropTypeInfo> _PropTypeDic;

		#region Factory Methods
		[Serializable]
        class Criteria : CRB<Criteria>
        {

        }

		[RunLocal]
		[Create]
		private void Create()
		{
		}

		/// <summary>
		/// Factory method. Parent should call this to retrieve PropType items.
		/// 
		/// </summary>
		/// <param name="pCode"></param> 
		public static PropTypeInfo GetPropTypeInfo(string pCode)
		{
            PropTypeInfo info;
            ContainsCode(pCode, out info);
            return info;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="pCode">The code.</param>
        /// <returns></returns>
        public static string GetDescription(string pCode)
        {
            return GetPropTypeInfo(pCode).Description;
        }

        public static PropTypeInfoList GetInfoList()
		{
			// Rebuilt when empty or when the master entity code for PropType has changed. The
			// dictionary is cleared too, so it is rebuilt from the new list.
			if (_list == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(PropType)))
			{
				_DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(PropType));
				_PropTypeDic = null;
				_list = DataPortal.Create<PropTypeInfoList>();
				#region Fetch Data
				// Change notification and the read-only flag are switched off only while filling,
				// then restored.
				_list.RaiseListChangedEvents = false;
				_list.IsReadOnly = false;

				LOOKUPInfoList lookup = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory("PRO_TYPE", false);
				foreach (var item in lookup.OrderBy(itm => itm.Code))
				{
					var PropTypeInfo = JALRATO.BO.RE.PropTypeInfo.GetPropTypeInfo(item);
					_list.Add(PropTypeInfo);
				}
				_list.IsReadOnly = true;
				_list.RaiseListChangedEvents = true;
				#endregion							
			}

			return _list;
		}

        public static void InvalidateCache()
        {
            _list = null; 
			_PropTypeDic = null;
            // Also drops the PRO_TYPE lookup cache so the next load reads fresh lookup data.
            LOOKUPInfoList.InvalidateCategoryCache("PRO_TYPE");
		}

		/// <summary>
		/// Check if the LOOKUP database contains the specified Code
		/// </summary>
		/// <param name="pCode">The Code to search for.</param>
		/// <returns>True if and only if LOOKUP contains an object with the specified code.</returns>
		public static bool ContainsCode(string pCode, out PropTypeInfo RetInfo)
		{
			// Lookup is case-sensitive, and a null code throws from TryGetValue. A missing code
			// returns false with a placeholder from EmptyPropTypeInfo, and GetDescription reads
			// that placeholder.
			if (GetPropTypeDic().TryGetValue(pCode, out PropTypeInfo info))
			{
				RetInfo = info;
				return true;
			}
			else
			{
				RetInfo = PropTypeInfo.EmptyPropTypeInfo(pCode, "Description");
				return false;
			}
		}


		/// <summary>
		/// Private method, update and return the cached dictionary
		/// </summary>
		/// <returns></returns>
		private static Dictionary<string, PropTypeInfo> GetPropTypeDic()
		{
            if (_PropTypeDic == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(PropType)))
            {
                var list = GetInfoList();
                var dic = new Dictionary<string, PropTypeInfo>();
                foreach (var info in list)
                {
                    // Add throws if two lookup items share a code.
                    dic.Add(info.Code, info);
                }
                _PropTypeDic = dic;
                return dic;
            }
			return _PropTypeDic;
		}
		#endregion
	}
}
