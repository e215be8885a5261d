/*
 * Builds the offline handover list from local storage. It creates one UnitHandOver per stored
 * HOCHK info and gives each one the apartment info from local APTM records with the same
 * PropertyId. LoadAsync finishes synchronously and replaces the contents of Items in place.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Csla;
using JALRATO.CORE;
using JALRATO.ViewModel;
using JALRATO.Services.UI;
using System.Threading.Tasks;
using JALRATO.BO.RE;
using System.Collections.ObjectModel;
using static JALRATO.BO.RE.HandOverStatus;
using JALRATO.Helper.Extension;


namespace Handover.Model
{
	[Serializable]
	public class OfflineHOsVM : EBO<OfflineHOsVM>, IViewModel
	{
		public ObservableCollection<UnitHandOver> Items = new ObservableCollection<UnitHandOver>();


		[Csla.RunLocalAttribute]
		[Csla.Create]
		private void Create()
		{
		}

		public static OfflineHOsVM NewVM()
		{
			return DataPortal.Create<OfflineHOsVM>();
		}

		void IViewModel.SetParamaters(Dictionary<string, string> pParam)
		{
		}

		Task IViewModel.LoadAsync()
		{
			var hochkList = HOCHKInfoList.GetInfoList_FromLocalStorage(null).Select(info =>
			{
				return UnitHandOver.GetUnitHandOverFor(info);

			}).ToList();

			var dicFilters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			dicFilters.InsertUpdate("LOCATION_ID", "<>!");
			dicFilters.Add("Status", "<>Cancel");
			// APTM records are grouped per PropertyId with the highest LineNo first, so
			// FirstOrDefault picks that record. Only the first unit with a matching PropertyId
			// receives it, because the inner loop breaks on the first match.
			foreach (var item in (APTMInfoList.GetInfoList_FromLocalStorage(dicFilters)
				.OrderBy(ap => ap.PropertyId).ThenByDescending(ap => ap.LineNo)
				.GroupBy(ap => ap.PropertyId)
				.Select(gr => (propertyId: gr.Key, APTMs: gr))
				))
			{
				foreach (var item2 in hochkList)
				{
					if (item2.PropertyId == item.propertyId)
					{
						var apInfo = item.APTMs.FirstOrDefault();
						if (apInfo == null) { break; }
						item2._APTMInfo = apInfo;
						break;
					}
				}
			}


			// Clearing and refilling keeps the same ObservableCollection instance, so holders of
			// Items get change notifications rather than a new object.
			Items.Clear();
			foreach (var item in hochkList)
			{
				Items.Add(item);
			}

			return Task.CompletedTask;
		}
	}
}
