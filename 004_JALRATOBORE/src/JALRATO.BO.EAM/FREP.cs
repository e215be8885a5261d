/*
 * Holds one failure report as an editable Csla business object stored as a row of a work-order
 * table, with its photos kept as linked documents. Factory methods hand a Criteria carrying the
 * entity code and report number to the data portal, which runs the create, fetch or delete method
 * below. SaveBOAsync takes a reference number for new reports, saves through one insert-or-update
 * stored procedure, then uploads photos that have no document id yet. Nearly every step reads two
 * values: DTB, which is appended to each table and procedure name, and ReportNo, which is both the
 * WO_NUM key and the tail of the WOR# reference that ties attachments to the report.
 */
using System;
using System.Data;
using System.Linq;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using Csla;
using Csla.Data;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.BO.DM;
using JALRATO.Database;
using JALRATO.Database.Sqlite;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using JALRATO.Helper.Transform;
using JALRATO.Helper.Extension;
using JALRATO.Services.UI;
using JALRATO.BO.PDA;
using JALRATO.CORE.Answers;
using JALRATO.UI;
using System.Data.Common;
using JALRATO.Services;
using System.ComponentModel;
using JALRATO.Services.Device;
using JALRATO.BO.RE;
using System.Reflection;
using JALRATO.Services.Storage;
using JALRATO.Query;
using System.IO;

#nullable enable

namespace JALRATO.BO.EAM
{
    /// <summary>
    /// Failure Report / Defekt Melden
    /// </summary>
    [Serializable]
    [DBAttribute(TableName="pbs_EAM_WOXXX")]
    [LanletecCommand(Desc = "Failure Report (EAM)")]
    public partial class FREP : EBO<FREP>, IEditable, IDocLink, ISupportAutoReference, IRequireDataType, ISupportQueryInfoList, ISupportDocumentDataSet, ISupportScripts, ISupportLocalStorage
    {
        #region const

        public const string APICommand = "pbs_bo_eam_frep";

        #endregion

        #region Properties

        /// <summary>
        /// Entity code of this record. Every table name, the stored procedure name and the DTB
        /// filter on document links are built by appending it, so it has to be set before any
        /// fetch, insert or delete runs. Reads go to EntityCode and writes go through SetEntity.
        /// </summary>
        private string DTB
        {
            get { return EntityCode; }
            set { SetEntity(value); }
        }


        /// <summary>
        /// Key of the report and value of the WO_NUM column. The private setter uses LoadProperty,
        /// so assigning it in create, in copy, or when a reference number is taken does not run
        /// rules and does not mark the object dirty.
        /// </summary>
        public static readonly PropertyInfo<string> ReportNoProperty = RegisterProperty<string>(c => c.ReportNo);
        [System.ComponentModel.DataObjectField(true, false)]
        [Rule(Required = true)]
        public string ReportNo
        {
            get { return GetProperty(ReportNoProperty); }
            private set { LoadProperty(ReportNoProperty, value); }
        }

        /// <summary>
        /// DataPortal_Create sets this to an empty string, and ExecuteFetch reads only the row
        /// whose TASK_NUM is empty, so a report is the row of its WO_NUM that carries no task
        /// number.
        /// </summary>
        public static readonly PropertyInfo<string> TaskNumProperty = RegisterProperty<string>(c => c.TaskNum, "");
        [CellInfo(GroupName = "System", Hidden = true)]
        private string TaskNum
        {
            get { return GetProperty(TaskNumProperty); }
            set { SetProperty(TaskNumProperty, value); }
        }

        /// <summary>
        /// Stored as a SmartInt32 but exposed as text: the getter returns its Text and the setter
        /// converts the incoming string. It maps to the WO_SEQUENCE column rather than a column of
        /// its own name.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> CheckItemNoProperty = RegisterProperty<SmartInt32>(c => c.CheckItemNo, "", new SmartInt32(0));
        [CellInfo(GroupName = "Source", Tips = "Original Source for the WorkOrder")]
        public string CheckItemNo
        {
            get { return GetProperty(CheckItemNoProperty).Text; }
            set { SetPropertyConvert(CheckItemNoProperty, value); }
        }

        /// <summary>
        /// It is only loaded from HAS_FOLOWUP and written back unchanged. The private setter uses
        /// LoadProperty, so code inside the class can set it without marking the object dirty, and
        /// outside code cannot set it at all.
        /// </summary>
        public static readonly PropertyInfo<string> HasFolowupProperty = RegisterProperty<string>(c => c.HasFolowup);
        public string HasFolowup
        {
            get { return GetProperty(HasFolowupProperty); }
            private set { LoadProperty(HasFolowupProperty, value); }
        }

        public static readonly PropertyInfo<string> FollowupFromProperty = RegisterProperty<string>(c => c.FollowupFrom);
        public string FollowupFrom
        {
            get { return GetProperty(FollowupFromProperty); }
            set { SetProperty(FollowupFromProperty, value); }
        }

        /// <summary>
        /// Like HasFolowup, it is load-only through a private LoadProperty setter. The value comes
        /// from the STATUS column and returns to it unchanged on save.
        /// </summary>
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        [CellInfo(GroupName = "Status")]
        public string Status
        {
            get { return GetProperty(StatusProperty); }
            private set { LoadProperty(StatusProperty, value); }
        }

        /// <summary>
        /// Required. WorkType also selects the numbering sequence in TakeNextReferenceAsync and the
        /// subform in IRequireDataType. SaveBOAsync uses it as the prefix of the offline fallback
        /// number.
        /// </summary>
        public static readonly PropertyInfo<string> WorkTypeProperty = RegisterProperty<string>(c => c.WorkType);
        [CellInfo("EWT", GroupName = "General", Tips = "Select a type of failure Reporting"),Rule(Required = true)]
        public string WorkType
        {
            get { return GetProperty(WorkTypeProperty); }
            set { SetProperty(WorkTypeProperty, value); }
        }

