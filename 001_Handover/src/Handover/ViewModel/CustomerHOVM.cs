/*
 * Keeps an observable list of handover customers in step with the latest filtered fetch by merging
 * changes into it rather than replacing it, so bound views see only adds and removes.
 * ReloadDataAsync starts a wait indicator, has a CustomerHandover object load the list with the
 * given filters, then reconciles by CustomerId using lookups built by GetDic. During the call the
 * cached indicator is swapped for the fetcher's own, so later reads of AI return that one.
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
using JALRATO.Interfaces;
using System.Collections;

namespace Handover.ViewModel
{
	public class CustomerHOVM
	{
		ActivityIndicatorModel _AI;

		public ObservableCollection<CustomerHandover.CustomerHO> Customers;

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
		/// <summary>
		/// There are three cases. An empty fetch clears the list. An empty list takes every fetched
		/// item in order. Otherwise, unseen ids are appended, entries whose Obj2Dictionary(false)
		/// hash differs are removed and re-added at the end, and ids absent from the fetch are
		/// removed.
		/// </summary>
		public async Task ReloadDataAsync(Dictionary<string, string> pFilters)
		{

			if (Customers == null) { Customers = new ObservableCollection<CustomerHandover.CustomerHO>(); }
			var waiting = AI;
			waiting.Wait(JALRATO.Helper.ResStrConst.LoadingItem("Customers"), "...");
			var customerHandover = new CustomerHandover();
			// After this line AI returns the fetcher's indicator. The final AI.Done ends that one,
			// while waiting still ends the first.
			_AI = customerHandover.AI;
			customerHandover.SetParameters(pFilters);
			var newVM = await customerHandover.GetBOListAsync();
			if (newVM.Count == 0)
			{
				Customers.Clear();
			}
			else if (Customers.Count == 0)
			{
				foreach (var item in newVM)
				{
					Customers.Add(item as CustomerHandover.CustomerHO);
				}
			}
			else
			{
				var dicOld = GetDic(Customers);

				foreach (CustomerHandover.CustomerHO cusNew in newVM)
				{
					if (!dicOld.TryGetValue(cusNew.CustomerId, out var cusOld))
					{
						Customers.Add(cusNew as CustomerHandover.CustomerHO);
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
					if (!dicNew.ContainsKey(cus.CustomerId))
					{
						Customers.Remove(cus);
					}
				}
			}

			waiting.Done();
			AI.Done();
		}
		/// <summary>
		/// Keys the items by CustomerId, and the first item with a given id wins. For example, ids
		/// A, B, A give two keys and keep the first A. Any element that is not a CustomerHO fails
		/// the cast in the loop.
		/// </summary>
		private Dictionary<string, CustomerHandover.CustomerHO> GetDic(ICollection pList)
		{
			var dicOld = new Dictionary<string, CustomerHandover.CustomerHO>();
			foreach (CustomerHandover.CustomerHO cus in pList)
			{
				if (!dicOld.ContainsKey(cus.CustomerId))
				{
					dicOld.Add(cus.CustomerId, cus);
				}
			}

			return dicOld;
		}
	}
}
