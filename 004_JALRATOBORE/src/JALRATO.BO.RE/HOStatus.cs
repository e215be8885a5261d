/*
 * Edits one HOStatus entry, which is stored as a LOOKUP record in the "HOSTATUS" category. Loading
 * reads a LOOKUPInfo through LOOKUPInfoList and copies its fields into the properties. Saving
 * finds or creates the matching LOOKUP record, copies the properties back, saves that record and
 * clears the HOStatusInfoList cache. New objects come from the DataPortal with a Criteria that
 * carries the entity code and the key, and rules are checked both at creation and on copy.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Csla;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Interfaces;
using JALRATO.CORE.Interfaces;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using System.ComponentModel;

namespace JALRATO.BO.RE
{
    [DB(TableName = "pbs_LOOKUP/HOSTATUS")]
    [Serializable]
    public class HOStatus : EBO<HOStatus>, IDocLink, IEditable, ISupportLocalStorage
    {
        /// <summary>
        /// Reads the base EntityCode and writes through SetEntity, so creation and copy can switch
        /// the entity with one assignment.
        /// </summary>
        private String DTB { get => base.EntityCode; set => SetEntity(value); }

        /// <summary>
        /// Code is the key: GetIdValue returns it, and it becomes the LOOKUP Code. Its private
        /// setter uses LoadProperty, so it does not mark the object dirty.
        /// </summary>
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        /// <summary>
        /// Gets or sets the HOStatus Code.
        /// </summary>
        [DataObjectField(true, false)]
        [CellInfo(Tips = "HOStatus Code")]
        public string Code
        {
            get { return GetProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        [CellInfo(Tips = "HOStatus Name")]
        [Rule(Required = true)]
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
        /// <summary>
        /// Gets or sets the ExtDescription.
        /// </summary>
        [CellInfo(Tips = "HOStatus in other language")]
        public string ExtDescription
        {
            get { return GetProperty(ExtDescriptionProperty); }
            set { SetProperty(ExtDescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> SortingProperty = RegisterProperty<string>(c => c.Sorting);
        /// <summary>
        /// Gets or sets the Sorting.
        /// </summary>
        [CellInfo("JALRATO.BO.CRM.Country", Tips = "For sorting in output report")]
        public string Sorting
        {
            get { return GetProperty(SortingProperty); }
            set { SetProperty(SortingProperty, value); }
        }

        /// <summary>
        /// Return the pointer object Id Value, will be used by ID propery for unique Id of the object
        /// </summary>
        protected override object GetIdValue()
        {
            return Code;
        }

        #region "Public Static"

        /// <summary>
        /// An existing code in the HOSTATUS category goes to ExceptionThower.BusinessRuleStop.
        /// Otherwise DataPortal_Create builds the object with the GetDTB() entity and the given
        /// code.
        /// </summary>
        public static async Task<HOStatus> NewHOStatusAsync(string pCode)
        {
            if (await ExistsAsync(pCode)) ExceptionThower.BusinessRuleStop(ResStrConst.HaveNoAccess(nameof(HOStatus), pCode));

            return await DataPortal.CreateAsync<HOStatus>(new Criteria
            {
                DB = GetDTB(),
                Code = pCode,
            });
        }
        #endregion

        #region "Factory"


        /// <summary>
        /// Loads a HOStatus object from the database, based on given code.
        /// </summary>
        /// <param name="pCode">The code.</param>
        public static async Task<HOStatus> GetHOStatusAsync(string pCode)
        {
            // A missing code yields a freshly created object rather than null, so callers get an
            // object in both cases.
            LOOKUPInfo info = await LOOKUPInfoList.GetLOOKUPInfoAsync("HOSTATUS", pCode);
            if (info == null)
            {
                return DataPortal.Create<HOStatus>();
            }
            else
            {
                var rec = SysLookup2HOStatus(info);
                rec.MarkOld();
                return rec;
            }
        }

        /// <summary>
        /// Maps lookup columns to properties: Descriptn to Description, LookupAlt to Sorting and
        /// Descriptn1 to ExtDescription. The save and local-storage paths write the same pairs
        /// back.
        /// </summary>
        private static HOStatus SysLookup2HOStatus(LOOKUPInfo info)
        {
            HOStatus HOStatus = DataPortal.Create<HOStatus>();

            HOStatus.Code = info.Code;
            HOStatus.Description = info.Descriptn;
            HOStatus.Sorting = info.LookupAlt;
            HOStatus.ExtDescription = info.Descriptn1;
            return HOStatus;
        }

        /// <summary>
        /// To delete new/existing HOStatus from the database.
        /// </summary>
        /// <param name="pCode"></param>
        public static async Task DeleteHOStatusAsync(string pCode)
        {
            // Removes only the lookup row, then clears the list cache so the next HOStatusInfoList
            // read reloads.
            await LOOKUP.DeleteLOOKUPAsync("HOSTATUS", pCode);
            HOStatusInfoList.InvalidateCache();
        }


        /// <summary>
        /// To update the existing HOStatus with lookup.
        /// To create a new HOStatus.
        /// </summary>
        async Task<IEditable> IEditable.SaveBOAsync()
        {
            // An unchanged object goes to ExceptionThower.NotDirty, and one that is not savable,
            // for example because it breaks the Required rule, throws a ValidationException. In
            // either case no LOOKUP record is touched.
            if (!this.IsDirty) ExceptionThower.NotDirty(ResStrConst.NotDirty(this));

            if (!(this as Csla.Core.BusinessBase).IsSavable) throw new Csla.Rules.ValidationException(ResStrConst.NotSavable(this));

            // Gets the LOOKUP record keyed by category and Code, or creates it, so one call serves
            // insert and update. Key names match case-insensitively.
            LOOKUP newrecord = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"LookupCategory", "HOSTATUS"},
                    {"Code", Code }
                }
            ) as LOOKUP;

            newrecord.Descriptn = Description;
            newrecord.Descriptn1 = ExtDescription;
            newrecord.LookupAlt = Sorting;

            IEditable newHOStatus = null;
            // The LOOKUP record is saved only when it is savable, for example when the copied
            // values changed it; otherwise null is returned. When it is saved, the result is the
            // saved LOOKUP, not this HOStatus.
            if ((newrecord as Csla.Core.BusinessBase).IsSavable)
            {
                newHOStatus = await ((newrecord as IEditable).SaveBOAsync()) as IEditable;
            }

            // In batch saving mode the cache is not cleared here and keeps its loaded items.
            if (!Ctx.IsBatchSavingMode)
            {
                HOStatusInfoList.InvalidateCache();
            }

            // ApplyEdit commits open edit levels and MarkClean clears IsDirty, so saving again
            // without a change reaches the NotDirty gate.
            ApplyEdit();
            MarkClean();

            return newHOStatus;

        }

        public static async Task<bool> ExistsAsync(string pHOStatus)
        {
            return (await LOOKUP.ExistsAsync("HOSTATUS", pHOStatus));
        }
        public async Task<HOStatus> CopyBOAsync(string pHOStatus)
        {
            if (await ExistsAsync(pHOStatus)) ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().LanletecCommandDesc()));

            // The clone is moved to the HOStatus master entity, given the new code and marked new.
            // Its rules are then rechecked so its validity matches the copied values.
            var newBO = this.Clone();
            newBO.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(HOStatus));
            newBO.Code = pHOStatus;
            newBO.MarkNew();
            newBO.BusinessRules.CheckRules();
            newBO.ApplyEdit();
            return newBO;

        }
        #endregion

        #region "Factory Method Impl"


        /// <summary>
        /// Create new HOStatus criteria.
        /// </summary>

        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code, "");
            public string Code
            {
                get
                {
                    return ReadProperty<string>(CodeProperty);
                }
                set
                {
                    LoadProperty<string>(CodeProperty, value);
                }
            }

        }


        /// <summary>
        /// Create a new HOStatus after the business rule checking And Load the default values from database.
        /// </summary>

        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Defaults come first so they cannot overwrite the entity and code set after them.
            // CheckRules then leaves a new object unsavable until Description is filled.
            SetDefaultValues();

            DTB = criteria.DB;
            Code = criteria.Code;

            BusinessRules.CheckRules();

        }


        #endregion


        #region Local Storage

        async Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            // The SQLite connection is disposed when the block ends, after the LOOKUP copy
            // completes.
            using (SqliteProvider.GetConnection())
            {

                LOOKUP newrecord = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"LookupCategory", "HOSTATUS"},
                        {"Code", Code }
                    }
                ) as LOOKUP;

                newrecord.Descriptn = Description;
                newrecord.Descriptn1 = ExtDescription;
                newrecord.LookupAlt = Sorting;

                // Writes a LOOKUP record with the same category, key and field mapping as
                // SaveBOAsync into local storage.
                await (newrecord as ISupportLocalStorage).CopyToLocalStorageAsync();
            }
        }


        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            return Task.CompletedTask;
        }

        async  Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            // An unknown id returns a new object, as GetHOStatusAsync does.
            return await GetHOStatusAsync(pObjectId);
        }


        #endregion
    }
}
