/*
 * Holds one read-only property (real-estate unit) record and works out a few of its settings by
 * falling back to related floor, block and property-type data. A record is built through
 * DataPortal.Create and then filled either from the current row of a SafeDataReader (FetchObject)
 * or from a name/value dictionary. The reader path trims trailing padding from text columns. It
 * splits the STATUS column into Status and Dag, and copies ANAL_P0 and ANAL_P1 into Block and
 * Floor as well as AnalP0 and AnalP1. The Special region then resolves payment term, projection
 * start date, hand-over profile and unit caption, caching the floor and block lookups in
 * non-serialized fields.
 */
using Csla;
using Csla.Data;
using Csla.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

using JALRATO.Interfaces;
using JALRATO.Helper.Extension;
using JALRATO.Helper;
using JALRATO.Report.Tags;
using JALRATO.Data.Expression;
using JALRATO.Services;
using JALRATO.SmartData;
using SmartDate = JALRATO.SmartData.SmartDate;



namespace JALRATO.BO.RE
{
    /// <summary>
    /// Read-only CSLA object, so every setter is private and values only enter through LoadProperty
    /// during creation or fetch. It also exposes itself as a document link and as a generic
    /// code/description/lookup item. The two cache fields below are marked NonSerialized, so a copy
    /// that has crossed a serialization boundary starts with empty caches and repeats its floor or
    /// block lookup on first use.
    /// </summary>
    [Serializable]
    public class PROInfo : ReadOnlyBase<PROInfo>, IDocLink, IInfo
    {
        /// <summary>
        /// Cached floor record for the current Floor code, filled lazily by GetMyFloorInfo and
        /// replaced when its FloorCode no longer equals Floor.
        /// </summary>
        [NonSerialized]
        private FLRInfo _myFloorInfo;
        /// <summary>
        /// Cached block record for the current Block code, filled lazily by GetMyBlockInfo using
        /// the same rule as the floor cache.
        /// </summary>
        [NonSerialized]
        private BLKInfo _myBlockInfo;

        #region " Properties "

        /// <summary>
        /// Block has no column of its own. FetchObject fills it from ANAL_P0, so it always holds
        /// the same text as AnalP0 after a reader fetch. IInfo.Lookup, GetMyBlockInfo and the block
        /// fallbacks in GetPaymentTerm and GetProjectionStartDate all read it.
        /// </summary>
        public static readonly PropertyInfo<string> BlockProperty = RegisterProperty<string>(c => c.Block);

        public string Block
        {
            get { return ReadProperty(BlockProperty); }
            private set { LoadProperty(BlockProperty, value); }
        }

        /// <summary>
        /// Floor is filled from ANAL_P1 in FetchObject, the same value as AnalP1. It selects the
        /// floor record consulted before the block in the payment-term and projection-date
        /// fallbacks.
        /// </summary>
        public static readonly PropertyInfo<string> FloorProperty = RegisterProperty<string>(c => c.Floor);

        public string Floor
        {
            get { return ReadProperty(FloorProperty); }
            private set { LoadProperty(FloorProperty, value); }
        }

        /// <summary>
        /// Dag is not a column either. It is cut from characters 10 to 14 of the padded STATUS
        /// value in FetchObject, so it shares its source with Status.
        /// </summary>
        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);

