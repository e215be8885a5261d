/*
 * Keeps an observable customer list in step with the latest query result. ReloadDataAsync merges
 * the new list into Customers by CustomerCode instead of rebuilding it, so unchanged entries stay
 * as the same objects.
 */
using System;
using JALRATO.CORE;
using JALRATO.Cloud.Members;
using System.Threading.Tasks;
using JALRATO.BO.CRM;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static JALRATO.Ctx;
using Pcl.Data;
using JALRATO.Interfaces;
using System.Linq;
using System.Collections;
using JALRATO.Helper.Transform;

namespace Handover.ViewModel
{
	public class BuyersVM
	{
		ActivityIndicatorModel _AI;

		public ObservableCollection<CUSInfo> Customers;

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

			if (Customers == null) { Customers = new ObservableCollection<CUSInfo>(); }
			AI.Wait(JALRATO.Helper.ResStrConst.LoadingItem("Customers"), "...");
			var newVM = await CUSInfoList.GetInfoListAsync(pFilters);
			if (newVM.Count == 0)
			{
				Customers.Clear();
			}
			else if (Customers.Count == 0)
			{
				foreach (var item in newVM)
				{
					Customers.Add(item);
				}
			}
			else
			{
				// New codes are appended, and codes whose Obj2Dictionary hash differs are removed
				// and re-appended, which moves them to the end. Codes absent from the new list are
				// removed. For example, old {A,B} with new {B changed, C} ends as {B new, C}.
				var dicOld = GetDic(Customers);

				foreach (var cusNew in newVM)
				{
					if (!dicOld.TryGetValue(cusNew.CustomerCode, out var cusOld))
					{
						Customers.Add(cusNew);
					}
					else if (cusNew.Obj2Dictionary(false).GetHashCode() != cusOld.Obj2Dictionary(false).GetHashCode())
					{
						Customers.Remove(cusOld);
						Customers.Add(cusNew);
					}
				}

				var dicNew = GetDic(newVM);
				foreach (var cus in dicOld.Values.ToList())
				{
					if (!dicNew.ContainsKey(cus.CustomerCode))
					{
						Customers.Remove(cus);
					}
				}
			}

			AI.Done();
		}
		/// <summary>
		/// Maps CustomerCode to customer; when codes are duplicated, the first item wins.
		/// </summary>
		private Dictionary<string, CUSInfo> GetDic(ICollection pList)
		{
			var dicOld = new Dictionary<string, CUSInfo>();
			foreach (CUSInfo cus in pList)
			{
				if (!dicOld.ContainsKey(cus.CustomerCode))
				{
					dicOld.Add(cus.CustomerCode, cus);
				}
			}

			return dicOld;
		}
	}
}
