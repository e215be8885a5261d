/*
 * Holds one read-only appointment summary row, plus the factories that build it from a database
 * reader, a JSON-derived dictionary or just a line number. Dates, times and the booking number are
 * stored as SmartDate, SmartTime and SmartInt32 values. They are exposed as strings or ints
 * through private-setter properties, so only the factories and CSLA loading can fill them. The
 * line number, trimmed by ToString, is the key APTMInfoList uses to cache and look up instances.
 * The IInfo and IDocLink members expose that number, the visit type and a doc link built from the
 * reference.
 */
using System;
using System.Linq.Expressions;
using Csla;
using Csla.Serialization;
using Csla.Data;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using JALRATO.BO.Serializer;
using JALRATO.Interfaces;

namespace JALRATO.BO.CRM
{
  [Serializable()]
  public class APTMInfo : ReadOnlyBase<APTMInfo>, IDocLink, IInfo
  {
    /// <summary>
    /// DataObjectField(true, true) flags the line number as primary key and identity for data-bound
    /// controls. The value is held as an int and surfaced as a string, and the private setter
    /// converts back through ToInteger.
    /// </summary>
    [System.ComponentModel.DataObjectField(true, true)]
    public string LineNo
    {
      get { return this.ReadProperty<int>(LineNoProperty).ToString(); }
      private set { this.LoadProperty<int>(LineNoProperty, value.ToInteger()); }
    }

    public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
    public string ApDate
    {
      // GetProperty, unlike the ReadProperty used elsewhere, goes through CSLA read authorization.
      // The stored SmartDate is rendered with DateViewFormat.
      get { return this.GetProperty(ApDateProperty).DateViewFormat(); }
      // A string assigned here is converted into the stored SmartDate by LoadPropertyConvert.
      private set { this.LoadPropertyConvert<SmartDate, string>(ApDateProperty, value); }
    }
    /// <summary>
    /// Returns the raw SmartDate rather than the formatted string, so date comparisons do not
    /// depend on the display format.
    /// </summary>
    public SmartDate SApDate()
    {
      return this.GetProperty(ApDateProperty);
    }

    public static readonly PropertyInfo<SmartDate> ApDateProperty = RegisterProperty<SmartDate>(c => c.ApDate);
    public string VisitType
    {
      get { return this.ReadProperty(VisitTypeProperty); }
      private set { this.LoadProperty(VisitTypeProperty, value); }
    }

    public static readonly PropertyInfo<string> VisitTypeProperty = RegisterProperty<string>(c => c.VisitType);
    public string Reference
    {
      get { return this.ReadProperty(ReferenceProperty); }
      private set { this.LoadProperty(ReferenceProperty, value); }
    }

    public static readonly PropertyInfo<string> ReferenceProperty = RegisterProperty<string>(c => c.Reference);
    public string LocationId
    {
      get { return this.ReadProperty(LocationIdProperty); }
      private set { this.LoadProperty(LocationIdProperty, value); }
    }

    public static readonly PropertyInfo<string> LocationIdProperty = RegisterProperty<string>(c => c.LocationId);
    public string ResourceId
    {
      get { return this.ReadProperty(ResourceIdProperty); }
      private set { this.LoadProperty(ResourceIdProperty, value); }
    }

    public static readonly PropertyInfo<string> ResourceIdProperty = RegisterProperty<string>(c => c.ResourceId);
    public string FromTime
    {
      // Times are stored as SmartTime and converted to and from strings on each read and write;
      // ToTime below works the same way.
      get { return this.ReadPropertyConvert<SmartTime, string>(FromTimeProperty); }
      private set { this.LoadPropertyConvert<SmartTime, string>(FromTimeProperty, value); }
    }

    public static readonly PropertyInfo<SmartTime> FromTimeProperty = RegisterProperty<SmartTime>(c => c.FromTime);
    public string ToTime
    {
      get { return this.ReadPropertyConvert<SmartTime, string>(ToTimeProperty); }
      private set { this.LoadPropertyConvert<SmartTime, string>(ToTimeProperty, value); }
    }

    public static readonly PropertyInfo<SmartTime> ToTimeProperty = RegisterProperty<SmartTime>(c => c.ToTime);
    public string VisitorId
    {
      get { return this.ReadProperty(VisitorIdProperty); }
      private set { this.LoadProperty(VisitorIdProperty, value); }
    }

