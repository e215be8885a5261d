/*
 * Represents one CRM appointment row as a CSLA editable business object, stored in a table whose
 * name ends in the current entity code. The static factories wrap a line number and the master
 * entity code in a Criteria object and pass it to the DataPortal, which dispatches to the
 * DataPortal_Create, Fetch, Insert, Update and Delete methods below. Each property is exposed as a
 * string, while its backing field keeps a typed value (int, SmartDate, SmartTime, SmartInt32) that
 * is converted on every get and set. SaveBOAsync commits edits and saves, may send an email notice
 * for a newly created appointment, and then clears the APTMInfoList cache. The interface members
 * at the end supply UI captions, highlighting, locking, presets and the query list.
 */
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Formatting;
using JALRATO.Helper.Transform;
using JALRATO.Interfaces;
using JALRATO.Services.UI;

using JALRATO.SmartData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using System.Xml.Serialization;

using JALRATO.Services.COM;
using JALRATO.BO.COM;


namespace JALRATO.BO.CRM
{
   /// <summary>
   /// The XXX in the table name stands for the entity code; the SQL below always builds the real
   /// table or procedure name by putting EntityCode or criteria.DB in that position.
   /// </summary>
   [Serializable]
   [DBAttribute(TableName = "pbs_CRM_APPOINTMENT_XXX")]
   [LanletecCommandAttribute(Desc = "Appointment (CRM)")]
   public class APTM : EBO<APTM>, IEditable, ISupportDynamicCaption, ILookupProvider, ILockable, ISupportPreset, ISupportQueryInfoList
    {
        #region Constants --- setting up API  command ---

        public const string APICommand = "pbs_bo_crm_aptm";

        /// <summary>
        /// Reads EntityCode and writes through SetEntity, so assigning DTB rebinds the object to
        /// another entity's table. XmlIgnore keeps it out of XML serialization. DataPortal_Create
        /// assigns it from the criteria before any field is set.
        /// </summary>
        [XmlIgnore]
        string DTB { get { return EntityCode; } set { SetEntity(value); } }

        #endregion Constants


        #region Properties ---Properties definition---



