/*
 * Represents one real-estate property record, stored in the pbs_REM_PROPERTY table and identified
 * by an entity code (DTB) plus PROPERTY_ID, as an editable CSLA business object. The static
 * factory methods build a Criteria and send it through the data portal, which calls the private
 * DataPortal_Create, DataPortal_Fetch or DataPortal_Delete, or the overridden Insert and Update
 * methods. Insert and Update both run one stored procedure with the same parameter set. Reads and
 * writes repack several fields: Status and Dag share the STATUS column, and Block and Floor are
 * kept in the ANAL_P0 and ANAL_P1 columns. The same fetch and insert routines also serve the
 * SQLite local-storage copy. There is also a map-link script and a configurable unit caption.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Csla;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using System.Data;
using JALRATO.Interfaces;
using JALRATO.CORE.Annotation;
using JALRATO.SmartData;
using System.Threading.Tasks;
using System.ComponentModel;
using JALRATO.UI;
using JALRATO.Helper.Extension;
using JALRATO.Database;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Editable root object for one property row; its properties are registered with CSLA so that
    /// edit tracking, rules and the data portal all operate on the static PropertyInfo fields
    /// below.
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc="Property Definition (RE)")]
    [DB(TableName = "pbs_REM_PROPERTY")]
    public class PRO : EBO<PRO>, ISupportScripts, ISupportLocalStorage
    {
        /// <summary>
        /// Command key under which this business object is exposed.
        /// </summary>
        public const string APICommand = "pbs_bo_re_pro";
		private const string Site = "";

        /// <Summary>
        /// Registered Master EntityCode(DBCode)
        /// </Summary>
        private string DTB
        {
            // DTB has no backing field of its own: it reads and writes the base entity code, so a
            // value set here is the one later used as @DTB in fetch and insert parameters.
            get { return base.EntityCode; }
            set { SetEntity(value); }
        }

        #region Business Properties and Methods
        /// <summary>
        /// Registration order has no effect on storage; the column mapping is set only by the
        /// explicit lists in FetchObject and AddInsertParameters.
        /// </summary>
        public static readonly PropertyInfo<string> BlockProperty = RegisterProperty<string>(c => c.Block);
        public static readonly PropertyInfo<string> FloorProperty = RegisterProperty<string>(c => c.Floor);
        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        public static readonly PropertyInfo<string> CaptionProperty = RegisterProperty<string>(c => c.Caption);
        public static readonly PropertyInfo<string> MarketProperty = RegisterProperty<string>(c => c.Market);
        public static readonly PropertyInfo<string> PropTypeProperty = RegisterProperty<string>(c => c.PropType);
        public static readonly PropertyInfo<string> PropLocationProperty = RegisterProperty<string>(c => c.PropLocation);
        /// <summary>
        /// Held as a string flag ("Y"/"N" when written through IsPromote), while the public
        /// IsPromote property presents it as a bool.
        /// </summary>
        public static readonly PropertyInfo<string> IsPromoteProperty = RegisterProperty<string>(c => c.IsPromote);
        public static readonly PropertyInfo<string> PriceTypeProperty = RegisterProperty<string>(c => c.PriceType);
        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);
        /// <summary>
        /// Price values are held as SmartFloat but exposed as strings, and are converted to decimal
        /// when read from or written to the database.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> PriceProperty = RegisterProperty<SmartFloat>(c => c.Price);
        public static readonly PropertyInfo<SmartFloat> Price1Property = RegisterProperty<SmartFloat>(c => c.Price1);
        public static readonly PropertyInfo<SmartFloat> Price2Property = RegisterProperty<SmartFloat>(c => c.Price2);
        public static readonly PropertyInfo<SmartFloat> Price3Property = RegisterProperty<SmartFloat>(c => c.Price3);
        public static readonly PropertyInfo<SmartFloat> Price4Property = RegisterProperty<SmartFloat>(c => c.Price4);
        public static readonly PropertyInfo<string> AgeProperty = RegisterProperty<string>(c => c.Age);
        /// <summary>
        /// Status shares its database column with Dag; see FetchObject and AddInsertParameters for
        /// the packed layout.
        /// </summary>
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        /// <summary>
        /// Dates are held as SmartDate, exposed as text, and stored as integers in the database.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> AgRecvDateProperty = RegisterProperty<SmartDate>(c => c.AgRecvDate);
        public static readonly PropertyInfo<SmartDate> AgExprDateProperty = RegisterProperty<SmartDate>(c => c.AgExprDate);
        public static readonly PropertyInfo<string> SaleMethodProperty = RegisterProperty<string>(c => c.SaleMethod);
        public static readonly PropertyInfo<string> BranchProperty = RegisterProperty<string>(c => c.Branch);
        public static readonly PropertyInfo<string> NegotiatorProperty = RegisterProperty<string>(c => c.Negotiator);
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        public static readonly PropertyInfo<string> StreetProperty = RegisterProperty<string>(c => c.Street);
        public static readonly PropertyInfo<string> TownCityProperty = RegisterProperty<string>(c => c.TownCity);
        public static readonly PropertyInfo<string> CountryStateProperty = RegisterProperty<string>(c => c.CountryState);
        public static readonly PropertyInfo<string> ZipPostcodeProperty = RegisterProperty<string>(c => c.ZipPostcode);
        public static readonly PropertyInfo<string> LongLatProperty = RegisterProperty<string>(c => c.LongLat);
        public static readonly PropertyInfo<string> OwnerProperty = RegisterProperty<string>(c => c.Owner);
        public static readonly PropertyInfo<string> OLegalRepProperty = RegisterProperty<string>(c => c.OLegalRep);
        public static readonly PropertyInfo<string> PurchaserProperty = RegisterProperty<string>(c => c.Purchaser);
        public static readonly PropertyInfo<string> PLegalRepProperty = RegisterProperty<string>(c => c.PLegalRep);
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        public static readonly PropertyInfo<string> ShortDescProperty = RegisterProperty<string>(c => c.ShortDesc);
        public static readonly PropertyInfo<string> BuiltProperty = RegisterProperty<string>(c => c.Built);
        public static readonly PropertyInfo<SmartFloat> PlotAreaProperty = RegisterProperty<SmartFloat>(c => c.PlotArea);
        public static readonly PropertyInfo<string> PlotAreaUnitProperty = RegisterProperty<string>(c => c.PlotAreaUnit);
        public static readonly PropertyInfo<string> PlotAreaTextProperty = RegisterProperty<string>(c => c.PlotAreaText);
        public static readonly PropertyInfo<SmartFloat> FloorAreaProperty = RegisterProperty<SmartFloat>(c => c.FloorArea);
        public static readonly PropertyInfo<string> FloorAreaUnitProperty = RegisterProperty<string>(c => c.FloorAreaUnit);
        public static readonly PropertyInfo<string> FloorAreaTextProperty = RegisterProperty<string>(c => c.FloorAreaText);
        public static readonly PropertyInfo<int> FloorsProperty = RegisterProperty<int>(c => c.Floors);
        public static readonly PropertyInfo<int> BathroomsProperty = RegisterProperty<int>(c => c.Bathrooms);
        public static readonly PropertyInfo<int> BedroomsProperty = RegisterProperty<int>(c => c.Bedrooms);
        public static readonly PropertyInfo<int> LivingAreaProperty = RegisterProperty<int>(c => c.LivingArea);
        public static readonly PropertyInfo<int> GaragesProperty = RegisterProperty<int>(c => c.Garages);
        public static readonly PropertyInfo<SmartDate> TargetClosingDateProperty = RegisterProperty<SmartDate>(c => c.TargetClosingDate);
        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);
        public static readonly PropertyInfo<string> ClosedByProperty = RegisterProperty<string>(c => c.ClosedBy);
        public static readonly PropertyInfo<string> ContrNoProperty = RegisterProperty<string>(c => c.ContrNo);
        public static readonly PropertyInfo<SmartDate> ContrDateProperty = RegisterProperty<SmartDate>(c => c.ContrDate);
        public static readonly PropertyInfo<SmartFloat> SellingPriceProperty = RegisterProperty<SmartFloat>(c => c.SellingPrice);
        public static readonly PropertyInfo<SmartFloat> FeesAmtProperty = RegisterProperty<SmartFloat>(c => c.FeesAmt);
        public static readonly PropertyInfo<SmartFloat> VatRateProperty = RegisterProperty<SmartFloat>(c => c.VatRate);
        public static readonly PropertyInfo<SmartFloat> DiscountProperty = RegisterProperty<SmartFloat>(c => c.Discount);
        /// <summary>
        /// AnalP0 and AnalP1 are filled only as copies of Block and Floor; the database columns
        /// ANAL_P0 and ANAL_P1 are written from Block and Floor.
        /// </summary>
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
        public static readonly PropertyInfo<string> ExtDesc01Property = RegisterProperty<string>(c => c.ExtDesc01);
        public static readonly PropertyInfo<string> ExtDesc02Property = RegisterProperty<string>(c => c.ExtDesc02);
        public static readonly PropertyInfo<string> ExtDesc03Property = RegisterProperty<string>(c => c.ExtDesc03);
        public static readonly PropertyInfo<string> ExtDesc04Property = RegisterProperty<string>(c => c.ExtDesc04);
        public static readonly PropertyInfo<string> ExtDesc05Property = RegisterProperty<string>(c => c.ExtDesc05);
        public static readonly PropertyInfo<string> ExtDesc06Property = RegisterProperty<string>(c => c.ExtDesc06);
        public static readonly PropertyInfo<string> ExtDesc07Property = RegisterProperty<string>(c => c.ExtDesc07);
        public static readonly PropertyInfo<string> ExtDesc08Property = RegisterProperty<string>(c => c.ExtDesc08);
        public static readonly PropertyInfo<string> ExtDesc09Property = RegisterProperty<string>(c => c.ExtDesc09);
        public static readonly PropertyInfo<string> ExtDesc10Property = RegisterProperty<string>(c => c.ExtDesc10);
        /// <summary>
        /// Updated is the only property registered with an explicit default, an empty SmartDate.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        /// <summary>
        /// Updated, UpdatedBy and Locked have private setters and are loaded only from the database
        /// or during create.
        /// </summary>
        public static readonly PropertyInfo<string> LockedProperty = RegisterProperty<string>(c => c.Locked);

		 /// <summary>
		 /// Block is persisted in the ANAL_P0 column, not in a column of its own.
		 /// </summary>
		 [CellInfo("JALRATO.BO.RE.BLK", GroupName = "Short info", Tips="Block code, which this unit is belong to")]
		 public string Block
		 {
			 get { return GetProperty(BlockProperty); }
			 set { SetProperty(BlockProperty, value); }
		 }
		 /// <summary>
		 /// Floor is persisted in the ANAL_P1 column, not in a column of its own.
		 /// </summary>
		 [CellInfo("JALRATO.BO.RE.FLR", GroupName = "Short info", Tips="Floor code, which this unit is belong to")]
		 public string Floor
		 {
			 get { return GetProperty(FloorProperty); }
			 set { SetProperty(FloorProperty, value); }
		 }
		 /// <summary>
		 /// Dag has no column of its own; it occupies the last five characters of the STATUS
		 /// column.
		 /// </summary>
		 [CellInfo("DA", GroupName = "Short info")]
		 public string Dag
		 {
			 get { return GetProperty(DagProperty); }
			 set { SetProperty(DagProperty, value); }
		 }
		 /// <summary>
		 /// Key field, together with DTB. The private setter uses LoadProperty, so after creation
		 /// the id changes only inside this class (create, fetch, copy) and without raising change
		 /// notification.
		 /// </summary>
		 [Rule(Required = true)]
		 [DataObjectField(true, false)]
		 [CellInfo("JALRATO.BO.RE.PRO", GroupName = "Short info")]
		 public string PropertyId
		 {
			 get { return GetProperty(PropertyIdProperty); }
			 private set { LoadProperty(PropertyIdProperty, value); }
		 }
		 /// <summary>
		 /// Required rule: a freshly created object is not savable until a Caption is supplied,
		 /// because DataPortal_Create sets it empty and then checks rules.
		 /// </summary>
		 [Rule(Required = true)]
		 public string Caption
		 {
			 get { return GetProperty(CaptionProperty); }
			 set { SetProperty(CaptionProperty, value); }
		 }
		 [CellInfo("MARKET", GroupName = "Short info")]
		 public string Market
		 {
			 get { return GetProperty(MarketProperty); }
			 set { SetProperty(MarketProperty, value); }
		 }
		 [CellInfo("PRO_TYPE", GroupName = "Short info")]
		 public string PropType
		 {
			 get { return GetProperty(PropTypeProperty); }
			 set { SetProperty(PropTypeProperty, value); }
		 }
		 [CellInfo("NA", GroupName = "Short info")]
		 public string PropLocation
		 {
			 get { return GetProperty(PropLocationProperty); }
			 set { SetProperty(PropLocationProperty, value); }
		 }
		 /// <summary>
		 /// The getter converts the stored string through ToBoolean, and the setter stores "Y" for
		 /// true and "N" for false. Example: IsPromote = true stores "Y".
		 /// </summary>
		 public bool IsPromote
		 {
			 // Whatever flag text comes from the IS_PROMOTE column is kept as-is by the fetch, and
			 // its meaning is decided here.
			 get { return GetProperty(IsPromoteProperty).ToBoolean(); }
			 set { SetProperty(IsPromoteProperty, value ? "Y" : "N"); }
		 }
		 [CellInfo(Hidden = true)]
		 public string PriceType
		 {
			 get { return GetProperty(PriceTypeProperty); }
			 set { SetProperty(PriceTypeProperty, value); }
		 }
		 /// <summary>
		 /// Per the tip, the block's payment term applies when this is left empty; nothing in this
		 /// class applies that fallback.
		 /// </summary>
		 [CellInfo("PTD", Tips = "Default payment term, If not defined. the block payment-term will apply.")]
		 public string PaymentTerm
		 {
			 get { return GetProperty(PaymentTermProperty); }
			 set { SetProperty(PaymentTermProperty, value); }
		 }
		 /// <summary>
		 /// The getter and setter convert between text and the SmartFloat value, so callers can
		 /// assign "" or a numeric string.
		 /// </summary>
		 [CellInfo(GroupName = "Price")]
		 public string Price
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(PriceProperty); }
			 set { SetPropertyConvert<SmartFloat, string>(PriceProperty, value); }
		 }
		 [CellInfo(GroupName = "Price")]
		 public string Price1
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(Price1Property); }
			 set { SetPropertyConvert<SmartFloat, string>(Price1Property, value); }
		 }
		 [CellInfo(GroupName = "Price")]
		 public string Price2
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(Price2Property); }
			 set { SetPropertyConvert<SmartFloat, string>(Price2Property, value); }
		 }
		 [CellInfo(GroupName = "Price")]
		 public string Price3
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(Price3Property); }
			 set { SetPropertyConvert<SmartFloat, string>(Price3Property, value); }
		 }
		 [CellInfo(GroupName = "Price")]
		 public string Price4
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(Price4Property); }
			 set { SetPropertyConvert<SmartFloat, string>(Price4Property, value); }
		 }
		 [CellInfo("PRO_AGE", GroupName = "Short Info")]
		 public string Age
		 {
			 get { return GetProperty(AgeProperty); }
			 set { SetProperty(AgeProperty, value); }
		 }
		 [CellInfo("PRO_STATUS", GroupName = "Short Info")]
		 public string Status
		 {
			 // The getter trims the stored value after DNz, so padding left over from the packed
			 // STATUS column never reaches callers.
			 get { return GetProperty(StatusProperty).DNz().Trim(); }
			 set { SetProperty(StatusProperty, value); }
		 }
		 [CellInfo("Calendar", GroupName = "Proposal")]
		 public string AgRecvDate
		 {
			 // The getter returns the SmartDate text, and the setter parses text back into a
			 // SmartDate.
			 get { return GetProperty(AgRecvDateProperty).Text; }
			 set { SetPropertyConvert<SmartDate, string>(AgRecvDateProperty, value); }
		 }
		 [CellInfo("Calendar", GroupName = "Proposal")]
		 public string AgExprDate
		 {
			 get { return GetProperty(AgExprDateProperty).Text; }
			 set { SetPropertyConvert<SmartDate, string>(AgExprDateProperty, value); }
		 }
		 [CellInfo("SALE_METH", GroupName = "Short Info")]
		 public string SaleMethod
		 {
			 get { return GetProperty(SaleMethodProperty); }
			 set { SetProperty(SaleMethodProperty, value); }
		 }
		 [CellInfo("BRANCH", GroupName = "Short Info")]
		 public string Branch
		 {
			 get { return GetProperty(BranchProperty); }
			 set { SetProperty(BranchProperty, value); }
		 }
		 [CellInfo("JALRATO.BO.HR.EMP", GroupName = "Proposal", Tips = "Person incharge, who will deal contract terms with customer")]
		 public string Negotiator
		 {
			 get { return GetProperty(NegotiatorProperty); }
			 set { SetProperty(NegotiatorProperty, value); }
		 }
		 [CellInfo(ControlType = CtrlType.RichTextEditor, GroupName = "Short Info")]
		 public string Notes
		 {
			 get { return GetProperty(NotesProperty); }
			 set { SetProperty(NotesProperty, value); }
		 }
		 [CellInfo(GroupName = "Address")]
		 public string Street
		 {
			 get { return GetProperty(StreetProperty); }
			 set { SetProperty(StreetProperty, value); }
		 }
		 [CellInfo(GroupName = "Address")]
		 public string TownCity
		 {
			 get { return GetProperty(TownCityProperty); }
			 set { SetProperty(TownCityProperty, value); }
		 }
		 [CellInfo(GroupName = "Address")]
		 public string CountryState
		 {
			 get { return GetProperty(CountryStateProperty); }
			 set { SetProperty(CountryStateProperty, value); }
		 }
		 [CellInfo(GroupName = "Address")]
		 public string ZipPostcode
		 {
			 get { return GetProperty(ZipPostcodeProperty); }
			 set { SetProperty(ZipPostcodeProperty, value); }
		 }
		 [CellInfo(GroupName = "Address")]
		 public string LongLat
		 {
			 get { return GetProperty(LongLatProperty); }
			 set { SetProperty(LongLatProperty, value); }
		 }
		 [CellInfo(GroupName = "Legal", Tips = "Whor is the owner of this unit")]
		 public string Owner
		 {
			 get { return GetProperty(OwnerProperty); }
			 set { SetProperty(OwnerProperty, value); }
		 }
		 [CellInfo(GroupName = "Legal", Tips = "Owner's legal representative of this unit")]
		 public string OLegalRep
		 {
			 get { return GetProperty(OLegalRepProperty); }
			 set { SetProperty(OLegalRepProperty, value); }
		 }
		 [CellInfo(GroupName = "Legal", Tips = "The purchaser code of this unit")]
		 public string Purchaser
		 {
			 get { return GetProperty(PurchaserProperty); }
			 set { SetProperty(PurchaserProperty, value); }
		 }
		 [CellInfo(GroupName = "Legal", Tips = "Purchaser's legal representative of this unit")]
		 public string PLegalRep
		 {
			 get { return GetProperty(PLegalRepProperty); }
			 set { SetProperty(PLegalRepProperty, value); }
		 }
		 [CellInfo(GroupName = "Short Info")]
		 public string Descriptn
		 {
			 get { return GetProperty(DescriptnProperty); }
			 set { SetProperty(DescriptnProperty, value); }
		 }
		 [CellInfo(GroupName = "Short Info")]
		 public string ShortDesc
		 {
			 get { return GetProperty(ShortDescProperty); }
			 set { SetProperty(ShortDescProperty, value); }
		 }
		 /// <summary>
		 /// The regex accepts exactly four digits or a blank/whitespace-only value. Example: "1998"
		 /// passes, while "98" or "1998a" break the rule and make the object unsavable.
		 /// </summary>
		 [CellInfo("Year", GroupName = "Technical", Tips = "When this unit is built")]
		 [Rule(RegexRule = @"^[0-9]{4}$|^\s*$")]
		 public string Built
		 {
			 get { return GetProperty(BuiltProperty); }
			 set { SetProperty(BuiltProperty, value); }
		 }
		 [CellInfo(GroupName = "Technical")]
		 public string PlotArea
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(PlotAreaProperty); }
			 set { SetPropertyConvert<SmartFloat, string>(PlotAreaProperty, value); }
		 }
		 [CellInfo("UNIT_CODE", GroupName = "Technical")]
		 public string PlotAreaUnit
		 {
			 get { return GetProperty(PlotAreaUnitProperty); }
			 set { SetProperty(PlotAreaUnitProperty, value); }
		 }
		 [CellInfo(GroupName = "Technical")]
		 public string PlotAreaText
		 {
			 get { return GetProperty(PlotAreaTextProperty); }
			 set { SetProperty(PlotAreaTextProperty, value); }
		 }
		 [CellInfo(GroupName = "Technical", Tips = "Floor Area in number")]
		 public string FloorArea
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(FloorAreaProperty); }
			 set { SetPropertyConvert<SmartFloat, string>(FloorAreaProperty, value); }
		 }
		 [CellInfo("UNIT_CODE", GroupName = "Technical", Tips = "Example m2")]
		 public string FloorAreaUnit
		 {
			 get { return GetProperty(FloorAreaUnitProperty); }
			 set { SetProperty(FloorAreaUnitProperty, value); }
		 }
		 [CellInfo(GroupName = "Technical", Tips = "Floor Area in text")]
		 public string FloorAreaText
		 {
			 get { return GetProperty(FloorAreaTextProperty); }
			 set { SetProperty(FloorAreaTextProperty, value); }
		 }
		 [CellInfo(GroupName = "Technical", Tips = "How many floors this unit have")]
		 public int Floors
		 {
			 get { return GetProperty(FloorsProperty); }
			 set { SetProperty(FloorsProperty, value); }
		 }
		 [CellInfo(GroupName = "Technical")]
		 public int Bathrooms
		 {
			 get { return GetProperty(BathroomsProperty); }
			 set { SetProperty(BathroomsProperty, value); }
		 }
		 [CellInfo(GroupName = "Technical")]
		 public int Bedrooms
		 {
			 get { return GetProperty(BedroomsProperty); }
			 set { SetProperty(BedroomsProperty, value); }
		 }
		 [CellInfo(GroupName = "Technical")]
		 public int LivingArea
		 {
			 get { return GetProperty(LivingAreaProperty); }
			 set { SetProperty(LivingAreaProperty, value); }
		 }
		 [CellInfo(GroupName = "Technical")]
		 public int Garages
		 {
			 get { return GetProperty(GaragesProperty); }
			 set { SetProperty(GaragesProperty, value); }
		 }
		 [CellInfo("Calendar", GroupName = "Proposal")]
		 public string TargetClosingDate
		 {
			 get { return GetProperty(TargetClosingDateProperty).Text; }
			 set { SetPropertyConvert<SmartDate, string>(TargetClosingDateProperty, value); }
		 }
		 /// <summary>
		 /// Hidden from the UI. Create sets it to empty, and neither FetchObject nor
		 /// AddInsertParameters maps it to a column.
		 /// </summary>
		 [CellInfo(Hidden = true)]
		 public string ProjectionStartDate
		 {
			 get { return GetProperty(ProjectionStartDateProperty).Text; }
			 set { SetPropertyConvert<SmartDate, string>(ProjectionStartDateProperty, value); }
		 }
		 [CellInfo("EMP", GroupName = "Proposal")]
		 public string ClosedBy
		 {
			 get { return GetProperty(ClosedByProperty); }
			 set { SetProperty(ClosedByProperty, value); }
		 }
		 [CellInfo("CTR", GroupName = "Proposal")]
		 public string ContrNo
		 {
			 get { return GetProperty(ContrNoProperty); }
			 set { SetProperty(ContrNoProperty, value); }
		 }
		 [CellInfo("Calendar", GroupName = "Proposal")]
		 public string ContrDate
		 {
			 get { return GetProperty(ContrDateProperty).Text; }
			 set { SetPropertyConvert<SmartDate, string>(ContrDateProperty, value); }
		 }
		 [CellInfo(GroupName = "Price")]
		 public string SellingPrice
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(SellingPriceProperty); }
			 set { SetPropertyConvert<SmartFloat, string>(SellingPriceProperty, value); }
		 }
		 [CellInfo(GroupName = "Price", Tips = "Can be used for calculation the land usage fee")]
		 public string FeesAmt
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(FeesAmtProperty); }
			 set { SetPropertyConvert<SmartFloat, string>(FeesAmtProperty, value); }
		 }
		 [CellInfo(GroupName = "Price")]
		 public string VatRate
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(VatRateProperty); }
			 set { SetPropertyConvert<SmartFloat, string>(VatRateProperty, value); }
		 }
		 [CellInfo(GroupName = "Price")]
		 public string Discount
		 {
			 get { return GetPropertyConvert<SmartFloat, string>(DiscountProperty); }
			 set { SetPropertyConvert<SmartFloat, string>(DiscountProperty, value); }
		 }
		 /// <summary>
		 /// Read-only from outside. After a fetch it mirrors Block, and on save the ANAL_P0 column
		 /// is taken from Block, not from this property.
		 /// </summary>
		 [CellInfo(Tips = "Obsolete, use Block field instead", Hidden = true)]
		 public string AnalP0
		 {
			 get { return GetProperty(AnalP0Property); }
			 private set { LoadProperty(AnalP0Property, value); }
		 }
		 /// <summary>
		 /// Read-only from outside. After a fetch it mirrors Floor, and on save ANAL_P1 is taken
		 /// from Floor.
		 /// </summary>
		 [CellInfo(Tips = "Obsolete. The analysis P0 become hierarchy code (Block code)")]
		 public string AnalP1
		 {
			 get { return GetProperty(AnalP1Property); }
			 private set { LoadProperty(AnalP1Property, value); }
		 }
		 public string AnalP2
		 {
			 get { return GetProperty(AnalP2Property); }
			 set { SetProperty(AnalP2Property, value); }
		 }
		 public string AnalP3
		 {
			 get { return GetProperty(AnalP3Property); }
			 set { SetProperty(AnalP3Property, value); }
		 }
		 public string AnalP4
		 {
			 get { return GetProperty(AnalP4Property); }
			 set { SetProperty(AnalP4Property, value); }
		 }
		 public string AnalP5
		 {
			 get { return GetProperty(AnalP5Property); }
			 set { SetProperty(AnalP5Property, value); }
		 }
		 public string AnalP6
		 {
			 get { return GetProperty(AnalP6Property); }
			 set { SetProperty(AnalP6Property, value); }
		 }
		 public string AnalP7
		 {
			 get { return GetProperty(AnalP7Property); }
			 set { SetProperty(AnalP7Property, value); }
		 }
		 public string AnalP8
		 {
			 get { return GetProperty(AnalP8Property); }
			 set { SetProperty(AnalP8Property, value); }
		 }
		 public string AnalP9
		 {
			 get { return GetProperty(AnalP9Property); }
			 set { SetProperty(AnalP9Property, value); }
		 }
		 public string ExtDesc01
		 {
			 get { return GetProperty(ExtDesc01Property); }
			 set { SetProperty(ExtDesc01Property, value); }
		 }
		 public string ExtDesc02
		 {
			 get { return GetProperty(ExtDesc02Property); }
			 set { SetProperty(ExtDesc02Property, value); }
		 }
		 public string ExtDesc03
		 {
			 get { return GetProperty(ExtDesc03Property); }
			 set { SetProperty(ExtDesc03Property, value); }
		 }
		 public string ExtDesc04
		 {
			 get { return GetProperty(ExtDesc04Property); }
			 set { SetProperty(ExtDesc04Property, value); }
		 }
		 public string ExtDesc05
		 {
			 get { return GetProperty(ExtDesc05Property); }
			 set { SetProperty(ExtDesc05Property, value); }
		 }
		 public string ExtDesc06
		 {
			 get { return GetProperty(ExtDesc06Property); }
			 set { SetProperty(ExtDesc06Property, value); }
		 }
		 public string ExtDesc07
		 {
			 get { return GetProperty(ExtDesc07Property); }
			 set { SetProperty(ExtDesc07Property, value); }
		 }
		 public string ExtDesc08
		 {
			 get { return GetProperty(ExtDesc08Property); }
			 set { SetProperty(ExtDesc08Property, value); }
		 }
		 public string ExtDesc09
		 {
			 get { return GetProperty(ExtDesc09Property); }
			 set { SetProperty(ExtDesc09Property, value); }
		 }
		 public string ExtDesc10
		 {
			 get { return GetProperty(ExtDesc10Property); }
			 set { SetProperty(ExtDesc10Property, value); }
		 }
		 /// <summary>
		 /// Set only by loading. The saved UPDATED value is always today's date from
		 /// AddInsertParameters, never this property.
		 /// </summary>
		 public string Updated
		 {
			 get { return GetProperty(UpdatedProperty).Text; }
			 private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
		 }
		 /// <summary>
		 /// Set only by loading. The saved UPDATED_BY value is the current user code, not this
		 /// property.
		 /// </summary>
		 public string UpdatedBy
		 {
			 get { return GetProperty(UpdatedByProperty); }
			 private set { LoadProperty(UpdatedByProperty, value); }
		 }
		 public string Locked
		 {
			 get { return GetProperty(LockedProperty); }
			 private set { LoadProperty(LockedProperty, value); }
		 }

        /// <summary>
        /// Display text is the key with trailing spaces removed.
        /// </summary>
        public override string ToString()
        {
            return PropertyId.TrimEnd();
        }
        #endregion

		#region Factory Methods
		/// <summary>
		/// Checks for an existing key first and raises a business-rule stop if one is found, so the
		/// create path never runs for a duplicate id in the current master entity.
		/// </summary>
		public static async Task<PRO> NewPROAsync(string pPropertyId)
		{
			// ExistsAsync looks up the master entity code for PRO, while the create criteria use
			// GetDTB().
			if (await PRO.ExistsAsync(pPropertyId)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(PRO).ToString(),pPropertyId));
			// Runs DataPortal_Create, which blanks every field and checks rules; the object is
			// returned unsaved.
			return await DataPortal.CreateAsync<PRO>(new Criteria() { DB = GetDTB(), PropertyId = pPropertyId });
		}

		public static async Task<PRO> GetPROAsync(string pPropertyId)
		{
			// If no row matches, FetchObject loads nothing and the returned object keeps its
			// default values instead of throwing.
			return await DataPortal.FetchAsync<PRO>(new Criteria() { DB = GetDTB(), PropertyId = pPropertyId });
		}

		public static async Task<string> DeletePROAsync(string pPropertyId)
		{
            // Removes the property row and its room rows in one command (see DataPortal_Delete),
            // then echoes the id back to the caller.
            await DataPortal.DeleteAsync<PRO>(new Criteria() { DB = GetDTB(), PropertyId = pPropertyId });
			return pPropertyId;
		}
      
		public static async Task<bool> ExistsAsync(string pPropertyId)
		{
			// A null or empty id returns false without querying the database.
			if (string.IsNullOrEmpty(pPropertyId)) return false;
			// Counts matching rows for the master entity code of PRO; single quotes in the id are
			// doubled before the id is embedded in the SQL text. Example: O'Hara becomes O''Hara.
			return await Database.SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_REM_PROPERTY WHERE DTB='" + Ctx.EntityInfo.GetMasterEntityCode(typeof(PRO)) + "' AND PROPERTY_ID = '" + pPropertyId.Replace("'", "''") + "'", "") > 0;
		}
        /// <summary>
        /// Save flow: reject an unchanged object, reject one with broken rules, reject a new object
        /// whose key already exists, then commit edits and save through CSLA.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // Each check stops through ExceptionThower, so the later steps run only when all the
            // earlier conditions pass.
            if (!IsDirty) ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));
            // The existence check applies only to new objects; an existing object saves as an
            // update of its own row.
            if (IsNew)
            {
                if (await PRO.ExistsAsync(this.PropertyId)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
            }
            // ApplyEdit commits any open edit level before SaveAsync, which routes to
            // DataPortal_Insert or DataPortal_Update depending on IsNew.
            ApplyEdit();
            PRO retVal = await base.SaveAsync();
            // The cached PRO info list is cleared after each save, except in batch-saving mode,
            // where invalidation is left to the batch.
            if (!Ctx.IsBatchSavingMode) PROInfoList.InvalidateCache();
            return retVal;
        }

		/// <summary>
		/// Returns an unsaved copy under a new id, after refusing ids that already exist.
		/// </summary>
		public async Task<PRO> CopyBOAsync(string pPropertyId)
		{
            if (await PRO.ExistsAsync(pPropertyId)) ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().LanletecCommandDesc()));
			// Clone copies every field. DTB and PropertyId are then overwritten, and MarkNew makes
			// the next save an insert.
			PRO retVal = this.Clone();
            retVal.DTB = GetDTB();
			retVal.PropertyId = pPropertyId;
			retVal.MarkNew();
			// Rules are rechecked so the copy's broken-rule state reflects its new key before it
			// is handed back.
			retVal.BusinessRules.CheckRules();
			retVal.ApplyEdit();
			return retVal;
		}
    
		#endregion

		#region Constructor
		public PRO(){}
		#endregion

		#region Criteria
		[Serializable]
		private class Criteria: CRB<Criteria>
		{
			public Criteria(){}
			public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
			public string PropertyId
			{
				get { return ReadProperty(PropertyIdProperty); }
				set { LoadProperty(PropertyIdProperty, value); }
			}
			/// <summary>
			/// Returns the key as a case-insensitive name/value map, so "propertyid" and
			/// "PropertyId" look up the same entry.
			/// </summary>
			internal Dictionary<string, string> GetFilter()
			{
				return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
				{
					{ "PropertyId", this.PropertyId }
				};
			}
			public override string ToString()
			{
				return PropertyId.TrimEnd();
			}
		}
		#endregion

		#region Data Access - Create
        /// <summary>
        /// RunLocal keeps creation on the client side, so no database connection is opened; the
        /// object is only initialised in memory.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
			// BypassPropertyChecks lets the many assignments below skip per-property rule checks
			// and change notification; the rules are then checked once at the end.
			using (BypassPropertyChecks)
			{
				// Defaults are applied first, and the explicit assignments below then overwrite
				// every mapped field with empty or zero.
				SetDefaultValues();
        		// DTB must be set before any save, because AddInsertParameters passes it as @DTB.
        		DTB = criteria.DB;
				PropertyId = criteria.PropertyId;
				Block = string.Empty;
				Floor = string.Empty;
				Dag = string.Empty;
				Caption = string.Empty;
				Market = string.Empty;
				PropType = string.Empty;
				PropLocation = string.Empty;
				IsPromote = false;
				PriceType = string.Empty;
				PaymentTerm = string.Empty;
				Price = string.Empty;
				Price1 = string.Empty;
				Price2 = string.Empty;
				Price3 = string.Empty;
				Price4 = string.Empty;
				Age = string.Empty;
				Status = string.Empty;
				AgRecvDate = string.Empty;
				AgExprDate = string.Empty;
				SaleMethod = string.Empty;
				Branch = string.Empty;
				Negotiator = string.Empty;
				Notes = string.Empty;
				Street = string.Empty;
				TownCity = string.Empty;
				CountryState = string.Empty;
				ZipPostcode = string.Empty;
				LongLat = string.Empty;
				Owner = string.Empty;
				OLegalRep = string.Empty;
				Purchaser = string.Empty;
				PLegalRep = string.Empty;
				Descriptn = string.Empty;
				ShortDesc = string.Empty;
				Built = string.Empty;
				PlotArea = string.Empty;
				PlotAreaUnit = string.Empty;
				PlotAreaText = string.Empty;
				FloorArea = string.Empty;
				FloorAreaUnit = string.Empty;
				FloorAreaText = string.Empty;
				Floors = 0;
				Bathrooms = 0;
				Bedrooms = 0;
				LivingArea = 0;
				Garages = 0;
				TargetClosingDate = string.Empty;
				ProjectionStartDate = string.Empty;
				ClosedBy = string.Empty;
				ContrNo = string.Empty;
				ContrDate = string.Empty;
				SellingPrice = string.Empty;
				FeesAmt = string.Empty;
				VatRate = string.Empty;
				Discount = string.Empty;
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
				ExtDesc01 = string.Empty;
				ExtDesc02 = string.Empty;
				ExtDesc03 = string.Empty;
				ExtDesc04 = string.Empty;
				ExtDesc05 = string.Empty;
				ExtDesc06 = string.Empty;
				ExtDesc07 = string.Empty;
				ExtDesc08 = string.Empty;
				ExtDesc09 = string.Empty;
				ExtDesc10 = string.Empty;
				Updated = string.Empty;
				UpdatedBy = string.Empty;
				Locked = string.Empty;
			}
            // Running rules after the bypass block flags required fields that are still empty.
            // Example: Caption is empty here, so the new object starts out not savable.
            BusinessRules.CheckRules();
        }
        #endregion
        #region Data Access - Fetch
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;
            // The connection lives only for this fetch and is disposed when the using block ends.
            using (var cn = Database.ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }
        /// <summary>
        /// Shared by the server fetch and FetchFromLocalStorageAsync; it works against whatever
        /// connection it is given.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_REM_PROPERTY WHERE DTB=@DTB AND PROPERTY_ID = @PROPERTY_ID");
                cm.Parameters.AddWithValue("@DTB", DTB);
                cm.Parameters.AddWithValue("@PROPERTY_ID", criteria.PropertyId);
                // SafeDataReader is used for reading; the column reads in FetchObject rely on it.
                using (var dr = new Csla.Data.SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }
        }
        /// <summary>
        /// Loads only the first row; if there is none, the object's fields are left unchanged.
        /// </summary>
        private void FetchObject(Csla.Data.SafeDataReader dr)
        {
            if (dr.Read())
			{
				// Values go through LoadProperty, or through setters under the bypass, so loading
				// does not mark the object dirty or run rules property by property.
				using (BypassPropertyChecks)
				{
					LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
					LoadProperty(CaptionProperty, dr.GetString("CAPTION").TrimEnd());
					LoadProperty(MarketProperty, dr.GetString("MARKET").TrimEnd());
					LoadProperty(PropTypeProperty, dr.GetString("PROP_TYPE").TrimEnd());
					LoadProperty(PropLocationProperty, dr.GetString("PROP_LOCATION").TrimEnd());
					LoadProperty(IsPromoteProperty, dr.GetString("IS_PROMOTE").TrimEnd());
					LoadProperty(PriceTypeProperty, dr.GetString("PRICE_TYPE").TrimEnd());
					LoadPropertyConvert<SmartFloat, decimal>(PriceProperty, dr.GetDecimal("PRICE"));
					LoadPropertyConvert<SmartFloat, decimal>(Price1Property, dr.GetDecimal("PRICE1"));
					LoadPropertyConvert<SmartFloat, decimal>(Price2Property, dr.GetDecimal("PRICE2"));
					LoadPropertyConvert<SmartFloat, decimal>(Price3Property, dr.GetDecimal("PRICE3"));
					LoadPropertyConvert<SmartFloat, decimal>(Price4Property, dr.GetDecimal("PRICE4"));
					LoadProperty(AgeProperty, dr.GetString("AGE").TrimEnd());
					// STATUS packs two fields into 15 characters: the first 10 hold Status and the
					// next 5 hold Dag. PadRight(15) prevents Substring from throwing on short
					// values. Example: a stored "SOLD" pads to 15 characters, giving Status "SOLD"
					// and Dag "".
					var statusLine = dr.GetString("STATUS").PadRight(15);
					// These assignments go through the public setters, which is allowed inside the
					// bypass block.
					Status = statusLine.Substring(0, 10).Trim();
					Dag = statusLine.Substring(10, 5).Trim();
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
					LoadProperty(ClosedByProperty, dr.GetString("CLOSED_BY").TrimEnd());
					LoadProperty(ContrNoProperty, dr.GetString("CONTR_NO").TrimEnd());
					LoadPropertyConvert<SmartDate, int>(ContrDateProperty, dr.GetInt32("CONTR_DATE"));
					LoadPropertyConvert<SmartFloat, decimal>(SellingPriceProperty, dr.GetDecimal("SELLING_PRICE"));
					LoadPropertyConvert<SmartFloat, decimal>(FeesAmtProperty, dr.GetDecimal("FEES_AMT"));
					LoadPropertyConvert<SmartFloat, decimal>(VatRateProperty, dr.GetDecimal("VAT_RATE"));
					LoadPropertyConvert<SmartFloat, decimal>(DiscountProperty, dr.GetDecimal("DISCOUNT"));
					// Block is read from ANAL_P0 and then mirrored into AnalP0, so both properties
					// hold the same value after a fetch.
					LoadProperty(BlockProperty, dr.GetString("ANAL_P0").TrimEnd());
					AnalP0 = Block;
					// Floor is read from ANAL_P1 and then mirrored into AnalP1.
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
					// UPDATED is stored as an integer date and converted to SmartDate on load.
					LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
					LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
					LoadProperty(LockedProperty, dr.GetString("LOCKED").TrimEnd());
				}
            }
		}
		#endregion

		#region Data Access - Insert
        /// <summary>
        /// A new object is saved through the same stored procedure as an update; ExecuteInsert is
        /// shared with the local-storage copy.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = Database.ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

		/// <summary>
		/// Builds and runs the stored procedure call on the supplied connection, which may be the
		/// main database or the SQLite local store.
		/// </summary>
		private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_PRO_InsertUpdate");
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Builds the full parameter list for pbs_PRO_InsertUpdate; DataPortal_Update reuses it
        /// unchanged, so any column added here applies to both insert and update.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@DTB", DTB);
            cm.Parameters.AddWithValue("@SITE", Site);
			// ReadProperty returns the raw field values without authorization checks.
			cm.Parameters.AddWithValue("@PROPERTY_ID", ReadProperty(PropertyIdProperty));
			cm.Parameters.AddWithValue("@CAPTION", ReadProperty(CaptionProperty));
			cm.Parameters.AddWithValue("@MARKET", ReadProperty(MarketProperty));
			cm.Parameters.AddWithValue("@PROP_TYPE", ReadProperty(PropTypeProperty));
			cm.Parameters.AddWithValue("@PROP_LOCATION", ReadProperty(PropLocationProperty));
			cm.Parameters.AddWithValue("@IS_PROMOTE", ReadProperty<string>(IsPromoteProperty));
			cm.Parameters.AddWithValue("@PRICE_TYPE", ReadProperty<string>(PriceTypeProperty));
			// SmartFloat values are sent as decimal, which matches the GetDecimal reads in
			// FetchObject.
			cm.Parameters.AddWithValue("@PRICE", ReadPropertyConvert<SmartFloat, decimal>(PriceProperty));
			cm.Parameters.AddWithValue("@PRICE1", ReadPropertyConvert<SmartFloat, decimal>(Price1Property));
			cm.Parameters.AddWithValue("@PRICE2", ReadPropertyConvert<SmartFloat, decimal>(Price2Property));
			cm.Parameters.AddWithValue("@PRICE3", ReadPropertyConvert<SmartFloat, decimal>(Price3Property));
			cm.Parameters.AddWithValue("@PRICE4", ReadPropertyConvert<SmartFloat, decimal>(Price4Property));
			cm.Parameters.AddWithValue("@AGE", ReadProperty(AgeProperty));
			// Repacks Status and Dag into the STATUS layout that FetchObject splits. Example:
			// Status "SOLD" and Dag "A1" give "SOLD" padded to 10 characters, followed by "A1"
			// padded to 5, for 15 characters in all.
			var statusLine = this.Status.PadRight(10) + this.Dag.PadRight(5);
			cm.Parameters.AddWithValue("@STATUS", statusLine);
			cm.Parameters.AddWithValue("@AG_RECV_DATE", ReadPropertyConvert<SmartDate, int>(AgRecvDateProperty));
			cm.Parameters.AddWithValue("@AG_EXPR_DATE", ReadPropertyConvert<SmartDate, int>(AgExprDateProperty));
			cm.Parameters.AddWithValue("@SALE_METHOD", ReadProperty(SaleMethodProperty));
			cm.Parameters.AddWithValue("@BRANCH", ReadProperty(BranchProperty));
			cm.Parameters.AddWithValue("@NEGOTIATOR", ReadProperty(NegotiatorProperty));
			cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
			cm.Parameters.AddWithValue("@STREET", ReadProperty(StreetProperty));
			cm.Parameters.AddWithValue("@TOWN_CITY", ReadProperty(TownCityProperty));
			cm.Parameters.AddWithValue("@COUNTRY_STATE", ReadProperty(CountryStateProperty));
			cm.Parameters.AddWithValue("@ZIP_POSTCODE", ReadProperty(ZipPostcodeProperty));
			cm.Parameters.AddWithValue("@LONG_LAT", ReadProperty(LongLatProperty));
			cm.Parameters.AddWithValue("@OWNER", ReadProperty(OwnerProperty));
			cm.Parameters.AddWithValue("@O_LEGAL_REP", ReadProperty(OLegalRepProperty));
			cm.Parameters.AddWithValue("@PURCHASER", ReadProperty(PurchaserProperty));
			cm.Parameters.AddWithValue("@P_LEGAL_REP", ReadProperty(PLegalRepProperty));
			cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
			cm.Parameters.AddWithValue("@SHORT_DESC", ReadProperty(ShortDescProperty));
			cm.Parameters.AddWithValue("@BUILT", ReadProperty(BuiltProperty));
			cm.Parameters.AddWithValue("@PLOT_AREA", ReadPropertyConvert<SmartFloat, decimal>(PlotAreaProperty));
			cm.Parameters.AddWithValue("@PLOT_AREA_UNIT", ReadProperty(PlotAreaUnitProperty));
			cm.Parameters.AddWithValue("@PLOT_AREA_TEXT", ReadProperty(PlotAreaTextProperty));
			cm.Parameters.AddWithValue("@FLOOR_AREA", ReadPropertyConvert<SmartFloat, decimal>(FloorAreaProperty));
			cm.Parameters.AddWithValue("@FLOOR_AREA_UNIT", ReadProperty(FloorAreaUnitProperty));
			cm.Parameters.AddWithValue("@FLOOR_AREA_TEXT", ReadProperty(FloorAreaTextProperty));
			cm.Parameters.AddWithValue("@FLOORS", ReadProperty(FloorsProperty));
			cm.Parameters.AddWithValue("@BATHROOMS", ReadProperty(BathroomsProperty));
			cm.Parameters.AddWithValue("@BEDROOMS", ReadProperty(BedroomsProperty));
			cm.Parameters.AddWithValue("@LIVING_AREA", ReadProperty(LivingAreaProperty));
			cm.Parameters.AddWithValue("@GARAGES", ReadProperty(GaragesProperty));
			cm.Parameters.AddWithValue("@TARGET_CLOSING_DATE", ReadPropertyConvert<SmartDate, int>(TargetClosingDateProperty));
			cm.Parameters.AddWithValue("@CLOSED_BY", ReadProperty(ClosedByProperty));
			cm.Parameters.AddWithValue("@CONTR_NO", ReadProperty(ContrNoProperty));
			cm.Parameters.AddWithValue("@CONTR_DATE", ReadPropertyConvert<SmartDate, int>(ContrDateProperty));
			cm.Parameters.AddWithValue("@SELLING_PRICE", ReadPropertyConvert<SmartFloat, decimal>(SellingPriceProperty));
			cm.Parameters.AddWithValue("@FEES_AMT", ReadPropertyConvert<SmartFloat, decimal>(FeesAmtProperty));
			cm.Parameters.AddWithValue("@VAT_RATE", ReadPropertyConvert<SmartFloat, decimal>(VatRateProperty));
			cm.Parameters.AddWithValue("@DISCOUNT", ReadPropertyConvert<SmartFloat, decimal>(DiscountProperty));
			// The ANAL_P0 and ANAL_P1 columns are filled from Block and Floor, so changes made to
			// those two properties are what gets persisted.
			cm.Parameters.AddWithValue("@ANAL_P0", ReadProperty(BlockProperty));
			cm.Parameters.AddWithValue("@ANAL_P1", ReadProperty(FloorProperty));
			cm.Parameters.AddWithValue("@ANAL_P2", ReadProperty(AnalP2Property));
			cm.Parameters.AddWithValue("@ANAL_P3", ReadProperty(AnalP3Property));
			cm.Parameters.AddWithValue("@ANAL_P4", ReadProperty(AnalP4Property));
			cm.Parameters.AddWithValue("@ANAL_P5", ReadProperty(AnalP5Property));
			cm.Parameters.AddWithValue("@ANAL_P6", ReadProperty(AnalP6Property));
			cm.Parameters.AddWithValue("@ANAL_P7", ReadProperty(AnalP7Property));
			cm.Parameters.AddWithValue("@ANAL_P8", ReadProperty(AnalP8Property));
			cm.Parameters.AddWithValue("@ANAL_P9", ReadProperty(AnalP9Property));
			cm.Parameters.AddWithValue("@EXT_DESC01", ReadProperty(ExtDesc01Property));
			cm.Parameters.AddWithValue("@EXT_DESC02", ReadProperty(ExtDesc02Property));
			cm.Parameters.AddWithValue("@EXT_DESC03", ReadProperty(ExtDesc03Property));
			cm.Parameters.AddWithValue("@EXT_DESC04", ReadProperty(ExtDesc04Property));
			cm.Parameters.AddWithValue("@EXT_DESC05", ReadProperty(ExtDesc05Property));
			cm.Parameters.AddWithValue("@EXT_DESC06", ReadProperty(ExtDesc06Property));
			cm.Parameters.AddWithValue("@EXT_DESC07", ReadProperty(ExtDesc07Property));
			cm.Parameters.AddWithValue("@EXT_DESC08", ReadProperty(ExtDesc08Property));
			cm.Parameters.AddWithValue("@EXT_DESC09", ReadProperty(ExtDesc09Property));
			cm.Parameters.AddWithValue("@EXT_DESC10", ReadProperty(ExtDesc10Property));
			// Stamped on every save with today's date converted by ToSunDate, so the UPDATED
			// column reflects the last save regardless of the loaded Updated value.
			cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
			// The saving user's code is recorded, not the loaded UpdatedBy value.
			cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
			cm.Parameters.AddWithValue("@LOCKED", ReadProperty(LockedProperty));
            // IMG is always sent as null, with a null representation chosen per provider: DBNull
            // for SQLite commands and SqlBinary.Null for any other command. This object holds no
            // image data.
            if (cm is Microsoft.Data.Sqlite.SqliteCommand)
	      	{
                (cm as Microsoft.Data.Sqlite.SqliteCommand).Parameters.AddWithValue("@IMG", DBNull.Value);
            }
            else
            {
				cm.Parameters.AddWithValue("@IMG", System.Data.SqlTypes.SqlBinary.Null);
            }
        }
        #endregion

		#region Data Access - Update
        /// <summary>
        /// Update uses the same procedure and parameters as insert, with no changed-field tracking:
        /// every mapped column is sent.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cn = Database.ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_PRO_InsertUpdate");
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

		#region Data Access - DeleteSelf
		/// <summary>
		/// Deletes the property row and its rows in pbs_REM_PROPERTY_ROOMS in a single batched
		/// command, with both statements bound to the same two parameters.
		/// </summary>
		private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = Database.ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    // The statements are separated by a semicolon so that one ExecuteNonQuery runs
                    // both of them.
                    cm.CommandText = "DELETE FROM pbs_REM_PROPERTY WHERE DTB=@DTB AND PROPERTY_ID = @PROPERTY_ID; " + Environment.NewLine;
                    cm.CommandText += "DELETE FROM pbs_REM_PROPERTY_ROOMS WHERE DTB=@DTB AND PROPERTY_ID= @PROPERTY_ID";
                    cm.Parameters.AddWithValue("@DTB", criteria.DB);
                    cm.Parameters.AddWithValue("@PROPERTY_ID", criteria.PropertyId);
                    cm.ExecuteNonQuery();
            	}
            }
        }
        #endregion

        /// <summary>
        /// Builds the "Maps" script task, shown as a top button, that calls GoogleMaps
        /// asynchronously by name; the name must match the method below.
        /// </summary>
        UITasks GoogleMaps_Imp() 
        {
            var retval = new UITasks(this)
            { 
                CaptionKey = "Maps",
                ButtonLocation = ScriptButtonLocation.Top
            };
            retval.AddCallMethod(MethodType.Asynchronous,"GoogleMaps");
            return retval;
        }

        /// <summary>
        /// Starts the URL service with the built map query and does not wait for it or observe its
        /// result.
        /// </summary>
        void GoogleMaps() 
        {
            Services.UI.RunURLService.RunAsync(new CmdArg(MyGoogleMapUrl())).TaskFireAndForget();
        }

        /// <summary>
        /// Prefers LongLat when it is set; otherwise it joins the non-empty address parts,
        /// replacing spaces with '+' and ending each part with ",+". Example: Street "1 Main St"
        /// and TownCity "Springfield" give q=1+Main+St,+Springfield,+.
        /// </summary>
        string MyGoogleMapUrl()
        {
            string retVal = "http://maps.google.com/maps?q=";
            if (!string.IsNullOrEmpty(this.LongLat))
            {
                retVal += this.LongLat.Trim();
            }
            else
            {
                var u = new StringBuilder();
                u.Append(retVal);
                if (!string.IsNullOrEmpty(this.Street)) u.Append(this.Street.Replace(" ", "+") + ",+");
                if (!string.IsNullOrEmpty(this.TownCity)) u.Append(this.TownCity.Replace(" ", "+") + ",+");
                if (!string.IsNullOrEmpty(this.CountryState)) u.Append(this.CountryState.Replace(" ", "+") + ",+");
                // ZipPostcode is appended without replacing its spaces, unlike the other address
                // parts.
                if (!string.IsNullOrEmpty(this.ZipPostcode)) u.Append(this.ZipPostcode + ",+");
                retVal = u.ToString();
            }
            return retVal;
        }

        #region ISupportScripts
        /// <summary>
        /// Exposes the map task under the key "GoogleMap", looked up case-insensitively.
        /// </summary>
        Dictionary<string, UITasks> ISupportScripts.GetScriptDictionary()
        {
            return new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase) 
            {
                {"GoogleMap", this.GoogleMaps_Imp()}
            };
        }
        #endregion

        /// <summary>
        /// The caption depends on a setting. When it is empty, Caption is returned; when it starts
        /// with "=", it is evaluated as a formula against this object; otherwise it is treated as a
        /// property path read through DataMapper.
        /// </summary>
        public string GetUnitCaption() 
        {
            var settingPropery = Report.Tags.GetProperty_Imp.GetSettingProperty("JALRATO.BO.RE.Settings.HandoverUnitCaption");
            if (string.IsNullOrEmpty(settingPropery)) return this.Caption;
            if (settingPropery.StartsWith("="))
            {
                // The formula text, including its leading "=", is passed unchanged to
                // FormulaService, and the result is passed through DNz.
                return Services.FormulaService.Evaluate(settingPropery, this).DNz();
            }
            return JALRATO.Helper.DataMapper.GetPropertyValue(this, settingPropery, settingPropery).DNz();
        }

        #region ISupportLocalStorage
        Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            using (var cn = Database.SqliteProvider.GetConnection())
            {
                this.ExecuteInsert(cn);
            }
            return Task.CompletedTask;
        }

        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            // Uses the current business entity code rather than the master entity code used by
            // ExistsAsync.
            var criteria = new Criteria() { DB = Ctx.EntityInfo.CurrentBECode, PropertyId = pObjectId };
            // Create supplies a blank, rule-checked object first; ExecuteFetch then overwrites its
            // fields from the SQLite row. If no row matches, the blank object is returned.
            var retval = DataPortal.Create<PRO>(criteria);
            // DTB is set again because ExecuteFetch binds @DTB from the object rather than from
            // the criteria.
            retval.DTB = Ctx.EntityInfo.CurrentBECode;
            using (var cn = Database.SqliteProvider.GetConnection())
            {
                retval.ExecuteFetch(cn, criteria);
            }
            return Task.FromResult<ISupportLocalStorage>(retval);
        }

        /// <summary>
        /// Deletes the property and its room rows from the SQLite store as two separate statements
        /// that reuse the same command and parameters, so the second statement runs only if the
        /// first does not throw.
        /// </summary>
        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            var criteria = new Criteria() { DB = Ctx.EntityInfo.CurrentBECode, PropertyId = pObjectId };
            using (var cn = JALRATO.Database.SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText  = "DELETE FROM pbs_REM_PROPERTY WHERE DTB=@DTB AND PROPERTY_ID = @PROPERTY_ID " + Environment.NewLine;
                    cm.Parameters.AddWithValue("@DTB", criteria.DB);
                    cm.Parameters.AddWithValue("@PROPERTY_ID", criteria.PropertyId);
                    cm.ExecuteNonQuery();
				    cm.CommandText = "DELETE FROM pbs_REM_PROPERTY_ROOMS WHERE DTB=@DTB AND PROPERTY_ID= @PROPERTY_ID";
				    cm.ExecuteNonQuery();
                }
            }
            return Task.CompletedTask;
        }
        #endregion
    }
}
