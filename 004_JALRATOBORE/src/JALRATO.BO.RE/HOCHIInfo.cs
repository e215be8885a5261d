/*
 * Holds one read-only checklist line as a CSLA object, filled either from the current row of a
 * SafeDataReader or from a dictionary. Each field is kept in a registered property with a typed
 * backing value (Int32, SmartDate, SmartPeriod, SmartInt32, SmartTime or String), while most
 * public accessors expose it as a string, converting on read and on load. The internal factories
 * first call DataPortal.Create, which runs the empty Create handler, and then fill the new
 * instance. The explicit IInfo and IDocLink members build lookup text and a document reference
 * from the fields already loaded.
 */
using System;
using Csla;
using System.Data;
using Csla.Data;
using System.Collections.Generic;
using System.ComponentModel;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using JALRATO.Interfaces;
using JALRATO.BO.Serializer;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// HOCHKLIST Info Object.
    /// This is generated based on <see cref="HOCHKLIST">.
    /// </summary>
    [Serializable]
    public class HOCHIInfo : ReadOnlyBase<HOCHIInfo>, IDocLink, IInfo
    {
        #region " Attributes "
        /// <summary>
        /// LineNo is stored as an Int32 but exposed as a string, so the getter turns a stored 12
        /// into "12" and the setter parses text back through ToInteger.
        /// </summary>
        public static readonly PropertyInfo<Int32>  LineNoProperty = RegisterProperty<Int32>(c => c.LineNo);
        /// <summary>
        /// DataObjectField(true, true) marks LineNo as the primary key and identity column for
        /// data-binding tools that read System.ComponentModel metadata.
        /// </summary>
        [DataObjectField(true, true)]
        public string LineNo
        {
            get { return ReadProperty(LineNoProperty).ToString(); }
            // The only caller of this private setter is EmptyHOCHIInfo, and every value it
            // receives goes through ToInteger before it is stored.
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }
        
        public static readonly PropertyInfo<String>  TransTypeProperty = RegisterProperty<String>(c => c.TransType);
        public string TransType
        {
            get { return ReadProperty(TransTypeProperty); }
            private set { LoadProperty(TransTypeProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  CheckListNoProperty = RegisterProperty<String>(c => c.CheckListNo);
        public string CheckListNo
        {
            get { return ReadProperty(CheckListNoProperty); }
            private set { LoadProperty(CheckListNoProperty, value); }
        }

        /// <summary>
        /// Date fields hold a SmartDate internally and are read with GetProperty, which applies
        /// CSLA read-authorization rules, unlike the ReadProperty calls used by the plain string
        /// fields.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ScheduledDateProperty = RegisterProperty<SmartDate>(c => c.ScheduledDate);
        public string ScheduledDate
        {
            get 
            {
                SmartDate vExist = GetProperty(ScheduledDateProperty);
                // When no SmartDate is stored, the getter returns null, so callers must handle a
                // null date string; otherwise the value is formatted through DateViewFormat.
                return vExist == null ? null : vExist.DateViewFormat();
            }
            // LoadPropertyConvert turns the incoming string into a SmartDate before storing it, so
            // the same property accepts text here and an Int32 in FetchObject.
            private set { LoadPropertyConvert<SmartDate,string>(ScheduledDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ActualDateProperty = RegisterProperty<SmartDate>(c => c.ActualDate);
        public string ActualDate
        {
            get 
            {
                SmartDate vExist = GetProperty(ActualDateProperty);
                return vExist == null ? null : vExist.DateViewFormat();
            }
            private set { LoadPropertyConvert<SmartDate,string>(ActualDateProperty, value); }
        }

        /// <summary>
        /// Period is backed by a SmartPeriod, and its getter returns the text produced by
        /// PeriodViewFormat rather than the raw stored value.
        /// </summary>
        public static readonly PropertyInfo<SmartPeriod> PeriodProperty = RegisterProperty<SmartPeriod>(c => c.Period);
        public string Period
        {
            get { return GetProperty(PeriodProperty).PeriodViewFormat(); }
            private set { LoadPropertyConvert<SmartPeriod, string>(PeriodProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  PersonInChargeProperty = RegisterProperty<String>(c => c.PersonInCharge);
        public string PersonInCharge
        {
            get { return ReadProperty(PersonInChargeProperty); }
            private set { LoadProperty(PersonInChargeProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  PropertyCodeProperty = RegisterProperty<String>(c => c.PropertyCode);
        public string PropertyCode
        {
            get { return ReadProperty(PropertyCodeProperty); }
            private set { LoadProperty(PropertyCodeProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  ContractNoProperty = RegisterProperty<String>(c => c.ContractNo);
        public string ContractNo
        {
            get { return ReadProperty(ContractNoProperty); }
            private set { LoadProperty(ContractNoProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  NotesProperty = RegisterProperty<String>(c => c.Notes);
        public string Notes
        {
            get { return ReadProperty(NotesProperty); }
            private set { LoadProperty(NotesProperty, value); }
        }
        
        /// <summary>
        /// HeaderNo is backed by a SmartInt32; ReadPropertyConvert and LoadPropertyConvert convert
        /// it to and from string in both directions.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32>  HeaderNoProperty = RegisterProperty<SmartInt32>(c => c.HeaderNo);
        public string HeaderNo
        {
            get { return ReadPropertyConvert<SmartInt32,string>(HeaderNoProperty); }
            private set { LoadPropertyConvert<SmartInt32, string>(HeaderNoProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  SortingNoProperty = RegisterProperty<String>(c => c.SortingNo);
        public string SortingNo
        {
            get { return ReadProperty(SortingNoProperty); }
            private set { LoadProperty(SortingNoProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  CheckGroupProperty = RegisterProperty<String>(c => c.CheckGroup);
        public string CheckGroup
        {
            get { return ReadProperty(CheckGroupProperty); }
            private set { LoadProperty(CheckGroupProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  CheckItemProperty = RegisterProperty<String>(c => c.CheckItem);
        public string CheckItem
        {
            get { return ReadProperty(CheckItemProperty); }
            private set { LoadProperty(CheckItemProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  EmplCodeProperty = RegisterProperty<String>(c => c.EmplCode);
        public string EmplCode
        {
            get { return ReadProperty(EmplCodeProperty); }
            private set { LoadProperty(EmplCodeProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  ClientCodeProperty = RegisterProperty<String>(c => c.ClientCode);
        public string ClientCode
        {
            get { return ReadProperty(ClientCodeProperty); }
            private set { LoadProperty(ClientCodeProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  ContractorProperty = RegisterProperty<String>(c => c.Contractor);
        public string Contractor
        {
            get { return ReadProperty(ContractorProperty); }
            private set { LoadProperty(ContractorProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> CheckingDateProperty = RegisterProperty<SmartDate>(c => c.CheckingDate);
        public string CheckingDate
        {
            get 
            {
                SmartDate vExist = GetProperty(CheckingDateProperty);
                return vExist == null ? null : vExist.DateViewFormat();
            }
            private set { LoadPropertyConvert<SmartDate,string>(CheckingDateProperty, value); }
        }

        /// <summary>
        /// CheckingTime follows the same pattern with a SmartTime backing and string conversion on
        /// read and load.
        /// </summary>
        public static readonly PropertyInfo<SmartTime> CheckingTimeProperty = RegisterProperty<SmartTime>(c => c.CheckingTime);
        public string CheckingTime
        {
            get { return ReadPropertyConvert<SmartTime,string>(CheckingTimeProperty); }
            private set { LoadPropertyConvert<SmartTime, string>(CheckingTimeProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  CheckingNotesProperty = RegisterProperty<String>(c => c.CheckingNotes);
        public string CheckingNotes
        {
            get { return ReadProperty(CheckingNotesProperty); }
            private set { LoadProperty(CheckingNotesProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  StatusProperty = RegisterProperty<String>(c => c.Status);
        public string Status
        {
            get { return ReadProperty(StatusProperty); }
            private set { LoadProperty(StatusProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  WoNumProperty = RegisterProperty<String>(c => c.WoNum);
        public string WoNum
        {
            get { return ReadProperty(WoNumProperty); }
            private set { LoadProperty(WoNumProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  TaskNumProperty = RegisterProperty<String>(c => c.TaskNum);
        public string TaskNum
        {
            get { return ReadProperty(TaskNumProperty); }
            private set { LoadProperty(TaskNumProperty, value); }
        }

        /// <summary>
        /// Updated is registered with a default of new SmartDate(), so an instance that never loads
        /// this column still has a date value, where the other SmartDate fields have no default
        /// here.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated
        {
            get 
            {
                SmartDate vExist = GetProperty(UpdatedProperty);
                return vExist == null ? null : vExist.DateViewFormat();
            }
            private set { LoadPropertyConvert<SmartDate,string>(UpdatedProperty, value); }
        }
        
        public static readonly PropertyInfo<String>  UpdatedByProperty = RegisterProperty<String>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// InternalStatus defaults to an empty string, so reading it before any load does not
        /// return null.
        /// </summary>
        public static readonly PropertyInfo<String>  InternalStatusProperty = RegisterProperty<String>(c => c.InternalStatus, "");
        public string InternalStatus
        {
            get { return ReadProperty(InternalStatusProperty); }
            private set { LoadProperty(InternalStatusProperty, value); }
        }

        /// <summary>
        /// IsInternalWo is stored as a flag string but exposed as bool; the default is an empty
        /// string until FetchObject or the setter writes a value.
        /// </summary>
        public static readonly PropertyInfo<String>  IsInternalWoProperty = RegisterProperty<String>(c => c.IsInternalWo, "");
        public bool IsInternalWo
        {
            // The stored flag is turned into a bool by ToBoolean on each read, so the result
            // depends on how that extension reads the text kept in the property.
            get { return ReadProperty(IsInternalWoProperty).ToBoolean(); }
            // The setter writes "Y" for true and "N" for false, so flags written through it take
            // the same form as flags loaded from the IS_INTERNAL_WO column.
            private set { LoadProperty(IsInternalWoProperty, value == true ? "Y" : "N" ); }
        }        
        
        #endregion
        
        #region " Standard(s) Override "
        /// <summary>
        /// Use LineNo as a meaningful ToString() for HOCHIInfo.
        /// </summary>
        /// <returns>LineNo</returns>
        public override string ToString()
        {
            // TrimEnd with an empty char array trims trailing white space, because .NET treats an
            // empty trim set as white space.
            return LineNo.TrimEnd(new char[] { });
        }
        #endregion

        #region " IInfo "
        /// <summary>
        /// IInfo members are implemented explicitly, so they can only be reached through an IInfo
        /// reference; Code gives the line number as text.
        /// </summary>
        string IInfo.Code 
        {
            get { return LineNo; }
        }
        
        string IInfo.Description 
        {
            // Description joins three fields with fixed labels, for example Notes "Leak",
            // PropertyCode "A1" and ContractNo "C9" give "Leak. Unit: A1. Contract: C9"; C# treats
            // a null part as empty text.
            get { return Notes + ". Unit: " +  PropertyCode + ". Contract: " + ContractNo; }
        }
        string IInfo.Lookup 
        {
            // Lookup uses the checklist number, so lines from the same checklist share the same
            // lookup value.
            get { return CheckListNo; }
        }
        string IInfo.Status 
        {
            get { return Status; }
        }
        #endregion
        
        #region " GetDocLinkRef "
        string IDocLink.GetDocLinkRef()
        {
            // GetDocType is an explicit interface member, so this is cast to IDocLink before
            // calling it; the result has the form "<doc type>#<CheckListNo>", for example a
            // CheckListNo of "CL01" ends the string with "#CL01".
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), this.CheckListNo);
        }
        
        #endregion
        
        #region " GetDocType "
        
        string IDocLink.GetDocType()
        {
            // The document type is taken from the runtime type through ToEditableClassName and
            // Leaf, so a subclass would report its own type name.
            return this.GetType().ToEditableClassName().Leaf();
        }
        #endregion
   

        #region " Data Access & Factory Methods "
        /// <summary>
        /// Factory method. Creates a new <see cref="HOCHIInfo"/> object.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }
        
        /// <summary>
        /// Gives an otherwise empty instance with only LineNo set; when no argument is passed, the
        /// default empty string goes through the LineNo setter.
        /// </summary>
        internal static HOCHIInfo EmptyHOCHIInfo(string pLineNo = "")
        {
            // DataPortal.Create calls the [Create] handler, and [RunLocal] keeps that call in the
            // current process instead of sending it through a remote data portal.
            HOCHIInfo item = DataPortal.Create<HOCHIInfo>();
            item.LineNo = pLineNo;
            return item;
        }

        /// <summary>
        /// Wraps the reader's current row; the caller must already have advanced the reader to a
        /// row before this is called.
        /// </summary>
        internal static HOCHIInfo GetHOCHIInfo(SafeDataReader dr)
        {
            HOCHIInfo item = DataPortal.Create<HOCHIInfo>();
            // FetchObject reads every column by name, so a result set that lacks any of those
            // columns makes this load fail.
            item.FetchObject(dr);
            return item;
        }
        
        /// <summary>
        /// Builds the same object from a dictionary instead of a data reader, so both load paths
        /// produce the same type.
        /// </summary>
        internal static HOCHIInfo GetHOCHIInfo(Dictionary<string, object> pDic)
        {
            HOCHIInfo item = DataPortal.Create<HOCHIInfo>();
            // Filling is left to JsonSerialization.PopulateObjectData, so which keys are honoured
            // depends on that helper and not on FetchObject's column list.
            JsonSerialization.PopulateObjectData(item, pDic);
            return item;
        }
        
        private void FetchObject(SafeDataReader dr)
        {
            // The column value is loaded directly as Int32, bypassing the string setter and its
            // ToInteger parsing.
            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO")); 
            // Trailing white space is trimmed from every text column so that padded values compare
            // equal to unpadded ones; SafeDataReader returns an empty string instead of null for a
            // database null.
            LoadProperty(TransTypeProperty, dr.GetString("TRANS_TYPE").TrimEnd(new char[]{})); 
            LoadProperty(CheckListNoProperty, dr.GetString("CHECK_LIST_NO").TrimEnd(new char[]{})); 
            // Dates are stored in the database as integers and converted to SmartDate on load;
            // SafeDataReader returns 0 for a null integer column, and that 0 is passed to the
            // conversion.
            LoadPropertyConvert<SmartDate,int>(ScheduledDateProperty, dr.GetInt32("SCHEDULED_DATE")); 
            LoadPropertyConvert<SmartDate,int>(ActualDateProperty, dr.GetInt32("ACTUAL_DATE")); 
            // Period, header number and checking time use the same integer-to-smart-type
            // conversion as the date columns.
            LoadPropertyConvert<SmartPeriod, int>(PeriodProperty, dr.GetInt32("PERIOD")); 
            LoadProperty(PersonInChargeProperty, dr.GetString("PERSON_IN_CHARGE").TrimEnd(new char[]{})); 
            LoadProperty(PropertyCodeProperty, dr.GetString("PROPERTY_CODE").TrimEnd(new char[]{})); 
            LoadProperty(ContractNoProperty, dr.GetString("CONTRACT_NO").TrimEnd(new char[]{})); 
            LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd(new char[]{})); 
            LoadPropertyConvert<SmartInt32, int>(HeaderNoProperty, dr.GetInt32("HEADER_NO")); 
            LoadProperty(SortingNoProperty, dr.GetString("SORTING_NO").TrimEnd(new char[]{})); 
            LoadProperty(CheckGroupProperty, dr.GetString("CHECK_GROUP").TrimEnd(new char[]{})); 
            LoadProperty(CheckItemProperty, dr.GetString("CHECK_ITEM").TrimEnd(new char[]{})); 
            LoadProperty(EmplCodeProperty, dr.GetString("EMPL_CODE").TrimEnd(new char[]{})); 
            LoadProperty(ClientCodeProperty, dr.GetString("CLIENT_CODE").TrimEnd(new char[]{})); 
            LoadProperty(ContractorProperty, dr.GetString("CONTRACTOR").TrimEnd(new char[]{})); 
            LoadPropertyConvert<SmartDate,int>(CheckingDateProperty, dr.GetInt32("CHECKING_DATE")); 
            LoadPropertyConvert<SmartTime, int>(CheckingTimeProperty, dr.GetInt32("CHECKING_TIME")); 
            LoadProperty(CheckingNotesProperty, dr.GetString("CHECKING_NOTES").TrimEnd(new char[]{})); 
            LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd(new char[]{})); 
            LoadProperty(WoNumProperty, dr.GetString("WO_NUM").TrimEnd(new char[]{})); 
            LoadProperty(TaskNumProperty, dr.GetString("TASK_NUM").TrimEnd(new char[]{})); 
            // Loading UPDATED replaces the new SmartDate() default registered for this property.
            LoadPropertyConvert<SmartDate,int>(UpdatedProperty, dr.GetInt32("UPDATED")); 
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd(new char[]{})); 
            LoadProperty(InternalStatusProperty, dr.GetString("INTERNAL_STATUS").TrimEnd(new char[]{})); 
            // The flag text is stored exactly as read, apart from trimming, and is only
            // interpreted as a bool when the IsInternalWo getter runs.
            LoadProperty(IsInternalWoProperty, dr.GetString("IS_INTERNAL_WO").TrimEnd(new char[]{})); 
        }

        #endregion
    }
}
