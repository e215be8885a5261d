/*
 * Loads, creates, saves, copies and deletes one project record, using the CSLA data portal. Each
 * project lives in a table whose name ends in an entity code. The static factories pack that code
 * (from GetDTB) and the project code into a Criteria. The portal then runs DataPortal_Create,
 * DataPortal_Fetch or DataPortal_Delete, and DataPortal_Create and DataPortal_Fetch copy the
 * criteria's DB into DTB before any SQL is built from it. SaveBOAsync checks that the object is
 * dirty, savable and, if new, not a duplicate, then saves it. Insert and update both send the same
 * parameters to one InsertUpdate procedure. Dates are stored as integers and numbers as decimals,
 * but properties show them as strings through SmartDate and SmartFloat.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;

using Csla;
using Csla.Data;
using System.Data;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using JALRATO.Database;
using JALRATO.Helper.Exceptions;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Project (Editable)
    /// </summary>
    [Serializable]
    [DB(TableName = "pbs_RE_PROJECT_XXX")]
    [LanletecCommand(Desc = "Project (RE)")]
    public class PRJ : EBO<PRJ>, IDocLink
    {
        public const string APICommand = "pbs_bo_re_prj";

        /// <summary>
        /// Hides the base member and maps to EntityCode/SetEntity. The fetch, insert and update SQL
        /// add this value to the table or procedure name, so it must be set before any of them
        /// runs.
        /// </summary>
        private new string DTB
        {
            get { return EntityCode; }
            set { SetEntity(value); }
        }

        #region Business Properties
        /// <summary>
        /// The key column. The private setter uses LoadProperty, so assigning it skips rule checks
        /// and does not mark the object dirty. It is assigned only in DataPortal_Create,
        /// CopyBOAsync and, through ProjectCodeProperty, in FetchObject.
        /// </summary>
        [DataObjectField(true, false)]
        [CellInfo(GroupName = "General", Tips = "Project code is unique")]
        [Rule(Required = true)]
        public string ProjectCode
        {
            get { return GetProperty(ProjectCodeProperty); }
            private set { LoadProperty(ProjectCodeProperty, value); }
        }

        [CellInfo(GroupName = "General", Tips = "Project name")]
        [Rule(Required = true)]
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        [CellInfo(GroupName = "Address", Tips = "Project Address")]
        public string Address1
        {
            get { return GetProperty(Address1Property); }
            set { SetProperty(Address1Property, value); }
        }

        [CellInfo(GroupName = "Address", Tips = "Project Address 2")]
        public string Address2
        {
            get { return GetProperty(Address2Property); }
            set { SetProperty(Address2Property, value); }
        }

        [CellInfo(GroupName = "Address")]
        public string District
        {
            get { return GetProperty(DistrictProperty); }
            set { SetProperty(DistrictProperty, value); }
        }

        [CellInfo(GroupName = "Address")]
        public string City
        {
            get { return GetProperty(CityProperty); }
            set { SetProperty(CityProperty, value); }
        }

        [CellInfo(GroupName = "Address", Tips = "Coordinate for linking to online map")]
        public string GeoLocation
        {
            get { return GetProperty(GeoLocationProperty); }
            set { SetProperty(GeoLocationProperty, value); }
        }

        /// <summary>
        /// The lookup type named in CellInfo is this same class, so the value is expected to be
        /// another project's code.
        /// </summary>
        [CellInfo("JALRATO.BO.RE.PRJ", GroupName = "Analysis", Tips = "Parent Project define the hierarchy of all project")]
        public string ParentProject
        {
            get { return GetProperty(ParentProjectProperty); }
            set { SetProperty(ParentProjectProperty, value); }
        }

        [CellInfo(GroupName = "Analysis", Tips = "Project classification like : Resident/Office/ShopingCenter")]
        public string ProjectType
        {
            get { return GetProperty(ProjectTypeProperty); }
            set { SetProperty(ProjectTypeProperty, value); }
        }

        [CellInfo("JALRATO.BO.RE.PTD", GroupName = "Payment", Tips = "Payment profile for this project")]
        public string PaymentTerm
        {
            get { return GetProperty(PaymentTermProperty); }
            set { SetProperty(PaymentTermProperty, value); }
        }

        #region Extended Columns
        [CellInfo(GroupName = "Analysis", Hidden = true)]
        public string NcRe1
        {
            get { return GetProperty(NcRe1Property); }
            set { SetProperty(NcRe1Property, value); }
        }

        [CellInfo(GroupName = "Analysis", Hidden = true)]
        public string NcRe2
        {
            get { return GetProperty(NcRe2Property); }
            set { SetProperty(NcRe2Property, value); }
        }

        [CellInfo(GroupName = "Analysis", Hidden = true)]
        public string NcRe3
        {
            get { return GetProperty(NcRe3Property); }
            set { SetProperty(NcRe3Property, value); }
        }

        [CellInfo(GroupName = "Analysis", Hidden = true)]
        public string NcRe4
        {
            get { return GetProperty(NcRe4Property); }
            set { SetProperty(NcRe4Property, value); }
        }

        [CellInfo("DA")]
        public string DataAccessGroup
        {
            get { return GetProperty(DataAccessGroupProperty); }
            set { SetProperty(DataAccessGroupProperty, value); }
        }

        /// <summary>
        /// Kept as a SmartDate and persisted in EXT_DATE1 as an integer. The getter returns the
        /// SmartDate text, and the setter parses the incoming string into a SmartDate.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Planning", Tips = "Used for revenue modelling, indicating the assuming revenue date")]
        public string ProjectionStartDate
        {
            get { return GetProperty(ProjectionStartDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(ProjectionStartDateProperty, value); }
        }

        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
        }

        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
        }

        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
        }

        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string ExtDate5
        {
            get { return GetProperty(ExtDate5Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate5Property, value); }
        }

        /// <summary>
        /// Value1 to Value5 are held as SmartFloat and shown as strings. They are persisted as
        /// decimals in VALUE_1 to VALUE_5.
        /// </summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value1
        {
            get { return GetPropertyConvert<SmartFloat, string>(Value1Property); }
            set { SetPropertyConvert<SmartFloat, string>(Value1Property, value); }
        }

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value2
        {
            get { return GetPropertyConvert<SmartFloat, string>(Value2Property); }
            set { SetPropertyConvert<SmartFloat, string>(Value2Property, value); }
        }

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value3
        {
            get { return GetPropertyConvert<SmartFloat, string>(Value3Property); }
            set { SetPropertyConvert<SmartFloat, string>(Value3Property, value); }
        }

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value4
        {
            get { return GetPropertyConvert<SmartFloat, string>(Value4Property); }
            set { SetPropertyConvert<SmartFloat, string>(Value4Property, value); }
        }

        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string Value5
        {
            get { return GetPropertyConvert<SmartFloat, string>(Value5Property); }
            set { SetPropertyConvert<SmartFloat, string>(Value5Property, value); }
        }
        #endregion

        /// <summary>
        /// Only loaded from the row or set empty on create. Saves send back whatever value is held,
        /// so a new object sends an empty string.
        /// </summary>
        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Saves never send this value. AddInsertParameters always sends today's date, so this
        /// property shows the stamp as of the last fetch, not the last save.
        /// </summary>
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }
        #endregion

        /// <summary>
        /// Each registration ties a PropertyInfo to its property through the lambda. The
        /// Get/Set/Load/Read calls above and below address stored values through these fields.
        /// </summary>
        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public static readonly PropertyInfo<string> Address1Property = RegisterProperty<string>(c => c.Address1);
        public static readonly PropertyInfo<string> Address2Property = RegisterProperty<string>(c => c.Address2);
        public static readonly PropertyInfo<string> DistrictProperty = RegisterProperty<string>(c => c.District);
        public static readonly PropertyInfo<string> CityProperty = RegisterProperty<string>(c => c.City);
        public static readonly PropertyInfo<string> GeoLocationProperty = RegisterProperty<string>(c => c.GeoLocation);
        public static readonly PropertyInfo<string> ParentProjectProperty = RegisterProperty<string>(c => c.ParentProject);
        public static readonly PropertyInfo<string> ProjectTypeProperty = RegisterProperty<string>(c => c.ProjectType);

        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);

        public static readonly PropertyInfo<string> NcRe1Property = RegisterProperty<string>(c => c.NcRe1);
        public static readonly PropertyInfo<string> NcRe2Property = RegisterProperty<string>(c => c.NcRe2);
        public static readonly PropertyInfo<string> NcRe3Property = RegisterProperty<string>(c => c.NcRe3);
        public static readonly PropertyInfo<string> NcRe4Property = RegisterProperty<string>(c => c.NcRe4);
        public static readonly PropertyInfo<string> DataAccessGroupProperty = RegisterProperty<string>(c => c.DataAccessGroup);
        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        public static readonly PropertyInfo<SmartDate> ExtDate5Property = RegisterProperty<SmartDate>(c => c.ExtDate5);
        public static readonly PropertyInfo<SmartFloat> Value1Property = RegisterProperty<SmartFloat>(c => c.Value1);
        public static readonly PropertyInfo<SmartFloat> Value2Property = RegisterProperty<SmartFloat>(c => c.Value2);
        public static readonly PropertyInfo<SmartFloat> Value3Property = RegisterProperty<SmartFloat>(c => c.Value3);
        public static readonly PropertyInfo<SmartFloat> Value4Property = RegisterProperty<SmartFloat>(c => c.Value4);
        public static readonly PropertyInfo<SmartFloat> Value5Property = RegisterProperty<SmartFloat>(c => c.Value5);
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        /// <summary>
        /// Registered with an empty friendly name and a default empty SmartDate. A new object
        /// therefore holds an empty date here before DataPortal_Create sets it.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

        /// <summary>
        /// Trailing spaces are trimmed, so "P01   " prints as "P01".
        /// </summary>
        public override string ToString()
        {
            return ProjectCode.TrimEnd();
        }

        /// <summary>
        /// Create new instance
        /// </summary>
        public static async Task<PRJ> NewPRJAsync(string pProjectCode)
        {
            // Duplicate check before any object is built. An existing code raises a business-rule
            // stop. An empty code passes, because ExistsAsync returns false for it.
            if (await PRJ.ExistsAsync(pProjectCode))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(PRJ).ToString(), pProjectCode));
            }
            // Goes through DataPortal_Create, which is marked RunLocal. GetDTB supplies the entity
            // code that becomes the table suffix.
            return await DataPortal.CreateAsync<PRJ>(new Criteria { DB = PRJ.GetDTB(), ProjectCode = pProjectCode });
        }

        /// <summary>
        /// Get an instance of this object
        /// </summary>
        public static async Task<PRJ> GetPRJAsync(string pProjectCode)
        {
            // If no row matches, FetchObject loads nothing, and the returned object keeps the
            // default values its properties start with.
            return await DataPortal.FetchAsync<PRJ>(new Criteria { DB = PRJ.GetDTB(), ProjectCode = pProjectCode });
        }

        /// <summary>
        /// Delete an instance
        /// </summary>
        public static async Task<string> DeletePRJAsync(string pProjectCode)
        {
            // The passed code is returned whether or not a row was removed; the affected-row count
            // is not read.
            await DataPortal.DeleteAsync<PRJ>(new Criteria { DB = PRJ.GetDTB(), ProjectCode = pProjectCode });
            return pProjectCode;
        }

        /// <summary>
        /// Check if record exists using a project code
        /// </summary>
        public static async Task<bool> ExistsAsync(string pProjectCode)
        {
            // A null or empty code returns false without querying the database.
            if (string.IsNullOrEmpty(pProjectCode))
            {
                return false;
            }
            else
            {
                // Builds the SQL by concatenation and doubles single quotes, so O'Neil becomes
                // 'O''Neil'. The table suffix comes from the master entity code for PRJ, not from
                // an instance's DTB. The record exists when the count is greater than zero.
                return await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_RE_PROJECT_" + Ctx.EntityInfo.GetMasterEntityCode(typeof(PRJ)) + " WHERE PROJECT_CODE = '" + pProjectCode.Replace("'", "''") + "'") > 0;
            }
        }

        /// <summary>
        /// Save this object to the database
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // The guards run in order: unchanged object, then unsavable object (broken rules or
            // busy), then a duplicate code for new objects only. Each one raises its own warning
            // or stop.
            if (!IsDirty)
                ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            if (!IsSavable)
                ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));
            if (IsNew)
            {
                // Only new objects are checked. An existing object's code cannot change through
                // its private setter, so updating it cannot create a duplicate.
                if (await PRJ.ExistsAsync(ProjectCode))
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
            }
            // Commits pending edit levels first, because CSLA refuses to save a root object that
            // is still inside an edit.
            ApplyEdit();

            // CSLA save returns the saved object, which can be a different instance. Callers
            // should keep using r, not this.
            var r = await this.SaveAsync();
            // In batch saving mode the cached project list is left as it was. Otherwise it is
            // invalidated so later list reads reflect this save.
            if (!Ctx.IsBatchSavingMode)
            {
                PRJInfoList.InvalidateCache();
            }

            return r;
        }

        /// <summary>
        /// Copy an instance of this object
        /// </summary>
        public async Task<PRJ> CopyBOAsync(string pProjectCode)
        {
            // Refuses a target code that already exists, using a translated message that names the
            // command description.
            if (await PRJ.ExistsAsync(pProjectCode)) ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().LanletecCommandDesc()));
            // The clone is detached from this instance. It is then pointed at the current entity,
            // given the new code and marked new, so a later save goes down the insert path.
            var r = this.Clone();
            r.DTB = PRJ.GetDTB();
            r.ProjectCode = pProjectCode;
            r.MarkNew();
            // Rules are checked again after the key changes, and ApplyEdit commits the edit level.
            // The copy is returned unsaved, and SaveBOAsync repeats the duplicate check when it is
            // stored.
            r.BusinessRules.CheckRules();
            r.ApplyEdit();
            return r;
        }

        #region DataPortal partial methods
        /// <summary>
        /// RunLocal runs creation where it is called, without a trip through a remote portal.
        /// BypassPropertyChecks keeps the assignments below from each firing rules. One CheckRules
        /// call at the end evaluates everything: for example, Name is left empty, so the Required
        /// rule on Name is broken and IsSavable stays false until a name is set.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                // Runs before the explicit assignments, so the assignments below win for every
                // property they set.
                SetDefaultValues();
                // DTB comes from the criteria, so the object belongs to the entity that GetDTB
                // returned in the factory.
                DTB = criteria.DB;
                ProjectCode = criteria.ProjectCode;
                Name = string.Empty;
                Address1 = string.Empty;
                Address2 = string.Empty;
                District = string.Empty;
                City = string.Empty;
                GeoLocation = string.Empty;
                ParentProject = string.Empty;
                ProjectType = string.Empty;

                PaymentTerm = string.Empty;

                NcRe1 = string.Empty;
                NcRe2 = string.Empty;
                NcRe3 = string.Empty;
                NcRe4 = string.Empty;
                DataAccessGroup = string.Empty;
                // Empty strings go through the same SmartDate and SmartFloat conversions that the
                // setters use for user input.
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
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB must be assigned before ExecuteFetch, because the query's table name is built from
        /// it.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The table suffix is concatenated into the text, while the project code goes in
                // as the @PROJECT_CODE parameter.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_PROJECT_" + DTB + " WHERE PROJECT_CODE = @PROJECT_CODE");
                cm.Parameters.AddWithValue("@PROJECT_CODE", criteria.ProjectCode);

                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            // Only the first row is read. With no row, no property is loaded.
            if (dr.Read())
            {
                // Loading under BypassPropertyChecks fills the object without triggering rules.
                // LoadProperty also leaves it not dirty.
                using (BypassPropertyChecks)
                {

                    // SafeDataReader returns empty strings and zeros for database nulls. TrimEnd
                    // removes padding, so "P01   " from a fixed-width column loads as "P01".
                    LoadProperty(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
                    LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
                    LoadProperty(Address1Property, dr.GetString("ADDRESS1").TrimEnd());
                    LoadProperty(Address2Property, dr.GetString("ADDRESS2").TrimEnd());
                    LoadProperty(DistrictProperty, dr.GetString("DISTRICT").TrimEnd());
                    LoadProperty(CityProperty, dr.GetString("CITY").TrimEnd());
                    LoadProperty(GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
                    LoadProperty(ParentProjectProperty, dr.GetString("PARENT_PROJECT").TrimEnd());
                    LoadProperty(ProjectTypeProperty, dr.GetString("PROJECT_TYPE").TrimEnd());
                    LoadProperty(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());


                    LoadProperty(NcRe1Property, dr.GetString("NC_RE1").TrimEnd());
                    LoadProperty(NcRe2Property, dr.GetString("NC_RE2").TrimEnd());
                    LoadProperty(NcRe3Property, dr.GetString("NC_RE3").TrimEnd());
                    LoadProperty(NcRe4Property, dr.GetString("NC_RE4").TrimEnd());
                    // The NC_RE5 column feeds DataAccessGroup, mirroring the @NC_RE5 parameter on
                    // save.
                    LoadProperty(DataAccessGroupProperty, dr.GetString("NC_RE5").TrimEnd());
                    // Date columns are integers and are converted into SmartDate on load.
                    // ReadPropertyConvert turns them back into integers on save.
                    LoadPropertyConvert<SmartDate, int>(ProjectionStartDateProperty, dr.GetInt32("EXT_DATE1"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                    LoadPropertyConvert<SmartDate, int>(ExtDate5Property, dr.GetInt32("EXT_DATE5"));
                    // Decimal columns become SmartFloat, and the string properties then format
                    // them.
                    LoadPropertyConvert<SmartFloat, decimal>(Value1Property, dr.GetDecimal("VALUE_1"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value2Property, dr.GetDecimal("VALUE_2"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value3Property, dr.GetDecimal("VALUE_3"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value4Property, dr.GetDecimal("VALUE_4"));
                    LoadPropertyConvert<SmartFloat, decimal>(Value5Property, dr.GetDecimal("VALUE_5"));
                    LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                    LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));

                }
            }
            return;
        }

        /// <summary>
        /// Insert and update call the same stored procedure with the same parameter set. Any
        /// difference between the two is handled inside that procedure.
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
                // The procedure name is built from DTB, so each entity has its own InsertUpdate
                // procedure.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_RE_PRJ_" + DTB + "_InsertUpdate");
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Every column is sent on every save. Renaming a property or column means changing
        /// FetchObject, this method and the stored procedure together.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@PROJECT_CODE", ReadProperty(ProjectCodeProperty));
            cm.Parameters.AddWithValue("@NAME", ReadProperty(NameProperty));
            cm.Parameters.AddWithValue("@ADDRESS1", ReadProperty(Address1Property));
            cm.Parameters.AddWithValue("@ADDRESS2", ReadProperty(Address2Property));
            cm.Parameters.AddWithValue("@DISTRICT", ReadProperty(DistrictProperty));
            cm.Parameters.AddWithValue("@CITY", ReadProperty(CityProperty));
            cm.Parameters.AddWithValue("@GEO_LOCATION", ReadProperty(GeoLocationProperty));
            cm.Parameters.AddWithValue("@PARENT_PROJECT", ReadProperty(ParentProjectProperty));
            cm.Parameters.AddWithValue("@PROJECT_TYPE", ReadProperty(ProjectTypeProperty));
            cm.Parameters.AddWithValue("@PAYMENT_TERM", ReadProperty(PaymentTermProperty));
            cm.Parameters.AddWithValue("@NC_RE1", ReadProperty(NcRe1Property));
            cm.Parameters.AddWithValue("@NC_RE2", ReadProperty(NcRe2Property));
            cm.Parameters.AddWithValue("@NC_RE3", ReadProperty(NcRe3Property));
            cm.Parameters.AddWithValue("@NC_RE4", ReadProperty(NcRe4Property));
            // DataAccessGroup travels in the NC_RE5 slot, and ProjectionStartDate travels as
            // @EXT_DATE1 below.
            cm.Parameters.AddWithValue("@NC_RE5", ReadProperty(DataAccessGroupProperty));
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
            cm.Parameters.AddWithValue("@UPDATED_BY", ReadProperty(UpdatedByProperty));
            // The update stamp is always today's date, converted by ToSunDate into the integer
            // form that the UPDATED column is read back in.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
        }

        /// <summary>
        /// Repeats ExecuteInsert's steps inline: the same procedure name and the same
        /// AddInsertParameters call.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_RE_PRJ_" + DTB + "_InsertUpdate");
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Uses criteria.DB rather than DTB, because the delete runs on a fresh object that never
        /// loaded a row. The code is passed as a parameter.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_RE_PROJECT_" + criteria.DB + " WHERE PROJECT_CODE = @PROJECT_CODE";
                    cm.Parameters.AddWithValue("@PROJECT_CODE", criteria.ProjectCode);
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// Carries the project code and the DB entity code, which the factories set. It is
        /// serializable so it can pass through the data portal.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// ReadProperty and LoadProperty address the value directly, with no rule or
            /// authorization checks.
            /// </summary>
            public string ProjectCode
            {
                get { return ReadProperty(ProjectCodeProperty); }
                set { LoadProperty(ProjectCodeProperty, value); }
            }

            /// <summary>
            /// Trims trailing spaces, in the same way PRJ.ToString does.
            /// </summary>
            public override string ToString()
            {
                return ProjectCode.TrimEnd();
            }

            public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
        }
        #endregion
    }
}
