/*
 * Holds one read-only row of event data as a CSLA business object, filled either from the current
 * row of a SafeDataReader or from a name/value dictionary through DataMapper. Both factory paths
 * first get a blank instance from DataPortal.Create, which runs the empty Create handler locally,
 * and then load fields with LoadProperty so that the private setters and business rules are
 * bypassed. Dates and numbers are stored as SmartDate and SmartFloat but surfaced as strings for
 * display. DataAccessGroup is looked up lazily through GetEVTInfo and cached in a field that is
 * not serialized. The IInfo and IDocLink members build codes, descriptions and document links from
 * LineNo, EventType, PropertyId and ContractId.
 */
using JALRATO.CORE.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Location;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Csla;
using Csla.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// The data portal needs Serializable to move the object between client and server; only
    /// _dataAccessGroup is opted out, so every registered property travels with the object.
    /// </summary>
    [Serializable]
    public class PEVInfo : ReadOnlyBase<PEVInfo>, IInfo, IDocLink
    {
        #region Business Methods

        /// <summary>
        /// Cache for DataAccessGroup, where null means not yet looked up. Being NonSerialized, it
        /// comes back empty after the object crosses a serialization boundary, and the lookup then
        /// runs again on first read.
        /// </summary>
        [NonSerialized] private string _dataAccessGroup;

        /// <summary>
        /// returns event object for current event type.
        /// </summary>
        /// <returns>EVTInfo</returns>
        /// <remarks>when the current event type is not found in database returns empty EVTInfo</remarks>
        public EVTInfo GetEVTInfo()
        {
            // Each call goes to EVTInfoList with the current EventType, and nothing is cached at
            // this level. Only DataAccessGroup keeps a value derived from the result.
            return EVTInfoList.GetEVTInfo(EventType, true);
        }

        public override string ToString()
        {
            // Returns the bare line number, so LineNo 42 displays as "42". IInfo.Code pads the
            // same value to "00042".
            return LineNo.ToString();
        }

        #endregion Business Methods

        #region Properties

#pragma warning disable 1591

        /// <summary>
        /// Each static PropertyInfo registers a managed field with CSLA. The property below reads
        /// and writes its value only through this handle, so both must keep the same type and
        /// lambda target.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

        /// <summary>
        /// DataObjectField(true, true) marks LineNo as primary key and identity for data-bound
        /// controls, which makes it the row key in lists of these objects.
        /// </summary>
        [DataObjectField(true, true)]
        public int LineNo
        {
            get => ReadProperty(LineNoProperty);
            // LoadProperty stores the value without running authorization or rules, which is what
            // a read-only object needs when it fills itself.
            private set => LoadProperty(LineNoProperty, value);
        }

        public static readonly PropertyInfo<string> EventTypeProperty = RegisterProperty<string>(c => c.EventType);

        public string EventType
        {
            get => ReadProperty(EventTypeProperty);

            private set => LoadProperty(EventTypeProperty, value);
        }

        /// <summary>
        /// Uses ??= style caching. The first read calls GetEVTInfo and stores its DataAccessGroup.
        /// If that value is itself null, nothing is cached and every later read repeats the lookup.
        /// </summary>
        public string DataAccessGroup => _dataAccessGroup ?? (_dataAccessGroup = GetEVTInfo().DataAccessGroup);

        public static readonly PropertyInfo<SmartDate> EventDateProperty = RegisterProperty<SmartDate>(c => c.EventDate);

        /// <summary>
        /// The property is a string, while the stored value is a SmartDate, so the getter and
        /// setter convert in opposite directions around the same field.
        /// </summary>
        public string EventDate
        {
            //Get standard converions for filter view
            get { return ReadProperty(EventDateProperty).DateViewFormat(); }
            // LoadPropertyConvert parses an incoming string into the SmartDate field. This keeps
            // the string-typed setter compatible with the SmartDate backing store.
            private set => LoadPropertyConvert(EventDateProperty, value);
        }

        public static readonly PropertyInfo<string> ClientIdProperty = RegisterProperty<string>(c => c.ClientId);

        public string ClientId
        {
            get => ReadProperty(ClientIdProperty);

            private set => LoadProperty(ClientIdProperty, value);
        }

        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);

        public string PropertyId
        {
            get => ReadProperty(PropertyIdProperty);

            private set => LoadProperty(PropertyIdProperty, value);
        }

        public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);

        public string ContractId
        {
            get => ReadProperty(ContractIdProperty);

            private set => LoadProperty(ContractIdProperty, value);
        }

        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);

        public string Location
        {
            get { return ReadProperty(LocationProperty); }
            private set => LoadProperty(LocationProperty, value);
        }

        public static readonly PropertyInfo<string> AssetCodeProperty = RegisterProperty<string>(c => c.AssetCode);

        public string AssetCode
        {
            get => ReadProperty(AssetCodeProperty);

            private set => LoadProperty(AssetCodeProperty, value);
        }

        public static readonly PropertyInfo<string> AccntCodeProperty = RegisterProperty<string>(c => c.AccntCode);

        public string AccntCode
        {
            get => ReadProperty(AccntCodeProperty);

            private set => LoadProperty(AccntCodeProperty, value);
        }

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);

        public string Descriptn
        {
            get => ReadProperty(DescriptnProperty);

            private set => LoadProperty(DescriptnProperty, value);
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);

        public string Notes
        {
            get => ReadProperty(NotesProperty);

            private set => LoadProperty(NotesProperty, value);
        }

        /// <summary>
        /// The EvValue properties all keep a SmartFloat internally and expose it as a string
        /// through ReadPropertyConvert. Callers that need arithmetic must convert back from that
        /// string.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> EvValue0Property = RegisterProperty<SmartFloat>(c => c.EvValue0);

        public string EvValue0
        {
            get { return ReadPropertyConvert<SmartFloat, string>(EvValue0Property); }
            private set => LoadPropertyConvert(EvValue0Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> EvValue1Property = RegisterProperty<SmartFloat>(c => c.EvValue1);

        public string EvValue1
        {
            get { return ReadPropertyConvert<SmartFloat, string>(EvValue1Property); }
            private set => LoadPropertyConvert(EvValue1Property, value);
        }

        /// <summary>
        /// EvValue3 is declared ahead of EvValue2, here and in FetchObject. Each value is still
        /// bound to its own PropertyInfo and loaded from its own column by name, so the order has
        /// no effect on which data lands where.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> EvValue3Property = RegisterProperty<SmartFloat>(c => c.EvValue3);

        public string EvValue3
        {
            get { return ReadPropertyConvert<SmartFloat, string>(EvValue3Property); }
            private set => LoadPropertyConvert(EvValue3Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> EvValue2Property = RegisterProperty<SmartFloat>(c => c.EvValue2);

        public string EvValue2
        {
            get { return ReadPropertyConvert<SmartFloat, string>(EvValue2Property); }
            private set => LoadPropertyConvert(EvValue2Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> EvValue4Property = RegisterProperty<SmartFloat>(c => c.EvValue4);

        public string EvValue4
        {
            get { return ReadPropertyConvert<SmartFloat, string>(EvValue4Property); }
            private set => LoadPropertyConvert(EvValue4Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> EvValue5Property = RegisterProperty<SmartFloat>(c => c.EvValue5);

        public string EvValue5
        {
            get { return ReadPropertyConvert<SmartFloat, string>(EvValue5Property); }
            private set => LoadPropertyConvert(EvValue5Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> EvValue6Property = RegisterProperty<SmartFloat>(c => c.EvValue6);

        public string EvValue6
        {
            get { return ReadPropertyConvert<SmartFloat, string>(EvValue6Property); }
            private set => LoadPropertyConvert(EvValue6Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> EvValue7Property = RegisterProperty<SmartFloat>(c => c.EvValue7);

        public string EvValue7
        {
            get { return ReadPropertyConvert<SmartFloat, string>(EvValue7Property); }
            private set => LoadPropertyConvert(EvValue7Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> EvValue8Property = RegisterProperty<SmartFloat>(c => c.EvValue8);

        public string EvValue8
        {
            get { return ReadPropertyConvert<SmartFloat, string>(EvValue8Property); }
            private set => LoadPropertyConvert(EvValue8Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> EvValue9Property = RegisterProperty<SmartFloat>(c => c.EvValue9);

        public string EvValue9
        {
            get { return ReadPropertyConvert<SmartFloat, string>(EvValue9Property); }
            private set => LoadPropertyConvert(EvValue9Property, value);
        }

        /// <summary>
        /// EvDate1 through EvDate5 are numbered from 1, unlike EvValue0–9 and NcRe0–9. They format
        /// through DateViewFormat exactly as EventDate does.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> EvDate1Property = RegisterProperty<SmartDate>(c => c.EvDate1);

        public string EvDate1
        {
            get { return ReadProperty(EvDate1Property).DateViewFormat(); }
            private set => LoadPropertyConvert(EvDate1Property, value);
        }

        public static readonly PropertyInfo<SmartDate> EvDate2Property = RegisterProperty<SmartDate>(c => c.EvDate2);

        public string EvDate2
        {
            get { return ReadProperty(EvDate2Property).DateViewFormat(); }
            private set => LoadPropertyConvert(EvDate2Property, value);
        }

        public static readonly PropertyInfo<SmartDate> EvDate3Property = RegisterProperty<SmartDate>(c => c.EvDate3);

        public string EvDate3
        {
            get { return ReadProperty(EvDate3Property).DateViewFormat(); }
            private set => LoadPropertyConvert(EvDate3Property, value);
        }

        public static readonly PropertyInfo<SmartDate> EvDate4Property = RegisterProperty<SmartDate>(c => c.EvDate4);

        public string EvDate4
        {
            get { return ReadProperty(EvDate4Property).DateViewFormat(); }
            private set => LoadPropertyConvert(EvDate4Property, value);
        }

        public static readonly PropertyInfo<SmartDate> EvDate5Property = RegisterProperty<SmartDate>(c => c.EvDate5);

        public string EvDate5
        {
            get { return ReadProperty(EvDate5Property).DateViewFormat(); }
            private set => LoadPropertyConvert(EvDate5Property, value);
        }

        /// <summary>
        /// NcRe0 through NcRe9 are plain strings, loaded with trailing whitespace removed and
        /// exposed unchanged.
        /// </summary>
        public static readonly PropertyInfo<string> NcRe0Property = RegisterProperty<string>(c => c.NcRe0);

        public string NcRe0
        {
            get => ReadProperty(NcRe0Property);

            private set => LoadProperty(NcRe0Property, value);
        }

        public static readonly PropertyInfo<string> NcRe1Property = RegisterProperty<string>(c => c.NcRe1);

        public string NcRe1
        {
            get => ReadProperty(NcRe1Property);

            private set => LoadProperty(NcRe1Property, value);
        }

        public static readonly PropertyInfo<string> NcRe2Property = RegisterProperty<string>(c => c.NcRe2);

        public string NcRe2
        {
            get => ReadProperty(NcRe2Property);

            private set => LoadProperty(NcRe2Property, value);
        }

        public static readonly PropertyInfo<string> NcRe3Property = RegisterProperty<string>(c => c.NcRe3);

        public string NcRe3
        {
            get => ReadProperty(NcRe3Property);

            private set => LoadProperty(NcRe3Property, value);
        }

        public static readonly PropertyInfo<string> NcRe4Property = RegisterProperty<string>(c => c.NcRe4);

        public string NcRe4
        {
            get => ReadProperty(NcRe4Property);

            private set => LoadProperty(NcRe4Property, value);
        }

        public static readonly PropertyInfo<string> NcRe5Property = RegisterProperty<string>(c => c.NcRe5);

        public string NcRe5
        {
            get => ReadProperty(NcRe5Property);

            private set => LoadProperty(NcRe5Property, value);
        }

        public static readonly PropertyInfo<string> NcRe6Property = RegisterProperty<string>(c => c.NcRe6);

        public string NcRe6
        {
            get => ReadProperty(NcRe6Property);

            private set => LoadProperty(NcRe6Property, value);
        }

        public static readonly PropertyInfo<string> NcRe7Property = RegisterProperty<string>(c => c.NcRe7);

        public string NcRe7
        {
            get => ReadProperty(NcRe7Property);

            private set => LoadProperty(NcRe7Property, value);
        }

        public static readonly PropertyInfo<string> NcRe8Property = RegisterProperty<string>(c => c.NcRe8);

        public string NcRe8
        {
            get => ReadProperty(NcRe8Property);

            private set => LoadProperty(NcRe8Property, value);
        }

        public static readonly PropertyInfo<string> NcRe9Property = RegisterProperty<string>(c => c.NcRe9);

        public string NcRe9
        {
            get => ReadProperty(NcRe9Property);

            private set => LoadProperty(NcRe9Property, value);
        }

        public static readonly PropertyInfo<string> EvDesc1Property = RegisterProperty<string>(c => c.EvDesc1);

        public string EvDesc1
        {
            get => ReadProperty(EvDesc1Property);

            private set => LoadProperty(EvDesc1Property, value);
        }

        public static readonly PropertyInfo<string> EvDesc2Property = RegisterProperty<string>(c => c.EvDesc2);

        public string EvDesc2
        {
            get => ReadProperty(EvDesc2Property);

            private set => LoadProperty(EvDesc2Property, value);
        }

        public static readonly PropertyInfo<string> EvDesc3Property = RegisterProperty<string>(c => c.EvDesc3);

        public string EvDesc3
        {
            get => ReadProperty(EvDesc3Property);

            private set => LoadProperty(EvDesc3Property, value);
        }

        public static readonly PropertyInfo<string> EvDesc4Property = RegisterProperty<string>(c => c.EvDesc4);

        public string EvDesc4
        {
            get => ReadProperty(EvDesc4Property);

            private set => LoadProperty(EvDesc4Property, value);
        }

        public static readonly PropertyInfo<string> EvDesc5Property = RegisterProperty<string>(c => c.EvDesc5);

        public string EvDesc5
        {
            get => ReadProperty(EvDesc5Property);

            private set => LoadProperty(EvDesc5Property, value);
        }

        /// <summary>
        /// Locked and LockedBy are kept as the raw trimmed strings from the reader. No lock check
        /// or interpretation happens in this class.
        /// </summary>
        public static readonly PropertyInfo<string> LockedProperty = RegisterProperty<string>(c => c.Locked);

        public string Locked
        {
            get => ReadProperty(LockedProperty);

            private set => LoadProperty(LockedProperty, value);
        }

        public static readonly PropertyInfo<string> LockedByProperty = RegisterProperty<string>(c => c.LockedBy);

        public string LockedBy
        {
            get => ReadProperty(LockedByProperty);

            private set => LoadProperty(LockedByProperty, value);
        }

        /// <summary>
        /// This registration passes an empty friendly name and an explicit new SmartDate() as
        /// default, so Updated holds an empty SmartDate before any fetch rather than the type's
        /// default value.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty(c => c.Updated, string.Empty, new SmartDate());

        public string Updated
        {
            // Updated formats through SmartDate's own string conversion via ReadPropertyConvert,
            // not through DateViewFormat as EventDate and EvDate1–5 do. Its text can therefore
            // differ in format from the other dates.
            get { return ReadPropertyConvert<SmartDate, string>(UpdatedProperty); }
            private set => LoadPropertyConvert(UpdatedProperty, value);
        }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        public string UpdatedBy
        {
            get => ReadProperty(UpdatedByProperty);

            private set => LoadProperty(UpdatedByProperty, value);
        }
        /// <summary>
        /// Pads LineNo to at least five digits: 42 gives "00042" and 123456 stays "123456". A
        /// negative value keeps its sign, so -42 gives "-00042".
        /// </summary>
        string IInfo.Code => $@"{LineNo:00000}";

        /// <summary>
        /// Traced with EventType "A", PropertyId "P1" and ContractId "C9", this yields "Event A of
        /// property P1. Contract C9". Empty fields leave gaps in the text but do not throw.
        /// </summary>
        string IInfo.Description => $"Event {EventType} of property {PropertyId}. " +
                                   $"Contract {ContractId}";

        /// <summary>
        /// Lookup keys on PropertyId, not LineNo. Different event rows that share a PropertyId
        /// therefore produce the same lookup value.
        /// </summary>
        string IInfo.Lookup => $@"{PropertyId}";

        /// <summary>
        /// Status is the empty string for every instance.
        /// </summary>
        string IInfo.Status => "";

        /// <summary>
        /// Joins the document type and PropertyId with "#". The link therefore points at the
        /// property rather than at this particular event line.
        /// </summary>
        string IDocLink.GetDocLinkRef() => $"{((IDocLink)this).GetDocType()}#{PropertyId}";

        /// <summary>
        /// Built from GetType() rather than a fixed type, so a derived class would report its own
        /// name through the ToEditableClassName and Leaf extensions.
        /// </summary>
        string IDocLink.GetDocType() => GetType().ToEditableClassName().Leaf();

#pragma warning restore 1591

        #endregion Properties

        #region Factory Methods

        /// <summary>
        /// DataPortal.Create needs a parameterless constructor to instantiate the object before the
        /// Create handler runs.
        /// </summary>
        public PEVInfo()
        {
        }

        /// <summary>
        /// RunLocal keeps creation on the calling side with no server round trip. The handler
        /// changes nothing, so every property starts at its registered default.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            // do nothing
        }

        /// <summary>
        /// Sets only LineNo from the string argument and leaves all other properties at their
        /// defaults. Called with no argument, it produces an object whose LineNo comes from
        /// converting "0".
        /// </summary>
        internal static PEVInfo EmptyPEVInfo(string pLineNo = "0")
        {
            // returns empty object
            var o = DataPortal.Create<PEVInfo>();

            o.LineNo = pLineNo.ToInteger(); ;

            return o;
        }

        /// <summary>
        /// Reads whatever row the reader is positioned on and does not advance it. The caller owns
        /// the reader, must call Read before each call, and must dispose it afterwards.
        /// </summary>
        internal static PEVInfo GetPEVInfo(SafeDataReader dr)
        {
            var o = DataPortal.Create<PEVInfo>();

            o.FetchObject(dr);

            return o;
        }

        /// <summary>
        /// Every column name below must exist in the result set, because each getter looks its
        /// column up by name. SafeDataReader returns empty strings and zeros for database nulls,
        /// which is why TrimEnd can be applied without a null check.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            // avoid possible null problems

            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            // TrimEnd strips trailing whitespace from character columns, so "ABC   " is stored as
            // "ABC". Leading spaces are kept.
            LoadProperty(EventTypeProperty, dr.GetString("EVENT_TYPE").TrimEnd());
            // Date columns are read as integers and turned into SmartDate by LoadPropertyConvert.
            // The same int-to-SmartDate path is used for EvDate1–5 and Updated.
            LoadPropertyConvert<SmartDate, int>(EventDateProperty, dr.GetInt32("EVENT_DATE"));
            LoadProperty(ClientIdProperty, dr.GetString("CLIENT_ID").TrimEnd());
            LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
            LoadProperty(ContractIdProperty, dr.GetString("CONTRACT_ID").TrimEnd());
            LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
            LoadProperty(AssetCodeProperty, dr.GetString("ASSET_CODE").TrimEnd());
            LoadProperty(AccntCodeProperty, dr.GetString("ACCNT_CODE").TrimEnd());
            LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
            LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
            // Numeric columns come in as decimal and are converted into the SmartFloat fields. A
            // database null arrives from SafeDataReader as zero, not as an empty value.
            LoadPropertyConvert<SmartFloat, decimal>(EvValue0Property, dr.GetDecimal("EV_VALUE0"));
            LoadPropertyConvert<SmartFloat, decimal>(EvValue1Property, dr.GetDecimal("EV_VALUE1"));
            LoadPropertyConvert<SmartFloat, decimal>(EvValue3Property, dr.GetDecimal("EV_VALUE3"));
            LoadPropertyConvert<SmartFloat, decimal>(EvValue2Property, dr.GetDecimal("EV_VALUE2"));
            LoadPropertyConvert<SmartFloat, decimal>(EvValue4Property, dr.GetDecimal("EV_VALUE4"));
            LoadPropertyConvert<SmartFloat, decimal>(EvValue5Property, dr.GetDecimal("EV_VALUE5"));
            LoadPropertyConvert<SmartFloat, decimal>(EvValue6Property, dr.GetDecimal("EV_VALUE6"));
            LoadPropertyConvert<SmartFloat, decimal>(EvValue7Property, dr.GetDecimal("EV_VALUE7"));
            LoadPropertyConvert<SmartFloat, decimal>(EvValue8Property, dr.GetDecimal("EV_VALUE8"));
            LoadPropertyConvert<SmartFloat, decimal>(EvValue9Property, dr.GetDecimal("EV_VALUE9"));
            LoadPropertyConvert<SmartDate, int>(EvDate1Property, dr.GetInt32("EV_DATE1"));
            LoadPropertyConvert<SmartDate, int>(EvDate2Property, dr.GetInt32("EV_DATE2"));
            LoadPropertyConvert<SmartDate, int>(EvDate3Property, dr.GetInt32("EV_DATE3"));
            LoadPropertyConvert<SmartDate, int>(EvDate4Property, dr.GetInt32("EV_DATE4"));
            LoadPropertyConvert<SmartDate, int>(EvDate5Property, dr.GetInt32("EV_DATE5"));
            LoadProperty(NcRe0Property, dr.GetString("NC_RE0").TrimEnd());
            LoadProperty(NcRe1Property, dr.GetString("NC_RE1").TrimEnd());
            LoadProperty(NcRe2Property, dr.GetString("NC_RE2").TrimEnd());
            LoadProperty(NcRe3Property, dr.GetString("NC_RE3").TrimEnd());
            LoadProperty(NcRe4Property, dr.GetString("NC_RE4").TrimEnd());
            LoadProperty(NcRe5Property, dr.GetString("NC_RE5").TrimEnd());
            LoadProperty(NcRe6Property, dr.GetString("NC_RE6").TrimEnd());
            LoadProperty(NcRe7Property, dr.GetString("NC_RE7").TrimEnd());
            LoadProperty(NcRe8Property, dr.GetString("NC_RE8").TrimEnd());
            LoadProperty(NcRe9Property, dr.GetString("NC_RE9").TrimEnd());
            LoadProperty(EvDesc1Property, dr.GetString("EV_DESC1").TrimEnd());
            LoadProperty(EvDesc2Property, dr.GetString("EV_DESC2").TrimEnd());
            LoadProperty(EvDesc3Property, dr.GetString("EV_DESC3").TrimEnd());
            LoadProperty(EvDesc4Property, dr.GetString("EV_DESC4").TrimEnd());
            LoadProperty(EvDesc5Property, dr.GetString("EV_DESC5").TrimEnd());
            LoadProperty(LockedProperty, dr.GetString("LOCKED").TrimEnd());
            LoadProperty(LockedByProperty, dr.GetString("LOCKED_BY").TrimEnd());
            // Updated also comes from an integer column, so a row without an update date loads
            // through the same conversion as one with a zero value.
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            // UpdatedBy is the last field loaded. Since every field is read by column name, adding
            // a new column means adding both a registration and a line here.
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }

        /// <summary>
        /// Creates an new object from a dictionary.
        /// </summary>
        /// <param name="pDic">The dictionary.</param>
        /// <returns></returns>
        internal static PEVInfo GetPEVInfo(Dictionary<string, object> pDic)
        {
            // Like the reader path, this starts from a blank object created through the data
            // portal. Unlike FetchObject, the dictionary path applies no TrimEnd, so string values
            // keep any trailing spaces they arrive with.
            var obj = DataPortal.Create<PEVInfo>();

            // fetch from dictionary
            DataMapper.Map(pDic, obj, true);

            // DataMapper matches dictionary keys to property names. Passing true suppresses
            // mapping exceptions, so a key with no matching property, or a value that fails to
            // map, leaves that property at its default instead of throwing.
            return obj;
        }

        #endregion Factory Methods
    }
}