    public static readonly PropertyInfo<string> VisitorIdProperty = RegisterProperty<string>(c => c.VisitorId);
    public int BookingNo
    {
      // Returns the plain int inside the SmartInt32. The registered default of SmartInt32(0) means
      // an unloaded booking number reads as 0.
      get { return this.ReadProperty(BookingNoProperty).Int; }
      private set { this.LoadPropertyConvert<SmartInt32, int>(BookingNoProperty, value); }
    }

    public static readonly PropertyInfo<SmartInt32> BookingNoProperty = RegisterProperty<SmartInt32>(c => c.BookingNo, "", new SmartInt32(0) );
    public string ScheduledBy
    {
      get { return this.ReadProperty(ScheduledByProperty); }
      private set { this.LoadProperty(ScheduledByProperty, value); }
    }

    public static readonly PropertyInfo<string> ScheduledByProperty = RegisterProperty<string>(c => c.ScheduledBy);
    public string SchedulingProfile
    {
      get { return this.ReadProperty(SchedulingProfileProperty); }
      private set { this.LoadProperty(SchedulingProfileProperty, value); }
    }

    public static readonly PropertyInfo<string> SchedulingProfileProperty = RegisterProperty<string>(c => c.SchedulingProfile);
    public string Status
    {
      get { return this.ReadProperty(StatusProperty); }
      private set { this.LoadProperty(StatusProperty, value); }
    }

    public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
    public string Email
    {
      get { return this.ReadProperty(EmailProperty); }
      private set { this.LoadProperty(EmailProperty, value); }
    }

    public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);
    public string Phone
    {
      get { return this.ReadProperty(PhoneProperty); }
      private set { this.LoadProperty(PhoneProperty, value); }
    }

    public static readonly PropertyInfo<string> PhoneProperty = RegisterProperty<string>(c => c.Phone);
    public string Description
    {
      get { return this.ReadProperty(DescriptionProperty); }
      private set { this.LoadProperty(DescriptionProperty, value); }
    }

    public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
    public string NotificationStatus
    {
      get { return this.ReadProperty(NotificationStatusProperty); }
      private set { this.LoadProperty(NotificationStatusProperty, value); }
    }

    public static readonly PropertyInfo<string> NotificationStatusProperty = RegisterProperty<string>(c => c.NotificationStatus);
    public string Notes
    {
      get { return this.ReadProperty(NotesProperty); }
      private set { this.LoadProperty(NotesProperty, value); }
    }

    public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
    public string Assistant
    {
      get { return this.ReadProperty(AssistantProperty); }
      private set { this.LoadProperty(AssistantProperty, value); }
    }

    public static readonly PropertyInfo<string> AssistantProperty = RegisterProperty<string>(c => c.Assistant);
    public string UpdatedBy
    {
      get { return this.ReadProperty(UpdatedByProperty); }
      private set { this.LoadProperty(UpdatedByProperty, value); }
    }

