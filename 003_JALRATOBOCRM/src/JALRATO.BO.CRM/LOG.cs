/*
 * Defines one CRM log record as an editable CSLA business object, mapped to a row of a table named
 * "pbs_CRM_LOG_" plus an entity code. Callers see every field as a string, but each value is held
 * in a typed backing value (int, SmartDate, SmartTime, SmartInt32 or SmartFloat), and the getters
 * and setters convert on each access. The async factory methods wrap the entity code and line
 * number in a Criteria and pass it to the data portal, which calls DataPortal_Create,
 * DataPortal_Fetch or DataPortal_Delete. SaveBOAsync reaches DataPortal_Insert or
 * DataPortal_Update, and both fill their stored procedure through the shared AddInsertParameters.
 * The entity code moves from the Criteria into DTB, and every SQL statement and procedure name is
 * then built from DTB.
 */
using System;
using System.Data;
using System.ComponentModel;
using Csla;
using Csla.Data;
using System.Threading.Tasks;
using System.Collections;
using JALRATO.CORE;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.CORE.Annotation;
using System.Collections.Generic;
namespace JALRATO.BO.CRM
{
    /// <summary>
    /// Serializable lets the data portal move the object between client and server. The SQL in this
    /// class builds its table and procedure names from DTB instead of reading the DB attribute's
    /// TableName. IEditable is met through SaveBOAsync, and ISupportQueryInfoList through
    /// GetInfoListAsync.
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "CRM Log")]
    [DB(TableName = "pbs_CRM_LOG_XXX")]

    public class LOG : EBO<LOG>, IEditable, ISupportQueryInfoList
    {
        #region Property

        /// <summary>
        /// A compile-time constant, so any caller in another assembly embeds this value when it is
        /// built and must be rebuilt if it changes.
        /// </summary>
        public const string APICommand = "pbs_bo_crm_log";

        /// <summary>
        /// Entity code of this record, stored through the base class's EntityCode and SetEntity. It
        /// is joined into every table and stored-procedure name. Create, Fetch and Delete set it
        /// from the criteria, and CopyBOAsync sets it directly. Insert and Update only read it, so
        /// it must already hold the right code when a save runs.
        /// </summary>
        internal string DTB { get { return EntityCode; } set { SetEntity(value); } }
        /// <summary>
        /// Key of the row, held as an int and exposed as a string. The private setter parses with
        /// ToInteger, so only this class can change it: during create, during copy, and when an
        /// insert returns the database's number. DataObjectField(true, true) marks it as primary
        /// key and identity for data-binding consumers.
        /// </summary>
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo
        {
            get
            {
                return GetPropertyConvert<int, string>(LineNoProperty);
            }
            private set
            {
                LoadProperty(LineNoProperty, value.ToInteger());
            }
        }

        /// <summary>
        /// Backing int for LineNo. Criteria registers its own property with the same name and type,
        /// and DataPortal_Create copies the value across from it.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        /// <summary>
        /// Plain string field with no conversion, saved to LOG_TYPE. FetchObject trims trailing
        /// spaces when reading it back. The other plain string properties below follow the same
        /// pattern with their own columns.
        /// </summary>
        [CellInfo(GroupName = "Log Info", Tips = "Log type")]
        public string LogType
        {
            get
            {
                return GetProperty(LogTypeProperty);
            }
            set
            {
                SetProperty(LogTypeProperty, value);
            }
        }

        public static readonly PropertyInfo<string> LogTypeProperty = RegisterProperty<string>(c => c.LogType);
        /// <summary>
        /// Held as a SmartDate and returned as its Text. The setter sends the incoming string
        /// through SetPropertyConvert, which does the parsing. The database column is an integer,
        /// converted with the &lt;SmartDate,int&gt; overloads in FetchObject and
        /// AddInsertParameters. The Rule attribute makes it required, and DataPortal_Create
        /// evaluates that rule when it calls CheckRules at its end.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Log Info", Tips = "Log date")]
        [Rule(Required = true)]
        public string LogDate
        {
            get
            {
                return GetProperty(LogDateProperty).Text;
            }
            set
            {
                SetPropertyConvert<SmartDate, string>(LogDateProperty, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> LogDateProperty = RegisterProperty<SmartDate>(c => c.LogDate);
        /// <summary>
        /// Same pattern as LogDate but backed by SmartTime. It is also required and is stored in
        /// the integer LOG_TIME column.
        /// </summary>
        [CellInfo("HOUR", GroupName = "Log Info", Tips = "Log time")]
        [Rule(Required = true)]
        public string LogTime
        {
            get
            {
                return GetProperty(LogTimeProperty).Text;
            }
            set
            {
                SetPropertyConvert<SmartTime, string>(LogTimeProperty, value);
            }
        }

        public static readonly PropertyInfo<SmartTime> LogTimeProperty = RegisterProperty<SmartTime>(c => c.LogTime);
        /// <summary>
        /// Plain string, saved to LOG_OBJECT and trimmed on fetch.
        /// </summary>
        [CellInfo(GroupName = "Log Info", Tips = "Log object")]
        public string LogObject
        {
            get
            {
                return GetProperty(LogObjectProperty);
            }
            set
            {
                SetProperty(LogObjectProperty, value);
            }
        }

        public static readonly PropertyInfo<string> LogObjectProperty = RegisterProperty<string>(c => c.LogObject);
        /// <summary>
        /// Required string. DataPortal_Create starts it as empty, so the result of the required
        /// rule on a new object depends on that starting value.
        /// </summary>
        [CellInfo(GroupName = "Log Info", Tips = "Log message")]
        [Rule(Required = true)]
        public string LogMessage
        {
            get
            {
                return GetProperty(LogMessageProperty);
            }
            set
            {
                SetProperty(LogMessageProperty, value);
            }
        }

        public static readonly PropertyInfo<string> LogMessageProperty = RegisterProperty<string>(c => c.LogMessage);
        /// <summary>
        /// The property name is spelled Descriptn, but it reads and writes the DESCRIPTION column.
        /// The names only need to agree inside FetchObject and AddInsertParameters.
        /// </summary>
        [CellInfo(GroupName = "Log Info", Tips = "Description")]
        public string Descriptn
        {
            get
            {
                return GetProperty(DescriptnProperty);
            }
            set
            {
                SetProperty(DescriptnProperty, value);
            }
        }

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        /// <summary>
        /// Plain string with no validation, saved to PRIORITY.
        /// </summary>
        [CellInfo(GroupName = "Log Info", Tips = "Priority")]
        public string Priority
        {
            get
            {
                return GetProperty(PriorityProperty);
            }
            set
            {
                SetProperty(PriorityProperty, value);
            }
        }

        public static readonly PropertyInfo<string> PriorityProperty = RegisterProperty<string>(c => c.Priority);
        /// <summary>
        /// Backed by SmartInt32. The setter parses the string with ToInteger before storing it, and
        /// the getter turns the SmartInt32 back into a string. The database sees it as an int
        /// through the &lt;SmartInt32,int&gt; conversions.
        /// </summary>
        [CellInfo(GroupName = "Batch posting Info", Tips = "Batch posting no")]
        public string BphNo
        {
            get
            {
                return GetPropertyConvert<SmartInt32, string>(BphNoProperty);
            }
            set
            {
                SetProperty(BphNoProperty, value.ToInteger());
            }
        }

        public static readonly PropertyInfo<SmartInt32> BphNoProperty = RegisterProperty<SmartInt32>(c => c.BphNo);
        /// <summary>
        /// Integer identifier stored as SmartInt32 and mapped to FORM_DATA_ID, with the same string
        /// parsing as BphNo.
        /// </summary>
        [CellInfo(GroupName = "Other Info", Tips = "From Data ID")]
        public string FormDataId
        {
            get
            {
                return GetPropertyConvert<SmartInt32, string>(FormDataIdProperty);
            }
            set
            {
                SetProperty(FormDataIdProperty, value.ToInteger());
            }
        }

        public static readonly PropertyInfo<SmartInt32> FormDataIdProperty = RegisterProperty<SmartInt32>(c => c.FormDataId);
        /// <summary>
        /// Integer lead reference. The CellInfo argument names the object it is looked up from.
        /// UpdateProspectForLead uses LEAD_ID to choose which rows get a new PROSPECT_ID.
        /// </summary>
        [CellInfo("pbs.BO.CRM.LEAD", GroupName = "Log Info", Tips = "Lead Id. Lookup from CRM.LEAD")]
        public string LeadId
        {
            get
            {
                return GetPropertyConvert<SmartInt32, string>(LeadIdProperty);
            }
            set
            {
                SetProperty(LeadIdProperty, value.ToInteger());
            }
        }

        public static readonly PropertyInfo<SmartInt32> LeadIdProperty = RegisterProperty<SmartInt32>(c => c.LeadId);
        /// <summary>
        /// Integer prospect reference. UpdateProspectForLead can rewrite it in bulk, and
        /// UpdateCustomerCodeForProspect uses it as its filter.
        /// </summary>
        [CellInfo("pbs.BO.CRM.PROS", GroupName = "Log Info", Tips = "Log type")]
        public string ProspectId
        {
            get
            {
                return GetPropertyConvert<SmartInt32, string>(ProspectIdProperty);
            }
            set
            {
                SetProperty(ProspectIdProperty, value.ToInteger());
            }
        }

        public static readonly PropertyInfo<SmartInt32> ProspectIdProperty = RegisterProperty<SmartInt32>(c => c.ProspectId);
        /// <summary>
        /// Customer code as a string. UpdateCustomerCodeForProspect can overwrite it in the
        /// database for all rows that share a prospect, without touching objects already loaded in
        /// memory.
        /// </summary>
        [CellInfo("pbs.BO.CRM.CUS", GroupName = "Log Info", Tips = "Customer code")]
        public string CustomerCode
        {
            get
            {
                return GetProperty(CustomerCodeProperty);
            }
            set
            {
                SetProperty(CustomerCodeProperty, value);
            }
        }

        public static readonly PropertyInfo<string> CustomerCodeProperty = RegisterProperty<string>(c => c.CustomerCode);
        /// <summary>
        /// Plain string, saved to NEXT_ACTION.
        /// </summary>
        [CellInfo(GroupName = "Log Info", Tips = "Next action")]
        public string NextAction
        {
            get
            {
                return GetProperty(NextActionProperty);
            }
            set
            {
                SetProperty(NextActionProperty, value);
            }
        }

        public static readonly PropertyInfo<string> NextActionProperty = RegisterProperty<string>(c => c.NextAction);
        /// <summary>
        /// Integer reference stored as SmartInt32 and parsed with ToInteger, mapped to TASK_ID.
        /// </summary>
        [CellInfo(GroupName = "Log Info", Tips = "Task Id")]
        public string TaskId
        {
            get
            {
                return GetPropertyConvert<SmartInt32, string>(TaskIdProperty);
            }
            set
            {
                SetProperty(TaskIdProperty, value.ToInteger());
            }
        }

        public static readonly PropertyInfo<SmartInt32> TaskIdProperty = RegisterProperty<SmartInt32>(c => c.TaskId);
        /// <summary>
        /// Plain string, saved to ASSIGNED_TO.
        /// </summary>
        [CellInfo(GroupName = "Log Info", Tips = "Assigned to")]
        public string AssignedTo
        {
            get
            {
                return GetProperty(AssignedToProperty);
            }
            set
            {
                SetProperty(AssignedToProperty, value);
            }
        }

        public static readonly PropertyInfo<string> AssignedToProperty = RegisterProperty<string>(c => c.AssignedTo);
        /// <summary>
        /// Optional date with no Rule, held as SmartDate and stored in an integer column like
        /// LogDate.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Log Info", Tips = "Assigned date")]
        public string AssignedDate
        {
            get
            {
                return GetProperty(AssignedDateProperty).Text;
            }
            set
            {
                SetPropertyConvert<SmartDate, string>(AssignedDateProperty, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> AssignedDateProperty = RegisterProperty<SmartDate>(c => c.AssignedDate);
        /// <summary>
        /// Optional date stored in the integer DEADLINE column.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Log Info", Tips = "Deadline")]
        public string Deadline
        {
            get
            {
                return GetProperty(DeadlineProperty).Text;
            }
            set
            {
                SetPropertyConvert<SmartDate, string>(DeadlineProperty, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> DeadlineProperty = RegisterProperty<SmartDate>(c => c.Deadline);
        /// <summary>
        /// Optional time held as SmartTime, stored in the integer REMINDER_TIME column.
        /// </summary>
        [CellInfo("HOUR", GroupName = "Log Info", Tips = "Reminder time")]
        public string ReminderTime
        {
            get
            {
                return GetProperty(ReminderTimeProperty).Text;
            }
            set
            {
                SetPropertyConvert<SmartTime, string>(ReminderTimeProperty, value);
            }
        }

        public static readonly PropertyInfo<SmartTime> ReminderTimeProperty = RegisterProperty<SmartTime>(c => c.ReminderTime);
        /// <summary>
        /// Free-text notes, trimmed on fetch.
        /// </summary>
        [CellInfo(GroupName = "Log Info", Tips = "Notes")]
        public string Notes
        {
            get
            {
                return GetProperty(NotesProperty);
            }
            set
            {
                SetProperty(NotesProperty, value);
            }
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        /// <summary>
        /// Plain string, saved to SEMINAR_CODE.
        /// </summary>
        [CellInfo(GroupName = "Log Info", Tips = "Seminar code")]
        public string SeminarCode
        {
            get
            {
                return GetProperty(SeminarCodeProperty);
            }
            set
            {
                SetProperty(SeminarCodeProperty, value);
            }
        }

        public static readonly PropertyInfo<string> SeminarCodeProperty = RegisterProperty<string>(c => c.SeminarCode);
        /// <summary>
        /// First of ten analysis strings, NcLg0 through NcLg9, mapped one to one onto NC_LG0
        /// through NC_LG9 with no conversion. Adding or removing one means matching edits in
        /// DataPortal_Create, FetchObject and AddInsertParameters, and the _Insert and _Update
        /// procedures must accept the same parameter names.
        /// </summary>
        [CellInfo(GroupName = "Analysis")]
        public string NcLg0
        {
            get
            {
                return GetProperty(NcLg0Property);
            }
            set
            {
                SetProperty(NcLg0Property, value);
            }
        }

        public static readonly PropertyInfo<string> NcLg0Property = RegisterProperty<string>(c => c.NcLg0);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg1
        {
            get
            {
                return GetProperty(NcLg1Property);
            }
            set
            {
                SetProperty(NcLg1Property, value);
            }
        }

        public static readonly PropertyInfo<string> NcLg1Property = RegisterProperty<string>(c => c.NcLg1);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg2
        {
            get
            {
                return GetProperty(NcLg2Property);
            }
            set
            {
                SetProperty(NcLg2Property, value);
            }
        }

        public static readonly PropertyInfo<string> NcLg2Property = RegisterProperty<string>(c => c.NcLg2);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg3
        {
            get
            {
                return GetProperty(NcLg3Property);
            }
            set
            {
                SetProperty(NcLg3Property, value);
            }
        }

        public static readonly PropertyInfo<string> NcLg3Property = RegisterProperty<string>(c => c.NcLg3);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg4
        {
            get
            {
                return GetProperty(NcLg4Property);
            }
            set
            {
                SetProperty(NcLg4Property, value);
            }
        }

        public static readonly PropertyInfo<string> NcLg4Property = RegisterProperty<string>(c => c.NcLg4);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg5
        {
            get
            {
                return GetProperty(NcLg5Property);
            }
            set
            {
                SetProperty(NcLg5Property, value);
            }
        }

        public static readonly PropertyInfo<string> NcLg5Property = RegisterProperty<string>(c => c.NcLg5);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg6
        {
            get
            {
                return GetProperty(NcLg6Property);
            }
            set
            {
                SetProperty(NcLg6Property, value);
            }
        }

        public static readonly PropertyInfo<string> NcLg6Property = RegisterProperty<string>(c => c.NcLg6);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg7
        {
            get
            {
                return GetProperty(NcLg7Property);
            }
            set
            {
                SetProperty(NcLg7Property, value);
            }
        }

        public static readonly PropertyInfo<string> NcLg7Property = RegisterProperty<string>(c => c.NcLg7);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg8
        {
            get
            {
                return GetProperty(NcLg8Property);
            }
            set
            {
                SetProperty(NcLg8Property, value);
            }
        }

        public static readonly PropertyInfo<string> NcLg8Property = RegisterProperty<string>(c => c.NcLg8);
        [CellInfo(GroupName = "Analysis")]
        public string NcLg9
        {
            get
            {
                return GetProperty(NcLg9Property);
            }
            set
            {
                SetProperty(NcLg9Property, value);
            }
        }

        public static readonly PropertyInfo<string> NcLg9Property = RegisterProperty<string>(c => c.NcLg9);
        /// <summary>
        /// First of five extended text fields, ExtDesc0 through ExtDesc4, mapped onto EXT_DESC0
        /// through EXT_DESC4 exactly like the analysis strings.
        /// </summary>
        [CellInfo(GroupName = "Extended Descriptin")]
        public string ExtDesc0
        {
            get
            {
                return GetProperty(ExtDesc0Property);
            }
            set
            {
                SetProperty(ExtDesc0Property, value);
            }
        }

        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        [CellInfo(GroupName = "Extended Descriptin")]
        public string ExtDesc1
        {
            get
            {
                return GetProperty(ExtDesc1Property);
            }
            set
            {
                SetProperty(ExtDesc1Property, value);
            }
        }

        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        [CellInfo(GroupName = "Extended Descriptin")]
        public string ExtDesc2
        {
            get
            {
                return GetProperty(ExtDesc2Property);
            }
            set
            {
                SetProperty(ExtDesc2Property, value);
            }
        }

        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        [CellInfo(GroupName = "Extended Descriptin")]
        public string ExtDesc3
        {
            get
            {
                return GetProperty(ExtDesc3Property);
            }
            set
            {
                SetProperty(ExtDesc3Property, value);
            }
        }

        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        [CellInfo(GroupName = "Extended Descriptin")]
        public string ExtDesc4
        {
            get
            {
                return GetProperty(ExtDesc4Property);
            }
            set
            {
                SetProperty(ExtDesc4Property, value);
            }
        }

        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        /// <summary>
        /// First of five extended dates, ExtDate0 through ExtDate4. Each is held as SmartDate,
        /// shown as its Text, and stored in an integer EXT_DATE column.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate0
        {
            get
            {
                return GetProperty(ExtDate0Property).Text;
            }
            set
            {
                SetPropertyConvert<SmartDate, string>(ExtDate0Property, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate1
        {
            get
            {
                return GetProperty(ExtDate1Property).Text;
            }
            set
            {
                SetPropertyConvert<SmartDate, string>(ExtDate1Property, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate2
        {
            get
            {
                return GetProperty(ExtDate2Property).Text;
            }
            set
            {
                SetPropertyConvert<SmartDate, string>(ExtDate2Property, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate3
        {
            get
            {
                return GetProperty(ExtDate3Property).Text;
            }
            set
            {
                SetPropertyConvert<SmartDate, string>(ExtDate3Property, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate4
        {
            get
            {
                return GetProperty(ExtDate4Property).Text;
            }
            set
            {
                SetPropertyConvert<SmartDate, string>(ExtDate4Property, value);
            }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        /// <summary>
        /// First of five extended numbers, ExtValue0 through ExtValue4. Each is held as SmartFloat,
        /// read from the database with GetDecimal and written back as a decimal parameter.
        /// </summary>
        [CellInfo(GroupName = "Extended value")]
        public string ExtValue0
        {
            get
            {
                return GetProperty(ExtValue0Property).Text;
            }
            set
            {
                SetPropertyConvert<SmartFloat, string>(ExtValue0Property, value);
            }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue0Property = RegisterProperty<SmartFloat>(c => c.ExtValue0);
        [CellInfo(GroupName = "Extended value")]
        public string ExtValue1
        {
            get
            {
                return GetProperty(ExtValue1Property).Text;
            }
            set
            {
                SetPropertyConvert<SmartFloat, string>(ExtValue1Property, value);
            }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue1Property = RegisterProperty<SmartFloat>(c => c.ExtValue1);
        [CellInfo(GroupName = "Extended value")]
        public string ExtValue2
        {
            get
            {
                return GetProperty(ExtValue2Property).Text;
            }
            set
            {
                SetPropertyConvert<SmartFloat, string>(ExtValue2Property, value);
            }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue2Property = RegisterProperty<SmartFloat>(c => c.ExtValue2);
        [CellInfo(GroupName = "Extended value")]
        public string ExtValue3
        {
            get
            {
                return GetProperty(ExtValue3Property).Text;
            }
            set
            {
                SetPropertyConvert<SmartFloat, string>(ExtValue3Property, value);
            }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue3Property = RegisterProperty<SmartFloat>(c => c.ExtValue3);
        [CellInfo(GroupName = "Extended value")]
        public string ExtValue4
        {
            get
            {
                return GetProperty(ExtValue4Property).Text;
            }
            set
            {
                SetPropertyConvert<SmartFloat, string>(ExtValue4Property, value);
            }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue4Property = RegisterProperty<SmartFloat>(c => c.ExtValue4);
        /// <summary>
        /// Last-change date, shown as SmartDate text. The private setter uses LoadPropertyConvert,
        /// so changing it neither runs rules nor marks the object dirty. The saves below send
        /// today's date for this column but do not write it back into the property, so the object
        /// only shows a new value after a fetch.
        /// </summary>
        public string Updated

        {
            get
            {
                return GetProperty(UpdatedProperty).Text;
            }
            private set
            {
                LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value);
            }
        }

        /// <summary>
        /// Registered with an empty friendly name and a new SmartDate as its default, so an
        /// unloaded object still returns a value for Text.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        /// <summary>
        /// Code of the user who last saved the row. Like Updated, it is loaded rather than set, and
        /// AddInsertParameters takes the value sent to the database from Ctx.UserInfo.
        /// </summary>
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

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        #endregion
        #region Override Methods

        /// <summary>
        /// Identifies the record by its line-number text.
        /// </summary>
        public override string ToString()
        {

            return LineNo.TrimEnd();
        }

        #endregion

        #region Factory Methods - Async
        public static async Task<LOG> NewLOGAsync(string pLineNo)
        {
            if (await ExistsAsync(pLineNo))
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(LOG).ToString(), pLineNo));


            return await DataPortal.CreateAsync<LOG>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Loads one record through DataPortal_Fetch. If no row matches, ExecuteFetch reads nothing
        /// and the returned object keeps the default values it was constructed with. The code here
        /// raises no not-found error.
        /// </summary>
        public static async Task<LOG> GetLOGAsync(string pLineNo)
        {
            return await DataPortal.FetchAsync<LOG>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Deletes directly through DataPortal_Delete without loading the record first. It returns
        /// the same key it received, whether or not a row was removed.
        /// </summary>
        public static async Task<string> DeleteLOGAsync(string pLineNo)
        {
            await DataPortal.DeleteAsync<LOG>(new Criteria(pLineNo));
            return pLineNo;
        }

        /// <summary>
        /// Counts the rows in the current entity's table whose LINE_NO equals the integer form of
        /// the key. For example, "42" becomes a count query on '42', and a count of 1 returns true.
        /// The catch rethrows unchanged, so database errors still reach the caller.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            if (string.IsNullOrEmpty(pLineNo))
                return false;

            try
            {
                var IntCount = await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_CRM_LOG_" + GetDTB() + " WHERE  LINE_NO = '" + pLineNo.ToInteger() + "'");
                return IntCount > 0;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Stops with a business-rule error when there is nothing to save (not dirty) or the object
        /// cannot be saved. ApplyEdit commits any open edit level so that SaveAsync sees the
        /// current values. SaveAsync returns the saved instance, and that instance is what comes
        /// back here, so callers should replace their reference with it.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));

            if (!IsSavable)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));

            ApplyEdit();
            var bo = await SaveAsync();

            //如果不是批量保存模式下，清除List的缓存
            if (!Ctx.IsBatchSavingMode)
            {
                // Dropping the cached list after the save means the next LOGInfoList query
                // includes the inserted or changed row.
                LOGInfoList.InvalidateCache();
            }
            return bo;
        }

        public Task<LOG> CopyBOAsync(string pLineNo)
        {
            var newItem = Clone();
            newItem.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(LOG));
            newItem.LineNo = pLineNo;
            newItem.MarkNew(); newItem.BusinessRules.CheckRules();
            newItem.ApplyEdit();
            return Task.FromResult(newItem);
        }
        #endregion

        #region Criteria
        /// <summary>
        /// Key passed through the data portal. It carries the entity code in DB, inherited from the
        /// base class, and the line number held as an int. Any string handed to the factories is
        /// therefore parsed with ToInteger and read back with int.ToString.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public string LineNo
            {
                get
                {
                    return ReadProperty<int>(LineNoProperty).ToString();
                }
                private set
                {
                    LoadProperty<int>(LineNoProperty, value.ToInteger());
                }
            }

            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);


            /// <summary>
            /// Reads the entity code from GetDTB when it is built, which fixes which table the
            /// portal operation will use before the operation runs.
            /// </summary>
            internal Criteria(string pLineNo)
            {
                this.DB = GetDTB();
                LineNo = pLineNo;
            }
            /// <summary>
            /// Returns a single-entry filter keyed "LineNo". Because OrdinalIgnoreCase is used, a
            /// lookup with "lineno" or "LINENO" finds the same entry.
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                { "LineNo", LineNo.ToString() }
                };
            }

            /// <summary>
            /// Line-number text of the criteria, the same form LOG.ToString gives.
            /// </summary>
            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
        }

        #endregion

        #region Data Access






        /// <summary>
        /// RunLocal runs creation where the factory is called, with no server round trip. Inside
        /// BypassPropertyChecks the assignments skip rule checking and authorization, so CheckRules
        /// runs once at the end to evaluate every rule against the starting values.
        /// SetDefaultValues runs first, and any of these properties it sets are then overwritten by
        /// the explicit assignments.
        /// </summary>
        [RunLocal]
        [Create]
        void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                // DTB has to be set here, because Insert and Update build procedure names from it
                // and do not consult the criteria.
                this.DTB = criteria.DB; this.LineNo = criteria.LineNo.ToString();
                LogType = string.Empty;
                // These literal strings go through the same SmartDate and SmartTime string
                // conversion the public setters use. That conversion decides which date and time
                // they produce.
                LogDate = "T";
                LogTime = "N";
                LogObject = string.Empty;
                LogMessage = string.Empty;
                Descriptn = string.Empty;
                Priority = string.Empty;
                BphNo = string.Empty;
                FormDataId = string.Empty;
                LeadId = string.Empty;
                ProspectId = string.Empty;
                CustomerCode = string.Empty;
                NextAction = string.Empty;
                TaskId = string.Empty;
                AssignedTo = string.Empty;
                AssignedDate = string.Empty;
                Deadline = string.Empty;
                ReminderTime = string.Empty;
                Notes = string.Empty;
                SeminarCode = string.Empty;
                NcLg0 = string.Empty;
                NcLg1 = string.Empty;
                NcLg2 = string.Empty;
                NcLg3 = string.Empty;
                NcLg4 = string.Empty;
                NcLg5 = string.Empty;
                NcLg6 = string.Empty;
                NcLg7 = string.Empty;
                NcLg8 = string.Empty;
                NcLg9 = string.Empty;
                ExtDesc0 = string.Empty;
                ExtDesc1 = string.Empty;
                ExtDesc2 = string.Empty;
                ExtDesc3 = string.Empty;
                ExtDesc4 = string.Empty;
                ExtDate0 = string.Empty;
                ExtDate1 = string.Empty;
                ExtDate2 = string.Empty;
                ExtDate3 = string.Empty;
                ExtDate4 = string.Empty;
                ExtValue0 = string.Empty;
                ExtValue1 = string.Empty;
                ExtValue2 = string.Empty;
                ExtValue3 = string.Empty;
                ExtValue4 = string.Empty;
                // Cleared only as a starting value. On save, the database receives today's date
                // and the current user instead.
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            // Runs the required rules on LogDate, LogTime and LogMessage, and any others, now that
            // the checks bypassed above are back on.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB is set from the criteria before ExecuteFetch, because the SELECT builds its table
        /// name from DTB. The using block disposes the connection once the read ends.
        /// </summary>
        void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            { this.DTB = criteria.DB; ExecuteFetch(cn, criteria); }
        }

        /// <summary>
        /// Reads at most one row. When Read returns false, FetchObject is not called and the
        /// properties stay as they were.
        /// </summary>
        void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Columns are read by name in FetchObject, so the column order returned by SELECT
                // * does not matter. Every column named there must exist in the table, though.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_LOG_" + DTB + " WHERE  LINE_NO = '" + criteria.LineNo + "'");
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
        /// LoadProperty writes without rules, authorization or dirty marking, so a freshly fetched
        /// object starts clean. SafeDataReader turns database nulls into default values, which lets
        /// TrimEnd run on every string column. Integer date and time columns become SmartDate and
        /// SmartTime, and decimal columns become SmartFloat.
        /// </summary>
        void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(LogTypeProperty, dr.GetString("LOG_TYPE").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(LogDateProperty, dr.GetInt32("LOG_DATE")); 
                LoadPropertyConvert<SmartTime, int>(LogTimeProperty, dr.GetInt32("LOG_TIME")); 
                LoadProperty(LogObjectProperty, dr.GetString("LOG_OBJECT").TrimEnd());
                LoadProperty(LogMessageProperty, dr.GetString("LOG_MESSAGE").TrimEnd());
                LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTION").TrimEnd());
                LoadProperty(PriorityProperty, dr.GetString("PRIORITY").TrimEnd());
                LoadPropertyConvert<SmartInt32, int>(BphNoProperty, dr.GetInt32("BPH_NO")); 
                LoadPropertyConvert<SmartInt32, int>(FormDataIdProperty, dr.GetInt32("FORM_DATA_ID")); 
                LoadPropertyConvert<SmartInt32, int>(LeadIdProperty, dr.GetInt32("LEAD_ID")); 
                LoadPropertyConvert<SmartInt32, int>(ProspectIdProperty, dr.GetInt32("PROSPECT_ID")); 
                LoadProperty(CustomerCodeProperty, dr.GetString("CUSTOMER_CODE").TrimEnd());
                LoadProperty(NextActionProperty, dr.GetString("NEXT_ACTION").TrimEnd());
                LoadPropertyConvert<SmartInt32, int>(TaskIdProperty, dr.GetInt32("TASK_ID")); 
                LoadProperty(AssignedToProperty, dr.GetString("ASSIGNED_TO").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(AssignedDateProperty, dr.GetInt32("ASSIGNED_DATE")); 
                LoadPropertyConvert<SmartDate, int>(DeadlineProperty, dr.GetInt32("DEADLINE")); 
                LoadPropertyConvert<SmartTime, int>(ReminderTimeProperty, dr.GetInt32("REMINDER_TIME")); 
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(SeminarCodeProperty, dr.GetString("SEMINAR_CODE").TrimEnd());
                LoadProperty(NcLg0Property, dr.GetString("NC_LG0").TrimEnd());
                LoadProperty(NcLg1Property, dr.GetString("NC_LG1").TrimEnd());
                LoadProperty(NcLg2Property, dr.GetString("NC_LG2").TrimEnd());
                LoadProperty(NcLg3Property, dr.GetString("NC_LG3").TrimEnd());
                LoadProperty(NcLg4Property, dr.GetString("NC_LG4").TrimEnd());
                LoadProperty(NcLg5Property, dr.GetString("NC_LG5").TrimEnd());
                LoadProperty(NcLg6Property, dr.GetString("NC_LG6").TrimEnd());
                LoadProperty(NcLg7Property, dr.GetString("NC_LG7").TrimEnd());
                LoadProperty(NcLg8Property, dr.GetString("NC_LG8").TrimEnd());
                LoadProperty(NcLg9Property, dr.GetString("NC_LG9").TrimEnd());
                LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
                LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
                LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
                LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
                LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0")); 
                LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1")); 
                LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2")); 
                LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3")); 
                LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4")); 
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue0Property, dr.GetDecimal("EXT_VALUE0")); 
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue1Property, dr.GetDecimal("EXT_VALUE1")); 
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue2Property, dr.GetDecimal("EXT_VALUE2")); 
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue3Property, dr.GetDecimal("EXT_VALUE3")); 
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue4Property, dr.GetDecimal("EXT_VALUE4")); 
                LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED")); 
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }


        /// <summary>
        /// Opens a connection for the insert, which is disposed afterwards. DTB must already be
        /// set, because ExecuteInsert builds the procedure name from it.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            { ExecuteInsert(cn); }
        }

        void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_LOG_" + DTB + "_Insert");
                // Direction is set on the parameter just added. Marking it Output is what lets the
                // procedure return the number it assigns.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                // After this line, the object and the database hold the same key, so the next save
                // (an Update) targets the inserted row.
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }
        /// <summary>
        /// Fills every data parameter for both insert and update, so the two procedures must accept
        /// the same names. Dates and times are sent as ints, extended values as decimals, and plain
        /// strings as they are. The two audit parameters do not come from properties: they are
        /// stamped with today's date and the current user.
        /// </summary>
        void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@LOG_TYPE", ReadProperty(LogTypeProperty));
            cm.Parameters.AddWithValue("@LOG_DATE", ReadPropertyConvert<SmartDate,int>(LogDateProperty));
            cm.Parameters.AddWithValue("@LOG_TIME", ReadPropertyConvert<SmartTime,int>(LogTimeProperty));
            cm.Parameters.AddWithValue("@LOG_OBJECT", ReadProperty(LogObjectProperty));
            cm.Parameters.AddWithValue("@LOG_MESSAGE", ReadProperty(LogMessageProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@PRIORITY", ReadProperty(PriorityProperty));
            cm.Parameters.AddWithValue("@BPH_NO", ReadPropertyConvert<SmartInt32,int>(BphNoProperty));
            cm.Parameters.AddWithValue("@FORM_DATA_ID", ReadPropertyConvert<SmartInt32,int>(FormDataIdProperty));
            cm.Parameters.AddWithValue("@LEAD_ID", ReadPropertyConvert<SmartInt32,int>(LeadIdProperty));
            cm.Parameters.AddWithValue("@PROSPECT_ID", ReadPropertyConvert<SmartInt32,int>(ProspectIdProperty));
            cm.Parameters.AddWithValue("@CUSTOMER_CODE", ReadProperty(CustomerCodeProperty));
            cm.Parameters.AddWithValue("@NEXT_ACTION", ReadProperty(NextActionProperty));
            cm.Parameters.AddWithValue("@TASK_ID", ReadPropertyConvert<SmartInt32,int>(TaskIdProperty));
            cm.Parameters.AddWithValue("@ASSIGNED_TO", ReadProperty(AssignedToProperty));
            cm.Parameters.AddWithValue("@ASSIGNED_DATE", ReadPropertyConvert<SmartDate,int>(AssignedDateProperty));
            cm.Parameters.AddWithValue("@DEADLINE", ReadPropertyConvert<SmartDate,int>(DeadlineProperty));
            cm.Parameters.AddWithValue("@REMINDER_TIME", ReadPropertyConvert<SmartTime,int>(ReminderTimeProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@SEMINAR_CODE", ReadProperty(SeminarCodeProperty));
            cm.Parameters.AddWithValue("@NC_LG0", ReadProperty(NcLg0Property));
            cm.Parameters.AddWithValue("@NC_LG1", ReadProperty(NcLg1Property));
            cm.Parameters.AddWithValue("@NC_LG2", ReadProperty(NcLg2Property));
            cm.Parameters.AddWithValue("@NC_LG3", ReadProperty(NcLg3Property));
            cm.Parameters.AddWithValue("@NC_LG4", ReadProperty(NcLg4Property));
            cm.Parameters.AddWithValue("@NC_LG5", ReadProperty(NcLg5Property));
            cm.Parameters.AddWithValue("@NC_LG6", ReadProperty(NcLg6Property));
            cm.Parameters.AddWithValue("@NC_LG7", ReadProperty(NcLg7Property));
            cm.Parameters.AddWithValue("@NC_LG8", ReadProperty(NcLg8Property));
            cm.Parameters.AddWithValue("@NC_LG9", ReadProperty(NcLg9Property));
            cm.Parameters.AddWithValue("@EXT_DESC0", ReadProperty(ExtDesc0Property));
            cm.Parameters.AddWithValue("@EXT_DESC1", ReadProperty(ExtDesc1Property));
            cm.Parameters.AddWithValue("@EXT_DESC2", ReadProperty(ExtDesc2Property));
            cm.Parameters.AddWithValue("@EXT_DESC3", ReadProperty(ExtDesc3Property));
            cm.Parameters.AddWithValue("@EXT_DESC4", ReadProperty(ExtDesc4Property));
            cm.Parameters.AddWithValue("@EXT_DATE0", ReadPropertyConvert<SmartDate,int>(ExtDate0Property));
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert<SmartDate,int>(ExtDate1Property));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert<SmartDate,int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert<SmartDate,int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert<SmartDate,int>(ExtDate4Property));
            cm.Parameters.AddWithValue("@EXT_VALUE0", ReadPropertyConvert<SmartFloat,decimal>(ExtValue0Property));
            cm.Parameters.AddWithValue("@EXT_VALUE1", ReadPropertyConvert<SmartFloat,decimal>(ExtValue1Property));
            cm.Parameters.AddWithValue("@EXT_VALUE2", ReadPropertyConvert<SmartFloat,decimal>(ExtValue2Property));
            cm.Parameters.AddWithValue("@EXT_VALUE3", ReadPropertyConvert<SmartFloat,decimal>(ExtValue3Property));
            cm.Parameters.AddWithValue("@EXT_VALUE4", ReadPropertyConvert<SmartFloat,decimal>(ExtValue4Property));
            // Today's date converted by ToSunDate, whatever the Updated property holds.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }
        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_LOG_" + DTB + "_Update");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }



        /// <summary>
        /// Takes DTB from the criteria because the object may never have been loaded. It runs a
        /// plain DELETE and does not check the rows affected, so deleting a missing number finishes
        /// without error.
        /// </summary>
        void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {  this.DTB = criteria.DB;
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_CRM_LOG_"+DTB+" WHERE LINE_NO = '" + criteria.LineNo + "' ";
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Copies a customer code onto every log row in the current entity's table tied to the
        /// given prospect. A null code becomes empty, and single quotes are doubled so they stay
        /// inside the SQL literal ("A'B" becomes "A''B"). An empty prospect returns 0 with no
        /// query, and any exception is caught and also ends in 0.
        /// </summary>
        protected static int UpdateCustomerCodeForProspect(string pProspect, string pCustomerCode)
        {
            try
            {
                if (string.IsNullOrEmpty(pProspect))
                    return 0;

                return SQLCommander.RunInsertUpdate(string.Format("UPDATE pbs_CRM_LOG_{0} SET CUSTOMER_CODE = '{1}' WHERE PROSPECT_ID = {2}", GetDTB(), (pCustomerCode ?? string.Empty).Replace("'", "''"), pProspect.ToInteger()));
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// Moves every log row in the current entity's table from a lead to a prospect by setting
        /// PROSPECT_ID where LEAD_ID matches. Both keys are parsed with ToInteger. As in
        /// UpdateCustomerCodeForProspect, an empty lead or an exception returns 0.
        /// </summary>
        protected static int UpdateProspectForLead(string pLead, string pProspect)
        {
            try
            {
                if (string.IsNullOrEmpty(pLead))
                    return 0;

                return SQLCommander.RunInsertUpdate(string.Format("UPDATE pbs_CRM_LOG_{0} SET PROSPECT_ID = {1} WHERE LEAD_ID = {2}", GetDTB(), pProspect.ToInteger(), pLead.ToInteger()));
            }
            catch (Exception) { }
            return 0;
        }

        #endregion

  


        #region InfoList
        
        /// <summary>
        /// Passes the filters unchanged to LOGInfoList and returns its list. No instance state of
        /// this object is used.
        /// </summary>
        public async Task<IEnumerable> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return await LOGInfoList.GetInfoListAsync(pFilters);
        }
        #endregion

    }

}
