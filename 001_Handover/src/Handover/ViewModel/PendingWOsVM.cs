/*
 * Keeps HOCheckItems, the list of pending work orders (HOWO), in step with a PendingWOs query.
 * Results are merged by UnitCode rather than rebuilt, so only changed items are removed or added.
 * Filters pass through SetParameters before GetBOListAsync runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Pcl.Data;
using JALRATO.CmdBridge;

using JALRATO.BO.RE;
using Xamarin.Forms;
using JALRATO.CORE;
using JALRATO.Services.UI;
using System.Net.Http;
using JALRATO.Cloud.Members;
using JALRATO.Cloud.Table;
using JALRATO.Set.FileSys;
using JALRATO.Helper.Transform;
using static JALRATO.BO.RE.PendingWOs;
using JALRATO.Interfaces;
using System.Collections;

namespace Handover.ViewModel
{
	public class PendingWOsVM
	{
		ActivityIndicatorModel _AI;

		public ObservableCollection<HOWO> HOCheckItems;

		public ActivityIndicatorModel AI
		{
			get
			{
				if (_AI == null)
				{
					_AI = ActivityIndicatorModel.NewAI();
				}
				return _AI;
			}
		}

		Dictionary<string, string> _filters;
		public async Task ReloadDataAsync(Dictionary<string, string> pFilters)
		{
			if (HOCheckItems == null) { HOCheckItems = new ObservableCollection<HOWO>(); }
			AI.Wait(JALRATO.Helper.ResStrConst.LoadingItem("Pending WOs"), "...");
			var pendingWOs = new PendingWOs();
			// The indicator switches to the PendingWOs object's own, and the final Done call then
			// targets that one.
			_AI = pendingWOs.AI;
			pendingWOs.SetParameters(pFilters);
			var newVM = await pendingWOs.GetBOListAsync();
			if (newVM.Count == 0)
			{
				HOCheckItems.Clear();
			}
			else if (HOCheckItems.Count == 0)
			{
				foreach (var item in newVM)
				{
					HOCheckItems.Add(item as HOWO);
				}
			}
			else
			{
				// The key is UnitCode, so two work orders for the same unit share one key and only
				// the first of them is tracked for replacement or removal. For example, old
				// {U1,U2} with new {U2 changed, U3} gives {U2 new, U3}.
				var dicOld = GetDic(HOCheckItems);

				foreach (HOWO cusNew in newVM)
				{
					if (!dicOld.TryGetValue(cusNew.UnitCode, out var cusOld))
					{
						HOCheckItems.Add(cusNew as HOWO);
					}
					else if (cusNew.Obj2Dictionary(false).GetHashCode() != cusOld.Obj2Dictionary(false).GetHashCode())
					{
						HOCheckItems.Remove(cusOld);
						HOCheckItems.Add(cusNew);
					}
				}

				var dicNew = GetDic(newVM);
				foreach (var cus in dicOld.Values.ToList())
				{
					if (!dicNew.ContainsKey(cus.UnitCode))
					{
						HOCheckItems.Remove(cus);
					}
				}
			}

			AI.Done();
		}
		/// <summary>
		/// Builds a UnitCode lookup; the first item wins when codes are duplicated.
		/// </summary>
		private Dictionary<string, HOWO> GetDic(ICollection pList)
		{
			var dicOld = new Dictionary<string, HOWO>();
			foreach (HOWO cus in pList)
			{
				if (!dicOld.ContainsKey(cus.UnitCode))
				{
					dicOld.Add(cus.UnitCode, cus);
				}
			}

			return dicOld;
		}
	}
}
