/*
 * Adds the item collection, the validity, dirty and new/old state that spans the header and its
 * items, and copying to, reading from and deleting in local storage. CheckItems is created on
 * first read, so the members that iterate it always have a collection. The local-storage members
 * use the same AddInsertParameters and ExecuteFetch as the main database, but with the connection
 * from SqliteProvider.
 */
using Csla;
using JALRATO.Helper;
using JALRATO.SmartData;
using JALRATO.Helper.Exceptions;
using System.Threading.Tasks;
using Csla.Rules;
using JALRATO.CORE;
using System.ComponentModel;
using System.Data;
using JALRATO.Interfaces;
using JALRATO.CORE.Annotation;
using Csla.Security;
using JALRATO.Helper.Extension;
using Csla.Rules.CommonRules;
using JALRATO.Database;
using System;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// HOCHK (editable root object).<br/>
    /// </summary>
    /// <remarks>
    /// This class contains one child collection:<br/>
    /// - <see cref="CheckItems"/> of type <see cref="HOCHIs"/> (1:M relation to <see cref="HOCHI"/>)<br/>
    /// </remarks>
    public partial class HOCHK
    {
        #region Business Methods
        #region Child Properties
		[TableRangeInfo("CheckItems")]
		public HOCHIs CheckItems
		{
			get
			{
				// An empty collection parented to this object is created on first access if none
				// has been loaded or set.
				if (!FieldManager.FieldExists (CheckItemsProperty ))
				{ CheckItems = HOCHIs.NewHOCHIs(this); }
				return GetProperty (CheckItemsProperty );
			}
			private set	{ SetProperty (CheckItemsProperty, value); }
		}
        #endregion

        #region IsValid , IsDirty

        /// <summary>
        /// Gets a value indicating whether this object and its child objects are valid.
        /// </summary>
        /// <returns><c>False</c> if the object or any child object is invalid.</returns>
        [Browsable(false)]
        public override bool IsValid
        {
            // Valid only when the header and all items are valid, so an invalid item blocks
            // saving.
            get { return  base.IsValid && CheckItems.IsValid ; }
        }

        /// <summary>
        /// Gets a value indicating whether this object's data has been changed.
        /// </summary>
        [Browsable(false)]
        public override bool IsDirty
        {
            // Dirty when either the header or any item changed, so SaveBOAsync accepts edits made
            // only to items.
            get { return  base.IsDirty || CheckItems.IsDirty ; }
        }
        #endregion

        #region MarkNew , MarkOld

        /// <summary>
        /// Marks the object and its children as old (existing in the database).
        /// </summary>
        /// <remarks>
        /// Note that this method also resets the IsNew property of each
        /// child.
        /// </remarks>
        protected override void MarkOld()
        {
            // Items are marked old along with the header, so after a fetch their next save updates
            // rather than inserts.
            base.MarkOld ();
            foreach (HOCHI child in CheckItems)
                child.MarkAsOld();
        }
               /// <summary>
        /// Marks the object and its children as new.
        /// </summary>
        protected override void MarkNew()
        {
            // Items are marked new along with the header, so a copied list inserts all its items
            // as well.
            base.MarkNew ();
            foreach (HOCHI child in CheckItems)
                child.MarkAsNew();
        }

        #endregion
        #endregion
    }

    public partial class HOCHK
    {		
        #region ISupportLocalStorage

        /// <summary>
        /// Deletes any existing local copy first, header and items, then writes the header through
        /// an entity-specific local procedure. It then copies the person in charge, when set, and
        /// each item.
        /// </summary>
        async Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            await ((ISupportLocalStorage)this).DeleteInLocalStorageAsync(LineNo);

            using (IDbConnection cn = SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_HOCHK_" + DTB + "_InsertUpdate");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo);
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }

            #region Others

            if (!string.IsNullOrEmpty(PersonInCharge))
            { await ((ISupportLocalStorage)await HandOverPerson.GetHandOverPersonAsync(PersonInCharge)).CopyToLocalStorageAsync(); }
            foreach (HOCHI _item in CheckItems)
                await ((ISupportLocalStorage)_item).CopyToLocalStorageAsync();
            #endregion

        }

        /// <summary>
        /// Starts from a created object with default values, then fills it from local storage
        /// through ExecuteFetch.
        /// </summary>
        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            var criteria = new Criteria { DB = Ctx.EntityInfo.CurrentBECode, LineNo = pObjectId };
            var obj = DataPortal.Create<HOCHK>(criteria);
            obj.DTB = Ctx.EntityInfo.CurrentBECode;
            using (IDbConnection cn = SqliteProvider.GetConnection())
            {
                obj.ExecuteFetch(cn, criteria);

                #region Children
                // After loading, the header and items are marked both old and dirty, so saving
                // updates the main database rows with the local values.
                obj.BusinessRules.CheckRules();
                obj.MarkOld();
                obj.MarkDirty();
                foreach (var itm in obj.CheckItems)
                { itm.MarkAsDirty();
                    itm.MarkAsOld(); }
                #endregion
            }
            return Task.FromResult<ISupportLocalStorage>(obj);
        }
        /// <summary>
        /// Deletes local item rows one by one through each item's own LineNo, then the header row
        /// and any remaining 'D' rows for pObjectId. The items visited are this object's
        /// CheckItems, not those of pObjectId.
        /// </summary>
        async Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)

        {
            #region Others
            foreach (HOCHI item in CheckItems)
                await ((ISupportLocalStorage)item).DeleteInLocalStorageAsync(item.LineNo);
            #endregion
            var criteria = new Criteria { DB = Ctx.EntityInfo.CurrentBECode, LineNo = pObjectId };
            using (IDbConnection cn = SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {

                    cm.CommandText = "DELETE FROM pbs_RE_HOCHKLIST_" + criteria.DB + " WHERE REC_TYPE = 'H' AND LINE_NO = '" + criteria.LineNo + "' " + Environment.NewLine;
                    cm.ExecuteNonQuery();
                    cm.CommandText = "DELETE FROM  pbs_RE_HOCHKLIST_" + criteria.DB + " WHERE REC_TYPE = 'D' AND HEADER_NO = " + criteria.LineNo + "";
                    cm.ExecuteNonQuery();
                    return;
                }
            }
        }
        /// <summary>
        /// Calls FetchFromLocalStorageAsync on a throwaway created instance. The instance returned
        /// is the fetched object, cast back to HOCHK.
        /// </summary>
        public static async Task<HOCHK> GetHOCHKFromLocalStorageAsync(string pObjectId)
        {
            var _obj = await ((ISupportLocalStorage)DataPortal.Create<HOCHK>()).FetchFromLocalStorageAsync(pObjectId);
            return _obj as HOCHK;
        }
        #endregion
   	}
}
