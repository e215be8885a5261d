/*
 * Holds one contract-owner line as an editable child object, loaded from or written to
 * pbs_CONTACT. A parent collection builds lines with NewChildCNT (new) or GetChildCNT (from a
 * reader row), sets their entity with SetChildrenDTB, runs CheckRules, and then calls InsertUpdate
 * or DeleteSelf on a connection it owns. InsertUpdate stamps today's date and the current user
 * code, and it and DeleteSelf reset the line's new/old state so that a repeated save does not redo
 * work.
 */
using System;
using System.ComponentModel;
using System.Data;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// An owner of a sale contract: a contact (table pbs_CONTACT, shared by the entities through its DTB column) whose TITLE
    /// is the contract id. The lines of <see cref="CTR.ContractOwners"/> (<see cref="CNTs"/>), saved with the contract.
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "Contract owner (RE)")]
    [DB(TableName = "pbs_CONTACT")]
    public class CNT : EBO<CNT>
    {
        // The key: set when the line is made, or by a numbering rule (CNTs.AddNewLine sets this field by name).
        private string _contactId = string.Empty;

        /// <summary>
        /// The entity code and DTB are the same value. Setting DTB goes through SetEntity, so the
        /// saved DTB column is always the object's entity.
        /// </summary>
        internal string DTB
        {
            get { return EntityCode; }
            set { SetEntity(value); }
        }

        [DataObjectField(true, false)]
        public string ContactId => _contactId;

        /// <summary>The contract the owner belongs to.</summary>
        public string Title
        {
            get { return GetProperty(TitleProperty); }
            set { SetProperty(TitleProperty, value); }
        }
        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);

        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);

        /// <summary>The owner's identity document number.</summary>
        public string IdNo
        {
            get { return GetProperty(IdNoProperty); }
            set { SetProperty(IdNoProperty, value); }
        }
        public static readonly PropertyInfo<string> IdNoProperty = RegisterProperty<string>(c => c.IdNo);

        public string Phone
        {
            get { return GetProperty(PhoneProperty); }
            set { SetProperty(PhoneProperty, value); }
        }
        public static readonly PropertyInfo<string> PhoneProperty = RegisterProperty<string>(c => c.Phone);

        public string Email
        {
            get { return GetProperty(EmailProperty); }
            set { SetProperty(EmailProperty, value); }
        }
        public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);

        public string Address
        {
            get { return GetProperty(AddressProperty); }
            set { SetProperty(AddressProperty, value); }
        }
        public static readonly PropertyInfo<string> AddressProperty = RegisterProperty<string>(c => c.Address);

        /// <summary>
        /// UPDATED is stored as an integer date. It is converted to a SmartDate on load and shown
        /// here as that date's text.
        /// </summary>
        public string Updated => GetProperty(UpdatedProperty).Text;
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated);

        public string UpdatedBy => GetProperty(UpdatedByProperty);
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        public override string ToString() => ContactId;

        #region Child factory and data access

        private CNT() { }

        internal static CNT NewChildCNT(string pContactId)
        {
            // A null id becomes the empty string, so _contactId never holds null.
            return DataPortal.CreateChild<CNT>(pContactId ?? string.Empty);
        }

        private void Child_Create(string pContactId)
        {
            // Defaults are applied first and the id afterwards, so SetDefaultValues cannot
            // overwrite the id that was passed in. Property checks are bypassed, so a new line
            // does not start dirty from these assignments.
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                _contactId = pContactId;
            }
        }

        internal static CNT GetChildCNT(SafeDataReader dr)
        {
            // MarkOld records that the row already exists, so a save updates it rather than
            // inserting it. MarkAsChild makes the line save only through its parent.
            var child = new CNT();
            child.FetchObject(dr);
            child.MarkOld();
            child.MarkAsChild();
            return child;
        }

        private void FetchObject(SafeDataReader dr)
        {
            // Every string column is trimmed at the end, so trailing spaces from the database do
            // not reach the properties or later comparisons.
            _contactId = dr.GetString("CONTACT_ID").TrimEnd();
            DTB = dr.GetString("DTB").TrimEnd();
            LoadProperty(TitleProperty, dr.GetString("TITLE").TrimEnd());
            LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
            LoadProperty(IdNoProperty, dr.GetString("ID_NO").TrimEnd());
            LoadProperty(PhoneProperty, dr.GetString("PHONE").TrimEnd());
            LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd());
            LoadProperty(AddressProperty, dr.GetString("ADDRESS").TrimEnd());
            // The integer read from UPDATED is converted to a SmartDate, which is the reverse of
            // the ToSunDate value written on save.
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }

        internal void CheckRules()
        {
            // Exposed so the parent collection can re-run this line's rules, for example after
            // changing values with property checks bypassed.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// The parent calls this before saving so that the line is written under the parent's
        /// entity.
        /// </summary>
        internal void SetChildrenDTB(string pDTB)
        {
            DTB = pDTB;
        }

        /// <summary>Writes the line (pbs_CNT_InsertUpdate inserts or updates by DTB and CONTACT_ID) when it changed.</summary>
        internal void InsertUpdate(IDbConnection cn)
        {
            // A clean line is skipped, so saving a contract writes only the owners that changed.
            if (!IsDirty) return;
            using (var cm = cn.CreateSQLCommand(CommandType.StoredProcedure))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CNT_InsertUpdate");
                cm.Parameters.AddWithValue("@DTB", DTB);
                cm.Parameters.AddWithValue("@CONTACT_ID", ContactId);
                cm.Parameters.AddWithValue("@TITLE", ReadProperty(TitleProperty));
                cm.Parameters.AddWithValue("@NAME", ReadProperty(NameProperty));
                cm.Parameters.AddWithValue("@ID_NO", ReadProperty(IdNoProperty));
                cm.Parameters.AddWithValue("@PHONE", ReadProperty(PhoneProperty));
                cm.Parameters.AddWithValue("@EMAIL", ReadProperty(EmailProperty));
                cm.Parameters.AddWithValue("@ADDRESS", ReadProperty(AddressProperty));
                // The stored UPDATED value always comes from today's date and the current user,
                // never from the loaded UpdatedProperty or UpdatedByProperty.
                cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
                cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
                cm.ExecuteNonQuery();
            }
            // MarkOld clears the dirty state, so a second save without changes writes nothing.
            MarkOld();
        }

        internal void DeleteSelf(IDbConnection cn)
        {
            // A line that is still new has no row, so there is nothing to delete.
            if (IsNew) return;
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.CommandText = "DELETE FROM pbs_CONTACT WHERE DTB = @DTB AND CONTACT_ID = @CONTACT_ID";
                cm.Parameters.AddWithValue("@DTB", DTB);
                cm.Parameters.AddWithValue("@CONTACT_ID", ContactId);
                cm.ExecuteNonQuery();
            }
            // After the delete the line counts as new again, so saving it later would insert it
            // once more.
            MarkNew();
        }

        #endregion
    }
}
