/*
 * Holds one read-only report record as a CSLA read-only business object: report number, status,
 * work type, equipment, location, dates, priority, people and ten NC_WO slots. Instances are built
 * only by the internal factories. Each factory calls DataPortal.Create, which runs the empty local
 * Create, then fills the values from a SafeDataReader row, from a dictionary, or with just a
 * report number. Values go through LoadProperty into the registered PropertyInfo fields at the
 * bottom, and the public getters read them back, turning dates, time and priority into text. The
 * explicit IInfo and IDocLink members expose the same data under generic names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Csla;
using Csla.Data;
using Csla.Serialization;
using System.ComponentModel;
using System.Data;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using JALRATO.Database.Sqlite;
using JALRATO.Helper.Extension;
using JALRATO.Database.Interface;

namespace JALRATO.BO.EAM
{
    /// <summary>
    /// Serializable lets CSLA copy the object across the data portal. ReadOnlyBase gives it no edit
    /// or save support, so every setter is private and values come only from the factories.
    /// </summary>
    [Serializable]
    public class FREPInfo : ReadOnlyBase<FREPInfo>, IDocLink,IInfo
    {

        #region Business Methods

        /// <summary>
        /// These members are explicit, so they are reached only through an IInfo reference. They
        /// map the generic code, description, lookup and status onto ReportNo, Descriptn, WorkType
        /// and Status.
        /// </summary>
        string IInfo.Code { get { return ReportNo; } }
        string IInfo.Description { get { return Descriptn; } }
        string IInfo.Lookup { get { return WorkType; } }
        string IInfo.Status { get { return Status; } }

        /// <summary>
        /// Marks ReportNo as the primary key for data binding (primary key true, identity false).
        /// ToString and the document link reference are both built from it.
        /// </summary>
        [DataObjectField(true, false)]
        public string ReportNo
        {
            // ReadProperty returns the stored value without the read authorization check that
            // GetProperty makes. LoadProperty in the private setter also skips rules.
            get { return ReadProperty(ReportNoProperty); }
            private set { LoadProperty(ReportNoProperty, value); }
        }

        public string HasFolowup
        {
            get { return ReadProperty(HasFolowupProperty); }
            private set { LoadProperty(HasFolowupProperty, value); }
        }

        public string FollowupFrom
        {
            get { return ReadProperty(FollowupFromProperty); }
            private set { LoadProperty(FollowupFromProperty, value); }
        }

        public string Status
        {
            get { return ReadProperty(StatusProperty); }
            private set { LoadProperty(StatusProperty, value); }
        }

        public string WorkType
        {
            get { return ReadProperty(WorkTypeProperty); }
            private set { LoadProperty(WorkTypeProperty, value); }
        }

        public string Descriptn
        {
            get { return ReadProperty(DescriptnProperty); }
            private set { LoadProperty(DescriptnProperty, value); }
        }

        public string EquNo
        {
            get { return ReadProperty(EquNoProperty); }
            private set { LoadProperty(EquNoProperty, value); }
        }

        public string Location
        {
            get { return ReadProperty(LocationProperty); }
            private set { LoadProperty(LocationProperty, value); }
        }

        public string FailDate
        {
            // The date is held as a SmartDate and rendered to text only on read, through the
            // DateViewFormat helper. Unlike the plain text properties, this getter goes through
            // GetProperty, so CSLA read authorization applies. The setter parses text back into a
            // SmartDate.
            get { return GetProperty(FailDateProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(FailDateProperty, value); }
        }

        public string Updated
        {
            // Updated is registered with an empty SmartDate as its default, so an object that was
            // never fetched shows that empty date's formatting.
            get { return GetProperty(UpdatedProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        public string CtrNo
        {
            get { return ReadProperty(CtrNoProperty); }
            private set { LoadProperty(CtrNoProperty, value); }
        }

        public string WoPriority
        {
            // Priority is stored as an int and exposed as text, so a stored 3 reads as "3". The
            // setter converts text back with the ToInteger helper.
            get { return ReadProperty(WoPriorityProperty).ToString(); }
            private set { LoadProperty(WoPriorityProperty, value.ToInteger()); }
        }

        public string Supervisor
        {
            get { return ReadProperty(SupervisorProperty); }
            private set { LoadProperty(SupervisorProperty, value); }
        }

        public string Inspector
        {
            get { return ReadProperty(InspectorProperty); }
            private set { LoadProperty(InspectorProperty, value); }
        }

        /// <summary>
        /// NcWo0 to NcWo9 are ten parallel text slots, filled from columns NC_WO0 to NC_WO9 in
        /// FetchObject.
        /// </summary>
        public string NcWo0
        {
            get { return ReadProperty(NcWo0Property); }
            private set { LoadProperty(NcWo0Property, value); }
        }

        public string NcWo1
        {
            get { return ReadProperty(NcWo1Property); }
            private set { LoadProperty(NcWo1Property, value); }
        }

        public string NcWo2
        {
            get { return ReadProperty(NcWo2Property); }
            private set { LoadProperty(NcWo2Property, value); }
        }

        public string NcWo3
        {
            get { return ReadProperty(NcWo3Property); }
            private set { LoadProperty(NcWo3Property, value); }
        }

        public string NcWo4
        {
            get { return ReadProperty(NcWo4Property); }
            private set { LoadProperty(NcWo4Property, value); }
        }

        public string NcWo5
        {
            get { return ReadProperty(NcWo5Property); }
            private set { LoadProperty(NcWo5Property, value); }
        }

        public string NcWo6
        {
            get { return ReadProperty(NcWo6Property); }
            private set { LoadProperty(NcWo6Property, value); }
        }

        public string NcWo7
        {
            get { return ReadProperty(NcWo7Property); }
            private set { LoadProperty(NcWo7Property, value); }
        }

        public string NcWo8
        {
            get { return ReadProperty(NcWo8Property); }
            private set { LoadProperty(NcWo8Property, value); }
        }

        public string NcWo9
        {
            get { return ReadProperty(NcWo9Property); }
            private set { LoadProperty(NcWo9Property, value); }
        }

        public string Observation
        {
            get { return ReadProperty(ObservationProperty); }
            private set { LoadProperty(ObservationProperty, value); }
        }

        public string ReportedBy
        {
            get { return ReadProperty(ReportedByProperty); }
            private set { LoadProperty(ReportedByProperty, value); }
        }

        public string ReportedDate
        {
            get { return GetProperty(ReportedDateProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ReportedDateProperty, value); }
        }

        public string ReportedTime
        {
            // The time is held as a SmartTime and converted to text on every read through
            // ReadPropertyConvert, with no authorization check, unlike the date getters.
            get { return ReadPropertyConvert<SmartTime, string>(ReportedTimeProperty); }
            private set { LoadPropertyConvert<SmartTime, string>(ReportedTimeProperty, value); }
        }

        #endregion

        #region Factor Methods

        /// <summary>
        /// Gives DataPortal.Create and the serializer a parameterless way to build the object.
        /// </summary>
        public FREPInfo()
        { }

        public override string ToString()
        {
            // Report numbers set through EmptyFREPInfo or the dictionary path are not trimmed, so
            // the display text trims trailing blanks itself.
            return ReportNo.TrimEnd();
        }

        #endregion

        #region Data Access & Factory Methodss

        /// <summary>
        /// RunLocal keeps DataPortal.Create in the calling process. Nothing is initialized here
        /// because the factory that called Create loads every value afterwards.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        { /* nothing to do */ }

        /// <summary>
        /// Builds a placeholder that holds only a report number, empty by default. Every other
        /// field keeps its registered default. The number is loaded exactly as given, without the
        /// trimming that FetchObject applies.
        /// </summary>
        internal static FREPInfo EmptyFREPInfo(string pReportNo = "")
        {
            FREPInfo lSuccess = DataPortal.Create<FREPInfo>();
            lSuccess.LoadPropertyConvert<string, string>(ReportNoProperty, pReportNo);
            return lSuccess;
        }

        /// <summary>
        /// Turns the reader's current row into an object. The caller keeps ownership of the reader
        /// and must have moved it onto a row first.
        /// </summary>
        internal static FREPInfo GetFREPInfo(SafeDataReader dr)
        {
            FREPInfo lSuccess = DataPortal.Create<FREPInfo>();
            lSuccess.FetchObject(dr);
            return lSuccess;
        }

        /// <summary>
        /// Fills the object from a dictionary through the JSON serialization helper, so which
        /// fields get values depends on the keys present. This path bypasses FetchObject and its
        /// trimming.
        /// </summary>
        internal static FREPInfo GetFREPInfo(Dictionary<string, object> pDic)
        {
            FREPInfo lSuccess = DataPortal.Create<FREPInfo>();
            Serializer.JsonSerialization.PopulateObjectData(lSuccess, pDic);
            return lSuccess;
        }

        /// <summary>
        /// Reads every column by name, so each of these columns must be in the result set.
        /// SafeDataReader returns empty text for null strings, so TrimEnd never sees null. Text is
        /// right-trimmed, so a padded "A12  " is stored as "A12". The integer date and time columns
        /// are turned into SmartDate and SmartTime by LoadPropertyConvert.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            LoadProperty(ReportNoProperty, dr.GetString("WO_NUM").TrimEnd());
            LoadProperty(HasFolowupProperty, dr.GetString("HAS_FOLOWUP").TrimEnd());
            LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
            LoadProperty(WorkTypeProperty, dr.GetString("WORK_TYPE").TrimEnd());
            LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
            LoadProperty(EquNoProperty, dr.GetString("EQU_NO").TrimEnd());
            LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(FailDateProperty, dr.GetInt32("FAIL_DATE"));
            // UPDATED is read as a DateTime through the Sqlite reader helper rather than as an
            // integer like the other dates, then converted to a SmartDate.
            LoadPropertyConvert<SmartDate, DateTime>(UpdatedProperty, SqliteDataReader.ReadDateTime(dr, "UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            LoadProperty(CtrNoProperty, dr.GetString("CTR_NO").TrimEnd());
            // Priority is kept as an int here. Only the WoPriority getter turns it into text.
            LoadProperty(WoPriorityProperty, dr.GetInt32("WO_PRIORITY"));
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
            LoadProperty(ObservationProperty, dr.GetString("OBSERVATION").TrimEnd());
            LoadProperty(ReportedByProperty, dr.GetString("REPORTED_BY").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(ReportedDateProperty, dr.GetInt32("REPORTED_DATE"));
            LoadPropertyConvert<SmartTime, int>(ReportedTimeProperty, dr.GetInt32("REPORTED_TIME"));
        }

        #endregion



        /// <summary>
        /// The fixed type code for this kind of record, which is also the prefix GetDocLinkRef puts
        /// in front of the report number.
        /// </summary>
        string IDocLink.GetDocType()
        {
            return "WOR";
        }

        string IDocLink.GetDocLinkRef()
        {
            // Joins the type code and report number, so report "1234" gives "WOR#1234". The number
            // is not trimmed here, so trailing blanks from the dictionary or EmptyFREPInfo paths
            // carry into the reference.
            return "WOR#" + ReportNo;
        }


        /// <summary>
        /// Static property metadata shared by all instances. CSLA stores each backing value under
        /// these keys, and each lambda ties the key to its public property name.
        /// </summary>
        public static readonly PropertyInfo<string> ReportNoProperty = RegisterProperty<string>(c => c.ReportNo);
        public static readonly PropertyInfo<string> HasFolowupProperty = RegisterProperty<string>(c => c.HasFolowup);
        public static readonly PropertyInfo<string> FollowupFromProperty = RegisterProperty<string>(c => c.FollowupFrom);
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public static readonly PropertyInfo<string> WorkTypeProperty = RegisterProperty<string>(c => c.WorkType);
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        public static readonly PropertyInfo<string> EquNoProperty = RegisterProperty<string>(c => c.EquNo);
        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
        /// <summary>
        /// The date fields are registered as SmartDate even though their public properties are
        /// text. The getters and setters convert between the two.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> FailDateProperty = RegisterProperty<SmartDate>(c => c.FailDate);
        /// <summary>
        /// Updated is the only property given an explicit default, an empty SmartDate, with an
        /// empty friendly name.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public static readonly PropertyInfo<string> CtrNoProperty = RegisterProperty<string>(c => c.CtrNo);
        /// <summary>
        /// Stored as int, while the public WoPriority property is a string.
        /// </summary>
        public static readonly PropertyInfo<int> WoPriorityProperty = RegisterProperty<int>(c => c.WoPriority);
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
        public static readonly PropertyInfo<string> ObservationProperty = RegisterProperty<string>(c => c.Observation);
        public static readonly PropertyInfo<string> ReportedByProperty = RegisterProperty<string>(c => c.ReportedBy);
        public static readonly PropertyInfo<SmartDate> ReportedDateProperty = RegisterProperty<SmartDate>(c => c.ReportedDate);
        /// <summary>
        /// Stored as SmartTime, converted to and from text by ReportedTime's getter and setter.
        /// </summary>
        public static readonly PropertyInfo<SmartTime> ReportedTimeProperty = RegisterProperty<SmartTime>(c => c.ReportedTime);


    }
}
