/*
 * Defines VBKG, an editable CSLA business object for one visit booking row. The row lives in a
 * table named pbs_CRM_VISIT_BOOKING_ followed by the entity code held in DTB. Static factory
 * methods pass a Criteria carrying the line number to the CSLA DataPortal, which runs
 * DataPortal_Create, DataPortal_Fetch or DataPortal_Delete. SaveBOAsync goes through base
 * SaveAsync, which calls DataPortal_Insert for new objects and DataPortal_Update for existing
 * ones, and both share one parameter builder. Each property keeps a typed value (int, SmartDate,
 * SmartDuration) in CSLA's field manager but exposes it as a string. The entity code must be set
 * before any SQL runs, because it picks the table and stored procedure names.
 */
namespace JALRATO.BO.CRM
{
    using Csla;
    using Csla.Data;
    using JALRATO.Helper;
    using JALRATO.CORE;

    using JALRATO.Database;
    using JALRATO.Helper.Extension;

    using System;
    using JALRATO.SmartData;
    using System.Threading.Tasks;
    using System.Collections;
    using JALRATO.Helper.Exceptions;
    using JALRATO.Helper.Security;
    using JALRATO.Interfaces;
    using JALRATO.CORE.Annotation;

    /// <summary>
    /// The XXX in the table name is the same placeholder that ExecuteInsert and DataPortal_Update
    /// replace with DTB to build stored procedure names, so one class serves every entity's table.
    /// </summary>
    [Serializable, LanletecCommand(Desc = "Visit Booking (CRM)"), DB(TableName = "pbs_CRM_VISIT_BOOKING_XXX")]
    public class VBKG : EBO<VBKG>, IEditable, ISupportDynamicCaption, ILookupProvider
    {
        #region Constants, Members, Properties and Business Methods
        
        /// <summary>
        /// Status values. Pending is the empty string, so a booking built by DataPortal_Create,
        /// which sets Status to string.Empty, starts out Pending.
        /// </summary>
        public const string Pending = "";
        public const string Scheduling = "Scheduling";
        public const string Appointment = "Appointment";
        public const string Cancel = "Cancel";
        public const string Confirmed = "Confirmed";
        public const string Done = "Done";

        /// <summary>
        /// Entity code that becomes the table suffix in every query. Reading returns the base
        /// EntityCode, and writing goes through SetEntity. Create, Fetch and Delete set it from the
        /// criteria, and CopyBOAsync sets it from GetDTB(), before any SQL is built.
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

        #region Attributes

/// <summary>
/// Line number of the booking, the row key used in every WHERE clause. It is stored as an int but
/// exposed as a string, so callers and the grid work with text.
/// </summary>
public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        /// <summary>
        /// Marks LineNo as both primary key and identity for data-binding tools. The database
        /// assigns the real value during insert.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, true)]
        public string LineNo
        {
            get 
            {
                return GetPropertyConvert<int, string>(LineNoProperty);
            }
            // Only this class can change the key. The string goes through ToInteger before it is
            // stored in the int field.
            private set
            { 
                LoadProperty(LineNoProperty, value.ToInteger()); 
            }
        }

        /// <summary>
        /// Registration date, kept as a SmartDate and shown as its Text. The database column is an
        /// int, converted on fetch and again when parameters are built. It is Required, so a new
        /// booking is invalid until it is filled.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> RegDateProperty = RegisterProperty<SmartDate>(c => c.RegDate);
        /// <summary >
        /// Entered date for the visit
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(memberTitle:"Calendar", cellDataType:CellDataType.String, GroupName = "Reference", Tips = "Normally automatic entered by system")]
        [Rule(Required = true)]
        public string RegDate
        {
            get 
            {
                return GetProperty(RegDateProperty).Text;
            }
            set 
            {
                // SetPropertyConvert parses the string into a SmartDate, so the setter accepts
                // text such as an entered date.
                SetPropertyConvert<SmartDate, string>(RegDateProperty, value);
            }
        }

        public static readonly PropertyInfo<string> ReferenceProperty = RegisterProperty<string>(c => c.Reference);
        /// <summary >
        /// Reference of the visit, for book keeping
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Reference")]
        public string Reference
        {
            get 
            {
                return GetProperty(ReferenceProperty);
            }
            set 
            {
                SetProperty(ReferenceProperty, value);
            }
        }

