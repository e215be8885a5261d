/*
 * Read-only record for one row of visit booking data, loaded from a database reader row or from a
 * name/value dictionary. Each value is held in a registered CSLA property, and every public
 * accessor exposes it as a string, converting to and from the typed backing value (int, SmartDate,
 * SmartInt32, SmartDuration). Setters are private, so values enter only through the factory
 * methods. Those methods create the object through the DataPortal and then call FetchObject or the
 * JSON populator. ToString yields the trimmed line number, which VBKGInfoList uses as its
 * case-insensitive cache key, and the same number identifies the record for IInfo and for document
 * links.
 */
using System.Data;
using JALRATO.Helper.Extension;
using System.Collections.Generic;
using Csla;
using static JALRATO.Ctx;
using Csla.Data;
using JALRATO.SmartData;
using System;
using System.Linq;
using System.Reflection;
using JALRATO.QD;
using JALRATO.Database;
using JALRATO.BO.Serializer;


namespace JALRATO.BO.CRM
{
/// <summary>
/// Serializable so the object can travel through the DataPortal; the two interfaces let generic
/// lookup and document-link code read it by code, lookup text and status.
/// </summary>
[Serializable]
public class VBKGInfo : ReadOnlyBase<VBKGInfo> , JALRATO.Interfaces.IDocLink, JALRATO.Interfaces.IInfo
{
  #region Business Methods
  /// <summary>
  /// The backing value is an int, so the getter returns the number's ToString, e.g. a stored 42
  /// reads back as "42"; the private setter turns text back into an int through ToInteger.
  /// </summary>
  public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
/// <summary>
/// DataObjectField(true, true) marks LineNo as the primary key and identity column for data-bound
/// controls.
/// </summary>
[System.ComponentModel.DataObjectField(true, true)]
  public string LineNo
  {
    get { return ReadProperty(LineNoProperty).ToString(); }
    private set { LoadProperty(LineNoProperty, value.ToInteger()); }
  }

  public static readonly PropertyInfo<SmartDate> RegDateProperty = RegisterProperty<SmartDate>(c => c.RegDate);
  public string RegDate
  {
    // GetProperty, unlike the ReadProperty calls used by most other getters, runs CSLA's read
    // authorization check before the date is formatted by DateViewFormat.
    get { return GetProperty(RegDateProperty).DateViewFormat(); }
    private set { LoadPropertyConvert<SmartDate, string>(RegDateProperty, value); }
  }

  public static readonly PropertyInfo<string> ReferenceProperty = RegisterProperty<string>(c => c.Reference);
  public string Reference
  {
    get { return ReadProperty(ReferenceProperty); }
    private set { LoadProperty(ReferenceProperty, value); }
  }

  public static readonly PropertyInfo<string> VisitorIdProperty = RegisterProperty<string>(c => c.VisitorId);
  public string VisitorId
  {
    get { return ReadProperty(VisitorIdProperty); }
    private set { LoadProperty(VisitorIdProperty, value); }
  }

  public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
  public string Name
  {
    get { return ReadProperty(NameProperty); }
    private set { LoadProperty(NameProperty, value); }
  }

  public static readonly PropertyInfo<string> PidProperty = RegisterProperty<string>(c => c.Pid);
  public string Pid
  {
    get { return ReadProperty(PidProperty); }
    private set { LoadProperty(PidProperty, value); }
  }

  /// <summary>
  /// Stored as SmartInt32; ReadPropertyConvert and LoadPropertyConvert convert in both directions,
  /// so callers only ever see text.
  /// </summary>
  public static readonly PropertyInfo<SmartInt32> DobProperty = RegisterProperty<SmartInt32>(c => c.Dob);
  public string Dob
  {
    get { return ReadPropertyConvert<SmartInt32, string>(DobProperty); }
    private set { LoadPropertyConvert<SmartInt32, string>(DobProperty, value); }
  }

  public static readonly PropertyInfo<string> AddressProperty = RegisterProperty<string>(c => c.Address);
  public string Address
  {
    get { return ReadProperty(AddressProperty); }
    private set { LoadProperty(AddressProperty, value); }
  }

  public static readonly PropertyInfo<string> PhoneProperty = RegisterProperty<string>(c => c.Phone);
  public string Phone
  {
    get { return ReadProperty(PhoneProperty); }
    private set { LoadProperty(PhoneProperty, value); }
  }

  public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);
  public string Email
  {
    get { return ReadProperty(EmailProperty); }
    private set { LoadProperty(EmailProperty, value); }
  }

  public static readonly PropertyInfo<SmartInt32> AppointmentNoProperty = RegisterProperty<SmartInt32>(c => c.AppointmentNo);
  public string AppointmentNo
  {
    get { return ReadPropertyConvert<SmartInt32, string>(AppointmentNoProperty); }
    private set { LoadPropertyConvert<SmartInt32, string>(AppointmentNoProperty, value); }
  }

