/*
 * Defines a read-only CSLA business object whose fields are filled once, from a database row, from
 * a name-to-value dictionary, or with just a key, and are then only read. Each field is a
 * registered managed property with its own storage type, such as string, SmartDate, SmartFloat or
 * SmartTime. A public getter often converts that stored value to string, int or decimal for
 * callers. Every factory method first calls DataPortal.Create, which runs the empty local Create,
 * and then fills the instance: EmptyWOInfo sets only WoNum, one GetWOInfo overload runs
 * FetchObject on the reader's current row, and the other passes a dictionary to
 * JsonSerialization.PopulateObjectData. All setters are private, so once a factory returns, values
 * change only through code inside this class.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using JALRATO.SmartData;
using JALRATO.Helper;
using JALRATO.Helper.Sql;
using JALRATO.CORE;
using JALRATO.Helper.Extension;
using JALRATO.BO.RemoteData;
using JALRATO.BO.Serializer;

namespace JALRATO.BO.EAM
{
    [Serializable]
    public partial class WOInfo : Csla.ReadOnlyBase<WOInfo>, JALRATO.Interfaces.IDocLink, JALRATO.Interfaces.IInfo
        
    {
        #region " Regions "
        #region " Properties "

        /// <summary>
        /// Registers the managed property behind WoNum. RegisterProperty takes the name from the
        /// lambda, so the field and the public property must keep matching names. This static
        /// PropertyInfo is the key that the ReadProperty, LoadProperty and LoadPropertyConvert
        /// calls in this class use, and every field below follows the same pattern.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> WoNumProperty = RegisterProperty<string>(c => c.WoNum);
        
        /// <summary>
        /// Marks WoNum as the primary key and not an identity column, for data-binding tools that
        /// read System.ComponentModel metadata. The other part of the class also returns it as
        /// IInfo.Code, uses it in ToString and puts it after the '#' in the doc-link reference.
        /// </summary>
        [DataObjectField(true, false)]
        public string WoNum
        {
            // ReadProperty returns the stored string without a read-authorization check.
            // FetchObject trims trailing spaces before storing, but EmptyWOInfo stores its
            // argument as passed, so a padded key can reach this getter unchanged.
            get { return this.ReadProperty(WoNumProperty); }
            // The setter is private, so outside code cannot change the value; LoadProperty stores
            // it directly without running business or authorization rules.
            private set { LoadProperty(WoNumProperty, value); }
        }
        
        /// <summary>
        /// Stored as SmartInt32 but exposed as a plain int, so the conversion happens in the
        /// accessors and not in the stored value.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartInt32> WoSequenceProperty = RegisterProperty<SmartInt32>(c => c.WoSequence);
        
        /// <summary>
        /// Callers see a plain int; the SmartInt32 stays inside the stored field.
        /// </summary>
        public int WoSequence
        {
            // ReadPropertyConvert converts the stored SmartInt32 to int on every read, and the
            // result is not cached, so it reflects the current stored value.
            get { return this.ReadPropertyConvert<SmartInt32, int>(WoSequenceProperty); }
            // Converts an incoming int back into SmartInt32, the reverse of the getter.
            private set { this.LoadPropertyConvert<SmartInt32, int>(WoSequenceProperty, value); }
        }
        
        /// <summary>
        /// The property keeps the same spelling as its HAS_FOLOWUP column; renaming the property
        /// alone changes the name registered here but not the column that FetchObject reads.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> HasFolowupProperty = RegisterProperty<string>(c => c.HasFolowup);
        
        public string HasFolowup
        {
            get { return this.ReadProperty(HasFolowupProperty); }
            private set { LoadProperty(HasFolowupProperty, value); }
        }
        
        /// <summary>
        /// FollowupFromWo and ParentWo hold the text that FetchObject reads from FOLLOWUP_FROM_WO
        /// and PARENT_WO; nothing in this class looks these values up or validates them.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> FollowupFromWoProperty = RegisterProperty<string>(c => c.FollowupFromWo);
        
        public string FollowupFromWo
        {
            get { return this.ReadProperty(FollowupFromWoProperty); }
            private set { LoadProperty(FollowupFromWoProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> ParentWoProperty = RegisterProperty<string>(c => c.ParentWo);
        
        public string ParentWo
        {
            get { return this.ReadProperty(ParentWoProperty); }
            private set { LoadProperty(ParentWoProperty, value); }
        }
        
        /// <summary>
        /// Status is also exposed as IInfo.Status in the other part of the class, so changing its
        /// type or content affects that interface too.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        
        public string Status
        {
            get { return this.ReadProperty(StatusProperty); }
            private set { LoadProperty(StatusProperty, value); }
        }
        
        /// <summary>
        /// Stored as SmartDate but exposed as a string, so callers get display text and not a date
        /// value. Every SmartDate field in this class uses the same split.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDate> StatusDateProperty = RegisterProperty<SmartDate>(c => c.StatusDate);
        
        public string StatusDate
        {
            // Unlike the ReadProperty getters, GetProperty goes through CSLA's read-authorization
            // check before DateViewFormat turns the SmartDate into text. Every SmartDate getter
            // here follows this GetProperty-then-DateViewFormat pattern.
            get { return this.GetProperty(StatusDateProperty).DateViewFormat(); }
            // LoadPropertyConvert turns the incoming string back into a SmartDate; how the string
            // is parsed is left to that conversion and is not decided here.
            private set { this.LoadPropertyConvert<SmartDate, string>(StatusDateProperty, value); }
        }
        
        /// <summary>
        /// SmartTime is the stored type. Unlike the dates, the getter converts with
        /// ReadPropertyConvert and does not call a display-format method.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartTime> StatusTimeProperty = RegisterProperty<SmartTime>(c => c.StatusTime);
        
        public string StatusTime
        {
            get { return this.ReadPropertyConvert<SmartTime, string>(StatusTimeProperty); }
            private set { this.LoadPropertyConvert<SmartTime, string>(StatusTimeProperty, value); }
        }
        
        /// <summary>
        /// WorkType also serves as IInfo.Lookup in the other part of the class.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> WorkTypeProperty = RegisterProperty<string>(c => c.WorkType);
        
        public string WorkType
        {
            get { return this.ReadProperty(WorkTypeProperty); }
            private set { LoadProperty(WorkTypeProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> LeadCraftProperty = RegisterProperty<string>(c => c.LeadCraft);
        
        public string LeadCraft
        {
            get { return this.ReadProperty(LeadCraftProperty); }
            private set { LoadProperty(LeadCraftProperty, value); }
        }
        
        /// <summary>
        /// Descriptn keeps the abbreviated spelling of its DESCRIPTN column and is the value
        /// IInfo.Description returns.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        
        public string Descriptn
        {
            get { return this.ReadProperty(DescriptnProperty); }
            private set { LoadProperty(DescriptnProperty, value); }
        }
        
        /// <summary>
        /// EquNo and Location are separate trimmed strings read from EQU_NO and LOCATION; this
        /// class does not link them to each other.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> EquNoProperty = RegisterProperty<string>(c => c.EquNo);
        
        public string EquNo
        {
            get { return this.ReadProperty(EquNoProperty); }
            private set { LoadProperty(EquNoProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
        
        public string Location
        {
            get { return this.ReadProperty(LocationProperty); }
            private set { LoadProperty(LocationProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> JobPlanNoProperty = RegisterProperty<string>(c => c.JobPlanNo);
        
        public string JobPlanNo
        {
            get { return this.ReadProperty(JobPlanNoProperty); }
            private set { LoadProperty(JobPlanNoProperty, value); }
        }
        
        /// <summary>
        /// FailDate comes from the Int32 FAIL_DATE column and is shown as text through
        /// DateViewFormat.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDate> FailDateProperty = RegisterProperty<SmartDate>(c => c.FailDate);
        
        public string FailDate
        {
            get { return this.GetProperty(FailDateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(FailDateProperty, value); }
        }
        
        /// <summary>
        /// Unlike the other registrations, this one passes an empty friendly name and an explicit
        /// default of new SmartDate(). A fresh object from Create or EmptyWOInfo therefore starts
        /// with that value for Updated.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        
        public string Updated
        {
            // Formats like the other dates. FetchObject fills Updated from a DateTime column,
            // while StatusDate comes from an Int32 column, but both are stored as SmartDate, so
            // callers see no difference.
            get { return this.GetProperty(UpdatedProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }
        
        /// <summary>
        /// UpdatedBy is a trimmed string loaded next to the UPDATED date.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        
        public string UpdatedBy
        {
            get { return this.ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }
        
        /// <summary>
        /// SmartDuration storage is exposed as text. FetchObject fills it from the decimal
        /// EST_DURATION column, so a value goes from decimal to SmartDuration on load and from
        /// SmartDuration to string on read.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDuration> EstDurationProperty = RegisterProperty<SmartDuration>(c => c.EstDuration);
        
        public string EstDuration
        {
            get { return this.ReadPropertyConvert<SmartDuration, string>(EstDurationProperty); }
            private set { this.LoadPropertyConvert<SmartDuration, string>(EstDurationProperty, value); }
        }
        
        /// <summary>
        /// SmartFloat storage is exposed as decimal. The same pairing is used by the estimate,
        /// actual, outside-cost, conversion-rate and measurement-value fields below.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartFloat> EstLabHrsProperty = RegisterProperty<SmartFloat>(c => c.EstLabHrs);
        
        public decimal EstLabHrs
        {
            // Each read converts the stored SmartFloat to decimal. FetchObject loads it from a
            // decimal column, so a value goes decimal, then SmartFloat, then decimal on its way
            // through.
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(EstLabHrsProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(EstLabHrsProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartFloat> EstMatCostProperty = RegisterProperty<SmartFloat>(c => c.EstMatCost);
        
        public decimal EstMatCost
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(EstMatCostProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(EstMatCostProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<bool> IsMatAvailableProperty = RegisterProperty<bool>(c => c.IsMatAvailable);
        
        public bool IsMatAvailable
        {
            get { return this.ReadProperty(IsMatAvailableProperty); }
            private set { LoadProperty(IsMatAvailableProperty, value); }
        }
        
        /// <summary>
        /// EstLabCost comes after IsMatAvailable in the property list but is loaded right after
        /// EstMatCost in FetchObject; the order of properties here has no effect on loading.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartFloat> EstLabCostProperty = RegisterProperty<SmartFloat>(c => c.EstLabCost);
        
        public decimal EstLabCost
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(EstLabCostProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(EstLabCostProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartFloat> EstToolCostProperty = RegisterProperty<SmartFloat>(c => c.EstToolCost);
        
        public decimal EstToolCost
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(EstToolCostProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(EstToolCostProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> PmNumProperty = RegisterProperty<string>(c => c.PmNum);
        
        public string PmNum
        {
            get { return this.ReadProperty(PmNumProperty); }
            private set { LoadProperty(PmNumProperty, value); }
        }
        
        /// <summary>
        /// ActLabHrs, ActMatCost and ActToolCost share the SmartFloat-to-decimal pattern and are
        /// read from decimal columns.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartFloat> ActLabHrsProperty = RegisterProperty<SmartFloat>(c => c.ActLabHrs);
        
        public decimal ActLabHrs
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(ActLabHrsProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(ActLabHrsProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartFloat> ActMatCostProperty = RegisterProperty<SmartFloat>(c => c.ActMatCost);
        
        public decimal ActMatCost
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(ActMatCostProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(ActMatCostProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartFloat> ActToolCostProperty = RegisterProperty<SmartFloat>(c => c.ActToolCost);
        
        public decimal ActToolCost
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(ActToolCostProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(ActToolCostProperty, value); }
        }
        
        /// <summary>
        /// HasChildren, like HasFolowup, is kept as a string and not a bool, so callers compare
        /// text values.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> HasChildrenProperty = RegisterProperty<string>(c => c.HasChildren);
        
        public string HasChildren
        {
            get { return this.ReadProperty(HasChildrenProperty); }
            private set { LoadProperty(HasChildrenProperty, value); }
        }
        
        /// <summary>
        /// OutLabCost, OutMatCost and OutToolCost use the same SmartFloat storage as the estimate
        /// fields and are read from decimal columns.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartFloat> OutLabCostProperty = RegisterProperty<SmartFloat>(c => c.OutLabCost);
        
        public decimal OutLabCost
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(OutLabCostProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(OutLabCostProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartFloat> OutMatCostProperty = RegisterProperty<SmartFloat>(c => c.OutMatCost);
        
        public decimal OutMatCost
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(OutMatCostProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(OutMatCostProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartFloat> OutToolCostProperty = RegisterProperty<SmartFloat>(c => c.OutToolCost);
        
        public decimal OutToolCost
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(OutToolCostProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(OutToolCostProperty, value); }
        }
        
        /// <summary>
        /// CtrNo, ConvCode and Vendor are plain trimmed strings.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> CtrNoProperty = RegisterProperty<string>(c => c.CtrNo);
        
        public string CtrNo
        {
            get { return this.ReadProperty(CtrNoProperty); }
            private set { LoadProperty(CtrNoProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> ConvCodeProperty = RegisterProperty<string>(c => c.ConvCode);
        
        public string ConvCode
        {
            get { return this.ReadProperty(ConvCodeProperty); }
            private set { LoadProperty(ConvCodeProperty, value); }
        }
        
        /// <summary>
        /// ConvRate is a SmartFloat exposed as decimal next to the ConvCode string; this class
        /// stores both but does no calculation with them.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartFloat> ConvRateProperty = RegisterProperty<SmartFloat>(c => c.ConvRate);
        
        public decimal ConvRate
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(ConvRateProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(ConvRateProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> VendorProperty = RegisterProperty<string>(c => c.Vendor);
        
        public string Vendor
        {
            get { return this.ReadProperty(VendorProperty); }
            private set { LoadProperty(VendorProperty, value); }
        }
        
        /// <summary>
        /// WoPriority is stored as int but exposed as string, the reverse of WoSequence, so callers
        /// get text while the stored value stays numeric.
        /// </summary>
        public static readonly Csla.PropertyInfo<int> WoPriorityProperty = RegisterProperty<int>(c => c.WoPriority);
        
        public string WoPriority
        {
            // The int is formatted with ToString on each read; a stored 3 comes back as "3", and
            // the default 0 comes back as "0".
            get { return this.ReadProperty(WoPriorityProperty).ToString(); }
            // The ToInteger extension turns the string back into an int before storing, so the
            // stored field holds an int and not text.
            private set { this.LoadProperty(WoPriorityProperty, value.ToInteger()); }
        }
        
        /// <summary>
        /// Target dates are stored as SmartDate and loaded from Int32 columns in FetchObject. The
        /// actual and scheduled dates below come from DateTime columns instead.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDate> TargComplDateProperty = RegisterProperty<SmartDate>(c => c.TargComplDate);
        
        public string TargComplDate
        {
            get { return this.GetProperty(TargComplDateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(TargComplDateProperty, value); }
        }
        
        /// <summary>
        /// TargStartDate is read from TARG_START_DATE, an Int32 column, right after
        /// TARG_COMPL_DATE.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDate> TargStartDateProperty = RegisterProperty<SmartDate>(c => c.TargStartDate);
        
        public string TargStartDate
        {
            get { return this.GetProperty(TargStartDateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(TargStartDateProperty, value); }
        }
        
        /// <summary>
        /// ActStart, ActFinish, SchedStart and SchedFinish are filled from DateTime columns but
        /// show the same text format as the dates that come from integer columns.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDate> ActStartProperty = RegisterProperty<SmartDate>(c => c.ActStart);
        
        public string ActStart
        {
            get { return this.GetProperty(ActStartProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(ActStartProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartDate> ActFinishProperty = RegisterProperty<SmartDate>(c => c.ActFinish);
        
        public string ActFinish
        {
            get { return this.GetProperty(ActFinishProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(ActFinishProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartDate> SchedStartProperty = RegisterProperty<SmartDate>(c => c.SchedStart);
        
        public string SchedStart
        {
            get { return this.GetProperty(SchedStartProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(SchedStartProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartDate> SchedFinishProperty = RegisterProperty<SmartDate>(c => c.SchedFinish);
        
        public string SchedFinish
        {
            get { return this.GetProperty(SchedFinishProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(SchedFinishProperty, value); }
        }
        
        /// <summary>
        /// CrewId, Supervisor and Inspector are plain trimmed strings; nothing here resolves them
        /// to other records.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> CrewIdProperty = RegisterProperty<string>(c => c.CrewId);
        
        public string CrewId
        {
            get { return this.ReadProperty(CrewIdProperty); }
            private set { LoadProperty(CrewIdProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> SupervisorProperty = RegisterProperty<string>(c => c.Supervisor);
        
        public string Supervisor
        {
            get { return this.ReadProperty(SupervisorProperty); }
            private set { LoadProperty(SupervisorProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> InspectorProperty = RegisterProperty<string>(c => c.Inspector);
        
        public string Inspector
        {
            get { return this.ReadProperty(InspectorProperty); }
            private set { LoadProperty(InspectorProperty, value); }
        }
        
        /// <summary>
        /// NcWo0 to NcWo9 are ten parallel string fields, one for each column NC_WO0 to NC_WO9.
        /// Adding or removing one means changing its registration, its property and its FetchObject
        /// line together.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> NcWo0Property = RegisterProperty<string>(c => c.NcWo0);
        
        public string NcWo0
        {
            get { return this.ReadProperty(NcWo0Property); }
            private set { LoadProperty(NcWo0Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> NcWo1Property = RegisterProperty<string>(c => c.NcWo1);
        
        public string NcWo1
        {
            get { return this.ReadProperty(NcWo1Property); }
            private set { LoadProperty(NcWo1Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> NcWo2Property = RegisterProperty<string>(c => c.NcWo2);
        
        public string NcWo2
        {
            get { return this.ReadProperty(NcWo2Property); }
            private set { LoadProperty(NcWo2Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> NcWo3Property = RegisterProperty<string>(c => c.NcWo3);
        
        public string NcWo3
        {
            get { return this.ReadProperty(NcWo3Property); }
            private set { LoadProperty(NcWo3Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> NcWo4Property = RegisterProperty<string>(c => c.NcWo4);
        
        public string NcWo4
        {
            get { return this.ReadProperty(NcWo4Property); }
            private set { LoadProperty(NcWo4Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> NcWo5Property = RegisterProperty<string>(c => c.NcWo5);
        
        public string NcWo5
        {
            get { return this.ReadProperty(NcWo5Property); }
            private set { LoadProperty(NcWo5Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> NcWo6Property = RegisterProperty<string>(c => c.NcWo6);
        
        public string NcWo6
        {
            get { return this.ReadProperty(NcWo6Property); }
            private set { LoadProperty(NcWo6Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> NcWo7Property = RegisterProperty<string>(c => c.NcWo7);
        
        public string NcWo7
        {
            get { return this.ReadProperty(NcWo7Property); }
            private set { LoadProperty(NcWo7Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> NcWo8Property = RegisterProperty<string>(c => c.NcWo8);
        
        public string NcWo8
        {
            get { return this.ReadProperty(NcWo8Property); }
            private set { LoadProperty(NcWo8Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> NcWo9Property = RegisterProperty<string>(c => c.NcWo9);
        
        public string NcWo9
        {
            get { return this.ReadProperty(NcWo9Property); }
            private set { LoadProperty(NcWo9Property, value); }
        }
        
        /// <summary>
        /// The three PM date fields share the SmartDate-to-text pattern and are all loaded from
        /// Int32 columns.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDate> PmDuedateProperty = RegisterProperty<SmartDate>(c => c.PmDuedate);
        
        public string PmDuedate
        {
            get { return this.GetProperty(PmDuedateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(PmDuedateProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartDate> PmExtDuedateProperty = RegisterProperty<SmartDate>(c => c.PmExtDuedate);
        
        public string PmExtDuedate
        {
            get { return this.GetProperty(PmExtDuedateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(PmExtDuedateProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartDate> PmNextDuedateProperty = RegisterProperty<SmartDate>(c => c.PmNextDuedate);
        
        public string PmNextDuedate
        {
            get { return this.GetProperty(PmNextDuedateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(PmNextDuedateProperty, value); }
        }
        
        /// <summary>
        /// MeasurementValue, MeasureDate, Observation and PointNum are each loaded from their own
        /// column in FetchObject; this class does not relate them further.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartFloat> MeasurementValueProperty = RegisterProperty<SmartFloat>(c => c.MeasurementValue);
        
        public decimal MeasurementValue
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(MeasurementValueProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(MeasurementValueProperty, value); }
        }
        
        /// <summary>
        /// MeasureDate is a SmartDate filled from an Int32 column and shown as text.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDate> MeasureDateProperty = RegisterProperty<SmartDate>(c => c.MeasureDate);
        
        public string MeasureDate
        {
            get { return this.GetProperty(MeasureDateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(MeasureDateProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> ObservationProperty = RegisterProperty<string>(c => c.Observation);
        
        public string Observation
        {
            get { return this.ReadProperty(ObservationProperty); }
            private set { LoadProperty(ObservationProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> PointNumProperty = RegisterProperty<string>(c => c.PointNum);
        
        public string PointNum
        {
            get { return this.ReadProperty(PointNumProperty); }
            private set { LoadProperty(PointNumProperty, value); }
        }
        
        /// <summary>
        /// GeneratedForPo is a trimmed string from GENERATED_FOR_PO; this class does not resolve
        /// it.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> GeneratedForPoProperty = RegisterProperty<string>(c => c.GeneratedForPo);
        
        public string GeneratedForPo
        {
            get { return this.ReadProperty(GeneratedForPoProperty); }
            private set { LoadProperty(GeneratedForPoProperty, value); }
        }
        
        /// <summary>
        /// WoExtDesc1 to WoExtDesc5 are five parallel text fields, each mapped to its own
        /// WO_EXT_DESC column.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> WoExtDesc1Property = RegisterProperty<string>(c => c.WoExtDesc1);
        
        public string WoExtDesc1
        {
            get { return this.ReadProperty(WoExtDesc1Property); }
            private set { LoadProperty(WoExtDesc1Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> WoExtDesc2Property = RegisterProperty<string>(c => c.WoExtDesc2);
        
        public string WoExtDesc2
        {
            get { return this.ReadProperty(WoExtDesc2Property); }
            private set { LoadProperty(WoExtDesc2Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> WoExtDesc3Property = RegisterProperty<string>(c => c.WoExtDesc3);
        
        public string WoExtDesc3
        {
            get { return this.ReadProperty(WoExtDesc3Property); }
            private set { LoadProperty(WoExtDesc3Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> WoExtDesc4Property = RegisterProperty<string>(c => c.WoExtDesc4);
        
        public string WoExtDesc4
        {
            get { return this.ReadProperty(WoExtDesc4Property); }
            private set { LoadProperty(WoExtDesc4Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> WoExtDesc5Property = RegisterProperty<string>(c => c.WoExtDesc5);
        
        public string WoExtDesc5
        {
            get { return this.ReadProperty(WoExtDesc5Property); }
            private set { LoadProperty(WoExtDesc5Property, value); }
        }
        
        /// <summary>
        /// WoExtDate1 to WoExtDate5 follow the SmartDate pattern and are loaded from Int32 columns.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDate> WoExtDate1Property = RegisterProperty<SmartDate>(c => c.WoExtDate1);
        
        public string WoExtDate1
        {
            get { return this.GetProperty(WoExtDate1Property).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(WoExtDate1Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartDate> WoExtDate2Property = RegisterProperty<SmartDate>(c => c.WoExtDate2);
        
        public string WoExtDate2
        {
            get { return this.GetProperty(WoExtDate2Property).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(WoExtDate2Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartDate> WoExtDate3Property = RegisterProperty<SmartDate>(c => c.WoExtDate3);
        
        public string WoExtDate3
        {
            get { return this.GetProperty(WoExtDate3Property).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(WoExtDate3Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartDate> WoExtDate4Property = RegisterProperty<SmartDate>(c => c.WoExtDate4);
        
        public string WoExtDate4
        {
            get { return this.GetProperty(WoExtDate4Property).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(WoExtDate4Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartDate> WoExtDate5Property = RegisterProperty<SmartDate>(c => c.WoExtDate5);
        
        public string WoExtDate5
        {
            get { return this.GetProperty(WoExtDate5Property).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(WoExtDate5Property, value); }
        }
        
        /// <summary>
        /// Unlike the SmartFloat fields, the extra values are stored as a plain decimal, yet they
        /// are exposed as string and not as decimal.
        /// </summary>
        public static readonly Csla.PropertyInfo<decimal> WoExtVal1Property = RegisterProperty<decimal>(c => c.WoExtVal1);
        
        public string WoExtVal1
        {
            // Each read converts the decimal to string, and the setter converts a string back to
            // decimal. Because storage is decimal, FetchObject can load these fields with plain
            // LoadProperty.
            get { return this.ReadPropertyConvert<decimal, string>(WoExtVal1Property); }
            private set { this.LoadPropertyConvert<decimal, string>(WoExtVal1Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<decimal> WoExtVal2Property = RegisterProperty<decimal>(c => c.WoExtVal2);
        
        public string WoExtVal2
        {
            get { return this.ReadPropertyConvert<decimal, string>(WoExtVal2Property); }
            private set { this.LoadPropertyConvert<decimal, string>(WoExtVal2Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<decimal> WoExtVal3Property = RegisterProperty<decimal>(c => c.WoExtVal3);
        
        public string WoExtVal3
        {
            get { return this.ReadPropertyConvert<decimal, string>(WoExtVal3Property); }
            private set { this.LoadPropertyConvert<decimal, string>(WoExtVal3Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<decimal> WoExtVal4Property = RegisterProperty<decimal>(c => c.WoExtVal4);
        
        public string WoExtVal4
        {
            get { return this.ReadPropertyConvert<decimal, string>(WoExtVal4Property); }
            private set { this.LoadPropertyConvert<decimal, string>(WoExtVal4Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<decimal> WoExtVal5Property = RegisterProperty<decimal>(c => c.WoExtVal5);
        
        public string WoExtVal5
        {
            get { return this.ReadPropertyConvert<decimal, string>(WoExtVal5Property); }
            private set { this.LoadPropertyConvert<decimal, string>(WoExtVal5Property, value); }
        }
        
        public static readonly Csla.PropertyInfo<string> WoNotesProperty = RegisterProperty<string>(c => c.WoNotes);
        
        public string WoNotes
        {
            get { return this.ReadProperty(WoNotesProperty); }
            private set { LoadProperty(WoNotesProperty, value); }
        }
        
        /// <summary>
        /// ReportedBy holds the trimmed REPORTED_BY text.
        /// </summary>
        public static readonly Csla.PropertyInfo<string> ReportedByProperty = RegisterProperty<string>(c => c.ReportedBy);
        
        public string ReportedBy
        {
            get { return this.ReadProperty(ReportedByProperty); }
            private set { LoadProperty(ReportedByProperty, value); }
        }
        
        /// <summary>
        /// ReportedDate and ReportedTime are kept as a separate SmartDate and SmartTime, each from
        /// its own Int32 column, in the same way as StatusDate and StatusTime.
        /// </summary>
        public static readonly Csla.PropertyInfo<SmartDate> ReportedDateProperty = RegisterProperty<SmartDate>(c => c.ReportedDate);
        
        public string ReportedDate
        {
            get { return this.GetProperty(ReportedDateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(ReportedDateProperty, value); }
        }
        
        public static readonly Csla.PropertyInfo<SmartTime> ReportedTimeProperty = RegisterProperty<SmartTime>(c => c.ReportedTime);
        
        public string ReportedTime
        {
            get { return this.ReadPropertyConvert<SmartTime, string>(ReportedTimeProperty); }
            private set { this.LoadPropertyConvert<SmartTime, string>(ReportedTimeProperty, value); }
        }
        
        
        #endregion
        #endregion

        #region " Object Factory "
        /// <summary>
        /// DataPortal.Create calls this method. RunLocal keeps that call in the client process
        /// instead of sending it through a remote data portal. The body is empty, so a new instance
        /// holds only the registered defaults until a factory method fills it.
        /// </summary>
        [Csla.RunLocal]
        [Csla.Create]
        private void Create()
        {
            
        }


        /// <summary>
        /// Builds an instance that carries only a key. Called with no argument, the key is an empty
        /// string; every other field keeps its Create default.
        /// </summary>
        internal static WOInfo EmptyWOInfo(string pWoNum = "")
        {
            // DataPortal.Create runs the local Create above, so the instance has its registered
            // defaults before the key is set.
            var info = Csla.DataPortal.Create<WOInfo>();
            // The key is stored as given, without the TrimEnd that FetchObject applies.
            info.LoadPropertyConvert(WoNumProperty, pWoNum);
            return info;
        }

        /// <summary>
        /// Builds an instance from the row the reader is currently on. The caller must already have
        /// called Read and still owns the reader; this method neither advances nor closes it.
        /// </summary>
        internal static WOInfo GetWOInfo(Csla.Data.SafeDataReader dr)
        {
            // Starts from a Create instance, so any property that FetchObject does not load keeps
            // its registered default.
            var info = Csla.DataPortal.Create<WOInfo>();
            info.FetchObject(dr);
            return info;
        }
        
        /// <summary>
        /// Builds an instance from a name-to-value dictionary; JsonSerialization.PopulateObjectData
        /// matches keys to properties, not this class.
        /// </summary>
        internal static WOInfo GetWOInfo(Dictionary<string, object> pDic)
        {
            var info = Csla.DataPortal.Create<WOInfo>();
            JsonSerialization.PopulateObjectData(info, pDic);
            return info;
        }
        
        #endregion



        #region " Fetch "
        /// <summary>
        /// Copies one reader row into the managed properties by column name. SafeDataReader returns
        /// an empty string, zero or a default value for a NULL column, so TrimEnd does not receive
        /// null. A column name that is not in the result set makes the name lookup throw.
        /// </summary>
        private void FetchObject(Csla.Data.SafeDataReader dr)
        {
            // value properties
            LoadProperty(WoNumProperty, dr.GetString("WO_NUM").TrimEnd());
            // WO_SEQUENCE is read as Int32 and converted into the SmartInt32 storage type.
            LoadPropertyConvert(WoSequenceProperty, dr.GetInt32("WO_SEQUENCE"));
            LoadProperty(HasFolowupProperty, dr.GetString("HAS_FOLOWUP").TrimEnd());
            LoadProperty(FollowupFromWoProperty, dr.GetString("FOLLOWUP_FROM_WO").TrimEnd());
            LoadProperty(ParentWoProperty, dr.GetString("PARENT_WO").TrimEnd());
            LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
            // STATUS_DATE and STATUS_TIME are read as Int32 and converted into SmartDate and
            // SmartTime; the conversion from integer is left to LoadPropertyConvert and those
            // types.
            LoadPropertyConvert(StatusDateProperty, dr.GetInt32("STATUS_DATE"));
            LoadPropertyConvert(StatusTimeProperty, dr.GetInt32("STATUS_TIME"));
            LoadProperty(WorkTypeProperty, dr.GetString("WORK_TYPE").TrimEnd());
            LoadProperty(LeadCraftProperty, dr.GetString("LEAD_CRAFT").TrimEnd());
            LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
            LoadProperty(EquNoProperty, dr.GetString("EQU_NO").TrimEnd());
            LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
            LoadProperty(JobPlanNoProperty, dr.GetString("JOB_PLAN_NO").TrimEnd());
            LoadPropertyConvert(FailDateProperty, dr.GetInt32("FAIL_DATE"));
            // UPDATED is read as DateTime, unlike the Int32 date columns, and converted into the
            // same SmartDate storage.
            LoadPropertyConvert(UpdatedProperty, dr.GetDateTime("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            // EST_DURATION is read as decimal and converted into SmartDuration; the cost and hour
            // columns after it are decimals converted into SmartFloat.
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
            LoadProperty(CtrNoProperty, dr.GetString("CTR_NO").TrimEnd());
            LoadProperty(ConvCodeProperty, dr.GetString("CONV_CODE").TrimEnd());
            LoadPropertyConvert(ConvRateProperty, dr.GetDecimal("CONV_RATE"));
            LoadProperty(VendorProperty, dr.GetString("VENDOR").TrimEnd());
            // WO_PRIORITY needs no conversion here because the stored type is int; the string view
            // is made only in the getter.
            LoadProperty(WoPriorityProperty, dr.GetInt32("WO_PRIORITY"));
            LoadPropertyConvert(TargComplDateProperty, dr.GetInt32("TARG_COMPL_DATE"));
            LoadPropertyConvert(TargStartDateProperty, dr.GetInt32("TARG_START_DATE"));
            // These four columns are DateTime and are converted into SmartDate, like UPDATED.
            LoadPropertyConvert(ActStartProperty, dr.GetDateTime("ACT_START"));
            LoadPropertyConvert(ActFinishProperty, dr.GetDateTime("ACT_FINISH"));
            LoadPropertyConvert(SchedStartProperty, dr.GetDateTime("SCHED_START"));
            LoadPropertyConvert(SchedFinishProperty, dr.GetDateTime("SCHED_FINISH"));
            LoadProperty(CrewIdProperty, dr.GetString("CREW_ID").TrimEnd());
            LoadProperty(SupervisorProperty, dr.GetString("SUPERVISOR").TrimEnd());
            LoadProperty(InspectorProperty, dr.GetString("INSPECTOR").TrimEnd());
            // The ten NC_WO columns load in index order, each trimmed like the other strings.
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
            // The PM due dates and, below, MEASURE_DATE come from Int32 columns, like STATUS_DATE.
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
            // The extra values are stored as decimal, so LoadProperty takes the reader's decimal
            // as it is; the string view is made only in the getter.
            LoadProperty(WoExtVal1Property, dr.GetDecimal("WO_EXT_VAL1"));
            LoadProperty(WoExtVal2Property, dr.GetDecimal("WO_EXT_VAL2"));
            LoadProperty(WoExtVal3Property, dr.GetDecimal("WO_EXT_VAL3"));
            LoadProperty(WoExtVal4Property, dr.GetDecimal("WO_EXT_VAL4"));
            LoadProperty(WoExtVal5Property, dr.GetDecimal("WO_EXT_VAL5"));
            LoadProperty(WoNotesProperty, dr.GetString("WO_NOTES").TrimEnd());
            LoadProperty(ReportedByProperty, dr.GetString("REPORTED_BY").TrimEnd());
            LoadPropertyConvert(ReportedDateProperty, dr.GetInt32("REPORTED_DATE"));
            // Each load sets only its own property, so the order of these lines does not change
            // the result. If a column lookup throws partway through, the properties loaded before
            // it stay set.
            LoadPropertyConvert(ReportedTimeProperty, dr.GetInt32("REPORTED_TIME"));
        }
        #endregion



    }
}
