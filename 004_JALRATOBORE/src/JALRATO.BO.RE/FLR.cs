/*
 * Defines the editable business object for one floor record, held in a table named "pbs_RE_FLOOR_"
 * plus an entity code, on the CSLA framework. Static factory methods build a Criteria holding the
 * database code from GetDTB and a floor code, and hand it to the CSLA DataPortal, which routes it
 * to the matching DataPortal_Create, DataPortal_Fetch or DataPortal_Delete method below.
 * SaveBOAsync checks dirty and savable state and the new-code clash before calling SaveAsync,
 * which reaches DataPortal_Insert for new objects and DataPortal_Update for existing ones. Both of
 * these run the same InsertUpdate stored procedure. CopyBOAsync clones the current floor under a
 * new code and marks it new, so its later save inserts a fresh row.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using Csla.Serialization;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Database;
using JALRATO.SmartData;
using JALRATO.Helper.Extension;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using JALRATO.Interfaces;
using System.ComponentModel.DataAnnotations;
using JALRATO.CORE.Annotation;
using JALRATO.Helper.Exceptions;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Serializable is needed because CSLA moves the object through the data portal by serializing
    /// it; the DB attribute's table name ends in a placeholder, while the SQL below builds the real
    /// name from the entity code at run time.
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "Floors")]
    [DB(TableName = "pbs_RE_FLOOR_XXX")]
    public class FLR: EBO<FLR>, IEditable
    {
        public const string APICommand = "pbs_bo_re_flr";

        /// <summary>
        /// Wraps the base class's entity code, which picks the physical table suffix and the stored
        /// procedure name used by fetch, insert and update; it must be set before ExecuteFetch or
        /// ExecuteInsert run, so Create and Fetch assign it first.
        /// </summary>
        private string DTB
        {
            get
            {
                return EntityCode;
            }
            set
            {
                SetEntity(value);
            }
        }

        // CSLA_DESIGN :: Property
        #region : Define Property
        public static readonly PropertyInfo<string> FloorCodeProperty = RegisterProperty<string>(c => c.FloorCode);
        /// <summary>
        /// The key column; its setter is private and uses LoadProperty, so it marks nothing dirty
        /// and runs no rules, and only code in this class (create, copy, fetch) can assign it.
        /// </summary>
        [DataObjectField(true, false)]
        [CellInfo("JALRATO.BO.RE.FLR", CellDataType.Text, "", CtrlType.None, GroupName = "General")]
        [Rule(Required = true)]
        public string FloorCode
        {
            get
            {
                return GetProperty(FloorCodeProperty);
            }
            private set
            {
                LoadProperty(FloorCodeProperty, value);
            }
        }

        /// <summary>
        /// Marked required through the Rule attribute; DataPortal_Create sets it to an empty string
        /// and then runs CheckRules, so a fresh floor starts out broken until a description is
        /// entered.
        /// </summary>
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        [CellInfo(GroupName = "General")]
        [Rule(Required = true)]
        public string Description
        {
            get
            {
                return GetProperty(DescriptionProperty);
            }
            set
            {
                SetProperty(DescriptionProperty, value);
            }
        }

        public static readonly PropertyInfo<string> FloorTypeProperty = RegisterProperty<string>(c => c.FloorType);
        [CellInfo(GroupName = "General", Tips = "Shopping mall/ Resident / Office ")]
        public string FloorType
        {
            get
            {
                return GetProperty(FloorTypeProperty);
            }
            set
            {
                SetProperty(FloorTypeProperty, value);
            }
        }

        public static readonly PropertyInfo<string> BlockCodeProperty = RegisterProperty<string>(c => c.BlockCode);
        [CellInfo("JALRATO.BO.RE.BLK", CellDataType.Text, "", CtrlType.None, GroupName = "General", Tips = "the project, which this Floor belongs to")]
        public string BlockCode
        {
            get
            {
                return GetProperty(BlockCodeProperty);
            }
            set
            {
                SetProperty(BlockCodeProperty, value);
            }
        }


        /// <Property PropertyHeader="Details">
        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
        [CellInfo(GroupName = "Details", Tips = "Ex : south/north/west/east")]
        public string Location
        {
            get
            {
                return GetProperty(LocationProperty);
            }
            set
            {
                SetProperty(LocationProperty, value);
            }
        }

        /// <Property PropertyHeader="Address">
        public static readonly PropertyInfo<string> GeoLocationProperty = RegisterProperty<string>(c => c.GeoLocation);
        [CellInfo(GroupName = "Address", Tips = "For linking to geo-map system")]
        public string GeoLocation
        {
            get
            {
                return GetProperty(GeoLocationProperty);
            }
            set
            {
                SetProperty(GeoLocationProperty, value);
            }
        }

        public static readonly PropertyInfo<string> Address1Property = RegisterProperty<string>(c => c.Address1);
        [CellInfo(GroupName = "Address")]
        public string Address1
        {
            get
            {
                return GetProperty(Address1Property);
            }
            set
            {
                SetProperty(Address1Property, value);
            }
        }

        public static readonly PropertyInfo<string> Address2Property = RegisterProperty<string>(c => c.Address2);
        [CellInfo(GroupName = "Address")]
        public string Address2
        {
            get
            {
                return GetProperty(Address2Property);
            }
            set
            {
                SetProperty(Address2Property, value);
            }
        }

        /// <Property PropertyHeader="PaymentTerm">
        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);
        [CellInfo("JALRATO.BO.RE.PTD", CellDataType.Text, "", CtrlType.None, GroupName = "Payment", Tips = "If not define, the parent project's payment term will be used")]
        public string PaymentTerm
        {
            get
            {
                return GetProperty(PaymentTermProperty);
            }
            set
            {
                SetProperty(PaymentTermProperty, value);
            }
        }


        /// <Property PropertyHeader="Projection Date">
        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);
        /// <summary>
        /// Exposed as text but backed by a SmartDate: the getter returns SmartDate.Text, which is
        /// empty for an empty date, and the setter converts the string, so string.Empty yields an
        /// empty date. It maps to the EXT_DATE1 column, not a column named after the property.
        /// </summary>
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.None, GroupName = "Planning", Tips = "Used for revenue modelling, indicating the assuming revenue date")]
        public string ProjectionStartDate
        {
            get
            {
                return GetProperty(ProjectionStartDateProperty).Text;
            }
            set
            {
                SetPropertyConvert(ProjectionStartDateProperty, value);
            }
        }

        /// <Property PropertyHeader="Extended Info">
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        /// <summary>
        /// ExtDate2 to ExtDate5 follow the same string-over-SmartDate pattern and map one-to-one to
        /// EXT_DATE2 to EXT_DATE5 as integers.
        /// </summary>
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.None, GroupName = "Extended Info", Hidden = true)]
        public string ExtDate2
        {
            get
            {
                return GetProperty(ExtDate2Property).Text;
            }
            set
            {
                SetPropertyConvert(ExtDate2Property, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.None, GroupName = "Extended Info", Hidden = true)]
        public string ExtDate3
        {
            get
            {
                return GetProperty(ExtDate3Property).Text;
            }
            set
            {
                SetPropertyConvert(ExtDate3Property, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.None, GroupName = "Extended Info", Hidden = true)]
        public string ExtDate4
        {
            get
            {
                return GetProperty(ExtDate4Property).Text;
            }
            set
            {
                SetPropertyConvert(ExtDate4Property, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate5Property = RegisterProperty<SmartDate>(c => c.ExtDate5);
        [CellInfo("Calendar", CellDataType.Text, "", CtrlType.None, GroupName = "Extended Info", Hidden = true)]
        public string ExtDate5
        {
            get
            {
                return GetProperty(ExtDate5Property).Text;
            }
            set
            {
                SetPropertyConvert(ExtDate5Property, value);
            }
        }

        /// <summary>
        /// Value1 to Value5 wrap SmartFloat values as text; they are read from and written to the
        /// VALUE_1 to VALUE_5 columns as decimals through the convert helpers.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> Value1Property = RegisterProperty<SmartFloat>(c => c.Value1);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value1
        {
            get
            {
                return GetProperty(Value1Property).Text;
            }
            set
            {
                SetPropertyConvert(Value1Property, value);
            }
        }

        public static readonly PropertyInfo<SmartFloat> Value2Property = RegisterProperty<SmartFloat>(c => c.Value2);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value2
        {
            get
            {
                return GetProperty(Value2Property).Text;
            }
            set
            {
                SetPropertyConvert(Value2Property, value);
            }
        }

        public static readonly PropertyInfo<SmartFloat> Value3Property = RegisterProperty<SmartFloat>(c => c.Value3);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value3
        {
            get
            {
                return GetProperty(Value3Property).Text;
            }
            set
            {
                SetPropertyConvert(Value3Property, value);
            }
        }

        public static readonly PropertyInfo<SmartFloat> Value4Property = RegisterProperty<SmartFloat>(c => c.Value4);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value4
        {
            get
            {
                return GetProperty(Value4Property).Text;
            }
            set
            {
                SetPropertyConvert(Value4Property, value);
            }
        }

        public static readonly PropertyInfo<SmartFloat> Value5Property = RegisterProperty<SmartFloat>(c => c.Value5);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value5
        {
            get
            {
                return GetProperty(Value5Property).Text;
            }
            set
            {
                SetPropertyConvert(Value5Property, value);
            }
        }


        /// <Property PropertyHeader="Meta">
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get
            {
                return GetProperty(UpdatedByProperty);
            }
            private set
            {
                LoadProperty(UpdatedByProperty, value);
            }
        }

        /// <summary>
        /// Registered with an empty SmartDate as its default, so Updated.Text is empty until a
        /// fetch loads the UPDATED column; saves do not write this property's value.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get
            {
                return GetProperty(UpdatedProperty).Text;
            }
            private set
            {
                LoadPropertyConvert(UpdatedProperty, value);
            }
        }

        #endregion

        #region : Define Cascade Child Property :

        #endregion

        #region : Override Methods :
        /// <summary>
        /// Fetched codes are already trimmed, and TrimEnd here also drops trailing blanks from a
        /// code that was set directly, e.g. "F01  " gives "F01".
        /// </summary>
        public override string ToString()
        {
            return this.FloorCode.TrimEnd();
        }
        #endregion

        // CSLA_DESIGN :: Factory Asynchronous
        #region : Create and Dispose Methods :
        public static async Task<FLR> NewFLRAsync(string pFloorCode)
        {
            // Rejects a code that already has a row before any object is built, so NewFLRAsync
            // never hands back a new object whose key clashes with a stored floor.
            if (await ExistsAsync(pFloorCode))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(FLR).ToString(), pFloorCode));
            }
            // CreateAsync reaches the RunLocal DataPortal_Create below, which fills defaults
            // without a database call.
            return await DataPortal.CreateAsync<FLR>(
                   new Criteria { DB = GetDTB(), FloorCode = pFloorCode }
               );

        }
        public static async Task<FLR> GetFLRAsync(string pFloorCode)
        {
            // If no row matches, ExecuteFetch loads nothing and the returned object keeps its
            // unset property values rather than signalling an error.
            return await DataPortal.FetchAsync<FLR>(
            new Criteria { DB = GetDTB(), FloorCode = pFloorCode }
            );
        }
        public static async Task<string> DeleteFLRAsync(string pFloorCode)
        {
            // Deletes by criteria without loading the object first; the code is returned unchanged
            // so callers can report which floor was removed.
            await DataPortal.DeleteAsync<FLR>(new Criteria { DB = GetDTB(), FloorCode = pFloorCode });
            return pFloorCode;
        }
        public static async Task<bool> ExistsAsync(string pFloorCode)
        {
            // A null or empty code is treated as not existing, so no query is run for it.
            if (string.IsNullOrEmpty(pFloorCode)) return false;
            // Builds the table name from the master entity code for this type rather than from
            // GetDTB, and doubles any single quote in the code before embedding it, e.g. O'Neil
            // becomes 'O''Neil' in the WHERE clause; a count above zero means the code exists.
            var t = await SQLCommander.GetScalarIntegerAsync(
            "SELECT COUNT(*) FROM pbs_RE_FLOOR_" + Ctx.EntityInfo.GetMasterEntityCode(typeof(FLR)) +
            " WHERE FLOOR_CODE = '" + pFloorCode.Replace("'", "''") + "'", "");
            return t > 0;
        }

        #endregion

        #region : BO Instance Methods / Save / Copy :
        /// <summary>
        /// The order matters: the state checks come first, then the clash check for new objects,
        /// then ApplyEdit to commit pending edits, then the save.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // A clean or invalid object is reported through ExceptionThower before any database
            // work is attempted.
            if (!this.IsDirty)
                ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            if (!this.IsSavable)
                ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));

            // Only new objects are checked for an existing code; an existing object is updated
            // under its own key by the InsertUpdate procedure.
            if (this.IsNew)
            {
                if (await ExistsAsync(this.FloorCode))
                {
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
                }
            }

            ApplyEdit();
            // CSLA's SaveAsync returns the saved object, which is returned to the caller in place
            // of this instance, so callers should keep using the returned reference.
            var t = await this.SaveAsync();
            // In batch saving mode the floor info list cache is left as it is, so that it is not
            // invalidated on each save.
            if (!Ctx.IsBatchSavingMode)
            {
                FLRInfoList.InvalidateCache();
            }
            return t;
        }
        /// <summary>
        /// The new code is checked for a clash before cloning; the exception message uses the
        /// type's LanletecCommand description ("Floors") rather than the code.
        /// </summary>
        public async Task<FLR> CopyBOAsync(string pFloorCode)
        {
            if (await ExistsAsync(pFloorCode))
            {
                ExceptionThower.BusinessRuleStop(String.Format(("CreateAlreadyExists").Translate(), this.GetType().LanletecCommandDesc()));
            }
            // CSLA Clone gives a deep copy, so edits to the copy leave this instance untouched.
            var t = base.Clone();

            // The copy takes the current database code from GetDTB, not the source object's, and
            // its key is set through the private setter that is reachable here because this is the
            // same class.
            t.DTB = FLR.GetDTB();
            t.FloorCode = pFloorCode;

            // MarkNew makes a later SaveAsync route the copy to DataPortal_Insert; CheckRules then
            // re-checks rules against the copied values before ApplyEdit commits them.
            t.MarkNew();
            t.BusinessRules.CheckRules();
            t.ApplyEdit();

            return t;

        }
        #endregion

        #region Criteria
        /// <summary>
        /// Carries the lookup key to the data portal methods; the DB value it exposes is assigned
        /// by the factories from GetDTB and chooses the table suffix used by fetch and delete.
        /// </summary>
        [Serializable]
        class Criteria : CRB<Criteria>
        {
            #region define properties
            public static readonly PropertyInfo<string> FloorCodeProperty = RegisterProperty<string>(c => c.FloorCode);
            public string FloorCode
            {
                get
                {
                    return this.ReadProperty(FloorCodeProperty);
                }
                set
                {
                    this.LoadProperty(FloorCodeProperty, value);
                }
            }

            #endregion
            #region : Override Methods :
            public override string ToString()
            {
                return this.FloorCode.TrimEnd();
            }
            #endregion
        }
        #endregion
        #region Data Access - Create
        /// <summary>
        /// RunLocal keeps creation on the calling side, since it only sets defaults and needs no
        /// database.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                // BypassPropertyChecks stops each assignment from running rules or authorization,
                // so the defaults below go in silently and the single CheckRules call afterwards
                // evaluates them all at once.
                base.SetDefaultValues();
                    // The entity code is set before the properties so that the object is tied to
                    // the right table before anything reads it.
                    this.DTB    = criteria.DB;
                this.FloorCode    = criteria.FloorCode;
                this.Description    = string.Empty;
                this.FloorType    = string.Empty;
                this.BlockCode    = string.Empty;
                this.Location    = string.Empty;
                this.GeoLocation    = string.Empty;
                this.Address1    = string.Empty;
                this.Address2    = string.Empty;
                this.PaymentTerm    = string.Empty;
                // Empty strings for the date and number wrappers convert to empty SmartDate and
                // SmartFloat values, so a new row holds no real dates or amounts.
                this.ProjectionStartDate    = string.Empty;
                this.ExtDate2    = string.Empty;
                this.ExtDate3    = string.Empty;
                this.ExtDate4    = string.Empty;
                this.ExtDate5    = string.Empty;
                this.Value1    = string.Empty;
                this.Value2    = string.Empty;
                this.Value3    = string.Empty;
                this.Value4    = string.Empty;
                this.Value5    = string.Empty;
                this.UpdatedBy    = string.Empty;
                this.Updated    = string.Empty;

            }
            // Runs outside the bypass block so broken rules, such as an empty required
            // Description, are recorded on the new object.
            BusinessRules.CheckRules();
        }
        #endregion

        #region Data Access - FetchObject
        /// <summary>
        /// The entity code is taken from the criteria first because ExecuteFetch builds its table
        /// name from this.DTB.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            this.DTB = criteria.DB;

            // The using block closes the connection after the single fetch even if the reader
            // throws.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The table suffix comes from the entity code, while the floor code goes in as a
                // parameter; a null code is sent as an empty string, which matches no stored key
                // and so loads nothing.
                cm.SetDBCommand(CommandType.Text
                    , "SELECT * FROM pbs_RE_FLOOR_" + this.DTB +" WHERE FLOOR_CODE = @FLOOR_CODE");
                cm.Parameters.AddWithValue("@FLOOR_CODE", criteria.FloorCode ?? string.Empty);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first matching row is read; with no row the properties keep
                    // whatever Create-style defaults they had, which for a fetched object means
                    // unset values.
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }

            }
        }
        /// <summary>
        /// SafeDataReader returns empty strings and zeros for null columns, so the TrimEnd calls
        /// below do not meet null, and trimming removes the padding that fixed-width columns keep.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                this.LoadProperty(FloorCodeProperty, dr.GetString("FLOOR_CODE").TrimEnd());
                this.LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
                this.LoadProperty(FloorTypeProperty, dr.GetString("FLOOR_TYPE").TrimEnd());
                this.LoadProperty(BlockCodeProperty, dr.GetString("BLOCK_CODE").TrimEnd());
                this.LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
                this.LoadProperty(GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
                this.LoadProperty(Address1Property, dr.GetString("ADDRESS1").TrimEnd());
                this.LoadProperty(Address2Property, dr.GetString("ADDRESS2").TrimEnd());
                this.LoadProperty(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
                // The date columns hold integers that LoadPropertyConvert turns into SmartDate
                // values; EXT_DATE1 feeds ProjectionStartDate.
                this.LoadPropertyConvert(ProjectionStartDateProperty, dr.GetInt32("EXT_DATE1"));
                this.LoadPropertyConvert(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                this.LoadPropertyConvert(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                this.LoadPropertyConvert(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                this.LoadPropertyConvert(ExtDate5Property, dr.GetInt32("EXT_DATE5"));
                // VALUE columns are read as decimals and converted to SmartFloat values.
                this.LoadPropertyConvert(Value1Property, dr.GetDecimal("VALUE_1"));
                this.LoadPropertyConvert(Value2Property, dr.GetDecimal("VALUE_2"));
                this.LoadPropertyConvert(Value3Property, dr.GetDecimal("VALUE_3"));
                this.LoadPropertyConvert(Value4Property, dr.GetDecimal("VALUE_4"));
                this.LoadPropertyConvert(Value5Property, dr.GetDecimal("VALUE_5"));
                this.LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                this.LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));

            }
        }

        #endregion

        #region Data Access - Insert
        /// <summary>
        /// Each insert opens and disposes its own connection, and DataPortal_Update reuses this
        /// path.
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
                // A single stored procedure named from the entity code handles both inserting and
                // updating, which is why DataPortal_Update can call this same method.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_FLR_" + this.DTB + "_InsertUpdate");
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                // DONE : Insert 의 경우 LoadValue 적용을 하지 않는다.
                // Concurrency Test 를 위해서는 ExecuteFetch 를 실행해서 LoadValue 로 처리하여야 한다.
            }
        }
        /// <summary>
        /// Every parameter name must match the stored procedure's signature; date properties are
        /// sent as integers and SmartFloat values as decimals through ReadPropertyConvert.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            #region result.AddWithValue(cm
            cm.Parameters.AddWithValue("@FLOOR_CODE", this.ReadProperty(FloorCodeProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", this.ReadProperty(DescriptionProperty));
            cm.Parameters.AddWithValue("@FLOOR_TYPE", this.ReadProperty(FloorTypeProperty));
            cm.Parameters.AddWithValue("@BLOCK_CODE", this.ReadProperty(BlockCodeProperty));
            cm.Parameters.AddWithValue("@LOCATION", this.ReadProperty(LocationProperty));
            cm.Parameters.AddWithValue("@GEO_LOCATION", this.ReadProperty(GeoLocationProperty));
            cm.Parameters.AddWithValue("@ADDRESS1", this.ReadProperty(Address1Property));
            cm.Parameters.AddWithValue("@ADDRESS2", this.ReadProperty(Address2Property));
            cm.Parameters.AddWithValue("@PAYMENT_TERM", this.ReadProperty(PaymentTermProperty));
            cm.Parameters.AddWithValue("@EXT_DATE1", this.ReadPropertyConvert<SmartDate, int>(ProjectionStartDateProperty));
            cm.Parameters.AddWithValue("@EXT_DATE2", this.ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", this.ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", this.ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
            cm.Parameters.AddWithValue("@EXT_DATE5", this.ReadPropertyConvert<SmartDate, int>(ExtDate5Property));
            cm.Parameters.AddWithValue("@VALUE_1", this.ReadPropertyConvert<SmartFloat, decimal>(Value1Property));
            cm.Parameters.AddWithValue("@VALUE_2", this.ReadPropertyConvert<SmartFloat, decimal>(Value2Property));
            cm.Parameters.AddWithValue("@VALUE_3", this.ReadPropertyConvert<SmartFloat, decimal>(Value3Property));
            cm.Parameters.AddWithValue("@VALUE_4", this.ReadPropertyConvert<SmartFloat, decimal>(Value4Property));
            cm.Parameters.AddWithValue("@VALUE_5", this.ReadPropertyConvert<SmartFloat, decimal>(Value5Property));
            cm.Parameters.AddWithValue("@UPDATED_BY", this.ReadProperty(UpdatedByProperty));
            // The stamp is today's date converted by ToSunDate, not the Updated property, so any
            // value held in Updated is ignored on save.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            #endregion
        }
        #endregion

        // CSLA_DESIGN :: Data Access - Update
        #region Data Access - Update
        protected override void DataPortal_Update()
        {
            // Update and insert share the InsertUpdate procedure, so an existing floor is written
            // by the same parameter set as a new one.
            this.DataPortal_Insert();
        }

        #endregion

        #region Data Access - DeleteSelf
        /// <summary>
        /// Runs from DeleteFLRAsync with no loaded object, so the table suffix comes from the
        /// criteria's DB rather than from this.DTB; deleting a code with no row affects nothing.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    // The floor code is passed as a parameter, with null sent as an empty string,
                    // and only the table suffix is joined into the SQL text.
                    cm.CommandText = "DELETE FROM pbs_RE_FLOOR_" + criteria.DB + " WHERE FLOOR_CODE = @FLOOR_CODE";
                    cm.Parameters.AddWithValue("@FLOOR_CODE", criteria.FloorCode ?? string.Empty);
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion


    }
}