    public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
    public string Updated
    {
      // Formatted like ApDate. The registered default new SmartDate() is what reads back until a
      // value is loaded.
      get { return this.GetProperty(UpdatedProperty).DateViewFormat(); }
      private set { this.LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
    }

    public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

    #region To String
    /// <summary>
    /// The trimmed line number is the row's identity: APTMInfoList uses it as the dictionary key,
    /// so changing this changes how GetAPTMInfoAsync and ContainsCodeAsync find entries.
    /// </summary>
    public override string ToString() { return this.LineNo.TrimEnd(); }
    #endregion //To String

    #region IInfo Members
    /// <summary>
    /// The IInfo view of this row pairs the line number as its code with the visit type, below, as
    /// its lookup text.
    /// </summary>
    string IInfo.Code
    {
      get
      {
        return this.LineNo;
      }
    }

    string IInfo.Lookup
    {
      get
      {
        return this.VisitType;
      }
    }

    /// <summary>
    /// Joins the document type and Reference with '#'. For example, a doc type of X and Reference
    /// R1 give "X#R1", and an empty Reference leaves "X#".
    /// </summary>
    string IDocLink.GetDocLinkRef()
    {
      return String.Format("{0}#{1}", ((IDocLink)this).GetDocType(), this.Reference);
    }
    /// <summary>
    /// Derived from this object's runtime type through the ToEditableClassName and Leaf helpers,
    /// not from any stored field.
    /// </summary>
    string IDocLink.GetDocType()
    {
      return this.GetType().ToEditableClassName().Leaf();
    }
    #endregion //IInfo members

    #region Factory Methods

    /// <summary>
    /// RunLocal makes DataPortal.Create run this handler in the calling process, so each factory
    /// below gets a blank instance without a server round trip. Nothing is initialised here, so
    /// properties keep their registered defaults.
    /// </summary>
    [RunLocal]
    [Create]
    private void Create()
    { /* Nothing to do */ }

    /// <summary>
    /// Builds a placeholder carrying only the requested line number, with every other property at
    /// its default. APTMInfoList returns it when a lookup misses and the caller asked for an empty
    /// info instead of null.
    /// </summary>
    internal static APTMInfo EmptyAPTMInfo(String pLineNo = "")
    {
      APTMInfo lAPTMInfo = Csla.DataPortal.Create<APTMInfo>();
      lAPTMInfo.LineNo = pLineNo;
      return lAPTMInfo;
    }

    /// <summary>
    /// Used by the SQL fetch path, once per row of the reader.
    /// </summary>
    internal static APTMInfo GetAPTMInfo(SafeDataReader dr)
    {
      APTMInfo lAPTMInfo = Csla.DataPortal.Create<APTMInfo>();
      lAPTMInfo.FetchObject(dr);
      return lAPTMInfo;
    }

    /// <summary>
    /// Used by the REST path, where each element of the API response is a name-value dictionary
    /// copied onto the new instance by JsonSerialization.
    /// </summary>
    internal static APTMInfo GetAPTMInfo(System.Collections.Generic.Dictionary<string, object> pDic)
    {
      APTMInfo lAPTMInfo = Csla.DataPortal.Create<APTMInfo>();
      JsonSerialization.PopulateObjectData(lAPTMInfo, pDic);
      return lAPTMInfo;
    }

    /// <summary>
    /// LoadProperty writes values directly without running business rules or authorization.
    /// SafeDataReader returns empty strings and zeros for database nulls, so TrimEnd below never
    /// sees a null. Trimming drops trailing padding from character columns.
    /// </summary>
    private void FetchObject(SafeDataReader dr)
    {
      LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
      // Dates and times arrive as integers and are converted into SmartDate and SmartTime by
      // LoadPropertyConvert; FROM_TIME, TO_TIME and UPDATED below follow the same path.
      LoadPropertyConvert<SmartDate, int>(ApDateProperty, dr.GetInt32("AP_DATE"));
      LoadProperty(VisitTypeProperty, dr.GetString("VISIT_TYPE").TrimEnd());
      LoadProperty(ReferenceProperty, dr.GetString("REFERENCE").TrimEnd());
      LoadProperty(LocationIdProperty, dr.GetString("LOCATION_ID").TrimEnd());
      LoadProperty(ResourceIdProperty, dr.GetString("RESOURCE_ID").TrimEnd());
      LoadPropertyConvert<SmartTime, int>(FromTimeProperty, dr.GetInt32("FROM_TIME"));
      LoadPropertyConvert<SmartTime, int>(ToTimeProperty, dr.GetInt32("TO_TIME"));
      LoadProperty(VisitorIdProperty, dr.GetString("VISITOR_ID").TrimEnd());
      // The booking number is wrapped in a SmartInt32 to match the registered property type.
      LoadPropertyConvert<SmartInt32, int>(BookingNoProperty, dr.GetInt32("BOOKING_NO"));
      LoadProperty(ScheduledByProperty, dr.GetString("SCHEDULED_BY").TrimEnd());
      LoadProperty(SchedulingProfileProperty, dr.GetString("SCHEDULING_PROFILE").TrimEnd());
      LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
      LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd());
      LoadProperty(PhoneProperty, dr.GetString("PHONE").TrimEnd());
      LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
      LoadProperty(NotificationStatusProperty, dr.GetString("NOTIFICATION_STATUS").TrimEnd());
      LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
      LoadProperty(AssistantProperty, dr.GetString("ASSISTANT").TrimEnd());
      LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
      LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
    }
    #endregion //Factory Methods
  }
}
