/*
 * Holds one read-only checklist row, with its dates, people, codes and status, loaded either from
 * a SQL data reader or from a dictionary returned by the REST API. Dates, period and time are
 * stored as SmartDate, SmartPeriod and SmartTime values and shown as strings, and the line number
 * is stored as an integer and shown as a string. Every factory first runs the local Create
 * handler, which blanks each property, and then overwrites the values from the source. The IInfo
 * and IDocLink members expose the row to generic lookup and document-link code, keyed by line
 * number and checklist number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Csla;
using Csla.Data;

using JALRATO.API;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.QD;
using JALRATO.SmartData;
using JALRATO.Interfaces;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Serializable so CSLA can move instances through the data portal; all setters are private, so
    /// values change only through the factories and FetchObject in this class.
    /// </summary>
    [Serializable]
	public class HOCHKInfo : ReadOnlyBase<HOCHKInfo>, IDocLink, IInfo
	{
        #region Properties

        /// <summary>
        /// The backing field holds an Int32 while the public property is a string, so callers see
        /// text and the stored value stays numeric.
        /// </summary>
        public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>(c => c.LineNo);
        /// <summary>
        /// Marks LineNo as primary key and identity for System.ComponentModel data-binding
        /// designers.
        /// </summary>
        [DataObjectField(true, true)]
        public string LineNo
        {
            // ReadPropertyConvert turns the stored integer into text on each read, so 12 is
            // returned as "12".
            get { return ReadPropertyConvert<Int32, string>(LineNoProperty); }
            // ToInteger converts the incoming text before storing it, so the field never holds a
            // string.
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<string> TransTypeProperty = RegisterProperty<string>(c => c.TransType);
        public string TransType
        {
            get { return ReadProperty(TransTypeProperty); }
            private set { LoadProperty(TransTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> CheckListNoProperty = RegisterProperty<string>(c => c.CheckListNo);
        public string CheckListNo
        {
            get { return ReadProperty(CheckListNoProperty);}
            private set { LoadProperty(CheckListNoProperty, value);}
        }

        /// <summary>
        /// Stored as a SmartDate; the string setter goes through LoadPropertyConvert, so Create can
        /// assign string.Empty to it.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ScheduledDateProperty = RegisterProperty<SmartDate>(c => c.ScheduledDate);
        public string ScheduledDate
        {
            // GetProperty applies CSLA authorization rules, unlike ReadProperty, before
            // DateViewFormat renders the date for display.
            get { return GetProperty(ScheduledDateProperty).DateViewFormat();}
            private set { LoadPropertyConvert<SmartDate, string>(ScheduledDateProperty, value); }
        }
        
        public static readonly PropertyInfo<SmartDate> ActualDateProperty = RegisterProperty<SmartDate>(c => c.ActualDate);
        public string ActualDate
        {
            get { return GetProperty(ActualDateProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ActualDateProperty, value); }
        }
        
        /// <summary>
        /// The period is kept as a SmartPeriod and rendered with PeriodViewFormat, the same pattern
        /// the date properties use.
        /// </summary>
        public static readonly PropertyInfo<SmartPeriod> PeriodProperty = RegisterProperty<SmartPeriod>(c => c.Period);
        public string Period
        {
            get { return GetProperty(PeriodProperty).PeriodViewFormat();}
            private set { LoadPropertyConvert<SmartPeriod, string>(PeriodProperty, value); }
        }
        
        public static readonly PropertyInfo<string> PersonInChargeProperty = RegisterProperty<string>(c => c.PersonInCharge);
        public string PersonInCharge
        {
            get { return ReadProperty(PersonInChargeProperty);}
            private set { LoadProperty(PersonInChargeProperty, value);}
        }

        public static readonly PropertyInfo<string> PropertyCodeProperty = RegisterProperty<string>(c => c.PropertyCode);
        public string PropertyCode
        {
            get { return ReadProperty(PropertyCodeProperty);}
            private set { LoadProperty(PropertyCodeProperty, value);}
        }
        
        public static readonly PropertyInfo<string> ContractNoProperty = RegisterProperty<string>(c => c.ContractNo);
        public string ContractNo
        {
            get { return ReadProperty(ContractNoProperty);}
            private set { LoadProperty(ContractNoProperty, value);}
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        public string Notes
        {
            get { return ReadProperty(NotesProperty);}
            private set { LoadProperty(NotesProperty, value);}
        }

        public static readonly PropertyInfo<string> SortingNoProperty = RegisterProperty<string>(c => c.SortingNo);
        public string SortingNo
        {
            get { return ReadProperty(SortingNoProperty);}
            private set { LoadProperty(SortingNoProperty, value);}
        }
        
        public static readonly PropertyInfo<string> CheckGroupProperty = RegisterProperty<string>(c => c.CheckGroup);
        public string CheckGroup
        {
            get { return ReadProperty(CheckGroupProperty);}
            private set { LoadProperty(CheckGroupProperty, value);}
        }
        
        public static readonly PropertyInfo<string> CheckItemProperty = RegisterProperty<string>(c => c.CheckItem);
        public string CheckItem
        {
            get { return ReadProperty(CheckItemProperty);}
            private set { LoadProperty(CheckItemProperty, value);}
        }
        
        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);
        public string EmplCode
        {
            get { return ReadProperty(EmplCodeProperty);}
            private set { LoadProperty(EmplCodeProperty, value);}
        }
        
        public static readonly PropertyInfo<string> ClientCodeProperty = RegisterProperty<string>(c => c.ClientCode);
        public string ClientCode
        {
            get { return ReadProperty(ClientCodeProperty);}
            private set { LoadProperty(ClientCodeProperty, value);}
        }
        
        public static readonly PropertyInfo<string> ContractorProperty = RegisterProperty<string>(c => c.Contractor);
        public string Contractor
        {
            get { return ReadProperty(ContractorProperty);}
            private set { LoadProperty(ContractorProperty, value);}
        }
        
        public static readonly PropertyInfo<SmartDate> CheckingDateProperty = RegisterProperty<SmartDate>(c => c.CheckingDate);
        public string CheckingDate
        {
            get { return GetProperty(CheckingDateProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(CheckingDateProperty, value); }
        }
        
        /// <summary>
        /// Unlike the date properties, CheckingTime is read through ReadPropertyConvert, so it gets
        /// the plain SmartTime-to-string conversion and no view-format helper.
        /// </summary>
        public static readonly PropertyInfo<SmartTime> CheckingTimeProperty = RegisterProperty<SmartTime>(c => c.CheckingTime);
        public string CheckingTime
        {
            get { return ReadPropertyConvert<SmartTime, string>(CheckingTimeProperty);}
            private set { LoadPropertyConvert<SmartTime, string>(CheckingTimeProperty, value);}
        }
        
        public static readonly PropertyInfo<string> CheckingNotesProperty = RegisterProperty<string>(c => c.CheckingNotes);
        public string CheckingNotes
        {
            get { return ReadProperty(CheckingNotesProperty);}
            private set { LoadProperty(CheckingNotesProperty, value);}
        }
        
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public string Status
        {
            get { return ReadProperty(StatusProperty);}
            private set { LoadProperty(StatusProperty, value);}
        }
        
        /// <summary>
        /// The second argument is an empty friendly name; the backing value is still a string.
        /// </summary>
        public static readonly PropertyInfo<string> WoNumProperty = RegisterProperty<string>(c => c.WoNum, "");
        public string WoNum
        {
            get { return ReadProperty(WoNumProperty);}
            private set { LoadProperty(WoNumProperty, value);}
        }
        
        public static readonly PropertyInfo<string> TaskNumProperty = RegisterProperty<string>(c => c.TaskNum, "");
        public string TaskNum
        {
            get { return ReadProperty(TaskNumProperty);}
            private set { LoadProperty(TaskNumProperty, value);}
        }
        
        /// <summary>
        /// Registered with an empty friendly name and a new SmartDate as its default value.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).DateViewFormat();}
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }
        
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty);}
            private set { LoadProperty(UpdatedByProperty, value);}
        }
        #endregion

        #region Methods
        /// <summary>
        /// Used as the key when HOCHKInfoList builds its lookup dictionary, so the key is the line
        /// number with trailing spaces removed.
        /// </summary>
        public override string ToString()
        {
            return this.LineNo.TrimEnd();
        }
        
        /// <summary>
        /// The generic code is the line number, which matches the key used by the list's lookup.
        /// </summary>
        string IInfo.Code => LineNo;
        /// <summary>
        /// Builds a readable summary, e.g. CheckListNo "C1", PropertyCode "U7", ClientCode "B2" and
        /// Notes "ok" give "CheckList# C1 of Unit: U7. Buyer : B2. ok".
        /// </summary>
        string IInfo.Description => "CheckList# " + CheckListNo + " of Unit: " + PropertyCode + ". Buyer : " + ClientCode + ". " + Notes;
        string IInfo.Lookup => TransType;
        string IInfo.Status => Status;
        
        /// <summary>
        /// Joins the document type and the checklist number with '#', so a type "X" and CheckListNo
        /// "C1" give "X#C1".
        /// </summary>
        string IDocLink.GetDocLinkRef() => $"{((IDocLink)this).GetDocType()}#{CheckListNo}";
        string IDocLink.GetDocType() => GetType().ToEditableClassName().Leaf();
        
        #endregion

        #region Factory Helpers

        /// <summary>
        /// RunLocal keeps creation on the calling side with no server round trip; every factory
        /// below starts from this blank state.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            // Set to "0" here, while EmptyHOCHKInfo replaces it with the caller's value
            // afterwards.
            LineNo = "0";
            TransType = string.Empty;
            CheckListNo = string.Empty;
            ScheduledDate = string.Empty;
            ActualDate = string.Empty;
            Period = string.Empty;
            PersonInCharge = string.Empty;
            PropertyCode = string.Empty;
            ContractNo = string.Empty;
            Notes = string.Empty;
            SortingNo = string.Empty;
            CheckGroup = string.Empty;
            CheckItem = string.Empty;
            EmplCode = string.Empty;
            ClientCode = string.Empty;
            Contractor = string.Empty;
            CheckingDate = string.Empty;
            CheckingTime = string.Empty;
            CheckingNotes = string.Empty;
            Status = string.Empty;
            WoNum = string.Empty;
            TaskNum = string.Empty;
            Updated = string.Empty;
            UpdatedBy = string.Empty;
        }

        /// <summary>
        /// Create a empty object in case no record is found in DB
        /// </summary>
        /// <returns>Returns instance of object with all default values</returns>
        internal static HOCHKInfo EmptyHOCHKInfo(string pLineNo = "")
        {
            // DataPortal.Create runs the local Create handler, so every property is blank before
            // the line number is set.
            var info = DataPortal.Create<HOCHKInfo>();
            // The caller's line number is kept so an empty placeholder still reports the key that
            // was asked for.
            info.LineNo = pLineNo;

            return info;
        }
        
        internal static HOCHKInfo GetHOCHKInfo(SafeDataReader dr)
        {
            // Creating first and then filling means a column FetchObject does not set would keep
            // its blank value.
            var info = DataPortal.Create<HOCHKInfo>();
            info.FetchObject(dr);
            return info;
        }

        internal static HOCHKInfo GetHOCHKInfo(Dictionary<string, dynamic> pDic)
        {
            var info = DataPortal.Create<HOCHKInfo>();
            // CSLA DataMapper copies matching dictionary keys onto properties; the true flag
            // suppresses mapping exceptions, so a missing or mismatched key leaves that property
            // at its blank value.
            DataMapper.Map(pDic, info, true);
            return info;
        }

        /// <summary>
        /// Reads each column by name and loads it with LoadProperty, which skips authorization and
        /// rule checks while the object is being filled.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            // LINE_NO is read as an integer and stored straight into the Int32 backing field.
            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            // String columns are trimmed at the end so padded values like "A1  " become "A1"
            // before they are compared or used as keys.
            LoadProperty(TransTypeProperty, dr.GetString("TRANS_TYPE").TrimEnd());
            LoadProperty(CheckListNoProperty, dr.GetString("CHECK_LIST_NO").TrimEnd());
            // Date columns arrive as integers and are converted to SmartDate when loaded.
            LoadPropertyConvert<SmartDate, int>(ScheduledDateProperty, dr.GetInt32("SCHEDULED_DATE"));
            LoadPropertyConvert<SmartDate, int>(ActualDateProperty, dr.GetInt32("ACTUAL_DATE"));
            LoadPropertyConvert<SmartPeriod, int>(PeriodProperty, dr.GetInt32("PERIOD"));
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
            // The checking time also arrives as an integer and becomes a SmartTime.
            LoadPropertyConvert<SmartTime, int>(CheckingTimeProperty, dr.GetInt32("CHECKING_TIME"));
            LoadProperty(CheckingNotesProperty, dr.GetString("CHECKING_NOTES").TrimEnd());
            LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
            LoadProperty(WoNumProperty, dr.GetString("WO_NUM").TrimEnd());
            LoadProperty(TaskNumProperty, dr.GetString("TASK_NUM").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }

        #endregion

        #region Retrieve another information
        /// <summary>
        /// Returns the raw scheduled SmartDate, not the formatted string the ScheduledDate property
        /// gives.
        /// </summary>
        public SmartDate GetPreferredDate() => GetProperty(ScheduledDateProperty);
        /// <summary>
        /// Looks up the entry for this row's TransType in HOPInfoList (passing true) and returns
        /// that entry's duration.
        /// </summary>
        public SmartDuration GetEstimatedHandOverTime() => HOPInfoList.GetHOPInfo(this.TransType, true).GetDuration();
        #endregion
    }
}