        public static readonly PropertyInfo<string> VisitorIdProperty = RegisterProperty<string>(c => c.VisitorId);
        /// <summary >
        /// Id of the visit to select from the list for registered visitor
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(ControlType = CtrlType.Lookup, GroupName = "Visitor", Tips = "Select pre-rgistered visitor from the list")]
        public string VisitorId
        {
            get 
            {
                return GetProperty(VisitorIdProperty);
            }
            set 
            {
                SetProperty(VisitorIdProperty, value);
            }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        /// <summary >
        /// The personal name of visitor, if not registered, this is a required field
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her name here")]
        [Rule(Required = true)]
        public string Name
        {
            get 
            {
                return GetProperty(NameProperty);
            }
            set 
            {
                SetProperty(NameProperty, value);
            }
        }

        public static readonly PropertyInfo<string> PidProperty = RegisterProperty<string>(c => c.Pid);
        /// <summary >
        /// Personal id, if the visitor is not registered
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her personal identification number here")]
        public string Pid
        {
            get 
            {
                return GetProperty(PidProperty);
            }
            set 
            {
                SetProperty(PidProperty, value);
            }
        }

        /// <summary>
        /// Date of birth with an empty SmartDate as its registered default, so an unset value reads
        /// back as empty text.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> DobProperty = RegisterProperty<SmartDate>(c => c.Dob, "", new SmartDate(""));
        /// <summary >
        /// visitor's data of birth
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her date of birth here")]
        public string Dob
        {
            get 
            {
                return GetProperty(DobProperty).Text;
            }
            set 
            {
                // Builds the SmartDate directly from the string. FetchObject also goes through
                // this setter, passing the int column as text.
                SetProperty(DobProperty, new SmartDate(value));
            }
        }

        public static readonly PropertyInfo<string> AddressProperty = RegisterProperty<string>(c => c.Address);
        /// <summary >
        /// Address of the visitor, if not registered
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her address here")]
        public string Address
        {
            get 
            {
                return GetProperty(AddressProperty);
            }
            set 
            {
                SetProperty(AddressProperty, value);
            }
        }

        public static readonly PropertyInfo<string> PhoneProperty = RegisterProperty<string>(c => c.Phone);
        /// <summary >
        /// Telephone of the visitor, if not registered
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her telephone here")]
        public string Phone
        {
            get 
            {
                return GetProperty(PhoneProperty);
            }
            set 
            {
                SetProperty(PhoneProperty, value);
            }
        }

        public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);
        /// <summary >
        /// Email of the visitor, if not registered
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Visitor", Tips = "If the visitor is not registered yet, enter his/her email here")]
        public string Email
        {
            get 
            {
                return GetProperty(EmailProperty);
            }
            set 
            {
                SetProperty(EmailProperty, value);
            }
        }

        /// <summary>
        /// Number of the appointment bound to this booking, stored as an int and shown as a string.
        /// The private setter means only Create and Fetch assign it here.
        /// </summary>
        public static readonly PropertyInfo<int> AppointmentNoProperty = RegisterProperty<int>(c => c.AppointmentNo);
        /// <summary >
        /// Appointment No
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Visit", Tips = "Assigned by system when an appointment has been created and bind to this booking")]
        public string AppointmentNo
        {
            get 
            {
                return GetPropertyConvert<int,string>(AppointmentNoProperty);
            }
            private set
            { 
                LoadProperty(AppointmentNoProperty, value.ToInteger()); 
            }
        }

        public static readonly PropertyInfo<string> VisitTypeProperty = RegisterProperty<string>(c => c.VisitType);
        /// <summary >
        /// Visit Type
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(memberTitle:"pbs.BO.CRM.VisitType", cellDataType:CellDataType.String, GroupName = "Visit", Tips = "Enter the type of the visit. Visit type define the estimating duration of the visit and the constrain for resources and locations")]
        [Rule(Required = true)]
        public string VisitType
        {
            get 
            {
                return GetProperty(VisitTypeProperty);
            }
            set 
            {
                SetProperty(VisitTypeProperty, value);
            }
        }

        /// <summary>
        /// Estimated duration, kept as a SmartDuration and exchanged with the database as a
        /// decimal. It is Required, so it must be set before the object is savable.
        /// </summary>
        public static readonly PropertyInfo<SmartDuration> EstVisitTimeProperty = RegisterProperty<SmartDuration>(c => c.EstVisitTime);
        /// <summary >
        /// how long is the visit likly to take
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Visit", Tips = "The duration of the visit")]
        [Rule(Required = true)]
        public string EstVisitTime
        {
            get 
            {
                return GetPropertyConvert<SmartDuration,string>(EstVisitTimeProperty);
            }
            set 
            {
                SetPropertyConvert<SmartDuration,string>(EstVisitTimeProperty, value);
            }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        /// <summary >
        /// description of the visit
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Visit", Tips = "Enter the description for the visit")]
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

        public static readonly PropertyInfo<string> DaysOfWeekProperty = RegisterProperty<string>(c => c.DaysOfWeek);
        /// <summary >
        /// Days of Week as constrains to visit
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(memberTitle:"DaysOfWeek", cellDataType:CellDataType.String, GroupName = "Visit", Tips = "Enter the day of week constrains for the visit: Mon/Tue/Wed/Thu/Fri/Sat/Sun")]
        public string DaysOfWeek
        {
            get 
            {
                return GetProperty(DaysOfWeekProperty);
            }
            set 
            {
                SetProperty(DaysOfWeekProperty, value);
            }
        }

        public static readonly PropertyInfo<string> DayPeriodsProperty = RegisterProperty<string>(c => c.DayPeriods);
        /// <summary >
        /// Morning or afternoon...
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(memberTitle:"DayPeriods", cellDataType:CellDataType.String, GroupName = "Visit", Tips = "Enter the day of week constrains for the visit: morning/afternoon/evening")]
        public string DayPeriods
        {
            get 
            {
                return GetProperty(DayPeriodsProperty);
            }
            set 
            {
                SetProperty(DayPeriodsProperty, value);
            }
        }

        /// <summary>
        /// Preferred date. Unlike RegDate, Dob and Updated, its column is read and written as a
        /// string, not an int.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> PreferredDateProperty = RegisterProperty<SmartDate>(c => c.PreferredDate);
        /// <summary >
        /// Preferd date to visit
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(memberTitle:"Calendar", cellDataType:CellDataType.String, GroupName = "Visit", Tips = "Enter the preferred day the visitor want to visit")]
        public string PreferredDate
        {
            get 
            {
                return GetProperty(PreferredDateProperty).Text;
            }
            set 
            {
                SetPropertyConvert<SmartDate, string>(PreferredDateProperty, value);
            }
        }

        public static readonly PropertyInfo<string> PreferedTimeProperty = RegisterProperty<string>(c => c.PreferedTime);
        /// <summary >
        /// Preferred time to visit
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(GroupName = "Visit", Tips = "Enter the preferred time the visitor want to visit")]
        public string PreferedTime
        {
            get 
            {
                return GetProperty(PreferedTimeProperty);
            }
            set 
            {
                SetProperty(PreferedTimeProperty, value);
            }
        }

        public static readonly PropertyInfo<string> ResourceIdProperty = RegisterProperty<string>(c => c.ResourceId);
        /// <summary >
        /// If any special resource to be assigned 
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(memberTitle:"pbs.BO.CRM.Resource", cellDataType:CellDataType.String, GroupName = "Visit", Tips = "Enter the resource id for the visit, if applicatble. If let empty, one resource will be assigned to the visit by program")]
        public string ResourceId
        {
            get 
            {
                return GetProperty(ResourceIdProperty);
            }
            set 
            {
                SetProperty(ResourceIdProperty, value);
            }
        }

        public static readonly PropertyInfo<string> LocationIdProperty = RegisterProperty<string>(c => c.LocationId);
        /// <summary >
        /// Which office, for example, the visit want to have the appointment
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(memberTitle:"pbs.BO.CRM.Location", cellDataType:CellDataType.String, GroupName = "Visit", Tips = "Select, for example the office, which visitor want to place an appointment. In case the company have many branch")]
        public string LocationId
        {
            get 
            {
                return GetProperty(LocationIdProperty);
            }
            set 
            {
                SetProperty(LocationIdProperty, value);
            }
        }

        public static readonly PropertyInfo<string> SubmitViaProperty = RegisterProperty<string>(c => c.SubmitVia);
        /// <summary >
        /// Via mobile/web or desk?
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(Tips = "Submit via mobile/web/operator")]
        public string SubmitVia
        {
            get 
            {
                return GetProperty(SubmitViaProperty);
            }
            set 
            {
                SetProperty(SubmitViaProperty, value);
            }
        }

        /// <summary>
        /// Booking status. The private setter uses LoadProperty, which skips business rules and
        /// authorization and does not by itself mark the object dirty.
        /// </summary>
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        /// <summary >
        /// Booking status: Pending (default), scheduled, confirmed, arting, end
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(Tips = "Normally set by program.")]
        public string Status
        {
            get 
            {
                return GetProperty(StatusProperty);
            }
            private set
            { 
                LoadProperty(StatusProperty, value); 
            }
        }

        /// <summary>
        /// Last-update date, with a fresh SmartDate as default. It is display-only:
        /// AddInsertParameters always sends today's date instead of this value.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        /// <summary >
        /// Date of last updated
        ///<para>No remarks.</para> 
        /// </summary >
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get 
            {
                return GetProperty(UpdatedProperty).Text;
            }
            private set
            { 
                LoadPropertyConvert<SmartDate,string>(UpdatedProperty, value); 
            }
        }

        /// <summary>
        /// Code of the user who last saved the row. Like Updated, the save parameters take it from
        /// the current context rather than from this property.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        /// <summary >
        /// User had updated this record
        ///<para>No remarks.</para> 
        /// </summary >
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
        #endregion      

        #region Business and Validation Rules

        #endregion

        #region De-Constructors

        /// <summary>
        /// Shows the object as its trimmed line number, for example "42".
        /// </summary>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }


        /// <summary>
        /// Names Reference as the field used when this booking is linked from documents.
        /// </summary>
        protected override string DocLinkField()
        {
            return nameof(Reference);
        }

        #endregion      

        #region Factory Methods

        /// <summary>
        /// Creates a new booking for the given line number. It first asks ExistsAsync and stops
        /// with a business-rule exception if a row already has that number, then lets
        /// DataPortal.CreateAsync run DataPortal_Create.
        /// </summary>
        public static async Task<VBKG> NewVBKGAsync(string pLineNo)
        {
            if (await ExistsAsync(pLineNo))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(VBKG).ToString(),pLineNo));
            }
            return await DataPortal.CreateAsync<VBKG>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Loads a booking through DataPortal_Fetch. If no row matches, the fetch reads nothing and
        /// the object keeps default values.
        /// </summary>
        public static async Task<VBKG> GetVBKGAsync(string pLineNo)
        {
            return await DataPortal.FetchAsync<VBKG>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Deletes through DataPortal_Delete and returns the same line number it was given, so
        /// callers can tell which row was removed.
        /// </summary>
        public static async Task<string> DeleteVBKGAsync(string pLineNo)
        {
            await DataPortal.DeleteAsync<VBKG>(new Criteria(pLineNo));
            return pLineNo;
        }

        /// <summary>
        /// Reports whether a row with this line number exists in the current entity's table.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            // Null or empty input returns false without querying, so NewVBKGAsync accepts an empty
            // line number.
            if (string.IsNullOrEmpty(pLineNo)) return false; 
            // The number goes through ToInteger before it is placed in the query. A COUNT of 1 or
            // more returns true, and 0 returns false.
            return await SQLCommander.GetScalarIntegerAsync(@"SELECT COUNT(*) FROM pbs_CRM_VISIT_BOOKING_" + GetDTB() + @" WHERE  LINE_NO = '" + pLineNo.ToInteger() + "'", "") > 0;
        }

        /// <summary>
        /// Saves the booking and returns the saved object as IEditable.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // Saving an unchanged object is refused with a business-rule exception, as is saving
            // an object that is invalid or otherwise not savable.
            if (!IsDirty)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            }

            if (!IsSavable)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            }

            // ApplyEdit commits any open edit level. CSLA will not save an object with an
            // uncommitted edit in progress.
            ApplyEdit();
            // CSLA returns the saved object, which can be a different instance from this one, so
            // callers should keep using the returned value.
            var cm = await base.SaveAsync();
            // Outside batch mode the cached VBKGInfoList is cleared, so the next read of the list
            // sees this save.
            if (!Ctx.IsBatchSavingMode) // Don't cache any data when under batch save mode. This can dramtically improve the performance  
                VBKGInfoList.InvalidateCache();

            return cm;
        }

        /// <summary>
        /// Makes an unsaved copy of this booking under a new line number.
        /// </summary>
        public Task<VBKG> CopyBOAsync(string pLineNo)
        {
            var result = Clone();
            // The clone takes the current entity code so its later insert targets the current
            // entity's table.
            result.DTB = GetDTB();
            result.LineNo = pLineNo;
            // MarkNew makes the next save call DataPortal_Insert instead of DataPortal_Update.
            // Without it the copy would update the source row's key.
            result.MarkNew();
            // Rules are re-run so the copy's broken-rule state matches its values before it is
            // committed with ApplyEdit.
            result.BusinessRules.CheckRules();
            result.ApplyEdit();

            // The work is synchronous, so the result is wrapped in a completed task.
            return Task.FromResult(result);
        }

        /// <summary>
        /// RunLocal makes CSLA run this create on the calling side without a trip to a server data
        /// portal.
        /// </summary>
        [RunLocal, Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks lets the setters run without firing rules or authorization
            // while every field is reset to empty. Status, AppointmentNo, Updated and UpdatedBy
            // use private setters here.
            using (BypassPropertyChecks)
            {
                DTB = criteria.DB;
                LineNo = criteria.LineNo.ToString();
                RegDate = string.Empty;
                Reference = string.Empty;
                VisitorId = string.Empty;
                Name = string.Empty;
                Pid = string.Empty;
                Dob = string.Empty;
                Address = string.Empty;
                Phone = string.Empty;
                Email = string.Empty;
                AppointmentNo = string.Empty;
                VisitType = string.Empty;
                EstVisitTime = string.Empty;
                Description = string.Empty;
                DaysOfWeek = string.Empty;
                DayPeriods = string.Empty;
                PreferredDate = string.Empty;
                PreferedTime = string.Empty;
                ResourceId = string.Empty;
                LocationId = string.Empty;
                SubmitVia = string.Empty;
                Status = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            // Rules are checked once after the reset, so the Required fields RegDate, Name,
            // VisitType and EstVisitTime show as broken on a new booking.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Opens a connection and sets the entity code from the criteria before ExecuteFetch builds
        /// the table name from it.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Selects the row for the criteria's line number from the entity's table and loads it.
        /// </summary>
        private void ExecuteFetch(System.Data.IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
            {
                cm.SetDBCommand(System.Data.CommandType.Text, @"SELECT *" + @"
                        FROM pbs_CRM_VISIT_BOOKING_" + DTB + @" WHERE  LINE_NO = '" + criteria.LineNo + @"'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is read. If none matches, FetchObject is never called and
                    // all properties keep their defaults.
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }
            }
        }

        /// <summary>
        /// Copies one data-reader row into the fields with rules bypassed. String columns are
        /// TrimEnd-ed, so trailing spaces from the database never reach the properties.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        { 
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                // RegDate and Updated are stored as int dates and converted to SmartDate on load.
                LoadPropertyConvert<SmartDate, int>(RegDateProperty, dr.GetInt32("REG_DATE"));
                LoadProperty(ReferenceProperty, dr.GetString("REFERENCE").TrimEnd());
                LoadProperty(VisitorIdProperty, dr.GetString("VISITOR_ID").TrimEnd());
                LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
                LoadProperty(PidProperty, dr.GetString("PID").TrimEnd());
                // Dob and AppointmentNo go through their property setters with the int column as
                // text, rather than LoadProperty.
                Dob = dr.GetInt32("DOB").ToString();
                LoadProperty(AddressProperty, dr.GetString("ADDRESS").TrimEnd());
                LoadProperty(PhoneProperty, dr.GetString("PHONE").TrimEnd());
                LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd());
                AppointmentNo = dr.GetInt32("APPOINTMENT_NO").ToString();
                LoadProperty(VisitTypeProperty, dr.GetString("VISIT_TYPE").TrimEnd());
                // The duration column is a decimal converted into a SmartDuration.
                LoadPropertyConvert<SmartDuration, decimal>(EstVisitTimeProperty, dr.GetDecimal("EST_VISIT_TIME"));
                LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
                LoadProperty(DaysOfWeekProperty, dr.GetString("DAYS_OF_WEEK").TrimEnd());
                LoadProperty(DayPeriodsProperty, dr.GetString("DAY_PERIODS").TrimEnd());
                // PreferredDate comes from a string column, so it is converted from the trimmed
                // text.
                LoadPropertyConvert<SmartDate, string>(PreferredDateProperty, dr.GetString("PREFERRED_DATE").TrimEnd());
                LoadProperty(PreferedTimeProperty, dr.GetString("PREFERED_TIME").TrimEnd());
                LoadProperty(ResourceIdProperty, dr.GetString("RESOURCE_ID").TrimEnd());
                LoadProperty(LocationIdProperty, dr.GetString("LOCATION_ID").TrimEnd());
                LoadProperty(SubmitViaProperty, dr.GetString("SUBMIT_VIA").TrimEnd());
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        /// <summary>
        /// CSLA calls this for a new object on save. The work happens in ExecuteInsert on a fresh
        /// connection.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        /// <summary>
        /// Runs the entity's insert stored procedure and writes the generated line number back into
        /// the object.
        /// </summary>
        private void ExecuteInsert(System.Data.IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
            {
                // The procedure name is built by replacing XXX with DTB, so each entity has its
                // own insert procedure.
                cm.SetDBCommand(System.Data.CommandType.StoredProcedure, (@"pbs_CRM_VISIT_BOOKING_XXX_Insert").Replace("XXX", DTB));
                // LINE_NO is sent as an output parameter so the procedure can hand back the number
                // it assigned.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = System.Data.ParameterDirection.Output;
                AddInsertParameters(cm); 
                cm.ExecuteNonQuery();
                // Reads the assigned number back. For example, if the procedure returns 57, LineNo
                // becomes "57".
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Adds every column except LINE_NO, shared by insert and update. Dates go out as int and
        /// the duration as decimal, mirroring FetchObject's conversions.
        /// </summary>
        private void AddInsertParameters(System.Data.IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@REG_DATE", ReadPropertyConvert<SmartDate, int>(RegDateProperty));
            cm.Parameters.AddWithValue("@REFERENCE", ReadProperty(ReferenceProperty));
            cm.Parameters.AddWithValue("@VISITOR_ID", ReadProperty(VisitorIdProperty));
            cm.Parameters.AddWithValue("@NAME", ReadProperty(NameProperty));
            cm.Parameters.AddWithValue("@PID", ReadProperty(PidProperty));
            cm.Parameters.AddWithValue("@DOB", ReadPropertyConvert<SmartDate, int>(DobProperty));
            cm.Parameters.AddWithValue("@ADDRESS", ReadProperty(AddressProperty));
            cm.Parameters.AddWithValue("@PHONE", ReadProperty(PhoneProperty));
            cm.Parameters.AddWithValue("@EMAIL", ReadProperty(EmailProperty));
            cm.Parameters.AddWithValue("@APPOINTMENT_NO", ReadProperty(AppointmentNoProperty));
            cm.Parameters.AddWithValue("@VISIT_TYPE", ReadProperty(VisitTypeProperty));
            cm.Parameters.AddWithValue("@EST_VISIT_TIME", ReadPropertyConvert<SmartDuration, decimal>(EstVisitTimeProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty(DescriptionProperty));
            cm.Parameters.AddWithValue("@DAYS_OF_WEEK", ReadProperty(DaysOfWeekProperty));
            cm.Parameters.AddWithValue("@DAY_PERIODS", ReadProperty(DayPeriodsProperty));
            cm.Parameters.AddWithValue("@PREFERRED_DATE", ReadPropertyConvert<SmartDate, string>(PreferredDateProperty));
            cm.Parameters.AddWithValue("@PREFERED_TIME", ReadProperty(PreferedTimeProperty));
            cm.Parameters.AddWithValue("@RESOURCE_ID", ReadProperty(ResourceIdProperty));
            cm.Parameters.AddWithValue("@LOCATION_ID", ReadProperty(LocationIdProperty));
            cm.Parameters.AddWithValue("@SUBMIT_VIA", ReadProperty(SubmitViaProperty));
            cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
            // UPDATED and UPDATED_BY come from today's date and the current user code, not from
            // the Updated and UpdatedBy properties, so every save stamps them.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }

        /// <summary>
        /// CSLA calls this on save for an existing, dirty object. It runs the entity's update
        /// procedure keyed by the current line number.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
                {
                    cm.SetDBCommand(System.Data.CommandType.StoredProcedure, (@"pbs_CRM_VISIT_BOOKING_XXX_Update").Replace("XXX", DTB));
                    // Here LINE_NO is an input that selects the row. The same builder then
                    // supplies the other columns.
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm); 
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the row named by the criteria. DTB is set from the criteria first because the
        /// table name depends on it.
        /// </summary>
        private  void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;
                using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
                {
                    cm.CommandText = @"DELETE FROM pbs_CRM_VISIT_BOOKING_" + DTB + @" WHERE LINE_NO = '" + criteria.LineNo + @"' ";
                    cm.ExecuteNonQuery();
                }
            }
            }
        #endregion

        #region ISupportDynamicCaption
        /// <summary>
        /// Supplies display captions for some properties: Pid shows as "PersonalID" and Dob as
        /// "Date of Birth". Updated and UpdatedBy get "!", and any other key gets an empty string.
        /// </summary>
        public string GetCaption(string key)
        {
            switch (key)
            {
                case (nameof(Pid)): return "PersonalID";
                case (nameof(Dob)): return "Date of Birth";
                case (nameof(UpdatedBy)): return "!";
                case (nameof(Updated)): return "!";
            }
            return string.Empty;
        }
        #endregion

        #region ISupportDynamicCaption

        /// <summary>
        /// Returns no tooltip for any key.
        /// </summary>
        public string GetToolTips(string key)
        {
            return string.Empty;
        }

        #endregion

        #region ISupportHighlight Members
        /// <summary>
        /// Returns true for the six booking fields VisitType, Name, PreferredDate, PreferedTime,
        /// DaysOfWeek and DayPeriods, and false for every other key.
        /// </summary>
        public bool HighLight(string key)
        {
            switch (key)
            {
                case (nameof(VisitType)): return true;
                case (nameof(Name)): return true;
                case (nameof(PreferredDate)): return true;
                case (nameof(PreferedTime)): return true;
                case (nameof(DaysOfWeek)): return true;
                case (nameof(DayPeriods)): return true;
            }
            return false;
        }
        #endregion
        #region Ilookup Members

        public Task<IEnumerable> GetLookupListForPropertyAsync(string pName)
        {
            return null;
        }

        /// <summary>
        /// Returns no lookup URL for any property name.
        /// </summary>
        public string GetLookupURL(string pName)
        {
            return string.Empty;
        }


        #endregion
        #endregion
        #region CRB

        /// <summary>
        /// Criteria passed through the data portal to Create, Fetch and Delete. It carries the line
        /// number, and its DB value supplies the entity code.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// The line number is kept as an int and given back as a string. Fetch and Delete
            /// insert that string into their WHERE clauses.
            /// </summary>
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            public string LineNo
            {
                get 
                {
                    return ReadProperty(LineNoProperty).ToString();
                }
                private set
                { 
                    LoadProperty(LineNoProperty, value.ToInteger()); 
                }
            }

            /// <summary>
            /// The string argument goes through ToInteger in the private setter before it is
            /// stored.
            /// </summary>
            internal Criteria(string pLineNo)
            {
                LineNo = pLineNo;
            }

            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
        }
        #endregion
    }
}