        /// <summary>
        /// The key is stored as an int but read and written as a string. For example, setting
        /// "0042" stores 42, and LineNo then reads back as "42". DataObjectField(true, true) flags
        /// it to data binding as the primary key and as an identity value.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        [DataObjectField(true, true)]
        public string LineNo
        {
          get { return GetPropertyConvert<int, string>(LineNoProperty); }
          // The setter is private, so only the data access code and CopyBOAsync can change the
          // key.
          private  set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        /// <summary>
        /// Kept as a SmartDate; the getter returns its Text, and the setter parses the incoming
        /// string back into a SmartDate.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ApDateProperty = RegisterProperty<SmartDate>(c => c.ApDate);
        [CellInfo("Calendar", GroupName = "Appointment", Tips = "Appointment Date")]
        public string ApDate
        {
          get { return GetProperty(ApDateProperty).Text; }
          set { SetPropertyConvert<SmartDate, String>(ApDateProperty, value); }
        }

        public static readonly PropertyInfo<string> VisitTypeProperty = RegisterProperty<string>(c => c.VisitType);
        [CellInfo("pbs.BO.CRM.VisitType", GroupName = "Appointment", ControlType = CtrlType.LookupEdit)]
        public string VisitType
        {
          get { return GetProperty(VisitTypeProperty); }
          set { SetProperty(VisitTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> ReferenceProperty = RegisterProperty<string>(c => c.Reference);
        [CellInfo(GroupName = "Appointment", Tips = "Appointment Number")]
        public string Reference
        {
          get { return GetProperty(ReferenceProperty); }
          set { SetProperty(ReferenceProperty, value); }
        }

        public static readonly PropertyInfo<string> LocationIdProperty = RegisterProperty<string>(c => c.LocationId);
        [CellInfo("pbs.BO.CRM.Location", GroupName = "Appointment", ControlType = CtrlType.LookupEdit)]
        public string LocationId
        {
          get { return GetProperty(LocationIdProperty); }
          set { SetProperty(LocationIdProperty, value); }
        }

        public static readonly PropertyInfo<string> ResourceIdProperty = RegisterProperty<string>(c => c.ResourceId);
        [CellInfo("pbs.BO.CRM.Resource", GroupName = "Appointment", ControlType = CtrlType.LookupEdit)]
        public string ResourceId
        {
          get { return GetProperty(ResourceIdProperty); }
          set { SetProperty(ResourceIdProperty, value); }
        }

        /// <summary>
        /// The start time is stored in the database as an integer (FROM_TIME) and converted to and
        /// from SmartTime on load and save.
        /// </summary>
        public static readonly PropertyInfo<SmartTime> FromTimeProperty = RegisterProperty<SmartTime>(c => c.FromTime);
        [CellInfo("Hour", GroupName = "Scheduling")]
        public string FromTime
        {
          get { return GetProperty(FromTimeProperty).Text; }
          set { SetPropertyConvert<SmartTime, String>(FromTimeProperty, value); }
        }

        public static readonly PropertyInfo<SmartTime> ToTimeProperty = RegisterProperty<SmartTime>(c => c.ToTime);
        [CellInfo("Hour", GroupName = "Scheduling")]
        public string ToTime
        {
          get { return GetProperty(ToTimeProperty).Text; }
          set { SetPropertyConvert<SmartTime, String>(ToTimeProperty, value); }
        }

        public static readonly PropertyInfo<string> VisitorIdProperty = RegisterProperty<string>(c => c.VisitorId);
        [CellInfo(GroupName = "Visitor", ControlType = CtrlType.LookupEdit)]
        public string VisitorId
        {
          get { return GetProperty(VisitorIdProperty); }
          set { SetProperty(VisitorIdProperty, value); }
        }

        /// <summary>
        /// Defaults to SmartInt32(0). The private setter uses LoadPropertyConvert, which in CSLA
        /// assigns the value without running rules or marking the object dirty.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> BookingNoProperty = RegisterProperty<SmartInt32>(c => c.BookingNo, "", new SmartInt32(0));
        [CellInfo(GroupName = "Scheduling")]
        public string BookingNo
        {
          get { return GetPropertyConvert<SmartInt32, String>(BookingNoProperty); }
          private set { LoadPropertyConvert(BookingNoProperty, value); }
        }

        public static readonly PropertyInfo<string> ScheduledByProperty = RegisterProperty<string>(c => c.ScheduledBy);
        [CellInfo(GroupName = "Scheduling")]
        public string ScheduledBy
        {
          get { return GetProperty(ScheduledByProperty); }
          private set { LoadProperty(ScheduledByProperty, value); }
        }

        public static readonly PropertyInfo<string> SchedulingProfileProperty = RegisterProperty<string>(c => c.SchedulingProfile);
        [CellInfo(GroupName = "Scheduling")]
        public string SchedulingProfile
        {
          get { return GetProperty(SchedulingProfileProperty); }
          set { SetProperty(SchedulingProfileProperty, value); }
        }

        /// <summary>
        /// The setter is public but calls LoadProperty, so assigning Status runs no business rules
        /// and does not by itself mark the object dirty. PresetReadonlyProperties writes through
        /// this setter, and ILockable.IsLocked reads the value.
        /// </summary>
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        [CellInfo(GroupName = "Scheduling")]
        public string Status
        {
          get { return GetProperty(StatusProperty); }
          set { LoadProperty(StatusProperty, value); }
        }

        public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);
        [CellInfo(GroupName = "Visitor")]
        public string Email
        {
          get { return GetProperty(EmailProperty); }
          set { SetProperty(EmailProperty, value); }
        }

        public static readonly PropertyInfo<string> PhoneProperty = RegisterProperty<string>(c => c.Phone);
        [CellInfo(GroupName = "Visitor")]
        public string Phone
        {
          get { return GetProperty(PhoneProperty); }
          set { SetProperty(PhoneProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        [CellInfo(GroupName = "Visitor")]
        public string Description
        {
          get { return GetProperty(DescriptionProperty); }
          set { SetProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> NotificationStatusProperty = RegisterProperty<string>(c => c.NotificationStatus);
        [CellInfo(GroupName = "Visitor")]
        public string NotificationStatus
        {
          get { return GetProperty(NotificationStatusProperty); }
          set { SetProperty(NotificationStatusProperty, value); }
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        [CellInfo(GroupName = "Assistant", ControlType = CtrlType.MemoEdit)]
        public string Notes
        {
          get { return GetProperty(NotesProperty); }
          set { SetProperty(NotesProperty, value); }
        }

        public static readonly PropertyInfo<string> AssistantProperty = RegisterProperty<string>(c => c.Assistant);
        [CellInfo("EMP", GroupName = "Assistant")]
        public string Assistant
        {
          get { return GetProperty(AssistantProperty); }
          set { SetProperty(AssistantProperty, value); }
        }

        /// <summary>
        /// The private setter is used only on create. Saves write the current user code to the
        /// database, not this value.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
          get { return GetProperty(UpdatedByProperty); }
          private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty SmartDate. Saves write today's date to the database, not this
        /// value.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated
        {
          get { return GetProperty(UpdatedProperty).Text; }
          private set { LoadPropertyConvert<SmartDate, String>(UpdatedProperty, value); }
        }

        #endregion Properties


        #region Virutal properties -----Overrides-----

        /// <summary>
        /// Returns the key with trailing spaces removed, for example "42".
        /// </summary>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        #endregion Virutal properties


        #region Business Rules

        /// <summary>
        /// Hook for rules shared with other code; it currently adds none and is called last by
        /// AddBusinessRules.
        /// </summary>
        private void AddSharedCommonRules()
        {
        }

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            // Builds rules from the class schema instead of declaring them one by one. Each field
            // marked Required gets a Required rule, and each field with a regex pattern gets a
            // RegExMatch rule. FieldManager.GetRegisteredProperty looks each property up by name,
            // so a schema PropertyName must match a registered property of APTM.
            foreach (Field sField in ClassSchema<APTM>._fieldList.Values)
            {
                if (sField.Required)
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(sField.PropertyName)));

                if (!String.IsNullOrEmpty(sField.RegexPattern))
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(sField.PropertyName), sField.RegexPattern));
            }

            AddSharedCommonRules();
        }

        #endregion Business Rules

        #region Factory Methods

        public static async Task<APTM> NewAPTMAsync(string pLineNo)
        {
            // An empty or null line number counts as not existing, so it goes straight to
            // creation. A non-empty number that already exists is reported through
            // BusinessRuleStop before any create is attempted.
            if (await ExistsAsync(pLineNo))
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(APTM).ToString(), pLineNo));

            return await DataPortal.CreateAsync<APTM>(new Criteria(pLineNo));
        }

        public static async Task<APTM> GetAPTMAsync(string pLineNo)
        {
            // If no row matches, ExecuteFetch loads nothing, and the returned object keeps its
            // registered default values.
            return await DataPortal.FetchAsync<APTM>(new Criteria(pLineNo));
        }

        public static async Task<string> DeleteAPTMAsync(string pLineNo)
        {
            // Returns the line number that was passed in, not a count of deleted rows.
            await DataPortal.DeleteAsync<APTM>(new Criteria(pLineNo));
            return pLineNo;
        }

        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            if (String.IsNullOrEmpty(pLineNo)) return false;

            // The key is normalised with ToInteger before it goes into the query, so "007" is
            // matched as LINE_NO = '7'. Any count above zero returns true.
            return (await SQLCommander.GetScalarIntegerAsync(String.Format("SELECT COUNT(*) FROM pbs_CRM_APPOINTMENT_{0} WHERE  LINE_NO = '{1}'", GetDTB(), pLineNo.ToInteger()), "")) > 0;
        }

        
        #endregion Factory Methods


        #region DMLs

        /// <summary>
        /// Checks dirty and savable state first, then commits the pending edit level with ApplyEdit
        /// before SaveAsync. Notification and cache invalidation run only after the save has
        /// finished.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));

            // IsNew is captured before saving because the instance returned by SaveAsync is no
            // longer new, so checking after the save could not tell an insert from an update.
            bool isNewAppointment = IsNew;
            ApplyEdit();
            APTM ret = await SaveAsync();

            if (isNewAppointment && Settings.GetSettings().SendAppointmentNotification)
            {
                // The saved instance is passed on, so its LineNo is the value written back by
                // ExecuteInsert.
                await SendNotificationIfNeededAsync(ret);
            }

            // In batch saving mode the cache is left alone, so the info list is not rebuilt after
            // every single save.
            if (!Ctx.IsBatchSavingMode) APTMInfoList.InvalidateCache();

            return ret;
        }