  public static readonly PropertyInfo<string> VisitTypeProperty = RegisterProperty<string>(c => c.VisitType);
  public string VisitType
  {
    get { return ReadProperty(VisitTypeProperty); }
    private set { LoadProperty(VisitTypeProperty, value); }
  }

  /// <summary>
  /// Held as SmartDuration; FetchObject loads it from a decimal column and the getter converts it
  /// to text.
  /// </summary>
  public static readonly PropertyInfo<SmartDuration> EstVisitTimeProperty = RegisterProperty<SmartDuration>(c => c.EstVisitTime);
  public string EstVisitTime
  {
    get { return ReadPropertyConvert<SmartDuration, string>(EstVisitTimeProperty); }
    private set { LoadPropertyConvert<SmartDuration, string>(EstVisitTimeProperty, value); }
  }

  public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
  public string Description
  {
    get { return ReadProperty(DescriptionProperty); }
    private set { LoadProperty(DescriptionProperty, value); }
  }

  public static readonly PropertyInfo<string> DaysOfWeekProperty = RegisterProperty<string>(c => c.DaysOfWeek);
  public string DaysOfWeek
  {
    get { return ReadProperty(DaysOfWeekProperty); }
    private set { LoadProperty(DaysOfWeekProperty, value); }
  }

  public static readonly PropertyInfo<string> DayPeriodsProperty = RegisterProperty<string>(c => c.DayPeriods);
  public string DayPeriods
  {
    get { return ReadProperty(DayPeriodsProperty); }
    private set { LoadProperty(DayPeriodsProperty, value); }
  }

  /// <summary>
  /// PreferredDate comes from a text column in FetchObject, unlike RegDate and Updated, which come
  /// from integer columns, yet all three are shown through DateViewFormat.
  /// </summary>
  public static readonly PropertyInfo<SmartDate> PreferredDateProperty = RegisterProperty<SmartDate>(c => c.PreferredDate);
  public string PreferredDate
  {
    get { return GetProperty(PreferredDateProperty).DateViewFormat(); }
    private set { LoadPropertyConvert<SmartDate, string>(PreferredDateProperty, value); }
  }

  public static readonly PropertyInfo<string> PreferedTimeProperty = RegisterProperty<string>(c => c.PreferedTime);
  public string PreferedTime
  {
    get { return ReadProperty(PreferedTimeProperty); }
    private set { LoadProperty(PreferedTimeProperty, value); }
  }

  public static readonly PropertyInfo<string> ResourceIdProperty = RegisterProperty<string>(c => c.ResourceId);
  public string ResourceId
  {
    get { return ReadProperty(ResourceIdProperty); }
    private set { LoadProperty(ResourceIdProperty, value); }
  }

  public static readonly PropertyInfo<string> LocationIdProperty = RegisterProperty<string>(c => c.LocationId);
  public string LocationId
  {
    get { return ReadProperty(LocationIdProperty); }
    private set { LoadProperty(LocationIdProperty, value); }
  }

  public static readonly PropertyInfo<string> SubmitViaProperty = RegisterProperty<string>(c => c.SubmitVia);
  public string SubmitVia
  {
    get { return ReadProperty(SubmitViaProperty); }
    private set { LoadProperty(SubmitViaProperty, value); }
  }

  public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
  public string Status
  {
    get { return ReadProperty(StatusProperty); }
    private set { LoadProperty(StatusProperty, value); }
  }

  /// <summary>
  /// Updated is registered with an empty friendly name and an empty SmartDate as its explicit
  /// default value.
  /// </summary>
  public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
  public string Updated
  {
    get { return GetProperty(UpdatedProperty).DateViewFormat(); }
    private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
  }

  public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
  public string UpdatedBy
  {
    get { return ReadProperty(UpdatedByProperty); }
    private set { LoadProperty(UpdatedByProperty, value); }
  }

  /// <summary>
  /// Returns the line number text without trailing spaces; VBKGInfoList keys its lookup dictionary
  /// on this value, so changing it changes how cached records are found.
  /// </summary>
  public override string ToString()
  {
    return LineNo.TrimEnd();
  }

  /// <summary>
  /// The IInfo members map the generic code, lookup and status slots onto this record's own
  /// properties.
  /// </summary>
  string JALRATO.Interfaces.IInfo.Code
  {
    get { return LineNo;
     }
  }

  string JALRATO.Interfaces.IInfo.Lookup
  {
    get { return VisitType;
     }
  }

  string JALRATO.Interfaces.IInfo.Status
  {
    get
    {
      return EstVisitTime;
        }
  }

  /// <summary>
  /// Builds a reference of the form type#line, e.g. a doc type X and LineNo 42 give "X#42";
  /// GetDocType is reached through an interface cast because it is implemented explicitly.
  /// </summary>
  string JALRATO.Interfaces.IDocLink.GetDocLinkRef()
  {
    return string.Format("{0}#{1}", ((JALRATO.Interfaces.IDocLink) this).GetDocType(), this.LineNo);
  }

