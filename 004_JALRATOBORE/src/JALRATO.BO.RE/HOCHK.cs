/*
 * Loads, creates, saves, copies and deletes a handover check list together with its check items,
 * all kept in one pbs_RE_HOCHKLIST_ table suffixed by the entity code. The header row has REC_TYPE
 * 'H', and item rows have REC_TYPE 'D' with HEADER_NO holding the header's LINE_NO. The static
 * factory methods put the entity code and line number into a Criteria and pass it to the CSLA data
 * portal, which calls the matching DataPortal_ method. Fetch reads the header and then the items
 * over one connection and marks the whole graph old. Insert and update run entity-specific stored
 * procedures through the shared AddInsertParameters, then let the item collection write itself on
 * the same connection. GenerateHOAsync builds an unsaved list from a profile, and
 * TakeNextReferenceAsync can later replace its '?' placeholder number with a real sequence number.
 */
using System;
using Csla;
using JALRATO.SmartData;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using System.Threading.Tasks;
using Csla.Security;
using Csla.Rules.CommonRules;
using System.Linq;
using JALRATO.CORE;
using Csla.Data;
using System.Data;
using System.ComponentModel;
using JALRATO.Interfaces;
using JALRATO.CORE.Annotation;
using Csla.Rules;
using JALRATO.Helper.Extension;
using JALRATO.Database;
using JALRATO.Helper.Transform;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// HOCHK (editable root object).<br/>
    /// </summary>
    /// <remarks>
    /// This class contains one child collection:<br/>
    /// - <see cref="CheckItems"/> of type <see cref="HOCHIs"/> (1:M relation to <see cref="HOCHI"/>)<br/>
    /// </remarks>
    [Serializable()]
    [LanletecCommand(Desc = "HandOver Check List")]
    [DB(TableName = "pbs_RE_HOCHKLIST_XXX")]
    public partial class HOCHK : EBO<HOCHK> ,ISupportAutoReference ,ISupportDocumentDataSet ,ISupportLocalStorage 
    {
        /// <summary>
        /// Entity code used as the suffix for every table and stored-procedure name built in this
        /// class. Reading it returns EntityCode and writing it goes through SetEntity, so SQL
        /// follows the entity that this object was created or fetched for.
        /// </summary>
        internal string DTB { get { return EntityCode; } set { SetEntity(value); } }
        #region Constants
        public const string APICommand = "pbs_bo_re_hochk";
        public const string _recType = "H";
        /// <summary>
        /// Status values for a check list. In this class Status is only cleared on create or loaded
        /// from the STATUS column, because its setter is private.
        /// </summary>
        public const string Status_Pending = "Pending";
        public const string Status_Appointment = "Appointment";
        public const string Status_Cancel = "Cancel";
        public const string Status_Confirmed = "Confirmed";
        public const string Status_Updating = "Updating";
        public const string Status_Corrective = "Corrective";
        public const string Status_Done = "Done";
        #endregion Constants
        #region Attributes
        
        
        //static PropertyInfos
        public static readonly PropertyInfo<int> LineNoProperty = 
            RegisterProperty<int>(c => c.LineNo);
        public static readonly PropertyInfo<string> TransTypeProperty = 
            RegisterProperty<string>(c => c.TransType);
        public static readonly PropertyInfo<string> CheckListNoProperty = 
            RegisterProperty<string>(c => c.CheckListNo);
        public static readonly PropertyInfo<SmartDate> ScheduledDateProperty =
            RegisterProperty<SmartDate>(c => c.ScheduledDate);
        public static readonly PropertyInfo<SmartDate> ActualDateProperty =
            RegisterProperty<SmartDate>(c => c.ActualDate);
        public static readonly PropertyInfo<SmartPeriod> PeriodProperty =
            RegisterProperty<SmartPeriod>(c => c.Period);
        public static readonly PropertyInfo<string> PersonInChargeProperty = 
            RegisterProperty<string>(c => c.PersonInCharge);
        public static readonly PropertyInfo<string> PropertyCodeProperty = 
            RegisterProperty<string>(c => c.PropertyCode);
        public static readonly PropertyInfo<string> ContractNoProperty = 
            RegisterProperty<string>(c => c.ContractNo);
        public static readonly PropertyInfo<string> NotesProperty = 
            RegisterProperty<string>(c => c.Notes);
        public static readonly PropertyInfo<string> SortingNoProperty = 
            RegisterProperty<string>(c => c.SortingNo);
        public static readonly PropertyInfo<string> CheckGroupProperty = 
            RegisterProperty<string>(c => c.CheckGroup);
        public static readonly PropertyInfo<string> CheckItemProperty = 
            RegisterProperty<string>(c => c.CheckItem);
        public static readonly PropertyInfo<string> EmplCodeProperty = 
            RegisterProperty<string>(c => c.EmplCode);
        public static readonly PropertyInfo<string> ClientCodeProperty = 
            RegisterProperty<string>(c => c.ClientCode);
        public static readonly PropertyInfo<string> ContractorProperty = 
            RegisterProperty<string>(c => c.Contractor);
        public static readonly PropertyInfo<SmartDate> CheckingDateProperty =
            RegisterProperty<SmartDate>(c => c.CheckingDate);
        public static readonly PropertyInfo<SmartTime> CheckingTimeProperty =
            RegisterProperty<SmartTime>(c => c.CheckingTime);
        public static readonly PropertyInfo<string> CheckingNotesProperty = 
            RegisterProperty<string>(c => c.CheckingNotes);
        public static readonly PropertyInfo<string> StatusProperty = 
            RegisterProperty<string>(c => c.Status);
        /// <summary>
        /// WoNum and TaskNum default to an empty string until they are set or loaded.
        /// </summary>
        public static readonly PropertyInfo<string> WoNumProperty =
            RegisterProperty<string>(c => c.WoNum, "");
        public static readonly PropertyInfo<string> TaskNumProperty =
            RegisterProperty<string>(c => c.TaskNum, "");
        /// <summary>
        /// Updated starts as an empty SmartDate. The UPDATED column is written from DateTime.Today
        /// on every save, not from this property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty =
            RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public static readonly PropertyInfo<string> UpdatedByProperty = 
            RegisterProperty<string>(c => c.UpdatedBy);

        //static Property to others
        public static readonly PropertyInfo<HOCHIs> CheckItemsProperty = 
            RegisterProperty<HOCHIs>(c => c.CheckItems);

        //Getter and Setter

        [DataObjectField(true,true)]
        public string LineNo
        {
            // The value is held as an int but exposed as text, so an int of 42 reads as "42". The
            // private setter converts text back with ToInteger.
            get { return GetPropertyConvert<int,string> (LineNoProperty); }
            private set
            {	//pL3: Standard
                // LoadProperty, unlike SetProperty, runs no rules and does not mark the object
                // dirty, so writing back the id after an insert leaves the dirty state unchanged.
                LoadProperty(LineNoProperty, value.ToInteger());
            }
        }

        [CellInfo("JALRATO.BO.RE.HOP",CellDataType.Text,"", GroupName = "Info")]
        public string TransType
        {
            get { return GetProperty(TransTypeProperty); }
            set
            {	//pL3: Standard
                SetProperty(TransTypeProperty, value);
            }
        }
    
        /// <summary>
        /// Marked required. GenerateHOAsync fills it with a '?'-prefixed estimate, which
        /// TakeNextReferenceAsync recognises and may replace with a taken sequence number.
        /// </summary>
        [Rule(Required = true)]
        [CellInfo(GroupName = "Check List", Tips = "Check List No")]
        public string CheckListNo
        {
            get { return GetProperty(CheckListNoProperty); }
            set
            {	//pL3: Standard
                SetProperty(CheckListNoProperty, value);
            }
        }
    
        [CellInfo("Calendar", CellDataType.Text, "", GroupName = "Date Time", Tips = "Planning Date")]
        public string ScheduledDate
        {
            // Held as a SmartDate and exposed as its Text. Setting text converts it through
            // SetPropertyConvert, and the database side stores the date as an int (see FetchObject
            // and AddInsertParameters).
            get { return GetProperty(ScheduledDateProperty).Text; }
            set
            {	//pL3: Standard
                SetPropertyConvert<SmartDate,string>(ScheduledDateProperty, value);
            }
        }
    
        [CellInfo("Calendar", CellDataType.Text, "", GroupName = "Date Time", Tips = "Updated after checking. represnt the actual checking date")]
        public string ActualDate
        {
            get { return GetProperty(ActualDateProperty).Text; }
            set
            {	//pL3: Standard
                SetPropertyConvert<SmartDate,string>(ActualDateProperty, value);
            }
        }

        /// <summary>
        /// Hidden in the grid, but still loaded from and saved to the PERIOD int column like the
        /// dates.
        /// </summary>
        [CellInfo("Period", CellDataType.Text, "", GroupName = "Date Time",Hidden = true)]
        public string Period
        {
            get { return GetProperty(PeriodProperty).Text; }
            set
            {	//pL3: Standard
                SetPropertyConvert<SmartPeriod, string>(PeriodProperty, value);
            }
        }
        
        [CellInfo("JALRATO.BO.RE.HandOverPerson",CellDataType.Text,"", GroupName = "Checking Team",Tips = "Employee Code of representative of seller")]
        public string PersonInCharge
        {
            get { return GetProperty(PersonInChargeProperty); }
            set
            {	//pL3: Standard
                SetProperty(PersonInChargeProperty, value);
            }
        }
    
        /// <summary>
        /// Marked required. GenerateHOAsync fills it from the unit's PropertyId.
        /// </summary>
        [CellInfo("JALRATO.BO.RE.PRO",CellDataType.Text,"", GroupName = "Unit")]
        [Rule(Required = true)]
        public string PropertyCode
        {
            get { return GetProperty(PropertyCodeProperty); }
            set
            {	//pL3: Standard
                SetProperty(PropertyCodeProperty, value);
            }
        }
    
        [CellInfo("JALRATO.BO.RE.CTR",CellDataType.Text,"", GroupName = "Unit")]
        public string ContractNo
        {
            get { return GetProperty(ContractNoProperty); }
            set
            {	//pL3: Standard
                SetProperty(ContractNoProperty, value);
            }
        }
    
        [CellInfo(ControlType = CtrlType.TextArea, GroupName = "Unit")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set
            {	//pL3: Standard
                SetProperty(NotesProperty, value);
            }
        }
    
        [CellInfo(GroupName = "Check Item",Tips = "For displaying/printing checking items", Hidden = true)]
        public string SortingNo
        {
            get { return GetProperty(SortingNoProperty); }
            set
            {	//pL3: Standard
                SetProperty(SortingNoProperty, value);
            }
        }
    
        [CellInfo(GroupName = "Check Item", Tips = "Check item is classified in groups for checking convenience", Hidden = true)]
        public string CheckGroup
        {
            get { return GetProperty(CheckGroupProperty); }
            set
            {	//pL3: Standard
                SetProperty(CheckGroupProperty, value);
            }
        }
    
        [CellInfo(ControlType = CtrlType.TextArea, GroupName = "Check Item", Tips = "Checking Item Description", Hidden = true)]
        public string CheckItem
        {
            get { return GetProperty(CheckItemProperty); }
            set
            {	//pL3: Standard
                SetProperty(CheckItemProperty, value);
            }
        }
    
        [CellInfo("JALRATO.BO.HR.EMP",CellDataType.Text,"", GroupName = "Checking Team", Tips = "Representative person of the seller")]
        public string EmplCode
        {
            get { return GetProperty(EmplCodeProperty); }
            set
            {	//pL3: Standard
                SetProperty(EmplCodeProperty, value);
            }
        }
    
        [CellInfo("JALRATO.BO.CRM.CUS",CellDataType.Text,"", GroupName = "Checking Team", Tips = "Representative person of the buyer")]
        public string ClientCode
        {
            get { return GetProperty(ClientCodeProperty); }
            set
            {	//pL3: Standard
                SetProperty(ClientCodeProperty, value);
            }
        }
    
        [CellInfo("JALRATO.BO.LA.CL",CellDataType.Text,"", GroupName = "Checking Team", Tips = "Representative person of the builder")]
        public string Contractor
        {
            get { return GetProperty(ContractorProperty); }
            set
            {	//pL3: Standard
                SetProperty(ContractorProperty, value);
            }
        }
    
        [CellInfo("Calendar", CellDataType.Text, "", GroupName = "Actual Time")]
        public string CheckingDate
        {
            get { return GetProperty(CheckingDateProperty).Text; }
            set
            {	//pL3: Standard
                SetPropertyConvert<SmartDate,string>(CheckingDateProperty, value);
            }
        }
    
        [CellInfo("Hour", CellDataType.Text, "", GroupName = "Actual Time")]
        public string CheckingTime
        {
            get { return GetProperty(CheckingTimeProperty).Text; }
            set
            {	//pL3: Standard
                SetPropertyConvert<SmartTime,string>(CheckingTimeProperty, value);
            }
        }
    
        [CellInfo(GroupName = "Notes", ControlType = CtrlType.TextArea, Tips = "Notes or instruction for the checking team")]
        public string CheckingNotes
        {
            get { return GetProperty(CheckingNotesProperty); }
            set
            {	//pL3: Standard
                SetProperty(CheckingNotesProperty, value);
            }
        }
    
        /// <summary>
        /// Status can only be changed inside the class. Its setter uses LoadProperty, so an
        /// internal change does not mark the object dirty.
        /// </summary>
        [CellInfo(GroupName = "System",Tips = "Updated by command. represent the status of the checking item")]
        public string Status
        {
            get { return GetProperty(StatusProperty); }
            private set
            {	//pL3: Standard
                LoadProperty(StatusProperty, value);
            }
        }

        /// <summary>
        /// The setter is private but uses SetProperty, so changing WoNum or TaskNum internally runs
        /// rules and marks the object dirty, unlike Status.
        /// </summary>
        [CellInfo(GroupName = "Work-Order",Tips = "Corrective WorkOrder")]
        public string WoNum
        {
            get { return GetProperty(WoNumProperty); }
            private set
            {	//pL3: Standard
                SetProperty(WoNumProperty, value);
            }
        }

        [CellInfo(GroupName = "Work-Order", Tips = "Corrective Task")]
        public string TaskNum
        {
            get { return GetProperty(TaskNumProperty); }
            private set
            {	//pL3: Standard
                SetProperty(TaskNumProperty, value);
            }
        }

        [CellInfo(GroupName = "System",Hidden = true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set
            {	//pL3: Standard
                LoadPropertyConvert<SmartDate,string>(UpdatedProperty, value);
            }
        }
    
        [CellInfo(GroupName = "System",Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set
            {	//pL3: Standard
                LoadProperty(UpdatedByProperty, value);
            }
        }
        #endregion
        #region Member Class
        #region Criteria
        /// <summary>
        /// Data portal criteria. It carries the entity code set by callers in DB and the line
        /// number, which is stored as an int and read back as text.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            
            //static PropertyInfo
            public static readonly PropertyInfo<int> LineNoProperty = 
                RegisterProperty<int>(c => c.LineNo);

            //Getter and Setter

            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString (); }
                set
                {	//pL3: Standard
                    LoadProperty(LineNoProperty, value.ToInteger());
                }
            }

            /// <summary>
            /// Returns the line number text, so the criteria prints as the key it identifies.
            /// </summary>
            public override string ToString()
            {
                return LineNo;
            }
        }
        #endregion
        #endregion
        #region Methods
        #region Common
        /// <summary>
        /// Returns the line number text, as the key that identifies this list.
        /// </summary>
        public override string ToString()
        {
            return LineNo;
        }
        /// <summary>
        /// Names CheckListNo, not LineNo, as the field whose value identifies this object for
        /// document links.
        /// </summary>
        protected override string DocLinkField()
        {
            return "CheckListNo";
        }
        #endregion
        #region Factory    
        /// <summary>
        /// CSLA runs DataPortal_Create locally because of [RunLocal]. GenerateHOAsync passes an
        /// empty string here and overwrites LineNo afterwards.
        /// </summary>
        public static async Task<HOCHK> NewHOCHKAsync(string pLineNo)
        {
            return await DataPortal.CreateAsync<HOCHK>(
                new Criteria { 
                    DB=GetDTB(),
                    LineNo = pLineNo
                });
        }

        /// <summary>
        /// Goes through DataPortal_Fetch with the current entity code. If no header row matches,
        /// the object comes back with create-time defaults rather than failing.
        /// </summary>
        public static async Task<HOCHK> GetHOCHKAsync(string pLineNo)
        {
            return await DataPortal.FetchAsync<HOCHK>(
                new Criteria { 
                    DB=GetDTB(),
                    LineNo = pLineNo
                    });
        }

        /// <summary>
        /// Returns the number that was passed in, not anything reported by the delete.
        /// </summary>
        public static async Task<string> DeleteHOCHKAsync(string pLineNo)
        {
            await DataPortal.DeleteAsync<HOCHK>(
                new Criteria { 
                    DB = GetDTB(),
                    LineNo = pLineNo
                });
            return pLineNo;
        }

        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            // Null or empty numbers return false without a database call.
            if (string.IsNullOrEmpty(pLineNo)) return false;
                // Counts rows in the table for the master entity code of HOCHK rather than GetDTB,
                // with no REC_TYPE filter, so any row with that LINE_NO makes the result true.
                return (await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_RE_HOCHKLIST_" + Ctx.EntityInfo.GetMasterEntityCode ( typeof(HOCHK)) +" WHERE LINE_NO = '" + pLineNo.ToInteger() + "'", "") > 0);
        }
        #endregion

        #region Save
        /// <summary>
        /// Refuses unchanged or unsavable objects through ExceptionThower.WarningAndStop, then
        /// commits pending edits with ApplyEdit. SaveAsync routes to DataPortal_Insert or
        /// DataPortal_Update depending on IsNew. Callers must continue with the returned instance,
        /// as CSLA saves return a new object.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty) ExceptionThower.WarningAndStop(ResStrConst.NotDirty (this)); 
            if (! this.IsSavable) ExceptionThower.WarningAndStop(ResStrConst.NotSavable (this));
            ApplyEdit ();
            var temp = await SaveAsync();
            // The HOCHKInfoList cache is cleared after each save except in batch saving mode.
            if (!Ctx.IsBatchSavingMode)
            { HOCHKInfoList.InvalidateCache();}
            return temp;
        }

        /// <summary>
        /// Makes an unsaved copy under the current entity with the given line number. No database
        /// work is done, so the task is already complete.
        /// </summary>
        public Task<HOCHK> CopyBOAsync(string pLineNo)
        {
            HOCHK copy = this.Clone();
            copy.DTB = GetDTB();
            copy.LineNo = pLineNo;
            // The MarkNew override also marks every cloned item new, so saving the copy inserts
            // the header and all items instead of updating the source rows.
            copy.MarkNew();
            copy.BusinessRules.CheckRules();
            copy.ApplyEdit();
            return Task.FromResult(copy);
        }
        #endregion
        #region Factory Methods
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks lets the private setters run without per-property checks. The
            // rules are then checked once after all defaults are in place.
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                DTB = criteria.DB;
                LineNo = criteria.LineNo.ToString ();
                // The system fields are cleared after SetDefaultValues, so they start empty
                // whatever defaults that call assigned.
                Status = string.Empty;
                WoNum = string.Empty;
                TaskNum = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB is set before the connection is opened because ExecuteFetch builds its table names
        /// from it.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }
        /// <summary>
        /// Also used by FetchFromLocalStorageAsync with a local connection, so it relies only on
        /// the passed connection and on DTB.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {

            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Header query matches LINE_NO and REC_TYPE 'H'. If no row matches, FetchObject is
                // skipped and properties keep their current values.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_HOCHKLIST_" + DTB + " WHERE LINE_NO = '" + criteria.LineNo + "' AND REC_TYPE = 'H'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }

                // The same command object is reused for the item rows, which are the 'D' rows
                // whose HEADER_NO equals the header's line number.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_HOCHKLIST_" + DTB + " WHERE HEADER_NO = '" + criteria.LineNo + "' AND REC_TYPE = 'D'"); 
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Builds the item collection from the reader, with this object as parent.
                    CheckItems = HOCHIs.GetHOCHIs(dr,this);
                }
                // Marks the header and every loaded item old, so the next save updates rather than
                // inserts.
                MarkOld();
            }
        }
        /// <summary>
        /// Copies one header row into the fields with LoadProperty, so no rules run and nothing
        /// becomes dirty. Text columns are trimmed of trailing spaces, and date, period and time
        /// columns arrive as ints converted into Smart types. SafeDataReader returns empty or zero
        /// values for NULL columns.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(TransTypeProperty, dr.GetString("TRANS_TYPE").TrimEnd());
                LoadProperty(CheckListNoProperty, dr.GetString("CHECK_LIST_NO").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(ScheduledDateProperty, dr.GetInt32("SCHEDULED_DATE"));
                LoadPropertyConvert<SmartDate, int>(ActualDateProperty, dr.GetInt32("ACTUAL_DATE"));
                LoadPropertyConvert<SmartPeriod,int> (PeriodProperty, dr.GetInt32 ("PERIOD"));
                LoadProperty(PersonInChargeProperty, dr.GetString("PERSON_IN_CHARGE").TrimEnd());
                LoadProperty(PropertyCodeProperty, dr.GetString("PROPERTY_CODE").TrimEnd());
                LoadProperty(ContractNoProperty, dr.GetString("CONTRACT_NO").TrimEnd());
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(SortingNoProperty, dr.GetString("SORTING_NO").TrimEnd());
                LoadProperty(CheckGroupProperty, dr.GetString("CHECK_GROUP").TrimEnd());
                LoadProperty(CheckItemProperty, dr.GetString("CHECK_ITEM").TrimEnd());
                LoadProperty(EmplCodeProperty, dr.GetString("EMPL_CODE").TrimEnd());
                LoadProperty(ClientCodeProperty, dr.GetString("CLIENT_CODE").TrimEnd());
                LoadProperty(ContractorProperty, dr.GetString("CONTRACTOR").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(CheckingDateProperty, dr.GetInt32("CHECKING_DATE"));
                LoadPropertyConvert<SmartTime, int>(CheckingTimeProperty, dr.GetInt32("CHECKING_TIME"));
                LoadProperty(CheckingNotesProperty, dr.GetString("CHECKING_NOTES").TrimEnd());
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                LoadProperty(WoNumProperty, dr.GetString("WO_NUM").TrimEnd());
                LoadProperty(TaskNumProperty, dr.GetString("TASK_NUM").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        #endregion
        #region DataPortal Insert
        /// <summary>
        /// The header is written first so LineNo holds the id returned by the procedure before
        /// CheckItems.Update writes the items against this parent on the same connection.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
                CheckItems.Update(cn, this);
            }
        }
        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The stored procedure name includes the entity code, so each entity has its own
                // insert procedure.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_HOCHK3_" + DTB + "_Insert");
                // LINE_NO is an output parameter, and the procedure supplies the new line number.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo, ParameterDirection.Output);
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                // The returned id replaces the client-side line number; GenerateHOAsync, for
                // example, leaves an item count there.
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }
        /// <summary>
        /// Shared by insert, update and the local-storage copy, so a column added here reaches all
        /// three writes.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@REC_TYPE", _recType);
            cm.Parameters.AddWithValue("@TRANS_TYPE", ReadProperty(TransTypeProperty));
            cm.Parameters.AddWithValue("@CHECK_LIST_NO", ReadProperty(CheckListNoProperty));
            cm.Parameters.AddWithValue("@SCHEDULED_DATE", ReadPropertyConvert<SmartDate, int>(ScheduledDateProperty));
            cm.Parameters.AddWithValue("@ACTUAL_DATE", ReadPropertyConvert<SmartDate, int>(ActualDateProperty));
            cm.Parameters.AddWithValue("@PERIOD", ReadPropertyConvert<SmartPeriod, int>(PeriodProperty));
            cm.Parameters.AddWithValue("@PERSON_IN_CHARGE", ReadProperty(PersonInChargeProperty));
            cm.Parameters.AddWithValue("@PROPERTY_CODE", ReadProperty(PropertyCodeProperty));
            cm.Parameters.AddWithValue("@CONTRACT_NO", ReadProperty(ContractNoProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            // A header row carries HEADER_NO 0, while item rows carry their header's LINE_NO.
            cm.Parameters.AddWithValue("@HEADER_NO", 0);
            cm.Parameters.AddWithValue("@SORTING_NO", ReadProperty(SortingNoProperty));
            cm.Parameters.AddWithValue("@CHECK_GROUP", ReadProperty(CheckGroupProperty));
            cm.Parameters.AddWithValue("@CHECK_ITEM", ReadProperty(CheckItemProperty));
            cm.Parameters.AddWithValue("@EMPL_CODE", ReadProperty(EmplCodeProperty));
            cm.Parameters.AddWithValue("@CLIENT_CODE", ReadProperty(ClientCodeProperty));
            cm.Parameters.AddWithValue("@CONTRACTOR", ReadProperty(ContractorProperty));
            cm.Parameters.AddWithValue("@CHECKING_DATE", ReadPropertyConvert<SmartDate, int>(CheckingDateProperty));
            cm.Parameters.AddWithValue("@CHECKING_TIME", ReadPropertyConvert<SmartTime, int>(CheckingTimeProperty));
            cm.Parameters.AddWithValue("@CHECKING_NOTES", ReadProperty(CheckingNotesProperty));
            cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
            // INTERNAL_STATUS and IS_INTERNAL_WO are always sent empty from the header.
            cm.Parameters.AddWithValue("@INTERNAL_STATUS", "");
            cm.Parameters.AddWithValue("@WO_NUM", ReadProperty(WoNumProperty));
            cm.Parameters.AddWithValue("@IS_INTERNAL_WO", "");
            cm.Parameters.AddWithValue("@TASK_NUM", ReadProperty(TaskNumProperty));
            // UPDATED and UPDATED_BY are stamped with today's date, converted by ToSunDate, and
            // the current user on every write. The object's own Updated and UpdatedBy values are
            // not sent.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }

        #endregion

        #region DataPortal Update
        /// <summary>
        /// Sends LINE_NO as a plain input plus the same parameters as insert, then lets the items
        /// save themselves on the same connection.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_HOCHK3_" + DTB + "_Update");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo);
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }

                CheckItems.Update(cn, this);

            }

        }
        #endregion
        #region DataPortal Delete
        /// <summary>
        /// Removes the header row and all its item rows in one command holding two statements, so
        /// both deletes run in a single ExecuteNonQuery.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_RE_HOCHKLIST_" + criteria.DB + " WHERE REC_TYPE = 'H' AND LINE_NO = '" + criteria.LineNo + "'; " + Environment.NewLine;
                    cm.CommandText += "DELETE FROM pbs_RE_HOCHKLIST_" + criteria.DB + " WHERE REC_TYPE = 'D' AND HEADER_NO = " + criteria.LineNo + "";
                    cm.ExecuteNonQuery();
                    return;
                }
            }
        }
        #endregion
        #endregion
        #region ISupportAutoReference

        /// <summary>
        /// Acts only on a new list whose CheckListNo starts with '?'. It looks up the profile for
        /// TransType and, when the profile names a sequence that exists in SEQInfoList, takes the
        /// next number from that sequence. Otherwise the placeholder stays.
        /// </summary>
        async Task ISupportAutoReference.TakeNextReferenceAsync()
        {
            if (this.IsNew && CheckListNo.StartsWith("?"))
            {
                HOPInfo profile = HOPInfoList.GetHOPInfo(TransType,true);
                if (!string.IsNullOrEmpty (profile.Sequence))
                if (!string.IsNullOrEmpty(profile.Sequence) && await SEQInfoList.ContainsCodeAsync(profile.Sequence))
                CheckListNo = await SEQ.TakeNumberAsync(profile.Sequence);
            }
        } 
        #endregion
        #region Other Methods
        /// <summary>
        /// Exposes the raw SmartDate so GenerateHOAsync can pass its DBValueInt to the items
        /// instead of the display text.
        /// </summary>
        private SmartDate SScheduledDate()
        {
            return ReadProperty(ScheduledDateProperty);
        }
        /// <summary>
        /// Returns null when the unit has no handover profile. Otherwise it builds an unsaved list
        /// for the unit: property, scheduled date, profile code as TransType, a '?' plus estimated
        /// number as CheckListNo, the contract, and the person, client and notes the profile
        /// derives from the unit.
        /// </summary>
        internal  static async Task<HOCHK> GenerateHOAsync(HandOverStatus.UnitHandOver info, string pDate)
        {
            if (string.IsNullOrEmpty (info.HandOverProfile ))return null;
            var newHo = await HOCHK.NewHOCHKAsync("");
            newHo.PropertyCode = info.PropertyId;
            var profile = HOPInfoList.GetHOPInfo(info.HandOverProfile, true);
            newHo.ScheduledDate = pDate;
            newHo.TransType = info.HandOverProfile;
            newHo.CheckListNo = "?" + profile.EstimateSeqNumber();
            newHo.ContractNo = info.UnitInfo.ContrNo;
            newHo.PersonInCharge = profile.GetPersonInCharge(info.UnitInfo);
            newHo.ClientCode = profile.GetClientCode(info.UnitInfo);
            newHo.Notes = profile.GetNotes(info.UnitInfo);
            // Profile check items are ordered by Sorting and then by LineNo, so items with equal
            // Sorting keep their profile line order.
            var checkItems = from itm in profile.CheckItems.Values
                             orderby itm.Sorting, itm.LineNo
                             select itm;
            var j = 1;
            foreach (var itm in checkItems)
            {
                var newItm = HOCHI.NewChildHOCHI(itm);
                newHo.CheckItems.Add(newItm);

                // Each item that lacks a person, client or scheduled date inherits the header's
                // value, with the date given as its int form in text.
                if (string.IsNullOrEmpty(newItm.PersonInCharge)) newItm.PersonInCharge = newHo.PersonInCharge;
                if (string.IsNullOrEmpty(newItm.ClientCode)) newItm.ClientCode = newHo.ClientCode;
                if (string.IsNullOrEmpty(newItm.ScheduledDate)) newItm.ScheduledDate = newHo.SScheduledDate().DBValueInt.ToString ();

                // LineNo ends up as the item count; with three items it is "3". With no items it
                // keeps the value from creation. Insert later replaces it with the stored id.
                newHo.LineNo = j.ToString();
                j++;
            }
            return newHo;
        }
        /// <summary>
        /// Packs the header as one row and the items as a second table into a DataSet named
        /// HandOver.
        /// </summary>
        Task<DataSet> ISupportDocumentDataSet.GetDataSetAsync()
        {
            DataTable table1 = List2Table.CreateTableFromSingleObject(this, "HOCHK");
            DataTable table2 = List2Table.Obj2Table(this.CheckItems, "HOCHI");
            DataSet set1 = new DataSet("HandOver") { Tables = { table1, table2 } };
            // The relation is built with constraints, so the header's CheckListNo must be unique
            // and each item's CheckListNo must match it. Otherwise Relations.Add throws.
            DataRelation relation1 = new DataRelation("CheckListNo", table1.Columns["CheckListNo"], table2.Columns["CheckListNo"], true);
            set1.Relations.Add(relation1);
            return Task.FromResult(set1);
        }
        /// <summary>
        /// Passes the fixed key RE_HOCHK and returns the result as the template code.
        /// </summary>
        async Task<string> ISupportDocumentDataSet.GetTemplateCodeAsync()
        {
            return await RD.GetOneLayoutAsync("RE_HOCHK");
        }
        #endregion
    }
}