        /// <summary>
        /// Every exception in here is logged and not rethrown, so a failed notification never turns
        /// a completed save into an error. The empty check and the SendTo address read this
        /// instance's Email, while the message content reads pAppointment.
        /// </summary>
        private async Task SendNotificationIfNeededAsync(APTM pAppointment)
        {
            try
            {
                if (!String.IsNullOrEmpty(Email))
                {
                    string sMsgBody = String.Empty;
                    string sSubject = "";

                    // Looks for a stored template under "APTM_NOTICE". When one exists, both the
                    // body and the subject come from it; otherwise a built-in body is used and the
                    // subject stays empty.
                    FormatedTextInfo sFormatedTextInfo = FormatedTextInfoList.GetFormatedTextInfo("APTM_NOTICE", false);
                    if (sFormatedTextInfo != null)
                    {
                        // Turns the appointment's properties into a name/value dictionary and adds
                        // the recipient's email under "Recipient", so the template can refer to
                        // either.
                        Dictionary<string, string> sDict = JALRATO.Helper.Transform.Convert.Obj2Dictionary(pAppointment, false);
                        sDict.Merge("Recipient", pAppointment.Email, true);
                        sMsgBody = FormatedTextInfoList.GetFormatedTextInfo("APTM_NOTICE", true).GetFormatedTextFromObj(sDict, true);
                        sSubject = sFormatedTextInfo.Subject;
                    }
                    else
                    {
                        // Built-in markdown-style body, used only when no template was found; it
                        // fills in the email, start time, date, location and description.
                        sMsgBody =  $@"
Dear **{pAppointment.Email}**,   
  
We have just created an appointment with You at **{pAppointment.FromTime}**  on  {pAppointment.ApDate}.  
   
  - **Location :** {pAppointment.LocationId}

  - **Notes:** {pAppointment.Description}  

                                             
We are looking forward to seeing you soon. Thank you for your business.  

*This email is generated automatically, please do not reply.*";
                    }

                    // The property bag uses case-insensitive keys, so a lookup for "sendto" finds
                    // "SendTo".
                    Dictionary<string, string> props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    // Used when the template has no subject or no template was found. The format
                    // string is translated first and then filled in; for example, Reference "R1",
                    // FromTime "09:00" and ApDate "05/03" give "Appointment# R1 at 09:00 05/03"
                    // before translation.
                    if (String.IsNullOrEmpty(sSubject))
                        sSubject = String.Format(Voca.Translate("Appointment# {0} at {1} {2}"), pAppointment.Reference, pAppointment.FromTime, pAppointment.ApDate);

                    props.Add("SendTo", Email);
                    props.Add("Subject", sSubject);
                    props.Add("Body", sMsgBody);
                    props.Add("ClassId", pAppointment.GetType().ToString());
                    // The "Reference" entry carries the LineNo key, not the Reference property.
                    props.Add("Reference", pAppointment.LineNo);
                    props.Add("MsgType", "APTM");

                    await MessageServices.SendNotificationWithContextAsync(pAppointment, props);
                }
                else
                {
                    // Without an email address nothing is sent, and the user is only shown a
                    // toast.
                    AlertService.Toast(Voca.Translate("There is no email defined in appointment record."));
                }
            }
            catch (Exception ex)
            {
                Services.TextLogger.Log(ex);
            }

        }


