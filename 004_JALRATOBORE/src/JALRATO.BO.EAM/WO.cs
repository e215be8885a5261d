/*
 * Holds one work order as a CSLA business object, mapped to a table whose name is the fixed prefix
 * pbs_EAM_WO plus a per-entity suffix kept in DTB. The static factory methods put that suffix and
 * the WoNum key into a private Criteria and go through the CSLA data portal, which calls
 * DataPortal_Create, DataPortal_Fetch, DataPortal_Insert, DataPortal_Update or DataPortal_Delete.
 * Most typed values (dates, times, floats, durations, decimals, the priority) live in Smart* or
 * numeric backing fields and are shown as strings, converted on every get and set. SaveBOAsync may
 * first draw an automatic number from the work type's sequence, checks that the key is free,
 * writes through one insert-or-update stored procedure and then clears the WOInfoList cache. The
 * IRequireDataType members choose the work type and the subform it opens, and ask the user when
 * more than one type exists.
 */
using System;
using System.Collections;
using System.Linq;
using System.Data;

using System.Data.Common;
using System.Threading.Tasks;
using System.Collections.Generic;

using Csla;
using Csla.Data;
using Csla.Rules;
using Csla.Rules.CommonRules;

using JALRATO;
using JALRATO.BO;
using JALRATO.CORE;
using JALRATO.SmartData;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Interfaces;
using JALRATO.SmartData.OnChanges;
using JALRATO.CORE.Annotation;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;

using JALRATO.Services.UI;

using static JALRATO.BO.EAM.WOInfoList;
using SmartDate = JALRATO.SmartData.SmartDate;

namespace JALRATO.BO.EAM
{
    /// <summary>Work order (EAM)</summary>
    [Serializable]
    [LanletecCommand(Desc = "Work-Order (EAM)")]
    [DB(TableName = "pbs_EAM_WOXXX")]
    public class WO : EBO<WO>, IEditable, IDocLink, ISupportAutoReference, IRequireDataType, ISupportQueryInfoList
    {
        #region Properties
        /// <summary>
        /// Public constant name string carried with the class. Because it is a const, any assembly
        /// compiled against it embeds the value, so changing it means rebuilding those callers as
        /// well.
        /// </summary>
        public const string APICommand = "pbs_bo_eam_wo";

        /// <summary>"XXX"-Database suffix of table pbs_EAM_WOXXX</summary>
        private string DTB { get { return this.EntityCode; } set { this.SetEntity(value); } }

        #endregion

        /// <summary>Work order number</summary>
        [System.ComponentModel.DataObjectField(true, false)]
        [Rule(Required = true)]
        [CellInfo(GroupName = "Info")]
        public string WoNum { get => this.GetProperty(WoNumProperty); private set => LoadProperty(WoNumProperty, value); }

        /// <summary>Numeric order reference</summary>
        [CellInfo(GroupName = "System", Hidden = true)]
        string TaskNum { get => GetProperty(TaskNumProperty); set => LoadProperty(TaskNumProperty, value); }

        /// <summary>In the WO header this is the LineNo of planing WO. At task level, it is the tast sequence</summary>
        [CellInfo(GroupName = "Info", Tips = "In the WO header this is the LineNo of planing WO. At task level, it is the tast sequence")]
        public int WoSequence { get => this.GetPropertyConvert<SmartInt32, int>(WoSequenceProperty); private set => this.LoadPropertyConvert<SmartInt32, int>(WoSequenceProperty, value); }

        /// <summary>Describes whether the current WO generates FOLLOWUP WOs or not</summary>
        [CellInfo(GroupName = "System", Hidden = true)]
        public string HasFolowup { get => GetProperty(HasFolowupProperty); private set => LoadProperty(HasFolowupProperty, value); }

        /// <summary>Contains the number of the FOLLOWUP WO From WO</summary>
        [CellInfo(GroupName = "System", Hidden = true)]
        public string FollowupFromWo { get => this.GetProperty(FollowupFromWoProperty); set => this.SetProperty(FollowupFromWoProperty, value); }

        /// <summary>
        /// ParentWo has a public setter that calls SetProperty, as most editable fields here do. In
        /// CSLA that runs authorization and business rules and marks the object dirty. Properties
        /// with private LoadProperty setters, such as WoNum, Status and PmNum, change only from
        /// inside this class and trigger no rules. ParentWo is persisted through the PARENT_WO
        /// column and starts as an empty string on create.
        /// </summary>
        [CellInfo(GroupName = "System", Hidden = true)]
        public string ParentWo { get => this.GetProperty(ParentWoProperty); set => this.SetProperty(ParentWoProperty, value); }

        /// <summary>Status of WO, [FINISH, COMP]</summary>
        [CellInfo(GroupName = "Status")]
        public string Status { get => this.GetProperty(StatusProperty); private set => LoadProperty(StatusProperty, value); }

