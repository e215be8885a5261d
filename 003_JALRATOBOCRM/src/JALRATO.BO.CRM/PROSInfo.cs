/*
 * Holds one read-only prospect row for CRM lists and lookups, built on CSLA's ReadOnlyBase so
 * callers can read its values but never change them. Instances come from the internal factories
 * near the end. Each factory asks DataPortal.Create for a blank object, which runs the local
 * Create handler, and then fills it in one of three ways: from a SafeDataReader row through
 * FetchObject, from a dictionary through JsonSerialization, or with just a line number. Every
 * value lives in a statically registered CSLA property slot. The public properties mostly expose
 * those slots as strings, turning stored dates and numbers into text as they are read. The IInfo
 * and IDocLink members reuse these values to give generic code a key, a description, a lookup text
 * and a document link reference.
 */
using System;
using System.Linq;
using System.Data;
using System.Linq.Expressions;
using System.Data.Common;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.IO;
using Csla;
using Csla.Data;
using JALRATO.BO.Serializer;

using JALRATO.SmartData;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// Serializable lets the CSLA data portal move or clone the object. All instance state is kept
    /// in the registered property slots declared below rather than in private fields.
    /// </summary>
    [Serializable]
    public class PROSInfo : ReadOnlyBase<PROSInfo>, IDocLink, IInfo
    {
        #region Constructors

        /// <summary>
        /// RunLocal makes DataPortal.Create run this handler in the calling process instead of on a
        /// remote data portal server, so the factories get a blank object without a round trip. The
        /// Create attribute marks this as the create operation the portal looks for. Nothing is
        /// loaded here, so every slot holds its registered default until a factory assigns values;
        /// for example, LineNo reads as "0".
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            // Intentionally left blank
        }

        #endregion Constructors
        #region Business Methods

        /// <summary>
        /// Marks LineNo as the primary key and identity column for data-bound controls that read
        /// DataObjectField metadata. The value is stored as an int under LineNoProperty and is only
        /// surfaced as text.
        /// </summary>
        [DataObjectField(true, true)]
        public string LineNo
        {
            // ReadProperty skips CSLA's read authorization check. The stored int is formatted with
            // ToString, so a stored 42 comes back as "42".
            get { return ReadProperty<int>(LineNoProperty).ToString(); }
            // The incoming text is turned into an int by the ToInteger extension before it is
            // stored, so the slot keeps its registered int type whatever string a factory passes.
            private set { LoadProperty<int>(LineNoProperty, value.ToInteger()); }
        }

        /// <summary>
        /// Every plain text property has this shape. The getter reads its registered string slot
        /// directly. The private setter uses LoadProperty, which stores the value without running
        /// rules or authorization. Only code inside this class can assign values, which keeps the
        /// object read-only for callers.
        /// </summary>
        public string ProspectName
        {
            get { return ReadProperty<string>(ProspectNameProperty); }
            private set { LoadProperty<string>(ProspectNameProperty, value); }
        }

        public string ShortDesc
        {
            get { return ReadProperty<string>(ShortDescProperty); }
            private set { LoadProperty<string>(ShortDescProperty, value); }
        }

        public string ProspectGroup
        {
            get { return ReadProperty<string>(ProspectGroupProperty); }
            private set { LoadProperty<string>(ProspectGroupProperty, value); }
        }

        /// <summary>
        /// Telephone also supplies the IInfo Lookup value, so anything that changes how it is
        /// loaded changes that lookup text too.
        /// </summary>
        public string Telephone
        {
            get { return ReadProperty<string>(TelephoneProperty); }
            private set { LoadProperty<string>(TelephoneProperty, value); }
        }

        public string Email
        {
            get { return ReadProperty<string>(EmailProperty); }
            private set { LoadProperty<string>(EmailProperty, value); }
        }

        /// <summary>
        /// Address forms the second half of the IInfo Description, after the prospect name.
        /// </summary>
        public string Address
        {
            get { return ReadProperty<string>(AddressProperty); }
            private set { LoadProperty<string>(AddressProperty, value); }
        }

        public string Address2
        {
            get { return ReadProperty<string>(Address2Property); }
            private set { LoadProperty<string>(Address2Property, value); }
        }

        public string Country
        {
            get { return ReadProperty<string>(CountryProperty); }
            private set { LoadProperty<string>(CountryProperty, value); }
        }

        public string City
        {
            get { return ReadProperty<string>(CityProperty); }
            private set { LoadProperty<string>(CityProperty, value); }
        }

        public string District
        {
            get { return ReadProperty<string>(DistrictProperty); }
            private set { LoadProperty<string>(DistrictProperty, value); }
        }

        public string Ward
        {
            get { return ReadProperty<string>(WardProperty); }
            private set { LoadProperty<string>(WardProperty, value); }
        }

        /// <summary>
        /// Dates are held in SmartDate slots but shown as text. Unlike the plain text properties,
        /// this getter goes through GetProperty, which applies CSLA's read authorization before
        /// DateViewFormat formats the value. The setter converts the given string to a SmartDate
        /// with LoadPropertyConvert. CaptureDate, IssuedDate, the ExtDate set and Updated all
        /// follow the same pattern.
        /// </summary>
        public string EstablishmentDate
        {
            get { return GetProperty<SmartDate>(EstablishmentDateProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(EstablishmentDateProperty, value); }
        }

        public string Web
        {
            get { return ReadProperty<string>(WebProperty); }
            private set { LoadProperty<string>(WebProperty, value); }
        }

        public string ParentCompany
        {
            get { return ReadProperty<string>(ParentCompanyProperty); }
            private set { LoadProperty<string>(ParentCompanyProperty, value); }
        }

        public string ActiveBankAccnt
        {
            get { return ReadProperty<string>(ActiveBankAccntProperty); }
            private set { LoadProperty<string>(ActiveBankAccntProperty, value); }
        }

        /// <summary>
        /// CreditLimit is the only decimal-typed property. Its value sits in a SmartFloat slot and
        /// is converted to and from decimal on each read and load, so callers never see the
        /// SmartFloat wrapper.
        /// </summary>
        public decimal CreditLimit
        {
            get { return ReadPropertyConvert<SmartFloat, decimal>(CreditLimitProperty); }
            private set { LoadPropertyConvert<SmartFloat, decimal>(CreditLimitProperty, value); }
        }

        public string PaymentTerm
        {
            get { return ReadProperty<string>(PaymentTermProperty); }
            private set { LoadProperty<string>(PaymentTermProperty, value); }
        }

        public string GeoLocation
        {
            get { return ReadProperty<string>(GeoLocationProperty); }
            private set { LoadProperty<string>(GeoLocationProperty, value); }
        }

        public string TaxId
        {
            get { return ReadProperty<string>(TaxIdProperty); }
            private set { LoadProperty<string>(TaxIdProperty, value); }
        }

        public string Fax
        {
            get { return ReadProperty<string>(FaxProperty); }
            private set { LoadProperty<string>(FaxProperty, value); }
        }

        public string Dag
        {
            get { return ReadProperty<string>(DagProperty); }
            private set { LoadProperty<string>(DagProperty, value); }
        }

        public string CaptureSource
        {
            get { return ReadProperty<string>(CaptureSourceProperty); }
            private set { LoadProperty<string>(CaptureSourceProperty, value); }
        }

        public string CaptureDate
        {
            get { return GetProperty<SmartDate>(CaptureDateProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(CaptureDateProperty, value); }
        }

        public string Consultant
        {
            get { return ReadProperty<string>(ConsultantProperty); }
            private set { LoadProperty<string>(ConsultantProperty, value); }
        }

        public string Rating
        {
            get { return ReadProperty<string>(RatingProperty); }
            private set { LoadProperty<string>(RatingProperty, value); }
        }

        public string Channel
        {
            get { return ReadProperty<string>(ChannelProperty); }
            private set { LoadProperty<string>(ChannelProperty, value); }
        }

        /// <summary>
        /// FormDataId, BphNo and LeadId keep SmartInt32 slots but are exposed as strings. Each read
        /// converts the stored SmartInt32 to text through ReadPropertyConvert, and each load
        /// converts the text back into the slot type.
        /// </summary>
        public string FormDataId
        {
            get { return ReadPropertyConvert<SmartInt32, string>(FormDataIdProperty); }
            private set { LoadPropertyConvert<SmartInt32, string>(FormDataIdProperty, value); }
        }

        public string BphNo
        {
            get { return ReadPropertyConvert<SmartInt32, string>(BphNoProperty); }
            private set { LoadPropertyConvert<SmartInt32, string>(BphNoProperty, value); }
        }

        public string CustomerCode
        {
            get { return ReadProperty<string>(CustomerCodeProperty); }
            private set { LoadProperty<string>(CustomerCodeProperty, value); }
        }

        public string LeadId
        {
            get { return ReadPropertyConvert<SmartInt32, string>(LeadIdProperty); }
            private set { LoadPropertyConvert<SmartInt32, string>(LeadIdProperty, value); }
        }

        public string Notes
        {
            get { return ReadProperty<string>(NotesProperty); }
            private set { LoadProperty<string>(NotesProperty, value); }
        }

        public string FollowUpBy
        {
            get { return ReadProperty<string>(FollowUpByProperty); }
            private set { LoadProperty<string>(FollowUpByProperty, value); }
        }

        public string IdNumber
        {
            get { return ReadProperty<string>(IdNumberProperty); }
            private set { LoadProperty<string>(IdNumberProperty, value); }
        }

        public string Gender
        {
            get { return ReadProperty<string>(GenderProperty); }
            private set { LoadProperty<string>(GenderProperty, value); }
        }

        public string MaritalStatus
        {
            get { return ReadProperty<string>(MaritalStatusProperty); }
            private set { LoadProperty<string>(MaritalStatusProperty, value); }
        }

        public string CustomerType
        {
            get { return ReadProperty<string>(CustomerTypeProperty); }
            private set { LoadProperty<string>(CustomerTypeProperty, value); }
        }

        public string Branch
        {
            get { return ReadProperty<string>(BranchProperty); }
            private set { LoadProperty<string>(BranchProperty, value); }
        }

        public string Contact
        {
            get { return ReadProperty<string>(ContactProperty); }
            private set { LoadProperty<string>(ContactProperty, value); }
        }

        /// <summary>
        /// WardPa, DistrictPa, CityPa and CountryPa are slots separate from Ward, District, City
        /// and Country. Each is loaded from its own column, and nothing in this class copies one
        /// set into the other.
        /// </summary>
        public string WardPa
        {
            get { return ReadProperty<string>(WardPaProperty); }
            private set { LoadProperty<string>(WardPaProperty, value); }
        }

        public string DistrictPa
        {
            get { return ReadProperty<string>(DistrictPaProperty); }
            private set { LoadProperty<string>(DistrictPaProperty, value); }
        }

        public string CityPa
        {
            get { return ReadProperty<string>(CityPaProperty); }
            private set { LoadProperty<string>(CityPaProperty, value); }
        }

        public string CountryPa
        {
            get { return ReadProperty<string>(CountryPaProperty); }
            private set { LoadProperty<string>(CountryPaProperty, value); }
        }

        public string Nationality
        {
            get { return ReadProperty<string>(NationalityProperty); }
            private set { LoadProperty<string>(NationalityProperty, value); }
        }

        public string Agent
        {
            get { return ReadProperty<string>(AgentProperty); }
            private set { LoadProperty<string>(AgentProperty, value); }
        }

        public string IssuedBy
        {
            get { return ReadProperty<string>(IssuedByProperty); }
            private set { LoadProperty<string>(IssuedByProperty, value); }
        }

        public string IssuedDate
        {
            get { return GetProperty<SmartDate>(IssuedDateProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(IssuedDateProperty, value); }
        }

        public string IncomeLevel
        {
            get { return ReadProperty<string>(IncomeLevelProperty); }
            private set { LoadProperty<string>(IncomeLevelProperty, value); }
        }

        public string Occupation
        {
            get { return ReadProperty<string>(OccupationProperty); }
            private set { LoadProperty<string>(OccupationProperty, value); }
        }

        public string JobTitle
        {
            get { return ReadProperty<string>(JobTitleProperty); }
            private set { LoadProperty<string>(JobTitleProperty, value); }
        }

        public string ProductGroup
        {
            get { return ReadProperty<string>(ProductGroupProperty); }
            private set { LoadProperty<string>(ProductGroupProperty, value); }
        }

        public string ReDirection
        {
            get { return ReadProperty<string>(ReDirectionProperty); }
            private set { LoadProperty<string>(ReDirectionProperty, value); }
        }

        public string ReLocation
        {
            get { return ReadProperty<string>(ReLocationProperty); }
            private set { LoadProperty<string>(ReLocationProperty, value); }
        }

        public string ReAgency
        {
            get { return ReadProperty<string>(ReAgencyProperty); }
            private set { LoadProperty<string>(ReAgencyProperty, value); }
        }

        /// <summary>
        /// Concern1 through Concern5 are five independent text slots, each mapped to its own
        /// CONCERN column in FetchObject. No logic here treats them as a list.
        /// </summary>
        public string Concern1
        {
            get { return ReadProperty<string>(Concern1Property); }
            private set { LoadProperty<string>(Concern1Property, value); }
        }

        public string Concern2
        {
            get { return ReadProperty<string>(Concern2Property); }
            private set { LoadProperty<string>(Concern2Property, value); }
        }

        public string Concern3
        {
            get { return ReadProperty<string>(Concern3Property); }
            private set { LoadProperty<string>(Concern3Property, value); }
        }

        public string Concern4
        {
            get { return ReadProperty<string>(Concern4Property); }
            private set { LoadProperty<string>(Concern4Property, value); }
        }

        public string Concern5
        {
            get { return ReadProperty<string>(Concern5Property); }
            private set { LoadProperty<string>(Concern5Property, value); }
        }

        /// <summary>
        /// AnalP0 through AnalP9 are ten independent text slots numbered from zero, each loaded
        /// from the ANAL_P column with the same number.
        /// </summary>
        public string AnalP0
        {
            get { return ReadProperty<string>(AnalP0Property); }
            private set { LoadProperty<string>(AnalP0Property, value); }
        }

        public string AnalP1
        {
            get { return ReadProperty<string>(AnalP1Property); }
            private set { LoadProperty<string>(AnalP1Property, value); }
        }

        public string AnalP2
        {
            get { return ReadProperty<string>(AnalP2Property); }
            private set { LoadProperty<string>(AnalP2Property, value); }
        }

        public string AnalP3
        {
            get { return ReadProperty<string>(AnalP3Property); }
            private set { LoadProperty<string>(AnalP3Property, value); }
        }

        public string AnalP4
        {
            get { return ReadProperty<string>(AnalP4Property); }
            private set { LoadProperty<string>(AnalP4Property, value); }
        }

        public string AnalP5
        {
            get { return ReadProperty<string>(AnalP5Property); }
            private set { LoadProperty<string>(AnalP5Property, value); }
        }

        public string AnalP6
        {
            get { return ReadProperty<string>(AnalP6Property); }
            private set { LoadProperty<string>(AnalP6Property, value); }
        }

        public string AnalP7
        {
            get { return ReadProperty<string>(AnalP7Property); }
            private set { LoadProperty<string>(AnalP7Property, value); }
        }

        public string AnalP8
        {
            get { return ReadProperty<string>(AnalP8Property); }
            private set { LoadProperty<string>(AnalP8Property, value); }
        }

        public string AnalP9
        {
            get { return ReadProperty<string>(AnalP9Property); }
            private set { LoadProperty<string>(AnalP9Property, value); }
        }

        /// <summary>
        /// ExtDate0 through ExtDate4 are five date slots handled like EstablishmentDate: stored as
        /// SmartDate, loaded from integer columns, and formatted to text by DateViewFormat on each
        /// read.
        /// </summary>
        public string ExtDate0
        {
            get { return GetProperty<SmartDate>(ExtDate0Property).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate0Property, value); }
        }

        public string ExtDate1
        {
            get { return GetProperty<SmartDate>(ExtDate1Property).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate1Property, value); }
        }

        public string ExtDate2
        {
            get { return GetProperty<SmartDate>(ExtDate2Property).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
        }

        public string ExtDate3
        {
            get { return GetProperty<SmartDate>(ExtDate3Property).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
        }

        public string ExtDate4
        {
            get { return GetProperty<SmartDate>(ExtDate4Property).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
        }

        /// <summary>
        /// ExtDes0 through ExtDes4 are five plain text slots, read directly and trimmed of trailing
        /// whitespace when fetched from a reader.
        /// </summary>
        public string ExtDes0
        {
            get { return ReadProperty<string>(ExtDes0Property); }
            private set { LoadProperty<string>(ExtDes0Property, value); }
        }

        public string ExtDes1
        {
            get { return ReadProperty<string>(ExtDes1Property); }
            private set { LoadProperty<string>(ExtDes1Property, value); }
        }

        public string ExtDes2
        {
            get { return ReadProperty<string>(ExtDes2Property); }
            private set { LoadProperty<string>(ExtDes2Property, value); }
        }

        public string ExtDes3
        {
            get { return ReadProperty<string>(ExtDes3Property); }
            private set { LoadProperty<string>(ExtDes3Property, value); }
        }

        public string ExtDes4
        {
            get { return ReadProperty<string>(ExtDes4Property); }
            private set { LoadProperty<string>(ExtDes4Property, value); }
        }

        /// <summary>
        /// Updated is the only date slot registered with an explicit default, a freshly constructed
        /// SmartDate. An instance that was never fetched therefore still has a SmartDate value to
        /// format here.
        /// </summary>
        public string Updated
        {
            get { return GetProperty<SmartDate>(UpdatedProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        public string UpdatedBy
        {
            get { return ReadProperty<string>(UpdatedByProperty); }
            private set { LoadProperty<string>(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Returns the line number text, so a list or control that shows the object through
        /// ToString displays its key; a stored line number of 42 shows as "42".
        /// </summary>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        /// <summary>
        /// The IInfo members let generic lookup code treat this prospect like any other info
        /// object, with the line number serving as its code.
        /// </summary>
        string IInfo.Code => this.LineNo;

        /// <summary>
        /// Joins name and address with a spaced dash. With ProspectName "Acme Trading" and Address
        /// "12 Harbour Rd", the result is "Acme Trading - 12 Harbour Rd". An empty address still
        /// leaves the trailing " - ".
        /// </summary>
        string IInfo.Description => this.ProspectName + " - " + this.Address;

        /// <summary>
        /// The telephone number is what generic lookups receive as this object's lookup text.
        /// </summary>
        string IInfo.Lookup => this.Telephone;

        /// <summary>
        /// Status is always the empty string; no slot of this class feeds it.
        /// </summary>
        string IInfo.Status => "";

        /// <summary>
        /// Builds a link reference from the document type, a hash sign, then the line number. If
        /// GetDocType returned "X" and LineNo were 42, the result would be "X#42". GetDocType is
        /// reached through a cast because it is an explicit interface member and cannot be called
        /// on this directly.
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return String.Format("{0}#{1}", ((IDocLink)this).GetDocType(), LineNo);
        }

        /// <summary>
        /// Derives the document type from the object's runtime type through the ToEditableClassName
        /// and Leaf extensions. Because GetType is used rather than a fixed type, a derived class
        /// would report a name based on its own class.
        /// </summary>
        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }
        #endregion Business Methods

        /// <summary>
        /// Each static PropertyInfo registers one slot with CSLA's field manager. The lambda only
        /// names the public property; the generic argument fixes the stored type. That is why
        /// LineNoProperty is int although LineNo is a string, and why the date, SmartFloat and
        /// SmartInt32 slots differ from their public types. Every read and load in this class uses
        /// the registered type as its first generic argument, and any new property must do the
        /// same.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        public static readonly PropertyInfo<string> ProspectNameProperty = RegisterProperty<string>(c => c.ProspectName);
        public static readonly PropertyInfo<string> ShortDescProperty = RegisterProperty<string>(c => c.ShortDesc);
        public static readonly PropertyInfo<string> ProspectGroupProperty = RegisterProperty<string>(c => c.ProspectGroup);
        public static readonly PropertyInfo<string> TelephoneProperty = RegisterProperty<string>(c => c.Telephone);
        public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);
        public static readonly PropertyInfo<string> AddressProperty = RegisterProperty<string>(c => c.Address);
        public static readonly PropertyInfo<string> Address2Property = RegisterProperty<string>(c => c.Address2);
        public static readonly PropertyInfo<string> CountryProperty = RegisterProperty<string>(c => c.Country);
        public static readonly PropertyInfo<string> CityProperty = RegisterProperty<string>(c => c.City);
        public static readonly PropertyInfo<string> DistrictProperty = RegisterProperty<string>(c => c.District);
        public static readonly PropertyInfo<string> WardProperty = RegisterProperty<string>(c => c.Ward);
        public static readonly PropertyInfo<SmartDate> EstablishmentDateProperty = RegisterProperty<SmartDate>(c => c.EstablishmentDate);
        public static readonly PropertyInfo<string> WebProperty = RegisterProperty<string>(c => c.Web);
        public static readonly PropertyInfo<string> ParentCompanyProperty = RegisterProperty<string>(c => c.ParentCompany);
        public static readonly PropertyInfo<string> ActiveBankAccntProperty = RegisterProperty<string>(c => c.ActiveBankAccnt);
        public static readonly PropertyInfo<SmartFloat> CreditLimitProperty = RegisterProperty<SmartFloat>(c => c.CreditLimit);
        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);
        public static readonly PropertyInfo<string> GeoLocationProperty = RegisterProperty<string>(c => c.GeoLocation);
        public static readonly PropertyInfo<string> TaxIdProperty = RegisterProperty<string>(c => c.TaxId);
        public static readonly PropertyInfo<string> FaxProperty = RegisterProperty<string>(c => c.Fax);
        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        public static readonly PropertyInfo<string> CaptureSourceProperty = RegisterProperty<string>(c => c.CaptureSource);
        public static readonly PropertyInfo<SmartDate> CaptureDateProperty = RegisterProperty<SmartDate>(c => c.CaptureDate);
        public static readonly PropertyInfo<string> ConsultantProperty = RegisterProperty<string>(c => c.Consultant);
        public static readonly PropertyInfo<string> RatingProperty = RegisterProperty<string>(c => c.Rating);
        public static readonly PropertyInfo<string> ChannelProperty = RegisterProperty<string>(c => c.Channel);
        public static readonly PropertyInfo<SmartInt32> FormDataIdProperty = RegisterProperty<SmartInt32>(c => c.FormDataId);
        public static readonly PropertyInfo<SmartInt32> BphNoProperty = RegisterProperty<SmartInt32>(c => c.BphNo);
        public static readonly PropertyInfo<string> CustomerCodeProperty = RegisterProperty<string>(c => c.CustomerCode);
        public static readonly PropertyInfo<SmartInt32> LeadIdProperty = RegisterProperty<SmartInt32>(c => c.LeadId);
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        public static readonly PropertyInfo<string> FollowUpByProperty = RegisterProperty<string>(c => c.FollowUpBy);
        public static readonly PropertyInfo<string> IdNumberProperty = RegisterProperty<string>(c => c.IdNumber);
        public static readonly PropertyInfo<string> GenderProperty = RegisterProperty<string>(c => c.Gender);
        public static readonly PropertyInfo<string> MaritalStatusProperty = RegisterProperty<string>(c => c.MaritalStatus);
        public static readonly PropertyInfo<string> CustomerTypeProperty = RegisterProperty<string>(c => c.CustomerType);
        public static readonly PropertyInfo<string> BranchProperty = RegisterProperty<string>(c => c.Branch);
        public static readonly PropertyInfo<string> ContactProperty = RegisterProperty<string>(c => c.Contact);
        public static readonly PropertyInfo<string> WardPaProperty = RegisterProperty<string>(c => c.WardPa);
        public static readonly PropertyInfo<string> DistrictPaProperty = RegisterProperty<string>(c => c.DistrictPa);
        public static readonly PropertyInfo<string> CityPaProperty = RegisterProperty<string>(c => c.CityPa);
        public static readonly PropertyInfo<string> CountryPaProperty = RegisterProperty<string>(c => c.CountryPa);
        public static readonly PropertyInfo<string> NationalityProperty = RegisterProperty<string>(c => c.Nationality);
        public static readonly PropertyInfo<string> AgentProperty = RegisterProperty<string>(c => c.Agent);
        public static readonly PropertyInfo<string> IssuedByProperty = RegisterProperty<string>(c => c.IssuedBy);
        public static readonly PropertyInfo<SmartDate> IssuedDateProperty = RegisterProperty<SmartDate>(c => c.IssuedDate);
        public static readonly PropertyInfo<string> IncomeLevelProperty = RegisterProperty<string>(c => c.IncomeLevel);
        public static readonly PropertyInfo<string> OccupationProperty = RegisterProperty<string>(c => c.Occupation);
        public static readonly PropertyInfo<string> JobTitleProperty = RegisterProperty<string>(c => c.JobTitle);
        public static readonly PropertyInfo<string> ProductGroupProperty = RegisterProperty<string>(c => c.ProductGroup);
        public static readonly PropertyInfo<string> ReDirectionProperty = RegisterProperty<string>(c => c.ReDirection);
        public static readonly PropertyInfo<string> ReLocationProperty = RegisterProperty<string>(c => c.ReLocation);
        public static readonly PropertyInfo<string> ReAgencyProperty = RegisterProperty<string>(c => c.ReAgency);
        public static readonly PropertyInfo<string> Concern1Property = RegisterProperty<string>(c => c.Concern1);
        public static readonly PropertyInfo<string> Concern2Property = RegisterProperty<string>(c => c.Concern2);
        public static readonly PropertyInfo<string> Concern3Property = RegisterProperty<string>(c => c.Concern3);
        public static readonly PropertyInfo<string> Concern4Property = RegisterProperty<string>(c => c.Concern4);
        public static readonly PropertyInfo<string> Concern5Property = RegisterProperty<string>(c => c.Concern5);
        public static readonly PropertyInfo<string> AnalP0Property = RegisterProperty<string>(c => c.AnalP0);
        public static readonly PropertyInfo<string> AnalP1Property = RegisterProperty<string>(c => c.AnalP1);
        public static readonly PropertyInfo<string> AnalP2Property = RegisterProperty<string>(c => c.AnalP2);
        public static readonly PropertyInfo<string> AnalP3Property = RegisterProperty<string>(c => c.AnalP3);
        public static readonly PropertyInfo<string> AnalP4Property = RegisterProperty<string>(c => c.AnalP4);
        public static readonly PropertyInfo<string> AnalP5Property = RegisterProperty<string>(c => c.AnalP5);
        public static readonly PropertyInfo<string> AnalP6Property = RegisterProperty<string>(c => c.AnalP6);
        public static readonly PropertyInfo<string> AnalP7Property = RegisterProperty<string>(c => c.AnalP7);
        public static readonly PropertyInfo<string> AnalP8Property = RegisterProperty<string>(c => c.AnalP8);
        public static readonly PropertyInfo<string> AnalP9Property = RegisterProperty<string>(c => c.AnalP9);
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        public static readonly PropertyInfo<string> ExtDes0Property = RegisterProperty<string>(c => c.ExtDes0);
        public static readonly PropertyInfo<string> ExtDes1Property = RegisterProperty<string>(c => c.ExtDes1);
        public static readonly PropertyInfo<string> ExtDes2Property = RegisterProperty<string>(c => c.ExtDes2);
        public static readonly PropertyInfo<string> ExtDes3Property = RegisterProperty<string>(c => c.ExtDes3);
        public static readonly PropertyInfo<string> ExtDes4Property = RegisterProperty<string>(c => c.ExtDes4);
        /// <summary>
        /// The extra arguments give this slot an empty friendly name and a newly constructed
        /// SmartDate as its default value, which is what Updated formats until a fetch overwrites
        /// it.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        /// <summary>
        /// Creates an instance whose only assigned value is the line number. The default empty
        /// argument goes through ToInteger like any other value, and every other slot keeps its
        /// registered default.
        /// </summary>
        internal static PROSInfo EmptyPROSInfo(string pLineNo = "")
        {
            // DataPortal.Create runs the local Create handler, so this path needs no database
            // access.
            var obj = DataPortal.Create<PROSInfo>();
            obj.LineNo = pLineNo;
            return obj;
        }

        /// <summary>
        /// Builds one object from the current row of an already open reader. The caller must have
        /// positioned the reader on a row, since FetchObject only reads columns and never advances
        /// it.
        /// </summary>
        internal static PROSInfo GetPROSInfo(SafeDataReader dr)
        {
            var obj = DataPortal.Create<PROSInfo>();
            obj.FetchObject(dr);
            return obj;
        }

        /// <summary>
        /// Builds an object from a dictionary of values, handing the whole fill to
        /// JsonSerialization.PopulateObjectData. FetchObject is not used on this path, so its
        /// column reads and trimming do not apply here.
        /// </summary>
        internal static PROSInfo GetPROSInfo(Dictionary<string, object> pDic)
        {
            var obj = DataPortal.Create<PROSInfo>();
            JsonSerialization.PopulateObjectData(obj, pDic);
            return obj;
        }

        #region Database Commands
        #region Fetch

        /// <summary>
        /// Copies one reader row into every registered slot, naming each column explicitly. An
        /// absent or renamed column makes the by-name lookup throw, so any query feeding this
        /// reader must return all of these columns. Values go in through LoadProperty and
        /// LoadPropertyConvert, which bypass rules and authorization.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            // Value properties
            LoadProperty<int>(LineNoProperty, dr.GetInt32("LINE_NO"));
            // Text columns are trimmed at the end only, which drops trailing padding, such as that
            // of fixed-width character columns, while keeping any leading spaces. SafeDataReader
            // returns an empty string for a database null, so TrimEnd always has a string to work
            // on.
            LoadProperty<string>(ProspectNameProperty, dr.GetString("PROSPECT_NAME").TrimEnd());
            LoadProperty<string>(ShortDescProperty, dr.GetString("SHORT_DESC").TrimEnd());
            LoadProperty<string>(ProspectGroupProperty, dr.GetString("PROSPECT_GROUP").TrimEnd());
            LoadProperty<string>(TelephoneProperty, dr.GetString("TELEPHONE").TrimEnd());
            LoadProperty<string>(EmailProperty, dr.GetString("EMAIL").TrimEnd());
            LoadProperty<string>(AddressProperty, dr.GetString("ADDRESS").TrimEnd());
            LoadProperty<string>(Address2Property, dr.GetString("ADDRESS2").TrimEnd());
            LoadProperty<string>(CountryProperty, dr.GetString("COUNTRY").TrimEnd());
            LoadProperty<string>(CityProperty, dr.GetString("CITY").TrimEnd());
            LoadProperty<string>(DistrictProperty, dr.GetString("DISTRICT").TrimEnd());
            LoadProperty<string>(WardProperty, dr.GetString("WARD").TrimEnd());
            // Dates arrive as integer columns and are converted into SmartDate slots by
            // LoadPropertyConvert. The getter later formats them back to text, so the integer
            // never reaches callers.
            LoadPropertyConvert<SmartDate, int>(EstablishmentDateProperty, dr.GetInt32("ESTABLISHMENT_DATE"));
            LoadProperty<string>(WebProperty, dr.GetString("WEB").TrimEnd());
            LoadProperty<string>(ParentCompanyProperty, dr.GetString("PARENT_COMPANY").TrimEnd());
            LoadProperty<string>(ActiveBankAccntProperty, dr.GetString("ACTIVE_BANK_ACCNT").TrimEnd());
            // The decimal column is wrapped into the SmartFloat slot here, the reverse of the
            // conversion the CreditLimit getter performs on each read.
            LoadPropertyConvert<SmartFloat, decimal>(CreditLimitProperty, dr.GetDecimal("CREDIT_LIMIT"));
            LoadProperty<string>(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
            LoadProperty<string>(GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
            LoadProperty<string>(TaxIdProperty, dr.GetString("TAX_ID").TrimEnd());
            LoadProperty<string>(FaxProperty, dr.GetString("FAX").TrimEnd());
            LoadProperty<string>(DagProperty, dr.GetString("DAG").TrimEnd());
            LoadProperty<string>(CaptureSourceProperty, dr.GetString("CAPTURE_SOURCE").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(CaptureDateProperty, dr.GetInt32("CAPTURE_DATE"));
            LoadProperty<string>(ConsultantProperty, dr.GetString("CONSULTANT").TrimEnd());
            LoadProperty<string>(RatingProperty, dr.GetString("RATING").TrimEnd());
            LoadProperty<string>(ChannelProperty, dr.GetString("CHANNEL").TrimEnd());
            // These integer columns fill SmartInt32 slots through LoadPropertyConvert; the public
            // FormDataId, BphNo and LeadId properties then turn them into text.
            LoadPropertyConvert<SmartInt32, int>(FormDataIdProperty, dr.GetInt32("FORM_DATA_ID"));
            LoadPropertyConvert<SmartInt32, int>(BphNoProperty, dr.GetInt32("BPH_NO"));
            LoadProperty<string>(CustomerCodeProperty, dr.GetString("CUSTOMER_CODE").TrimEnd());
            LoadPropertyConvert<SmartInt32, int>(LeadIdProperty, dr.GetInt32("LEAD_ID"));
            LoadProperty<string>(NotesProperty, dr.GetString("NOTES").TrimEnd());
            LoadProperty<string>(FollowUpByProperty, dr.GetString("FOLLOW_UP_BY").TrimEnd());
            LoadProperty<string>(IdNumberProperty, dr.GetString("ID_NUMBER").TrimEnd());
            LoadProperty<string>(GenderProperty, dr.GetString("GENDER").TrimEnd());
            LoadProperty<string>(MaritalStatusProperty, dr.GetString("MARITAL_STATUS").TrimEnd());
            LoadProperty<string>(CustomerTypeProperty, dr.GetString("CUSTOMER_TYPE").TrimEnd());
            LoadProperty<string>(BranchProperty, dr.GetString("BRANCH").TrimEnd());
            LoadProperty<string>(ContactProperty, dr.GetString("CONTACT").TrimEnd());
            LoadProperty<string>(WardPaProperty, dr.GetString("WARD_PA").TrimEnd());
            LoadProperty<string>(DistrictPaProperty, dr.GetString("DISTRICT_PA").TrimEnd());
            LoadProperty<string>(CityPaProperty, dr.GetString("CITY_PA").TrimEnd());
            LoadProperty<string>(CountryPaProperty, dr.GetString("COUNTRY_PA").TrimEnd());
            LoadProperty<string>(NationalityProperty, dr.GetString("NATIONALITY").TrimEnd());
            LoadProperty<string>(AgentProperty, dr.GetString("AGENT").TrimEnd());
            LoadProperty<string>(IssuedByProperty, dr.GetString("ISSUED_BY").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(IssuedDateProperty, dr.GetInt32("ISSUED_DATE"));
            LoadProperty<string>(IncomeLevelProperty, dr.GetString("INCOME_LEVEL").TrimEnd());
            LoadProperty<string>(OccupationProperty, dr.GetString("OCCUPATION").TrimEnd());
            LoadProperty<string>(JobTitleProperty, dr.GetString("JOB_TITLE").TrimEnd());
            LoadProperty<string>(ProductGroupProperty, dr.GetString("PRODUCT_GROUP").TrimEnd());
            LoadProperty<string>(ReDirectionProperty, dr.GetString("RE_DIRECTION").TrimEnd());
            LoadProperty<string>(ReLocationProperty, dr.GetString("RE_LOCATION").TrimEnd());
            LoadProperty<string>(ReAgencyProperty, dr.GetString("RE_AGENCY").TrimEnd());
            LoadProperty<string>(Concern1Property, dr.GetString("CONCERN1").TrimEnd());
            LoadProperty<string>(Concern2Property, dr.GetString("CONCERN2").TrimEnd());
            LoadProperty<string>(Concern3Property, dr.GetString("CONCERN3").TrimEnd());
            LoadProperty<string>(Concern4Property, dr.GetString("CONCERN4").TrimEnd());
            LoadProperty<string>(Concern5Property, dr.GetString("CONCERN5").TrimEnd());
            LoadProperty<string>(AnalP0Property, dr.GetString("ANAL_P0").TrimEnd());
            LoadProperty<string>(AnalP1Property, dr.GetString("ANAL_P1").TrimEnd());
            LoadProperty<string>(AnalP2Property, dr.GetString("ANAL_P2").TrimEnd());
            LoadProperty<string>(AnalP3Property, dr.GetString("ANAL_P3").TrimEnd());
            LoadProperty<string>(AnalP4Property, dr.GetString("ANAL_P4").TrimEnd());
            LoadProperty<string>(AnalP5Property, dr.GetString("ANAL_P5").TrimEnd());
            LoadProperty<string>(AnalP6Property, dr.GetString("ANAL_P6").TrimEnd());
            LoadProperty<string>(AnalP7Property, dr.GetString("ANAL_P7").TrimEnd());
            LoadProperty<string>(AnalP8Property, dr.GetString("ANAL_P8").TrimEnd());
            LoadProperty<string>(AnalP9Property, dr.GetString("ANAL_P9").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
            LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
            LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
            LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
            LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
            LoadProperty<string>(ExtDes0Property, dr.GetString("EXT_DES0").TrimEnd());
            LoadProperty<string>(ExtDes1Property, dr.GetString("EXT_DES1").TrimEnd());
            LoadProperty<string>(ExtDes2Property, dr.GetString("EXT_DES2").TrimEnd());
            LoadProperty<string>(ExtDes3Property, dr.GetString("EXT_DES3").TrimEnd());
            LoadProperty<string>(ExtDes4Property, dr.GetString("EXT_DES4").TrimEnd());
            // Updated is overwritten from the row here, replacing the default SmartDate given at
            // registration.
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty<string>(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }
        #endregion Fetch
        #endregion Database Commands
    }
}
