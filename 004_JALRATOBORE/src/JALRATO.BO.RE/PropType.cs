/*
 * Edits one property-type entry, which is stored as a LOOKUP record in category PRO_TYPE rather
 * than in a table of its own. Loading reads the entry through LOOKUPInfoList and copies Descriptn,
 * Descriptn1 and LookupAlt into Description, ExtDescription and HandOverProfile. Saving through
 * IEditable maps them back, finds or creates the LOOKUP and saves it. Creating and copying check
 * the code first. Deleting clears PropTypeInfoList's cache, and so does saving outside batch
 * saving mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JALRATO.API;
using JALRATO.CORE;
using JALRATO.CORE.Services;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Interfaces;
using JALRATO.QD;

using System.Threading.Tasks;

using Csla;
using Csla.Rules;
using Csla.Serialization;

namespace JALRATO.BO.RE
{
	/// <summary>
    /// PropType (editable root object).<br/>
    /// This is a generated <see cref="PropType"/> business object.
    /// </summary>
	[Serializable]
    [JALRATO.Helper.DBAttribute(TableName = "velvatix_LOOKUP/PROP_TYPE")]
    public class PropType : EBO<PropType>, IDocLink, IEditable
	{
		#region Business Properties

        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
        public static readonly PropertyInfo<string> HandOverProfileProperty = RegisterProperty<string>(c => c.HandOverProfile);

		/// <summary>
		/// The entity code lives in the base object's entity; this private alias lets
		/// DataPortal_Create and CopyBOAsync set it.
		/// </summary>
		private string DTB
		{
			get { return EntityCode; }
			set { SetEntity(value); }
		}

        /// <summary>
        /// Gets the Code.
        /// </summary>
        /// <value>The Code.</value>
        [System.ComponentModel.DataObjectField(true, false)]
        [JALRATO.CORE.Annotation.CellInfo(Tips = "PropType Code")]
        public string Code
        {
            get { return GetProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        /// <value>The Description.</value>
        [JALRATO.CORE.Annotation.CellInfo(Tips="PropType Name")]
        [JALRATO.Helper.Rule(Required = true)]
        public string Description
		{
			get { return GetProperty(DescriptionProperty); }
			set { SetProperty(DescriptionProperty, value); }
		}

        /// <summary>
        /// Gets or sets the Extended Description.
        /// </summary>
        /// <value>The Extended Description.</value>
        [JALRATO.CORE.Annotation.CellInfo(Tips="PropType in other language")]
        public string ExtDescription
		{
			get { return GetProperty(ExtDescriptionProperty); }
			set { SetProperty(ExtDescriptionProperty, value); }
		}

        /// <summary>
        /// Gets or sets the HandOverProfile.
        /// </summary>
        /// <value>The HandOverProfile.</value>
        [JALRATO.CORE.Annotation.CellInfo(Tips="For sorting in output report")]
        public string HandOverProfile
        {
            get { return GetProperty(HandOverProfileProperty); }
            set { SetProperty(HandOverProfileProperty, value); }
        }

		#endregion

		#region Factory Methods
		/// <summary>
		/// Identifies the object by its Code.
		/// </summary>
		protected override object GetIdValue()
		{
			return Code;
		}

		/// <summary>
        /// Asynchronously creates a new PropType, make sure you check the pPropType is not exist, otherwise will lead to exception
		/// </summary>
        /// <param name="pCode">pCode</param>
		public static async Task<PropType> NewPropTypeAsync(string pCode)
		{
			// An existing code stops creation with a business-rule error, so callers check
			// ExistsAsync first.
			if (await ExistsAsync(pCode))
				ExceptionThower.BusinessRuleStop(ResStrConst.HaveNoAccess("PropType",pCode));

			// Creation goes through DataPortal_Create with the entity code and the new code.
			return await DataPortal.CreateAsync<PropType>(new Criteria() { DB = GetDTB(), Code = pCode });
		}

        /// <summary>
        /// Asynchronously loads a PropType object from the database, based on given criteria.
        /// </summary>
        /// <param name="pCode">The Code value.</param>
        public static async Task<PropType> GetPropTypeAsync(string pCode)
        {
            // Reads the entry from LOOKUPInfoList under category PRO_TYPE.
            LOOKUPInfo item = await LOOKUPInfoList.GetLOOKUPInfoAsync("PRO_TYPE", pCode, false);
            if (item != null)
            {
                var bobj = SysLookup2PropType(item);
                // MarkOld flags the copy as existing, not new, because it mirrors a stored entry.
                bobj.MarkOld();
                return bobj;
            }
            else
            {
                // An unknown code yields a blank PropType with no code instead of null.
                return DataPortal.Create<PropType>();
            }
        }

        /// <summary>
        /// Copies the lookup fields through the property setters; Code uses its private setter.
        /// </summary>
        private static PropType SysLookup2PropType(LOOKUPInfo info)
        {
            PropType newpropType = DataPortal.Create<PropType>();
            newpropType.Code = info.Code;
            newpropType.Description = info.Descriptn;
            newpropType.HandOverProfile = info.LookupAlt;
            newpropType.ExtDescription = info.Descriptn1;

            return newpropType;
        }

        /// <summary>
        /// Delete the PropType
        /// </summary>
		public static async Task DeletePropTypeAsync(string pCode)
		{
			// The cache is cleared after the delete, so PropTypeInfoList and the PRO_TYPE category
			// lookups reload on the next read.
			await LOOKUP.DeleteLOOKUPAsync("PRO_TYPE", pCode);
			PropTypeInfoList.InvalidateCache();
		}

        #endregion

        #region Save IEditable

        async Task<IEditable> IEditable.SaveBOAsync()
        {
            // Saving an unchanged object is reported through NotDirty; an invalid one throws
            // ValidationException.
            if (!IsDirty) JALRATO.Helper.Exceptions.ExceptionThower.NotDirty(ResStrConst.NotDirty(this));
            if (!IsSavable) throw new Csla.Rules.ValidationException(ResStrConst.NotSavable(this));

            // Keys match case-insensitively; the category and the code identify the LOOKUP to load
            // or create.
            var sp = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            sp.Add("LookupCategory", "PRO_TYPE");
            sp.Add("Code", Code);
            // Returns the existing LOOKUP for this category and code, or a new one, so this one
            // path handles both insert and update.
            LOOKUP osave = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", sp) as LOOKUP;
            osave.Descriptn = Description;
            osave.Descriptn1 = ExtDescription;
            osave.LookupAlt = HandOverProfile;

            IEditable retObj = null;
            // If the LOOKUP is not savable, nothing is written and null is returned, yet this
            // object is still marked clean below.
            if (osave.IsSavable)
            {
                retObj = await ((IEditable)osave).SaveBOAsync();   //backend save
            }

            // In batch saving mode the cache is not cleared here, so readers keep the old entries
            // until something clears it.
            if (!Ctx.IsBatchSavingMode)
			{
				PropTypeInfoList.InvalidateCache();
			}

            // Commits pending edits and clears the dirty flag, so a second save without changes
            // hits the NotDirty check.
            base.ApplyEdit(); 
            base.MarkClean();

            return retObj;
        }
        #endregion

        #region Exists

        /// <summary>
        /// Asynchronously determines whether [the specified pPropType] [exists].
        /// </summary>
        /// <param name="pPropType"></param>
        public static async Task<bool> ExistsAsync(string pPropType)
        {
            // Existence is decided by LOOKUP in category PRO_TYPE.
            return await LOOKUP.ExistsAsync("PRO_TYPE", pPropType);
        }

        #endregion

        #region CopyBO
        /// <summary>
        /// Make a copy of current business object.
        /// </summary>
        /// <returns></returns>
        public async Task<PropType> CopyBOAsync(string pPropType)
        {
            // The target code must be free. The copy takes the current master entity code and the
            // new code, is marked new, and has its rules checked against the new values.
            if (await ExistsAsync(pPropType))
            {
                ExceptionThower.BusinessRuleStop(string.Format(JALRATO.Helper.Voca.Translate("CreateAlreadyExists", "en", ""), this.GetType().LanletecCommandDesc()));
            }
            var item = this.Clone();
            item.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(PropType));
            item.Code = pPropType;
            item.MarkNew();
            item.BusinessRules.CheckRules();
            item.ApplyEdit();

            return item;
        }
        #endregion

        #region Server-Side Data Portal Methods

        /// <summary>
        /// Initializes a new PropType with the entity and code of the criteria.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
		{
			// Sets the entity and the code from the criteria, then runs the rules, so a fresh
			// object reports Description as required until it is filled.
			DTB = criteria.DB; 
            Code = criteria.Code;

            base.BusinessRules.CheckRules();
        }

        /// <summary>
        /// Adds Code to the base criteria, whose DB carries the entity code.
        /// </summary>
        [Serializable]
        class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code, "");

            public string Code
            {
                get { return ReadProperty(CodeProperty); }
                set { LoadProperty(CodeProperty, value); }
            }
        }
        #endregion
    }
}
