/*
 * Loads every apartment's HOCHK info through the "<ALL>" PropertyId filter while the activity
 * indicator shows a loading message. It then keeps only entries whose PropertyCode is not the
 * empty string.
 */
using System;
using Csla;
using JALRATO.CmdBridge;
using JALRATO.Services;
using JALRATO.CORE;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.BO.RE;
using System.Collections.Generic;
using JALRATO.Helper;

namespace Handover.ViewModel
{
	[Serializable]
	public class ApartmentList : EBO<ApartmentList>
	{
		public ApartmentList()
		{

		}
		#region Manage My Apartments
		internal async Task<List<HOCHKInfo>> GetMyApartmentsAsync()
		{

			var dFilters = new Dictionary<string, string>();
			dFilters.Add("PropertyId", "<ALL>");
			AI.Wait(ResStrConst.LoadingItem("Apartments"), "...");
			var result = await HOCHKInfoList.GetInfoListAsync(dFilters);
			AI.Done();
			// A null PropertyCode passes this filter; only "" is dropped.
			return result.Where(itm => itm.PropertyCode != "").ToList();
		}

		#endregion


	}
}