        /// <summary>
        /// Works only in memory on a clone, so the source object is unchanged. The copy is bound to
        /// the master entity, given the new key and marked new, so saving it inserts a row. Rules
        /// are checked again before ApplyEdit, so the copy's broken-rule state matches its new
        /// values. The work is synchronous, and Task.FromResult only wraps the result.
        /// </summary>
        public Task<APTM> CopyBOAsync(string pLineNo)
        {
            APTM sAPTM = this.Clone();
            sAPTM.SetEntity(Ctx.EntityInfo.GetMasterEntityCode(typeof(APTM)));
            sAPTM.LineNo = pLineNo;
            sAPTM.MarkNew();
            sAPTM.BusinessRules.CheckRules();
            sAPTM.ApplyEdit();
            return Task.FromResult(sAPTM);
        }

        #region Criteria

        /// <summary>
        /// Carries the entity code in DB and the key as an int. Reading LineNo converts the int
        /// back to a string, so every SQL statement built from criteria sees the normalised number.
        /// </summary>
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
            #region Property ------

            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            public string LineNo
            {
              get { return ReadProperty(LineNoProperty).ToString(); }
              private  set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }

            #endregion Property

            #region Factory -------

            internal Criteria( string pLineNo)
            {
                // The entity is always the master entity code for APTM, whatever entity the caller
                // is currently in.
                DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(APTM));
                LineNo = pLineNo;
            }
            #endregion Factory