        /// <summary>Status date</summary>
        [CellInfo("Calendar", GroupName = "Status")]
        public string StatusDate { get => this.GetProperty(StatusDateProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(StatusDateProperty, value); }

        /// <summary>Status time</summary>
        [CellInfo("Hour", GroupName = "Status")]
        public string StatusTime { get => this.GetProperty(StatusTimeProperty).Text; set => this.SetPropertyConvert<SmartTime, string>(StatusTimeProperty, value); }

        /// <summary>Describes types of WOs indicated in WORKTYPE system table eg.: PMWO – Preventive Maintenance WO, CMWO – Corrective Maintenance WO, ISWO - Inspection WO, etc.</summary>
        [CellInfo("JALRATO.BO.EAM.WOT", GroupName = "General")]
        [Rule(Required = true)]
        public string WorkType { get => this.GetProperty(WorkTypeProperty); set => this.SetProperty(WorkTypeProperty, value); }

        /// <summary>General lead craft</summary>
        [CellInfo("JALRATO.BO.EAM.CRF", GroupName = "Craft")]
        public string LeadCraft { get => this.GetProperty(LeadCraftProperty); set => this.SetProperty(LeadCraftProperty, value); }

        /// <summary>Description</summary>
        [CellInfo(GroupName = "Info")]
        public string Descriptn { get => this.GetProperty(DescriptnProperty); set => this.SetProperty(DescriptnProperty, value); }

        /// <summary>Equipment number</summary>
        [CellInfo("JALRATO.BO.EAM.EQU", GroupName = "Equipment")]
        public string EquNo { get => this.GetProperty(EquNoProperty); set => this.SetProperty(EquNoProperty, value); }

        /// <summary>Work site, if any</summary>
        [CellInfo("JALRATO.BO.EAM.LOC", GroupName = "Location")]
        public string Location { get => this.GetProperty(LocationProperty); set => this.SetProperty(LocationProperty, value); }

        /// <summary>Job Plan number</summary>
        [CellInfo("JALRATO.BO.EAM.JOP", GroupName = "Job Plan")]
        public string JobPlanNo { get => this.GetProperty(JobPlanNoProperty); set => this.SetProperty(JobPlanNoProperty, value); }

        /// <summary>Fail date</summary>
        [CellInfo("Calendar", GroupName = "Qucik Failure Report")]
        public string FailDate { get => this.GetProperty(FailDateProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(FailDateProperty, value); }

        /// <summary>Updated</summary>
        [CellInfo(GroupName = "System", Hidden = true)]
        public string Updated { get => GetProperty(UpdatedProperty).Text; private set => LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }

        /// <summary>Updated by</summary>
        [CellInfo(GroupName = "System", Hidden = true)]
        public string UpdatedBy { get => GetProperty(UpdatedByProperty); private set => LoadProperty(UpdatedByProperty, value); }

        /// <summary>Estimated duration</summary>
        [CellInfo(GroupName = "Estimation")]
        public string EstDuration { get => this.GetPropertyConvert<SmartDuration, string>(EstDurationProperty); set => this.SetPropertyConvert<SmartDuration, string>(EstDurationProperty, value); }

        /// <summary>Estimated labor hour</summary>
        [CellInfo(GroupName = "Estimation")]
        public string EstLabHrs { get => this.GetProperty(EstLabHrsProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(EstLabHrsProperty, value); }

        /// <summary>Estimated material cost</summary>
        [CellInfo(GroupName = "Estimation")]
        public string EstMatCost { get => this.GetProperty(EstMatCostProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(EstMatCostProperty, value); }
        /// <summary>Automatic calculation if planning material is sufficient fo this work order or not. WPLList will filling this field</summary>
        [CellInfo(GroupName = "Estimation", Tips = "Automatic calculation if planning material is sufficient fo this work order or not. WPLList will filling this field")]
        public bool IsMatAvailable { get => this.GetProperty(IsMatAvailableProperty); private set => LoadProperty(IsMatAvailableProperty, value); }

        /// <summary>Estimated labor cost</summary>
        [CellInfo(GroupName = "Estimation")]
        public string EstLabCost { get => this.GetProperty(EstLabCostProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(EstLabCostProperty, value); }

        /// <summary>Estimated tool cost</summary>
        [CellInfo(GroupName = "Estimation")]
        public string EstToolCost { get => this.GetProperty(EstToolCostProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(EstToolCostProperty, value); }

        /// <summary>Preventive maintenance number</summary>
        [CellInfo(GroupName = "Preventive Maintenance")]
        public string PmNum { get => GetProperty(PmNumProperty); private set => LoadProperty(PmNumProperty, value); }

        /// <summary>Actual labor hour</summary>
        [CellInfo(GroupName = "Actual")]
        public string ActLabHrs { get => this.GetProperty(ActLabHrsProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(ActLabHrsProperty, value); }

        /// <summary>Actual material cost</summary>
        [CellInfo(GroupName = "Actual")]
        public string ActMatCost { get => this.GetProperty(ActMatCostProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(ActMatCostProperty, value); }

        /// <summary>Actual tool cost</summary>
        [CellInfo(GroupName = "Actual")]
        public string ActToolCost { get => this.GetProperty(ActToolCostProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(ActToolCostProperty, value); }

        /// <summary>
        /// HasChildren is kept as a string, not a bool. It is read trimmed from HAS_CHILDREN and
        /// written back unchanged, so whatever marker text the table holds passes through this
        /// class as it is. The cost properties that follow, like the other SmartFloat-backed
        /// fields, take text on set through SetPropertyConvert and return the SmartFloat's Text on
        /// get.
        /// </summary>
        [CellInfo(GroupName = "System", Hidden = true)]
        public string HasChildren { get => this.GetProperty(HasChildrenProperty); set => this.SetProperty(HasChildrenProperty, value); }

        /// <summary>Outside labor cost</summary>
        [CellInfo(GroupName = "Cost")]
        public string OutLabCost { get => this.GetProperty(OutLabCostProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(OutLabCostProperty, value); }

        /// <summary>Outside material cost</summary>
        [CellInfo(GroupName = "Cost")]
        public string OutMatCost { get => this.GetProperty(OutMatCostProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(OutMatCostProperty, value); }

        /// <summary>Outside tool cost</summary>
        [CellInfo(GroupName = "Cost")]
        public string OutToolCost { get => this.GetProperty(OutToolCostProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(OutToolCostProperty, value); }

        /// <summary>Legacy data flag, [NEVER, HISTORY, DONE]</summary>
        [CellInfo(GroupName = "System")]
        string HistoryFlag { get => GetProperty(HistoryFlagProperty); set => SetProperty(HistoryFlagProperty, value); }

        /// <summary>Contract number</summary>
        [CellInfo("JALRATO.BO.RE.CTR", GroupName = "Reference")]
        public string CtrNo { get => this.GetProperty(CtrNoProperty); set => this.SetProperty(CtrNoProperty, value); }

        /// <summary>Currency code</summary>
        [CellInfo("JALRATO.BO.LA.CN", GroupName = "Reference")]
        public string ConvCode { get => this.GetProperty(ConvCodeProperty); set => this.SetProperty(ConvCodeProperty, value); }

        /// <summary>Currency rate</summary>
        [CellInfo(GroupName = "Reference")]
        public string ConvRate { get => this.GetProperty(ConvRateProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(ConvRateProperty, value); }

        /// <summary>Vendor code/id</summary>
        [CellInfo("JALRATO.BO.CRM.CUS", GroupName = "Reference")]
        public string Vendor { get => this.GetProperty(VendorProperty); set => this.SetProperty(VendorProperty, value); }

        /// <summary>Priority of the WO. The priority is calculated from the Measurement val and the first alert level of the where maintenance point</summary>
        [CellInfo(GroupName = "System", Hidden = true)]
        public string WoPriority { get => this.GetPropertyConvert<int, string>(WoPriorityProperty); set => this.SetProperty(WoPriorityProperty, value.ToInteger()); }

        /// <summary>Desired completion date based on the operations</summary>
        [CellInfo("Calendar", GroupName = "Date")]
        public string TargComplDate { get => this.GetProperty(TargComplDateProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(TargComplDateProperty, value); }

        /// <summary>Target start date</summary>
        [CellInfo("Calendar", GroupName = "Date")]
        public string TargStartDate { get => this.GetProperty(TargStartDateProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(TargStartDateProperty, value); }

        /// <summary>Actual start timestamp</summary>
        [CellInfo("Calendar", GroupName = "Date")]
        public string ActStart { get => this.GetProperty(ActStartProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(ActStartProperty, value); }

        /// <summary>Actual finish timestamp</summary>
        [CellInfo("Calendar", GroupName = "Date")]
        public string ActFinish { get => this.GetProperty(ActFinishProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(ActFinishProperty, value); }

        /// <summary>Schedule start timestamp</summary>
        [CellInfo("Calendar", GroupName = "Date")]
        public string SchedStart { get => GetProperty(SchedStartProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(SchedStartProperty, value); }

        /// <summary>Schedule finish timestamp</summary>
        [CellInfo("Calendar", GroupName = "Date")]
        public string SchedFinish { get => GetProperty(SchedFinishProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(SchedFinishProperty, value); }

        /// <summary>Crew id</summary>
        [CellInfo("JALRATO.BO.EAM.CREW", GroupName = "Craft")]
        public string CrewId { get => this.GetProperty(CrewIdProperty); set => this.SetProperty(CrewIdProperty, value); }

        /// <summary>Supervisor</summary>
        [CellInfo("EMP", GroupName = "Inspection")]
        public string Supervisor { get => this.GetProperty(SupervisorProperty); set => this.SetProperty(SupervisorProperty, value); }

        /// <summary>Inspector</summary>
        [CellInfo("EMP", GroupName = "Inspection")]
        public string Inspector { get => this.GetProperty(InspectorProperty); set => this.SetProperty(InspectorProperty, value); }

        /// <summary>Nonconformance link to WO 0</summary>
        public string NcWo0 { get => this.GetProperty(NcWo0Property); set => this.SetProperty(NcWo0Property, value); }

        /// <summary>Nonconformance link to WO 1</summary>
        public string NcWo1 { get => this.GetProperty(NcWo1Property); set => this.SetProperty(NcWo1Property, value); }

        /// <summary>Nonconformance link to WO 2</summary>
        public string NcWo2 { get => this.GetProperty(NcWo2Property); set => this.SetProperty(NcWo2Property, value); }

        /// <summary>Nonconformance link to WO 3</summary>
        public string NcWo3 { get => this.GetProperty(NcWo3Property); set => this.SetProperty(NcWo3Property, value); }

        /// <summary>Nonconformance link to WO 4</summary>
        public string NcWo4 { get => this.GetProperty(NcWo4Property); set => this.SetProperty(NcWo4Property, value); }

        /// <summary>Nonconformance link to WO 5</summary>
        public string NcWo5 { get => this.GetProperty(NcWo5Property); set => this.SetProperty(NcWo5Property, value); }

        /// <summary>Nonconformance link to WO 6</summary>
        public string NcWo6 { get => this.GetProperty(NcWo6Property); set => this.SetProperty(NcWo6Property, value); }

        /// <summary>Nonconformance link to WO 7</summary>
        public string NcWo7 { get => this.GetProperty(NcWo7Property); set => this.SetProperty(NcWo7Property, value); }

        /// <summary>Nonconformance link to WO 8</summary>
        public string NcWo8 { get => this.GetProperty(NcWo8Property); set => this.SetProperty(NcWo8Property, value); }

        /// <summary>Nonconformance link to WO 9</summary>
        public string NcWo9 { get => this.GetProperty(NcWo9Property); set => this.SetProperty(NcWo9Property, value); }

        /// <summary>Preventive maintenance due date</summary>
        [CellInfo("Calendar", GroupName = "Preventive")]
        public string PmDuedate { get => GetProperty(PmDuedateProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(PmDuedateProperty, value); }

        /// <summary>The date since the WO is resceduled</summary>
        [CellInfo("Calendar", GroupName = "Preventive Maintenance")]
        public string PmExtDuedate { get => GetProperty(PmExtDuedateProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(PmExtDuedateProperty, value); }

        /// <summary>Next due date of a preventive schedule after rescheduling this WO</summary>
        [CellInfo("Calendar", GroupName = "Preventive Maintenance")]
        public string PmNextDuedate { get => GetProperty(PmNextDuedateProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(PmNextDuedateProperty, value); }

        /// <summary>The value of the mnesurement semial and mobile app</summary>
        [CellInfo(GroupName = "Preventive Maintenance")]
        public string MeasurementValue { get => this.GetProperty(MeasurementValueProperty).Text; set => this.SetPropertyConvert<SmartFloat, string>(MeasurementValueProperty, value); }

        /// <summary>Measurement timestamp</summary>
        [CellInfo("Calendar", GroupName = "Preventive Maintenance")]
        public string MeasureDate { get => this.GetProperty(MeasureDateProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(MeasureDateProperty, value); }

        /// <summary>Observation for details field</summary>
        [CellInfo(GroupName = "Preventive Maintenance", ControlType = CtrlType.MultiLine, Tips = "Enter obsevation of the person, who reports the failure or reading a meter")]
        public string Observation { get => this.GetProperty(ObservationProperty); set => this.SetProperty(ObservationProperty, value); }

        /// <summary>Measurement point for semial and mobile app</summary>
        [CellInfo(GroupName = "Preventive Maintenance")]
        public string PointNum { get => GetProperty(PointNumProperty); set => SetProperty(PointNumProperty, value); }

        /// <summary>PO number</summary>
        [CellInfo(GroupName = "PO")]
        public string GeneratedForPo { get => GetProperty(GeneratedForPoProperty); set => SetProperty(GeneratedForPoProperty, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string WoExtDesc1 { get => GetProperty(WoExtDesc1Property); set => SetProperty(WoExtDesc1Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string WoExtDesc2 { get => GetProperty(WoExtDesc2Property); set => SetProperty(WoExtDesc2Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string WoExtDesc3 { get => GetProperty(WoExtDesc3Property); set => SetProperty(WoExtDesc3Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string WoExtDesc4 { get => GetProperty(WoExtDesc4Property); set => SetProperty(WoExtDesc4Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string WoExtDesc5 { get => GetProperty(WoExtDesc5Property); set => SetProperty(WoExtDesc5Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string WoExtDate1 { get => GetProperty(WoExtDate1Property).Text; set => this.SetPropertyConvert<SmartDate, string>(WoExtDate1Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string WoExtDate2 { get => GetProperty(WoExtDate2Property).Text; set => this.SetPropertyConvert<SmartDate, string>(WoExtDate2Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string WoExtDate3 { get => GetProperty(WoExtDate3Property).Text; set => this.SetPropertyConvert<SmartDate, string>(WoExtDate3Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string WoExtDate4 { get => GetProperty(WoExtDate4Property).Text; set => this.SetPropertyConvert<SmartDate, string>(WoExtDate4Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        public string WoExtDate5 { get => GetProperty(WoExtDate5Property).Text; set => this.SetPropertyConvert<SmartDate, string>(WoExtDate5Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string WoExtVal1 { get => GetPropertyConvert<decimal, string>(WoExtVal1Property); set => this.SetPropertyConvert<decimal, string>(WoExtVal1Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string WoExtVal2 { get => GetPropertyConvert<decimal, string>(WoExtVal2Property); set => this.SetPropertyConvert<decimal, string>(WoExtVal2Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string WoExtVal3 { get => GetPropertyConvert<decimal, string>(WoExtVal3Property); set => this.SetPropertyConvert<decimal, string>(WoExtVal3Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string WoExtVal4 { get => GetPropertyConvert<decimal, string>(WoExtVal4Property); set => this.SetPropertyConvert<decimal, string>(WoExtVal4Property, value); }

        /// <summary>Additional info for customer built-in code</summary>
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        public string WoExtVal5 { get => GetPropertyConvert<decimal, string>(WoExtVal5Property); set => this.SetPropertyConvert<decimal, string>(WoExtVal5Property, value); }

        /// <summary>Free text and/or observations</summary>
        [CellInfo(ControlType = CtrlType.MultiLine)]
        public string WoNotes { get => GetProperty(WoNotesProperty); set => SetProperty(WoNotesProperty, value); }

        /// <summary>Person, who report a failure</summary>
        [CellInfo("EMP", GroupName = "Quick Failure Report", Tips = "Person, who report a failure")]
        public string ReportedBy { get => GetProperty(ReportedByProperty); set => SetProperty(ReportedByProperty, value); }

        /// <summary>The date of a failure report</summary>
        [CellInfo("Calendar", GroupName = "Quick Failure Report", Tips = "The date of a failure report")]
        public string ReportedDate { get => GetProperty(ReportedDateProperty).Text; set => this.SetPropertyConvert<SmartDate, string>(ReportedDateProperty, value); }

        /// <summary>The time of a failure report</summary>
        [CellInfo("Hour", GroupName = "Quick Failure Report", Tips = "The time of a failure report")]
        public string ReportedTime { get => GetProperty(ReportedTimeProperty).Text; set => this.SetPropertyConvert<SmartTime, string>(ReportedTimeProperty, value); }

        /// <summary>
        /// Used wherever a WO is turned into text. TrimEnd removes trailing spaces. Values read in
        /// FetchObject are already trimmed, but a WoNum that came straight from Criteria on create
        /// is not, so the trim still matters.
        /// </summary>
        public override string ToString() => this.WoNum.TrimEnd();

        #region Factory Methods

        /// <summary>
        /// Create a new WO object
        /// </summary>
        /// <param name="pWoNum"></param>
        public static async Task<WO> NewWOAsync(string pWoNum)
        {
            // CreateAsync runs DataPortal_Create locally, because that method carries RunLocal, so
            // no database is read. The suffix comes from GetDTB. pWoNum may be empty or start with
            // '?'; in that case TakeNextReferenceAsync replaces it during SaveBOAsync, provided
            // the work type defines a sequence.
            return await Csla.DataPortal.CreateAsync<WO>(new Criteria() { DB = WO.GetDTB(), WoNum = pWoNum });
        }

        /// <summary>
        /// Get a WO object 
        /// </summary>
        /// <param name="pWoNum"></param>
        public static async Task<WO> GetWOAsync(string pWoNum)
        {
            // Fetch goes through DataPortal_Fetch. When no row matches pWoNum, ExecuteFetch never
            // calls FetchObject and no error is raised here, so the object comes back without any
            // column values loaded. Use ExistsAsync when the caller must know whether the order is
            // present.
            return await DataPortal.FetchAsync<WO>(new Criteria() { DB = WO.GetDTB(), WoNum = pWoNum });
        }

        /// <summary>
        /// Deletes a WO object
        /// </summary>
        /// <param name="pWoNum"></param>
        public static async Task<string> DeleteWOAsync(string pWoNum)
        {
            // DataPortal_Delete removes the header row and the rows with the same WO_NUM in five
            // related tables, all under the suffix from GetDTB.
            await DataPortal.DeleteAsync<WO>(new Criteria() { DB = WO.GetDTB(), WoNum = pWoNum });
            // The key passed in is returned unchanged. It is an echo of the request, not a value
            // read back from the database after the delete.
            return pWoNum;
        }

        /// <summary>
        /// Convenient method to see if object still exists.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pWoNum)
        {
            // A null or empty key counts as absent, and no query is sent.
            if (string.IsNullOrEmpty(pWoNum)) return false;
            // The count query is built as text, and single quotes in the key are doubled so that
            // the key stays inside the SQL literal; for example A'1 becomes A''1. The method is
            // static and has no instance DTB, so the suffix comes from GetMasterEntityCode for the
            // WO type.
            var S = "SELECT COUNT(*) FROM pbs_EAM_WO" + Ctx.EntityInfo.GetMasterEntityCode(typeof(WO)) + " WHERE WO_NUM = '" + pWoNum.Replace("'", "''") + "'";
            // Any positive count means the key is taken.
            return await SQLCommander.GetScalarIntegerAsync(S) > 0;
        }

        #endregion

        /// <summary>
        /// The collectionreference save method.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // Save is refused for an unchanged object. CSLA's IsSavable also requires the object
            // to be dirty and valid, so an object with broken rules is refused at the second
            // check. Each case is passed to BusinessRuleStop with a resource message that names
            // this object.
            if (!this.IsDirty)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!this.IsSavable)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));

            // Only new objects get numbering and the duplicate check; an existing order is saved
            // under its own key.
            if (this.IsNew)
            {
                // The number is assigned before the existence check, so the check sees the final
                // key. For example, with WoNum '?' and a work type whose SeqNumbering is set, the
                // sequence number is drawn first and then that number is checked.
                await ((ISupportAutoReference)this).TakeNextReferenceAsync();
                // If the key already exists in the table, saving a new order is stopped. A new
                // object therefore cannot reuse another order's number through this method.
                if (await ExistsAsync(this.WoNum))
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
            }
            // ApplyEdit commits any open BeginEdit levels. CSLA will not save a root object that
            // still has edit levels open.
            this.ApplyEdit();

            // base.SaveAsync sends the object through the data portal to DataPortal_Insert or
            // DataPortal_Update. Both run the same stored procedure. The method returns what the
            // save returns.
            var rt = await base.SaveAsync();

            // After a single save the WOInfoList cache is invalidated, so lists load the changed
            // order again. Nothing is cleared here while batch saving mode is on.
            if (!Ctx.IsBatchSavingMode) WOInfoList.InvalidateCache();
            return rt;
        }

        /// <summary>
        /// Copies a new object with new key.
        /// </summary>
        /// <param name="pWoNum"></param>
        public async Task<WO> CopyBOAsync(string pWoNum)
        {
            // A target key that already exists is refused. The message is the translated
            // CreateAlreadyExists text, filled with this type's command description.
            if (await ExistsAsync(pWoNum))
                ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists", "en")
                    , this.GetType().LanletecCommandDesc()));

            // CSLA Clone makes a full copy of every property value, including the Status, costs,
            // dates and links of the source order. Only DTB and WoNum are changed below, so any
            // field that must start fresh on the copy has to be reset by the caller.
            WO result = this.Clone();
            // The suffix comes from GetDTB, not from the source object. A copy of an order loaded
            // under another suffix is therefore stored under the one GetDTB returns.
            result.DTB = WO.GetDTB();
            // WoNum's setter is private, so only code inside WO, as here, can give the copy its
            // new key.
            result.WoNum = pWoNum;
            // MarkNew makes IsNew true and marks the copy dirty. The next save then goes to
            // DataPortal_Insert, and SaveBOAsync runs its numbering and duplicate checks on the
            // copy.
            result.MarkNew();
            // The key changed through a LoadProperty setter that runs no rules, so rules are
            // re-checked to give the copy a current broken-rules state.
            result.BusinessRules.CheckRules();
            result.ApplyEdit();
            // The copy is returned unsaved; nothing reaches the database until the caller saves
            // it, for example through SaveBOAsync.
            return result;
        }

        #region Data Access

        /// <summary>
        /// Loads default values for the <see cref="WO"/> object properties.
        /// </summary>
        [RunLocal, Create]
        void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks turns off authorization and rule checks for the public setters
            // used below. The many SetProperty calls therefore do not each run rules; the rules
            // are checked once after the block.
            using (BypassPropertyChecks)
            {
                // SetDefaultValues runs first, so every explicit assignment below overrides
                // whatever it set for the same property.
                SetDefaultValues();
                // The suffix is set before anything else because ExecuteFetch and ExecuteInsert
                // build the table and procedure names from DTB.
                this.DTB = criteria.DB;

                // The key comes straight from the factory argument and may be empty.
                // TakeNextReferenceAsync fills it at save time when it is empty or starts with '?'
                // and the work type defines a sequence.
                this.WoNum = criteria.WoNum;
                // Every remaining field is reset to an empty string, zero or false. For the
                // Smart-typed fields the empty string goes through SetPropertyConvert, so the
                // stored value is whatever the converter makes of empty text.
                this.TaskNum = String.Empty;
                this.WoSequence = 0;
                this.HasFolowup = String.Empty;
                this.FollowupFromWo = String.Empty;
                this.ParentWo = String.Empty;
                this.Status = String.Empty;
                this.StatusDate = String.Empty;
                this.StatusTime = String.Empty;
                this.WorkType = String.Empty;
                this.LeadCraft = String.Empty;
                this.Descriptn = String.Empty;
                this.EquNo = String.Empty;
                this.Location = String.Empty;
                this.JobPlanNo = String.Empty;
                this.FailDate = String.Empty;
                // Updated and UpdatedBy are display values only. ExecuteInsert writes today's date
                // and the current user code in their place.
                this.Updated = String.Empty;
                this.UpdatedBy = String.Empty;
                this.EstDuration = String.Empty;
                this.EstLabHrs = String.Empty;
                this.EstMatCost = String.Empty;
                this.IsMatAvailable = false;
                this.EstLabCost = String.Empty;
                this.EstToolCost = String.Empty;
                this.PmNum = String.Empty;
                this.ActLabHrs = String.Empty;
                this.ActMatCost = String.Empty;
                this.ActToolCost = String.Empty;
                this.HasChildren = String.Empty;
                this.OutLabCost = String.Empty;
                this.OutMatCost = String.Empty;
                this.OutToolCost = String.Empty;
                this.HistoryFlag = String.Empty;
                this.CtrNo = String.Empty;
                this.ConvCode = String.Empty;
                this.ConvRate = String.Empty;
                this.Vendor = String.Empty;
                // WoPriority has an int backing field; its string setter passes the text through
                // ToInteger before storing it.
                this.WoPriority = String.Empty;
                this.TargComplDate = String.Empty;
                this.TargStartDate = String.Empty;
                this.ActStart = String.Empty;
                this.ActFinish = String.Empty;
                this.SchedStart = String.Empty;
                this.SchedFinish = String.Empty;
                this.CrewId = String.Empty;
                this.Supervisor = String.Empty;
                this.Inspector = String.Empty;
                // NcWo0 to NcWo9 are ten separate string slots. Each maps to its own column,
                // NC_WO0 to NC_WO9, in FetchObject and AddInsertParameters.
                this.NcWo0 = String.Empty;
                this.NcWo1 = String.Empty;
                this.NcWo2 = String.Empty;
                this.NcWo3 = String.Empty;
                this.NcWo4 = String.Empty;
                this.NcWo5 = String.Empty;
                this.NcWo6 = String.Empty;
                this.NcWo7 = String.Empty;
                this.NcWo8 = String.Empty;
                this.NcWo9 = String.Empty;
                this.PmDuedate = String.Empty;
                this.PmExtDuedate = String.Empty;
                this.PmNextDuedate = String.Empty;
                this.MeasurementValue = String.Empty;
                this.MeasureDate = String.Empty;
                this.Observation = String.Empty;
                this.PointNum = String.Empty;
                this.GeneratedForPo = String.Empty;
                this.WoExtDesc1 = String.Empty;
                this.WoExtDesc2 = String.Empty;
                this.WoExtDesc3 = String.Empty;
                this.WoExtDesc4 = String.Empty;
                this.WoExtDesc5 = String.Empty;
                // The extension dates are set as text and converted into SmartDate. The extension
                // values below convert into decimal through SetPropertyConvert.
                this.WoExtDate1 = String.Empty;
                this.WoExtDate2 = String.Empty;
                this.WoExtDate3 = String.Empty;
                this.WoExtDate4 = String.Empty;
                this.WoExtDate5 = String.Empty;
                this.WoExtVal1 = String.Empty;
                this.WoExtVal2 = String.Empty;
                this.WoExtVal3 = String.Empty;
                this.WoExtVal4 = String.Empty;
                this.WoExtVal5 = String.Empty;
                this.WoNotes = String.Empty;
                this.ReportedBy = String.Empty;
                this.ReportedDate = String.Empty;
                this.ReportedTime = String.Empty;
            }
            // This runs after the bypass block has ended, so every rule is evaluated once against
            // the final starting values rather than once per assignment.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Loads a <see cref="WO"/> object from the database.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB is set before the connection opens because ExecuteFetch reads this.DTB, not
            // criteria.DB, when it builds the table name.
            this.DTB = criteria.DB;
            // The connection is used only for this fetch. The using block disposes it even if
            // reading fails.
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Executes the business logic for fetching a <see cref="WO"/> object from the database.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // A table name cannot be a SQL parameter, so the suffix is joined into the text.
                // Only the key is passed as a parameter.
                var S = "SELECT * FROM pbs_EAM_WO" + this.DTB + " WHERE WO_NUM = @WO_NUM";
                cm.SetDBCommand(CommandType.Text, S);
                // A null key is sent as an empty string, which matches only a row whose WO_NUM is
                // empty.
                cm.Parameters.AddWithValue("@WO_NUM", criteria.WoNum ?? string.Empty);
                // CSLA's SafeDataReader returns type defaults for database NULLs: an empty string,
                // 0 or DateTime.MinValue. FetchObject can therefore call TrimEnd and the
                // converters without null checks.
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first matching row is read. With no row, FetchObject is skipped and
                    // the object keeps the values it had before.
                    if (dr.Read())
                    {
                        this.FetchObject(dr);
                    }
                }
            }
        }

        /// <summary>
        /// Transfers data from the database row into its property field
        /// </summary>
        /// <param name="dr">The database row</param>
        private void FetchObject(SafeDataReader dr)
        {
            // LoadProperty inside BypassPropertyChecks sets the backing fields without running
            // rules or marking the object dirty, so a freshly fetched order is not dirty.
            using (BypassPropertyChecks)
            {
                // Every string column is trimmed at the end, so a padded value such as 'WO1   '
                // loads as 'WO1'. Equality checks and the '?' test in TakeNextReferenceAsync then
                // see the bare text.
                LoadProperty(WoNumProperty, dr.GetString("WO_NUM").TrimEnd());
                LoadProperty(TaskNumProperty, dr.GetString("TASK_NUM").TrimEnd());
                // WO_SEQUENCE is read as an int and wrapped in SmartInt32. The public WoSequence
                // getter converts it back to int.
                LoadPropertyConvert<SmartInt32, int>(WoSequenceProperty, dr.GetInt32("WO_SEQUENCE"));
                LoadProperty(HasFolowupProperty, dr.GetString("HAS_FOLOWUP").TrimEnd());
                LoadProperty(FollowupFromWoProperty, dr.GetString("FOLLOWUP_FROM_WO").TrimEnd());
                LoadProperty(ParentWoProperty, dr.GetString("PARENT_WO").TrimEnd());
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                // The status, fail, target, PM due, measure, extension and reported dates are int
                // columns converted into SmartDate. STATUS_TIME and REPORTED_TIME convert from int
                // into SmartTime.
                LoadPropertyConvert<SmartDate, int>(StatusDateProperty, dr.GetInt32("STATUS_DATE"));
                LoadPropertyConvert<SmartTime, int>(StatusTimeProperty, dr.GetInt32("STATUS_TIME"));
                LoadProperty(WorkTypeProperty, dr.GetString("WORK_TYPE").TrimEnd());
                LoadProperty(LeadCraftProperty, dr.GetString("LEAD_CRAFT").TrimEnd());
                LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
                LoadProperty(EquNoProperty, dr.GetString("EQU_NO").TrimEnd());
                LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
                LoadProperty(JobPlanNoProperty, dr.GetString("JOB_PLAN_NO").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(FailDateProperty, dr.GetInt32("FAIL_DATE"));
                // UPDATED, ACT_START, ACT_FINISH, SCHED_START and SCHED_FINISH are DateTime
                // columns. They are converted from DateTime rather than from int.
                LoadPropertyConvert<SmartDate, DateTime>(UpdatedProperty, dr.GetDateTime("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                // EST_DURATION is a decimal that becomes a SmartDuration. The other hour, cost,
                // rate and measurement columns go from decimal into SmartFloat.
                LoadPropertyConvert<SmartDuration, decimal>(EstDurationProperty, dr.GetDecimal("EST_DURATION"));
                LoadPropertyConvert<SmartFloat, decimal>(EstLabHrsProperty, dr.GetDecimal("EST_LAB_HRS"));
                LoadPropertyConvert<SmartFloat, decimal>(EstMatCostProperty, dr.GetDecimal("EST_MAT_COST"));
                LoadPropertyConvert<SmartFloat, decimal>(EstLabCostProperty, dr.GetDecimal("EST_LAB_COST"));
                LoadPropertyConvert<SmartFloat, decimal>(EstToolCostProperty, dr.GetDecimal("EST_TOOL_COST"));
                LoadProperty(PmNumProperty, dr.GetString("PM_NUM").TrimEnd());
                LoadPropertyConvert<SmartFloat, decimal>(ActLabHrsProperty, dr.GetDecimal("ACT_LAB_HRS"));
                LoadPropertyConvert<SmartFloat, decimal>(ActMatCostProperty, dr.GetDecimal("ACT_MAT_COST"));
                LoadPropertyConvert<SmartFloat, decimal>(ActToolCostProperty, dr.GetDecimal("ACT_TOOL_COST"));
                LoadProperty(HasChildrenProperty, dr.GetString("HAS_CHILDREN").TrimEnd());
                LoadPropertyConvert<SmartFloat, decimal>(OutLabCostProperty, dr.GetDecimal("OUT_LAB_COST"));
                LoadPropertyConvert<SmartFloat, decimal>(OutMatCostProperty, dr.GetDecimal("OUT_MAT_COST"));
                LoadPropertyConvert<SmartFloat, decimal>(OutToolCostProperty, dr.GetDecimal("OUT_TOOL_COST"));
                LoadProperty(HistoryFlagProperty, dr.GetString("HISTORY_FLAG").TrimEnd());
                LoadProperty(CtrNoProperty, dr.GetString("CTR_NO").TrimEnd());
                LoadProperty(ConvCodeProperty, dr.GetString("CONV_CODE").TrimEnd());
                LoadPropertyConvert<SmartFloat, decimal>(ConvRateProperty, dr.GetDecimal("CONV_RATE"));
                LoadProperty(VendorProperty, dr.GetString("VENDOR").TrimEnd());
                // WO_PRIORITY is loaded into its plain int backing field without any conversion.
                LoadProperty(WoPriorityProperty, dr.GetInt32("WO_PRIORITY"));
                LoadPropertyConvert<SmartDate, int>(TargComplDateProperty, dr.GetInt32("TARG_COMPL_DATE"));
                LoadPropertyConvert<SmartDate, int>(TargStartDateProperty, dr.GetInt32("TARG_START_DATE"));
                LoadPropertyConvert<SmartDate, DateTime>(ActStartProperty, dr.GetDateTime("ACT_START"));
                LoadPropertyConvert<SmartDate, DateTime>(ActFinishProperty, dr.GetDateTime("ACT_FINISH"));
                LoadPropertyConvert<SmartDate, DateTime>(SchedStartProperty, dr.GetDateTime("SCHED_START"));
                LoadPropertyConvert<SmartDate, DateTime>(SchedFinishProperty, dr.GetDateTime("SCHED_FINISH"));
                LoadProperty(CrewIdProperty, dr.GetString("CREW_ID").TrimEnd());
                LoadProperty(SupervisorProperty, dr.GetString("SUPERVISOR").TrimEnd());
                LoadProperty(InspectorProperty, dr.GetString("INSPECTOR").TrimEnd());
                LoadProperty(NcWo0Property, dr.GetString("NC_WO0").TrimEnd());
                LoadProperty(NcWo1Property, dr.GetString("NC_WO1").TrimEnd());
                LoadProperty(NcWo2Property, dr.GetString("NC_WO2").TrimEnd());
                LoadProperty(NcWo3Property, dr.GetString("NC_WO3").TrimEnd());
                LoadProperty(NcWo4Property, dr.GetString("NC_WO4").TrimEnd());
                LoadProperty(NcWo5Property, dr.GetString("NC_WO5").TrimEnd());
                LoadProperty(NcWo6Property, dr.GetString("NC_WO6").TrimEnd());
                LoadProperty(NcWo7Property, dr.GetString("NC_WO7").TrimEnd());
                LoadProperty(NcWo8Property, dr.GetString("NC_WO8").TrimEnd());
                LoadProperty(NcWo9Property, dr.GetString("NC_WO9").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(PmDuedateProperty, dr.GetInt32("PM_DUEDATE"));
                LoadPropertyConvert<SmartDate, int>(PmExtDuedateProperty, dr.GetInt32("PM_EXT_DUEDATE"));
                LoadPropertyConvert<SmartDate, int>(PmNextDuedateProperty, dr.GetInt32("PM_NEXT_DUEDATE"));
                LoadPropertyConvert<SmartFloat, decimal>(MeasurementValueProperty, dr.GetDecimal("MEASUREMENT_VALUE"));
                LoadPropertyConvert<SmartDate, int>(MeasureDateProperty, dr.GetInt32("MEASURE_DATE"));
                LoadProperty(ObservationProperty, dr.GetString("OBSERVATION").TrimEnd());
                LoadProperty(PointNumProperty, dr.GetString("POINT_NUM").TrimEnd());
                LoadProperty(GeneratedForPoProperty, dr.GetString("GENERATED_FOR_PO").TrimEnd());
                LoadProperty(WoExtDesc1Property, dr.GetString("WO_EXT_DESC1").TrimEnd());
                LoadProperty(WoExtDesc2Property, dr.GetString("WO_EXT_DESC2").TrimEnd());
                LoadProperty(WoExtDesc3Property, dr.GetString("WO_EXT_DESC3").TrimEnd());
                LoadProperty(WoExtDesc4Property, dr.GetString("WO_EXT_DESC4").TrimEnd());
                LoadProperty(WoExtDesc5Property, dr.GetString("WO_EXT_DESC5").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(WoExtDate1Property, dr.GetInt32("WO_EXT_DATE1"));
                LoadPropertyConvert<SmartDate, int>(WoExtDate2Property, dr.GetInt32("WO_EXT_DATE2"));
                LoadPropertyConvert<SmartDate, int>(WoExtDate3Property, dr.GetInt32("WO_EXT_DATE3"));
                LoadPropertyConvert<SmartDate, int>(WoExtDate4Property, dr.GetInt32("WO_EXT_DATE4"));
                LoadPropertyConvert<SmartDate, int>(WoExtDate5Property, dr.GetInt32("WO_EXT_DATE5"));
                // The WO_EXT_VAL columns load straight into decimal backing fields; the public
                // properties turn them into text when read.
                LoadProperty(WoExtVal1Property, dr.GetDecimal("WO_EXT_VAL1"));
                LoadProperty(WoExtVal2Property, dr.GetDecimal("WO_EXT_VAL2"));
                LoadProperty(WoExtVal3Property, dr.GetDecimal("WO_EXT_VAL3"));
                LoadProperty(WoExtVal4Property, dr.GetDecimal("WO_EXT_VAL4"));
                LoadProperty(WoExtVal5Property, dr.GetDecimal("WO_EXT_VAL5"));
                LoadProperty(WoNotesProperty, dr.GetString("WO_NOTES").TrimEnd());
                LoadProperty(ReportedByProperty, dr.GetString("REPORTED_BY").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(ReportedDateProperty, dr.GetInt32("REPORTED_DATE"));
                LoadPropertyConvert<SmartTime, int>(ReportedTimeProperty, dr.GetInt32("REPORTED_TIME"));
            }
        }

        /// <summary>
        /// Inserts a new <see cref="WO"/> object in the database.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // Each insert opens one connection and disposes it afterwards. DataPortal_Update also
            // comes through this method.
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                this.ExecuteInsert(cn);
            }
        }

        /// <summary>
        /// Inserts a new <see cref="WO"/> object in the database.
        /// </summary>
        /// <param name="cn"></param>
        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // One stored procedure, named from fixed text around DTB, serves both new and
                // existing rows, so a single parameter list covers insert and update.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_EAM_WO1" + this.DTB + "_InsertUpdate");
                this.AddInsertParameters(cm);
                // The affected-row count is not read. The write counts as done when no exception
                // comes out of ExecuteNonQuery.
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds one parameter per column, in the same order FetchObject reads them. The names must
        /// match the stored procedure's parameters exactly. Adding a column means changing
        /// FetchObject, this list, DataPortal_Create and the registrations together.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            // WO_NUM identifies the row the procedure writes.
            cm.Parameters.AddWithValue("@WO_NUM", ReadProperty(WoNumProperty)); //key Field
            cm.Parameters.AddWithValue("@TASK_NUM", ReadProperty(TaskNumProperty));
            // Smart-typed values are converted back to their column types, mirroring FetchObject.
            // SmartInt32, SmartDate and SmartTime become int, and SmartFloat and SmartDuration
            // become decimal.
            cm.Parameters.AddWithValue("@WO_SEQUENCE", ReadPropertyConvert<SmartInt32, int>(WoSequenceProperty));
            cm.Parameters.AddWithValue("@HAS_FOLOWUP", ReadProperty(HasFolowupProperty));
            cm.Parameters.AddWithValue("@FOLLOWUP_FROM_WO", ReadProperty(FollowupFromWoProperty));
            cm.Parameters.AddWithValue("@PARENT_WO", ReadProperty(ParentWoProperty));
            cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
            cm.Parameters.AddWithValue("@STATUS_DATE", ReadPropertyConvert<SmartDate, int>(StatusDateProperty));
            cm.Parameters.AddWithValue("@STATUS_TIME", ReadPropertyConvert<SmartTime, int>(StatusTimeProperty));
            cm.Parameters.AddWithValue("@WORK_TYPE", ReadProperty(WorkTypeProperty));
            cm.Parameters.AddWithValue("@LEAD_CRAFT", ReadProperty(LeadCraftProperty));
            cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@EQU_NO", ReadProperty(EquNoProperty));
            cm.Parameters.AddWithValue("@LOCATION", ReadProperty(LocationProperty));
            cm.Parameters.AddWithValue("@JOB_PLAN_NO", ReadProperty(JobPlanNoProperty));
            cm.Parameters.AddWithValue("@FAIL_DATE", ReadPropertyConvert<SmartDate, int>(FailDateProperty));
            // UPDATED is always today's date at midnight, from DateTime.Today. UPDATED_BY is the
            // current user's code. The Updated and UpdatedBy property values are not sent.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today);
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
            cm.Parameters.AddWithValue("@EST_DURATION", ReadPropertyConvert<SmartDuration, decimal>(EstDurationProperty));
            cm.Parameters.AddWithValue("@EST_LAB_HRS", ReadPropertyConvert<SmartFloat, decimal>(EstLabHrsProperty));
            cm.Parameters.AddWithValue("@EST_MAT_COST", ReadPropertyConvert<SmartFloat, decimal>(EstMatCostProperty));
            cm.Parameters.AddWithValue("@EST_LAB_COST", ReadPropertyConvert<SmartFloat, decimal>(EstLabCostProperty));
            cm.Parameters.AddWithValue("@EST_TOOL_COST", ReadPropertyConvert<SmartFloat, decimal>(EstToolCostProperty));
            cm.Parameters.AddWithValue("@PM_NUM", ReadProperty(PmNumProperty));
            cm.Parameters.AddWithValue("@ACT_LAB_HRS", ReadPropertyConvert<SmartFloat, decimal>(ActLabHrsProperty));
            cm.Parameters.AddWithValue("@ACT_MAT_COST", ReadPropertyConvert<SmartFloat, decimal>(ActMatCostProperty));
            cm.Parameters.AddWithValue("@ACT_TOOL_COST", ReadPropertyConvert<SmartFloat, decimal>(ActToolCostProperty));
            cm.Parameters.AddWithValue("@HAS_CHILDREN", ReadProperty(HasChildrenProperty));
            cm.Parameters.AddWithValue("@OUT_LAB_COST", ReadPropertyConvert<SmartFloat, decimal>(OutLabCostProperty));
            cm.Parameters.AddWithValue("@OUT_MAT_COST", ReadPropertyConvert<SmartFloat, decimal>(OutMatCostProperty));
            cm.Parameters.AddWithValue("@OUT_TOOL_COST", ReadPropertyConvert<SmartFloat, decimal>(OutToolCostProperty));
            cm.Parameters.AddWithValue("@HISTORY_FLAG", ReadProperty(HistoryFlagProperty));
            cm.Parameters.AddWithValue("@CTR_NO", ReadProperty(CtrNoProperty));
            cm.Parameters.AddWithValue("@CONV_CODE", ReadProperty(ConvCodeProperty));
            cm.Parameters.AddWithValue("@CONV_RATE", ReadPropertyConvert<SmartFloat, decimal>(ConvRateProperty));
            cm.Parameters.AddWithValue("@VENDOR", ReadProperty(VendorProperty));
            // WoPriority goes out as its raw int backing value.
            cm.Parameters.AddWithValue("@WO_PRIORITY", ReadProperty(WoPriorityProperty));
            cm.Parameters.AddWithValue("@TARG_COMPL_DATE", ReadPropertyConvert<SmartDate, int>(TargComplDateProperty));
            cm.Parameters.AddWithValue("@TARG_START_DATE", ReadPropertyConvert<SmartDate, int>(TargStartDateProperty));
            // The four timestamp columns use the SmartDate's DBValueNullableDate instead of an int
            // conversion. These are the same columns that FetchObject reads with GetDateTime.
            cm.Parameters.AddWithValue("@ACT_START", ReadProperty(ActStartProperty).DBValueNullableDate);
            cm.Parameters.AddWithValue("@ACT_FINISH", ReadProperty(ActFinishProperty).DBValueNullableDate);
            cm.Parameters.AddWithValue("@SCHED_START", ReadProperty(SchedStartProperty).DBValueNullableDate);
            cm.Parameters.AddWithValue("@SCHED_FINISH", ReadProperty(SchedFinishProperty).DBValueNullableDate);
            cm.Parameters.AddWithValue("@CREW_ID", ReadProperty(CrewIdProperty));
            cm.Parameters.AddWithValue("@SUPERVISOR", ReadProperty(SupervisorProperty));
            cm.Parameters.AddWithValue("@INSPECTOR", ReadProperty(InspectorProperty));
            cm.Parameters.AddWithValue("@NC_WO0", ReadProperty(NcWo0Property));
            cm.Parameters.AddWithValue("@NC_WO1", ReadProperty(NcWo1Property));
            cm.Parameters.AddWithValue("@NC_WO2", ReadProperty(NcWo2Property));
            cm.Parameters.AddWithValue("@NC_WO3", ReadProperty(NcWo3Property));
            cm.Parameters.AddWithValue("@NC_WO4", ReadProperty(NcWo4Property));
            cm.Parameters.AddWithValue("@NC_WO5", ReadProperty(NcWo5Property));
            cm.Parameters.AddWithValue("@NC_WO6", ReadProperty(NcWo6Property));
            cm.Parameters.AddWithValue("@NC_WO7", ReadProperty(NcWo7Property));
            cm.Parameters.AddWithValue("@NC_WO8", ReadProperty(NcWo8Property));
            cm.Parameters.AddWithValue("@NC_WO9", ReadProperty(NcWo9Property));
            cm.Parameters.AddWithValue("@PM_DUEDATE", ReadPropertyConvert<SmartDate, int>(PmDuedateProperty));
            cm.Parameters.AddWithValue("@PM_EXT_DUEDATE", ReadPropertyConvert<SmartDate, int>(PmExtDuedateProperty));
            cm.Parameters.AddWithValue("@PM_NEXT_DUEDATE", ReadPropertyConvert<SmartDate, int>(PmNextDuedateProperty));
            cm.Parameters.AddWithValue("@MEASUREMENT_VALUE", ReadPropertyConvert<SmartFloat, decimal>(MeasurementValueProperty));
            cm.Parameters.AddWithValue("@MEASURE_DATE", ReadPropertyConvert<SmartDate, int>(MeasureDateProperty));
            cm.Parameters.AddWithValue("@OBSERVATION", ReadProperty(ObservationProperty));
            cm.Parameters.AddWithValue("@POINT_NUM", ReadProperty(PointNumProperty));
            cm.Parameters.AddWithValue("@GENERATED_FOR_PO", ReadProperty(GeneratedForPoProperty));
            cm.Parameters.AddWithValue("@WO_EXT_DESC1", ReadProperty(WoExtDesc1Property));
            cm.Parameters.AddWithValue("@WO_EXT_DESC2", ReadProperty(WoExtDesc2Property));
            cm.Parameters.AddWithValue("@WO_EXT_DESC3", ReadProperty(WoExtDesc3Property));
            cm.Parameters.AddWithValue("@WO_EXT_DESC4", ReadProperty(WoExtDesc4Property));
            cm.Parameters.AddWithValue("@WO_EXT_DESC5", ReadProperty(WoExtDesc5Property));
            cm.Parameters.AddWithValue("@WO_EXT_DATE1", ReadPropertyConvert<SmartDate, int>(WoExtDate1Property));
            cm.Parameters.AddWithValue("@WO_EXT_DATE2", ReadPropertyConvert<SmartDate, int>(WoExtDate2Property));
            cm.Parameters.AddWithValue("@WO_EXT_DATE3", ReadPropertyConvert<SmartDate, int>(WoExtDate3Property));
            cm.Parameters.AddWithValue("@WO_EXT_DATE4", ReadPropertyConvert<SmartDate, int>(WoExtDate4Property));
            cm.Parameters.AddWithValue("@WO_EXT_DATE5", ReadPropertyConvert<SmartDate, int>(WoExtDate5Property));
            // The extension values are passed as decimals without conversion.
            cm.Parameters.AddWithValue("@WO_EXT_VAL1", ReadProperty(WoExtVal1Property));
            cm.Parameters.AddWithValue("@WO_EXT_VAL2", ReadProperty(WoExtVal2Property));
            cm.Parameters.AddWithValue("@WO_EXT_VAL3", ReadProperty(WoExtVal3Property));
            cm.Parameters.AddWithValue("@WO_EXT_VAL4", ReadProperty(WoExtVal4Property));
            cm.Parameters.AddWithValue("@WO_EXT_VAL5", ReadProperty(WoExtVal5Property));
            cm.Parameters.AddWithValue("@WO_NOTES", ReadProperty(WoNotesProperty));
            cm.Parameters.AddWithValue("@REPORTED_BY", ReadProperty(ReportedByProperty));
            cm.Parameters.AddWithValue("@REPORTED_DATE", ReadPropertyConvert<SmartDate, int>(ReportedDateProperty));
            cm.Parameters.AddWithValue("@REPORTED_TIME", ReadPropertyConvert<SmartTime, int>(ReportedTimeProperty));
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="WO"/> object.
        /// </summary>
        protected override void DataPortal_Update()
        { // Same as InsertUpdate
            // Update reuses the insert path because the one stored procedure covers both cases.
            // Any change to AddInsertParameters therefore also changes what an update sends.
            DataPortal_Insert();
        }

        /// <summary>
        /// Reached through DeleteWOAsync. It works only from the criteria, so the suffix comes from
        /// criteria.DB and no object has to be fetched first.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    // All six DELETE statements go into one command text, separated by semicolons
                    // and line breaks, and each is filtered by the same @WO_NUM. The header table
                    // comes first, then the WPL, WPM, WPT, WAT and WAL tables under the same
                    // suffix.
                    cm.CommandText = @"DELETE FROM pbs_EAM_WO" + criteria.DB + @" WHERE WO_NUM = @WO_NUM; " + Environment.NewLine;
                    cm.CommandText += @"DELETE FROM pbs_EAM_WPL" + criteria.DB + @" WHERE WO_NUM= @WO_NUM; " + Environment.NewLine;
                    cm.CommandText += @"DELETE FROM pbs_EAM_WPM" + criteria.DB + @" WHERE WO_NUM= @WO_NUM; " + Environment.NewLine;
                    cm.CommandText += @"DELETE FROM pbs_EAM_WPT" + criteria.DB + @" WHERE WO_NUM= @WO_NUM; " + Environment.NewLine;
                    cm.CommandText += @"DELETE FROM pbs_EAM_WAT" + criteria.DB + @" WHERE WO_NUM= @WO_NUM; " + Environment.NewLine;
                    cm.CommandText += @"DELETE FROM pbs_EAM_WAL" + criteria.DB + @" WHERE WO_NUM= @WO_NUM; " + Environment.NewLine;
                    // A null key becomes an empty string, so in that case only rows with an empty
                    // WO_NUM are matched.
                    cm.Parameters.AddWithValue("@WO_NUM", criteria.WoNum ?? string.Empty);

                    // The whole batch of statements runs in this one ExecuteNonQuery call.
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion


        #region ISupportAutoReference

        /// <summary>
        /// Explicit interface member, called by SaveBOAsync before the duplicate check.
        /// </summary>
        async Task ISupportAutoReference.TakeNextReferenceAsync()
        {
            // Does nothing for an object that is already saved or has no work type, so an existing
            // order keeps its number.
            if (this.IsNew && !string.IsNullOrEmpty(this.WorkType))
            {
                // Looks up the work type's settings. SeqNumbering names the sequence to draw from,
                // and an empty SeqNumbering leaves WoNum as the user typed it.
                var info = WOTInfoList.GetWOTInfo(this.WorkType, true);
                if (!string.IsNullOrEmpty(info.SeqNumbering))
                {
                    // Only an empty key or one starting with '?' is replaced. With WoNum '?', the
                    // next number from SEQ.TakeNumberAsync becomes the key; a typed key such as
                    // 'A100' is kept.
                    if (this.WoNum == "" || this.WoNum.StartsWith("?"))
                        this.WoNum = await SEQ.TakeNumberAsync(info.SeqNumbering);
                }
            }
        }

        #endregion

        #region IRequireDataType

        /// <summary>
        /// Finds which subform a work type opens. If pType is already a known work type, its
        /// subform is returned at once, with pType passed to Nz as the alternative.
        /// </summary>
        async Task<string> IRequireDataType.AskForDataTypeAsync(string pType)
        {
            var dti = WOTInfoList.GetWOTInfo(pType, false);
            if (dti != null)
                return dti.GetSubForm().Nz(pType);

            // Otherwise all work types are loaded without filters, and the next step depends on
            // how many there are.
            var DT = await WOTInfoList.GetInfoListAsync(null);
            string SelectDT = string.Empty;
            // With none defined, the user is shown a message and SelectDT stays empty, so pType is
            // returned unchanged.
            if (DT.Count() == 0)
            {
                await ConfirmService.ConfirmAsync(Voca.Translate("Please define at least one workorder type with function JALRATO.BO.EAM.WOT"));
            }
            else if (DT.Count() == 1)
            {
                // With exactly one, its text form is taken without asking; the loop only reads the
                // first element.
                foreach (object d in DT)
                {
                    SelectDT = d.ToString();
                    break;
                }
            }
            else
            {
                // With two or more, the user picks one in a value selector. An empty result falls
                // back to pType.
                SelectDT = await ValueSelector.SelectAsync(DT, ResStrConst.SelectItemText("Event Type"));
            }
            // A chosen type is looked up again to get its subform, with the type name passed to Nz
            // as the alternative.
            return (!string.IsNullOrEmpty(SelectDT)) ? WOTInfoList.GetWOTInfo(SelectDT, false).GetSubForm().Nz(SelectDT) : pType;
        }

        /// <summary>
        /// Tells callers that WorkType is the property whose value selects the data type and the
        /// subform.
        /// </summary>
        string IRequireDataType.DataTypeFieldName()
        {
            return "WorkType";
        }

        /// <summary>
        /// Looks up this order's own work type and returns its subform, with WorkType passed to Nz
        /// as the alternative.
        /// </summary>
        string IRequireDataType.GetSubform()
        {
            return WOTInfoList.GetWOTInfo(this.WorkType, true).GetSubForm().Nz(this.WorkType);
        }


        #endregion

        #region ISupportQueryInfoList

        /// <summary>
        /// Passes the caller's filters unchanged to WOInfoList, so a query made through the
        /// interface gives the same list as the static query.
        /// </summary>
        async Task<IEnumerable> ISupportQueryInfoList.GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return await WOInfoList.GetInfoListAsync(pFilters);
        }

        #endregion

        #region Registered Properties

        /// <summary>
        /// Each RegisterProperty call creates the static metadata CSLA uses to store and track a
        /// field; the lambda ties it to the public property by name. The backing type may differ
        /// from the public type, as with the SmartDate fields shown as strings.
        /// </summary>
        public static readonly PropertyInfo<string> WoNumProperty = RegisterProperty<string>(c => c.WoNum);
        public static readonly PropertyInfo<string> TaskNumProperty = RegisterProperty<string>(c => c.TaskNum);
        /// <summary>
        /// The int WoSequence has a SmartInt32 backing field, so reads and writes go through the
        /// convert helpers.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> WoSequenceProperty = RegisterProperty<SmartInt32>(c => c.WoSequence);
        public static readonly PropertyInfo<string> HasFolowupProperty = RegisterProperty<string>(c => c.HasFolowup);
        public static readonly PropertyInfo<string> FollowupFromWoProperty = RegisterProperty<string>(c => c.FollowupFromWo);
        public static readonly PropertyInfo<string> ParentWoProperty = RegisterProperty<string>(c => c.ParentWo);
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public static readonly PropertyInfo<SmartDate> StatusDateProperty = RegisterProperty<SmartDate>(c => c.StatusDate);
        public static readonly PropertyInfo<SmartTime> StatusTimeProperty = RegisterProperty<SmartTime>(c => c.StatusTime);
        public static readonly PropertyInfo<string> WorkTypeProperty = RegisterProperty<string>(c => c.WorkType);
        public static readonly PropertyInfo<string> LeadCraftProperty = RegisterProperty<string>(c => c.LeadCraft);
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        public static readonly PropertyInfo<string> EquNoProperty = RegisterProperty<string>(c => c.EquNo);
        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
        public static readonly PropertyInfo<string> JobPlanNoProperty = RegisterProperty<string>(c => c.JobPlanNo);
        public static readonly PropertyInfo<SmartDate> FailDateProperty = RegisterProperty<SmartDate>(c => c.FailDate);
        /// <summary>
        /// Updated is the only registration in this list that passes a friendly name and a default
        /// value: an empty string and a new SmartDate.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public static readonly PropertyInfo<SmartDuration> EstDurationProperty = RegisterProperty<SmartDuration>(c => c.EstDuration);
        public static readonly PropertyInfo<SmartFloat> EstLabHrsProperty = RegisterProperty<SmartFloat>(c => c.EstLabHrs);
        public static readonly PropertyInfo<SmartFloat> EstMatCostProperty = RegisterProperty<SmartFloat>(c => c.EstMatCost);
        public static readonly PropertyInfo<bool> IsMatAvailableProperty = RegisterProperty<bool>(c => c.IsMatAvailable);
        public static readonly PropertyInfo<SmartFloat> EstLabCostProperty = RegisterProperty<SmartFloat>(c => c.EstLabCost);
        public static readonly PropertyInfo<SmartFloat> EstToolCostProperty = RegisterProperty<SmartFloat>(c => c.EstToolCost);
        public static readonly PropertyInfo<string> PmNumProperty = RegisterProperty<string>(c => c.PmNum);
        public static readonly PropertyInfo<SmartFloat> ActLabHrsProperty = RegisterProperty<SmartFloat>(c => c.ActLabHrs);
        public static readonly PropertyInfo<SmartFloat> ActMatCostProperty = RegisterProperty<SmartFloat>(c => c.ActMatCost);
        public static readonly PropertyInfo<SmartFloat> ActToolCostProperty = RegisterProperty<SmartFloat>(c => c.ActToolCost);
        public static readonly PropertyInfo<string> HasChildrenProperty = RegisterProperty<string>(c => c.HasChildren);
        public static readonly PropertyInfo<SmartFloat> OutLabCostProperty = RegisterProperty<SmartFloat>(c => c.OutLabCost);
        public static readonly PropertyInfo<SmartFloat> OutMatCostProperty = RegisterProperty<SmartFloat>(c => c.OutMatCost);
        public static readonly PropertyInfo<SmartFloat> OutToolCostProperty = RegisterProperty<SmartFloat>(c => c.OutToolCost);
        public static readonly PropertyInfo<string> HistoryFlagProperty = RegisterProperty<string>(c => c.HistoryFlag);
        public static readonly PropertyInfo<string> CtrNoProperty = RegisterProperty<string>(c => c.CtrNo);
        public static readonly PropertyInfo<string> ConvCodeProperty = RegisterProperty<string>(c => c.ConvCode);
        public static readonly PropertyInfo<SmartFloat> ConvRateProperty = RegisterProperty<SmartFloat>(c => c.ConvRate);
        public static readonly PropertyInfo<string> VendorProperty = RegisterProperty<string>(c => c.Vendor);
        /// <summary>
        /// WoPriority is registered as int although its public property is a string; the property
        /// converts in both directions.
        /// </summary>
        public static readonly PropertyInfo<int> WoPriorityProperty = RegisterProperty<int>(c => c.WoPriority);
        public static readonly PropertyInfo<SmartDate> TargComplDateProperty = RegisterProperty<SmartDate>(c => c.TargComplDate);
        public static readonly PropertyInfo<SmartDate> TargStartDateProperty = RegisterProperty<SmartDate>(c => c.TargStartDate);
        public static readonly PropertyInfo<SmartDate> ActStartProperty = RegisterProperty<SmartDate>(c => c.ActStart);
        public static readonly PropertyInfo<SmartDate> ActFinishProperty = RegisterProperty<SmartDate>(c => c.ActFinish);
        public static readonly PropertyInfo<SmartDate> SchedStartProperty = RegisterProperty<SmartDate>(c => c.SchedStart);
        public static readonly PropertyInfo<SmartDate> SchedFinishProperty = RegisterProperty<SmartDate>(c => c.SchedFinish);
        public static readonly PropertyInfo<string> CrewIdProperty = RegisterProperty<string>(c => c.CrewId);
        public static readonly PropertyInfo<string> SupervisorProperty = RegisterProperty<string>(c => c.Supervisor);
        public static readonly PropertyInfo<string> InspectorProperty = RegisterProperty<string>(c => c.Inspector);
        public static readonly PropertyInfo<string> NcWo0Property = RegisterProperty<string>(c => c.NcWo0);
        public static readonly PropertyInfo<string> NcWo1Property = RegisterProperty<string>(c => c.NcWo1);
        public static readonly PropertyInfo<string> NcWo2Property = RegisterProperty<string>(c => c.NcWo2);
        public static readonly PropertyInfo<string> NcWo3Property = RegisterProperty<string>(c => c.NcWo3);
        public static readonly PropertyInfo<string> NcWo4Property = RegisterProperty<string>(c => c.NcWo4);
        public static readonly PropertyInfo<string> NcWo5Property = RegisterProperty<string>(c => c.NcWo5);
        public static readonly PropertyInfo<string> NcWo6Property = RegisterProperty<string>(c => c.NcWo6);
        public static readonly PropertyInfo<string> NcWo7Property = RegisterProperty<string>(c => c.NcWo7);
        public static readonly PropertyInfo<string> NcWo8Property = RegisterProperty<string>(c => c.NcWo8);
        public static readonly PropertyInfo<string> NcWo9Property = RegisterProperty<string>(c => c.NcWo9);
        public static readonly PropertyInfo<SmartDate> PmDuedateProperty = RegisterProperty<SmartDate>(c => c.PmDuedate);
        public static readonly PropertyInfo<SmartDate> PmExtDuedateProperty = RegisterProperty<SmartDate>(c => c.PmExtDuedate);
        public static readonly PropertyInfo<SmartDate> PmNextDuedateProperty = RegisterProperty<SmartDate>(c => c.PmNextDuedate);
        public static readonly PropertyInfo<SmartFloat> MeasurementValueProperty = RegisterProperty<SmartFloat>(c => c.MeasurementValue);
        public static readonly PropertyInfo<SmartDate> MeasureDateProperty = RegisterProperty<SmartDate>(c => c.MeasureDate);
        public static readonly PropertyInfo<string> ObservationProperty = RegisterProperty<string>(c => c.Observation);
        public static readonly PropertyInfo<string> PointNumProperty = RegisterProperty<string>(c => c.PointNum);
        public static readonly PropertyInfo<string> GeneratedForPoProperty = RegisterProperty<string>(c => c.GeneratedForPo);
        public static readonly PropertyInfo<string> WoExtDesc1Property = RegisterProperty<string>(c => c.WoExtDesc1);
        public static readonly PropertyInfo<string> WoExtDesc2Property = RegisterProperty<string>(c => c.WoExtDesc2);
        public static readonly PropertyInfo<string> WoExtDesc3Property = RegisterProperty<string>(c => c.WoExtDesc3);
        public static readonly PropertyInfo<string> WoExtDesc4Property = RegisterProperty<string>(c => c.WoExtDesc4);
        public static readonly PropertyInfo<string> WoExtDesc5Property = RegisterProperty<string>(c => c.WoExtDesc5);
        public static readonly PropertyInfo<SmartDate> WoExtDate1Property = RegisterProperty<SmartDate>(c => c.WoExtDate1);
        public static readonly PropertyInfo<SmartDate> WoExtDate2Property = RegisterProperty<SmartDate>(c => c.WoExtDate2);
        public static readonly PropertyInfo<SmartDate> WoExtDate3Property = RegisterProperty<SmartDate>(c => c.WoExtDate3);
        public static readonly PropertyInfo<SmartDate> WoExtDate4Property = RegisterProperty<SmartDate>(c => c.WoExtDate4);
        public static readonly PropertyInfo<SmartDate> WoExtDate5Property = RegisterProperty<SmartDate>(c => c.WoExtDate5);
        /// <summary>
        /// Decimal backing for the five extension values, which are shown as strings.
        /// </summary>
        public static readonly PropertyInfo<decimal> WoExtVal1Property = RegisterProperty<decimal>(c => c.WoExtVal1);
        public static readonly PropertyInfo<decimal> WoExtVal2Property = RegisterProperty<decimal>(c => c.WoExtVal2);
        public static readonly PropertyInfo<decimal> WoExtVal3Property = RegisterProperty<decimal>(c => c.WoExtVal3);
        public static readonly PropertyInfo<decimal> WoExtVal4Property = RegisterProperty<decimal>(c => c.WoExtVal4);
        public static readonly PropertyInfo<decimal> WoExtVal5Property = RegisterProperty<decimal>(c => c.WoExtVal5);
        public static readonly PropertyInfo<string> WoNotesProperty = RegisterProperty<string>(c => c.WoNotes);
        public static readonly PropertyInfo<string> ReportedByProperty = RegisterProperty<string>(c => c.ReportedBy);
        public static readonly PropertyInfo<SmartDate> ReportedDateProperty = RegisterProperty<SmartDate>(c => c.ReportedDate);
        public static readonly PropertyInfo<SmartTime> ReportedTimeProperty = RegisterProperty<SmartTime>(c => c.ReportedTime);

        #endregion

        #region Criteria

        /// <summary>
        /// Criteria carries the lookup key through the data portal. [Serializable] lets it cross
        /// the portal boundary, and the DB suffix the factories set comes from the CRB base.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// Registered on Criteria itself, separately from WO.WoNumProperty, because it belongs
            /// to a different CSLA type.
            /// </summary>
            public static readonly PropertyInfo<string> WoNumProperty = RegisterProperty<string>(c => c.WoNum);

            /// <summary>
            /// Uses ReadProperty and LoadProperty, so setting the key in an object initializer runs
            /// no rules and no authorization.
            /// </summary>
            public string WoNum { get => ReadProperty(WoNumProperty); set => LoadProperty(WoNumProperty, value); }

            /// <summary>
            /// The text form is the key with trailing spaces removed.
            /// </summary>
            public override string ToString() => this.WoNum.TrimEnd();
        }

        #endregion
    }
}
