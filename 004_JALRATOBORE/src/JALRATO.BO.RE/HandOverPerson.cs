/*
 * Edits one hand-over person, stored as a LOOKUP record in the "CRM_RESRC" category and keyed by
 * EmplCode. Loading maps a LOOKUPInfo into the properties. Saving finds or creates the matching
 * LOOKUP record, copies the properties back, saves it and clears the HandOverPersonInfoList cache.
 * New objects come from the DataPortal with a Criteria holding the entity code and EmplCode. Local
 * storage writes the same LOOKUP mapping, taken either from this object or from a
 * HandOverPersonInfo.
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
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using System.ComponentModel;

namespace JALRATO.BO.RE
{
    [DB(TableName = "pbs_LOOKUP/CRM_RESRC")]
    [Serializable]
    public class HandOverPerson : EBO<HandOverPerson>, IDocLink, IEditable, ISupportLocalStorage
    {
        /// <summary>
        /// Reads the base EntityCode and writes through SetEntity, which creation and copy use to
        /// set the entity.
        /// </summary>
        private String DTB { get => base.EntityCode; set => SetEntity(value); }

        /// <summary>
        /// EmplCode is the key: GetIdValue returns it, and it becomes the LOOKUP Code. Its private
        /// setter uses LoadProperty, so setting it does not mark the object dirty.
        /// </summary>
        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);
        /// <summary>
        /// Gets or sets the HandOverPerson Code.
        /// </summary>
        [DataObjectField(true, false)]
        [CellInfo("JALRATO.BO.HR.EMP", Tips = "HandOverPerson Code")]
        public string EmplCode
        {
            get { return GetProperty(EmplCodeProperty); }
            private set { LoadProperty(EmplCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        [CellInfo(Tips = "HandOverPerson Name")]
        [Rule(Required = true)]
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
        /// <summary>
        /// Gets or sets the ExtDescription.
        /// </summary>
        [CellInfo(Tips = "HandOverPerson in other language")]
        public string ExtDescription
        {
            get { return GetProperty(ExtDescriptionProperty); }
            set { SetProperty(ExtDescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend);
        /// <summary>
        /// Gets or sets the  Suspend .
        /// </summary>
        [CellInfo(Tips = "For sorting in output report")]
        public string Suspend
        {
            get { return GetProperty(SuspendProperty); }
            set { SetProperty(SuspendProperty, value); }
        }

        /// <summary>
        /// Return the pointer object Id Value, will be used by ID propery for unique Id of the object
        /// </summary>
        protected override object GetIdValue()
        {
            return EmplCode;
        }

        #region "Public Static"

        /// <summary>
        /// An EmplCode already in CRM_RESRC goes to ExceptionThower.BusinessRuleStop. Otherwise
        /// DataPortal_Create builds the object with the GetDTB() entity and that code.
        /// </summary>
        public static async Task<HandOverPerson> NewHandOverPersonAsync(string pCode)
        {
            if (await ExistsAsync(pCode)) ExceptionThower.BusinessRuleStop(ResStrConst.HaveNoAccess(nameof(HandOverPerson), pCode));

            return await DataPortal.CreateAsync<HandOverPerson>(new Criteria
            {
                DB = GetDTB(),
                EmplCode = pCode,
            });
        }
        #endregion

        #region "Factory"


        /// <summary>
        /// Loads a HandOverPerson object from the database, based on given code.
        /// </summary>
        /// <param name="pCode">The code.</param>
        public static async Task<HandOverPerson> GetHandOverPersonAsync(string pCode)
        {
            // A code with no entry returns a freshly created object instead of null.
            LOOKUPInfo info = await LOOKUPInfoList.GetLOOKUPInfoAsync("CRM_RESRC", pCode);
            if (info == null)
            {
                return DataPortal.Create<HandOverPerson>();
            }
            else
            {
                var rec = SysLookup2HandOverPerson(info);
                // MarkOld flags the mapped object as existing rather than new once the setters
                // have run.
                rec.MarkOld();
                return rec;
            }
        }

        /// <summary>
        /// Maps lookup columns to properties: Descriptn to Name, Status to Suspend and Descriptn1
        /// to ExtDescription. The save and both local-storage writers use the reverse mapping.
        /// </summary>
        private static HandOverPerson SysLookup2HandOverPerson(LOOKUPInfo info)
        {
            HandOverPerson HandOverPerson = DataPortal.Create<HandOverPerson>();

            HandOverPerson.EmplCode = info.Code;
            HandOverPerson.Name = info.Descriptn;
            HandOverPerson.Suspend = info.Status;
            HandOverPerson.ExtDescription = info.Descriptn1;
            return HandOverPerson;
        }

        /// <summary>
        /// To delete new/existing HandOverPerson from the database.
        /// </summary>
        /// <param name="pCode"></param>
        public static async Task DeleteHandOverPersonAsync(string pCode)
        {
            // Removes the lookup row, then clears the list cache so later reads reload.
            await LOOKUP.DeleteLOOKUPAsync("CRM_RESRC", pCode);
            HandOverPersonInfoList.InvalidateCache();
        }


        /// <summary>
        /// To update the existing HandOverPerson with lookup.
        /// To create a new HandOverPerson.
        /// </summary>
        async Task<IEditable> IEditable.SaveBOAsync()
        {
            // An unchanged object goes to ExceptionThower.NotDirty. An unsavable one, such as one
            // with an empty Name that breaks the Required rule, throws a ValidationException
            // before any LOOKUP work.
            if (!this.IsDirty) ExceptionThower.NotDirty(ResStrConst.NotDirty(this));

            if (!(this as Csla.Core.BusinessBase).IsSavable) throw new Csla.Rules.ValidationException(ResStrConst.NotSavable(this));

            // Gets or creates the LOOKUP record keyed by category and EmplCode, so the same path
            // handles insert and update.
            LOOKUP newrecord = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"LookupCategory", "CRM_RESRC"},
                    {"Code", EmplCode }
                }
            ) as LOOKUP;

            newrecord.Descriptn = Name;
            newrecord.Descriptn1 = ExtDescription;
            newrecord.Status = Suspend;

            IEditable newHandOverPerson = null;
            // The LOOKUP record is saved only when savable, and its saved result, not this object,
            // is returned. When nothing was saved, the result is null.
            if ((newrecord as Csla.Core.BusinessBase).IsSavable)
            {
                newHandOverPerson = await ((newrecord as IEditable).SaveBOAsync()) as IEditable;
            }

            // In batch saving mode the list cache is left untouched.
            if (!Ctx.IsBatchSavingMode)
            {
                HandOverPersonInfoList.InvalidateCache();
            }

            // Commits edit levels and clears IsDirty, so an immediate second save reaches the
            // NotDirty gate.
            ApplyEdit();
            MarkClean();

            return newHandOverPerson;

        }

        public static async Task<bool> ExistsAsync(string pHandOverPerson)
        {
            return (await LOOKUP.ExistsAsync("CRM_RESRC", pHandOverPerson));
        }

        public async Task<HandOverPerson> CopyBOAsync(string pHandOverPerson)
        {
            // An existing target code goes to ExceptionThower.BusinessRuleStop before any cloning.
            if (await ExistsAsync(pHandOverPerson)) ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().LanletecCommandDesc()));

            // The clone gets the HandOverPerson master entity and the new key, is marked new, and
            // has its rules rechecked so its validity matches the copied values.
            var newBO = this.Clone();
            newBO.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(HandOverPerson));
            newBO.EmplCode = pHandOverPerson;
            newBO.MarkNew();
            newBO.BusinessRules.CheckRules();
            newBO.ApplyEdit();
            return newBO;

        }
        #endregion

        #region "Factory Method Impl"


        /// <summary>
        /// Create new HandOverPerson criteria.
        /// </summary>

        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// EmplCode defaults to an empty string when the Criteria is built without one.
            /// </summary>
            public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode, "");
            public string EmplCode
            {
                get
                {
                    return ReadProperty<string>(EmplCodeProperty);
                }
                set
                {
                    LoadProperty<string>(EmplCodeProperty, value);
                }
            }

        }


        /// <summary>
        /// Create a new HandOverPerson after the business rule checking And Load the default values from database.
        /// </summary>

        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Defaults are applied before the entity and key so they cannot overwrite them.
            // CheckRules then leaves the object unsavable until Name is set.
            SetDefaultValues();

            DTB = criteria.DB;
            EmplCode = criteria.EmplCode;

            BusinessRules.CheckRules();

        }


        #endregion

        #region Local Storage

        /// <summary>
        /// Builds the LOOKUP record from the current property values and hands it to the LOOKUP
        /// local-storage copy.
        /// </summary>
        async Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            LOOKUP newrecord = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"LookupCategory", "CRM_RESRC"},
                    {"Code", EmplCode }
                }
            ) as LOOKUP;

            newrecord.Descriptn = Name;
            newrecord.Descriptn1 = ExtDescription;
            newrecord.Status = Suspend;
            await (newrecord as ISupportLocalStorage).CopyToLocalStorageAsync();
        }

        /// <summary>
        /// Builds the LOOKUP record from a read-only HandOverPersonInfo, so an editable
        /// HandOverPerson does not have to be loaded first.
        /// </summary>
        public static async Task CopyToLocalStorageFromAsync(HandOverPersonInfo info)
        {
            LOOKUP newrecord = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"LookupCategory", "CRM_RESRC"},
                    {"Code", info.EmplCode }
                }
            ) as LOOKUP;

            newrecord.Descriptn = info.Name;
            newrecord.Descriptn1 = info.ExtDescription;
            newrecord.Status = info.Suspend;
            await (newrecord as ISupportLocalStorage).CopyToLocalStorageAsync();
        }

        async Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            // An unknown id gives a new object, as GetHandOverPersonAsync does.
            return await GetHandOverPersonAsync(pObjectId);
        }


        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            // Deleting from local storage does nothing and completes at once.
            return Task.CompletedTask;
        }




        #endregion
    }
}
