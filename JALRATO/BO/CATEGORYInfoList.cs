using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Csla;
using JALRATO.Interfaces;

namespace JALRATO.BO
{
    /// <summary>
    /// The analysis categories of the entity (their code and description), kept as the lookup values of category
    /// "CATEGORY" (<see cref="LOOKUPInfoList"/>). Captions of analysis fields name them.
    /// </summary>
    [Serializable]
    public class CATEGORYInfoList : ReadOnlyListBase<CATEGORYInfoList, LOOKUPInfo>
    {
        public const string LookupCategory = "CATEGORY";

        public static bool ContainsCode(string pCode)
        {
            return !string.IsNullOrEmpty(pCode) && LOOKUPInfoList.GetLOOKUPInfo(LookupCategory, pCode) != null;
        }

        /// <summary>The category; an empty one with the code when it does not exist.</summary>
        public static LOOKUPInfo GetCATEGORYInfo(string pCode)
        {
            return LOOKUPInfoList.GetLOOKUPInfo(LookupCategory, pCode, true);
        }

        /// <summary>All the categories (of the connected database); <paramref name="pFilters"/> (may be null) narrows nothing yet.</summary>
        public static Task<CATEGORYInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return DataPortal.FetchAsync<CATEGORYInfoList>(Ctx.EntityInfo.GetMasterEntityCode(typeof(LOOKUP)));
        }

        private void DataPortal_Fetch(string pDTB)
        {
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            foreach (var item in LOOKUPInfoList.GetLOOKUPInfoList_ByCategory(LookupCategory, false)) Add(item);
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }

        /// <summary>Writes the categories into the device's local database.</summary>
        public Task CopyToLocalStorageAsync()
        {
            var dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(LOOKUP));
            foreach (var item in this) LOOKUP.CopyToLocalStorage(dtb, LookupCategory, item, item.Descriptn1);
            return Task.CompletedTask;
        }
    }
}
