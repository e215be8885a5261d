/*
 * Holds one feedback record as a read-only CSLA object and fills it from a data reader row, a
 * dictionary, or just a line number. The record covers project, property, customer and resident
 * identifiers, feedback details, process dates, assignment, ten NcFb text fields, five extension
 * date and description pairs, and update stamps. Each instance starts empty through
 * DataPortal.Create, which runs the empty Create handler locally, and one of three internal
 * factories then loads values through the private setters or FetchObject. The integer line number
 * and every SmartDate field are exposed as strings, and the IInfo and IDocLink members build
 * codes, lookup keys and document links from the loaded values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Csla;
using Csla.Data;
using JALRATO.SmartData;
using JALRATO.Helper;
using JALRATO.Helper.Extension;

using JALRATO.Interfaces;
using JALRATO.BO.Serializer;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// The Serializable attribute lets the runtime serialize the object and its managed field
    /// values, which CSLA needs whenever it serializes or clones a business object.
    /// </summary>
    [Serializable()]
    public class FBKInfo : ReadOnlyBase<FBKInfo>, IDocLink, IInfo
    {
        #region Attributes

        /// <summary>
        /// Each static PropertyInfo registers a CSLA managed field, and the lambda ties it to the
        /// public property of the same name; the field type can differ from the property type, as
        /// here where LineNo is stored as an int but exposed as a string.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        public static readonly PropertyInfo<string> CusCodeProperty = RegisterProperty<string>(c => c.CusCode);
        public static readonly PropertyInfo<string> ResidentIdProperty = RegisterProperty<string>(c => c.ResidentId);
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public static readonly PropertyInfo<string> ClassifyProperty = RegisterProperty<string>(c => c.Classify);
        public static readonly PropertyInfo<string> FeedbackTypeProperty = RegisterProperty<string>(c => c.FeedbackType);
        public static readonly PropertyInfo<string> FeedbackContentProperty = RegisterProperty<string>(c => c.FeedbackContent);
        /// <summary>
        /// Date fields are stored as SmartDate while their public properties are strings, so every
        /// read and write of them goes through a conversion.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> FeedbackDateProperty = RegisterProperty<SmartDate>(c => c.FeedbackDate);
        public static readonly PropertyInfo<SmartDate> SubmitDateProperty = RegisterProperty<SmartDate>(c => c.SubmitDate);
        public static readonly PropertyInfo<string> ViaProperty = RegisterProperty<string>(c => c.Via);
        public static readonly PropertyInfo<SmartDate> ProcessDateProperty = RegisterProperty<SmartDate>(c => c.ProcessDate);
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public static readonly PropertyInfo<string> SolutionProperty = RegisterProperty<string>(c => c.Solution);
        public static readonly PropertyInfo<string> AssignToProperty = RegisterProperty<string>(c => c.AssignTo);
        public static readonly PropertyInfo<SmartDate> DueDateProperty = RegisterProperty<SmartDate>(c => c.DueDate);
        public static readonly PropertyInfo<SmartDate> CompletionDateProperty = RegisterProperty<SmartDate>(c => c.CompletionDate);
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        /// <summary>
        /// The ten NcFb fields are plain text slots loaded from the NC_FB0 to NC_FB9 columns and
        /// trimmed the same way as the other text fields.
        /// </summary>
        public static readonly PropertyInfo<string> NcFb0Property = RegisterProperty<string>(c => c.NcFb0);
        public static readonly PropertyInfo<string> NcFb1Property = RegisterProperty<string>(c => c.NcFb1);
        public static readonly PropertyInfo<string> NcFb2Property = RegisterProperty<string>(c => c.NcFb2);
        public static readonly PropertyInfo<string> NcFb3Property = RegisterProperty<string>(c => c.NcFb3);
        public static readonly PropertyInfo<string> NcFb4Property = RegisterProperty<string>(c => c.NcFb4);
        public static readonly PropertyInfo<string> NcFb5Property = RegisterProperty<string>(c => c.NcFb5);
        public static readonly PropertyInfo<string> NcFb6Property = RegisterProperty<string>(c => c.NcFb6);
        public static readonly PropertyInfo<string> NcFb7Property = RegisterProperty<string>(c => c.NcFb7);
        public static readonly PropertyInfo<string> NcFb8Property = RegisterProperty<string>(c => c.NcFb8);
        public static readonly PropertyInfo<string> NcFb9Property = RegisterProperty<string>(c => c.NcFb9);
        /// <summary>
        /// The five ExtDate fields pair by index with the ExtDesc fields below, in the sense that
        /// both come from matching EXT_DATEn and EXT_DESCn columns.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        /// <summary>
        /// Unlike the other registrations, Updated passes an empty friendly name and an explicit
        /// new SmartDate() as its default, so an instance that never loads Updated still holds a
        /// constructed SmartDate.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        #endregion

        #region Properties

        /// <summary>
        /// DataObjectField(true, true) marks LineNo as the primary key and identity column for
        /// data-binding tools that read this attribute.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, true)]
        public string LineNo
        {
            // The stored value is an int, so an instance whose line number was never loaded reads
            // as "0"; the setter turns incoming text into an int with the ToInteger helper before
            // storing it.
            get { return (ReadProperty(LineNoProperty)).ToString(); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }
        public string ProjectCode
        {
            get { return ReadProperty(ProjectCodeProperty); }
            private set { LoadProperty(ProjectCodeProperty, value); }
        }
        public string PropertyId
        {
            get { return ReadProperty(PropertyIdProperty); }
            private set { LoadProperty(PropertyIdProperty, value); }
        }
        public string CusCode
        {
            get { return ReadProperty(CusCodeProperty); }
            private set { LoadProperty(CusCodeProperty, value); }
        }
        public string ResidentId
        {
            get { return ReadProperty(ResidentIdProperty); }
            private set { LoadProperty(ResidentIdProperty, value); }
        }
        public string Name
        {
            get { return ReadProperty(NameProperty); }
            private set { LoadProperty(NameProperty, value); }
        }
        public string Classify
        {
            get { return ReadProperty(ClassifyProperty); }
            private set { LoadProperty(ClassifyProperty, value); }
        }
        public string FeedbackType
        {
            get { return ReadProperty(FeedbackTypeProperty); }
            private set { LoadProperty(FeedbackTypeProperty, value); }
        }
        public string FeedbackContent
        {
            get { return ReadProperty(FeedbackContentProperty); }
            private set { LoadProperty(FeedbackContentProperty, value); }
        }
        public string FeedbackDate
        {
            // Date getters use GetProperty, which applies CSLA's read authorization check, where
            // the text getters use ReadProperty, which skips it; GetProperty returns object here,
            // hence the cast before DateViewFormat produces the display string.
            get { return ((SmartDate)GetProperty(FeedbackDateProperty)).DateViewFormat(); }
            // LoadPropertyConvert lets CSLA coerce the incoming string into a SmartDate before
            // storing it, so the setter accepts text although the field is a date.
            private set { LoadPropertyConvert<SmartDate, string>(FeedbackDateProperty, value); }
        }
        public string SubmitDate
        {
            get { return ((SmartDate)GetProperty(SubmitDateProperty)).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(SubmitDateProperty, value); }
        }
        public string Via
        {
            get { return ReadProperty(ViaProperty); }
            private set { LoadProperty(ViaProperty, value); }
        }
        public string ProcessDate
        {
            get { return ((SmartDate)GetProperty(ProcessDateProperty)).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ProcessDateProperty, value); }
        }
        public string Status
        {
            get { return ReadProperty(StatusProperty); }
            private set { LoadProperty(StatusProperty, value); }
        }
        public string Solution
        {
            get { return ReadProperty(SolutionProperty); }
            private set { LoadProperty(SolutionProperty, value); }
        }
        public string AssignTo
        {
            get { return ReadProperty(AssignToProperty); }
            private set { LoadProperty(AssignToProperty, value); }
        }
        public string DueDate
        {
            get { return ((SmartDate)GetProperty(DueDateProperty)).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(DueDateProperty, value); }
        }
        public string CompletionDate
        {
            get { return ((SmartDate)GetProperty(CompletionDateProperty)).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(CompletionDateProperty, value); }
        }
        public string Notes
        {
            get { return ReadProperty(NotesProperty); }
            private set { LoadProperty(NotesProperty, value); }
        }
        /// <summary>
        /// Only FetchObject, the dictionary factory, or code inside this class can set these
        /// values, because every setter is private and the base class is read-only.
        /// </summary>
        public string NcFb0
        {
            get { return ReadProperty(NcFb0Property); }
            private set { LoadProperty(NcFb0Property, value); }
        }
        public string NcFb1
        {
            get { return ReadProperty(NcFb1Property); }
            private set { LoadProperty(NcFb1Property, value); }
        }
        public string NcFb2
        {
            get { return ReadProperty(NcFb2Property); }
            private set { LoadProperty(NcFb2Property, value); }
        }
        public string NcFb3
        {
            get { return ReadProperty(NcFb3Property); }
            private set { LoadProperty(NcFb3Property, value); }
        }
        public string NcFb4
        {
            get { return ReadProperty(NcFb4Property); }
            private set { LoadProperty(NcFb4Property, value); }
        }
        public string NcFb5
        {
            get { return ReadProperty(NcFb5Property); }
            private set { LoadProperty(NcFb5Property, value); }
        }
        public string NcFb6
        {
            get { return ReadProperty(NcFb6Property); }
            private set { LoadProperty(NcFb6Property, value); }
        }
        public string NcFb7
        {
            get { return ReadProperty(NcFb7Property); }
            private set { LoadProperty(NcFb7Property, value); }
        }
        public string NcFb8
        {
            get { return ReadProperty(NcFb8Property); }
            private set { LoadProperty(NcFb8Property, value); }
        }
        public string NcFb9
        {
            get { return ReadProperty(NcFb9Property); }
            private set { LoadProperty(NcFb9Property, value); }
        }
        /// <summary>
        /// Each ExtDate getter formats its SmartDate the same way as the core dates, so a caller
        /// sees one display format across all date fields.
        /// </summary>
        public string ExtDate0
        {
            get { return ((SmartDate)GetProperty(ExtDate0Property)).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate0Property, value); }
        }
        public string ExtDate1
        {
            get { return ((SmartDate)GetProperty(ExtDate1Property)).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate1Property, value); }
        }
        public string ExtDate2
        {
            get { return ((SmartDate)GetProperty(ExtDate2Property)).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
        }
        public string ExtDate3
        {
            get { return ((SmartDate)GetProperty(ExtDate3Property)).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
        }
        public string ExtDate4
        {
            get { return ((SmartDate)GetProperty(ExtDate4Property)).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
        }
        public string ExtDesc0
        {
            get { return ReadProperty(ExtDesc0Property); }
            private set { LoadProperty(ExtDesc0Property, value); }
        }
        public string ExtDesc1
        {
            get { return ReadProperty(ExtDesc1Property); }
            private set { LoadProperty(ExtDesc1Property, value); }
        }
        public string ExtDesc2
        {
            get { return ReadProperty(ExtDesc2Property); }
            private set { LoadProperty(ExtDesc2Property, value); }
        }
        public string ExtDesc3
        {
            get { return ReadProperty(ExtDesc3Property); }
            private set { LoadProperty(ExtDesc3Property, value); }
        }
        public string ExtDesc4
        {
            get { return ReadProperty(ExtDesc4Property); }
            private set { LoadProperty(ExtDesc4Property, value); }
        }
        public string Updated
        {
            // Updated is read with the same GetProperty, cast and DateViewFormat path as the other
            // dates, and its registered default is what gets formatted when nothing was loaded.
            get { return ((SmartDate)GetProperty(UpdatedProperty)).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }
        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return this.LineNo.TrimEnd();
        }

        /// <summary>
        /// The line number doubles as the record code for generic IInfo consumers.
        /// </summary>
        string IInfo.Code
        {
            get { return this.LineNo; }
        }

        string IInfo.Description
        {
            // Notes, not FeedbackContent, serves as the description shown through IInfo.
            get { return this.Notes; }
        }

        string IInfo.Lookup
        {
            // Joins three identifiers with dots, so CusCode "C01", ResidentId "R7" and ProjectCode
            // "P2" give "C01.R7.P2"; a null part concatenates as empty, giving for example
            // "C01..P2".
            get { return this.CusCode + "." + this.ResidentId + "." + this.ProjectCode; }
        }

        string IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), this.LineNo);
        }

        string IDocLink.GetDocType()
        {
            // Works from the runtime type, so a subclass reports its own name; the name passes
            // through the ToEditableClassName and Leaf helpers before being returned.
            return this.GetType().ToEditableClassName().Leaf();
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// The empty handler exists so DataPortal.Create has a create method to call; RunLocal
        /// keeps it on the calling machine, and the new object leaves it with only the registered
        /// defaults, ready for a factory to fill.
        /// </summary>
        [Create]
        [RunLocal]
        private void Create()
        {
        }

        /// <summary>
        /// Returns a placeholder carrying only a line number, with every other field at its
        /// default; the line number text goes through the LineNo setter and so through ToInteger.
        /// </summary>
        internal static FBKInfo EmptyFBKInfo(string pLineNo = "")
        {
            FBKInfo result = DataPortal.Create<FBKInfo>();
            result.LineNo = pLineNo;
            return result;
        }

        /// <summary>
        /// The reader must already be positioned on a row, because FetchObject reads the current
        /// row's columns by name and does not advance the reader.
        /// </summary>
        internal static FBKInfo GetFBKInfo(SafeDataReader dr)
        {
            FBKInfo result = DataPortal.Create<FBKInfo>();
            result.FetchObject(dr);
            return result;
        }

        /// <summary>
        /// Fills a new instance from name and value pairs through
        /// JsonSerialization.PopulateObjectData instead of the data reader path, so FetchObject's
        /// column names and trimming are not applied here.
        /// </summary>
        internal static FBKInfo GetFBKInfo(Dictionary<string, object> pDic)
        {
            FBKInfo result = DataPortal.Create<FBKInfo>();
            JsonSerialization.PopulateObjectData(result, pDic);
            return result;
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Reads every column by name, so a column missing from the result set makes the lookup
        /// throw; SafeDataReader returns an empty string or zero for database nulls, which keeps
        /// the TrimEnd calls from failing on null text.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            // The line number is loaded as an int directly, bypassing the string setter and its
            // ToInteger conversion.
            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            // TrimEnd strips trailing spaces so padded text columns display and compare without
            // their padding; the same trimming applies to every text column below.
            LoadProperty(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
            LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
            LoadProperty(CusCodeProperty, dr.GetString("CUS_CODE").TrimEnd());
            LoadProperty(ResidentIdProperty, dr.GetString("RESIDENT_ID").TrimEnd());
            LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
            LoadProperty(ClassifyProperty, dr.GetString("CLASSIFY").TrimEnd());
            LoadProperty(FeedbackTypeProperty, dr.GetString("FEEDBACK_TYPE").TrimEnd());
            LoadProperty(FeedbackContentProperty, dr.GetString("FEEDBACK_CONTENT").TrimEnd());
            // Dates arrive as integer columns and LoadPropertyConvert turns each one into a
            // SmartDate; a null date column reaches the conversion as zero.
            LoadPropertyConvert<SmartDate, int>(FeedbackDateProperty, dr.GetInt32("FEEDBACK_DATE"));
            LoadPropertyConvert<SmartDate, int>(SubmitDateProperty, dr.GetInt32("SUBMIT_DATE"));
            LoadProperty(ViaProperty, dr.GetString("VIA").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(ProcessDateProperty, dr.GetInt32("PROCESS_DATE"));
            LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
            LoadProperty(SolutionProperty, dr.GetString("SOLUTION").TrimEnd());
            LoadProperty(AssignToProperty, dr.GetString("ASSIGN_TO").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(DueDateProperty, dr.GetInt32("DUE_DATE"));
            LoadPropertyConvert<SmartDate, int>(CompletionDateProperty, dr.GetInt32("COMPLETION_DATE"));
            LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
            LoadProperty(NcFb0Property, dr.GetString("NC_FB0").TrimEnd());
            LoadProperty(NcFb1Property, dr.GetString("NC_FB1").TrimEnd());
            LoadProperty(NcFb2Property, dr.GetString("NC_FB2").TrimEnd());
            LoadProperty(NcFb3Property, dr.GetString("NC_FB3").TrimEnd());
            LoadProperty(NcFb4Property, dr.GetString("NC_FB4").TrimEnd());
            LoadProperty(NcFb5Property, dr.GetString("NC_FB5").TrimEnd());
            LoadProperty(NcFb6Property, dr.GetString("NC_FB6").TrimEnd());
            LoadProperty(NcFb7Property, dr.GetString("NC_FB7").TrimEnd());
            LoadProperty(NcFb8Property, dr.GetString("NC_FB8").TrimEnd());
            LoadProperty(NcFb9Property, dr.GetString("NC_FB9").TrimEnd());
            // The extension dates follow the same integer-to-SmartDate path as the core dates, in
            // column order EXT_DATE0 through EXT_DATE4.
            LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
            LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
            LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
            LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
            LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
            LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
            LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
            LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
            LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
            LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
            // The update stamp is an integer column converted like the other dates, so its getter
            // formats it through DateViewFormat.
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            // UpdatedBy is trimmed like the other text columns and is the last field loaded, which
            // completes the object before the factory returns it.
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }

        #endregion
    }

}
