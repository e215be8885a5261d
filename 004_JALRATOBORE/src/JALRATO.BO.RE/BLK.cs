/*
 * Represents one real-estate block record as a CSLA editable business object keyed by block code.
 * Its table name is "pbs_RE_BLOCK_" plus an entity code. The static factory methods fill a
 * Criteria with the entity code and the block code and pass it to the data portal, which runs the
 * private DataPortal_Create, DataPortal_Fetch or DataPortal_Delete method. SaveBOAsync ends in
 * DataPortal_Insert or DataPortal_Update, and both call the same insert/update stored procedure.
 * Dates and numbers are stored as integers and decimals but exposed as text through SmartDate and
 * SmartFloat. Creation, copying and a first save all check that the block code does not already
 * exist.
 */
using Csla;
using Csla.Data;

using System;
using System.ComponentModel;
using System.Data;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Attribute;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using static JALRATO.Helper.Extension.Reflect;
using JALRATO.Logging;
using JALRATO.SmartData;
using System.Threading.Tasks;
using JALRATO.Helper.QE;
using JALRATO.Interfaces;
using JALRATO.CORE.Annotation;
using JALRATO.CORE;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Editable block record; each SQL statement and stored-procedure name below is built from the
    /// entity code in effect, so which table is read or written depends on that code.
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "Blocks (Real-Estate)")]
    [DB(TableName = "pbs_RE_BLOCK_XXX")]
    public class BLK : EBO<BLK>, IDocLink
    {
        public const string APICommand = "pbs_bo_re_blk";

        /// <summary>
        /// Entity code of this instance, kept in the base class entity state. It is concatenated
        /// into the table and procedure names during fetch and insert, so it must be set before
        /// either runs.
        /// </summary>
        private string DTB
        {
            get { return base.EntityCode; }
            set { SetEntity(value); }
        }

        /// <summary>
        /// Marked as primary key and not identity. The private setter uses LoadProperty, so
        /// assignments skip rules and are made only during create, copy and fetch.
        /// </summary>
        [DataObjectField(true, false)]
        [CellInfo("pbs.BO.RE.BLK", GroupName = "General")]
        [Rule(Required = true)]
        public string BlockCode
        {
            get { return GetProperty(BlockCodeProperty); }
            private set { LoadProperty(BlockCodeProperty, value); }
        }
        /// <summary> Maintains metadata about <see cref="BlockCode"/> property.</summary>
        public static readonly PropertyInfo<string> BlockCodeProperty = RegisterProperty<string>(c => c.BlockCode);

        /// <summary>
        /// Because DataPortal_Create sets this to an empty string and then checks rules, a new
        /// block stays invalid until a description is entered.
        /// </summary>
        [CellInfo(GroupName = "General")]
        [Rule(Required = true)]
        public string Description { get => GetProperty(DescriptionProperty); set => SetProperty(DescriptionProperty, value); }
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);

        [CellInfo(GroupName = "General", Tips = "Shopping mall/ Resident / Office ")]
        public string BlockType { get => GetProperty(BlockTypeProperty); set => SetProperty(BlockTypeProperty, value); }
        public static readonly PropertyInfo<string> BlockTypeProperty = RegisterProperty<string>(c => c.BlockType);

        [CellInfo("pbs.BO.RE.PRJ", GroupName = "General", Tips = "the project, which this block belongs to")]
        public string ProjectCode { get => GetProperty(ProjectCodeProperty); set => SetProperty(ProjectCodeProperty, value); }
        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);

        [CellInfo(GroupName = "Details", Tips = "Ex : south/north/west/east")]
        public string Location { get => GetProperty(LocationProperty); set => SetProperty(LocationProperty, value); }
        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);

        [CellInfo(GroupName = "Address", Tips = "For linking to geo-map system")]
        public string GeoLocation { get => GetProperty(GeoLocationProperty); set => SetProperty(GeoLocationProperty, value); }
        public static readonly PropertyInfo<string> GeoLocationProperty = RegisterProperty<string>(c => c.GeoLocation);

        [CellInfo(GroupName = "Address")]
        public string Address1 { get => GetProperty(Address1Property); set => SetProperty(Address1Property, value); }
        public static readonly PropertyInfo<string> Address1Property = RegisterProperty<string>(c => c.Address1);

        [CellInfo(GroupName = "Address")]
        public string Address2 { get => GetProperty(Address2Property); set => SetProperty(Address2Property, value); }
        public static readonly PropertyInfo<string> Address2Property = RegisterProperty<string>(c => c.Address2);

        [CellInfo("pbs.BO.RE.PTD", GroupName = "Payment", Tips = "If not define, the parent project's payment term will be used")]
        public string PaymentTerm { get => GetProperty(PaymentTermProperty); set => SetProperty(PaymentTermProperty, value); }
        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);

        /// <summary>
        /// The value is held as a SmartDate but read and written as text; the setter converts the
        /// entered string. It is persisted as an integer in column EXT_DATE1, so the property name
        /// and the column name differ.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Planning", Tips = "Used for revenue modelling, indicating the assuming revenue date")]
        public string ProjectionStartDate
        {
            get => GetProperty(ProjectionStartDateProperty).Text;
            set => SetPropertyConvert(ProjectionStartDateProperty, value);
        }
        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);

        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate2 { get => GetProperty(ExtDate2Property).Text; set => SetPropertyConvert(ExtDate2Property, value); }
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);

        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate3 { get => GetProperty(ExtDate3Property).Text; set => SetPropertyConvert(ExtDate3Property, value); }
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);

        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate4 { get => GetProperty(ExtDate4Property).Text; set => SetPropertyConvert(ExtDate4Property, value); }
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);

        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate5 { get => GetProperty(ExtDate5Property).Text; set => SetPropertyConvert(ExtDate5Property, value); }
        public static readonly PropertyInfo<SmartDate> ExtDate5Property = RegisterProperty<SmartDate>(c => c.ExtDate5);

        /// <summary>
        /// Value1 to Value5 hold SmartFloat values shown as text and are persisted as decimals in
        /// VALUE_1 to VALUE_5.
        /// </summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value1 { get => GetProperty(Value1Property).Text; set => SetPropertyConvert(Value1Property, value); }
        public static readonly PropertyInfo<SmartFloat> Value1Property = RegisterProperty<SmartFloat>(c => c.Value1);

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value2 { get => GetProperty(Value2Property).Text; set => SetPropertyConvert(Value2Property, value); }
        public static readonly PropertyInfo<SmartFloat> Value2Property = RegisterProperty<SmartFloat>(c => c.Value2);

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value3 { get => GetProperty(Value3Property).Text; set => SetPropertyConvert(Value3Property, value); }
        public static readonly PropertyInfo<SmartFloat> Value3Property = RegisterProperty<SmartFloat>(c => c.Value3);

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value4 { get => GetProperty(Value4Property).Text; set => SetPropertyConvert(Value4Property, value); }
        public static readonly PropertyInfo<SmartFloat> Value4Property = RegisterProperty<SmartFloat>(c => c.Value4);

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value5 { get => GetProperty(Value5Property).Text; set => SetPropertyConvert(Value5Property, value); }
        public static readonly PropertyInfo<SmartFloat> Value5Property = RegisterProperty<SmartFloat>(c => c.Value5);

        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            // Only loaded from the database. On save the value written comes from the current user
            // in context, not from this property.
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        [CellInfo(Hidden = true)]
        public string Updated
        {
            // Last update date, defaulting to an empty SmartDate. On save, today's date is written
            // instead of this value.
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert(UpdatedProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());


        #region Business Factory Methods

        /// <summary>
        /// Create a new block.
        /// </summary>
        public static async Task<BLK> NewBLKAsync(string pBlockCode)
        {
            // A code that already exists is passed to BusinessRuleStop ahead of the create call.
            if (await ExistsAsync(pBlockCode))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(BLK).ToString(), pBlockCode));
            }

            // Routed to DataPortal_Create, which runs locally because of RunLocal and never
            // touches the database.
            return await DataPortal.CreateAsync<BLK>(new Criteria() { DB = GetDTB(), BlockCode = pBlockCode }); ;
        }

        /// <summary>
        /// This method will go get the data based upon the criteria.
        /// </summary>
        /// <param name="pBlockCode">The block code.</param>
        public static async Task<BLK> GetBLKAsync(string pBlockCode)
        {
            // Routed to DataPortal_Fetch. If no row matches, FetchObject loads nothing, and the
            // returned object has no values read from the table.
            return await DataPortal.FetchAsync<BLK>(new Criteria() { DB = GetDTB(), BlockCode = pBlockCode });
        }

        public static async Task<String> DeleteBLKAsync(string pBlockCode)
        {
            // Deletes through DataPortal_Delete without fetching first. The code is returned as
            // given, whether or not a row was removed.
            await DataPortal.DeleteAsync<BLK>(new Criteria() { DB = GetDTB(), BlockCode = pBlockCode });
            return pBlockCode;
        }

        public static async Task<bool> ExistsAsync(string pBlockCode)
        {
            // A null or empty code returns false without running a query.
            if (string.IsNullOrEmpty(pBlockCode))
                return false;

            // The table suffix comes from the master entity code for BLK, not from DTB. The code
            // is embedded as a quoted literal with each single quote doubled, e.g. O'B becomes
            // 'O''B'. Any count above zero means the block exists.
            return (await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) " +
                                          "FROM pbs_RE_BLOCK_" + Ctx.EntityInfo.GetMasterEntityCode(typeof(BLK)) +
                                          " WHERE BLOCK_CODE = '" + pBlockCode.Replace("'", "''") + "'", "") > 0);
        }

        /// <summary>
        /// Saving BLK to database in an async manner.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // An unchanged or invalid object is passed to WarningAndStop before any database work.
            if (!IsDirty)
                ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));

            if (!IsSavable)
                ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));

            // The duplicate check applies only to new objects; existing ones save over their own
            // row.
            if (IsNew)
            {
                if (await ExistsAsync(BlockCode))
                {
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
                }
            }
            // Commits any open edit level, because CSLA's save requires an edit level of zero.
            ApplyEdit();

            // Dispatches to DataPortal_Insert when IsNew and to DataPortal_Update otherwise.
            // Callers should keep the instance returned here.
            var savedBOApp = await base.SaveAsync();
            // In batch saving mode the cache invalidation is skipped, so cached BLKInfoList data
            // is not refreshed by this save.
            if (!Ctx.IsBatchSavingMode)
            {
                BLKInfoList.InvalidateCache();
            }
            return savedBOApp;
        }

        /// <summary>
        /// Builds an unsaved duplicate under a new code. The caller must call SaveBOAsync on the
        /// result to persist it.
        /// </summary>
        public async Task<BLK> CopyBOAsync(string pBlockCode)
        {
            if (await ExistsAsync(pBlockCode))
            {
                ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().LanletecCommandDesc()));
            }
            // The clone copies every field value from the source. It then takes the entity code
            // from GetDTB instead of keeping the source's.
            var clone = base.Clone();
            clone.DTB = GetDTB();

            clone.BlockCode = pBlockCode;
            // MarkNew sends the later save through DataPortal_Insert and the duplicate check in
            // SaveBOAsync. CheckRules re-evaluates the Required rules against the copied values.
            clone.MarkNew();
            clone.BusinessRules.CheckRules();
            clone.ApplyEdit();
            return clone;
        }
        #endregion

        #region Data Access
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks lets the private setters and the converting setters assign
            // defaults without property checks. Empty strings give empty SmartDate values for the
            // dates. Rules are checked once, after the block.
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                DTB = criteria.DB;
                BlockCode = criteria.BlockCode;
                Description = string.Empty;
                BlockType = string.Empty;
                ProjectCode = string.Empty;
                Location = string.Empty;
                GeoLocation = string.Empty;
                Address1 = string.Empty;
                Address2 = string.Empty;
                PaymentTerm = string.Empty;
                ProjectionStartDate = string.Empty;
                ExtDate2 = string.Empty;
                ExtDate3 = string.Empty;
                ExtDate4 = string.Empty;
                ExtDate5 = string.Empty;
                Value1 = string.Empty;
                Value2 = string.Empty;
                Value3 = string.Empty;
                Value4 = string.Empty;
                Value5 = string.Empty;
                UpdatedBy = string.Empty;
                Updated = string.Empty;
            }

            // Synchronous Data Portal
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            // Must be set before ExecuteFetch, because the SELECT builds its table name from DTB.
            DTB = criteria.DB;
            // The connection is disposed as soon as the fetch completes.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_BLOCK_" + DTB + " WHERE BLOCK_CODE = @BLOCK_CODE");
                // A null criteria code is sent as an empty string.
                cm.Parameters.AddWithValue("@BLOCK_CODE", criteria.BlockCode ?? string.Empty);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }

        }

        private void FetchObject(SafeDataReader dr)
        {
            // Only the first row is read. With no rows, no property is loaded.
            if (dr.Read())
            {
                using (BypassPropertyChecks)
                {
                    // TrimEnd strips trailing spaces, e.g. "B01  " loads as "B01".
                    LoadProperty(BlockCodeProperty, dr.GetString("BLOCK_CODE").TrimEnd());
                    LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
                    LoadProperty(BlockTypeProperty, dr.GetString("BLOCK_TYPE").TrimEnd());
                    LoadProperty(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
                    LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
                    LoadProperty(GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
                    LoadProperty(Address1Property, dr.GetString("ADDRESS1").TrimEnd());
                    LoadProperty(Address2Property, dr.GetString("ADDRESS2").TrimEnd());
                    LoadProperty(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
                    // Integer date columns are converted to SmartDate; EXT_DATE1 feeds
                    // ProjectionStartDate.
                    LoadPropertyConvert<SmartDate, int>(ProjectionStartDateProperty, dr.GetInt32("EXT_DATE1"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate5Property, dr.GetInt32("EXT_DATE5"));
                    // Decimal columns are converted to SmartFloat.
                    LoadPropertyConvert<SmartFloat, decimal>(Value1Property, dr.GetDecimal("VALUE_1"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value2Property, dr.GetDecimal("VALUE_2"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value3Property, dr.GetDecimal("VALUE_3"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value4Property, dr.GetDecimal("VALUE_4"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value5Property, dr.GetDecimal("VALUE_5"));
                    LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                    LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                }
            }
        }

        /// <summary>
        /// Inserts and updates both go through this path. The procedure name embeds DTB, e.g. an
        /// entity code ABC calls pbs_BLK_ABC_InsertUpdate.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_BLK_" + DTB + "_InsertUpdate");
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            // ReadProperty skips authorization checks. ReadPropertyConvert turns the dates back
            // into integers and the floats into decimals, matching the columns FetchObject reads.
            cm.Parameters.AddWithValue("@BLOCK_CODE", ReadProperty(BlockCodeProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty(DescriptionProperty));
            cm.Parameters.AddWithValue("@BLOCK_TYPE", ReadProperty(BlockTypeProperty));
            cm.Parameters.AddWithValue("@PROJECT_CODE", ReadProperty(ProjectCodeProperty));
            cm.Parameters.AddWithValue("@LOCATION", ReadProperty(LocationProperty));
            cm.Parameters.AddWithValue("@GEO_LOCATION", ReadProperty(GeoLocationProperty));
            cm.Parameters.AddWithValue("@ADDRESS1", ReadProperty(Address1Property));
            cm.Parameters.AddWithValue("@ADDRESS2", ReadProperty(Address2Property));
            cm.Parameters.AddWithValue("@PAYMENT_TERM", ReadProperty(PaymentTermProperty));
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert<SmartDate, int>(ProjectionStartDateProperty));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
            cm.Parameters.AddWithValue("@EXT_DATE5", ReadPropertyConvert<SmartDate, int>(ExtDate5Property));
            cm.Parameters.AddWithValue("@VALUE_1", ReadPropertyConvert<SmartFloat, decimal>(Value1Property));
            cm.Parameters.AddWithValue("@VALUE_2", ReadPropertyConvert<SmartFloat, decimal>(Value2Property));
            cm.Parameters.AddWithValue("@VALUE_3", ReadPropertyConvert<SmartFloat, decimal>(Value3Property));
            cm.Parameters.AddWithValue("@VALUE_4", ReadPropertyConvert<SmartFloat, decimal>(Value4Property));
            cm.Parameters.AddWithValue("@VALUE_5", ReadPropertyConvert<SmartFloat, decimal>(Value5Property));
            // Audit fields come from the context user and today's date, not from UpdatedBy or
            // Updated. Nothing here copies them back into those properties.
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());

        }

        protected override void DataPortal_Update()
        {
            // Updates reuse the insert path, so one procedure call serves both new and existing
            // blocks.
            DataPortal_Insert();
        }

        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    // Uses criteria.DB, not DTB, because nothing in this method sets the instance
                    // entity code before the delete.
                    cm.CommandText = "DELETE FROM pbs_RE_BLOCK_" + criteria.DB + " WHERE BLOCK_CODE = @BLOCK_CODE";
                    cm.Parameters.AddWithValue("@BLOCK_CODE", criteria.BlockCode ?? string.Empty);
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Criteria
        public override string ToString()
        {
            // Displays the block code without trailing spaces.
            return this.BlockCode.TrimEnd();
        }

        /// <summary>
        /// Criteria passed to the data portal. Besides BlockCode, it is given a DB value by every
        /// factory method in this class.
        /// </summary>
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
            /// <summary> Maintains metadata about <see cref="BlockCode"/> property.</summary>
            public static readonly PropertyInfo<string> BlockCodeProperty = RegisterProperty<string>(c => c.BlockCode);
            public string BlockCode
            {
                // ReadProperty and LoadProperty read and store the code without property checks.
                get { return ReadProperty(BlockCodeProperty); }
                set { LoadProperty(BlockCodeProperty, value); }
            }

            public override string ToString()
            {
                return this.BlockCode.TrimEnd();
            }
        }

        #endregion
    }
}
