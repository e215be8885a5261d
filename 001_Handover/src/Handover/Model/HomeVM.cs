/*
 * Home-screen view model holding the current entity code and the number of hand-overs kept in
 * local storage. Create fills Entity from EntityInfo.CurrentBECode, and LoadAsync, reached only
 * through the IViewModel interface, refreshes OfflineHOs.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Csla;
using JALRATO.CORE;
using JALRATO.ViewModel;
using static JALRATO.Ctx;
using JALRATO.BO.RE;

namespace Handover.Model
{
    [Serializable]
    public class HomeVM : EBO<HomeVM>, IViewModel
    {
        public static readonly PropertyInfo<string> EntityProperty = RegisterProperty<string>(c => c.Entity, "", "");
        public string Entity
        {
            get { return GetProperty(EntityProperty); }
            set { SetProperty(EntityProperty, value); }
        }
        public static readonly PropertyInfo<string> OfflineHOsProperty = RegisterProperty<string>(c => c.OfflineHOs, "", "");
        public string OfflineHOs
        {
            get { return GetProperty(OfflineHOsProperty); }
            set { SetProperty(OfflineHOsProperty, value); }
        }

        [RunLocal, Create]
        void Create()
        {
            Entity = EntityInfo.CurrentBECode;
        }

        #region IViewModel Members

        public static HomeVM GetHomeVM()
        {
            return DataPortal.Create<HomeVM>();
        }

        Task IViewModel.LoadAsync()
        {
            // Runs synchronously and returns a completed task. Any exception while reading local
            // storage is swallowed and leaves OfflineHOs unchanged.
            try
            {
                // Get Offline HO List
                var theOfflineHOList = HOCHKInfoList.GetInfoList_FromLocalStorage((Dictionary<string, string>)null);
                // A count of 0 becomes an empty string and 3 becomes "3", so the text stays blank
                // when nothing is stored offline.
                OfflineHOs = theOfflineHOList.Count == 0 ? "" : theOfflineHOList.Count.ToString();
            }
            catch (Exception)
            {
            }
            return Task.CompletedTask;
        }

        void IViewModel.SetParamaters(Dictionary<string, string> pParam)
        { }

        #endregion
    }
}
