/*
 * Keeps one prospect row as a CSLA editable business object whose data sits in a table named
 * pbs_CRM_PROSPECT_ followed by an entity code. Static factories build a private Criteria holding
 * the line number and the current GetDTB() value, then hand it to the CSLA DataPortal, which runs
 * DataPortal_Create, DataPortal_Fetch or DataPortal_Delete. SaveBOAsync leads to DataPortal_Insert
 * or DataPortal_Update, which call stored procedures sharing one parameter list, and then clears
 * the PROSInfoList cache. Most fields are plain strings. Dates, the credit limit and three ids are
 * held as SmartDate, SmartFloat or SmartInt32 but exposed as text, and go to and from the database
 * as int or decimal columns.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Csla;
using Csla.Data;
using JALRATO.Database;
using JALRATO.CORE;
using JALRATO.CORE.Reports;
using JALRATO.CORE.Annotation;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Structure;
using JALRATO.CORE.Services.CRM.Prospects;
using JALRATO.Helper.Localization.Attributes;
using JALRATO.Interfaces;
using JALRATO.SmartData;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// Serializable lets the DataPortal carry the object between client and server. The TableName
    /// attribute names a table ending in XXX, but the SQL below builds the real name at run time by
    /// appending DTB, GetDTB() or the criteria's DB value.
    /// </summary>
    [Serializable]      
    [LanletecCommand(Desc = "Prospect")]
    [JALRATO.Helper.DB(TableName = "pbs_CRM_PROSPECT_XXX")]
    public class PROS : EBO<PROS>, IDocLink, ISupportQueryInfoList
    {
        #region Properties
        /// <summary>
        /// Command name published by this object; the new modifier hides any inherited APICommand
        /// when the member is reached through PROS.
        /// </summary>
        public new const string APICommand = "pbs_bo_crm_pros";
        /// <summary>
        /// DTB reads the base EntityCode and writes through SetEntity. Its value becomes the suffix
        /// of every table and procedure name this instance uses, so it must be set before fetch,
        /// insert, update or save. Example: with DTB "ABC", the fetch reads pbs_CRM_PROSPECT_ABC
        /// and the insert calls pbs_CRM_PROSPECT_ABC_Insert.
        /// </summary>
        string DTB { get { return base.EntityCode; } set { SetEntity(value); } }
        /// <summary>
        /// LineNo is the record key: DataObjectField marks it as primary key and identity, and
        /// CellInfo sets Hidden on it.
        /// </summary>
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo
        {
            // Stored as Int32 but exposed as text. The private setter uses LoadProperty, so
            // assigning it does not run rules. A stored 42 reads back as "42". Only this class can
            // change it: from a criteria, on copy, or from the insert procedure's output.
            get { return GetPropertyConvert<Int32, string>(LineNoProperty); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        /// <summary> Prospect Info </summary>
        [CellInfo(GroupName = "Prospect Info", Tips = "Prospect name")]
        [Rule(Required = true)]
        public string ProspectName
        {
            // ProspectName is the only property here with a Rule attribute (Required). Like the
            // other plain string properties, its setter calls SetProperty, which in CSLA checks
            // rules and marks the object dirty when the value changes.
            get { return GetProperty(ProspectNameProperty); }
            set { SetProperty(ProspectNameProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Short description of Prospect")]
        public string ShortDesc
        {
            get { return GetProperty(ShortDescProperty); }
            set { SetProperty(ShortDescProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Prospect group")]
        public string ProspectGroup
        {
            get { return GetProperty(ProspectGroupProperty); }
            set { SetProperty(ProspectGroupProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Telephone")]
        public string Telephone
        {
            get { return GetProperty(TelephoneProperty); }
            set { SetProperty(TelephoneProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Mail")]
        public string Email
        {
            get { return GetProperty(EmailProperty); }
            set { SetProperty(EmailProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Address")]
        public string Address
        {
            get { return GetProperty(AddressProperty); }
            set { SetProperty(AddressProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Address")]
        public string Address2
        {
            get { return GetProperty(Address2Property); }
            set { SetProperty(Address2Property, value); }
        }
        /// <summary>
        /// Country, City, District and Ward pass a code name and TEXT type as the first CellInfo
        /// arguments. CountryPa, CityPa, DistrictPa and WardPa further down reuse the same four
        /// names for a second address set.
        /// </summary>
        [CellInfo("COUNTRY", CellDataType.TEXT, GroupName = "Prospect Info", Tips = "Country")]
        public string Country
        {
            get { return GetProperty(CountryProperty); }
            set { SetProperty(CountryProperty, value); }
        }
        [CellInfo("CITY", CellDataType.TEXT, GroupName = "Prospect Info", Tips = "City")]
        public string City
        {
            get { return GetProperty(CityProperty); }
            set { SetProperty(CityProperty, value); }
        }
        [CellInfo("DISTRICT", CellDataType.TEXT, GroupName = "Prospect Info", Tips = "District")]
        public string District
        {
            get { return GetProperty(DistrictProperty); }
            set { SetProperty(DistrictProperty, value); }
        }
        [CellInfo("WARD", CellDataType.TEXT, GroupName = "Prospect Info", Tips = "Ward")]
        public string Ward
        {
            get { return GetProperty(WardProperty); }
            set { SetProperty(WardProperty, value); }
        }
        /// <summary>
        /// The date properties (EstablishmentDate, CaptureDate, IssuedDate and ExtDate0 to
        /// ExtDate4) share one pattern. A SmartDate is stored, the getter returns its Text, and the
        /// setter converts the given string back with SetPropertyConvert. FetchObject fills them
        /// from integer columns.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Prospect Info", Tips = "Establishment date")]
        public string EstablishmentDate
        {
            get { return GetProperty(EstablishmentDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(EstablishmentDateProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Web")]
        public string Web
        {
            get { return GetProperty(WebProperty); }
            set { SetProperty(WebProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Parent company")]
        public string ParentCompany
        {
            get { return GetProperty(ParentCompanyProperty); }
            set { SetProperty(ParentCompanyProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Active band account")]
        public string ActiveBankAccnt
        {
            get { return GetProperty(ActiveBankAccntProperty); }
            set { SetProperty(ActiveBankAccntProperty, value); }
        }
        /// <summary>
        /// CreditLimit follows the date pattern with SmartFloat. FetchObject loads it from the
        /// decimal CREDIT_LIMIT column, the getter returns the SmartFloat's Text, and
        /// AddInsertParameters sends it back as a decimal.
        /// </summary>
        [CellInfo(GroupName = "Prospect Info", Tips = "Credit Limit")]
        public string CreditLimit
        {
            get { return GetProperty(CreditLimitProperty).Text; }
            set { SetPropertyConvert<SmartFloat, string>(CreditLimitProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Payment term")]
        public string PaymentTerm
        {
            get { return GetProperty(PaymentTermProperty); }
            set { SetProperty(PaymentTermProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Geographical location")]
        public string GeoLocation
        {
            get { return GetProperty(GeoLocationProperty); }
            set { SetProperty(GeoLocationProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Tax Id")]
        public string TaxId
        {
            get { return GetProperty(TaxIdProperty); }
            set { SetProperty(TaxIdProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Fax")]
        public string Fax
        {
            get { return GetProperty(FaxProperty); }
            set { SetProperty(FaxProperty, value); }
        }

        /// <summary> Other Info </summary>
        [CellInfo(GroupName = "Other Info", Tips = "DAG")]
        public string Dag
        {
            get { return GetProperty(DagProperty); }
            set { SetProperty(DagProperty, value); }
        }
        [CellInfo(GroupName = "Other Info", Tips = "Capture source")]
        public string CaptureSource
        {
            get { return GetProperty(CaptureSourceProperty); }
            set { SetProperty(CaptureSourceProperty, value); }
        }
        [CellInfo("Calendar", GroupName = "Other Info", Tips = "Capture date")]
        public string CaptureDate
        {
            get { return GetProperty(CaptureDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(CaptureDateProperty, value); }
        }
        [CellInfo(GroupName = "Other Info", Tips = "Consutant")]
        public string Consultant
        {
            get { return GetProperty(ConsultantProperty); }
            set { SetProperty(ConsultantProperty, value); }
        }
        [CellInfo(GroupName = "Other Info", Tips = "Rating")]
        public string Rating
        {
            get { return GetProperty(RatingProperty); }
            set { SetProperty(RatingProperty, value); }
        }
        [CellInfo(GroupName = "Other Info", Tips = "Channel")]
        public string Channel
        {
            get { return GetProperty(ChannelProperty); }
            set { SetProperty(ChannelProperty, value); }
        }
        /// <summary>
        /// FormDataId, BphNo and LeadId are held as SmartInt32 and shown as strings. Setters turn
        /// the text into an integer with ToInteger before SetProperty, and the getter converts the
        /// stored SmartInt32 back to text.
        /// </summary>
        [CellInfo(GroupName = "Other Info", Tips = "Form data ID")]
        public string FormDataId
        {
            get { return GetPropertyConvert<SmartInt32, string>(FormDataIdProperty); }
            set { SetProperty(FormDataIdProperty, value.ToInteger()); }
        }
        /// <summary>
        /// BphNo is the only member in the Batch posting Info group and maps to the integer BPH_NO
        /// column.
        /// </summary>
        [CellInfo(GroupName = "Batch posting Info", Tips = "Batch posting no")]
        public string BphNo
        {
            get { return GetPropertyConvert<SmartInt32, string>(BphNoProperty); }
            set { SetProperty(BphNoProperty, value.ToInteger()); }
        }
        [CellInfo("CUS", CellDataType.TEXT, GroupName = "Prospect Info", Tips = "Customer code")]
        public string CustomerCode
        {
            get { return GetProperty(CustomerCodeProperty); }
            set { SetProperty(CustomerCodeProperty, value); }
        }
        /// <summary>
        /// For LeadId the first CellInfo argument is a type-style name, pbs.BO.CRM.LEAD, rather
        /// than a short code like CUS on CustomerCode; the value itself is the integer LEAD_ID
        /// column.
        /// </summary>
        [CellInfo("pbs.BO.CRM.LEAD", CellDataType.TEXT, GroupName = "Prospect Info", Tips = "Lead id")]
        public string LeadId
        {
            get { return GetPropertyConvert<SmartInt32, string>(LeadIdProperty); }
            set { SetProperty(LeadIdProperty, value.ToInteger()); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Notes")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "Follow up by")]
        public string FollowUpBy
        {
            get { return GetProperty(FollowUpByProperty); }
            set { SetProperty(FollowUpByProperty, value); }
        }
        [CellInfo(GroupName = "Prospect Info", Tips = "ID number")]
        public string IdNumber
        {
            get { return GetProperty(IdNumberProperty); }
            set { SetProperty(IdNumberProperty, value); }
        }
        [CellInfo("GENDER", CellDataType.TEXT, GroupName = "Prospect Info", Tips = "Gender")]
        public string Gender
        {
            get { return GetProperty(GenderProperty); }
            set { SetProperty(GenderProperty, value); }
        }
        [CellInfo("MARITAL", CellDataType.TEXT, GroupName = "Prospect Info", Tips = "Marital status")]
        public string MaritalStatus
        {
            get { return GetProperty(MaritalStatusProperty); }
            set { SetProperty(MaritalStatusProperty, value); }
        }
        [CellInfo(GroupName = "Lead Info", Tips = "Customer type")]
        public string CustomerType
        {
            get { return GetProperty(CustomerTypeProperty); }
            set { SetProperty(CustomerTypeProperty, value); }
        }
        [CellInfo(GroupName = "Lead Info", Tips = "Branch")]
        public string Branch
        {
            get { return GetProperty(BranchProperty); }
            set { SetProperty(BranchProperty, value); }
        }
        [CellInfo(GroupName = "Lead Info", Tips = "Contact")]
        public string Contact
        {
            get { return GetProperty(ContactProperty); }
            set { SetProperty(ContactProperty, value); }
        }
        /// <summary>
        /// WardPa, DistrictPa, CityPa and CountryPa form the second address set in the Lead Info
        /// group. They are separate columns (WARD_PA and so on), so changing Ward does not touch
        /// WardPa.
        /// </summary>
        [CellInfo("WARD", CellDataType.TEXT, GroupName = "Lead Info", Tips = "Ward")]
        public string WardPa
        {
            get { return GetProperty(WardPaProperty); }
            set { SetProperty(WardPaProperty, value); }
        }
        [CellInfo("DISTRICT", CellDataType.TEXT, GroupName = "Lead Info", Tips = "District")]
        public string DistrictPa
        {
            get { return GetProperty(DistrictPaProperty); }
            set { SetProperty(DistrictPaProperty, value); }
        }
        [CellInfo("CITY", CellDataType.TEXT, GroupName = "Lead Info", Tips = "City")]
        public string CityPa
        {
            get { return GetProperty(CityPaProperty); }
            set { SetProperty(CityPaProperty, value); }
        }
        [CellInfo("COUNTRY", CellDataType.TEXT, GroupName = "Lead Info", Tips = "Country")]
        public string CountryPa
        {
            get { return GetProperty(CountryPaProperty); }
            set { SetProperty(CountryPaProperty, value); }
        }
        [CellInfo("NATION", CellDataType.TEXT, GroupName = "Lead Info", Tips = "Nationality")]
        public string Nationality
        {
            get { return GetProperty(NationalityProperty); }
            set { SetProperty(NationalityProperty, value); }
        }
        [CellInfo(GroupName = "Lead Info", Tips = "Agent")]
        public string Agent
        {
            get { return GetProperty(AgentProperty); }
            set { SetProperty(AgentProperty, value); }
        }
        /// <summary>
        /// IssuedBy and IssuedDate belong to the Other Info group even though the neighbouring
        /// personal fields are in Lead Info; grouping comes only from the CellInfo attribute.
        /// </summary>
        [CellInfo(GroupName = "Other Info", Tips = "Issue by")]
        public string IssuedBy
        {
            get { return GetProperty(IssuedByProperty); }
            set { SetProperty(IssuedByProperty, value); }
        }
        [CellInfo("Calendar", GroupName = "Other Info", Tips = "Issue date")]
        public string IssuedDate
        {
            get { return GetProperty(IssuedDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(IssuedDateProperty, value); }
        }
        [CellInfo(GroupName = "Lead Info", Tips = "Income level")]
        public string IncomeLevel
        {
            get { return GetProperty(IncomeLevelProperty); }
            set { SetProperty(IncomeLevelProperty, value); }
        }
        [CellInfo(GroupName = "Lead Info", Tips = "Occupation")]
        public string Occupation
        {
            get { return GetProperty(OccupationProperty); }
            set { SetProperty(OccupationProperty, value); }
        }
        [CellInfo(GroupName = "Lead Info", Tips = "Job title")]
        public string JobTitle
        {
            get { return GetProperty(JobTitleProperty); }
            set { SetProperty(JobTitleProperty, value); }
        }
        [CellInfo(GroupName = "Other Info", Tips = "Product group")]
        public string ProductGroup
        {
            get { return GetProperty(ProductGroupProperty); }
            set { SetProperty(ProductGroupProperty, value); }
        }
        [CellInfo(GroupName = "Other Info", Tips = "Redirection")]
        public string ReDirection
        {
            get { return GetProperty(ReDirectionProperty); }
            set { SetProperty(ReDirectionProperty, value); }
        }
        [CellInfo(GroupName = "Other Info", Tips = "Relocation")]
        public string ReLocation
        {
            get { return GetProperty(ReLocationProperty); }
            set { SetProperty(ReLocationProperty, value); }
        }
        [CellInfo(GroupName = "Other Info", Tips = "Reagency")]
        public string ReAgency
        {
            get { return GetProperty(ReAgencyProperty); }
            set { SetProperty(ReAgencyProperty, value); }
        }
        /// <summary>
        /// Concern1 to Concern5 share the same tip and map one-to-one to the CONCERN1 to CONCERN5
        /// columns.
        /// </summary>
        [CellInfo(GroupName = "Concern Info", Tips = "Concern")]
        public string Concern1
        {
            get { return GetProperty(Concern1Property); }
            set { SetProperty(Concern1Property, value); }
        }
        [CellInfo(GroupName = "Concern Info", Tips = "Concern")]
        public string Concern2
        {
            get { return GetProperty(Concern2Property); }
            set { SetProperty(Concern2Property, value); }
        }
        [CellInfo(GroupName = "Concern Info", Tips = "Concern")]
        public string Concern3
        {
            get { return GetProperty(Concern3Property); }
            set { SetProperty(Concern3Property, value); }
        }
        [CellInfo(GroupName = "Concern Info", Tips = "Concern")]
        public string Concern4
        {
            get { return GetProperty(Concern4Property); }
            set { SetProperty(Concern4Property, value); }
        }
        [CellInfo(GroupName = "Concern Info", Tips = "Concern")]
        public string Concern5
        {
            get { return GetProperty(Concern5Property); }
            set { SetProperty(Concern5Property, value); }
        }
        /// <summary>
        /// AnalP0 to AnalP9 carry no tips and map to the ANAL_P0 to ANAL_P9 columns in the same
        /// order.
        /// </summary>
        [CellInfo(GroupName = "Analysis")]
        public string AnalP0
        {
            get { return GetProperty(AnalP0Property); }
            set { SetProperty(AnalP0Property, value); }
        }
        [CellInfo(GroupName = "Analysis")]
        public string AnalP1
        {
            get { return GetProperty(AnalP1Property); }
            set { SetProperty(AnalP1Property, value); }
        }
        [CellInfo(GroupName = "Analysis")]
        public string AnalP2
        {
            get { return GetProperty(AnalP2Property); }
            set { SetProperty(AnalP2Property, value); }
        }
        [CellInfo(GroupName = "Analysis")]
        public string AnalP3
        {
            get { return GetProperty(AnalP3Property); }
            set { SetProperty(AnalP3Property, value); }
        }
        [CellInfo(GroupName = "Analysis")]
        public string AnalP4
        {
            get { return GetProperty(AnalP4Property); }
            set { SetProperty(AnalP4Property, value); }
        }
        [CellInfo(GroupName = "Analysis")]
        public string AnalP5
        {
            get { return GetProperty(AnalP5Property); }
            set { SetProperty(AnalP5Property, value); }
        }
        [CellInfo(GroupName = "Analysis")]
        public string AnalP6
        {
            get { return GetProperty(AnalP6Property); }
            set { SetProperty(AnalP6Property, value); }
        }
        [CellInfo(GroupName = "Analysis")]
        public string AnalP7
        {
            get { return GetProperty(AnalP7Property); }
            set { SetProperty(AnalP7Property, value); }
        }
        [CellInfo(GroupName = "Analysis")]
        public string AnalP8
        {
            get { return GetProperty(AnalP8Property); }
            set { SetProperty(AnalP8Property, value); }
        }
        [CellInfo(GroupName = "Analysis")]
        public string AnalP9
        {
            get { return GetProperty(AnalP9Property); }
            set { SetProperty(AnalP9Property, value); }
        }
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate0
        {
            get { return GetProperty(ExtDate0Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate0Property, value); }
        }
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate1
        {
            get { return GetProperty(ExtDate1Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate1Property, value); }
        }
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
        }
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
        }
        [CellInfo("Calendar", GroupName = "Extended date")]
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
        }
        /// <summary>
        /// ExtDes0 to ExtDes4 are free text fields mapped to the EXT_DES0 to EXT_DES4 columns.
        /// </summary>
        [CellInfo(GroupName = "Extended description")]
        public string ExtDes0
        {
            get { return GetProperty(ExtDes0Property); }
            set { SetProperty(ExtDes0Property, value); }
        }
        [CellInfo(GroupName = "Extended description")]
        public string ExtDes1
        {
            get { return GetProperty(ExtDes1Property); }
            set { SetProperty(ExtDes1Property, value); }
        }
        [CellInfo(GroupName = "Extended description")]
        public string ExtDes2
        {
            get { return GetProperty(ExtDes2Property); }
            set { SetProperty(ExtDes2Property, value); }
        }
        [CellInfo(GroupName = "Extended description")]
        public string ExtDes3
        {
            get { return GetProperty(ExtDes3Property); }
            set { SetProperty(ExtDes3Property, value); }
        }
        [CellInfo(GroupName = "Extended description")]
        public string ExtDes4
        {
            get { return GetProperty(ExtDes4Property); }
            set { SetProperty(ExtDes4Property, value); }
        }
        /// <summary>
        /// Each PropertyInfo registers a managed field from a lambda, so the field takes the C#
        /// member's name. The type argument is the stored type, which differs from the public
        /// string type for LineNo (Int32) and for the SmartDate, SmartFloat and SmartInt32 fields.
        /// </summary>
        public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>(c => c.LineNo);
        public static readonly PropertyInfo<String> ProspectNameProperty = RegisterProperty<String>(c => c.ProspectName);
        public static readonly PropertyInfo<String> ShortDescProperty = RegisterProperty<String>(c => c.ShortDesc);
        public static readonly PropertyInfo<String> ProspectGroupProperty = RegisterProperty<String>(c => c.ProspectGroup);
        public static readonly PropertyInfo<String> TelephoneProperty = RegisterProperty<String>(c => c.Telephone);
        public static readonly PropertyInfo<String> EmailProperty = RegisterProperty<String>(c => c.Email);
        public static readonly PropertyInfo<String> AddressProperty = RegisterProperty<String>(c => c.Address);
        public static readonly PropertyInfo<String> Address2Property = RegisterProperty<String>(c => c.Address2);
        public static readonly PropertyInfo<String> CountryProperty = RegisterProperty<String>(c => c.Country);
        public static readonly PropertyInfo<String> CityProperty = RegisterProperty<String>(c => c.City);
        public static readonly PropertyInfo<String> DistrictProperty = RegisterProperty<String>(c => c.District);
        public static readonly PropertyInfo<String> WardProperty = RegisterProperty<String>(c => c.Ward);
        /// <summary>
        /// Registered as SmartDate although EstablishmentDate is a string; GetProperty returns the
        /// SmartDate, and the getter reads its Text.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> EstablishmentDateProperty = RegisterProperty<SmartDate>(c => c.EstablishmentDate);
        public static readonly PropertyInfo<String> WebProperty = RegisterProperty<String>(c => c.Web);
        public static readonly PropertyInfo<String> ParentCompanyProperty = RegisterProperty<String>(c => c.ParentCompany);
        public static readonly PropertyInfo<String> ActiveBankAccntProperty = RegisterProperty<String>(c => c.ActiveBankAccnt);
        public static readonly PropertyInfo<SmartFloat> CreditLimitProperty = RegisterProperty<SmartFloat>(c => c.CreditLimit);
        public static readonly PropertyInfo<String> PaymentTermProperty = RegisterProperty<String>(c => c.PaymentTerm);
        public static readonly PropertyInfo<String> GeoLocationProperty = RegisterProperty<String>(c => c.GeoLocation);
        public static readonly PropertyInfo<String> TaxIdProperty = RegisterProperty<String>(c => c.TaxId);
        public static readonly PropertyInfo<String> FaxProperty = RegisterProperty<String>(c => c.Fax);
        public static readonly PropertyInfo<String> DagProperty = RegisterProperty<String>(c => c.Dag);
        public static readonly PropertyInfo<String> CaptureSourceProperty = RegisterProperty<String>(c => c.CaptureSource);
        public static readonly PropertyInfo<SmartDate> CaptureDateProperty = RegisterProperty<SmartDate>(c => c.CaptureDate);
        public static readonly PropertyInfo<String> ConsultantProperty = RegisterProperty<String>(c => c.Consultant);
        public static readonly PropertyInfo<String> RatingProperty = RegisterProperty<String>(c => c.Rating);
        public static readonly PropertyInfo<String> ChannelProperty = RegisterProperty<String>(c => c.Channel);
        public static readonly PropertyInfo<SmartInt32> FormDataIdProperty = RegisterProperty<SmartInt32>(c => c.FormDataId);
        public static readonly PropertyInfo<SmartInt32> BphNoProperty = RegisterProperty<SmartInt32>(c => c.BphNo);
        public static readonly PropertyInfo<String> CustomerCodeProperty = RegisterProperty<String>(c => c.CustomerCode);
        public static readonly PropertyInfo<SmartInt32> LeadIdProperty = RegisterProperty<SmartInt32>(c => c.LeadId);
        public static readonly PropertyInfo<String> NotesProperty = RegisterProperty<String>(c => c.Notes);
        public static readonly PropertyInfo<String> FollowUpByProperty = RegisterProperty<String>(c => c.FollowUpBy);
        public static readonly PropertyInfo<String> IdNumberProperty = RegisterProperty<String>(c => c.IdNumber);
        public static readonly PropertyInfo<String> GenderProperty = RegisterProperty<String>(c => c.Gender);
        public static readonly PropertyInfo<String> MaritalStatusProperty = RegisterProperty<String>(c => c.MaritalStatus);
        public static readonly PropertyInfo<String> CustomerTypeProperty = RegisterProperty<String>(c => c.CustomerType);
        public static readonly PropertyInfo<String> BranchProperty = RegisterProperty<String>(c => c.Branch);
        public static readonly PropertyInfo<String> ContactProperty = RegisterProperty<String>(c => c.Contact);
        public static readonly PropertyInfo<String> WardPaProperty = RegisterProperty<String>(c => c.WardPa);
        public static readonly PropertyInfo<String> DistrictPaProperty = RegisterProperty<String>(c => c.DistrictPa);
        public static readonly PropertyInfo<String> CityPaProperty = RegisterProperty<String>(c => c.CityPa);
        public static readonly PropertyInfo<String> CountryPaProperty = RegisterProperty<String>(c => c.CountryPa);
        public static readonly PropertyInfo<String> NationalityProperty = RegisterProperty<String>(c => c.Nationality);
        public static readonly PropertyInfo<String> AgentProperty = RegisterProperty<String>(c => c.Agent);
        public static readonly PropertyInfo<String> IssuedByProperty = RegisterProperty<String>(c => c.IssuedBy);
        public static readonly PropertyInfo<SmartDate> IssuedDateProperty = RegisterProperty<SmartDate>(c => c.IssuedDate);
        public static readonly PropertyInfo<String> IncomeLevelProperty = RegisterProperty<String>(c => c.IncomeLevel);
        public static readonly PropertyInfo<String> OccupationProperty = RegisterProperty<String>(c => c.Occupation);
        public static readonly PropertyInfo<String> JobTitleProperty = RegisterProperty<String>(c => c.JobTitle);
        public static readonly PropertyInfo<String> ProductGroupProperty = RegisterProperty<String>(c => c.ProductGroup);
        public static readonly PropertyInfo<String> ReDirectionProperty = RegisterProperty<String>(c => c.ReDirection);
        public static readonly PropertyInfo<String> ReLocationProperty = RegisterProperty<String>(c => c.ReLocation);
        public static readonly PropertyInfo<String> ReAgencyProperty = RegisterProperty<String>(c => c.ReAgency);
        public static readonly PropertyInfo<String> Concern1Property = RegisterProperty<String>(c => c.Concern1);
        public static readonly PropertyInfo<String> Concern2Property = RegisterProperty<String>(c => c.Concern2);
        public static readonly PropertyInfo<String> Concern3Property = RegisterProperty<String>(c => c.Concern3);
        public static readonly PropertyInfo<String> Concern4Property = RegisterProperty<String>(c => c.Concern4);
        public static readonly PropertyInfo<String> Concern5Property = RegisterProperty<String>(c => c.Concern5);
        public static readonly PropertyInfo<String> AnalP0Property = RegisterProperty<String>(c => c.AnalP0);
        public static readonly PropertyInfo<String> AnalP1Property = RegisterProperty<String>(c => c.AnalP1);
        public static readonly PropertyInfo<String> AnalP2Property = RegisterProperty<String>(c => c.AnalP2);
        public static readonly PropertyInfo<String> AnalP3Property = RegisterProperty<String>(c => c.AnalP3);
        public static readonly PropertyInfo<String> AnalP4Property = RegisterProperty<String>(c => c.AnalP4);
        public static readonly PropertyInfo<String> AnalP5Property = RegisterProperty<String>(c => c.AnalP5);
        public static readonly PropertyInfo<String> AnalP6Property = RegisterProperty<String>(c => c.AnalP6);
        public static readonly PropertyInfo<String> AnalP7Property = RegisterProperty<String>(c => c.AnalP7);
        public static readonly PropertyInfo<String> AnalP8Property = RegisterProperty<String>(c => c.AnalP8);
        public static readonly PropertyInfo<String> AnalP9Property = RegisterProperty<String>(c => c.AnalP9);
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        public static readonly PropertyInfo<String> ExtDes0Property = RegisterProperty<String>(c => c.ExtDes0);
        public static readonly PropertyInfo<String> ExtDes1Property = RegisterProperty<String>(c => c.ExtDes1);
        public static readonly PropertyInfo<String> ExtDes2Property = RegisterProperty<String>(c => c.ExtDes2);
        public static readonly PropertyInfo<String> ExtDes3Property = RegisterProperty<String>(c => c.ExtDes3);
        public static readonly PropertyInfo<String> ExtDes4Property = RegisterProperty<String>(c => c.ExtDes4);
        #endregion Properties
        #region Accessors

        #endregion Accessors
        #region Updated
        /// <summary>
        /// Updated and UpdatedBy can't be set by callers: their private setters use LoadProperty,
        /// and their values come from the UPDATED and UPDATED_BY columns on fetch. Insert and
        /// update send today's date and the current user code instead, so these in-memory values
        /// are not refreshed by a save.
        /// </summary>
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }
        /// <summary>
        /// Registered with an empty friendly name and a new SmartDate as default, so an object
        /// starts with an empty date until fetched.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "",new SmartDate());
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }
        public static readonly PropertyInfo<String> UpdatedByProperty = RegisterProperty<String>(c => c.UpdatedBy);
        #endregion

        #region Methods
        /// <summary>
        /// Returns the key text with trailing spaces trimmed, e.g. "42" for line number 42.
        /// </summary>
        public override string ToString() { return LineNo.TrimEnd(); }
        /// <summary>
        /// Criteria carries the key and entity code to the DataPortal. It must be Serializable to
        /// travel with the call, and it is private so only the factories in this class can build
        /// one.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// Holds the key as Int32 and returns it through ToString, so the fetch and delete SQL
            /// and GetFilter receive the integer text, e.g. "42" for 42.
            /// </summary>
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                private set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }
            /// <summary>
            /// Captures GetDTB() when built. Create, fetch and delete all take their entity code
            /// from this DB value, not from any object's DTB.
            /// </summary>
            internal Criteria(string pLineNo)
            { DB = GetDTB(); LineNo = pLineNo; }
            internal Dictionary<string, string> GetFilter()
            {
                // Returns one LineNo entry in a dictionary that ignores key case, so lookups by
                // "lineno" or "LINENO" also find it.
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                  { "LineNo", LineNo.ToString() }
                };
            }
            /// <summary>
            /// Same trimmed key text as the outer ToString.
            /// </summary>
            public override string ToString() { return LineNo.TrimEnd(); }

            /// <summary>
            /// Registered on Criteria itself; this field is separate from the outer
            /// PROS.LineNoProperty although both are named LineNoProperty.
            /// </summary>
            public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>(c => c.LineNo);
        }
        /// <summary>
        /// Starts a new, unsaved prospect for the given key.
        /// </summary>
        public static async Task<PROS> NewPROSAsync(string pLineNo)
        {
            // The key is checked first with ExistsAsync; a match is passed to BusinessRuleStop
            // with an AlreadyExists message naming this type and the key.
            if (await ExistsAsync(pLineNo)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(PROS).ToString(), pLineNo));
            // With no match, the DataPortal runs DataPortal_Create locally. The key given here is
            // only a starting value: on insert it goes out as an output parameter and is replaced
            // by what the procedure returns.
            return await DataPortal.CreateAsync<PROS>(new Criteria(pLineNo));
        }
        /// <summary>
        /// Loads one prospect by key: the DataPortal calls DataPortal_Fetch with a Criteria holding
        /// the key and the current GetDTB() value.
        /// </summary>
        public static async Task<PROS> GetPROSAsync(string pLineNo) { return await DataPortal.FetchAsync<PROS>(new Criteria(pLineNo)); }
        /// <summary>
        /// Deletes by key without fetching first and returns the key it was given, whether or not a
        /// row was removed, since the row count is not examined.
        /// </summary>
        public static async Task<string> DeletePROSAsync(string pLineNo)
        { await DataPortal.DeleteAsync<PROS>(new Criteria(pLineNo)); return pLineNo; }
        public static async Task<Boolean> ExistsAsync(string pLineNo)
        {
            // Null or empty keys count as not existing, and no query is run.
            if (String.IsNullOrEmpty(pLineNo)) return false;
            // Counts rows in the table for the current GetDTB() value whose LINE_NO equals the
            // integer form of the key, e.g. key "42" becomes LINE_NO = '42'.
            string cmdStr = ("SELECT COUNT(*) FROM pbs_CRM_PROSPECT_" + GetDTB() + " WHERE  LINE_NO = '" + pLineNo.ToInteger() + "'");
            // Any count above zero means the key is already taken.
            return (await SQLCommander.GetScalarIntegerAsync(cmdStr)) > 0;
        }

        /// <summary>
        /// Saves this object and returns the saved instance typed as IEditable.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // An unchanged object is passed to BusinessRuleStop with NotDirty, and an unsavable
            // one (broken rules, busy, and so on) with NotSavable, before the database is reached.
            if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            // ApplyEdit closes any open n-level undo edit, because CSLA refuses to save an object
            // whose edit level is above zero.
            ApplyEdit();
            // CSLA returns the saved object as a new instance. Callers must keep the returned
            // value rather than this one; after an insert only the returned object carries the
            // LineNo set by the procedure.
            PROS cm = await base.SaveAsync();
            // In batch saving mode the PROSInfoList cache is left as it is; otherwise it is
            // invalidated, so the next list query reads the table again.
            if (!Ctx.IsBatchSavingMode) PROSInfoList.InvalidateCache();
            return cm;
        }

        /// <summary>
        /// Returns an unsaved copy under a new key. Unlike NewPROSAsync, no ExistsAsync check is
        /// made on pLineNo here.
        /// </summary>
        public Task<PROS> CopyBOAsync(string pLineNo)
        {
            // Clone copies this object's current field values, including edits not yet saved.
            PROS cpy = base.Clone();
            // The copy takes the value GetDTB() gives now, not the source object's DTB, so saving
            // it writes to the table for that entity code.
            cpy.DTB = GetDTB();
            // LineNo is set through the private setter; it is allowed on another instance because
            // the setter is private to this class.
            cpy.LineNo = pLineNo;
            // MarkNew flags the copy as new, and in CSLA also dirty, so SaveBOAsync passes its
            // IsDirty check and the DataPortal inserts it instead of updating the source row.
            cpy.MarkNew();
            // Rules are rechecked so the copy's broken-rule state matches its copied values.
            cpy.BusinessRules.CheckRules();
            // ApplyEdit leaves no open edit level, so the copy can go straight to SaveBOAsync.
            cpy.ApplyEdit();
            // No database work happens here; Task.FromResult only wraps the finished copy to fit
            // the async signature.
            return Task.FromResult<PROS>(cpy);
        }
        #region Factory Methods

        /// <summary>
        /// RunLocal makes the DataPortal run this create on the calling side without a server round
        /// trip; the method opens no connection.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks lets the public setters store values without authorization and
            // per-property rule checks; rules run once after the block.
            using (BypassPropertyChecks)
            {
                // DTB is set first so that a later insert or update builds its procedure name from
                // the entity code captured in the criteria.
                DTB = criteria.DB;
                // The key comes from the criteria as integer text, e.g. "42", and is stored back
                // as Int32 by the private setter.
                LineNo = criteria.LineNo.ToString();
                // Every field starts as an empty string. The date, float and integer fields go
                // through their setters, which convert this text into the stored type.
                ProspectName = string.Empty;
                ShortDesc = string.Empty;
                ProspectGroup = string.Empty;
                Telephone = string.Empty;
                Email = string.Empty;
                Address = string.Empty;
                Address2 = string.Empty;
                Country = string.Empty;
                City = string.Empty;
                District = string.Empty;
                Ward = string.Empty;
                EstablishmentDate = string.Empty;
                Web = string.Empty;
                ParentCompany = string.Empty;
                ActiveBankAccnt = string.Empty;
                CreditLimit = string.Empty;
                PaymentTerm = string.Empty;
                GeoLocation = string.Empty;
                TaxId = string.Empty;
                Fax = string.Empty;
                Dag = string.Empty;
                CaptureSource = string.Empty;
                CaptureDate = string.Empty;
                Consultant = string.Empty;
                Rating = string.Empty;
                Channel = string.Empty;
                FormDataId = string.Empty;
                BphNo = string.Empty;
                CustomerCode = string.Empty;
                LeadId = string.Empty;
                Notes = string.Empty;
                FollowUpBy = string.Empty;
                IdNumber = string.Empty;
                Gender = string.Empty;
                MaritalStatus = string.Empty;
                CustomerType = string.Empty;
                Branch = string.Empty;
                Contact = string.Empty;
                WardPa = string.Empty;
                DistrictPa = string.Empty;
                CityPa = string.Empty;
                CountryPa = string.Empty;
                Nationality = string.Empty;
                Agent = string.Empty;
                IssuedBy = string.Empty;
                IssuedDate = string.Empty;
                IncomeLevel = string.Empty;
                Occupation = string.Empty;
                JobTitle = string.Empty;
                ProductGroup = string.Empty;
                ReDirection = string.Empty;
                ReLocation = string.Empty;
                ReAgency = string.Empty;
                Concern1 = string.Empty;
                Concern2 = string.Empty;
                Concern3 = string.Empty;
                Concern4 = string.Empty;
                Concern5 = string.Empty;
                AnalP0 = string.Empty;
                AnalP1 = string.Empty;
                AnalP2 = string.Empty;
                AnalP3 = string.Empty;
                AnalP4 = string.Empty;
                AnalP5 = string.Empty;
                AnalP6 = string.Empty;
                AnalP7 = string.Empty;
                AnalP8 = string.Empty;
                AnalP9 = string.Empty;
                ExtDate0 = string.Empty;
                ExtDate1 = string.Empty;
                ExtDate2 = string.Empty;
                ExtDate3 = string.Empty;
                ExtDate4 = string.Empty;
                ExtDes0 = string.Empty;
                ExtDes1 = string.Empty;
                ExtDes2 = string.Empty;
                ExtDes3 = string.Empty;
                ExtDes4 = string.Empty;
                // Updated and UpdatedBy use their private LoadProperty setters; they get real
                // values only from a fetch.
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            // Rules run after the block, so declared rules such as Required on ProspectName are
            // checked against the empty starting values.
            BusinessRules.CheckRules();
        }
        /// <summary>
        /// Opens a connection for the fetch and disposes it when the using block ends, after
        /// ExecuteFetch returns.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(bYieldConnection: true))
            {
                // DTB is copied from the criteria before ExecuteFetch, because the query's table
                // name is built from DTB.
                DTB = criteria.DB;
                ExecuteFetch(cn, criteria);
            }
        }
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Selects every column of the row whose LINE_NO matches the criteria's integer
                // text, e.g. pbs_CRM_PROSPECT_ABC with LINE_NO = '42'.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_PROSPECT_" + DTB + " WHERE  LINE_NO = '" + criteria.LineNo + "'");
                // CSLA's SafeDataReader returns empty strings and zeros for null columns, so the
                // TrimEnd calls in FetchObject never see null. Only the first row is read; when
                // none matches, FetchObject is skipped and the object keeps its default values.
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                { if (dr.Read()) { FetchObject(dr); } }
            }
        }
        /// <summary>
        /// Copies one row into the managed fields with LoadProperty inside BypassPropertyChecks, so
        /// no rules run. After the fetch, the DataPortal marks the object old and clean. Column
        /// names here must match those used by the procedures in AddInsertParameters.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                // Text columns are trimmed of trailing spaces, e.g. "Acme   " loads as "Acme", so
                // values compare as typed.
                LoadProperty(ProspectNameProperty, dr.GetString("PROSPECT_NAME").TrimEnd());
                LoadProperty(ShortDescProperty, dr.GetString("SHORT_DESC").TrimEnd());
                LoadProperty(ProspectGroupProperty, dr.GetString("PROSPECT_GROUP").TrimEnd());
                LoadProperty(TelephoneProperty, dr.GetString("TELEPHONE").TrimEnd());
                LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd());
                LoadProperty(AddressProperty, dr.GetString("ADDRESS").TrimEnd());
                LoadProperty(Address2Property, dr.GetString("ADDRESS2").TrimEnd());
                LoadProperty(CountryProperty, dr.GetString("COUNTRY").TrimEnd());
                LoadProperty(CityProperty, dr.GetString("CITY").TrimEnd());
                LoadProperty(DistrictProperty, dr.GetString("DISTRICT").TrimEnd());
                LoadProperty(WardProperty, dr.GetString("WARD").TrimEnd());
                // Date columns are integers converted into SmartDate with LoadPropertyConvert;
                // AddInsertParameters turns them back with ReadPropertyConvert<SmartDate, int>, so
                // the same integer form is used both ways.
                LoadPropertyConvert<SmartDate, int>(EstablishmentDateProperty, dr.GetInt32("ESTABLISHMENT_DATE"));
                LoadProperty(WebProperty, dr.GetString("WEB").TrimEnd());
                LoadProperty(ParentCompanyProperty, dr.GetString("PARENT_COMPANY").TrimEnd());
                LoadProperty(ActiveBankAccntProperty, dr.GetString("ACTIVE_BANK_ACCNT").TrimEnd());
                // CREDIT_LIMIT is read as a decimal and stored as SmartFloat; it goes back out as
                // a decimal on save.
                LoadPropertyConvert<SmartFloat, decimal>(CreditLimitProperty, dr.GetDecimal("CREDIT_LIMIT"));
                LoadProperty(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
                LoadProperty(GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
                LoadProperty(TaxIdProperty, dr.GetString("TAX_ID").TrimEnd());
                LoadProperty(FaxProperty, dr.GetString("FAX").TrimEnd());
                LoadProperty(DagProperty, dr.GetString("DAG").TrimEnd());
                LoadProperty(CaptureSourceProperty, dr.GetString("CAPTURE_SOURCE").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(CaptureDateProperty, dr.GetInt32("CAPTURE_DATE"));
                LoadProperty(ConsultantProperty, dr.GetString("CONSULTANT").TrimEnd());
                LoadProperty(RatingProperty, dr.GetString("RATING").TrimEnd());
                LoadProperty(ChannelProperty, dr.GetString("CHANNEL").TrimEnd());
                // FORM_DATA_ID, BPH_NO and LEAD_ID are read as ints and stored as SmartInt32.
                LoadPropertyConvert<SmartInt32, int>(FormDataIdProperty, dr.GetInt32("FORM_DATA_ID"));
                LoadPropertyConvert<SmartInt32, int>(BphNoProperty, dr.GetInt32("BPH_NO"));
                LoadProperty(CustomerCodeProperty, dr.GetString("CUSTOMER_CODE").TrimEnd());
                LoadPropertyConvert<SmartInt32, int>(LeadIdProperty, dr.GetInt32("LEAD_ID"));
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(FollowUpByProperty, dr.GetString("FOLLOW_UP_BY").TrimEnd());
                LoadProperty(IdNumberProperty, dr.GetString("ID_NUMBER").TrimEnd());
                LoadProperty(GenderProperty, dr.GetString("GENDER").TrimEnd());
                LoadProperty(MaritalStatusProperty, dr.GetString("MARITAL_STATUS").TrimEnd());
                LoadProperty(CustomerTypeProperty, dr.GetString("CUSTOMER_TYPE").TrimEnd());
                LoadProperty(BranchProperty, dr.GetString("BRANCH").TrimEnd());
                LoadProperty(ContactProperty, dr.GetString("CONTACT").TrimEnd());
                LoadProperty(WardPaProperty, dr.GetString("WARD_PA").TrimEnd());
                LoadProperty(DistrictPaProperty, dr.GetString("DISTRICT_PA").TrimEnd());
                LoadProperty(CityPaProperty, dr.GetString("CITY_PA").TrimEnd());
                LoadProperty(CountryPaProperty, dr.GetString("COUNTRY_PA").TrimEnd());
                LoadProperty(NationalityProperty, dr.GetString("NATIONALITY").TrimEnd());
                LoadProperty(AgentProperty, dr.GetString("AGENT").TrimEnd());
                LoadProperty(IssuedByProperty, dr.GetString("ISSUED_BY").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(IssuedDateProperty, dr.GetInt32("ISSUED_DATE"));
                LoadProperty(IncomeLevelProperty, dr.GetString("INCOME_LEVEL").TrimEnd());
                LoadProperty(OccupationProperty, dr.GetString("OCCUPATION").TrimEnd());
                LoadProperty(JobTitleProperty, dr.GetString("JOB_TITLE").TrimEnd());
                LoadProperty(ProductGroupProperty, dr.GetString("PRODUCT_GROUP").TrimEnd());
                LoadProperty(ReDirectionProperty, dr.GetString("RE_DIRECTION").TrimEnd());
                LoadProperty(ReLocationProperty, dr.GetString("RE_LOCATION").TrimEnd());
                LoadProperty(ReAgencyProperty, dr.GetString("RE_AGENCY").TrimEnd());
                LoadProperty(Concern1Property, dr.GetString("CONCERN1").TrimEnd());
                LoadProperty(Concern2Property, dr.GetString("CONCERN2").TrimEnd());
                LoadProperty(Concern3Property, dr.GetString("CONCERN3").TrimEnd());
                LoadProperty(Concern4Property, dr.GetString("CONCERN4").TrimEnd());
                LoadProperty(Concern5Property, dr.GetString("CONCERN5").TrimEnd());
                LoadProperty(AnalP0Property, dr.GetString("ANAL_P0").TrimEnd());
                LoadProperty(AnalP1Property, dr.GetString("ANAL_P1").TrimEnd());
                LoadProperty(AnalP2Property, dr.GetString("ANAL_P2").TrimEnd());
                LoadProperty(AnalP3Property, dr.GetString("ANAL_P3").TrimEnd());
                LoadProperty(AnalP4Property, dr.GetString("ANAL_P4").TrimEnd());
                LoadProperty(AnalP5Property, dr.GetString("ANAL_P5").TrimEnd());
                LoadProperty(AnalP6Property, dr.GetString("ANAL_P6").TrimEnd());
                LoadProperty(AnalP7Property, dr.GetString("ANAL_P7").TrimEnd());
                LoadProperty(AnalP8Property, dr.GetString("ANAL_P8").TrimEnd());
                LoadProperty(AnalP9Property, dr.GetString("ANAL_P9").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
                LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
                LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                LoadProperty(ExtDes0Property, dr.GetString("EXT_DES0").TrimEnd());
                LoadProperty(ExtDes1Property, dr.GetString("EXT_DES1").TrimEnd());
                LoadProperty(ExtDes2Property, dr.GetString("EXT_DES2").TrimEnd());
                LoadProperty(ExtDes3Property, dr.GetString("EXT_DES3").TrimEnd());
                LoadProperty(ExtDes4Property, dr.GetString("EXT_DES4").TrimEnd());
                // UPDATED is loaded like the other date columns; apart from create, this is the
                // only place Updated gets a value.
                LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }
        /// <summary>
        /// Called by the DataPortal when a new object is saved; opens a connection, runs
        /// ExecuteInsert, and disposes the connection.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(bYieldConnection: true))
            { ExecuteInsert(cn); }
        }
        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // The procedure name is built from DTB, so an object created under one entity code
                // inserts into that code's procedure.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_PROSPECT_" + DTB + "_Insert");
                // @LINE_NO is sent as an output parameter holding the current key, so the
                // procedure can return the line number it stored.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
                // The remaining values come from AddInsertParameters, which DataPortal_Update also
                // uses.
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                // LineNo is replaced by the procedure's @LINE_NO output. The saved object
                // therefore carries the stored key, whatever was passed to NewPROSAsync or
                // CopyBOAsync.
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }
        /// <summary>
        /// Adds one parameter per stored column, named after the column with an @ prefix.
        /// ReadProperty reads fields without authorization checks. Insert and update share this
        /// list, so both procedures must accept the same set. A new column needs a parameter here,
        /// a line in FetchObject and a matching procedure argument.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            // Plain string fields are sent as held; those set by DataPortal_Create and never
            // edited go out as empty strings.
            cm.Parameters.AddWithValue("@PROSPECT_NAME", ReadProperty(ProspectNameProperty));
            cm.Parameters.AddWithValue("@SHORT_DESC", ReadProperty(ShortDescProperty));
            cm.Parameters.AddWithValue("@PROSPECT_GROUP", ReadProperty(ProspectGroupProperty));
            cm.Parameters.AddWithValue("@TELEPHONE", ReadProperty(TelephoneProperty));
            cm.Parameters.AddWithValue("@EMAIL", ReadProperty(EmailProperty));
            cm.Parameters.AddWithValue("@ADDRESS", ReadProperty(AddressProperty));
            cm.Parameters.AddWithValue("@ADDRESS2", ReadProperty(Address2Property));
            cm.Parameters.AddWithValue("@COUNTRY", ReadProperty(CountryProperty));
            cm.Parameters.AddWithValue("@CITY", ReadProperty(CityProperty));
            cm.Parameters.AddWithValue("@DISTRICT", ReadProperty(DistrictProperty));
            cm.Parameters.AddWithValue("@WARD", ReadProperty(WardProperty));
            // Dates go out as ints through ReadPropertyConvert, the reverse of the conversion in
            // FetchObject.
            cm.Parameters.AddWithValue("@ESTABLISHMENT_DATE", ReadPropertyConvert<SmartDate, int>(EstablishmentDateProperty));
            cm.Parameters.AddWithValue("@WEB", ReadProperty(WebProperty));
            cm.Parameters.AddWithValue("@PARENT_COMPANY", ReadProperty(ParentCompanyProperty));
            cm.Parameters.AddWithValue("@ACTIVE_BANK_ACCNT", ReadProperty(ActiveBankAccntProperty));
            // The credit limit goes out as a decimal from its SmartFloat.
            cm.Parameters.AddWithValue("@CREDIT_LIMIT", ReadPropertyConvert<SmartFloat, decimal>(CreditLimitProperty));
            cm.Parameters.AddWithValue("@PAYMENT_TERM", ReadProperty(PaymentTermProperty));
            cm.Parameters.AddWithValue("@GEO_LOCATION", ReadProperty(GeoLocationProperty));
            cm.Parameters.AddWithValue("@TAX_ID", ReadProperty(TaxIdProperty));
            cm.Parameters.AddWithValue("@FAX", ReadProperty(FaxProperty));
            cm.Parameters.AddWithValue("@DAG", ReadProperty(DagProperty));
            cm.Parameters.AddWithValue("@CAPTURE_SOURCE", ReadProperty(CaptureSourceProperty));
            cm.Parameters.AddWithValue("@CAPTURE_DATE", ReadPropertyConvert<SmartDate, int>(CaptureDateProperty));
            cm.Parameters.AddWithValue("@CONSULTANT", ReadProperty(ConsultantProperty));
            cm.Parameters.AddWithValue("@RATING", ReadProperty(RatingProperty));
            cm.Parameters.AddWithValue("@CHANNEL", ReadProperty(ChannelProperty));
            // SmartInt32 ids go out as plain ints.
            cm.Parameters.AddWithValue("@FORM_DATA_ID", ReadPropertyConvert<SmartInt32, int>(FormDataIdProperty));
            cm.Parameters.AddWithValue("@BPH_NO", ReadPropertyConvert<SmartInt32, int>(BphNoProperty));
            cm.Parameters.AddWithValue("@CUSTOMER_CODE", ReadProperty(CustomerCodeProperty));
            cm.Parameters.AddWithValue("@LEAD_ID", ReadPropertyConvert<SmartInt32, int>(LeadIdProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@FOLLOW_UP_BY", ReadProperty(FollowUpByProperty));
            cm.Parameters.AddWithValue("@ID_NUMBER", ReadProperty(IdNumberProperty));
            cm.Parameters.AddWithValue("@GENDER", ReadProperty(GenderProperty));
            cm.Parameters.AddWithValue("@MARITAL_STATUS", ReadProperty(MaritalStatusProperty));
            cm.Parameters.AddWithValue("@CUSTOMER_TYPE", ReadProperty(CustomerTypeProperty));
            cm.Parameters.AddWithValue("@BRANCH", ReadProperty(BranchProperty));
            cm.Parameters.AddWithValue("@CONTACT", ReadProperty(ContactProperty));
            cm.Parameters.AddWithValue("@WARD_PA", ReadProperty(WardPaProperty));
            cm.Parameters.AddWithValue("@DISTRICT_PA", ReadProperty(DistrictPaProperty));
            cm.Parameters.AddWithValue("@CITY_PA", ReadProperty(CityPaProperty));
            cm.Parameters.AddWithValue("@COUNTRY_PA", ReadProperty(CountryPaProperty));
            cm.Parameters.AddWithValue("@NATIONALITY", ReadProperty(NationalityProperty));
            cm.Parameters.AddWithValue("@AGENT", ReadProperty(AgentProperty));
            cm.Parameters.AddWithValue("@ISSUED_BY", ReadProperty(IssuedByProperty));
            cm.Parameters.AddWithValue("@ISSUED_DATE", ReadPropertyConvert<SmartDate, int>(IssuedDateProperty));
            cm.Parameters.AddWithValue("@INCOME_LEVEL", ReadProperty(IncomeLevelProperty));
            cm.Parameters.AddWithValue("@OCCUPATION", ReadProperty(OccupationProperty));
            cm.Parameters.AddWithValue("@JOB_TITLE", ReadProperty(JobTitleProperty));
            cm.Parameters.AddWithValue("@PRODUCT_GROUP", ReadProperty(ProductGroupProperty));
            cm.Parameters.AddWithValue("@RE_DIRECTION", ReadProperty(ReDirectionProperty));
            cm.Parameters.AddWithValue("@RE_LOCATION", ReadProperty(ReLocationProperty));
            cm.Parameters.AddWithValue("@RE_AGENCY", ReadProperty(ReAgencyProperty));
            cm.Parameters.AddWithValue("@CONCERN1", ReadProperty(Concern1Property));
            cm.Parameters.AddWithValue("@CONCERN2", ReadProperty(Concern2Property));
            cm.Parameters.AddWithValue("@CONCERN3", ReadProperty(Concern3Property));
            cm.Parameters.AddWithValue("@CONCERN4", ReadProperty(Concern4Property));
            cm.Parameters.AddWithValue("@CONCERN5", ReadProperty(Concern5Property));
            cm.Parameters.AddWithValue("@ANAL_P0", ReadProperty(AnalP0Property));
            cm.Parameters.AddWithValue("@ANAL_P1", ReadProperty(AnalP1Property));
            cm.Parameters.AddWithValue("@ANAL_P2", ReadProperty(AnalP2Property));
            cm.Parameters.AddWithValue("@ANAL_P3", ReadProperty(AnalP3Property));
            cm.Parameters.AddWithValue("@ANAL_P4", ReadProperty(AnalP4Property));
            cm.Parameters.AddWithValue("@ANAL_P5", ReadProperty(AnalP5Property));
            cm.Parameters.AddWithValue("@ANAL_P6", ReadProperty(AnalP6Property));
            cm.Parameters.AddWithValue("@ANAL_P7", ReadProperty(AnalP7Property));
            cm.Parameters.AddWithValue("@ANAL_P8", ReadProperty(AnalP8Property));
            cm.Parameters.AddWithValue("@ANAL_P9", ReadProperty(AnalP9Property));
            cm.Parameters.AddWithValue("@EXT_DATE0", ReadPropertyConvert<SmartDate, int>(ExtDate0Property));
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert<SmartDate, int>(ExtDate1Property));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
            cm.Parameters.AddWithValue("@EXT_DES0", ReadProperty(ExtDes0Property));
            cm.Parameters.AddWithValue("@EXT_DES1", ReadProperty(ExtDes1Property));
            cm.Parameters.AddWithValue("@EXT_DES2", ReadProperty(ExtDes2Property));
            cm.Parameters.AddWithValue("@EXT_DES3", ReadProperty(ExtDes3Property));
            cm.Parameters.AddWithValue("@EXT_DES4", ReadProperty(ExtDes4Property));
            // UPDATED is today's date converted by ToSunDate, and UPDATED_BY is the current user
            // code; the object's own Updated and UpdatedBy values are not sent.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }
        /// <summary>
        /// Called by the DataPortal when an existing, dirty object is saved; uses the same
        /// DTB-based naming as insert, with the _Update suffix.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(bYieldConnection: true))
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_PROSPECT_" + DTB + "_Update");
                    // Here @LINE_NO is an ordinary input that picks the row to change; the key
                    // itself is not altered by an update.
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    // Sends the same values as an insert, including a fresh UPDATED date and the
                    // current user code.
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Called through DeletePROSAsync. It uses only the criteria's DB value and integer key,
        /// since no object was fetched and this instance's fields are not set.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(bYieldConnection: true))
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    // Removes rows whose LINE_NO matches the key; a key with no row deletes
                    // nothing, and this method does not report it.
                    cm.CommandText = ("DELETE FROM pbs_CRM_PROSPECT_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "'");
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion //Factory Methods

        #region ISupportQueryInfoList Member
        /// <summary>
        /// Implements ISupportQueryInfoList by passing the filters unchanged to
        /// PROSInfoList.GetInfoListAsync; this instance's own field values play no part in the
        /// query.
        /// </summary>
        public async Task<IEnumerable> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return await PROSInfoList.GetInfoListAsync(pFilters);
        }
        #endregion //ISupportQueryInfoList Member
        #endregion Methods
    }
}
