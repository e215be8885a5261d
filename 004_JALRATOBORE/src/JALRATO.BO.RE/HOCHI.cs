/*
 * Defines one handover check-list item row as an editable business object stored in a per-entity
 * table pbs_RE_HOCHKLIST_<code>, always filtered by record type 'D'. Root instances go through the
 * factory methods and the data portal: create fills defaults, fetch reads one row by line number,
 * and insert or update call per-entity stored procedures that share one parameter builder. Parent
 * collections use the internal child factories, DeleteSelf and the Mark helpers instead. Status
 * changes write to the table directly, and the local-storage members mirror the row, and any
 * linked work order, into a Sqlite store.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.CORE.Interfaces;
using JALRATO.CORE.Annotation;
using JALRATO.CORE.Documents;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using JALRATO.Database;
using SmartData.Extension;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Editable check item keyed by an integer line number; most values are held as typed CSLA
    /// fields (SmartDate, SmartTime, SmartPeriod, SmartInt32) but exposed as strings, so callers
    /// pass and receive text that the Convert helpers translate.
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "HandOver Check Item", Hide = true)]
    [DB(TableName = "pbs_RE_HOCHKLIST_XXX")]
    public class HOCHI : EBO<HOCHI> ,  IEditable, IInfo, ISupportLocalStorage

    {
        #region "Constructors"


        public HOCHI()
        {

        }

        #endregion
        #region "Interface Implementation"
        /// <summary>
        /// Uses the line number as the lookup code, so items are identified by the same string that
        /// the Criteria and delete statements convert to an integer.
        /// </summary>
        string IInfo.Code => LineNo;
        /// <summary>
        /// Builds the display text from group and item, e.g. group "Doors" and item "Lock works"
        /// give "Group: Doors. Check Item: Lock works".
        /// </summary>
        string IInfo.Description => "Group: " + this.CheckGroup + ". Check Item: " + this.CheckItem;
        /// <summary>
        /// Combines the planned date with the actual checking time, not the scheduled time, since
        /// no scheduled time field exists.
        /// </summary>
        string IInfo.Lookup => "Schedule : " + this.ScheduledDate + ". " + this.CheckingTime;

        string IInfo.Status => Status;
        #endregion
        #region "Business Logic"
        /// <summary>
        /// Table suffix for every statement built in this class; reading returns the entity code
        /// held by the base object and writing goes through SetEntity, so it must be set before any
        /// fetch, insert, update or status write.
        /// </summary>
        internal string DTB
        {
            get { return EntityCode; }
            set { SetEntity(value); }
        }
        [CellInfo("JALRATO.BO.RE.HOP", GroupName = "Info")]
        public string TransType
        {
            get { return GetProperty(TransTypeProperty); }
            set { SetProperty(TransTypeProperty, value); }
        }
        [CellInfo(GroupName = "Check List", Tips = "Check List No")]
        public string CheckListNo
        {
            get { return GetProperty(CheckListNoProperty); }
            set { SetProperty(CheckListNoProperty, value); }
        }
        [CellInfo("Calendar", GroupName = "Date Time", Tips ="Planning Date")]
        public string ScheduledDate
        {
            get { return GetProperty(ScheduledDateProperty).Text; }
            set { SetPropertyConvert(ScheduledDateProperty, value); }
        }
        [CellInfo("Calendar", GroupName = "Date Time", Tips ="Updated after checking. represnt the actual checking date")]
        public string ActualDate
        {
            get { return GetProperty(ActualDateProperty).Text; }
            set { SetPropertyConvert(ActualDateProperty, value); }
        }
        [CellInfo("Period", GroupName = "Date Time", Hidden = true)]
        public string Period
        {
            get { return GetProperty(PeriodProperty).Text; }
            set { SetPropertyConvert(PeriodProperty, value); }
        }
        [CellInfo("EMP", CellDataType.String , GroupName = "Checking Team" , Tips ="Employee Code of representative of seller")]
        public string PersonInCharge
        {
            get { return GetProperty(PersonInChargeProperty); }
            set { SetProperty(PersonInChargeProperty, value); }
        }
        [CellInfo("PRO", CellDataType.String , GroupName = "Unit")]
        public string PropertyCode
        {
            get { return GetProperty(PropertyCodeProperty); }
            set { SetProperty(PropertyCodeProperty, value); }
        }
        [CellInfo("CTR", CellDataType.String , GroupName = "Unit")]
        public string ContractNo
        {
            get { return GetProperty(ContractNoProperty); }
            set { SetProperty(ContractNoProperty, value); }
        }
        [CellInfo(ControlType = CtrlType.MultiLine, GroupName = "Unit")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }
        /// <summary>
        /// Held as a SmartInt32 but exposed as text; the setter converts with ToInteger and the
        /// getter converts back, so "007" is read back as "7".
        /// </summary>
        [CellInfo(GroupName = "System", Tips = "The Check List LineNo", Hidden = true)]
        public string HeaderNo
        {
            get { return GetPropertyConvert<SmartInt32, string>(HeaderNoProperty); }
            set { SetProperty(HeaderNoProperty, value.ToInteger()); }
        }
        [CellInfo(GroupName = "Check Item", Tips ="For displaying/printing checking items")]
        public string SortingNo
        {
            get { return GetProperty(SortingNoProperty); }
            set { SetProperty(SortingNoProperty, value); }
        }
        [CellInfo(GroupName = "Check Item", Tips ="Check item is classified in groups for checking convenience")]
        public string CheckGroup
        {
            get { return GetProperty(CheckGroupProperty); }
            set { SetProperty(CheckGroupProperty, value); }
        }
        [CellInfo(ControlType = CtrlType.MultiLine, GroupName = "Check Item" , Tips ="Checking Item Description")]
        public string CheckItem
        {
            get { return GetProperty(CheckItemProperty); }
            set { SetProperty(CheckItemProperty, value); }
        }
        [CellInfo("EMP", CellDataType.String , GroupName = "Checking Team" , Tips ="Representative person of the seller")]
        public string EmplCode
        {
            get { return GetProperty(EmplCodeProperty); }
            set { SetProperty(EmplCodeProperty, value); }
        }
        [CellInfo("CUS", CellDataType.String , GroupName = "Checking Team" , Tips ="Representative person of the buyer")]
        public string ClientCode
        {
            get { return GetProperty(ClientCodeProperty); }
            set { SetProperty(ClientCodeProperty, value); }
        }
        [CellInfo("CL", CellDataType.String , GroupName = "Checking Team", Tips = "Representative person of the builder")]
        public string Contractor
        {
            get { return GetProperty(ContractorProperty); }
            set { SetProperty(ContractorProperty, value); }
        }
        [CellInfo("Calendar", GroupName = "Actual Time")]
        public string CheckingDate
        {
            get { return GetProperty(CheckingDateProperty).Text; }
            set { SetPropertyConvert(CheckingDateProperty, value); }
        }
        [CellInfo("Hour", GroupName = "Actual Time")]
        public string CheckingTime
        {
            get { return GetProperty(CheckingTimeProperty).Text; }
            set { SetPropertyConvert(CheckingTimeProperty, value); }
        }
        [CellInfo(GroupName = "Notes" , Tips ="Notes or instruction for the checking team")]
        public string CheckingNotes
        {
            get { return GetProperty(CheckingNotesProperty); }
            set { SetProperty(CheckingNotesProperty, value); }
        }
        [CellInfo(GroupName = "System" , Tips ="Updated by command. represent the status of the checking item")]
        public string Status 
        {
            get { return GetProperty(StatusProperty); }
            internal set { SetProperty(StatusProperty, value); }
        }
        [CellInfo(GroupName = "System", Tips = "Updated by command. represent the status of the checking item")]
        public string InternalStatus
        {
            get { return GetProperty(InternalStatusProperty); }
            internal set { SetProperty(InternalStatusProperty, value); }
        }
        [CellInfo("pbs.BO.EAM.WO", GroupName = "Corrective Works", Tips ="The corrective Work Order of this item")]
        public string WoNum
        {
            get { return GetProperty(WoNumProperty); }
            set { SetProperty(WoNumProperty, value); }
        }
        /// <summary>
        /// Persisted as "Y" or "N" text; the getter relies on ToBoolean of that text, and an empty
        /// value (the registered default, and what ClearCorrectiveWOsAsync writes) is read through
        /// the same conversion.
        /// </summary>
        [CellInfo(GroupName = "Corrective Works" , Tips ="The corrective Work Order of this item, created by builder")]
        public bool IsInternalWo
        {
            get { return GetProperty(IsInternalWoProperty).ToBoolean(); }
            set { SetProperty(IsInternalWoProperty, value ? "Y" : "N"); }
        }
        
        [CellInfo(GroupName = "Corrective Works" , Tips ="The corrective Work Order Task of this item")]
        public string TaskNum
        {
            get { return GetProperty(TaskNumProperty); }
            set { SetProperty(TaskNumProperty, value); }
        }
        /// <summary>
        /// Private setters use LoadProperty, so assigning them marks nothing dirty and runs no
        /// rules; the values saved to the database come from AddInsertParameters, not from these
        /// properties.
        /// </summary>
        [CellInfo(GroupName = "System" , Hidden =true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert(UpdatedProperty, value); }
        }
        [CellInfo(GroupName = "System", Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }
        /// <summary>
        /// TrimEnd with an empty char array removes trailing white space, so a padded key still
        /// prints cleanly.
        /// </summary>
        public override string ToString()
        {
            return LineNo.TrimEnd(new char[] { });
        }
        /// <summary>
        /// Gives the base class the CheckListNo property name as this object's document link field.
        /// </summary>
        protected override string DocLinkField()
        {
            return "CheckListNo";
        }
        #endregion
        #region "Static Methods"

        /// <summary>
        /// The key is stored as an int while the public LineNo is a string, so every read and write
        /// crosses an integer conversion.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        /// <summary>
        /// DataObjectField(true, true) marks LineNo as primary key and identity for data-bound
        /// controls, matching the id returned by the insert procedure.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, true)]
        public string LineNo
        {
            get { return GetPropertyConvert<int, string>(LineNoProperty); }
            internal set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        /// <summary>
        /// Command name under which this object is exposed.
        /// </summary>
        public const string APICommand = "pbs_bo_re_hochi";
        public static readonly PropertyInfo<string> TransTypeProperty = RegisterProperty<string>(c => c.TransType);
        public static readonly PropertyInfo<string> CheckListNoProperty = RegisterProperty<string>(c => c.CheckListNo);
        public static readonly PropertyInfo<SmartDate> ScheduledDateProperty = RegisterProperty<SmartDate>(c => c.ScheduledDate);
        public static readonly PropertyInfo<SmartDate> ActualDateProperty = RegisterProperty<SmartDate>(c => c.ActualDate);
        public static readonly PropertyInfo<SmartPeriod> PeriodProperty = RegisterProperty<SmartPeriod>(c => c.Period);
        public static readonly PropertyInfo<string> PersonInChargeProperty = RegisterProperty<string>(c => c.PersonInCharge);
        public static readonly PropertyInfo<string> PropertyCodeProperty = RegisterProperty<string>(c => c.PropertyCode);
        public static readonly PropertyInfo<string> ContractNoProperty = RegisterProperty<string>(c => c.ContractNo);
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        public static readonly PropertyInfo<SmartInt32> HeaderNoProperty = RegisterProperty<SmartInt32>(c => c.HeaderNo);
        public static readonly PropertyInfo<string> SortingNoProperty = RegisterProperty<string>(c => c.SortingNo);
        public static readonly PropertyInfo<string> CheckGroupProperty = RegisterProperty<string>(c => c.CheckGroup);
        public static readonly PropertyInfo<string> CheckItemProperty = RegisterProperty<string>(c => c.CheckItem);
        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);
        public static readonly PropertyInfo<string> ClientCodeProperty = RegisterProperty<string>(c => c.ClientCode);
        public static readonly PropertyInfo<string> ContractorProperty = RegisterProperty<string>(c => c.Contractor);
        public static readonly PropertyInfo<SmartDate> CheckingDateProperty = RegisterProperty<SmartDate>(c => c.CheckingDate);
        public static readonly PropertyInfo<SmartTime> CheckingTimeProperty = RegisterProperty<SmartTime>(c => c.CheckingTime);
        public static readonly PropertyInfo<string> CheckingNotesProperty = RegisterProperty<string>(c => c.CheckingNotes);
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        /// <summary>
        /// InternalStatus and IsInternalWo register an empty-string default, so a newly created
        /// object writes "" rather than an unset value for these columns.
        /// </summary>
        public static readonly PropertyInfo<string> InternalStatusProperty = RegisterProperty<string>(c => c.InternalStatus,"");
        public static readonly PropertyInfo<string> WoNumProperty = RegisterProperty<string>(c => c.WoNum);
        public static readonly PropertyInfo<string> IsInternalWoProperty = RegisterProperty<string>(c => c.IsInternalWo,"");
        public static readonly PropertyInfo<string> TaskNumProperty = RegisterProperty<string>(c => c.TaskNum);
        /// <summary>
        /// Defaults to an empty SmartDate; DataPortal_Create also clears it to empty text.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated,"", new SmartDate());
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        /// <summary>
        /// Record type written on insert and required by every select, update and delete in this
        /// class, so rows of other types in the same table are never touched here.
        /// </summary>
        public const string _recType = "D";
        #endregion

        #region "Factory Methods"
        
        /// <summary>
        /// Creates a new root item for the current entity through the data portal; the line number
        /// given is only provisional, because Insert replaces it with the id the procedure returns.
        /// </summary>
        public static async Task<HOCHI>NewHOCHIAsync(string pLineNo)
        {
            return await DataPortal.CreateAsync<HOCHI>(new Criteria { DB = GetDTB(), LineNo = pLineNo });
        }

        /// <summary>
        /// Fetches by line number; if no 'D' row matches, the returned object keeps its default
        /// values rather than failing.
        /// </summary>
        public static async Task<HOCHI> GetHOCHIAsync(string pLineNo)
        {
             return await DataPortal.FetchAsync<HOCHI>(new Criteria { DB = GetDTB(), LineNo = pLineNo});
        }

        /// <summary>
        /// Returns the line number it was given once the delete has run, whether or not a row
        /// existed.
        /// </summary>
        public static async Task<string> DeleteHOCHIAsync(string pLineNo)
        {
            await DataPortal.DeleteAsync<HOCHI>(new Criteria { DB = GetDTB(), LineNo = pLineNo });
            return pLineNo;
        }
        
        /// <summary>
        /// Null or empty input short-circuits to false without a query; otherwise the count query
        /// uses the master entity code for the table suffix rather than the instance DTB.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            if (string.IsNullOrEmpty(pLineNo))
                return false;
            else
                return await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_RE_HOCHKLIST_" + Ctx.EntityInfo.GetMasterEntityCode(typeof(HOCHI)) + "  WHERE LINE_NO = '" + pLineNo.PreventSQLInjection() + "'") > 0;
        }

        #endregion
        #region "Data Access"
        
        /// <summary>
        /// RunLocal keeps creation on the client; property checks are bypassed while defaults and
        /// keys are set, and the rules are run only afterwards so broken rules reflect the final
        /// values.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                DTB = criteria.DB;
                LineNo = criteria.LineNo;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB has to be assigned before ExecuteFetch because the table name is built from it.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Shared by server fetch and local-storage fetch, which pass different connections; only
        /// the first matching row is read, and no row leaves the object untouched.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_HOCHKLIST_" + this.DTB + " WHERE LINE_NO = '" + criteria.LineNo + "' AND REC_TYPE='D'");
                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (dr.Read())
                        FetchObject(dr);
                    return;
                }
            }
        }

        /// <summary>
        /// Loads values with LoadProperty inside BypassPropertyChecks so loading neither runs rules
        /// nor marks fields dirty. Text columns are trimmed of trailing white space, and date, time
        /// and period columns arrive as integers that LoadPropertyConvert turns into the typed
        /// fields.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(TransTypeProperty, dr.GetString("TRANS_TYPE").TrimEnd(new char[] { }));
                LoadProperty(CheckListNoProperty, dr.GetString("CHECK_LIST_NO").TrimEnd(new char[] { }));
                LoadPropertyConvert(ScheduledDateProperty, dr.GetInt32("SCHEDULED_DATE"));
                LoadPropertyConvert(ActualDateProperty, dr.GetInt32("ACTUAL_DATE"));
                LoadPropertyConvert(PeriodProperty, dr.GetInt32("PERIOD"));
                LoadProperty(PersonInChargeProperty, dr.GetString("PERSON_IN_CHARGE").TrimEnd(new char[] { }));
                LoadProperty(PropertyCodeProperty, dr.GetString("PROPERTY_CODE").TrimEnd(new char[] { }));
                LoadProperty(ContractNoProperty, dr.GetString("CONTRACT_NO").TrimEnd(new char[] { }));
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd(new char[] { }));
                LoadPropertyConvert(HeaderNoProperty, dr.GetInt32("HEADER_NO"));
                LoadProperty(SortingNoProperty, dr.GetString("SORTING_NO").TrimEnd(new char[] { }));
                LoadProperty(CheckGroupProperty, dr.GetString("CHECK_GROUP").TrimEnd(new char[] { }));
                LoadProperty(CheckItemProperty, dr.GetString("CHECK_ITEM").TrimEnd(new char[] { }));
                LoadProperty(EmplCodeProperty, dr.GetString("EMPL_CODE").TrimEnd(new char[] { }));
                LoadProperty(ClientCodeProperty, dr.GetString("CLIENT_CODE").TrimEnd(new char[] { }));
                LoadProperty(ContractorProperty, dr.GetString("CONTRACTOR").TrimEnd(new char[] { }));
                LoadPropertyConvert(CheckingDateProperty, dr.GetInt32("CHECKING_DATE"));
                LoadPropertyConvert(CheckingTimeProperty, dr.GetInt32("CHECKING_TIME"));
                LoadProperty(CheckingNotesProperty, dr.GetString("CHECKING_NOTES").TrimEnd(new char[] { }));
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd(new char[] { }));
                LoadProperty(WoNumProperty, dr.GetString("WO_NUM").TrimEnd(new char[] { }));
                LoadProperty(TaskNumProperty, dr.GetString("TASK_NUM").TrimEnd(new char[] { }));
                LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd(new char[] { }));
                LoadProperty(InternalStatusProperty, dr.GetString("INTERNAL_STATUS").TrimEnd(new char[] { }));
                LoadProperty(IsInternalWoProperty, dr.GetString("IS_INTERNAL_WO").TrimEnd(new char[] { }));
            }
        }

        /// <summary>
        /// Opens its own connection; parents that save many items call the internal Insert with a
        /// shared connection instead.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                Insert(cn);
            }
        }

        /// <summary>
        /// LINE_NO is sent as an output parameter carrying the current value; after execution the
        /// id returned by the procedure replaces LineNo, so a provisional number such as "0"
        /// becomes the stored key.
        /// </summary>
        internal void Insert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_HOCHK3_" + this.DTB + "_Insert");
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger(), ParameterDirection.Output);
                this.AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Builds every column parameter except LINE_NO, which callers add first because its
        /// direction differs between insert, update and local copy. UPDATED is always today's date
        /// and UPDATED_BY the current user, regardless of the Updated and UpdatedBy properties.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@REC_TYPE", _recType);
            cm.Parameters.AddWithValue("@TRANS_TYPE", ReadProperty<string>(TransTypeProperty));
            cm.Parameters.AddWithValue("@CHECK_LIST_NO", ReadProperty<string>(CheckListNoProperty));
            cm.Parameters.AddWithValue("@SCHEDULED_DATE", ReadPropertyConvert<SmartDate, int>(ScheduledDateProperty));
            cm.Parameters.AddWithValue("@ACTUAL_DATE", ReadPropertyConvert<SmartDate, int>(ActualDateProperty));
            cm.Parameters.AddWithValue("@PERIOD", ReadPropertyConvert<SmartPeriod, int>(PeriodProperty));
            cm.Parameters.AddWithValue("@PERSON_IN_CHARGE", ReadProperty<string>(PersonInChargeProperty));
            cm.Parameters.AddWithValue("@PROPERTY_CODE", ReadProperty<string>(PropertyCodeProperty));
            cm.Parameters.AddWithValue("@CONTRACT_NO", ReadProperty<string>(ContractNoProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty<string>(NotesProperty));
            // Goes through the HeaderNo string property and back to an integer, so an unset header
            // is sent as whatever ToInteger yields for its text.
            cm.Parameters.AddWithValue("@HEADER_NO", HeaderNo.ToInteger());
            cm.Parameters.AddWithValue("@SORTING_NO", ReadProperty<string>(SortingNoProperty));
            cm.Parameters.AddWithValue("@CHECK_GROUP", ReadProperty<string>(CheckGroupProperty));
            cm.Parameters.AddWithValue("@CHECK_ITEM", ReadProperty<string>(CheckItemProperty));
            cm.Parameters.AddWithValue("@EMPL_CODE", ReadProperty<string>(EmplCodeProperty));
            cm.Parameters.AddWithValue("@CLIENT_CODE", ReadProperty<string>(ClientCodeProperty));
            cm.Parameters.AddWithValue("@CONTRACTOR", ReadProperty<string>(ContractorProperty));
            cm.Parameters.AddWithValue("@CHECKING_DATE", ReadPropertyConvert<SmartDate, int>(CheckingDateProperty));
            cm.Parameters.AddWithValue("@CHECKING_TIME", ReadPropertyConvert<SmartTime, int>(CheckingTimeProperty));
            cm.Parameters.AddWithValue("@CHECKING_NOTES", ReadProperty<string>(CheckingNotesProperty));
            cm.Parameters.AddWithValue("@STATUS", ReadProperty<string>(StatusProperty));
            cm.Parameters.AddWithValue("@INTERNAL_STATUS", ReadProperty<string>(InternalStatusProperty));
            cm.Parameters.AddWithValue("@WO_NUM", ReadProperty<string>(WoNumProperty));
            cm.Parameters.AddWithValue("@IS_INTERNAL_WO", ReadProperty<string>(IsInternalWoProperty));
            cm.Parameters.AddWithValue("@TASK_NUM", ReadProperty<string>(TaskNumProperty));
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }

        /// <summary>
        /// Opens its own connection and delegates to the internal Update, which parents can call
        /// with a shared connection.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                Update(cn);
            }
        }

        /// <summary>
        /// Same parameter set as Insert, but LINE_NO is an input that identifies the row to change.
        /// </summary>
        internal void Update(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_HOCHK3_" + this.DTB + "_Update");
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                this.AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The line number is converted to an integer and the record type is added, so only the 'D'
        /// row with that key in the criteria's entity table is removed.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = string.Format("DELETE FROM pbs_RE_HOCHKLIST_{0} WHERE LINE_NO={1} AND REC_TYPE='{2}'", criteria.DB, criteria.LineNo.ToInteger(), _recType);
                    cm.ExecuteNonQuery();
                }
            }

        }

        #endregion
        #region "Internal"

        /// <summary>
        /// Builds a new item from a template check item, copying its line number, sorting, group,
        /// description, contractor and person in charge; other fields keep their create defaults.
        /// </summary>
        internal static HOCHI NewChildHOCHI(HOP.CheckItem pTemplate)
        {

            HOCHI newChild = DataPortal.Create<HOCHI>();
            newChild.LineNo = pTemplate.LineNo;
            newChild.SortingNo = pTemplate.Sorting;
            newChild.CheckGroup = pTemplate.Group;
            newChild.CheckItem = pTemplate.Description;
            newChild.Contractor= pTemplate.Contractor ;
            newChild.PersonInCharge = pTemplate.PersonInCharge;
            return newChild;
        }
        /// <summary>
        /// Creates an item under a parent check list: the parent's line number becomes HeaderNo and
        /// the object is marked as a child so it is saved through its parent.
        /// </summary>
        internal static HOCHI NewChildHOCHI(string pPartentLineNo)
        {
            HOCHI newChild = Csla.DataPortal.Create<HOCHI>();
            newChild.HeaderNo = pPartentLineNo;
            newChild.MarkAsChild();
            return newChild;
        }

        /// <summary>
        /// Fills a new object from a reader row already positioned by the caller, then marks it as
        /// a child and as old so a later save updates instead of inserting.
        /// </summary>
        internal static HOCHI GetChildHOCHI(Csla.Data.SafeDataReader dr)
        {
            HOCHI child = DataPortal.Create<HOCHI>();
            child.FetchObject(dr);
            child.MarkAsChild();
            child.MarkOld();
            return child;
        }

        /// <summary>
        /// These wrappers expose the protected CSLA state methods to other types in this assembly,
        /// such as parent collections that manage child state.
        /// </summary>
        internal void MarkAsOld()
        {
            this.MarkOld();
        }

        internal void MarkAsNew()
        {
            this.MarkNew();
        }

        internal void CheckRules()
        {
            BusinessRules.CheckRules();
        }
        #endregion
        #region "Save"
        /// <summary>
        /// Rejects objects that are not dirty or not savable with a business-rule exception before
        /// saving; after a successful save the info list cache is cleared, except in batch saving
        /// mode where that is skipped.
        /// </summary>
        public async Task<IEditable>SaveBOAsync()
        {
            if (!base.IsDirty)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            }
            if (!base.IsSavable)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            }
            base.ApplyEdit();
            // SaveAsync returns the saved instance, which may be a different object from this one,
            // so callers must use the returned value.
            HOCHI x =await base.SaveAsync();
            if (!Ctx.IsBatchSavingMode)
            {
                HOCHIInfoList.InvalidateCache();
            }
            return x;
        }
        #endregion
        #region "Copy"

        /// <summary>
        /// Clones this item into the current entity under a new line number and marks it new, so
        /// saving the copy inserts a row; rules are checked before ApplyEdit so the copy's validity
        /// is current.
        /// </summary>
        public Task<HOCHI> CopyBOAsync(string pLineNo)
        {
            HOCHI bo = this.Clone();
            bo.DTB = HOCHI.GetDTB();
            bo.LineNo = pLineNo;
            bo.MarkNew();
            bo.BusinessRules.CheckRules();
            bo.ApplyEdit();
            return Task.FromResult(bo);
        }

        #endregion
        #region "Status"

        /// <summary>
        /// An empty status on an item that has a work order becomes "Corrective". The property and
        /// the table row are both updated, but the row is written directly rather than through a
        /// save, so the object may report itself dirty for a value already stored.
        /// </summary>
        public async Task ResetStatusAsync(string pStatus = "")
        {
            if (string.IsNullOrEmpty(pStatus) && this.WoNum != "")
            {
                pStatus = "Corrective";
            }    
            this.Status = pStatus;
            await SQLCommander.RunInsertUpdateAsync("UPDATE pbs_RE_HOCHKLIST_" + this.DTB + " SET STATUS = '" + pStatus.PreventSQLInjection() + "' WHERE LINE_NO = '" + this.LineNo + "' AND REC_TYPE='D'");
        }
        /// <summary>
        /// Same defaulting as ResetStatusAsync, applied to the internal status column instead.
        /// </summary>
        public async Task ResetInternalStatusAsync(string pStatus = "")
        {
            if (string.IsNullOrEmpty(pStatus) && this.WoNum != "")
            {
                pStatus = "Corrective";
            }
            this.InternalStatus = pStatus;
            await SQLCommander.RunInsertUpdateAsync("UPDATE pbs_RE_HOCHKLIST_" + this.DTB + " SET INTERNAL_STATUS = '" + pStatus.PreventSQLInjection() + "' WHERE LINE_NO = '" + this.LineNo + "' AND REC_TYPE='D'");
        }
        
        /// <summary>
        /// Clears the work order number and internal flag in the table only; the WoNum and
        /// IsInternalWo properties of this instance keep their old values.
        /// </summary>
        public async Task ClearCorrectiveWOsAsync()
        {
            await SQLCommander.RunInsertUpdateAsync("UPDATE pbs_RE_HOCHKLIST_" + this.DTB + " SET WO_NUM = '' , IS_INTERNAL_WO='' WHERE LINE_NO = '" + this.LineNo + "' AND REC_TYPE='D'");
        }

        #endregion
        internal void MarkAsDirty()
        {
            this.MarkDirty();
        }

        /// <summary>
        /// Used by a parent during its save with the parent's connection; the row is identified by
        /// this object's DTB and integer line number.
        /// </summary>
        internal void DeleteSelf(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.CommandText = string.Format("DELETE FROM pbs_RE_HOCHKLIST_{0} WHERE LINE_NO={1} AND REC_TYPE='{2}'", this.DTB, LineNo.ToInteger(), _recType);
                cm.ExecuteNonQuery();
            }
        }

        #region "Local Storage"
        
        /// <summary>
        /// Writes this row to the Sqlite store through an insert-or-update procedure, then copies
        /// the linked work order if one is set. A failure while copying the work order is logged
        /// and not rethrown, so the item copy still counts as done.
        /// </summary>
        async Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            using (var cn = SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_HOCHK_" + this.DTB + "_InsertUpdate");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo);
                    this.AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
            if (!string.IsNullOrEmpty(WoNum))
            {
                try
                {
                    await ((ISupportLocalStorage)(await JALRATO.BO.EAM.FREP.GetFREPAsync(WoNum))).CopyToLocalStorageAsync();
                }
                catch (Exception ex)
                {
                    Services.TextLogger.Log(ex);
                }
            }
        }
        /// <summary>
        /// Creates an object for the current entity and loads it from Sqlite with the shared fetch.
        /// It is then marked dirty while remaining new from creation, so a later save goes through
        /// the insert path and writes it to the server with a fresh line number.
        /// </summary>
        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            Criteria criteria = new Criteria { DB = Ctx.EntityInfo.CurrentBECode, LineNo = pObjectId };
            HOCHI bo = DataPortal.Create<HOCHI>(criteria);
            bo.DTB = Ctx.EntityInfo.CurrentBECode;
            using (var cn = SqliteProvider.GetConnection())
            {
                bo.ExecuteFetch(cn, criteria);
                bo.MarkDirty();
            }
            return Task.FromResult((ISupportLocalStorage)bo);
        }
        /// <summary>
        /// Removes the linked work order's local copy first, using this instance's WoNum, and logs
        /// any failure; the item row is then deleted by the object id given, in the current
        /// entity's table.
        /// </summary>
        async Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            if (!string.IsNullOrEmpty(WoNum))
            {
                try
                {
                    await ((ISupportLocalStorage)DataPortal.Create<JALRATO.BO.EAM.FREP>()).DeleteInLocalStorageAsync(WoNum);
                }
                catch (Exception ex)
                {
                    Services.TextLogger.Log(ex);
                }
            }
            using (var cn = SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = string.Format("DELETE FROM pbs_RE_HOCHKLIST_{0} WHERE LINE_NO={1} AND REC_TYPE='{2}'", Ctx.EntityInfo.CurrentBECode, pObjectId.ToInteger(), _recType);
                    cm.ExecuteNonQuery();
                }
            }

        }

        #endregion
        #region "Criteria"
        /// <summary>
        /// Carries the entity code and line number to the data portal methods; the line number is
        /// stored as an int, so "0012" arrives as "12".
        /// </summary>
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {

            public Criteria() { }
            /// <summary>
            /// Reading formats the stored int back to text and writing converts with ToInteger, so
            /// non-numeric text becomes whatever ToInteger returns.
            /// </summary>
            public string LineNo
            {
                get { return ReadProperty<int>(LineNoProperty).ToString(); }
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

            public override string ToString()
            {
                return LineNo.TrimEnd(new char[] { });
            }
        }
        #endregion
    }
}
