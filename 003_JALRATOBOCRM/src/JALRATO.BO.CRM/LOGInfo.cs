/*
 * Holds one CRM log row as a read-only CSLA object whose typed values are shown to callers as
 * text. It is built only through its three internal factories, each of which first calls
 * DataPortal.Create; that runs the empty local Create, so no server trip is made. The instance is
 * then filled in one of three ways: from a SafeDataReader row by FetchObject, from a dictionary by
 * JsonSerialization.PopulateObjectData, or with just a line number for an empty placeholder. The
 * IInfo and IDocLink members expose the same values under the generic names that lists and
 * document links use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Csla;
using Csla.Data;
using JALRATO.BO.Serializer;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// A CRM log entry as <see cref="LOGInfoList"/> lists it: the columns <see cref="LOG"/> reads from pbs_CRM_LOG_&lt;entity&gt;,
    /// read only. Keyed by its line number (<see cref="ToString"/>).
    /// </summary>
    [Serializable]
    public class LOGInfo : ReadOnlyBase<LOGInfo>, IInfo, IDocLink
    {
        /// <summary>
        /// The line number is stored as an int but read and written as text. DataObjectField(true,
        /// true) marks it as the primary key and an identity column for data-bound controls, so it
        /// is the value a binding uses to tell rows apart.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        [DataObjectField(true, true)]
        public string LineNo
        {
            // Converts the stored int to text, so a row never loaded with a number still reads as
            // "0" rather than an empty string.
            get { return ReadProperty(LineNoProperty).ToString(); }
            // Private, so only this class sets it, as EmptyLOGInfo does. The text goes through
            // ToInteger before it is stored, which means whatever ToInteger makes of text that is
            // not a number is what gets stored.
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<string> LogTypeProperty = RegisterProperty<string>(c => c.LogType);
        public string LogType { get { return ReadProperty(LogTypeProperty); } private set { LoadProperty(LogTypeProperty, value); } }

        /// <summary>
        /// Dates, times and the integer ids below are kept as Smart types and handed out through
        /// their Text. The private setters run incoming text through LoadPropertyConvert into that
        /// Smart type, which is why the public type is string while the stored type is not.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> LogDateProperty = RegisterProperty<SmartDate>(c => c.LogDate);
        public string LogDate { get { return ReadProperty(LogDateProperty).Text; } private set { LoadPropertyConvert<SmartDate, string>(LogDateProperty, value); } }

        public static readonly PropertyInfo<SmartTime> LogTimeProperty = RegisterProperty<SmartTime>(c => c.LogTime);
        public string LogTime { get { return ReadProperty(LogTimeProperty).Text; } private set { LoadPropertyConvert<SmartTime, string>(LogTimeProperty, value); } }

        public static readonly PropertyInfo<string> LogObjectProperty = RegisterProperty<string>(c => c.LogObject);
        public string LogObject { get { return ReadProperty(LogObjectProperty); } private set { LoadProperty(LogObjectProperty, value); } }

        public static readonly PropertyInfo<string> LogMessageProperty = RegisterProperty<string>(c => c.LogMessage);
        public string LogMessage { get { return ReadProperty(LogMessageProperty); } private set { LoadProperty(LogMessageProperty, value); } }

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        public string Descriptn { get { return ReadProperty(DescriptnProperty); } private set { LoadProperty(DescriptnProperty, value); } }

        public static readonly PropertyInfo<string> PriorityProperty = RegisterProperty<string>(c => c.Priority);
        public string Priority { get { return ReadProperty(PriorityProperty); } private set { LoadProperty(PriorityProperty, value); } }

        /// <summary>
        /// BphNo, FormDataId, LeadId, ProspectId and TaskId follow the same pattern with
        /// SmartInt32. The reader fills them from int columns, and callers see them through the
        /// SmartInt32's Text.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> BphNoProperty = RegisterProperty<SmartInt32>(c => c.BphNo);
        public string BphNo { get { return ReadProperty(BphNoProperty).Text; } private set { LoadPropertyConvert<SmartInt32, string>(BphNoProperty, value); } }

        public static readonly PropertyInfo<SmartInt32> FormDataIdProperty = RegisterProperty<SmartInt32>(c => c.FormDataId);
        public string FormDataId { get { return ReadProperty(FormDataIdProperty).Text; } private set { LoadPropertyConvert<SmartInt32, string>(FormDataIdProperty, value); } }

        public static readonly PropertyInfo<SmartInt32> LeadIdProperty = RegisterProperty<SmartInt32>(c => c.LeadId);
        public string LeadId { get { return ReadProperty(LeadIdProperty).Text; } private set { LoadPropertyConvert<SmartInt32, string>(LeadIdProperty, value); } }

        public static readonly PropertyInfo<SmartInt32> ProspectIdProperty = RegisterProperty<SmartInt32>(c => c.ProspectId);
        public string ProspectId { get { return ReadProperty(ProspectIdProperty).Text; } private set { LoadPropertyConvert<SmartInt32, string>(ProspectIdProperty, value); } }

        public static readonly PropertyInfo<string> CustomerCodeProperty = RegisterProperty<string>(c => c.CustomerCode);
        public string CustomerCode { get { return ReadProperty(CustomerCodeProperty); } private set { LoadProperty(CustomerCodeProperty, value); } }

        public static readonly PropertyInfo<string> NextActionProperty = RegisterProperty<string>(c => c.NextAction);
        public string NextAction { get { return ReadProperty(NextActionProperty); } private set { LoadProperty(NextActionProperty, value); } }

        public static readonly PropertyInfo<SmartInt32> TaskIdProperty = RegisterProperty<SmartInt32>(c => c.TaskId);
        public string TaskId { get { return ReadProperty(TaskIdProperty).Text; } private set { LoadPropertyConvert<SmartInt32, string>(TaskIdProperty, value); } }

        public static readonly PropertyInfo<string> AssignedToProperty = RegisterProperty<string>(c => c.AssignedTo);
        public string AssignedTo { get { return ReadProperty(AssignedToProperty); } private set { LoadProperty(AssignedToProperty, value); } }

        public static readonly PropertyInfo<SmartDate> AssignedDateProperty = RegisterProperty<SmartDate>(c => c.AssignedDate);
        public string AssignedDate { get { return ReadProperty(AssignedDateProperty).Text; } private set { LoadPropertyConvert<SmartDate, string>(AssignedDateProperty, value); } }

        public static readonly PropertyInfo<SmartDate> DeadlineProperty = RegisterProperty<SmartDate>(c => c.Deadline);
        public string Deadline { get { return ReadProperty(DeadlineProperty).Text; } private set { LoadPropertyConvert<SmartDate, string>(DeadlineProperty, value); } }

        public static readonly PropertyInfo<SmartTime> ReminderTimeProperty = RegisterProperty<SmartTime>(c => c.ReminderTime);
        public string ReminderTime { get { return ReadProperty(ReminderTimeProperty).Text; } private set { LoadPropertyConvert<SmartTime, string>(ReminderTimeProperty, value); } }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        public string Notes { get { return ReadProperty(NotesProperty); } private set { LoadProperty(NotesProperty, value); } }

        public static readonly PropertyInfo<string> SeminarCodeProperty = RegisterProperty<string>(c => c.SeminarCode);
        public string SeminarCode { get { return ReadProperty(SeminarCodeProperty); } private set { LoadProperty(SeminarCodeProperty, value); } }

        /// <summary>
        /// NcLg0 to NcLg9 are ten plain text slots filled one-to-one from the columns NC_LG0 to
        /// NC_LG9. They are kept exactly as read, apart from trimming trailing blanks.
        /// </summary>
        public static readonly PropertyInfo<string> NcLg0Property = RegisterProperty<string>(c => c.NcLg0);
        public string NcLg0 { get { return ReadProperty(NcLg0Property); } private set { LoadProperty(NcLg0Property, value); } }

        public static readonly PropertyInfo<string> NcLg1Property = RegisterProperty<string>(c => c.NcLg1);
        public string NcLg1 { get { return ReadProperty(NcLg1Property); } private set { LoadProperty(NcLg1Property, value); } }

        public static readonly PropertyInfo<string> NcLg2Property = RegisterProperty<string>(c => c.NcLg2);
        public string NcLg2 { get { return ReadProperty(NcLg2Property); } private set { LoadProperty(NcLg2Property, value); } }

        public static readonly PropertyInfo<string> NcLg3Property = RegisterProperty<string>(c => c.NcLg3);
        public string NcLg3 { get { return ReadProperty(NcLg3Property); } private set { LoadProperty(NcLg3Property, value); } }

        public static readonly PropertyInfo<string> NcLg4Property = RegisterProperty<string>(c => c.NcLg4);
        public string NcLg4 { get { return ReadProperty(NcLg4Property); } private set { LoadProperty(NcLg4Property, value); } }

        public static readonly PropertyInfo<string> NcLg5Property = RegisterProperty<string>(c => c.NcLg5);
        public string NcLg5 { get { return ReadProperty(NcLg5Property); } private set { LoadProperty(NcLg5Property, value); } }

        public static readonly PropertyInfo<string> NcLg6Property = RegisterProperty<string>(c => c.NcLg6);
        public string NcLg6 { get { return ReadProperty(NcLg6Property); } private set { LoadProperty(NcLg6Property, value); } }

        public static readonly PropertyInfo<string> NcLg7Property = RegisterProperty<string>(c => c.NcLg7);
        public string NcLg7 { get { return ReadProperty(NcLg7Property); } private set { LoadProperty(NcLg7Property, value); } }

        public static readonly PropertyInfo<string> NcLg8Property = RegisterProperty<string>(c => c.NcLg8);
        public string NcLg8 { get { return ReadProperty(NcLg8Property); } private set { LoadProperty(NcLg8Property, value); } }

        public static readonly PropertyInfo<string> NcLg9Property = RegisterProperty<string>(c => c.NcLg9);
        public string NcLg9 { get { return ReadProperty(NcLg9Property); } private set { LoadProperty(NcLg9Property, value); } }

        /// <summary>
        /// ExtDesc0 to ExtDesc4 are filled from EXT_DESC0 to EXT_DESC4, trimmed the same way.
        /// Adding a slot needs a property here and a matching line in FetchObject.
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        public string ExtDesc0 { get { return ReadProperty(ExtDesc0Property); } private set { LoadProperty(ExtDesc0Property, value); } }

        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        public string ExtDesc1 { get { return ReadProperty(ExtDesc1Property); } private set { LoadProperty(ExtDesc1Property, value); } }

        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        public string ExtDesc2 { get { return ReadProperty(ExtDesc2Property); } private set { LoadProperty(ExtDesc2Property, value); } }

        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        public string ExtDesc3 { get { return ReadProperty(ExtDesc3Property); } private set { LoadProperty(ExtDesc3Property, value); } }

        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        public string ExtDesc4 { get { return ReadProperty(ExtDesc4Property); } private set { LoadProperty(ExtDesc4Property, value); } }

        /// <summary>
        /// ExtDate0 to ExtDate4 are SmartDate values loaded from the integer columns EXT_DATE0 to
        /// EXT_DATE4, and are read through their Text.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        public string ExtDate0 { get { return ReadProperty(ExtDate0Property).Text; } private set { LoadPropertyConvert<SmartDate, string>(ExtDate0Property, value); } }

        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        public string ExtDate1 { get { return ReadProperty(ExtDate1Property).Text; } private set { LoadPropertyConvert<SmartDate, string>(ExtDate1Property, value); } }

        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        public string ExtDate2 { get { return ReadProperty(ExtDate2Property).Text; } private set { LoadPropertyConvert<SmartDate, string>(ExtDate2Property, value); } }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        public string ExtDate3 { get { return ReadProperty(ExtDate3Property).Text; } private set { LoadPropertyConvert<SmartDate, string>(ExtDate3Property, value); } }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        public string ExtDate4 { get { return ReadProperty(ExtDate4Property).Text; } private set { LoadPropertyConvert<SmartDate, string>(ExtDate4Property, value); } }

        /// <summary>
        /// ExtValue0 to ExtValue4 are SmartFloat values loaded from the decimal columns EXT_VALUE0
        /// to EXT_VALUE4, and are read through their Text.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> ExtValue0Property = RegisterProperty<SmartFloat>(c => c.ExtValue0);
        public string ExtValue0 { get { return ReadProperty(ExtValue0Property).Text; } private set { LoadPropertyConvert<SmartFloat, string>(ExtValue0Property, value); } }

        public static readonly PropertyInfo<SmartFloat> ExtValue1Property = RegisterProperty<SmartFloat>(c => c.ExtValue1);
        public string ExtValue1 { get { return ReadProperty(ExtValue1Property).Text; } private set { LoadPropertyConvert<SmartFloat, string>(ExtValue1Property, value); } }

        public static readonly PropertyInfo<SmartFloat> ExtValue2Property = RegisterProperty<SmartFloat>(c => c.ExtValue2);
        public string ExtValue2 { get { return ReadProperty(ExtValue2Property).Text; } private set { LoadPropertyConvert<SmartFloat, string>(ExtValue2Property, value); } }

        public static readonly PropertyInfo<SmartFloat> ExtValue3Property = RegisterProperty<SmartFloat>(c => c.ExtValue3);
        public string ExtValue3 { get { return ReadProperty(ExtValue3Property).Text; } private set { LoadPropertyConvert<SmartFloat, string>(ExtValue3Property, value); } }

        public static readonly PropertyInfo<SmartFloat> ExtValue4Property = RegisterProperty<SmartFloat>(c => c.ExtValue4);
        public string ExtValue4 { get { return ReadProperty(ExtValue4Property).Text; } private set { LoadPropertyConvert<SmartFloat, string>(ExtValue4Property, value); } }

        /// <summary>
        /// Updated is loaded from an integer column like the other dates, while UpdatedBy is plain
        /// trimmed text.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated);
        public string Updated { get { return ReadProperty(UpdatedProperty).Text; } private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); } }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy { get { return ReadProperty(UpdatedByProperty); } private set { LoadProperty(UpdatedByProperty, value); } }

        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        /// <summary>
        /// IInfo maps the generic columns onto this entry: Code is the line number, Description the
        /// log message, Lookup the log type and Status the log date text.
        /// </summary>
        string IInfo.Code { get { return LineNo; } }

        string IInfo.Description { get { return LogMessage; } }

        string IInfo.Lookup { get { return LogType; } }

        string IInfo.Status { get { return LogDate; } }

        string IDocLink.GetDocLinkRef() { return $"{((IDocLink)this).GetDocType()}#{LineNo}"; }

        /// <summary>
        /// The document type is the name ToEditableClassName gives for this runtime type, cut down
        /// by Leaf. A subclass would therefore get a type derived from its own name.
        /// </summary>
        string IDocLink.GetDocType() { return GetType().ToEditableClassName().Leaf(); }

        /// <summary>
        /// RunLocal makes DataPortal.Create run this method in the current process instead of going
        /// through a remote portal. It does nothing, so every property starts at its default until
        /// a factory fills it.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        /// <summary>
        /// Makes a placeholder entry that has only a line number. Every other property keeps its
        /// default, and the default argument "" is passed through the LineNo setter's ToInteger
        /// conversion.
        /// </summary>
        internal static LOGInfo EmptyLOGInfo(string pLineNo = "")
        {
            var info = DataPortal.Create<LOGInfo>();
            info.LineNo = pLineNo;
            return info;
        }

        /// <summary>
        /// Makes an entry from the reader's current row. The caller positions the reader and keeps
        /// ownership of it, since this neither advances nor closes it.
        /// </summary>
        internal static LOGInfo GetLOGInfo(SafeDataReader dr)
        {
            var info = DataPortal.Create<LOGInfo>();
            info.FetchObject(dr);
            return info;
        }

        /// <summary>
        /// Makes an entry from a dictionary of values, for example data that came as JSON. Which
        /// keys land on which properties is decided by JsonSerialization.PopulateObjectData, not
        /// here.
        /// </summary>
        internal static LOGInfo GetLOGInfo(Dictionary<string, object> pDic)
        {
            var info = DataPortal.Create<LOGInfo>();
            JsonSerialization.PopulateObjectData(info, pDic);
            return info;
        }

        /// <summary>
        /// Copies one row column by column, and each named column must exist in the reader's
        /// result, or the read fails. SafeDataReader gives "" or 0 for database nulls, so the
        /// TrimEnd calls never meet null. Trailing blanks are dropped so that display and
        /// comparisons see the bare value.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            LoadProperty(LogTypeProperty, dr.GetString("LOG_TYPE").TrimEnd());
            // The date and time columns are stored as integers. LoadPropertyConvert turns each int
            // into the SmartDate or SmartTime that the property holds.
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
            // The value columns are read as decimals and converted into SmartFloat. A null column
            // therefore arrives as 0 rather than as an empty value.
            LoadPropertyConvert<SmartFloat, decimal>(ExtValue0Property, dr.GetDecimal("EXT_VALUE0"));
            LoadPropertyConvert<SmartFloat, decimal>(ExtValue1Property, dr.GetDecimal("EXT_VALUE1"));
            LoadPropertyConvert<SmartFloat, decimal>(ExtValue2Property, dr.GetDecimal("EXT_VALUE2"));
            LoadPropertyConvert<SmartFloat, decimal>(ExtValue3Property, dr.GetDecimal("EXT_VALUE3"));
            LoadPropertyConvert<SmartFloat, decimal>(ExtValue4Property, dr.GetDecimal("EXT_VALUE4"));
            // The update date is another integer date column, converted like LOG_DATE. It is
            // loaded together with UPDATED_BY, so both describe the same last change.
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }
    }
}
