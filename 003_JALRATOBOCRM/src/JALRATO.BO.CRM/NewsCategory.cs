/*
 * Edits a news category that is stored as a row of the shared lookup table under category
 * CRM_NWSCAT, not in a table of its own. Static methods create a new category after an existence
 * check, load one by mapping a LOOKUPInfo row, and delete one by code; CopyBOAsync clones one
 * under a new code. SaveBOAsync finds or creates the matching LOOKUP object, copies the fields
 * onto it and saves it. Outside batch saving mode it then invalidates the NewsCategoryInfoList
 * cache so read-only lists reload.
 */
using System;
using Csla;
using Csla.Serialization;
using System.Collections.Generic;


using System.Threading.Tasks;

using JALRATO.Helper;

using JALRATO.Helper.Exceptions;
using JALRATO.CORE;
using JALRATO.Interfaces;

namespace JALRATO.BO.CRM
{
    [Serializable]
    [DBAttribute(TableName = "pbs_LOOKUP/CRM_NWSCAT")]
    public class NewsCategory : EBO<NewsCategory>, IEditable
    {
        /// <summary>
        /// Private alias for the entity code held by the base class; it is set from the criteria on
        /// create and from GetDTB when copying.
        /// </summary>
        private string DTB { get { return EntityCode; } set { SetEntity(value); } }

        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public static readonly PropertyInfo<string> OtherNameProperty = RegisterProperty<string>(c => c.OtherName);
        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        /// <summary>
        /// Suspend defaults to an empty string, while the other fields start as null.
        /// </summary>
        public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend, string.Empty);

        [System.ComponentModel.DataObjectField(true, false)]
        [CORE.Annotation.CellInfoAttribute(Tips = "NewsCategory Code")]
        [Rule(Required = true)]
        public string Code
        {
            get { return GetProperty(CodeProperty); }
            // The setter is private and uses LoadProperty, so Code is assigned only by the create,
            // mapping and copy paths, without running rules or change tracking.
            private set { LoadProperty(CodeProperty, value); }
        }

        [CORE.Annotation.CellInfoAttribute(Tips = "NewsCategory Name")]
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        [CORE.Annotation.CellInfoAttribute(Tips = "NewsCategory in other language")]
        public string OtherName
        {
            get { return GetProperty(OtherNameProperty); }
            set { SetProperty(OtherNameProperty, value); }
        }

        [CORE.Annotation.CellInfoAttribute(Tips = "For sorting in output report")]
        public string Dag
        {
            get { return GetProperty(DagProperty); }
            set { SetProperty(DagProperty, value); }
        }

        [CORE.Annotation.CellInfoAttribute(CellCaption = "Suspend", Tips = "S-Suspend/ C-Close")]
        public string Suspend
        {
            get { return GetProperty(SuspendProperty); }
            set { SetProperty(SuspendProperty, value); }
        }

        protected override object GetIdValue() { return Code; }

        /// <summary>
        /// Raises a business-rule stop if a lookup row with this code already exists; otherwise
        /// DataPortal_Create builds the object from the current entity code and the given code.
        /// </summary>
        public static async Task<NewsCategory> NewNewsCategoryAsync(string pCode)
        {
            if (await ExistsAsync(pCode) == true)
                ExceptionThower.BusinessRuleStop(ResStrConst.HaveNoAccess("NewsCategory", pCode));

            return await Csla.DataPortal.CreateAsync<NewsCategory>(
                new Criteria() { DB = NewsCategory.GetDTB(), Code = pCode });
        }

        public static async Task<NewsCategory> GetNewsCategoryAsync(string pCode)
        {
            var udc = await LOOKUPInfoList.GetLOOKUPInfoAsync("CRM_NWSCAT", pCode, false);
            if (udc != null)
            {
                // MarkOld flags the object as existing and, in CSLA, also clears the dirty state
                // left by the mapping assignments, so saving it unchanged is refused as not dirty.
                var result = SysLookup2NewsCategory(udc); result.MarkOld();
                return result;
            }

            // An unknown code returns a blank new object with no code, not null.
            return Csla.DataPortal.Create<NewsCategory>();
        }

