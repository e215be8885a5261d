/*
 * Read-only CSLA view of one appointment row, with its fields held as typed values (int,
 * SmartDate, SmartTime, SmartInt32) and shown as strings by the public properties. Instances come
 * from a data reader, from a dictionary through JSON population, or from a hand-over record during
 * planning. Each of these factories starts with DataPortal.Create, which runs the local Create
 * method to set empty defaults, and only then loads the real values. The explicit CRM.IAppointment
 * members expose the typed date and times for scheduling. CreateAPTMAsync copies a view into a new
 * editable APTM and can save it.
 */
using Csla;
using Csla.Serialization.Mobile;
using static JALRATO.Ctx;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// This is the view of the APTM class
    /// Use <seealso cref="APTMInfoList"/> for the list
    /// </summary>
    [Serializable]
    public class APTMInfo : ReadOnlyBase<APTMInfo>, IDocLink, CRM.IAppointment, IInfo
    {
        /// <summary>
        /// The IInfo code is the line number as text.
        /// </summary>
        string IInfo.Code => LineNo;

        /// <summary>
        /// Builds the IInfo description from the formatted date and time text. Because ApDate goes
        /// through DateViewFormat, the date appears in view format here, not as a database integer.
        /// </summary>
        string IInfo.Description => $"{Description}. Cutomer# {CustomerId} on {ApDate} at {FromTime} .. {ToTime}";

        /// <summary>
        /// The IInfo lookup key is the employee code, so lookups group by resource rather than by
        /// appointment.
        /// </summary>
        string IInfo.Lookup => EmplCode;

        string IInfo.Status => Status;

        #region Properties
        /// <summary>
        /// Gets the Line No.
        /// </summary>
        /// <value>The Line No.</value>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

        /// <summary>
        /// Marks LineNo as primary key and identity for data-bound controls.
        /// </summary>
        [DataObjectField(true, true)]
        public string LineNo
        {
            // The field holds an int but is exposed as text: loading "12" stores 12, and reading
            // it back gives "12".
            get { return ReadProperty(LineNoProperty).ToString(); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        /// <summary>
        /// The date is held as a SmartDate. The string property is only a formatted view of it;
        /// SApDate returns the typed value.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ApDateProperty = RegisterProperty<SmartDate>(c => c.ApDate);

        public string ApDate
        {
            // Uses GetProperty, which applies CSLA read authorization, while most other getters
            // here use ReadProperty, which skips it.
            get { return GetProperty(ApDateProperty).DateViewFormat(); }
            // Converts the incoming string to a SmartDate through CSLA's type conversion.
            private set { LoadPropertyConvert<SmartDate, string>(ApDateProperty, value); }
        }

        /// <summary>
        /// Returns the raw SmartDate, for callers that need to compare dates or build keys rather
        /// than show formatted text.
        /// </summary>
        public SmartDate SApDate()
        {
            return GetProperty(ApDateProperty);
        }

        /// <summary>
        /// Create does not assign TransType, so this registered default of "" is its value until a
        /// fetch or the planning factory sets it.
        /// </summary>
        public static readonly PropertyInfo<string> TransTypeProperty = RegisterProperty<string>(c => c.TransType, ""); //[Fixed1320]
        public string TransType
        {
            get { return GetProperty(TransTypeProperty); }
            private set { LoadProperty(TransTypeProperty, value); }
        }

        /// <summary>
        /// Gets the Reference.
        /// </summary>
        /// <value>The Reference.</value>
        public static readonly PropertyInfo<string> ReferenceProperty = RegisterProperty<string>(c => c.Reference);

        public string Reference
        {
            get { return ReadProperty(ReferenceProperty); }
            private set { LoadProperty(ReferenceProperty, value); }
        }

        /// <summary>
        /// Gets the Property Id.
        /// </summary>
        /// <value>The Property Id.</value>
        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);

        public string PropertyId
        {
            get { return ReadProperty(PropertyIdProperty); }
            private set { LoadProperty(PropertyIdProperty, value); }
        }

        /// <summary>
        /// Gets the Empl Code.
        /// </summary>
        /// <value>The Empl Code.</value>
        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);

        public string EmplCode
        {
            get { return ReadProperty(EmplCodeProperty); }
            private set { LoadProperty(EmplCodeProperty, value); }
        }

        /// <summary>
        /// Gets the From Time.
        /// </summary>
        /// <value>The From Time.</value>
        public static readonly PropertyInfo<SmartTime> FromTimeProperty = RegisterProperty<SmartTime>(c => c.FromTime);

        public string FromTime
        {
            // Returns the SmartTime display text. The interface member below returns the typed
            // value.
            get { return ReadProperty(FromTimeProperty).Text; }
            private set { LoadPropertyConvert<SmartTime, string>(FromTimeProperty, value); }
        }

        /// <summary>
        /// Gets the To Time.
        /// </summary>
        /// <value>The To Time.</value>
        public static readonly PropertyInfo<SmartTime> ToTimeProperty = RegisterProperty<SmartTime>(c => c.ToTime);

        public string ToTime
        {
            get { return ReadProperty(ToTimeProperty).Text; }
            private set { LoadPropertyConvert<SmartTime, string>(ToTimeProperty, value); }
        }

        /// <summary>
        /// Gets the Customer Id.
        /// </summary>
        /// <value>The Customer Id.</value>
        public static readonly PropertyInfo<string> CustomerIdProperty = RegisterProperty<string>(c => c.CustomerId);

        public string CustomerId
        {
            get { return ReadProperty(CustomerIdProperty); }
            private set { LoadProperty(CustomerIdProperty, value); }
        }

        /// <summary>
        /// Gets the Hand Over Id.
        /// </summary>
        /// <value>The Hand Over Id.</value>
        public static readonly PropertyInfo<SmartInt32> HandOverIdProperty = RegisterProperty<SmartInt32>(c => c.HandOverId);

        public string HandOverId
        {
            // The stored SmartInt32 is converted to text on every read. Loads take text through
            // the setter or an int from the reader.
            get { return ReadPropertyConvert<SmartInt32, string>(HandOverIdProperty); }
            private set { LoadPropertyConvert<SmartInt32, string>(HandOverIdProperty, value); }
        }

        /// <summary>
        /// Gets the Scheduled By.
        /// </summary>
        /// <value>The Scheduled By.</value>
        public static readonly PropertyInfo<string> ScheduledByProperty = RegisterProperty<string>(c => c.ScheduledBy);

        public string ScheduledBy
        {
            get { return ReadProperty(ScheduledByProperty); }
            private set { LoadProperty(ScheduledByProperty, value); }
        }

        /// <summary>
        /// Gets the Scheduling Profile.
        /// </summary>
        /// <value>The Scheduling Profile.</value>
        public static readonly PropertyInfo<string> SchedulingProfileProperty = RegisterProperty<string>(c => c.SchedulingProfile, "");//[Fixed1320]

        /// <summary>
        /// Like TransType, Create does not assign this property, so it relies on the registered ""
        /// default.
        /// </summary>
        public string SchedulingProfile
        {
            get { return GetProperty(SchedulingProfileProperty); }
            private set { LoadProperty(SchedulingProfileProperty, value); }
        }

        /// <summary>
        /// Gets the Status.
        /// </summary>
        /// <value>The Status.</value>
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);

        public string Status
        {
            get { return ReadProperty(StatusProperty); }
            private set { LoadProperty(StatusProperty, value); }
        }

        /// <summary>
        /// Gets the E Mail.
        /// </summary>
        /// <value>The E Mail.</value>
        public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);

        public string Email
        {
            get { return ReadProperty(EmailProperty); }
            private set { LoadProperty(EmailProperty, value); }
        }

        public static readonly PropertyInfo<string> PhoneProperty = RegisterProperty<string>(c => c.Phone);

        public string Phone
        {
            get { return ReadProperty(PhoneProperty); }
            private set { LoadProperty(PhoneProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);

        public string Description
        {
            get { return ReadProperty(DescriptionProperty); }
            private set { LoadProperty(DescriptionProperty, value); }
        }

        /// <summary>
        /// Gets the Notification Status.
        /// </summary>
        /// <value>The Notification Status.</value>
        public static readonly PropertyInfo<string> NotificationStatusProperty = RegisterProperty<string>(c => c.NotificationStatus);

        public string NotificationStatus
        {
            get { return ReadProperty(NotificationStatusProperty); }
            private set { LoadProperty(NotificationStatusProperty, value); }
        }

        /// <summary>
        /// Gets the Notes.
        /// </summary>
        /// <value>The Notes.</value>
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);

        public string Notes
        {
            get { return ReadProperty(NotesProperty); }
            private set { LoadProperty(NotesProperty, value); }
        }

        /// <summary>
        /// Gets the Assistant.
        /// </summary>
        /// <value>The Assistant.</value>
        public static readonly PropertyInfo<string> AssistantProperty = RegisterProperty<string>(c => c.Assistant);

        public string Assistant
        {
            get { return ReadProperty(AssistantProperty); }
            private set { LoadProperty(AssistantProperty, value); }
        }

        /// <summary>
        /// Gets the Updated By.
        /// </summary>
        /// <value>The Updated By.</value>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Registered with an empty friendly name and a new SmartDate as default, so Updated has a
        /// value before Create or a fetch loads one.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

        public string Updated
        {
            get { return GetProperty(UpdatedProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }
        #endregion

        /// <summary>
        /// The display text of the view is its line number.
        /// </summary>
        public override string ToString()
        {
            return this.LineNo.TrimEnd();
        }

        string IDocLink.GetDocLinkRef()
        {
            return $"{((IDocLink)this).GetDocType()}#{this.LineNo}";
        }

        string IDocLink.GetDocType()
        {
            // The document type comes from the runtime type through the editable-class-name and
            // leaf helpers.
            return GetType().ToEditableClassName().Leaf();
        }

        #region Factory Methods

        /// <summary>
        /// Factory method. Creates an empty <see cref="APTMInfo"/> object with the given line number.
        /// </summary>
        /// <param name="pLineNo">The line number to assign.</param>
        /// <returns>A reference to the new <see cref="APTMInfo"/> object.</returns>
        internal static APTMInfo EmptyAPTMInfo(string pLineNo = "")
        {
            // Create has already set LineNo to "0" at this point. The next line replaces it with
            // the caller's value.
            var obj = DataPortal.Create<APTMInfo>();
            obj.LineNo = pLineNo;
            return obj;
        }

        /// <summary>
        /// Loads a view from the current row of the reader. The caller positions the reader and
        /// owns it.
        /// </summary>
        internal static APTMInfo GetAPTMInfo(Csla.Data.SafeDataReader dr)
        {
            var obj = DataPortal.Create<APTMInfo>();
            obj.FetchObject(dr);
            return obj;
        }

        internal static APTMInfo GetAPTMInfo(Dictionary<string, object> pDic)
        {
            APTMInfo obj = DataPortal.Create<APTMInfo>();
            // Field values come from the dictionary through the shared JSON serializer. Which keys
            // map to which fields depends on that serializer.
            JALRATO.BO.Serializer.JsonSerialization.PopulateObjectData(obj, pDic);
            return obj;
        }

        /// <summary>
        /// RunLocal makes this create run in the calling process, with no data portal round trip.
        /// Every factory here calls it before loading.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            // "0" is converted and stored as the integer 0.
            LineNo = "0";
            ApDate = string.Empty;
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

        #endregion

        #region Data Access

        /// <summary>
        /// Column names differ from property names: VISIT_TYPE feeds TransType, LOCATION_ID feeds
        /// PropertyId, RESOURCE_ID feeds EmplCode, VISITOR_ID feeds CustomerId and BOOKING_NO feeds
        /// HandOverId.
        /// </summary>
        private void FetchObject(Csla.Data.SafeDataReader dr)
        {
            // The int is loaded directly, without the string setter. SafeDataReader gives 0 for a
            // null integer column and an empty string for a null text column.
            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            // The appointment date is stored as an integer column and converted to a SmartDate
            // here.
            LoadPropertyConvert<SmartDate, int>(ApDateProperty, dr.GetInt32("AP_DATE"));

            // Each text column is trimmed of trailing spaces before it is stored, so the values
            // compare equal to untrimmed input only after a trim.
            LoadProperty(TransTypeProperty, dr.GetString("VISIT_TYPE").TrimEnd());
            LoadProperty(ReferenceProperty, dr.GetString("REFERENCE").TrimEnd());
            LoadProperty(PropertyIdProperty, dr.GetString("LOCATION_ID").TrimEnd());
            LoadProperty(EmplCodeProperty, dr.GetString("RESOURCE_ID").TrimEnd());
            // Start and end times are integer columns converted to SmartTime.
            LoadPropertyConvert<SmartTime, int>(FromTimeProperty, dr.GetInt32("FROM_TIME"));
            LoadPropertyConvert<SmartTime, int>(ToTimeProperty, dr.GetInt32("TO_TIME"));
            LoadProperty(CustomerIdProperty, dr.GetString("VISITOR_ID").TrimEnd());
            LoadPropertyConvert<SmartInt32, int>(HandOverIdProperty, dr.GetInt32("BOOKING_NO"));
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
            // The last-updated date is also an integer column converted to a SmartDate.
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Builds an unsaved planned appointment from a hand-over, a resource, a location and a
        /// time range. ApDate keeps its Create default, so the caller sets the date through the
        /// AppointmentDate interface member.
        /// </summary>
        internal static APTMInfo PlanningAPTMInfo(HOCHKInfo pHandOver, string pResourceCode, string pLocation, string pFrom, string pTo)
        {
            var obj = DataPortal.Create<APTMInfo>();
            // The line number is the hand-over line number negated: hand-over "57" gives "-57".
            obj.LineNo = (pHandOver.LineNo.ToInteger() * -1).ToString();
            obj.PropertyId = pLocation;
            obj.EmplCode = pResourceCode;
            obj.FromTime = pFrom;
            obj.ToTime = pTo;
            // The hand-over's line number becomes HandOverId, which links the planned slot back to
            // its hand-over.
            obj.HandOverId = pHandOver.LineNo;
            obj.CustomerId = pHandOver.ClientCode;
            obj.TransType = pHandOver.TransType;

            // Copies the hand-over's IInfo description through the interface, not a plain
            // Description property.
            obj.Description = ((IInfo)pHandOver).Description;
            obj.Reference = pHandOver.CheckListNo;
            // Phone and email are taken from the customer lookup for the hand-over's client code.
            obj.Phone = CRM.CUSInfoList.GetCUSInfo(pHandOver.ClientCode, true).Telephone;
            obj.Email = CRM.CUSInfoList.GetCUSInfo(pHandOver.ClientCode, true).Email;

            // The current user is recorded as the scheduler, and the status starts empty.
            obj.ScheduledBy = UserInfo.CurrentUserCode;
            obj.Status = "";
            return obj;
        }

        /// <summary>
        /// Copies this view into a new editable APTM created with the same line number, which is
        /// negative for planned slots. The copy is saved only when Save is true.
        /// </summary>
        internal async Task<APTM> CreateAPTMAsync(bool Save = false)
        {
            var obj = await APTM.NewAPTMAsync(this.LineNo);
            obj.PropertyId = this.PropertyId;
            obj.EmplCode = this.EmplCode;
            obj.FromTime = this.FromTime;
            obj.ToTime = this.ToTime;
            obj.HandOverId = this.HandOverId;
            obj.CustomerId = this.CustomerId;
            obj.TransType = this.TransType;
            obj.Description = this.Description;
            obj.Reference = this.Reference;
            obj.Phone = this.Phone;
            obj.Email = this.Email;

            obj.ScheduledBy = UserInfo.CurrentUserCode;
            // The date goes through the interface getter, which first fills an unloaded date
            // field, and is passed to the editable object as its database integer in text form.
            obj.ApDate = ((CRM.IAppointment)this).AppointmentDate.DBValueInt.ToString();
            obj.Status = "";

            if (Save)
            {
                // The saved object replaces the unsaved one. If the save returns something other
                // than an APTM, the "as" cast makes the result null.
                obj = await obj.SaveBOAsync() as APTM;
            }

            return obj;
        }

        public string GetResourceCode()
        {
            return this.EmplCode;
        }
        public string GetLocation()
        {
            return this.PropertyId;
        }

        SmartDate CRM.IAppointment.AppointmentDate
        {
            get
            {
                // If the date field was never loaded, it is first set to "" through the setter, so
                // ReadProperty below returns a value loaded through the setter.
                if (!FieldManager.FieldExists(ApDateProperty)) { ApDate = ""; }
                return ReadProperty(ApDateProperty);
            }
            set
            {
                // The setter turns the SmartDate into its database integer text, which the ApDate
                // setter then converts back into a SmartDate.
                ApDate = value.DBValueInt.ToString();
            }
        }

        SmartTime CRM.IAppointment.FromTime
        {
            get
            {
                // Same rule as AppointmentDate: an unloaded start time is set to "" before it is
                // read.
                if (!FieldManager.FieldExists(FromTimeProperty)) { FromTime = ""; }
                return ReadProperty(FromTimeProperty);
            }
            set
            {
                // Stores the time through its database value as text, round-tripping it through
                // the string setter.
                FromTime = value.DBValue.ToString();
            }
        }

        SmartTime CRM.IAppointment.ToTime
        {
            get
            {
                // An unloaded end time is also set to "" before it is read.
                if (!FieldManager.FieldExists(ToTimeProperty)) { ToTime = ""; }
                return ReadProperty(ToTimeProperty);
            }
            set { ToTime = value.DBValue.ToString(); }
        }
        internal string GetResourceTimeSlotCode()
        {
            // Builds a slot key from the employee, the date database value and the start-time
            // database value, separated by ":". Two appointments of the same employee on the same
            // date and start time get the same key.
            return $"{EmplCode}:{GetProperty(ApDateProperty).DBValue}:{GetProperty(FromTimeProperty).DBValue}";
        }

        internal string GetTimeSlotCode()
        {
            // Builds the same key without the employee, so appointments of different employees at
            // the same date and start time share it.
            return $"{GetProperty(ApDateProperty).DBValue}:{GetProperty(FromTimeProperty).DBValue}";
        }
        #endregion
    }
}
