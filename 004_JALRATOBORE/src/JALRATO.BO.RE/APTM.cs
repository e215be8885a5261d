/*
 * Holds one appointment record, loaded from and saved to a table whose name ends with the entity
 * code held in DTB, through the CSLA data portal. The async factory methods build a private
 * Criteria with the entity code and line number and pass it to DataPortal, which calls the
 * matching DataPortal_ method. Fetch reads one row into the registered properties, and insert and
 * update both call stored procedures filled by AddInsertParameters. SaveBOAsync checks state,
 * saves, clears the info list cache and may email a new appointment. The ISupportLocalStorage
 * members copy, read and delete the same record in a SQLite store by reusing the fetch and
 * parameter code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using Csla;
using Csla.Data;

using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.Database;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Services.COM;
using JALRATO.BO.GCL;
using JALRATO.BO.CRM;
using JALRATO.SmartData;

using JALRATO.CORE.Annotation;
using JALRATO.Helper.Exceptions;

namespace JALRATO.BO.RE 
{
   
    #region Entity


    [Serializable]
    [LanletecCommand(Desc = "HandOver Appointment (RE)")]
    [DBAttribute(TableName = "pbs_CRM_APPOINTMENT_XXX")]
    public class APTM : EBO<APTM>, IEditable, ISupportQueryInfoList, ISupportLocalStorage
    {
        public const string APICommand= "pbs_bo_re_aptm";

        /// <summary>
        /// Returns early while deserializing and when no property name is given. Otherwise it runs
        /// the shared calculator before the base notification, so calculated values are updated
        /// before change listeners are told.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (_isDeserializing) return;
            if (string.IsNullOrEmpty(propertyName)) return;
            JALRATO.BO.Rules.CalculationRules.Calculator(this, propertyName);
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Reads the entity code from the base class and writes it through SetEntity. Fetch,
        /// insert, update and local copy all append this value to table or procedure names, so it
        /// must be set before any of them run.
        /// </summary>
        private string DTB
        {
            get { return base.EntityCode; }
            set { base.SetEntity(value); }
        }

        #region Property

        /// <summary>
        /// Stored as Int32 but exposed as a six-digit zero-padded string: 42 reads as "000042". The
        /// setter parses back with ToInteger, so "000042" and "42" store the same value.
        /// </summary>
        public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>(c => c.LineNo);
        [System.ComponentModel.DataObjectField(true, true)]
        public string LineNo
        {
            get { return string.Format("{0:000000}", GetProperty(LineNoProperty)); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        /// <summary>
        /// Stored as SmartDate and shown as its Text. FetchObject loads it from an integer column,
        /// and AddInsertParameters writes it back as Int32.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ApDateProperty = RegisterProperty<SmartDate>(c => c.ApDate);
        [CellInfo("Calendar", GroupName = "Appointment", Tips = "Appointment Date")]
        public string ApDate
        {
            get { return GetProperty(ApDateProperty).Text; }
            set { SetPropertyConvert(ApDateProperty, value); }
        }

        /// <summary>
        /// Registered with a default of "", which DataPortal_Create does not overwrite. It is read
        /// from and written to the VISIT_TYPE column.
        /// </summary>
        public static readonly PropertyInfo<String> TransTypeProperty = RegisterProperty<String>(c => c.TransType, "");
        [CellInfo(GroupName = "System", Hidden = true)]
        public string TransType
        {
            get { return GetProperty(TransTypeProperty); }
            internal set { SetProperty(TransTypeProperty, value); }
        }

        public static readonly PropertyInfo<String> ReferenceProperty = RegisterProperty<String>(c => c.Reference);
        [CellInfo(GroupName = "Appointment", Tips = "Appointment Number")]
        public string Reference
        {
            get { return GetProperty(ReferenceProperty); }
            set { SetProperty(ReferenceProperty, value); }
        }

        /// <summary>
        /// Mapped to the LOCATION_ID column. The fallback notification body shows this value as the
        /// location.
        /// </summary>
        public static readonly PropertyInfo<String> PropertyIdProperty = RegisterProperty<String>(c => c.PropertyId);
        [CellInfo("JALRATO.BO.RE.PRO", GroupName = "Appointment", ControlType = CtrlType.TOP)]
        public string PropertyId
        {
            get { return GetProperty(PropertyIdProperty); }
            set { SetProperty(PropertyIdProperty, value); }
        }

        /// <summary>
        /// Mapped to the RESOURCE_ID column.
        /// </summary>
        public static readonly PropertyInfo<String> EmplCodeProperty = RegisterProperty<String>(c => c.EmplCode);
        [CellInfo("JALRATO.BO.CRM.Resource", GroupName = "Appointment", ControlType = CtrlType.TOP)]
        public string EmplCode
        {
            get { return GetProperty(EmplCodeProperty); }
            set { SetProperty(EmplCodeProperty, value); }
        }

        /// <summary>
        /// SmartTime loaded from the integer FROM_TIME column and saved through its DBValue. ToTime
        /// below follows the same pattern with TO_TIME.
        /// </summary>
        public static readonly PropertyInfo<SmartTime> FromTimeProperty = RegisterProperty<SmartTime>(c => c.FromTime);
        [CellInfo("Hour", GroupName = "Scheduling")]
        public string FromTime
        {
            get { return GetProperty(FromTimeProperty).Text; }
            set { SetPropertyConvert(FromTimeProperty, value); }
        }

        public static readonly PropertyInfo<SmartTime> ToTimeProperty = RegisterProperty<SmartTime>(c => c.ToTime);
        [CellInfo("Hour", GroupName = "Scheduling")]
        public string ToTime
        {
            get { return GetProperty(ToTimeProperty).Text; }
            set { SetPropertyConvert(ToTimeProperty, value); }
        }

        /// <summary>
        /// Mapped to the VISITOR_ID column.
        /// </summary>
        public static readonly PropertyInfo<String> CustomerIdProperty = RegisterProperty<String>(c => c.CustomerId);
        [CellInfo(GroupName = "Visitor", ControlType = CtrlType.TOP)]
        public string CustomerId
        {
            get { return GetProperty(CustomerIdProperty); }
            set { SetProperty(CustomerIdProperty, value); }
        }

        /// <summary>
        /// Mapped to BOOKING_NO. The setter uses LoadPropertyConvert rather than SetProperty, so it
        /// skips the authorization and rule checks that SetProperty applies.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> HandOverIdProperty = RegisterProperty<SmartInt32>(c => c.HandOverId);
        [CellInfo(GroupName = "Scheduling")]
        public string HandOverId
        {
            get { return GetPropertyConvert<SmartInt32, string>(HandOverIdProperty); }
            set { LoadPropertyConvert(HandOverIdProperty, value.ToInteger()); }
        }

        /// <summary>
        /// The internal setter uses LoadProperty, so assigning it does not run business rules.
        /// Status below uses the same pattern.
        /// </summary>
        public static readonly PropertyInfo<String> ScheduledByProperty = RegisterProperty<String>(c => c.ScheduledBy);
        [CellInfo(GroupName = "Scheduling")]
        public string ScheduledBy
        {
            get { return GetProperty(ScheduledByProperty); }
            internal set { LoadProperty(ScheduledByProperty, value); }
        }

        /// <summary>
        /// Defaults to "". DataPortal_Create leaves it alone, and only a fetch changes it.
        /// </summary>
        public static readonly PropertyInfo<String> SchedulingProfileProperty = RegisterProperty<String>(c => c.SchedulingProfile, "");
        [CellInfo(GroupName = "System", Hidden = true)]
        public string SchedulingProfile
        {
            get { return GetProperty(SchedulingProfileProperty); }
            private set { SetProperty(SchedulingProfileProperty, value); }
        }

        public static readonly PropertyInfo<String> StatusProperty = RegisterProperty<String>(c => c.Status);
        [CellInfo(GroupName = "Scheduling")]
        public string Status
        {
            get { return GetProperty(StatusProperty); }
            internal set { LoadProperty(StatusProperty, value); }
        }

        /// <summary>
        /// Recipient for the new-appointment notification. When it is empty, no email is sent and a
        /// toast is shown instead.
        /// </summary>
        public static readonly PropertyInfo<String> EmailProperty = RegisterProperty<String>(c => c.Email);
        [CellInfo(GroupName = "Visitor")]
        public string Email
        {
            get { return GetProperty(EmailProperty); }
            set { SetProperty(EmailProperty, value); }
        }

        public static readonly PropertyInfo<String> PhoneProperty = RegisterProperty<String>(c => c.Phone);
        [CellInfo(GroupName = "Visitor")]
        public string Phone
        {
            get { return GetProperty(PhoneProperty); }
            set { SetProperty(PhoneProperty, value); }
        }

        public static readonly PropertyInfo<String> DescriptionProperty = RegisterProperty<String>(c => c.Description);
        [CellInfo(GroupName = "Visitor")]
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<String> NotificationStatusProperty = RegisterProperty<String>(c => c.NotificationStatus);
        [CellInfo(GroupName = "Visitor")]
        public string NotificationStatus
        {
            get { return GetProperty(NotificationStatusProperty); }
            set { SetProperty(NotificationStatusProperty, value); }
        }

        public static readonly PropertyInfo<String> NotesProperty = RegisterProperty<String>(c => c.Notes);
        [CellInfo(GroupName = "Assistant", ControlType = CtrlType.TEXTAREA)]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        public static readonly PropertyInfo<String> AssistantProperty = RegisterProperty<String>(c => c.Assistant);
        [CellInfo("EMP", GroupName = "Assistant")]
        public string Assistant
        {
            get { return GetProperty(AssistantProperty); }
            set { SetProperty(AssistantProperty, value); }
        }

        /// <summary>
        /// Loaded from the database only. On insert or update the column gets the current user
        /// code, whatever this property holds.
        /// </summary>
        public static readonly PropertyInfo<String> UpdatedByProperty = RegisterProperty<String>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// On insert or update the UPDATED column gets today's date, not this property's value.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert(UpdatedProperty, value); }
        }

        #endregion

        #region Common Methods

        /// <summary>
        /// Returns the zero-padded line number, for example "000042".
        /// </summary>
        public override string ToString()
        {
            return this.LineNo.TrimEnd();
        }

        /// <summary>
        /// the Reference field
        /// </summary>
        /// <returns></returns>
         protected override string DocLinkField()
         {
             return "Reference";
         }

        #endregion

        #region "Criteria"

        /// <summary>
        /// Carries the entity code in DB and the line number for the data portal methods. LineNo is
        /// held as Int32, so a padded "000042" reads back as "42".
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>(c => c.LineNo);
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }

            /// <summary>
            /// Returns a case-insensitive dictionary with the single key "LineNo".
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                Dictionary<string, string> __filter =
                     new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { {  "LineNo" , this.LineNo.ToString()  }, };
                return __filter;
            }

            public override string ToString() { return LineNo ; }
        }

        #endregion

        #region  Factory Methods 

        /// <summary>
        /// DataPortal_Create is marked RunLocal, so this builds a blank object with rules checked
        /// and does not touch the database.
        /// </summary>
        public static async Task<APTM> NewAPTMAsync(string pLineNo)
        {
            var crb = new Criteria()
            {
                DB = EBO<APTM>.GetDTB(),
                LineNo = pLineNo
            };
            return await DataPortal.CreateAsync<APTM>(crb);
        }


        /// <summary>
        /// When no row matches, ExecuteFetch loads nothing and the returned object keeps its
        /// default values.
        /// </summary>
        public static async Task<APTM> GetAPTMAsync(string pLineNo)
        {
            var crb = new Criteria()
            {
                DB = EBO<APTM>.GetDTB(),
                LineNo = pLineNo
            };
            return await DataPortal.FetchAsync<APTM>(crb);
        }

        /// <summary>
        /// Returns the line number it was given. The number of rows removed is not reported.
        /// </summary>
        public static async Task<string> DeleteAPTMAsync(string pLineNo)
        {
            var crb = new Criteria()
            {
                DB = EBO<APTM>.GetDTB(),
                LineNo = pLineNo
            };

            await DataPortal.DeleteAsync<APTM>(crb);

            return pLineNo;
        }

        /// <summary>
        /// Null or empty input returns false without a query. The line number goes through
        /// ToInteger, so "000042" is looked up as 42, and the table uses the master entity code
        /// rather than any instance's DTB.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            if (string.IsNullOrEmpty(pLineNo)) return false;
            int r = await SQLCommander.GetScalarIntegerAsync(
                "SELECT COUNT(*) FROM pbs_CRM_APPOINTMENT_" + Ctx.EntityInfo.GetMasterEntityCode(typeof(APTM)) + " WHERE LINE_NO = '" + pLineNo.ToInteger() + "'", "");
            return r > 0;
        }

        /// <summary>
        /// Throws a business rule stop when the object is unchanged or not savable. It then saves,
        /// refreshes the cache and may send a notification.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty) { ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this)); }

            if (!this.IsSavable) { ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this)); }

            // Captured before saving because the object returned by the save is no longer new, and
            // the notification depends on this flag.
            bool isNewAppointment = this.IsNew;
            this.ApplyEdit();
            // The notification uses ret, the saved instance, so a line number assigned by the
            // insert procedure is already set on it.
            var ret = await base.SaveAsync();

            // In batch saving mode the info list cache is left as is.
            if (!Ctx.IsBatchSavingMode)
            {
                APTMInfoList.InvalidateCache();
            }

            if (isNewAppointment && Settings.GetSettings().SendAppointmentNotification)
            {
                await SendNotificationIfNeededAsync(ret);
            }

            return ret;
        }

        /// <summary>
        /// Checks this.Email but builds the message from pAppointment. Every exception is logged
        /// and swallowed, so a failed notification never fails a save that has already finished.
        /// </summary>
        private async Task SendNotificationIfNeededAsync(APTM pAppointment)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.Email))
                {
                    var emailBody = string.Empty;
                    var emailSubject = "";
                    // Looks up the "APTM_NOTICE" template. When it exists, the body is filled from
                    // the appointment's fields and the subject comes from the template.
                    var templateInfo = FormatedTextInfoList.GetFormatedTextInfo("APTM_NOTICE", false);
                    if (templateInfo != null)
                    {
                        // Turns the appointment into a dictionary and merges in a "Recipient"
                        // entry, so the template can show the email address.
                        var dic = JALRATO.Helper.Transform.Convert.Obj2Dictionary(pAppointment, false);
                        dic.Merge("Recipient", pAppointment.Email, true);
                        emailBody = FormatedTextInfoList.GetFormatedTextInfo("APTM_NOTICE", true).GetFormatedTextFromObj(dic, true, true);
                        emailSubject = templateInfo.Subject;
                    }
                    else
                    {
                        // Fallback body used when no template is found, built from the email,
                        // time, date, location and description with ** and * markers for emphasis.
                        emailBody = "\nDear **" + pAppointment.Email
                            + "**,   \n  \nWe have just created an appointment with You at **" + pAppointment.FromTime
                            + "**  on  " + pAppointment.ApDate + ".  \n   \n  - **Location :** " + pAppointment.PropertyId
                            + "\n\n  - **Notes:** " + pAppointment.Description + "  \n\n                                             \nWe are looking forward to seeing you soon. Thank you for your business.  \n\n" +
                            "*This email is generated automatically, please do not reply.*";
                    }

                    // Case-insensitive keys, so readers can use any casing for names such as
                    // "SendTo".
                    var emailInfo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    // Used when there is no template or its subject is empty. With Reference "A-1"
                    // and FromTime "09:30", the subject reads "Appointment# A-1 at 09:30" followed
                    // by the date, after the format string is translated.
                    if (string.IsNullOrEmpty(emailSubject)) emailSubject = string.Format(Voca.Translate("Appointment# {0} at {1} {2}"), pAppointment.Reference, pAppointment.FromTime, pAppointment.ApDate);

                    emailInfo.Add("SendTo", this.Email);
                    emailInfo.Add("Subject", emailSubject);
                    emailInfo.Add("Body", emailBody);
                    emailInfo.Add("ClassId", pAppointment.GetType().ToString());
                    // The "Reference" entry holds the padded line number, not the Reference
                    // property.
                    emailInfo.Add("Reference", pAppointment.LineNo);
                    emailInfo.Add("MsgType", "APTM");

                    await MessageServices.SendNotificationWithContextAsync(pAppointment, emailInfo, null);
                }
                else
                {
                    // No email address, so the user gets a toast and nothing is sent.
                    AlertService.Toast(Voca.Translate("There is no email defined in appointment record."));
                }
            }
            catch (Exception e)
            {
                TextLogger.Log(e);
            }
        }

        /// <summary>
        /// Clones this record, switches it to the master entity code and the given line number, and
        /// marks it new so that saving inserts it. It clears Status and checks rules again. The
        /// work is synchronous, and the result is wrapped in a finished Task.
        /// </summary>
        public Task<APTM> CopyBOAsync(string pLineNo)
        {
            var _new = Clone();
            _new.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(APTM));
            _new.LineNo = pLineNo;
            _new.MarkNew();
            _new.Status = "";
            _new.BusinessRules.CheckRules();
            _new.ApplyEdit();
            return Task.FromResult<APTM>(_new);
        }

        #endregion

        #region  DataAccess 

        /// <summary>
        /// RunLocal keeps creation on the caller's side. BypassPropertyChecks stops each assignment
        /// below from running rules, and CheckRules then runs once on the blank values.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                base.SetDefaultValues();
                // DTB is set after SetDefaultValues, so the entity code from the criteria is the
                // final value.
                this.DTB = criteria.DB;
                this.LineNo = criteria.LineNo.ToString();
                this.ApDate = string.Empty;
                Reference = string.Empty;
                PropertyId = string.Empty;
                EmplCode = string.Empty;
                FromTime = string.Empty;
                ToTime = string.Empty;
                CustomerId = string.Empty;
                HandOverId = string.Empty;
                ScheduledBy = string.Empty;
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
        /// DTB is set first because ExecuteFetch builds the table name from it.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            this.DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Also used by FetchFromLocalStorageAsync with a SQLite connection. Only the first row
        /// returned is loaded.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_APPOINTMENT_" + this.DTB + " WHERE LINE_NO = " + criteria.LineNo);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }
            }
        }

        /// <summary>
        /// Maps columns to properties without running rules. String columns are trimmed of trailing
        /// spaces, and date and time columns are read as integers and converted.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadPropertyConvert(ApDateProperty, dr.GetInt32("AP_DATE"));
                LoadProperty(TransTypeProperty, dr.GetString("VISIT_TYPE").TrimEnd());
                LoadProperty(ReferenceProperty, dr.GetString("REFERENCE").TrimEnd());
                LoadProperty(PropertyIdProperty, dr.GetString("LOCATION_ID").TrimEnd());
                LoadProperty(EmplCodeProperty, dr.GetString("RESOURCE_ID").TrimEnd());
                LoadPropertyConvert(FromTimeProperty, dr.GetInt32("FROM_TIME"));
                LoadPropertyConvert(ToTimeProperty, dr.GetInt32("TO_TIME"));
                LoadProperty(CustomerIdProperty, dr.GetString("VISITOR_ID").TrimEnd());
                LoadPropertyConvert(HandOverIdProperty, dr.GetInt32("BOOKING_NO"));
                LoadProperty(ScheduledByProperty, dr.GetString("SCHEDULED_BY").TrimEnd());
                LoadProperty(SchedulingProfileProperty, dr.GetString("SCHEDULING_PROFILE").TrimEnd());

                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                LoadProperty(EmailProperty,  dr.GetString("EMAIL").TrimEnd());
                LoadProperty(PhoneProperty, dr.GetString("PHONE").TrimEnd());
                LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
                LoadProperty(NotificationStatusProperty, dr.GetString("NOTIFICATION_STATUS").TrimEnd());
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(AssistantProperty, dr.GetString("ASSISTANT").TrimEnd());

                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
            }
        }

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
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_APTM1_" + this.DTB + "_Insert");
                // @LINE_NO is an output parameter. After the procedure runs, LineNo is replaced
                // with the id it returns, so the local value before insert is not kept.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger(), ParameterDirection.Output);
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            // ApDate is sent as Int32, matching how FetchObject reads AP_DATE.
            cm.Parameters.AddWithValue("@AP_DATE", ReadPropertyConvert<SmartDate, Int32>(ApDateProperty));
            cm.Parameters.AddWithValue("@VISIT_TYPE", ReadProperty(TransTypeProperty));
            cm.Parameters.AddWithValue("@REFERENCE", ReadProperty(ReferenceProperty));
            cm.Parameters.AddWithValue("@LOCATION_ID", ReadProperty(PropertyIdProperty));
            cm.Parameters.AddWithValue("@RESOURCE_ID", ReadProperty(EmplCodeProperty));
            cm.Parameters.AddWithValue("@FROM_TIME", ReadProperty(FromTimeProperty).DBValue);
            cm.Parameters.AddWithValue("@TO_TIME", ReadProperty(ToTimeProperty).DBValue);
            cm.Parameters.AddWithValue("@VISITOR_ID", ReadProperty(CustomerIdProperty));
            // HandOverId is sent as its Int value.
            cm.Parameters.AddWithValue("@BOOKING_NO", ReadProperty(HandOverIdProperty).Int);
            cm.Parameters.AddWithValue("@SCHEDULED_BY", ReadProperty(ScheduledByProperty));
            cm.Parameters.AddWithValue("@SCHEDULING_PROFILE", ReadProperty(SchedulingProfileProperty));

            cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
            cm.Parameters.AddWithValue("@EMAIL", ReadProperty(EmailProperty));
            cm.Parameters.AddWithValue("@PHONE", ReadProperty(PhoneProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty(DescriptionProperty));
            cm.Parameters.AddWithValue("@NOTIFICATION_STATUS", ReadProperty(NotificationStatusProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@ASSISTANT", ReadProperty(AssistantProperty));

            // The audit columns come from the current user and today's date, so UpdatedBy and
            // Updated are ignored on write.
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
        }

        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_APTM1_" + this.DTB + "_Update");
                    // Unlike insert, @LINE_NO here is an input that selects the row to update.
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }

        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    // Uses the entity code stored in the criteria, not an instance's DTB, because
                    // the data portal calls this method on an object that was never loaded.
                    cm.CommandText = "DELETE FROM pbs_CRM_APPOINTMENT_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "'";
                    cm.ExecuteNonQuery();
                }
            }
        }

        // interface method 
        async Task<System.Collections.IEnumerable> ISupportQueryInfoList.GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            // Passes the filters on to APTMInfoList.
            return await APTMInfoList.GetInfoListAsync(pFilters);
        }

        #endregion

        #region "ISupportLocalStorage"
        
        // interface ISupportLocalStorage Methods
        Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            // Runs only when the app is not offline. Offline, nothing is copied and the method
            // still returns a finished Task.
            if (!Ctx.AppConfig.IsOffline)
            {
                using (var cn = Database.SqliteProvider.GetConnection())
                {
                    using (var cm = cn.CreateSQLCommand(CommandType.Text))
                    {
                        // Writes to SQLite through an "_InsertUpdate" procedure with the same
                        // parameters as the server insert and update.
                        cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_APTM_" + this.DTB + "_InsertUpdate");
                        cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                        AddInsertParameters(cm);
                        cm.ExecuteNonQuery();
                    }
                }
            
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses the current entity code rather than the master code. DataPortal.Create builds a
        /// blank object with rules checked, ExecuteFetch loads the SQLite row, and MarkOld makes a
        /// later save update instead of insert. If no row exists, the blank object is still marked
        /// old.
        /// </summary>
        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            var criteria = new Criteria()
            {
                DB = Ctx.EntityInfo.CurrentBECode,
                LineNo = pObjectId
            };
            var obj = DataPortal.Create<APTM>(criteria);
            obj.DTB = Ctx.EntityInfo.CurrentBECode;
            using (var cn = Database.SqliteProvider.GetConnection())
            {
                obj.ExecuteFetch(cn, criteria);
                obj.MarkOld();
            }

            return Task.FromResult<ISupportLocalStorage>(obj);
        }

        /// <summary>
        /// Deletes the record from the SQLite store by line number, using the current entity code
        /// for the table name.
        /// </summary>
        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            var criteria = new Criteria()
            {
                DB = Ctx.EntityInfo.CurrentBECode,
                LineNo = pObjectId
            };
            using (var cn = Database.SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_CRM_APPOINTMENT_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "'";
                    cm.ExecuteNonQuery();
                }
            }

            return Task.CompletedTask;
        }

        #endregion

    }
    #endregion

}