        /// <summary>
        /// Maps lookup columns onto category fields: Descriptn to Name, Descriptn1 to OtherName,
        /// LookupAlt to Dag, Status to Suspend; SaveBOAsync writes them back the same way.
        /// </summary>
        static NewsCategory SysLookup2NewsCategory(LOOKUPInfo info)
        {
            var result = Csla.DataPortal.Create<NewsCategory>();
                        result.Code = info.Code;
            result.Name = info.Descriptn;
            result.Dag = info.LookupAlt;
            result.OtherName = info.Descriptn1;
            result.Suspend = info.Status;
            return result;
        }

        public static async Task DeleteNewsCategoryAsync(string pCode)
        {
            await LOOKUP.DeleteLOOKUPAsync("CRM_NWSCAT", pCode);
            // Every delete invalidates the cache, while saves skip this in batch saving mode.
            NewsCategoryInfoList.InvalidateCache();
        }

        async Task<IEditable> IEditable.SaveBOAsync()
        {
            // A clean object is refused first, then one that breaks its rules, before any lookup
            // row is fetched.
            if (IsDirty == false)
                ExceptionThower.NotDirty(ResStrConst.NotDirty(this));

            if (IsSavable == false)
                throw new Csla.Rules.ValidationException(ResStrConst.NotSavable(this));
               
            // Keys match without regard to case; category plus code identify the single lookup
            // row.
            var crit = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            crit.Add("LookupCategory", "CRM_NWSCAT");
            crit.Add("Code", Code);
            // Returns the existing lookup row for this code or a new one, so the same path covers
            // inserts and updates.
            LOOKUP newItem = await JALRATO.BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", crit) as LOOKUP;

            newItem.Descriptn = Name;
            newItem.Descriptn1 = OtherName;
            newItem.LookupAlt = Dag;
            newItem.Status = Suspend;

            IEditable result = null;
            // If the lookup object is not savable, nothing is written and the method returns null.
            if (newItem.IsSavable)
                result = await ((IEditable)newItem).SaveBOAsync();

            // In batch saving mode the cache is left alone, so cached lists can hold old entries
            // until it is invalidated.
            if (JALRATO.Ctx.IsBatchSavingMode == false)
                NewsCategoryInfoList.InvalidateCache();
            

            // Commits edit levels and clears dirty flags even when nothing was written, so an
            // immediate second save hits the not-dirty check.
            base.ApplyEdit();
            base.MarkClean();

            return result;

        }

        public static async Task<bool> ExistsAsync(string pNewsCategory)
        {
            return await LOOKUP.ExistsAsync("CRM_NWSCAT", pNewsCategory);
        }

        /// <summary>
        /// Clones this category under a new code and marks the copy new, re-checks its rules and
        /// applies edits; the copy takes the current entity code from GetDTB. An existing code
        /// stops it with the CreateAlreadyExists message.
        /// </summary>
        public async Task<NewsCategory> CopyBOAsync(string pNewsCategory)
        {
            if (await ExistsAsync(pNewsCategory) == true)
                ExceptionThower.BusinessRuleStop(string.Format(
                   Voca.Translate("CreateAlreadyExists"), Helper.Extension.Reflect.LanletecCommandDesc(GetType())));

            var NewItem = Clone();
            NewItem.DTB = GetDTB();
            NewItem.Code = pNewsCategory;
            NewItem.MarkNew();

            NewItem.BusinessRules.CheckRules();
            NewItem.ApplyEdit();

            return NewItem;
        }

        #region DataAccess

        /// <summary>
        /// Carries the entity code in DB, inherited from CRB, and the new Code, which defaults to
        /// an empty string.
        /// </summary>
        [Serializable()]
        class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code, string.Empty);
            public string Code
            {
                get { return ReadProperty(CodeProperty); }
                set { LoadProperty(CodeProperty, value); }
            }
        }

        /// <summary>
        /// RunLocal keeps this create on the calling side instead of routing it to a server.
        /// </summary>
        [RunLocal]
        [Create]
        void DataPortal_Create(Criteria criteria)
        {
            // Defaults are applied first, then entity and code from the criteria, and rules are
            // checked last so the Required rule on Code sees its final value.
            SetDefaultValues();
            this.DTB = criteria.DB;
            this.Code = criteria.Code;

            BusinessRules.CheckRules();
        }
        public NewsCategory()
        { }

        #endregion
    }
}