            #region Virutal properties -----Overrides-----

            public override string ToString()
            {
                return LineNo.TrimEnd();
            }

            #endregion Virutal properties
        }
        #endregion

        #region Data Access

        /// <summary>
        /// RunLocal keeps creation on the calling side with no trip to the data portal server.
        /// Defaults are assigned inside BypassPropertyChecks so that no rules fire per field.
        /// CheckRules then runs once, so broken rules reflect the complete set of defaults.
        /// </summary>
        [RunLocal]
        [Create]
        void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                SetDefaultValues();

                // The entity is set before the fields so the new object is tied to the criteria's
                // table from the start.
                DTB = criteria.DB;

        LineNo = criteria.LineNo.ToString();
        // "T" goes through the SmartDate string conversion, which CSLA reads as today's date.
        ApDate = "T";
        VisitType = string.Empty;
        Reference = string.Empty;
        LocationId = string.Empty;
        ResourceId = string.Empty;
        FromTime = string.Empty;
        ToTime = string.Empty;
        VisitorId = string.Empty;
        BookingNo = string.Empty;
        ScheduledBy = string.Empty;
        SchedulingProfile = string.Empty;
        Status = string.Empty;
        Email = string.Empty;
        Phone = string.Empty;
        Description = string.Empty;
        NotificationStatus = string.Empty;
        Notes = string.Empty;
        Assistant = string.Empty;
        UpdatedBy = string.Empty;
        Updated = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// The connection is disposed when the using block ends. SetEntity must run before
        /// ExecuteFetch because the SELECT takes its table name from EntityCode.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                SetEntity(criteria.DB);
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // Selects from the entity's own table by the normalised key.
                cm.SetDBCommand(CommandType.Text, $"SELECT * FROM pbs_CRM_APPOINTMENT_{EntityCode} WHERE  LINE_NO = '{criteria.LineNo}'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is read. When there is no row, the object keeps its
                    // defaults and no error is raised.
                    if (dr.Read())
                        FetchObject(dr);
                }
            }
        }

        /// <summary>
        /// SafeDataReader gives empty strings and zeros for database nulls. Text columns are
        /// trimmed of trailing spaces, and the integer date and time columns are converted to
        /// SmartDate and SmartTime. Everything is loaded under BypassPropertyChecks, so no rules or
        /// change tracking fire.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                        LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                        LoadPropertyConvert<SmartDate, int>(ApDateProperty, dr.GetInt32("AP_DATE"));
                        LoadProperty(VisitTypeProperty, dr.GetString("VISIT_TYPE").TrimEnd());
                        LoadProperty(ReferenceProperty, dr.GetString("REFERENCE").TrimEnd());
                        LoadProperty(LocationIdProperty, dr.GetString("LOCATION_ID").TrimEnd());
                        LoadProperty(ResourceIdProperty, dr.GetString("RESOURCE_ID").TrimEnd());
                        LoadPropertyConvert<SmartTime, int>(FromTimeProperty, dr.GetInt32("FROM_TIME"));
                        LoadPropertyConvert<SmartTime, int>(ToTimeProperty, dr.GetInt32("TO_TIME"));
                        LoadProperty(VisitorIdProperty, dr.GetString("VISITOR_ID").TrimEnd());
                        LoadPropertyConvert<SmartInt32, int>(BookingNoProperty, dr.GetInt32("BOOKING_NO"));
                        LoadProperty(ScheduledByProperty, dr.GetString("SCHEDULED_BY").TrimEnd());
                        LoadProperty(SchedulingProfileProperty, dr.GetString("SCHEDULING_PROFILE").TrimEnd());
                        LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                        LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd());
                        LoadProperty(PhoneProperty, dr.GetString("PHONE").TrimEnd());
                        LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
                        LoadProperty(NotificationStatusProperty, dr.GetString("NOTIFICATION_STATUS").TrimEnd());
                        LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                        LoadProperty(AssistantProperty, dr.GetString("ASSISTANT").TrimEnd());
                        LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                        LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            }
        }

        /// <summary>
        /// Opens a connection for the insert and disposes it afterwards; the command itself is
        /// built in ExecuteInsert.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteInsert(cn);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // Calls the entity-specific insert procedure. LINE_NO is added as an output
                // parameter before the shared value parameters.
                cm.SetDBCommand(CommandType.StoredProcedure, $"pbs_CRM_APTM1_{EntityCode}_Insert");

                (cm.Parameters.AddWithValue(paramName: "@LINE_NO", value: LineNo.ToInteger())).Direction = ParameterDirection.Output;
                

                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                // Reads back the key that the procedure produced, replacing whatever LineNo held
                // before the insert.
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Shared by insert and update, so a column added here is sent to both procedures.
        /// UPDATED_BY and UPDATED always come from the current user code and today's date converted
        /// with ToSunDate; the object's own UpdatedBy and Updated values are neither sent nor
        /// refreshed afterwards.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
                cm.Parameters.AddWithValue(paramName: "@AP_DATE", value: ReadPropertyConvert<SmartDate, int>(ApDateProperty));
                cm.Parameters.AddWithValue(paramName: "@VISIT_TYPE", value: ReadProperty(VisitTypeProperty));
                cm.Parameters.AddWithValue(paramName: "@REFERENCE", value: ReadProperty(ReferenceProperty));
                cm.Parameters.AddWithValue(paramName: "@LOCATION_ID", value: ReadProperty(LocationIdProperty));
                cm.Parameters.AddWithValue(paramName: "@RESOURCE_ID", value: ReadProperty(ResourceIdProperty));
                cm.Parameters.AddWithValue(paramName: "@FROM_TIME", value: ReadPropertyConvert<SmartTime, int>(FromTimeProperty));
                cm.Parameters.AddWithValue(paramName: "@TO_TIME", value: ReadPropertyConvert<SmartTime, int>(ToTimeProperty));
                cm.Parameters.AddWithValue(paramName: "@VISITOR_ID", value: ReadProperty(VisitorIdProperty));
                cm.Parameters.AddWithValue(paramName: "@BOOKING_NO", value: ReadPropertyConvert<SmartInt32, int>(BookingNoProperty));
                cm.Parameters.AddWithValue(paramName: "@SCHEDULED_BY", value: ReadProperty(ScheduledByProperty));
                cm.Parameters.AddWithValue(paramName: "@SCHEDULING_PROFILE", value: ReadProperty(SchedulingProfileProperty));
                cm.Parameters.AddWithValue(paramName: "@STATUS", value: ReadProperty(StatusProperty));
                cm.Parameters.AddWithValue(paramName: "@EMAIL", value: ReadProperty(EmailProperty));
                cm.Parameters.AddWithValue(paramName: "@PHONE", value: ReadProperty(PhoneProperty));
                cm.Parameters.AddWithValue(paramName: "@DESCRIPTION", value: ReadProperty(DescriptionProperty));
                cm.Parameters.AddWithValue(paramName: "@NOTIFICATION_STATUS", value: ReadProperty(NotificationStatusProperty));
                cm.Parameters.AddWithValue(paramName: "@NOTES", value: ReadProperty(NotesProperty));
                cm.Parameters.AddWithValue(paramName: "@ASSISTANT", value: ReadProperty(AssistantProperty));
                cm.Parameters.AddWithValue(paramName: "@UPDATED_BY", value: Ctx.UserInfo.CurrentUserCode);
                cm.Parameters.AddWithValue(paramName: "@UPDATED", value: DateTime.Today.ToSunDate());
        }

        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    // Builds the procedure name by replacing XXX with EntityCode, the same naming
                    // scheme as the insert procedure.
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_APTM1_XXX_Update".Replace("XXX", EntityCode));

                    // Here LINE_NO is an input that selects the row to update, unlike the output
                    // parameter used for inserts.
                    cm.Parameters.AddWithValue(paramName: "@LINE_NO", value: LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes by the criteria's entity and normalised key. No row count is checked, so a
        /// missing row is not reported.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.CommandText = $"DELETE FROM pbs_CRM_APPOINTMENT_{criteria.DB} WHERE LINE_NO = '{criteria.LineNo}' ";
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion Data Access

        #endregion

        #region Interfaces
        //
        //  ISupportDynamicCaption
        //

        string ISupportDynamicCaption.GetCaption(string key)
        {
            // Only ApDate gets its own caption. The two audit fields return "!", and any other key
            // returns an empty string so the default caption is used.
            switch (key)
            {
                case "ApDate":
                    return "Appointment Date";

                case "UpdatedBy":
                    return "!"; //  Hide the entity from GUI (QueryPanel and InfoPageView).

                case "Updated":
                    return "!"; //  Hide the entity from GUI (QueryPanel and InfoPageView).

                default:
                    return string.Empty;    //  Return the default caption
            }
        }

        string ISupportDynamicCaption.GetToolTips(string key)
        {
            return string.Empty;    //  Return the default tips.
        }

        bool ISupportDynamicCaption.HighLight(string key)
        {
            // The switch is case-sensitive, so a key must match the property name exactly. Six
            // fields are highlighted: VisitType, Reference, BookingNo, ApDate, FromTime and
            // ToTime.
            switch (key)
            {
                //  Add fields that should be highlighted here.
                //

                case "VisitType":
                    return true;

                case "Reference":
                    return true;

                case "BookingNo":
                    return true;

                case "ApDate":
                    return true;

                case "FromTime":
                    return true;

                case "ToTime":
                    return true;

                default:
                    return false;
            }
        }


        //
        //  ILookupProvider
        //
        Task<IEnumerable> ILookupProvider.GetLookupListForPropertyAsync(string pName)
        {
            // Returns a completed task holding null, so this object supplies no lookup list of its
            // own for any property.
            return Task.FromResult<IEnumerable>(null);
        }

        string ILookupProvider.GetLookupURL(string pName)
        {
            return string.Empty;
        }

        
        //
        //  ILockable
        //
        bool ILockable.IsLocked()
        {
            // The comparison is exact and case-sensitive, so only Status "Done" locks the record;
            // "done" does not.
            return Status.Equals("Done");
        }

            string ILockable.LockedMessage()
            {
              // Returns no lock message.
              return null;
            }   
        

        //
        //  ISupportPreset
        //
        void ISupportPreset.PresetReadonlyProperties(Dictionary<string, string> pPreset)
        {
            // Sets Status from the preset's "Status" entry, with "Appointment" passed as the
            // fallback. The value goes through Status's LoadProperty setter, so no rules run and
            // the object is not marked dirty.
            Status = pPreset.GetValueByKey("Status", "Appointment");
        }


        async Task<IEnumerable> ISupportQueryInfoList.GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            // Delegates to APTMInfoList, the same list whose cache SaveBOAsync invalidates.
            return await APTMInfoList.GetInfoListAsync(pFilters);
        }

        #endregion
    }
}