        public string Dag
        {
            get { return ReadProperty(DagProperty); }
            private set { LoadProperty(DagProperty, value); }
        }

        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);

        /// <summary>
        /// DataObjectField(true, false) marks PropertyId as the primary key (not an identity
        /// column) for data-binding consumers. It is also the IInfo code, the suffix of the
        /// document link reference and the ToString result.
        /// </summary>
        [DataObjectField(true, false)]
        public string PropertyId
        {
            get { return ReadProperty(PropertyIdProperty); }
            private set { LoadProperty(PropertyIdProperty, value); }
        }

        public static readonly PropertyInfo<string> CaptionProperty = RegisterProperty<string>(c => c.Caption);

        public string Caption
        {
            get { return ReadProperty(CaptionProperty); }
            private set { LoadProperty(CaptionProperty, value); }
        }

        public static readonly PropertyInfo<string> MarketProperty = RegisterProperty<string>(c => c.Market);

        public string Market
        {
            get { return ReadProperty(MarketProperty); }
            private set { LoadProperty(MarketProperty, value); }
        }

        public static readonly PropertyInfo<string> PropTypeProperty = RegisterProperty<string>(c => c.PropType);

        public string PropType
        {
            get { return ReadProperty(PropTypeProperty); }
            private set { LoadProperty(PropTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> PropLocationProperty = RegisterProperty<string>(c => c.PropLocation);

        public string PropLocation
        {
            get { return ReadProperty(PropLocationProperty); }
            private set { LoadProperty(PropLocationProperty, value); }
        }

        /// <summary>
        /// Stored as a string but exposed as a bool: the setter writes "Y" or "N", and the getter
        /// converts the stored text with the ToBoolean extension. FetchObject loads the raw
        /// IS_PROMOTE text straight into the backing field, bypassing the setter.
        /// </summary>
        public static readonly PropertyInfo<string> IsPromoteProperty = RegisterProperty<string>(c => c.IsPromote);

        public bool IsPromote
        {
            get { return ReadProperty(IsPromoteProperty).ToBoolean(); }
            private set { LoadProperty(IsPromoteProperty, value ? "Y" : "N"); }
        }

        public static readonly PropertyInfo<string> PriceTypeProperty = RegisterProperty<string>(c => c.PriceType);

        public string PriceType
        {
            get { return ReadProperty(PriceTypeProperty); }
            private set { LoadProperty(PriceTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);

        public string PaymentTerm
        {
            get { return ReadProperty(PaymentTermProperty); }
            private set { LoadProperty(PaymentTermProperty, value); }
        }

        /// <summary>
        /// Price and the other SmartFloat fields are stored as SmartFloat but read and written as
        /// strings through ReadPropertyConvert and LoadPropertyConvert. FetchObject loads them from
        /// decimal columns with LoadPropertyConvert&lt;SmartFloat, decimal&gt;.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> PriceProperty = RegisterProperty<SmartFloat>(c => c.Price);

        public string Price
        {
            get { return ReadPropertyConvert<SmartFloat, string>(PriceProperty); }
            private set { LoadPropertyConvert<SmartFloat, string>(PriceProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Price1Property = RegisterProperty<SmartFloat>(c => c.Price1);

        public string Price1
        {
            get { return ReadPropertyConvert<SmartFloat, string>(Price1Property); }
            private set { LoadPropertyConvert<SmartFloat, string>(Price1Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Price2Property = RegisterProperty<SmartFloat>(c => c.Price2);

        public string Price2
        {
            get { return ReadPropertyConvert<SmartFloat, string>(Price2Property); }
            private set { LoadPropertyConvert<SmartFloat, string>(Price2Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Price3Property = RegisterProperty<SmartFloat>(c => c.Price3);

        public string Price3
        {
            get { return ReadPropertyConvert<SmartFloat, string>(Price3Property); }
            private set { LoadPropertyConvert<SmartFloat, string>(Price3Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Price4Property = RegisterProperty<SmartFloat>(c => c.Price4);

        public string Price4
        {
            get { return ReadPropertyConvert<SmartFloat, string>(Price4Property); }
            private set { LoadPropertyConvert<SmartFloat, string>(Price4Property, value); }
        }

        public static readonly PropertyInfo<string> AgeProperty = RegisterProperty<string>(c => c.Age);

        public string Age
        {
            get { return ReadProperty(AgeProperty); }
            private set { LoadProperty(AgeProperty, value); }
        }

        /// <summary>
        /// Status holds only the first ten characters of the STATUS column after trimming; the next
        /// five become Dag.
        /// </summary>
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);

        public string Status
        {
            get { return ReadProperty(StatusProperty); }
            private set { LoadProperty(StatusProperty, value); }
        }

        /// <summary>
        /// AgRecvDate and the other SmartDate fields are stored as SmartDate and exposed as
        /// strings. FetchObject loads them from integer columns through
        /// LoadPropertyConvert&lt;SmartDate, int&gt;, so the database holds each date as a number
        /// rather than a date type.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> AgRecvDateProperty = RegisterProperty<SmartDate>(c => c.AgRecvDate);

        public string AgRecvDate
        {
            get { return ReadPropertyConvert<SmartDate, string>(AgRecvDateProperty); }
            private set { LoadPropertyConvert<SmartDate, string>(AgRecvDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> AgExprDateProperty = RegisterProperty<SmartDate>(c => c.AgExprDate);

        public string AgExprDate
        {
            get { return ReadPropertyConvert<SmartDate, string>(AgExprDateProperty); }
            private set { LoadPropertyConvert<SmartDate, string>(AgExprDateProperty, value); }
        }

        public static readonly PropertyInfo<string> SaleMethodProperty = RegisterProperty<string>(c => c.SaleMethod);

        public string SaleMethod
        {
            get { return ReadProperty(SaleMethodProperty); }
            private set { LoadProperty(SaleMethodProperty, value); }
        }

        public static readonly PropertyInfo<string> BranchProperty = RegisterProperty<string>(c => c.Branch);

        public string Branch
        {
            get { return ReadProperty(BranchProperty); }
            private set { LoadProperty(BranchProperty, value); }
        }

        public static readonly PropertyInfo<string> NegotiatorProperty = RegisterProperty<string>(c => c.Negotiator);

        public string Negotiator
        {
            get { return ReadProperty(NegotiatorProperty); }
            private set { LoadProperty(NegotiatorProperty, value); }
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);

        public string Notes
        {
            get { return ReadProperty(NotesProperty); }
            private set { LoadProperty(NotesProperty, value); }
        }

        public static readonly PropertyInfo<string> StreetProperty = RegisterProperty<string>(c => c.Street);

        public string Street
        {
            get { return ReadProperty(StreetProperty); }
            private set { LoadProperty(StreetProperty, value); }
        }

        public static readonly PropertyInfo<string> TownCityProperty = RegisterProperty<string>(c => c.TownCity);

        public string TownCity
        {
            get { return ReadProperty(TownCityProperty); }
            private set { LoadProperty(TownCityProperty, value); }
        }

        public static readonly PropertyInfo<string> CountryStateProperty = RegisterProperty<string>(c => c.CountryState);

        public string CountryState
        {
            get { return ReadProperty(CountryStateProperty); }
            private set { LoadProperty(CountryStateProperty, value); }
        }

        public static readonly PropertyInfo<string> ZipPostcodeProperty = RegisterProperty<string>(c => c.ZipPostcode);

        public string ZipPostcode
        {
            get { return ReadProperty(ZipPostcodeProperty); }
            private set { LoadProperty(ZipPostcodeProperty, value); }
        }

        public static readonly PropertyInfo<string> LongLatProperty = RegisterProperty<string>(c => c.LongLat);

        public string LongLat
        {
            get { return ReadProperty(LongLatProperty); }
            private set { LoadProperty(LongLatProperty, value); }
        }

        public static readonly PropertyInfo<string> OwnerProperty = RegisterProperty<string>(c => c.Owner);

        public string Owner
        {
            get { return ReadProperty(OwnerProperty); }
            private set { LoadProperty(OwnerProperty, value); }
        }

        public static readonly PropertyInfo<string> OLegalRepProperty = RegisterProperty<string>(c => c.OLegalRep);

        public string OLegalRep
        {
            get { return ReadProperty(OLegalRepProperty); }
            private set { LoadProperty(OLegalRepProperty, value); }
        }

        public static readonly PropertyInfo<string> PurchaserProperty = RegisterProperty<string>(c => c.Purchaser);

        public string Purchaser
        {
            get { return ReadProperty(PurchaserProperty); }
            private set { LoadProperty(PurchaserProperty, value); }
        }

        public static readonly PropertyInfo<string> PLegalRepProperty = RegisterProperty<string>(c => c.PLegalRep);

        public string PLegalRep
        {
            get { return ReadProperty(PLegalRepProperty); }
            private set { LoadProperty(PLegalRepProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);

        public string Descriptn
        {
            get { return ReadProperty(DescriptnProperty); }
            private set { LoadProperty(DescriptnProperty, value); }
        }

        public static readonly PropertyInfo<string> ShortDescProperty = RegisterProperty<string>(c => c.ShortDesc);

        public string ShortDesc
        {
            get { return ReadProperty(ShortDescProperty); }
            private set { LoadProperty(ShortDescProperty, value); }
        }

        public static readonly PropertyInfo<string> BuiltProperty = RegisterProperty<string>(c => c.Built);

        public string Built
        {
            get { return ReadProperty(BuiltProperty); }
            private set { LoadProperty(BuiltProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> PlotAreaProperty = RegisterProperty<SmartFloat>(c => c.PlotArea);

        /// <summary>
        /// The area value is numeric (SmartFloat) while its unit and free-text form are kept in the
        /// two separate string fields below, each loaded from its own column.
        /// </summary>
        public string PlotArea
        {
            get { return ReadPropertyConvert<SmartFloat, string>(PlotAreaProperty); }
            private set { LoadPropertyConvert<SmartFloat, string>(PlotAreaProperty, value); }
        }

        public static readonly PropertyInfo<string> PlotAreaUnitProperty = RegisterProperty<string>(c => c.PlotAreaUnit);

        public string PlotAreaUnit
        {
            get { return ReadProperty(PlotAreaUnitProperty); }
            private set { LoadProperty(PlotAreaUnitProperty, value); }
        }

        public static readonly PropertyInfo<string> PlotAreaTextProperty = RegisterProperty<string>(c => c.PlotAreaText);

        public string PlotAreaText
        {
            get { return ReadProperty(PlotAreaTextProperty); }
            private set { LoadProperty(PlotAreaTextProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> FloorAreaProperty = RegisterProperty<SmartFloat>(c => c.FloorArea);

        public string FloorArea
        {
            get { return ReadPropertyConvert<SmartFloat, string>(FloorAreaProperty); }
            private set { LoadPropertyConvert<SmartFloat, string>(FloorAreaProperty, value); }
        }

        public static readonly PropertyInfo<string> FloorAreaUnitProperty = RegisterProperty<string>(c => c.FloorAreaUnit);

        public string FloorAreaUnit
        {
            get { return ReadProperty(FloorAreaUnitProperty); }
            private set { LoadProperty(FloorAreaUnitProperty, value); }
        }

        public static readonly PropertyInfo<string> FloorAreaTextProperty = RegisterProperty<string>(c => c.FloorAreaText);

        public string FloorAreaText
        {
            get { return ReadProperty(FloorAreaTextProperty); }
            private set { LoadProperty(FloorAreaTextProperty, value); }
        }

        /// <summary>
        /// Floors, Bathrooms, Bedrooms, LivingArea and Garages are plain ints loaded directly with
        /// GetInt32, with no conversion type in between.
        /// </summary>
        public static readonly PropertyInfo<int> FloorsProperty = RegisterProperty<int>(c => c.Floors);

        public int Floors
        {
            get { return ReadProperty(FloorsProperty); }
            private set { LoadProperty(FloorsProperty, value); }
        }

        public static readonly PropertyInfo<int> BathroomsProperty = RegisterProperty<int>(c => c.Bathrooms);

        public int Bathrooms
        {
            get { return ReadProperty(BathroomsProperty); }
            private set { LoadProperty(BathroomsProperty, value); }
        }

        public static readonly PropertyInfo<int> BedroomsProperty = RegisterProperty<int>(c => c.Bedrooms);

        public int Bedrooms
        {
            get { return ReadProperty(BedroomsProperty); }
            private set { LoadProperty(BedroomsProperty, value); }
        }

        public static readonly PropertyInfo<int> LivingAreaProperty = RegisterProperty<int>(c => c.LivingArea);

        public int LivingArea
        {
            get { return ReadProperty(LivingAreaProperty); }
            private set { LoadProperty(LivingAreaProperty, value); }
        }

        public static readonly PropertyInfo<int> GaragesProperty = RegisterProperty<int>(c => c.Garages);

        public int Garages
        {
            get { return ReadProperty(GaragesProperty); }
            private set { LoadProperty(GaragesProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> TargetClosingDateProperty = RegisterProperty<SmartDate>(c => c.TargetClosingDate);

        public string TargetClosingDate
        {
            get { return ReadPropertyConvert<SmartDate, string>(TargetClosingDateProperty); }
            private set { LoadPropertyConvert<SmartDate, string>(TargetClosingDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);

        public string ProjectionStartDate
        {
            get { return ReadPropertyConvert<SmartDate, string>(ProjectionStartDateProperty); }
            private set { LoadPropertyConvert<SmartDate, string>(ProjectionStartDateProperty, value); }
        }

        public static readonly PropertyInfo<string> ClosedByProperty = RegisterProperty<string>(c => c.ClosedBy);

        public string ClosedBy
        {
            get { return ReadProperty(ClosedByProperty); }
            private set { LoadProperty(ClosedByProperty, value); }
        }

        public static readonly PropertyInfo<string> ContrNoProperty = RegisterProperty<string>(c => c.ContrNo);

        public string ContrNo
        {
            get { return ReadProperty(ContrNoProperty); }
            private set { LoadProperty(ContrNoProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ContrDateProperty = RegisterProperty<SmartDate>(c => c.ContrDate);

        public string ContrDate
        {
            get { return ReadPropertyConvert<SmartDate, string>(ContrDateProperty); }
            private set { LoadPropertyConvert<SmartDate, string>(ContrDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> SellingPriceProperty = RegisterProperty<SmartFloat>(c => c.SellingPrice);

        public string SellingPrice
        {
            get { return ReadPropertyConvert<SmartFloat, string>(SellingPriceProperty); }
            private set { LoadPropertyConvert<SmartFloat, string>(SellingPriceProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> FeesAmtProperty = RegisterProperty<SmartFloat>(c => c.FeesAmt);

        public string FeesAmt
        {
            get { return ReadPropertyConvert<SmartFloat, string>(FeesAmtProperty); }
            private set { LoadPropertyConvert<SmartFloat, string>(FeesAmtProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> VatRateProperty = RegisterProperty<SmartFloat>(c => c.VatRate);

        public string VatRate
        {
            get { return ReadPropertyConvert<SmartFloat, string>(VatRateProperty); }
            private set { LoadPropertyConvert<SmartFloat, string>(VatRateProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> DiscountProperty = RegisterProperty<SmartFloat>(c => c.Discount);

        public string Discount
        {
            get { return ReadPropertyConvert<SmartFloat, string>(DiscountProperty); }
            private set { LoadPropertyConvert<SmartFloat, string>(DiscountProperty, value); }
        }

        /// <summary>
        /// AnalP0 and AnalP1 are set in FetchObject by copying Block and Floor after those are
        /// loaded, rather than by reading the columns a second time.
        /// </summary>
        public static readonly PropertyInfo<string> AnalP0Property = RegisterProperty<string>(c => c.AnalP0);

        public string AnalP0
        {
            get { return ReadProperty(AnalP0Property); }
            private set { LoadProperty(AnalP0Property, value); }
        }

        public static readonly PropertyInfo<string> AnalP1Property = RegisterProperty<string>(c => c.AnalP1);

        public string AnalP1
        {
            get { return ReadProperty(AnalP1Property); }
            private set { LoadProperty(AnalP1Property, value); }
        }

        public static readonly PropertyInfo<string> AnalP2Property = RegisterProperty<string>(c => c.AnalP2);

        public string AnalP2
        {
            get { return ReadProperty(AnalP2Property); }
            private set { LoadProperty(AnalP2Property, value); }
        }

        public static readonly PropertyInfo<string> AnalP3Property = RegisterProperty<string>(c => c.AnalP3);

        public string AnalP3
        {
            get { return ReadProperty(AnalP3Property); }
            private set { LoadProperty(AnalP3Property, value); }
        }

        public static readonly PropertyInfo<string> AnalP4Property = RegisterProperty<string>(c => c.AnalP4);

        public string AnalP4
        {
            get { return ReadProperty(AnalP4Property); }
            private set { LoadProperty(AnalP4Property, value); }
        }

        public static readonly PropertyInfo<string> AnalP5Property = RegisterProperty<string>(c => c.AnalP5);

        public string AnalP5
        {
            get { return ReadProperty(AnalP5Property); }
            private set { LoadProperty(AnalP5Property, value); }
        }

        public static readonly PropertyInfo<string> AnalP6Property = RegisterProperty<string>(c => c.AnalP6);

        public string AnalP6
        {
            get { return ReadProperty(AnalP6Property); }
            private set { LoadProperty(AnalP6Property, value); }
        }

        public static readonly PropertyInfo<string> AnalP7Property = RegisterProperty<string>(c => c.AnalP7);

        public string AnalP7
        {
            get { return ReadProperty(AnalP7Property); }
            private set { LoadProperty(AnalP7Property, value); }
        }

        public static readonly PropertyInfo<string> AnalP8Property = RegisterProperty<string>(c => c.AnalP8);

        public string AnalP8
        {
            get { return ReadProperty(AnalP8Property); }
            private set { LoadProperty(AnalP8Property, value); }
        }

        /// <summary>
        /// AnalP9 shares its backing field with the read-only HandOverProfile property further
        /// down, so both names return the same stored value.
        /// </summary>
        public static readonly PropertyInfo<string> AnalP9Property = RegisterProperty<string>(c => c.AnalP9);

        public string AnalP9
        {
            get { return ReadProperty(AnalP9Property); }
            private set { LoadProperty(AnalP9Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc01Property = RegisterProperty<string>(c => c.ExtDesc01);

        public string ExtDesc01
        {
            get { return ReadProperty(ExtDesc01Property); }
            private set { LoadProperty(ExtDesc01Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc02Property = RegisterProperty<string>(c => c.ExtDesc02);

        public string ExtDesc02
        {
            get { return ReadProperty(ExtDesc02Property); }
            private set { LoadProperty(ExtDesc02Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc03Property = RegisterProperty<string>(c => c.ExtDesc03);

        public string ExtDesc03
        {
            get { return ReadProperty(ExtDesc03Property); }
            private set { LoadProperty(ExtDesc03Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc04Property = RegisterProperty<string>(c => c.ExtDesc04);

        public string ExtDesc04
        {
            get { return ReadProperty(ExtDesc04Property); }
            private set { LoadProperty(ExtDesc04Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc05Property = RegisterProperty<string>(c => c.ExtDesc05);

        public string ExtDesc05
        {
            get { return ReadProperty(ExtDesc05Property); }
            private set { LoadProperty(ExtDesc05Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc06Property = RegisterProperty<string>(c => c.ExtDesc06);

        public string ExtDesc06
        {
            get { return ReadProperty(ExtDesc06Property); }
            private set { LoadProperty(ExtDesc06Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc07Property = RegisterProperty<string>(c => c.ExtDesc07);

        public string ExtDesc07
        {
            get { return ReadProperty(ExtDesc07Property); }
            private set { LoadProperty(ExtDesc07Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc08Property = RegisterProperty<string>(c => c.ExtDesc08);

        public string ExtDesc08
        {
            get { return ReadProperty(ExtDesc08Property); }
            private set { LoadProperty(ExtDesc08Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc09Property = RegisterProperty<string>(c => c.ExtDesc09);

        public string ExtDesc09
        {
            get { return ReadProperty(ExtDesc09Property); }
            private set { LoadProperty(ExtDesc09Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc10Property = RegisterProperty<string>(c => c.ExtDesc10);

        public string ExtDesc10
        {
            get { return ReadProperty(ExtDesc10Property); }
            private set { LoadProperty(ExtDesc10Property, value); }
        }

        /// <summary>
        /// Unlike the other date fields, Updated is registered with an explicit default of new
        /// SmartDate(), which is the value it keeps when created through EmptyPROInfo.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

        public string Updated
        {
            get { return ReadPropertyConvert<SmartDate, string>(UpdatedProperty); }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Locked is kept as the raw trimmed text of the LOCKED column; nothing in this class
        /// converts it to a bool.
        /// </summary>
        public static readonly PropertyInfo<string> LockedProperty = RegisterProperty<string>(c => c.Locked);

        public string Locked
        {
            get { return ReadProperty(LockedProperty); }
            private set { LoadProperty(LockedProperty, value); }
        }

        /// <summary>
        /// Returns PropertyId without trailing spaces. FetchObject has already trimmed it, but an
        /// id passed to EmptyPROInfo or mapped from a dictionary may still carry padding.
        /// </summary>
        public override string ToString()
        {
            return this.PropertyId.TrimEnd();
        }

        #endregion

        #region " Csla Implementation "

        /// <summary>
        /// IInfo exposes the record generically: PropertyId is the code and Descriptn the
        /// description.
        /// </summary>
        string IInfo.Code => this.PropertyId;
        string IInfo.Description => this.Descriptn;

        /// <summary>
        /// The lookup value is the Block code, which is the ANAL_P0 column for records read from
        /// the database.
        /// </summary>
        string IInfo.Lookup => this.Block;

        /// <summary>
        /// Builds the link as the document type, a '#', then PropertyId. For example, a type name T
        /// and id A12 give "T#A12". The id is not trimmed here, so any padding it carries ends up
        /// in the reference.
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return $"{((IDocLink)this).GetDocType()}#{this.PropertyId}";
        }

        /// <summary>
        /// Derives the document type from the runtime type through the ToEditableClassName and Leaf
        /// helper extensions instead of a fixed string. Renaming the class therefore changes every
        /// link reference built by GetDocLinkRef.
        /// </summary>
        string IDocLink.GetDocType()
        {
            return GetType().ToEditableClassName().Leaf();
        }

        /// <summary>
        /// RunLocal makes DataPortal.Create run this in the calling process rather than through a
        /// remote portal. The empty Create body leaves every field at its registered default before
        /// the factory methods below load their values.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            // no data defaults.
        }

        /// <summary>
        /// Creates a record with only PropertyId set, by default an empty string. All other fields
        /// keep their registered defaults, so the fallback methods below will see empty
        /// PaymentTerm, Floor and Block and return empty strings.
        /// </summary>
        internal static PROInfo EmptyPROInfo(string pPropertyId = "")
        {
            var parent = DataPortal.Create<PROInfo>();
            parent.LoadProperty(PropertyIdProperty, pPropertyId);
            return parent;
        }
        /// <summary>
        /// Reads the row the reader is currently positioned on; the caller must advance the reader
        /// before each call. The new object comes from DataPortal.Create, so the Create step above
        /// runs first and FetchObject then overwrites the defaults.
        /// </summary>
        internal static PROInfo GetPROInfo(SafeDataReader dr)
        {
            var parent = DataPortal.Create<PROInfo>();
            parent.FetchObject(dr);
            return parent;
        }

        /// <summary>
        /// Fills the record by matching dictionary keys to property names with CSLA's DataMapper.
        /// With the last argument true, mapping exceptions are suppressed, so keys that match
        /// nothing or fail to convert are skipped silently. This path does no trimming, STATUS
        /// splitting or ANAL_P0/ANAL_P1 copying, so Block, Floor, Status and Dag only get values if
        /// the dictionary names them directly.
        /// </summary>
        internal static PROInfo GetPROInfo(Dictionary<string, object> pDic)
        {
            var parent = DataPortal.Create<PROInfo>();
            Csla.Data.DataMapper.Map(pDic, parent, true);
            return parent;
        }


        /// <summary>
        /// Maps one reader row column by column. Text columns are TrimEnd'ed because the fallback
        /// methods test for string.IsNullOrEmpty and compare codes with Equals. An untrimmed
        /// all-blank PAYMENT_TERM such as "   " would count as a real payment term, and a padded
        /// Floor would never equal a trimmed FloorCode, so the cache would reload on every call.
        /// SafeDataReader supplies empty strings and zeros for null columns, so the TrimEnd calls
        /// receive a string.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {

            LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
            LoadProperty(CaptionProperty, dr.GetString("CAPTION").TrimEnd());
            LoadProperty(MarketProperty, dr.GetString("MARKET").TrimEnd());
            LoadProperty(PropTypeProperty, dr.GetString("PROP_TYPE").TrimEnd());
            LoadProperty(PropLocationProperty, dr.GetString("PROP_LOCATION").TrimEnd());
            LoadProperty(IsPromoteProperty, dr.GetString("IS_PROMOTE").TrimEnd());
            LoadProperty(PriceTypeProperty, dr.GetString("PRICE_TYPE").TrimEnd());
            LoadProperty(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
            LoadPropertyConvert<SmartFloat, decimal>(PriceProperty, dr.GetDecimal("PRICE"));
            LoadPropertyConvert<SmartFloat, decimal>(Price1Property, dr.GetDecimal("PRICE1"));
            LoadPropertyConvert<SmartFloat, decimal>(Price2Property, dr.GetDecimal("PRICE2"));
            LoadPropertyConvert<SmartFloat, decimal>(Price3Property, dr.GetDecimal("PRICE3"));
            LoadPropertyConvert<SmartFloat, decimal>(Price4Property, dr.GetDecimal("PRICE4"));
            LoadProperty(AgeProperty, dr.GetString("AGE").TrimEnd());

            // PadRight(15) guarantees at least fifteen characters so both Substring calls below
            // stay in range. For example, "SOLD" becomes "SOLD" plus eleven spaces, which gives
            // Status "SOLD" and an empty Dag. Characters past position fifteen are not copied
            // anywhere.
            var jalratoStatusAndDag = dr.GetString("STATUS").PadRight(15);

            // Status and Dag go through their private setters, which call LoadProperty, so the
            // effect matches the direct LoadProperty calls used for the other fields. Trim, not
            // TrimEnd, is used here, so leading spaces inside each slice are removed too.
            Status = jalratoStatusAndDag.Substring(0, 10).Trim();
            Dag = jalratoStatusAndDag.Substring(10, 5).Trim();
            LoadPropertyConvert<SmartDate, int>(AgRecvDateProperty, dr.GetInt32("AG_RECV_DATE"));
            LoadPropertyConvert<SmartDate, int>(AgExprDateProperty, dr.GetInt32("AG_EXPR_DATE"));
            LoadProperty(SaleMethodProperty, dr.GetString("SALE_METHOD").TrimEnd());
            LoadProperty(BranchProperty, dr.GetString("BRANCH").TrimEnd());
            LoadProperty(NegotiatorProperty, dr.GetString("NEGOTIATOR").TrimEnd());
            LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
            LoadProperty(StreetProperty, dr.GetString("STREET").TrimEnd());
            LoadProperty(TownCityProperty, dr.GetString("TOWN_CITY").TrimEnd());
            LoadProperty(CountryStateProperty, dr.GetString("COUNTRY_STATE").TrimEnd());
            LoadProperty(ZipPostcodeProperty, dr.GetString("ZIP_POSTCODE").TrimEnd());
            LoadProperty(LongLatProperty, dr.GetString("LONG_LAT").TrimEnd());
            LoadProperty(OwnerProperty, dr.GetString("OWNER").TrimEnd());
            LoadProperty(OLegalRepProperty, dr.GetString("O_LEGAL_REP").TrimEnd());
            LoadProperty(PurchaserProperty, dr.GetString("PURCHASER").TrimEnd());
            LoadProperty(PLegalRepProperty, dr.GetString("P_LEGAL_REP").TrimEnd());
            LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
            LoadProperty(ShortDescProperty, dr.GetString("SHORT_DESC").TrimEnd());
            LoadProperty(BuiltProperty, dr.GetString("BUILT").TrimEnd());
            LoadPropertyConvert<SmartFloat, decimal>(PlotAreaProperty, dr.GetDecimal("PLOT_AREA"));
            LoadProperty(PlotAreaUnitProperty, dr.GetString("PLOT_AREA_UNIT").TrimEnd());
            LoadProperty(PlotAreaTextProperty, dr.GetString("PLOT_AREA_TEXT").TrimEnd());
            LoadPropertyConvert<SmartFloat, decimal>(FloorAreaProperty, dr.GetDecimal("FLOOR_AREA"));
            LoadProperty(FloorAreaUnitProperty, dr.GetString("FLOOR_AREA_UNIT").TrimEnd());
            LoadProperty(FloorAreaTextProperty, dr.GetString("FLOOR_AREA_TEXT").TrimEnd());
            LoadProperty(FloorsProperty, dr.GetInt32("FLOORS"));
            LoadProperty(BathroomsProperty, dr.GetInt32("BATHROOMS"));
            LoadProperty(BedroomsProperty, dr.GetInt32("BEDROOMS"));
            LoadProperty(LivingAreaProperty, dr.GetInt32("LIVING_AREA"));
            LoadProperty(GaragesProperty, dr.GetInt32("GARAGES"));
            LoadPropertyConvert<SmartDate, int>(TargetClosingDateProperty, dr.GetInt32("TARGET_CLOSING_DATE"));
            LoadPropertyConvert<SmartDate, int>(ProjectionStartDateProperty, dr.GetInt32("PROJECTION_START_DATE"));
            LoadProperty(ClosedByProperty, dr.GetString("CLOSED_BY").TrimEnd());
            LoadProperty(ContrNoProperty, dr.GetString("CONTR_NO").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(ContrDateProperty, dr.GetInt32("CONTR_DATE"));
            LoadPropertyConvert<SmartFloat, decimal>(SellingPriceProperty, dr.GetDecimal("SELLING_PRICE"));
            LoadPropertyConvert<SmartFloat, decimal>(FeesAmtProperty, dr.GetDecimal("FEES_AMT"));
            LoadPropertyConvert<SmartFloat, decimal>(VatRateProperty, dr.GetDecimal("VAT_RATE"));
            LoadPropertyConvert<SmartFloat, decimal>(DiscountProperty, dr.GetDecimal("DISCOUNT"));

            // Block must be loaded before AnalP0 is assigned from it, and Floor before AnalP1.
            // Reversing either pair would copy the registered default instead of the column value.
            LoadProperty(BlockProperty, dr.GetString("ANAL_P0").TrimEnd());
            AnalP0 = Block;
            LoadProperty(FloorProperty, dr.GetString("ANAL_P1").TrimEnd());
            AnalP1 = Floor;
            LoadProperty(AnalP2Property, dr.GetString("ANAL_P2").TrimEnd());
            LoadProperty(AnalP3Property, dr.GetString("ANAL_P3").TrimEnd());
            LoadProperty(AnalP4Property, dr.GetString("ANAL_P4").TrimEnd());
            LoadProperty(AnalP5Property, dr.GetString("ANAL_P5").TrimEnd());
            LoadProperty(AnalP6Property, dr.GetString("ANAL_P6").TrimEnd());
            LoadProperty(AnalP7Property, dr.GetString("ANAL_P7").TrimEnd());
            LoadProperty(AnalP8Property, dr.GetString("ANAL_P8").TrimEnd());
            LoadProperty(AnalP9Property, dr.GetString("ANAL_P9").TrimEnd());
            LoadProperty(ExtDesc01Property, dr.GetString("EXT_DESC01").TrimEnd());
            LoadProperty(ExtDesc02Property, dr.GetString("EXT_DESC02").TrimEnd());
            LoadProperty(ExtDesc03Property, dr.GetString("EXT_DESC03").TrimEnd());
            LoadProperty(ExtDesc04Property, dr.GetString("EXT_DESC04").TrimEnd());
            LoadProperty(ExtDesc05Property, dr.GetString("EXT_DESC05").TrimEnd());
            LoadProperty(ExtDesc06Property, dr.GetString("EXT_DESC06").TrimEnd());
            LoadProperty(ExtDesc07Property, dr.GetString("EXT_DESC07").TrimEnd());
            LoadProperty(ExtDesc08Property, dr.GetString("EXT_DESC08").TrimEnd());
            LoadProperty(ExtDesc09Property, dr.GetString("EXT_DESC09").TrimEnd());
            LoadProperty(ExtDesc10Property, dr.GetString("EXT_DESC10").TrimEnd());
            // The last-update date is an integer column like the other dates and goes through the
            // same SmartDate conversion.
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            LoadProperty(LockedProperty, dr.GetString("LOCKED").TrimEnd());
        }

        #endregion

        #region " Special "

        /// <summary>
        /// Returns the floor record for Floor, fetching it through FLRInfoList.GetFLRInfo only when
        /// nothing is cached yet or the cached FloorCode differs from Floor. The comparison is an
        /// exact, case-sensitive Equals, so "f1" and "F1" count as different floors and trigger a
        /// fetch. It is private and only used by the fallback methods below.
        /// </summary>
        private FLRInfo GetMyFloorInfo()
        {
            if (_myFloorInfo == null || !_myFloorInfo.FloorCode.Equals(Floor))
            {
                _myFloorInfo = FLRInfoList.GetFLRInfo(Floor, true);
            }

            return _myFloorInfo;
        }

        /// <summary>
        /// Public block counterpart of GetMyFloorInfo: it reuses the cached block record while its
        /// BlockCode equals Block and otherwise fetches through BLKInfoList.GetBLKInfo.
        /// </summary>
        public BLKInfo GetMyBlockInfo()
        {
            if (_myBlockInfo == null || !_myBlockInfo.BlockCode.Equals(Block))
            {
                _myBlockInfo = BLKInfoList.GetBLKInfo(Block, true);
            }

            return _myBlockInfo;
        }


        /// <summary>
        /// Resolves the payment term in order: this record's own value, then the floor's, then the
        /// block's, else empty. Once Floor is non-empty, the floor's answer is returned as is, even
        /// if empty, and the block is not consulted. For example, PaymentTerm "", Floor "F1" and
        /// Block "B2" return whatever floor F1 reports.
        /// </summary>
        public string GetPaymentTerm()
        {
            if (!string.IsNullOrEmpty(PaymentTerm)) return PaymentTerm;
            if (!string.IsNullOrEmpty(Floor))       return GetMyFloorInfo().GetPaymentTerm();
            if (!string.IsNullOrEmpty(Block))       return GetMyBlockInfo().GetPaymentTerm();
            return string.Empty;
        }

        /// <summary>
        /// Same precedence as GetPaymentTerm for the projection start date. The record's own date
        /// wins only when its string form is non-empty; otherwise the floor decides when Floor is
        /// set, and the block only when Floor is empty.
        /// </summary>
        public string GetProjectionStartDate()
        {
            if (!string.IsNullOrEmpty(ProjectionStartDate)) return ProjectionStartDate;
            if (!string.IsNullOrEmpty(Floor))               return GetMyFloorInfo().GetProjectionStartDate();
            if (!string.IsNullOrEmpty(Block))               return GetMyBlockInfo().GetProjectionStartDate();
            return string.Empty;
        }

        /// <summary>
        /// Read-only alias over the AnalP9 field, so GetHandOverProfile treats the ANAL_P9 column
        /// as this record's own hand-over profile.
        /// </summary>
        public string HandOverProfile
        {
            get { return ReadProperty(AnalP9Property); }
        }

        /// <summary>
        /// Resolves the hand-over profile in this order. First comes this record's AnalP9. Next is
        /// the profile of a property type whose code matches PropType. A PropType of "-" yields an
        /// empty result. Anything else gets the default entry registered under the empty code.
        /// Because the list lookup runs first, a "-" code that exists in the list still returns
        /// that entry's profile. A blank PropType skips the lookup and gets the default, and so
        /// does an unknown code.
        /// </summary>
        public string GetHandOverProfile()
        {
            if (!string.IsNullOrEmpty(HandOverProfile)) return HandOverProfile;
            if (!string.IsNullOrEmpty(PropType) && PropTypeInfoList.ContainsCode(PropType, out var propType)) return propType.HandOverProfile;
            if (PropType == "-") return string.Empty;
            return PropTypeInfoList.GetPropTypeInfo("").HandOverProfile;   // the default
        }

        /// <summary>
        /// Chooses the caption from the HandoverUnitCaption setting. An empty setting returns the
        /// stored Caption. A value starting with "=" is evaluated by FormulaService as a formula
        /// against this record. Any other value is passed to DataMapper.GetPropertyValue as the
        /// name to read from this record. Both computed results go through Str.DNz with an
        /// empty-string argument.
        /// </summary>
        public string GetUnitCaption() 
        {
            var value = GetProperty_Imp.GetSettingProperty("JALRATO.BO.RE.Settings.HandoverUnitCaption");
            if (string.IsNullOrEmpty(value)) return Caption;
            if (value.StartsWith("=")) return Str.DNz(FormulaService.Evaluate(value, this, ""), "");
            return Str.DNz(JALRATO.Helper.DataMapper.GetPropertyValue(this, value, value), "");
        }
    }
    #endregion
}
