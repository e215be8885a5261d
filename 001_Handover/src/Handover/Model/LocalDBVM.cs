/*
 * View model for creating, updating or repairing the local database of the current entity.
 * LoadAsync reads the stored record for EntityInfo.CurrentBECode and derives IsLocalEntityExists
 * from its Description. CreateLocalDBAsync relies on that flag, so LoadAsync must have run first.
 * Online it runs CreateLocalDB and reloads; offline it runs RepairLocalDB instead.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Csla;
using JALRATO;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.ViewModel;
using JALRATO.BO.PS;
using JALRATO.Helper;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using JALRATO.Database;

namespace Handover.Model
{
    [Serializable]
    public class LocalDBVM : EBO<LocalDBVM>, IViewModel
    {
        public static readonly PropertyInfo<string> EntityProperty = RegisterProperty<string>(c => c.Entity);

        public string Entity
        {
            get => GetProperty(EntityProperty); 
            set => SetProperty(EntityProperty, value); 
        }
        public static readonly PropertyInfo<string> EntityNameProperty = RegisterProperty<string>(c => c.EntityName);
        public string EntityName
        {
            get { return GetProperty(EntityNameProperty); }
            set { SetProperty(EntityNameProperty, value); }
        }
        public static readonly PropertyInfo<bool> IsLocalEntityExistsProperty = RegisterProperty<bool>(c => c.IsLocalEntityExists, "");
        public bool IsLocalEntityExists
        {
            get { return GetProperty(IsLocalEntityExistsProperty); }
            set { SetProperty(IsLocalEntityExistsProperty, value); }
        }

        public static LocalDBVM NewLocalDBVM()
        {
            return DataPortal.Create<LocalDBVM>();
        }

        async Task IViewModel.LoadAsync()
        {
            string theOnlineEntityCode = EntityInfo.CurrentBECode;

            // The stored record is fetched by entity code through a new DB instance; its
            // Description becomes EntityName.
            DB theDB = await ((ISupportLocalStorage)await DB.NewDBAsync("")).FetchFromLocalStorageAsync(theOnlineEntityCode) as DB;
            Entity = theOnlineEntityCode;
            EntityName = theDB.Description;
            // A null or empty Description counts as no local database.
            IsLocalEntityExists = !string.IsNullOrEmpty(EntityName);
        }

        void IViewModel.SetParamaters(Dictionary<string, string> pParam) { }

        public async Task CreateLocalDBAsync()
        {
            try
            {
                // While offline the create command is not attempted; the repair path runs and the
                // method returns.
                if (AppConfig.IsOffline)
                {
                    await RepairLocalDBAsync();
                    return;
                }

                base.AI.Wait("Preparing Local DB", EntityInfo.CurrentBECode);
                // The flag is read before the command runs so the closing message can tell an
                // update from a creation; the reload afterwards changes it.
                bool IsEntityExists = IsLocalEntityExists;

                // Commad to create local entity
                CreateLocalDB theCommand = new CreateLocalDB();

                // Run command
                CmdArg theCmdArg = new CmdArg("");
                // $noalert is sent only when the local database already exists.
                if (IsEntityExists)
                    theCmdArg.Merge("$noalert", "Y", true);

                await ((IRunable)theCommand).RunAsync(theCmdArg);

                // Refresh viewmodel 
                await ((IViewModel)this).LoadAsync();

                // Display message
                if (IsEntityExists)
                    AlertService.Toast(string.Format(Voca.Translate("Local Database {0} has been updated"), EntityInfo.CurrentBECode));
                else
                    AlertService.Toast(string.Format(Voca.Translate("Local Database {0} has been created"), EntityInfo.CurrentBECode));
            }
            catch (Exception theException)
            {
                AlertService.ShowError(theException);
            }
        }

        #region Local method
        
        /// <summary>
        /// Always sends $noalert and reports the database as updated only when the command
        /// succeeds; a failure shows the error instead.
        /// </summary>
        private async Task RepairLocalDBAsync()
        {
            try
            {
                RepairLocalDB theCommand = new RepairLocalDB();
                CmdArg theCmdArg = new CmdArg(typeof(RepairLocalDB).ToString());

                theCmdArg.Merge("$noalert", "Y", true);

                await ((IRunable)theCommand).RunAsync(theCmdArg);

                AlertService.Toast(string.Format(Voca.Translate("Local Database {0} has been updated"), EntityInfo.CurrentBECode));
            }
            catch (Exception theException)
            {
                AlertService.ShowError(theException);
            }
        }

        #endregion
    }
}