  /// <summary>
  /// The document type is the last segment (Leaf) of the name ToEditableClassName derives from this
  /// runtime type.
  /// </summary>
  string JALRATO.Interfaces.IDocLink.GetDocType()
  {
        return this.GetType().ToEditableClassName().Leaf();	}
  #endregion
  #region Factory Methods
  /// <summary>
  /// RunLocal makes DataPortal.Create run in the calling process with no server round trip; the
  /// empty body leaves every property at its registered default until the factories fill it.
  /// </summary>
  [RunLocal]
  [Create]
  private void Create()
  {
  }

  /// <summary>
  /// Instantiate a new <see cref="VBKGInfo"/> object (Being used by DataPortal).
  /// </summary>
  public VBKGInfo()
  { /* require use of factory method */ }

  /// <summary>
  /// Builds a placeholder holding only the given line number; VBKGInfoList.GetVBKGInfoAsync returns
  /// it when a line is not cached and the caller asks for an empty object.
  /// </summary>
  internal static VBKGInfo EmptyVBKGInfo(string pLineNo = "")
  {
        VBKGInfo obj = DataPortal.Create<VBKGInfo>();
    obj.LineNo = pLineNo;
    return obj;
  }

  /// <summary>
  /// Maps the reader's current row, so the caller must already have advanced the reader with Read,
  /// as VBKGInfoList.DataPortal_Fetch does once per row.
  /// </summary>
  internal static VBKGInfo GetVBKGInfo(SafeDataReader dr)
  {
        VBKGInfo obj = DataPortal.Create<VBKGInfo>();
    obj.FetchObject(dr);
    return obj;
  }

  /// <summary>
  /// Fills the object from a name/value dictionary through JsonSerialization.PopulateObjectData
  /// instead of from a database row.
  /// </summary>
  internal static VBKGInfo GetVBKGInfo(Dictionary<string, object> pDic)
  {
    VBKGInfo obj = DataPortal.Create<VBKGInfo>();
    JsonSerialization.PopulateObjectData(obj, pDic);
    return obj;
  }
  #endregion

  #region DataAccess
  /// <summary>
  /// Loads a <see cref="VBKGInfo"/> object from the current record
  /// in the provided <see cref="SafeDataReader"/>.
  /// </summary>
  /// <param name="dr">The SafeDataReader to use.</param>
  private void FetchObject(SafeDataReader dr)
  {
    
    // Value properties
    LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO") ) ; 
    // SafeDataReader returns default values in place of database nulls (0 for numbers, an empty
    // string for text), so the TrimEnd calls below never receive null; REG_DATE is an integer
    // column converted to SmartDate.
    LoadPropertyConvert<SmartDate, int>(RegDateProperty, dr.GetInt32("REG_DATE")); 
    LoadProperty(ReferenceProperty, dr.GetString("REFERENCE").TrimEnd()
    ); 
    LoadProperty(VisitorIdProperty, dr.GetString("VISITOR_ID").TrimEnd()
    ); 
    LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd()
    ); 
    LoadProperty(PidProperty, dr.GetString("PID").TrimEnd()
    ); 
    LoadPropertyConvert<SmartInt32, int>(DobProperty, dr.GetInt32("DOB")); 
    LoadProperty(AddressProperty, dr.GetString("ADDRESS").TrimEnd()
    ); 
    LoadProperty(PhoneProperty, dr.GetString("PHONE").TrimEnd()
    ); 
    LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd()
    ); 
    LoadPropertyConvert<SmartInt32, int>(AppointmentNoProperty, dr.GetInt32("APPOINTMENT_NO")); 
    LoadProperty(VisitTypeProperty, dr.GetString("VISIT_TYPE").TrimEnd()
    ); 
    // EST_VISIT_TIME is read as a decimal and converted to SmartDuration; every column name here
    // must exist in the result set, which VBKGInfoList selects with *.
    LoadPropertyConvert<SmartDuration, decimal>(EstVisitTimeProperty, dr.GetDecimal("EST_VISIT_TIME"));
    LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd()
    ); 
    LoadProperty(DaysOfWeekProperty, dr.GetString("DAYS_OF_WEEK").TrimEnd()
    ); 
    LoadProperty(DayPeriodsProperty, dr.GetString("DAY_PERIODS").TrimEnd()
    ); 
    // PREFERRED_DATE arrives as text and is converted to SmartDate from the trimmed string.
    LoadPropertyConvert<SmartDate, string>(PreferredDateProperty, dr.GetString("PREFERRED_DATE").TrimEnd()
    ); 
    LoadProperty(PreferedTimeProperty, dr.GetString("PREFERED_TIME").TrimEnd()
    ); 
    LoadProperty(ResourceIdProperty, dr.GetString("RESOURCE_ID").TrimEnd()
    ); 
    LoadProperty(LocationIdProperty, dr.GetString("LOCATION_ID").TrimEnd()
    ); 
    LoadProperty(SubmitViaProperty, dr.GetString("SUBMIT_VIA").TrimEnd()
    ); 
    LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd()
    ); 
    // UPDATED is an integer column converted to SmartDate, the same way as REG_DATE.
    LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED")); 
    LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd()
    ); 
    
  }
  #endregion
}
}