        public static readonly PropertyInfo<string?> DescriptnProperty = RegisterProperty<string?>(c => c.Descriptn);
        public string Descriptn
        {
            get { return GetProperty(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }

        public static readonly PropertyInfo<string> EquNoProperty = RegisterProperty<string>(c => c.EquNo);
        [CellInfo("EQU")]
        public string EquNo
        {
            get { return GetProperty(EquNoProperty); }
            set { SetProperty(EquNoProperty, value); }
        }

        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
        [CellInfo("pbs.BO.EAM.LOC")]
        public string Location
        {
            get { return GetProperty(LocationProperty); }
            set { SetProperty(LocationProperty, value); }
        }

        public static readonly PropertyInfo<string?> CaptionProperty = RegisterProperty<string?>(c => c.Caption, "");
        [CellInfo(GroupName = "UnitInfo",Tips = "Location Caption")]
        public string? Caption
        {
            get { return GetProperty(CaptionProperty); }
            set { SetProperty(CaptionProperty, value); }
        }

        /// <summary>
        /// This is the pattern for every SmartDate property here: the getter returns the date's
        /// Text and the setter converts a string. In the database the value lives in an integer
        /// column, FAIL_DATE, read with GetInt32.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> FailDateProperty = RegisterProperty<SmartDate>(c => c.FailDate, "", new SmartDate());
        [CellInfo("Calendar", GroupName = "Failure Report",Tips = "Date when failure is observed")]
        public string FailDate
        {
            get { return GetProperty(FailDateProperty).Text; }
            set { SetPropertyConvert(FailDateProperty, value); }
        }

        /// <summary>
        /// Loaded from the UPDATED datetime column, but AddInsertParameters ignores it and always
        /// sends DateTime.Today, so the stored value reflects the day of the last save.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert(UpdatedProperty, value); }
        }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        public static readonly PropertyInfo<string> CtrNoProperty = RegisterProperty<string>(c => c.CtrNo);
        [CellInfo("pbs.BO.RE.CTR")]
        public string CtrNo
        {
            get { return GetProperty(CtrNoProperty); }
            set { SetProperty(CtrNoProperty, value); }
        }

        /// <summary>
        /// The value is kept as an int and exposed as a string. The setter passes the text through
        /// ToInteger, and the getter converts the int back.
        /// </summary>
        public static readonly PropertyInfo<int> WoPriorityProperty = RegisterProperty<int>(c => c.WoPriority);
        public string WoPriority
        {
            get { return GetPropertyConvert(WoPriorityProperty); }
            set { SetProperty(WoPriorityProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<string?> SupervisorProperty = RegisterProperty<string?>(c => c.Supervisor);
        [CellInfo("EMP")]
        public string? Supervisor
        {
            get { return GetProperty(SupervisorProperty); }
            set { SetProperty(SupervisorProperty, value); }
        }

        public static readonly PropertyInfo<string?> InspectorProperty = RegisterProperty<string?>(c => c.Inspector);
        [CellInfo("EMP")]
        public string? Inspector
        {
            get { return GetProperty(InspectorProperty); }
            set { SetProperty(InspectorProperty, value); }
        }

        /// <summary>
        /// NcWo0 to NcWo9 are ten plain string fields that map one to one to the columns NC_WO0 to
        /// NC_WO9, both in FetchObject and in AddInsertParameters.
        /// </summary>
        public static readonly PropertyInfo<string> NcWo0Property = RegisterProperty<string>(c => c.NcWo0);
        public string NcWo0
        {
            get { return GetProperty(NcWo0Property); }
            set { SetProperty(NcWo0Property, value); }
        }

        public static readonly PropertyInfo<string> NcWo1Property = RegisterProperty<string>(c => c.NcWo1);
        public string NcWo1
        {
            get { return GetProperty(NcWo1Property); }
            set { SetProperty(NcWo1Property, value); }
        }

        public static readonly PropertyInfo<string> NcWo2Property = RegisterProperty<string>(c => c.NcWo2);
        public string NcWo2
        {
            get { return GetProperty(NcWo2Property); }
            set { SetProperty(NcWo2Property, value); }
        }

        public static readonly PropertyInfo<string> NcWo3Property = RegisterProperty<string>(c => c.NcWo3);
        public string NcWo3
        {
            get { return GetProperty(NcWo3Property); }
            set { SetProperty(NcWo3Property, value); }
        }

        public static readonly PropertyInfo<string> NcWo4Property = RegisterProperty<string>(c => c.NcWo4);
        public string NcWo4
        {
            get { return GetProperty(NcWo4Property); }
            set { SetProperty(NcWo4Property, value); }
        }

        public static readonly PropertyInfo<string> NcWo5Property = RegisterProperty<string>(c => c.NcWo5);
        public string NcWo5
        {
            get { return GetProperty(NcWo5Property); }
            set { SetProperty(NcWo5Property, value); }
        }

        public static readonly PropertyInfo<string> NcWo6Property = RegisterProperty<string>(c => c.NcWo6);
        public string NcWo6
        {
            get { return GetProperty(NcWo6Property); }
            set { SetProperty(NcWo6Property, value); }
        }

        public static readonly PropertyInfo<string> NcWo7Property = RegisterProperty<string>(c => c.NcWo7);
        public string NcWo7
        {
            get { return GetProperty(NcWo7Property); }
            set { SetProperty(NcWo7Property, value); }
        }

        public static readonly PropertyInfo<string> NcWo8Property = RegisterProperty<string>(c => c.NcWo8);
        public string NcWo8
        {
            get { return GetProperty(NcWo8Property); }
            set { SetProperty(NcWo8Property, value); }
        }

        public static readonly PropertyInfo<string> NcWo9Property = RegisterProperty<string>(c => c.NcWo9);
        public string NcWo9
        {
            get { return GetProperty(NcWo9Property); }
            set { SetProperty(NcWo9Property, value); }
        }

        /// <summary>
        /// Required. GetFREPFromLocalStorageAsync fills it from WoNotes or a fixed sentence when a
        /// locally stored report leaves it empty.
        /// </summary>
        public static readonly PropertyInfo<string?> ObservationProperty = RegisterProperty<string?>(c => c.Observation);
        [CellInfo(ControlType = CtrlType.MultiLineText, GroupName = "Failure Report", Tips ="Enter obsevation of the person, who reports the failure or reading a meter"),Rule(Required = true)]
        public string? Observation
        {
            get { return GetProperty(ObservationProperty); }
            set { SetProperty(ObservationProperty, value); }
        }

        public static readonly PropertyInfo<string> ReportedByProperty = RegisterProperty<string>(c => c.ReportedBy);
        [CellInfo("EMP", GroupName = "Failure Report", Tips = "Person, who report a failure")]
        public string ReportedBy
        {
            get { return GetProperty(ReportedByProperty); }
            set { SetProperty(ReportedByProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ReportedDateProperty = RegisterProperty<SmartDate>(c => c.ReportedDate, "", new SmartDate());
        [CellInfo("Calendar", GroupName = "Failure Report", Tips ="The date of a failure report")]
        public string ReportedDate
        {
            get { return GetProperty(ReportedDateProperty).Text; }
            set { SetPropertyConvert(ReportedDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartTime> ReportedTimeProperty = RegisterProperty<SmartTime>(c => c.ReportedTime, "", new SmartTime());
        [CellInfo("Hour", GroupName = "Failure Report", Tips ="The time of a failure report")]
        public string ReportedTime
        {
            get { return GetProperty(ReportedTimeProperty).Text; }
            set { SetPropertyConvert(ReportedTimeProperty, value); }
        }

        /// <summary>
        /// Child list of photos. IsValid, IsDirty and MarkOld in the other part all fold this list
        /// into the report's own state.
        /// </summary>
        public static readonly PropertyInfo<AttachmentList> AttachmentsProperty = RegisterProperty<AttachmentList>(c => c.Attachments);
        [TableRangeInfo("Failure pictures")]
        public AttachmentList Attachments
        {
            get
            {
                // The list is created on first read when the field has never been set. Callers,
                // including ExecuteFetch, therefore always get a list and never a null.
                if(!FieldManager.FieldExists(AttachmentsProperty)) Attachments = DataPortal.Create<AttachmentList>();
                return GetProperty(AttachmentsProperty);
            } 
            private set { SetProperty(AttachmentsProperty, value); }
        }

        /// <summary>
        /// This and the following private properties are system, planning and cost columns of the
        /// work-order row. They are not set by users of the report, but FetchObject and
        /// AddInsertParameters carry each of them through a save unchanged.
        /// </summary>
        public static readonly PropertyInfo<string> FollowupFromWoProperty = RegisterProperty<string>(c => c.FollowupFromWo);
        [CellInfo(GroupName = "System", Hidden = true)]
        private string FollowupFromWo
        {
            get { return GetProperty(FollowupFromWoProperty); }
            set { SetProperty(FollowupFromWoProperty, value); }
        }

        public static readonly PropertyInfo<string> ParentWoProperty = RegisterProperty<string>(c => c.ParentWo);
        [CellInfo(GroupName = "System", Hidden = true)]
        private string ParentWo
        {
            get { return GetProperty(ParentWoProperty); }
            set { SetProperty(ParentWoProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> StatusDateProperty = RegisterProperty<SmartDate>(c => c.StatusDate);
        [CellInfo("Calendar", GroupName = "Status")]
        private string StatusDate
        {
            get { return GetProperty(StatusDateProperty).Text; }
            set { SetPropertyConvert(StatusDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartTime> StatusTimeProperty = RegisterProperty<SmartTime>(c => c.StatusTime);
        [CellInfo("Hour", GroupName = "Status")]
        private string StatusTime
        {
            get { return GetProperty(StatusTimeProperty).Text; }
            set { SetPropertyConvert(StatusTimeProperty, value); }
        }

        public static readonly PropertyInfo<string> LeadCraftProperty = RegisterProperty<string>(c => c.LeadCraft);
        [CellInfo("JALRATO.BO.EAM.CRF", GroupName = "Craft")]
        private string LeadCraft
        {
            get { return GetProperty(LeadCraftProperty); }
            set { SetProperty(LeadCraftProperty, value); }
        }

        public static readonly PropertyInfo<string?> JobPlanNoProperty = RegisterProperty<string?>(c => c.JobPlanNo);
        [CellInfo("JALRATO.BO.EAM.JOP", GroupName = "Job Plan")]
        private string? JobPlanNo
        {
            get { return GetProperty(JobPlanNoProperty); }
            set { SetProperty(JobPlanNoProperty, value); }
        }

        /// <summary>
        /// A SmartDuration read through GetPropertyConvert rather than a Text property; FetchObject
        /// fills it from the decimal EST_DURATION column.
        /// </summary>
        public static readonly PropertyInfo<SmartDuration> EstDurationProperty = RegisterProperty<SmartDuration>(c => c.EstDuration);
        [CellInfo(GroupName = "Estimation")]
        private string EstDuration
        {
            get { return GetPropertyConvert(EstDurationProperty); }
            set { SetPropertyConvert(EstDurationProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> EstLabHrsProperty = RegisterProperty<SmartFloat>(c => c.EstLabHrs);
        [CellInfo(GroupName = "Estimation")]
        private string EstLabHrs
        {
            get { return GetProperty(EstLabHrsProperty).Text; }
            set { SetPropertyConvert(EstLabHrsProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> EstMatCostProperty = RegisterProperty<SmartFloat>(c => c.EstMatCost);
        [CellInfo(GroupName = "Estimation")]
        private string EstMatCost
        {
            get { return GetProperty(EstMatCostProperty).Text; }
            set { SetPropertyConvert(EstMatCostProperty, value); }
        }

        /// <summary>
        /// LoadProperty in the setter means that setting this flag never marks the report dirty.
        /// </summary>
        public static readonly PropertyInfo<bool> IsMatAvailableProperty = RegisterProperty<bool>(c => c.IsMatAvailable);
        [CellInfo(GroupName = "Estimation",Tips = "Automatic calculation if planning material is sufficient fo this work order or not. WPLList will filling this field")]
        private bool IsMatAvailable
        {
            get { return GetProperty(IsMatAvailableProperty); }
            set { LoadProperty(IsMatAvailableProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> EstLabCostProperty = RegisterProperty<SmartFloat>(c => c.EstLabCost);
        [CellInfo(GroupName = "Estimation")]
        private string EstLabCost
        {
            get { return GetProperty(EstLabCostProperty).Text; }
            set { SetPropertyConvert(EstLabCostProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> EstToolCostProperty = RegisterProperty<SmartFloat>(c => c.EstToolCost);
        [CellInfo(GroupName = "Estimation")]
        private string EstToolCost
        {
            get { return GetProperty(EstToolCostProperty).Text; }
            set { SetPropertyConvert(EstToolCostProperty, value); }
        }

        /// <summary>
        /// Set through LoadProperty, as IsMatAvailable is, so loading or assigning it leaves the
        /// dirty state alone.
        /// </summary>
        public static readonly PropertyInfo<string?> PmNumProperty = RegisterProperty<string?>(c => c.PmNum);
        [CellInfo(GroupName = "Preventive Maintenance")]
        private string? PmNum
        {
            get { return GetProperty(PmNumProperty); }
            set { LoadProperty(PmNumProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ActLabHrsProperty = RegisterProperty<SmartFloat>(c => c.ActLabHrs);
        [CellInfo(GroupName = "Actual")]
        private string ActLabHrs
        {
            get { return GetProperty(ActLabHrsProperty).Text; }
            set { SetPropertyConvert(ActLabHrsProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ActMatCostProperty = RegisterProperty<SmartFloat>(c => c.ActMatCost);
        [CellInfo(GroupName = "Actual")]
        private string ActMatCost
        {
            get { return GetProperty(ActMatCostProperty).Text; }
            set { SetPropertyConvert(ActMatCostProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ActToolCostProperty = RegisterProperty<SmartFloat>(c => c.ActToolCost);
        [CellInfo(GroupName = "Actual")]
        private string ActToolCost
        {
            get { return GetProperty(ActToolCostProperty).Text; }
            set { SetPropertyConvert(ActToolCostProperty, value); }
        }

        public static readonly PropertyInfo<string> HasChildrenProperty = RegisterProperty<string>(c => c.HasChildren);
        [CellInfo(GroupName = "System", Hidden = true)]
        private string HasChildren
        {
            get { return GetProperty(HasChildrenProperty); }
            set { SetProperty(HasChildrenProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> OutLabCostProperty = RegisterProperty<SmartFloat>(c => c.OutLabCost);
        [CellInfo(GroupName = "Cost")]
        private string OutLabCost
        {
            get { return GetProperty(OutLabCostProperty).Text; }
            set { SetPropertyConvert(OutLabCostProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> OutMatCostProperty = RegisterProperty<SmartFloat>(c => c.OutMatCost);
        [CellInfo(GroupName = "Cost")]
        private string OutMatCost
        {
            get { return GetProperty(OutMatCostProperty).Text; }
            set { SetPropertyConvert(OutMatCostProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> OutToolCostProperty = RegisterProperty<SmartFloat>(c => c.OutToolCost);
        [CellInfo(GroupName = "Cost")]
        private string OutToolCost
        {
            get { return GetProperty(OutToolCostProperty).Text; }
            set { SetPropertyConvert(OutToolCostProperty, value); }
        }

        public static readonly PropertyInfo<string> HistoryFlagProperty = RegisterProperty<string>(c => c.HistoryFlag);
        [CellInfo(GroupName = "System")]
        private string HistoryFlag
        {
            get { return GetProperty(HistoryFlagProperty); }
            set { SetProperty(HistoryFlagProperty, value); }
        }

        public static readonly PropertyInfo<string?> ConvCodeProperty = RegisterProperty<string?>(c => c.ConvCode);
        [CellInfo("JALRATO.BO.LA.CN", GroupName = "Reference")]
        private string? ConvCode
        {
            get { return GetProperty(ConvCodeProperty); }
            set { SetProperty(ConvCodeProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ConvRateProperty = RegisterProperty<SmartFloat>(c => c.ConvRate);
        [CellInfo(GroupName = "Reference")]
        private string ConvRate
        {
            get { return GetProperty(ConvRateProperty).Text; }
            set { SetPropertyConvert(ConvRateProperty, value); }
        }

        public static readonly PropertyInfo<string?> VendorProperty = RegisterProperty<string?>(c => c.Vendor);
        [CellInfo("JALRATO.BO.CRM.CUS", GroupName = "Reference")]
        private string? Vendor
        {
            get { return GetProperty(VendorProperty); }
            set { SetProperty(VendorProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> TargComplDateProperty = RegisterProperty<SmartDate>(c => c.TargComplDate);
        [CellInfo("Calendar", GroupName = "Date")]
        private string TargComplDate
        {
            get { return GetProperty(TargComplDateProperty).Text; }
            set { SetPropertyConvert(TargComplDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> TargStartDateProperty = RegisterProperty<SmartDate>(c => c.TargStartDate);
        [CellInfo("Calendar", GroupName = "Date")]
        private string TargStartDate
        {
            get { return GetProperty(TargStartDateProperty).Text; }
            set { SetPropertyConvert(TargStartDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ActStartProperty = RegisterProperty<SmartDate>(c => c.ActStart);
        [CellInfo("Calendar", GroupName = "Date")]
        private string ActStart
        {
            get { return GetProperty(ActStartProperty).Text; }
            set { SetPropertyConvert(ActStartProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ActFinishProperty = RegisterProperty<SmartDate>(c => c.ActFinish);
        [CellInfo("Calendar", GroupName = "Date")]
        private string ActFinish
        {
            get { return GetProperty(ActFinishProperty).Text; }
            set { SetPropertyConvert(ActFinishProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> SchedStartProperty = RegisterProperty<SmartDate>(c => c.SchedStart);
        [CellInfo("Calendar", GroupName = "Date")]
        private string SchedStart
        {
            get { return GetProperty(SchedStartProperty).Text; }
            set { SetPropertyConvert(SchedStartProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> SchedFinishProperty = RegisterProperty<SmartDate>(c => c.SchedFinish);
        [CellInfo("Calendar", GroupName = "Date")]
        private string SchedFinish
        {
            get { return GetProperty(SchedFinishProperty).Text; }
            set { SetPropertyConvert(SchedFinishProperty, value); }
        }

        public static readonly PropertyInfo<string?> CrewIdProperty = RegisterProperty<string?>(c => c.CrewId);
        [CellInfo("JALRATO.BO.EAM.CREW", GroupName = "Craft")]
        private string? CrewId
        {
            get { return GetProperty(CrewIdProperty); }
            set { SetProperty(CrewIdProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> PmDuedateProperty = RegisterProperty<SmartDate>(c => c.PmDuedate);
        [CellInfo("Calendar", GroupName = "Preventive")]
        private string PmDuedate
        {
            get { return GetProperty(PmDuedateProperty).Text; }
            set { SetPropertyConvert(PmDuedateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> PmExtDuedateProperty = RegisterProperty<SmartDate>(c => c.PmExtDuedate);
        [CellInfo("Calendar", GroupName = "Preventive Maintenance")]
        private string PmExtDuedate
        {
            get { return GetProperty(PmExtDuedateProperty).Text; }
            set { SetPropertyConvert(PmExtDuedateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> PmNextDuedateProperty = RegisterProperty<SmartDate>(c => c.PmNextDuedate);
        [CellInfo("Calendar", GroupName = "Preventive Maintenance")]
        private string PmNextDuedate
        {
            get { return GetProperty(PmNextDuedateProperty).Text; }
            set { SetPropertyConvert(PmNextDuedateProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> MeasurementValueProperty = RegisterProperty<SmartFloat>(c => c.MeasurementValue);
        [CellInfo(GroupName = "Preventive Maintenance")]
        private string MeasurementValue
        {
            get { return GetProperty(MeasurementValueProperty).Text; }
            set { SetPropertyConvert(MeasurementValueProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> MeasureDateProperty = RegisterProperty<SmartDate>(c => c.MeasureDate);
        [CellInfo("Calendar", GroupName = "Preventive Maintenance")]
        private string MeasureDate
        {
            get { return GetProperty(MeasureDateProperty).Text; }
            set { SetPropertyConvert(MeasureDateProperty, value); }
        }

        public static readonly PropertyInfo<string> PointNumProperty = RegisterProperty<string>(c => c.PointNum);
        [CellInfo(GroupName = "Preventive Maintenance")]
        private string PointNum
        {
            get { return GetProperty(PointNumProperty); }
            set { SetProperty(PointNumProperty, value); }
        }

        public static readonly PropertyInfo<string> GeneratedForPoProperty = RegisterProperty<string>(c => c.GeneratedForPo);
        [CellInfo(GroupName = "PO")]
        private string GeneratedForPo
        {
            get { return GetProperty(GeneratedForPoProperty); }
            set { SetProperty(GeneratedForPoProperty, value); }
        }

        public static readonly PropertyInfo<string> WoExtDesc1Property = RegisterProperty<string>(c => c.WoExtDesc1);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        private string WoExtDesc1
        {
            get { return GetProperty(WoExtDesc1Property); }
            set { SetProperty(WoExtDesc1Property, value); }
        }

        public static readonly PropertyInfo<string> WoExtDesc2Property = RegisterProperty<string>(c => c.WoExtDesc2);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        private string WoExtDesc2
        {
            get { return GetProperty(WoExtDesc2Property); }
            set { SetProperty(WoExtDesc2Property, value); }
        }

        public static readonly PropertyInfo<string> WoExtDesc3Property = RegisterProperty<string>(c => c.WoExtDesc3);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        private string WoExtDesc3
        {
            get { return GetProperty(WoExtDesc3Property); }
            set { SetProperty(WoExtDesc3Property, value); }
        }

        public static readonly PropertyInfo<string> WoExtDesc4Property = RegisterProperty<string>(c => c.WoExtDesc4);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        private string WoExtDesc4
        {
            get { return GetProperty(WoExtDesc4Property); }
            set { SetProperty(WoExtDesc4Property, value); }
        }

        public static readonly PropertyInfo<string> WoExtDesc5Property = RegisterProperty<string>(c => c.WoExtDesc5);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        private string WoExtDesc5
        {
            get { return GetProperty(WoExtDesc5Property); }
            set { SetProperty(WoExtDesc5Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> WoExtDate1Property = RegisterProperty<SmartDate>(c => c.WoExtDate1);
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        private string WoExtDate1
        {
            get { return GetProperty(WoExtDate1Property).Text; }
            set { SetPropertyConvert(WoExtDate1Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> WoExtDate2Property = RegisterProperty<SmartDate>(c => c.WoExtDate2);
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        private string WoExtDate2
        {
            get { return GetProperty(WoExtDate2Property).Text; }
            set { SetPropertyConvert(WoExtDate2Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> WoExtDate3Property = RegisterProperty<SmartDate>(c => c.WoExtDate3);
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        private string WoExtDate3
        {
            get { return GetProperty(WoExtDate3Property).Text; }
            set { SetPropertyConvert(WoExtDate3Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> WoExtDate4Property = RegisterProperty<SmartDate>(c => c.WoExtDate4);
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        private string WoExtDate4
        {
            get { return GetProperty(WoExtDate4Property).Text; }
            set { SetPropertyConvert(WoExtDate4Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> WoExtDate5Property = RegisterProperty<SmartDate>(c => c.WoExtDate5);
        [CellInfo("Calendar", GroupName = "Extended Info", Hidden = true)]
        private string WoExtDate5
        {
            get { return GetProperty(WoExtDate5Property).Text; }
            set { SetPropertyConvert(WoExtDate5Property, value); }
        }

        /// <summary>
        /// WoExtVal1 to WoExtVal5 are decimals exposed as strings. FetchObject and
        /// AddInsertParameters move the raw decimal directly with LoadProperty and ReadProperty,
        /// without conversion.
        /// </summary>
        public static readonly PropertyInfo<decimal> WoExtVal1Property = RegisterProperty<decimal>(c => c.WoExtVal1);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        private string WoExtVal1
        {
            get { return GetPropertyConvert(WoExtVal1Property); }
            set { SetPropertyConvert(WoExtVal1Property, value); }
        }

        public static readonly PropertyInfo<decimal> WoExtVal2Property = RegisterProperty<decimal>(c => c.WoExtVal2);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        private string WoExtVal2
        {
            get { return GetPropertyConvert(WoExtVal2Property); }
            set { SetPropertyConvert(WoExtVal2Property, value); }
        }

        public static readonly PropertyInfo<decimal> WoExtVal3Property = RegisterProperty<decimal>(c => c.WoExtVal3);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        private string WoExtVal3
        {
            get { return GetPropertyConvert(WoExtVal3Property); }
            set { SetPropertyConvert(WoExtVal3Property, value); }
        }

        public static readonly PropertyInfo<decimal> WoExtVal4Property = RegisterProperty<decimal>(c => c.WoExtVal4);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        private string WoExtVal4
        {
            get { return GetPropertyConvert(WoExtVal4Property); }
            set { SetPropertyConvert(WoExtVal4Property, value); }
        }

        public static readonly PropertyInfo<decimal> WoExtVal5Property = RegisterProperty<decimal>(c => c.WoExtVal5);
        [CellInfo(GroupName = "Extended Info", Hidden = true)]
        private string WoExtVal5
        {
            get { return GetPropertyConvert(WoExtVal5Property); }
            set { SetPropertyConvert(WoExtVal5Property, value); }
        }

        /// <summary>
        /// GetFREPFromLocalStorageAsync also reads this field, as the first fallback for an empty
        /// Observation.
        /// </summary>
        public static readonly PropertyInfo<string?> WoNotesProperty = RegisterProperty<string?>(c => c.WoNotes);
        [CellInfo(ControlType = CtrlType.MultiLineText)]
        private string? WoNotes
        {
            get { return GetProperty(WoNotesProperty); }
            set { SetProperty(WoNotesProperty, value); }
        }

        #endregion

        #region Create and Load

        /// <summary>
        /// Carries the target entity code in DB and the report number to the data portal methods.
        /// It is Serializable so the data portal can pass it along with the call.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> ReportNoProperty = RegisterProperty<string>(c => c.ReportNo);
            public string ReportNo
            {
                get { return ReadProperty(ReportNoProperty); }
                set { LoadProperty(ReportNoProperty, value); }
            }

            /// <summary>
            /// Trimmed so that trailing padding on a report number does not show in text output.
            /// </summary>
            public override string ToString()
            { return ReportNo.TrimEnd(); }
        }
       
        /// <summary>
        /// The report shows as its number without trailing spaces.
        /// </summary>
        public override string ToString()
        {
            return ReportNo.TrimEnd();
        }

        #region Factory Methods

        #region IDocLink Members
        
        /// <summary>
        /// "WOR" is the transaction type used for this report's links. ExecuteFetch filters
        /// pbs_DOCLINK on TRANS_TYPE='WOR', and the photo uploads pass it as "transtype", so these
        /// three places must agree.
        /// </summary>
        string IDocLink.GetDocType()
        {
            return "WOR";
        }

        /// <summary>
        /// Reference that links documents to this report, for example "WOR#R-100" when ReportNo is
        /// "R-100". GetDataSetAsync rebuilds the same text by hand, so a change of format here has
        /// to be made there too.
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return $"WOR#{ReportNo}";
        }

        /// <summary>
        /// Both DB and ReportNo are set on the Criteria. DataPortal_Create copies them onto the new
        /// report before blanking the other fields.
        /// </summary>
        public static async Task<FREP> NewFREPAsync(string pReportNo)
        {
            return await DataPortal.CreateAsync<FREP>(new Criteria { DB = GetDTB(), ReportNo = pReportNo });
        }

        /// <summary>
        /// If no row matches, ExecuteFetch reads nothing, so the returned report keeps its default
        /// values instead of raising an error.
        /// </summary>
        public static async Task<FREP> GetFREPAsync(string pReportNo)
        {
            return await DataPortal.FetchAsync<FREP>(new Criteria { DB = GetDTB(), ReportNo = pReportNo });
        }

        /// <summary>
        /// The number passed in is returned unchanged. DataPortal_Delete removes every row with
        /// that WO_NUM.
        /// </summary>
        public static async Task<string> DeleteFREPAsync(string pReportNo)
        {
            await DataPortal.DeleteAsync<FREP>(new Criteria { DB = GetDTB(), ReportNo = pReportNo });

            return pReportNo;
        }

        /// <summary>
        /// Null or empty numbers count as absent without touching the database.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pReportNo)
        {
            if (string.IsNullOrEmpty(pReportNo)) return false;
            
            // The table is named from the master entity code for FREP, not from any instance's
            // DTB. Single quotes are doubled, so the number O'Hara is queried as 'O''Hara'. The
            // result is true when the count is at least one.
            return await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_EAM_WO" + Ctx.EntityInfo.GetMasterEntityCode(typeof(FREP)) + " WHERE WO_NUM ='" + pReportNo.Replace("'", "''") + "'") > 0;
        }
        #endregion
        #endregion

        #endregion

        /// <summary>
        /// Saves the report and its photos, in this order: check state, take a number for new
        /// reports, apply edits, save the row, upload pending photos, refresh the cached list.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // IsDirty is overridden to include Attachments, so a report with only new photos still
            // passes this check. A clean or unsavable report is passed to
            // ExceptionThower.BusinessRuleStop.
            if (!IsDirty)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));

            if (!IsSavable)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));

            // Only new reports get a number or a duplicate check; existing ones keep their
            // ReportNo.
            if (IsNew)
            {
                AI.Wait(Voca.Translate("Taking Reference No"), "...");
                // This replaces an empty number or one starting with "?" with the next number from
                // the work type's sequence. It has to run before the existence check and before
                // photos are linked under WOR#ReportNo.
                await (this as ISupportAutoReference).TakeNextReferenceAsync();
                // When the number is already taken, an offline client makes up its own number and
                // an online client is stopped with an already-exists message.
                if (await ExistsAsync(ReportNo))
                {
                    if (Ctx.AppConfig.IsOffline)
                    {
                        // The number is the work type fitted to 5 characters and trimmed, a dash,
                        // and a base-36 text from CRCToBase36 over a fresh Guid. The whole is
                        // fitted to 15 characters and trimmed, so two offline reports of the same
                        // type still get different numbers.
                        ReportNo = (WorkType.FitRight(5, ' ').Trim() + "-" + Guid.NewGuid().ToString().CRCToBase36()).FitRight(15, ' ').Trim();
                    }
                    else
                        ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
                }
            }

            // ApplyEdit ends any pending edit on the report before it is handed to the Csla save.
            ApplyEdit();
            AI.Wait(Voca.Translate("Save Failure Report"), ReportNo);
            // base.SaveAsync sends a new report to DataPortal_Insert and an existing one to
            // DataPortal_Update. Both run the same stored procedure, and the saved object is
            // returned as ret.
            var ret = await base.SaveAsync();
            AI.Wait(ResStrConst.UploadingItem(Voca.Translate("Photos")), "...");

            // Photo upload runs after the row is saved. A photo that fails to upload keeps DocId
            // 0, so the next save tries it again.
            await AddPhotoIfNeededAsync();

            // In batch saving mode the cached FREPInfoList is left as is; otherwise it is
            // invalidated so lists reread the saved report.
            if(!Ctx.IsBatchSavingMode)
                FREPInfoList.InvalidateCache();
            ret.AI.Done();
            return ret;
        }

        #region Copy
        /// <summary>
        /// Returns an unsaved copy under a new number; the caller must save it.
        /// </summary>
        public async Task<FREP> CopyBOAsync(string pReportNo)
        {
            // The target number must be free, otherwise the copy is stopped with a message naming
            // the object type.
            if(await ExistsAsync(pReportNo))
                ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), Reflect.LanletecCommandDesc(GetType())));

            // The clone starts with every field of this report, then gets its own entity code and
            // number.
            var x = Clone();
            // The copy is always placed under the master entity code, whatever DTB the source had.
            x.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(FREP));
            x.ReportNo = pReportNo;
            //Clean Photo
            x.Attachments.Clear();

            // MarkNew makes the later save insert rather than update. Because of the MarkOld
            // override it also makes the save call base.SaveAsync through DataPortal_Insert.
            x.MarkNew();
            // Rules are rechecked because ReportNo was changed through LoadProperty, which does
            // not trigger them.
            x.BusinessRules.CheckRules();
            x.ApplyEdit();
            return x;
        }

        #endregion

        #region Data Access

        #region Create

        /// <summary>
        /// RunLocal makes the data portal run this method on the client, so a blank report is built
        /// without a server round trip.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks keeps the assignments below from running rules or authorization
            // one by one; CheckRules afterwards validates the final state once.
            using (BypassPropertyChecks)
            {
                // SetDefaultValues runs first, so each explicit assignment below wins over
                // whatever it sets for the same property.
                SetDefaultValues();
                // DTB and ReportNo come from the Criteria; each of the other fields starts blank.
                DTB = criteria.DB;
                ReportNo = criteria.ReportNo;
                CheckItemNo = string.Empty;
                HasFolowup = string.Empty;
                FollowupFrom = string.Empty;
                Status = string.Empty;
                WorkType = string.Empty;
                Descriptn = string.Empty;
                EquNo = string.Empty;
                Location = string.Empty;
                FailDate = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
                CtrNo = string.Empty;
                WoPriority = string.Empty;
                Supervisor = string.Empty;
                Inspector = string.Empty;
                NcWo0 = string.Empty;
                NcWo1 = string.Empty;
                NcWo2 = string.Empty;
                NcWo3 = string.Empty;
                NcWo4 = string.Empty;
                NcWo5 = string.Empty;
                NcWo6 = string.Empty;
                NcWo7 = string.Empty;
                NcWo8 = string.Empty;
                NcWo9 = string.Empty;
                Observation = string.Empty;
                ReportedBy = string.Empty;
                ReportedDate = string.Empty;
                ReportedTime = string.Empty;
                FollowupFromWo = string.Empty;
                ParentWo = string.Empty;
                StatusDate = string.Empty;
                StatusTime = string.Empty;
                LeadCraft = string.Empty;
                JobPlanNo = string.Empty;
                EstDuration = string.Empty;
                EstLabHrs = string.Empty;
                EstMatCost = string.Empty;
                IsMatAvailable = false;
                EstLabCost = string.Empty;
                EstToolCost = string.Empty;
                PmNum = string.Empty;
                ActLabHrs = string.Empty;
                ActMatCost = string.Empty;
                ActToolCost = string.Empty;
                HasChildren = string.Empty;
                OutLabCost = string.Empty;
                OutMatCost = string.Empty;
                OutToolCost = string.Empty;
                HistoryFlag = string.Empty;
                ConvCode = string.Empty;
                ConvRate = string.Empty;
                Vendor = string.Empty;
                TargComplDate = string.Empty;
                TargStartDate = string.Empty;
                ActStart = string.Empty;
                ActFinish = string.Empty;
                SchedStart = string.Empty;
                SchedFinish = string.Empty;
                CrewId = string.Empty;
                PmDuedate = string.Empty;
                PmExtDuedate = string.Empty;
                PmNextDuedate = string.Empty;
                MeasurementValue = string.Empty;
                MeasureDate = string.Empty;
                PointNum = string.Empty;
                GeneratedForPo = string.Empty;
                WoExtDesc1 = string.Empty;
                WoExtDesc2 = string.Empty;
                WoExtDesc3 = string.Empty;
                WoExtDesc4 = string.Empty;
                WoExtDesc5 = string.Empty;
                WoExtDate1 = string.Empty;
                WoExtDate2 = string.Empty;
                WoExtDate3 = string.Empty;
                WoExtDate4 = string.Empty;
                WoExtDate5 = string.Empty;
                WoExtVal1 = string.Empty;
                WoExtVal2 = string.Empty;
                WoExtVal3 = string.Empty;
                WoExtVal4 = string.Empty;
                WoExtVal5 = string.Empty;
                WoNotes = string.Empty;
            }
            // Called after the bypass block so that validation sees every field at its final
            // value.
            BusinessRules.CheckRules();
        }

        #endregion
        #region Fetch
        /// <summary>
        /// DTB must be set before ExecuteFetch because both of its queries build table names and
        /// filters from it.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Shared by the server fetch and FetchFromLocalStorageAsync, which passes an Sqlite
        /// connection. It first loads the report row and then appends its attachments from the
        /// document link tables.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The filter TASK_NUM='' selects only the report row among rows with the same
                // WO_NUM. The number has its quotes doubled, and the ?. makes a null number
                // produce an empty literal.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_EAM_WO" + DTB + " WHERE WO_NUM = '" + criteria.ReportNo?.Replace("'", "''") + "' AND TASK_NUM=''");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first matching row is read. With no match the properties keep their
                    // current values, such as the defaults from DataPortal_Create in the local
                    // storage path.
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }
            }
            using (var cmLink = cn.CreateSQLCommand(CommandType.Text))
            {
                // The reference is built from ReportNo as it stands after the row was loaded,
                // which is the trimmed WO_NUM. With no row found, it is built from whatever
                // ReportNo already held.
                var pReference = (this as IDocLink).GetDocLinkRef();
                // The query joins each link to its document and restricts it to this entity code,
                // the WOR transaction type and this report's reference. From each match it reads
                // the document ID, the URL and the link ID.
                cmLink.SetDBCommand(CommandType.Text, "SELECT d.ID, d.URL, l.ID AS LINK_ID FROM pbs_DOCLINK l JOIN pbs_DOC d ON l.DOC_ID = d.ID WHERE l.DTB='" + DTB + "' AND l.TRANS_TYPE='WOR' AND l.REFERENCE = '"+ pReference.Replace("'", "''") + "'");
                using (var dr = new SafeDataReader(cmLink.ExecuteReader()))
                {
                    while (dr.Read())
                    {
                        // Rows are appended, not merged, so running this twice on the same object
                        // would list each photo twice.
                        Attachments.Add(Attachment.NewChildAttachment(dr));
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// LoadProperty writes values without running rules or marking fields dirty, so a freshly
        /// fetched report is clean. String columns are passed through TrimEnd to drop trailing
        /// padding before comparisons such as ReportNo == "".
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(ReportNoProperty, dr.GetString("WO_NUM").TrimEnd());
                LoadProperty(TaskNumProperty, dr.GetString("TASK_NUM").TrimEnd());
                // CheckItemNo is stored in WO_SEQUENCE and converted from an int into the
                // SmartInt32.
                LoadPropertyConvert(CheckItemNoProperty, dr.GetInt32("WO_SEQUENCE"));
                LoadProperty(HasFolowupProperty, dr.GetString("HAS_FOLOWUP").TrimEnd());
                LoadProperty(FollowupFromWoProperty, dr.GetString("FOLLOWUP_FROM_WO").TrimEnd());
                LoadProperty(ParentWoProperty, dr.GetString("PARENT_WO").TrimEnd());
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                // Status, fail, target, PM, measurement and extension dates are integer columns
                // converted into SmartDate or SmartTime by LoadPropertyConvert.
                LoadPropertyConvert(StatusDateProperty, dr.GetInt32("STATUS_DATE"));
                LoadPropertyConvert(StatusTimeProperty, dr.GetInt32("STATUS_TIME"));
                LoadProperty(WorkTypeProperty, dr.GetString("WORK_TYPE").TrimEnd());
                LoadProperty(LeadCraftProperty, dr.GetString("LEAD_CRAFT").TrimEnd());
                LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
                LoadProperty(EquNoProperty, dr.GetString("EQU_NO").TrimEnd());
                LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
                LoadProperty(JobPlanNoProperty, dr.GetString("JOB_PLAN_NO").TrimEnd());
                LoadPropertyConvert(FailDateProperty, dr.GetInt32("FAIL_DATE"));
                // UPDATED is the one date read with GetDateTime; the actual and scheduled dates
                // further down use ReadDateTime.
                LoadPropertyConvert(UpdatedProperty, dr.GetDateTime("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                LoadPropertyConvert(EstDurationProperty, dr.GetDecimal("EST_DURATION"));
                LoadPropertyConvert(EstLabHrsProperty, dr.GetDecimal("EST_LAB_HRS"));
                LoadPropertyConvert(EstMatCostProperty, dr.GetDecimal("EST_MAT_COST"));
                LoadPropertyConvert(EstLabCostProperty, dr.GetDecimal("EST_LAB_COST"));
                LoadPropertyConvert(EstToolCostProperty, dr.GetDecimal("EST_TOOL_COST"));
                LoadProperty(PmNumProperty, dr.GetString("PM_NUM").TrimEnd());
                LoadPropertyConvert(ActLabHrsProperty, dr.GetDecimal("ACT_LAB_HRS"));
                LoadPropertyConvert(ActMatCostProperty, dr.GetDecimal("ACT_MAT_COST"));
                LoadPropertyConvert(ActToolCostProperty, dr.GetDecimal("ACT_TOOL_COST"));
                LoadProperty(HasChildrenProperty, dr.GetString("HAS_CHILDREN").TrimEnd());
                LoadPropertyConvert(OutLabCostProperty, dr.GetDecimal("OUT_LAB_COST"));
                LoadPropertyConvert(OutMatCostProperty, dr.GetDecimal("OUT_MAT_COST"));
                LoadPropertyConvert(OutToolCostProperty, dr.GetDecimal("OUT_TOOL_COST"));
                LoadProperty(HistoryFlagProperty, dr.GetString("HISTORY_FLAG").TrimEnd());
                LoadProperty(CtrNoProperty, dr.GetString("CTR_NO").TrimEnd());
                LoadProperty(ConvCodeProperty, dr.GetString("CONV_CODE").TrimEnd());
                LoadPropertyConvert(ConvRateProperty, dr.GetDecimal("CONV_RATE"));
                LoadProperty(VendorProperty, dr.GetString("VENDOR").TrimEnd());
                // WO_PRIORITY goes straight into the int field with no conversion.
                LoadProperty(WoPriorityProperty, dr.GetInt32("WO_PRIORITY"));
                LoadPropertyConvert(TargComplDateProperty, dr.GetInt32("TARG_COMPL_DATE"));
                LoadPropertyConvert(TargStartDateProperty, dr.GetInt32("TARG_START_DATE"));
                // These four are the dates that AddInsertParameters sends as DBNull when empty, so
                // they are read as date-times rather than integers.
                LoadPropertyConvert(ActStartProperty, dr.ReadDateTime("ACT_START"));
                LoadPropertyConvert(ActFinishProperty, dr.ReadDateTime("ACT_FINISH"));
                LoadPropertyConvert(SchedStartProperty, dr.ReadDateTime("SCHED_START"));
                LoadPropertyConvert(SchedFinishProperty, dr.ReadDateTime("SCHED_FINISH"));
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
                LoadPropertyConvert(PmDuedateProperty, dr.GetInt32("PM_DUEDATE"));
                LoadPropertyConvert(PmExtDuedateProperty, dr.GetInt32("PM_EXT_DUEDATE"));
                LoadPropertyConvert(PmNextDuedateProperty, dr.GetInt32("PM_NEXT_DUEDATE"));
                LoadPropertyConvert(MeasurementValueProperty, dr.GetDecimal("MEASUREMENT_VALUE"));
                LoadPropertyConvert(MeasureDateProperty, dr.GetInt32("MEASURE_DATE"));
                LoadProperty(ObservationProperty, dr.GetString("OBSERVATION").TrimEnd());
                LoadProperty(PointNumProperty, dr.GetString("POINT_NUM").TrimEnd());
                LoadProperty(GeneratedForPoProperty, dr.GetString("GENERATED_FOR_PO").TrimEnd());
                LoadProperty(WoExtDesc1Property, dr.GetString("WO_EXT_DESC1").TrimEnd());
                LoadProperty(WoExtDesc2Property, dr.GetString("WO_EXT_DESC2").TrimEnd());
                LoadProperty(WoExtDesc3Property, dr.GetString("WO_EXT_DESC3").TrimEnd());
                LoadProperty(WoExtDesc4Property, dr.GetString("WO_EXT_DESC4").TrimEnd());
                LoadProperty(WoExtDesc5Property, dr.GetString("WO_EXT_DESC5").TrimEnd());
                LoadPropertyConvert(WoExtDate1Property, dr.GetInt32("WO_EXT_DATE1"));
                LoadPropertyConvert(WoExtDate2Property, dr.GetInt32("WO_EXT_DATE2"));
                LoadPropertyConvert(WoExtDate3Property, dr.GetInt32("WO_EXT_DATE3"));
                LoadPropertyConvert(WoExtDate4Property, dr.GetInt32("WO_EXT_DATE4"));
                LoadPropertyConvert(WoExtDate5Property, dr.GetInt32("WO_EXT_DATE5"));
                // The extension values are stored as decimals directly, matching how
                // AddInsertParameters writes them.
                LoadProperty(WoExtVal1Property, dr.GetDecimal("WO_EXT_VAL1"));
                LoadProperty(WoExtVal2Property, dr.GetDecimal("WO_EXT_VAL2"));
                LoadProperty(WoExtVal3Property, dr.GetDecimal("WO_EXT_VAL3"));
                LoadProperty(WoExtVal4Property, dr.GetDecimal("WO_EXT_VAL4"));
                LoadProperty(WoExtVal5Property, dr.GetDecimal("WO_EXT_VAL5"));
                LoadProperty(WoNotesProperty, dr.GetString("WO_NOTES").TrimEnd());
                LoadProperty(ReportedByProperty, dr.GetString("REPORTED_BY").TrimEnd());
                LoadPropertyConvert(ReportedDateProperty, dr.GetInt32("REPORTED_DATE"));
                LoadPropertyConvert(ReportedTimeProperty, dr.GetInt32("REPORTED_TIME"));
            }
        }

        #endregion
        #region Insert

        /// <summary>
        /// Opens a connection, writes the row and closes the connection. Attachments are not
        /// written here; SaveBOAsync uploads them after the save.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        /// <summary>
        /// Shared by the server insert and CopyToLocalStorageAsync, which passes an Sqlite
        /// connection.
        /// </summary>
        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The procedure name is "pbs_EAM_WO1" followed by DTB and "_InsertUpdate".
                // DataPortal_Update routes through here as well, so this one procedure both
                // creates and overwrites the row.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_EAM_WO1" + DTB + "_InsertUpdate");

                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each parameter is named after the column that FetchObject reads, so a column added on
        /// one side needs the matching line on the other.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@WO_NUM", ReadProperty(ReportNoProperty));
            cm.Parameters.AddWithValue("@TASK_NUM", ReadProperty(TaskNumProperty));
            // CheckItemNo goes back to WO_SEQUENCE, as the integer that FetchObject reads.
            cm.Parameters.AddWithValue("@WO_SEQUENCE", ReadPropertyConvert(CheckItemNoProperty));
            cm.Parameters.AddWithValue("@HAS_FOLOWUP", ReadProperty(HasFolowupProperty));
            cm.Parameters.AddWithValue("@FOLLOWUP_FROM_WO", ReadProperty(FollowupFromWoProperty));
            cm.Parameters.AddWithValue("@PARENT_WO", ReadProperty(ParentWoProperty));
            cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
            cm.Parameters.AddWithValue("@STATUS_DATE", ReadPropertyConvert(StatusDateProperty));
            cm.Parameters.AddWithValue("@STATUS_TIME", ReadPropertyConvert(StatusTimeProperty));
            cm.Parameters.AddWithValue("@WORK_TYPE", ReadProperty(WorkTypeProperty));
            cm.Parameters.AddWithValue("@LEAD_CRAFT", ReadProperty(LeadCraftProperty));
            cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@EQU_NO", ReadProperty(EquNoProperty));
            cm.Parameters.AddWithValue("@LOCATION", ReadProperty(LocationProperty));
            cm.Parameters.AddWithValue("@JOB_PLAN_NO", ReadProperty(JobPlanNoProperty));
            cm.Parameters.AddWithValue("@FAIL_DATE", ReadPropertyConvert(FailDateProperty));
            // Whatever was loaded, the row is stamped with today's date and the current user code
            // on every write, including local copies.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today);
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
            cm.Parameters.AddWithValue("@EST_DURATION", ReadPropertyConvert(EstDurationProperty));
            cm.Parameters.AddWithValue("@EST_LAB_HRS", ReadPropertyConvert(EstLabHrsProperty));
            cm.Parameters.AddWithValue("@EST_MAT_COST", ReadPropertyConvert(EstMatCostProperty));
            cm.Parameters.AddWithValue("@EST_LAB_COST", ReadPropertyConvert(EstLabCostProperty));
            cm.Parameters.AddWithValue("@EST_TOOL_COST", ReadPropertyConvert(EstToolCostProperty));
            cm.Parameters.AddWithValue("@PM_NUM", ReadProperty(PmNumProperty));
            cm.Parameters.AddWithValue("@ACT_LAB_HRS", ReadPropertyConvert(ActLabHrsProperty));
            cm.Parameters.AddWithValue("@ACT_MAT_COST", ReadPropertyConvert(ActMatCostProperty));
            cm.Parameters.AddWithValue("@ACT_TOOL_COST", ReadPropertyConvert(ActToolCostProperty));
            cm.Parameters.AddWithValue("@HAS_CHILDREN", ReadProperty(HasChildrenProperty));
            cm.Parameters.AddWithValue("@OUT_LAB_COST", ReadPropertyConvert(OutLabCostProperty));
            cm.Parameters.AddWithValue("@OUT_MAT_COST", ReadPropertyConvert(OutMatCostProperty));
            cm.Parameters.AddWithValue("@OUT_TOOL_COST", ReadPropertyConvert(OutToolCostProperty));
            cm.Parameters.AddWithValue("@HISTORY_FLAG", ReadProperty(HistoryFlagProperty));
            cm.Parameters.AddWithValue("@CTR_NO", ReadProperty(CtrNoProperty));
            cm.Parameters.AddWithValue("@CONV_CODE", ReadProperty(ConvCodeProperty));
            cm.Parameters.AddWithValue("@CONV_RATE", ReadPropertyConvert(ConvRateProperty));
            cm.Parameters.AddWithValue("@VENDOR", ReadProperty(VendorProperty));
            // The priority is written as the raw int, without conversion.
            cm.Parameters.AddWithValue("@WO_PRIORITY", ReadProperty(WoPriorityProperty));
            cm.Parameters.AddWithValue("@TARG_COMPL_DATE", ReadPropertyConvert(TargComplDateProperty));
            cm.Parameters.AddWithValue("@TARG_START_DATE", ReadPropertyConvert(TargStartDateProperty));
            // Empty actual and scheduled dates convert to DateTime.MinValue and are sent as
            // DBNull. ACT_START keeps its time part, while ACT_FINISH, SCHED_START and
            // SCHED_FINISH are cut to the date.
            var pActStart = ReadPropertyConvert<SmartDate, DateTime>(ActStartProperty);
            cm.Parameters.AddWithValue("@ACT_START", pActStart == DateTime.MinValue ? DBNull.Value : (object)pActStart);
            var pActFinish = ReadPropertyConvert<SmartDate, DateTime>(ActFinishProperty);
            cm.Parameters.AddWithValue("@ACT_FINISH", pActFinish == DateTime.MinValue ? DBNull.Value : (object)(pActFinish.Date));
            var pSchedStart = ReadPropertyConvert<SmartDate, DateTime>(SchedStartProperty);
            cm.Parameters.AddWithValue("@SCHED_START", pSchedStart == DateTime.MinValue ? DBNull.Value : (object)(pSchedStart.Date));
            var pSchedFinish = ReadPropertyConvert<SmartDate, DateTime>(SchedFinishProperty);
            cm.Parameters.AddWithValue("@SCHED_FINISH", pSchedFinish == DateTime.MinValue ? DBNull.Value : (object)(pSchedFinish.Date));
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
            cm.Parameters.AddWithValue("@PM_DUEDATE", ReadPropertyConvert(PmDuedateProperty));
            cm.Parameters.AddWithValue("@PM_EXT_DUEDATE", ReadPropertyConvert(PmExtDuedateProperty));
            cm.Parameters.AddWithValue("@PM_NEXT_DUEDATE", ReadPropertyConvert(PmNextDuedateProperty));
            cm.Parameters.AddWithValue("@MEASUREMENT_VALUE", ReadPropertyConvert(MeasurementValueProperty));
            cm.Parameters.AddWithValue("@MEASURE_DATE", ReadPropertyConvert(MeasureDateProperty));
            cm.Parameters.AddWithValue("@OBSERVATION", ReadProperty(ObservationProperty));
            cm.Parameters.AddWithValue("@POINT_NUM", ReadProperty(PointNumProperty));
            cm.Parameters.AddWithValue("@GENERATED_FOR_PO", ReadProperty(GeneratedForPoProperty));
            cm.Parameters.AddWithValue("@WO_EXT_DESC1", ReadProperty(WoExtDesc1Property));
            cm.Parameters.AddWithValue("@WO_EXT_DESC2", ReadProperty(WoExtDesc2Property));
            cm.Parameters.AddWithValue("@WO_EXT_DESC3", ReadProperty(WoExtDesc3Property));
            cm.Parameters.AddWithValue("@WO_EXT_DESC4", ReadProperty(WoExtDesc4Property));
            cm.Parameters.AddWithValue("@WO_EXT_DESC5", ReadProperty(WoExtDesc5Property));
            cm.Parameters.AddWithValue("@WO_EXT_DATE1", ReadPropertyConvert(WoExtDate1Property));
            cm.Parameters.AddWithValue("@WO_EXT_DATE2", ReadPropertyConvert(WoExtDate2Property));
            cm.Parameters.AddWithValue("@WO_EXT_DATE3", ReadPropertyConvert(WoExtDate3Property));
            cm.Parameters.AddWithValue("@WO_EXT_DATE4", ReadPropertyConvert(WoExtDate4Property));
            cm.Parameters.AddWithValue("@WO_EXT_DATE5", ReadPropertyConvert(WoExtDate5Property));
            // The raw decimals are written, mirroring FetchObject.
            cm.Parameters.AddWithValue("@WO_EXT_VAL1", ReadProperty(WoExtVal1Property));
            cm.Parameters.AddWithValue("@WO_EXT_VAL2", ReadProperty(WoExtVal2Property));
            cm.Parameters.AddWithValue("@WO_EXT_VAL3", ReadProperty(WoExtVal3Property));
            cm.Parameters.AddWithValue("@WO_EXT_VAL4", ReadProperty(WoExtVal4Property));
            cm.Parameters.AddWithValue("@WO_EXT_VAL5", ReadProperty(WoExtVal5Property));
            cm.Parameters.AddWithValue("@WO_NOTES", ReadProperty(WoNotesProperty));
            cm.Parameters.AddWithValue("@REPORTED_BY", ReadProperty(ReportedByProperty));
            cm.Parameters.AddWithValue("@REPORTED_DATE", ReadPropertyConvert(ReportedDateProperty));
            cm.Parameters.AddWithValue("@REPORTED_TIME", ReadPropertyConvert(ReportedTimeProperty));
        }

        #endregion
        #region Update

        /// <summary>
        /// Updates reuse the insert path because the stored procedure handles both cases.
        /// </summary>
        protected override void DataPortal_Update()
        {
            DataPortal_Insert();
        }

        #endregion
        #region Delete

        /// <summary>
        /// The table comes from criteria.DB, since no report is loaded when deleting. Every row
        /// with the given WO_NUM is removed, including rows with a task number, which ExecuteFetch
        /// would never read.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_EAM_WO" + criteria.DB + " WHERE WO_NUM = '" + criteria.ReportNo?.Replace("'", "''") + "' " + Environment.NewLine;

                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion
        #endregion


        #region Classes
        [Serializable]
        [LanletecCommand(Desc = "Photos of failure reporting", Hide = true)]
        public partial class Attachment : BusinessBase<Attachment>, IInfo, ISupportLocalStorage
        {
            /// <summary>
            /// Id of the linked document row, kept as text. IInfo.Status and AddPhotoIfNeededAsync
            /// treat a DocId that converts to 0 as not yet uploaded.
            /// </summary>
            public static readonly PropertyInfo<string> DocIdProperty = RegisterProperty<string>(c => c.DocId, "");
            [CellInfo(GroupName = "PhotoUrl",Tips = "DocId")]
            public string DocId
            {
                get { return GetProperty(DocIdProperty); }
                set { SetProperty(DocIdProperty, value); }
            }

            /// <summary>
            /// Location of the photo. It is tested as a web link in Lookup, as a Guid storage key
            /// in UpLoadDoclinksAsync and CopyToLocalStorageAsync, and as a bare key without "." or
            /// "/" in DownloadImageFromDBIfNeededAsync.
            /// </summary>
            public static readonly PropertyInfo<string> UrlProperty = RegisterProperty<string>(c => c.Url, "");
            [CellInfo(GroupName = "PhotoUrl",Tips = "Link to photo files")]
            public string Url
            {
                get { return GetProperty(UrlProperty); }
                set { SetProperty(UrlProperty, value); }
            }

            /// <summary>
            /// Id of the pbs_DOCLINK row that ties this document to the report; the local storage
            /// copy and the upload clean-up look the link up by this id.
            /// </summary>
            public static readonly PropertyInfo<string> LinkIdProperty = RegisterProperty<string>(c => c.LinkId, "");
            [CellInfo(GroupName = "PhotoUrl", Tips = "LinkId")]
            public string LinkId
            {
                get { return GetProperty(LinkIdProperty); }
                set { SetProperty(LinkIdProperty, value); }
            }

            #region IInfo

            /// <summary>
            /// Lists present an attachment with its document id as the code and its URL as the
            /// description.
            /// </summary>
            string IInfo.Code => DocId;

            string IInfo.Description => Url;

            string IInfo.Lookup
                => Url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? "WebLink" : "Local File";
                
            /// <summary>
            /// A DocId of "0" shows as Pending and "57" as Uploaded.
            /// </summary>
            string IInfo.Status => DocId.ToInteger() <= 0 ? "Pending" : "Uploaded";
            #endregion


            /// <summary>
            /// Exposes the protected MarkOld so that FREP.MarkOld can cascade to each child.
            /// </summary>
            internal void MarkAsOld()
            {
                MarkOld();
            }

            #region Create

            /// <summary>
            /// Runs for AddNew and CreateChild, making every attachment a child of its list.
            /// </summary>
            [Create]
            private void Create()
            {
                MarkAsChild();
            }

            #endregion

            #region Load

            /// <summary>
            /// Builds an attachment from one row of the ExecuteFetch link query, taking the columns
            /// ID, URL and LINK_ID.
            /// </summary>
            internal static Attachment NewChildAttachment(SafeDataReader dr)
            {
                var x = DataPortal.CreateChild<Attachment>();
                using (x.BypassPropertyChecks)
                {
                    x.DocId = dr.GetInt32("ID").DNz("0");
                    x.Url = dr.GetString("URL");
                    x.LinkId = dr.GetInt32("LINK_ID").DNz("0");
                }

                // Marking the child old and clean tells the list that the document already exists
                // and is unchanged, so a fetched report is not dirty because of its photos.
                x.MarkOld();
                x.MarkClean();
                x.MarkAsChild();
                return x;
            }

            #endregion

            #region Remove

            /// <summary>
            /// Removes the links of this document within the given entity code, then the document
            /// row, on the caller's connection. The links go first so that none is left pointing at
            /// a removed document.
            /// </summary>
            internal void DeleteSelf(IDbConnection cn, string pDTB)
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.Text, "DELETE FROM pbs_DOCLINK WHERE DTB='" + pDTB + "' AND DOC_ID = '" + DocId?.Replace("'", "''") + "'");
                    cm.ExecuteNonQuery();
                    cm.SetDBCommand(CommandType.Text, "DELETE FROM pbs_DOC WHERE ID = '" + DocId?.Replace("'", "''") + "'");
                    cm.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Async twin of DeleteSelf that runs its two statements through SQLCommander;
            /// RemoveAttachmentsAsync calls it with the report's DTB.
            /// </summary>
            public async Task DeleteLinkAsync(string pDTB)
            {
                await SQLCommander.RunInsertUpdateAsync("DELETE FROM pbs_DOCLINK WHERE DTB='" + pDTB + "' AND DOC_ID = '" + DocId?.Replace("'", "''") + "'");
                await SQLCommander.RunInsertUpdateAsync("DELETE FROM pbs_DOC WHERE ID = '" + DocId?.Replace("'", "''") + "'");

            }
            #endregion
            #region ISupportLocalStorage Members

            /// <summary>
            /// Attachments are not restored on their own from local storage, so this returns null;
            /// the report's own fetch loads them with ExecuteFetch.
            /// </summary>
            Task<ISupportLocalStorage?> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
            {
                return Task.FromResult<ISupportLocalStorage?>(null);
            }

            /// <summary>
            /// pObjectId is not used. The local link and document rows are found by DocId and the
            /// current entity code, and both statements run against the "Local" target.
            /// </summary>
            async Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
            {
                await SQLCommander.RunInsertUpdateAsync("DELETE FROM pbs_DOCLINK WHERE DTB='" + Ctx.EntityInfo.CurrentBECode + "' AND DOC_ID = '" + DocId?.Replace("'", "''") + "'", "Local");
                await SQLCommander.RunInsertUpdateAsync("DELETE FROM pbs_DOC WHERE ID = '" + DocId?.Replace("'", "''") + "'", "Local");
            }

            /// <summary>
            /// Copies the document and its link into local storage, first bringing the file itself
            /// down when the URL is a storage key.
            /// </summary>
            async Task ISupportLocalStorage.CopyToLocalStorageAsync()
            {
                var doc = await BO.DM.DOC.GetDOCAsync(DocId);
                // A URL that parses as a Guid is a stored file rather than a path. It is
                // downloaded to a local file, and the document's Url is pointed there before the
                // copy.
                if(Guid.TryParse(doc.Url, out _))
                {
                    var x = await SQLFileStreamService.DownloadToLocalFileAsync(doc.Url, doc.EntityCode);
                    doc.Url = x;
                }

                await (doc as ISupportLocalStorage).CopyToLocalStorageAsync();
                // The link is fetched by LinkId and copied after the document.
                await (await BO.DM.DOL.GetDOLAsync(LinkId) as ISupportLocalStorage).CopyToLocalStorageAsync();
            }
            #endregion
        }

        [Serializable]
        public partial class AttachmentList : BusinessListBase<AttachmentList, Attachment>
        {
            public AttachmentList()
            {
                // Empty default constructor
            }

            /// <summary>
            /// A null attachment is ignored instead of being added.
            /// </summary>
            public void AddPhoto(Attachment attachment)
            {
                if (attachment != null) Add(attachment);
            }

            #region Save

            /// <summary>
            /// Deletes, on the caller's connection, the rows of attachments removed from the list.
            /// It works on DeletedList, where the list keeps the removed children.
            /// </summary>
            internal void Update(IDbConnection cn, string pDTB)
            {
                foreach (Attachment p in (List<Attachment>)DeletedList)
                {
                    // Attachments that were new when removed never had rows, so only old ones are
                    // deleted.
                    if (p.IsDeleted && !p.IsNew)
                    {
                        p.DeleteSelf(cn, pDTB);
                    }
                }
            }

            #endregion
        }
        #endregion
    }
}
