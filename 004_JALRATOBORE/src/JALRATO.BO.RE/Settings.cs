/*
 * Keeps one real-estate settings record per business entity as an editable CSLA object, stored as
 * a single row whose PSM_DATA column holds compressed XML. FetchSettings either reads through the
 * REST API or runs DataPortal_Fetch, which loads the row keyed by "RE_Settings" in table "PRT" for
 * the current BE code and unpacks every property and the child LogScripts list from that XML.
 * AddInsertParameters builds the same XML in reverse and serves both insert and update, so a save
 * always rewrites the whole row. SaveBOAsync commits edits, saves through the API or the data
 * portal, and then clears the static cache that GetSettings fills on first use. The nested
 * LogScript class holds commands tied to handover events, with numeric codes assigned as rows are
 * added, and the helpers at the end supply fallbacks for the corrective work-order type and the
 * handover date filter.
 */
using Csla;
using Csla.Core;
using JALRATO.API;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using JALRATO.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// BO:         JALRATO.BO.RE.Settings
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "Real Estate Settings")]
    [DB(TableName = "pbs_RFMSC/PRT")]
    public class Settings : BusinessBase<Settings>, ISingleton,IEditable,ISupportScripts, ISupportLocalStorage
    {
        #region Constants declaration

        public const string STR_Settings = "RE_Settings"; // refer to ToString() in criteria object
        /// <summary>
        /// Command name passed to RESTDataPortal for both the API fetch and the API save of this
        /// object.
        /// </summary>
        public const string APICommand = "pbs_bo_re_settings";
        public const string PBS_TB = "PRT";

        #endregion

        #region Registration of proprerties

        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        /// <summary>
        /// Gets or sets the DTB value.
        /// </summary>
        private string DTB// It is initialized with empty string instead of null.
        {
            get
            {
                return ReadProperty(DTBProperty);
            }

            set
            {
                LoadProperty(DTBProperty, value);
            }
        }

        /// <summary>
        /// Backed by a string rather than a bool, so the value kept and written to XML is
        /// SPConstants.YES or SPConstants.NO and the public property converts both ways.
        /// </summary>
        public static readonly PropertyInfo<string> AllowNegativeUsageMeterProperty = RegisterProperty<string>(c => c.AllowNegativeUsageMeter);
        /// <summary>
        /// Meter reading allow negative usage number. (it is mostly used for correction an errorneous last reading)
        /// </summary>
        [CellInfo(ControlType = CtrlType.TrueFalse, GroupName = "Behaviour", Tips = "Meter reading allow negative usage number. (it is mostly used for correction an errorneous last reading")]
        public bool AllowNegativeUsageMeter
        {
            // The setter only ever stores YES or NO, and the getter turns the stored text back
            // into a bool with ToBoolean.
            get { return GetProperty(AllowNegativeUsageMeterProperty).ToBoolean(); }
            set { SetProperty(AllowNegativeUsageMeterProperty, value ? SPConstants.YES : SPConstants.NO); }
        }

        /// <summary>
        /// The five aging bands are plain strings with no numeric check in this class. The defaults
        /// named in the tips are not applied here: DataPortal_Create sets every band to an empty
        /// string.
        /// </summary>
        public static readonly PropertyInfo<string> AgingBand01Property = RegisterProperty<string>(c => c.AgingBand01);
        /// <summary>
        /// Band 1 of the aging analysis (default = 30 days)
        /// </summary>
        [CellInfo(GroupName = "Aging", Tips = "Band 1 of the aging analysis (default = 30 days)")]
        public string AgingBand01
        {
            get { return GetProperty(AgingBand01Property); }
            set { SetProperty(AgingBand01Property, value); }
        }

        public static readonly PropertyInfo<string> AgingBand02Property = RegisterProperty<string>(c => c.AgingBand02);
        /// <summary>
        /// Band 2 of the aging analysis (default = 60 days)
        /// </summary>
        [CellInfo(GroupName = "Aging", Tips = "Band 2 of the aging analysis (default = 60 days)")]
        public string AgingBand02
        {
            get { return GetProperty(AgingBand02Property); }
            set { SetProperty(AgingBand02Property, value); }
        }

        public static readonly PropertyInfo<string> AgingBand03Property = RegisterProperty<string>(c => c.AgingBand03);
        /// <summary>
        /// Band 3 of the aging analysis (default = 90 days)
        /// </summary>
        [CellInfo(GroupName = "Aging", Tips = "Band 3 of the aging analysis (default = 90 days)")]
        public string AgingBand03
        {
            get { return GetProperty(AgingBand03Property); }
            set { SetProperty(AgingBand03Property, value); }
        }

        public static readonly PropertyInfo<string> AgingBand04Property = RegisterProperty<string>(c => c.AgingBand04);
        /// <summary>
        /// Band 4 of the aging analysis (default = 120 days)
        /// </summary>
        [CellInfo(GroupName = "Aging", Tips = "Band 4 of the aging analysis (default = 120 days)")]
        public string AgingBand04
        {
            get { return GetProperty(AgingBand04Property); }
            set { SetProperty(AgingBand04Property, value); }
        }

        public static readonly PropertyInfo<string> AgingBand05Property = RegisterProperty<string>(c => c.AgingBand05);
        /// <summary>
        /// Band 5 of the aging analysis (default = 150 days)
        /// </summary>
        [CellInfo(GroupName = "Aging", Tips = "Band 5 of the aging analysis (default = 150 days)")]
        public string AgingBand05
        {
            get { return GetProperty(AgingBand05Property); }
            set { SetProperty(AgingBand05Property, value); }
        }

        /// <summary>
        /// The five forecast bands follow the same rules as the aging bands: free text, stored
        /// trimmed, and created empty rather than with the day counts in the tips.
        /// </summary>
        public static readonly PropertyInfo<string> ForecastBand01Property = RegisterProperty<string>(c => c.ForecastBand01);
        /// <summary>
        /// Band 1 of the forecast (default = 30 days)
        /// </summary>
        [CellInfo(GroupName = "Forecast", Tips = "Band 1 of the forecast (default = 30 days)")]
        public string ForecastBand01
        {
            get { return GetProperty(ForecastBand01Property); }
            set { SetProperty(ForecastBand01Property, value); }
        }

        public static readonly PropertyInfo<string> ForecastBand02Property = RegisterProperty<string>(c => c.ForecastBand02);
        /// <summary>
        /// Band 2 of the forecast (default = 60 days)
        /// </summary>
        [CellInfo(GroupName = "Forecast", Tips = "Band 2 of the forecast (default = 60 days)")]
        public string ForecastBand02
        {
            get { return GetProperty(ForecastBand02Property); }
            set { SetProperty(ForecastBand02Property, value); }
        }

        public static readonly PropertyInfo<string> ForecastBand03Property = RegisterProperty<string>(c => c.ForecastBand03);
        /// <summary>
        /// Band 3 of the forecast (default = 90 days)
        /// </summary>
        [CellInfo(GroupName = "Forecast", Tips = "Band 3 of the forecast (default = 90 days)")]
        public string ForecastBand03
        {
            get { return GetProperty(ForecastBand03Property); }
            set { SetProperty(ForecastBand03Property, value); }
        }

        public static readonly PropertyInfo<string> ForecastBand04Property = RegisterProperty<string>(c => c.ForecastBand04);
        /// <summary>
        /// Band 4 of the forecast (default = 120 days)
        /// </summary>
        [CellInfo(GroupName = "Forecast", Tips = "Band 4 of the forecast (default = 120 days)")]
        public string ForecastBand04
        {
            get { return GetProperty(ForecastBand04Property); }
            set { SetProperty(ForecastBand04Property, value); }
        }

        public static readonly PropertyInfo<string> ForecastBand05Property = RegisterProperty<string>(c => c.ForecastBand05);
        /// <summary>
        /// Band 5 of the forecast (default = 150 days)
        /// </summary>
        [CellInfo(GroupName = "Forecast", Tips = "Band 5 of the forecast (default = 150 days)")]
        public string ForecastBand05
        {
            get { return GetProperty(ForecastBand05Property); }
            set { SetProperty(ForecastBand05Property, value); }
        }

        /// <summary>
        /// Each billing criterion from here down to Fee03 is a plain string edited through the
        /// dictionary editor named in CellInfo; it is saved trimmed into the XML and read back
        /// trimmed.
        /// </summary>
        public static readonly PropertyInfo<string> ElectricityProperty = RegisterProperty<string>(c => c.Electricity);
        /// <summary>
        /// Electricity Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "Electricity Bill Criteria")]
        public string Electricity
        {
            get { return GetProperty(ElectricityProperty); }
            set { SetProperty(ElectricityProperty, value); }
        }

        public static readonly PropertyInfo<string> WaterProperty = RegisterProperty<string>(c => c.Water);
        /// <summary>
        /// Water Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "Water Bill Criteria")]
        public string Water
        {
            get { return GetProperty(WaterProperty); }
            set { SetProperty(WaterProperty, value); }
        }

        public static readonly PropertyInfo<string> GazProperty = RegisterProperty<string>(c => c.Gaz);
        /// <summary>
        /// Gaz Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "Gaz Bill Criteria")]
        public string Gaz
        {
            get { return GetProperty(GazProperty); }
            set { SetProperty(GazProperty, value); }
        }

        public static readonly PropertyInfo<string> CarProperty = RegisterProperty<string>(c => c.Car);
        /// <summary>
        /// Car Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "Car Bill Criteria")]
        public string Car
        {
            get { return GetProperty(CarProperty); }
            set { SetProperty(CarProperty, value); }
        }

        public static readonly PropertyInfo<string> BikeProperty = RegisterProperty<string>(c => c.Bike);
        /// <summary>
        /// Bike Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "Bike Bill Criteria")]
        public string Bike
        {
            get { return GetProperty(BikeProperty); }
            set { SetProperty(BikeProperty, value); }
        }

        public static readonly PropertyInfo<string> ManagementFeeProperty = RegisterProperty<string>(c => c.ManagementFee);
        /// <summary>
        /// ManagementFee Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "ManagementFee Bill Criteria")]
        public string ManagementFee
        {
            get { return GetProperty(ManagementFeeProperty); }
            set { SetProperty(ManagementFeeProperty, value); }
        }

        public static readonly PropertyInfo<string> RentalFeeProperty = RegisterProperty<string>(c => c.RentalFee);
        /// <summary>
        /// RentalFee Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "RentalFee Bill Criteria")]
        public string RentalFee
        {
            get { return GetProperty(RentalFeeProperty); }
            set { SetProperty(RentalFeeProperty, value); }
        }

        public static readonly PropertyInfo<string> MotorBikeProperty = RegisterProperty<string>(c => c.MotorBike);
        /// <summary>
        /// MotorBike Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "MotorBike Bill Criteria")]
        public string MotorBike
        {
            get { return GetProperty(MotorBikeProperty); }
            set { SetProperty(MotorBikeProperty, value); }
        }

        public static readonly PropertyInfo<string> ChillerProperty = RegisterProperty<string>(c => c.Chiller);
        /// <summary>
        /// Chiller Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "Chiller Bill Criteria")]
        public string Chiller
        {
            get { return GetProperty(ChillerProperty); }
            set { SetProperty(ChillerProperty, value); }
        }

        public static readonly PropertyInfo<string> Fee01Property = RegisterProperty<string>(c => c.Fee01);
        /// <summary>
        /// Fee01 Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "Fee01 Bill Criteria")]
        public string Fee01
        {
            get { return GetProperty(Fee01Property); }
            set { SetProperty(Fee01Property, value); }
        }

        public static readonly PropertyInfo<string> Fee02Property = RegisterProperty<string>(c => c.Fee02);
        /// <summary>
        /// Fee02 Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "Fee02 Bill Criteria")]
        public string Fee02
        {
            get { return GetProperty(Fee02Property); }
            set { SetProperty(Fee02Property, value); }
        }

        public static readonly PropertyInfo<string> Fee03Property = RegisterProperty<string>(c => c.Fee03);
        /// <summary>
        /// Fee03 Bill Criteria
        /// </summary>
        [CellInfo("DictionaryEditor?id=pbs.BO.RE.BILL", GroupName = "Billing", Tips = "Fee03 Bill Criteria")]
        public string Fee03
        {
            get { return GetProperty(Fee03Property); }
            set { SetProperty(Fee03Property, value); }
        }

        /// <summary>
        /// The four notice settings are kept as text only; nothing in this class checks that the
        /// template codes or the mail service exist.
        /// </summary>
        public static readonly PropertyInfo<string> NoticeBodyTemplateProperty = RegisterProperty<string>(c => c.NoticeBodyTemplate);
        /// <summary>
        /// Enter the template code (snap) for the mail body of the notice
        /// </summary>
        [CellInfo(GroupName = "Billing", Tips = "Enter the template code (snap) for the mail body of the notice")]
        public string NoticeBodyTemplate
        {
            get { return GetProperty(NoticeBodyTemplateProperty); }
            set { SetProperty(NoticeBodyTemplateProperty, value); }
        }

        public static readonly PropertyInfo<string> NoticeAttachementTemplateProperty = RegisterProperty<string>(c => c.NoticeAttachementTemplate);
        /// <summary>
        /// Enter the template code (excel) for the attachement of the notice
        /// </summary>
        [CellInfo("RD", GroupName = "Billing", Tips = "Enter the template code (excel) for the attachement of the notice")]
        public string NoticeAttachementTemplate
        {
            get { return GetProperty(NoticeAttachementTemplateProperty); }
            set { SetProperty(NoticeAttachementTemplateProperty, value); }
        }

        /// <summary>
        /// The combo offers X and P, but DataPortal_Create sets this to an empty string, so a new
        /// record holds neither value until a user picks one.
        /// </summary>
        public static readonly PropertyInfo<string> NoticeAttachementTypeProperty = RegisterProperty<string>(c => c.NoticeAttachementType);

        /// <summary>
        ///  Select the file type (P-Pdf or X-Excel) for the attachement of the notice
        /// </summary>
        [JALRATO.CORE.Annotation.CellInfo(ControlType = CtrlType.ComboBox, GroupName = "Billing", Tips = "Select the file type (P-Pdf or X-Excel) for the attachement of the notice", InputOptions = "X=Excel file (default)&P=Pdf file")]
        public string NoticeAttachementType
        {
            get { return GetProperty(NoticeAttachementTypeProperty); }
            set { SetProperty(NoticeAttachementTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> NoticeMailServiceProperty = RegisterProperty<string>(c => c.NoticeMailService);
        /// <summary>
        /// Select the mail service for sending notice to payer
        /// </summary>
        [JALRATO.CORE.Annotation.CellInfo("pbs.BO.Mail.MailService", GroupName = "Billing", Tips = "Select the mail service for sending notice to payer")]
        public string NoticeMailService
        {
            get { return GetProperty(NoticeMailServiceProperty); }
            set { SetProperty(NoticeMailServiceProperty, value); }
        }

        /// <summary>
        /// Same YES/NO string storage as AllowNegativeUsageMeter, converted in the getter and
        /// setter.
        /// </summary>
        public static readonly PropertyInfo<string> SendAppointmentNotificationProperty = RegisterProperty<string>(c => c.SendAppointmentNotification);
        /// <summary>
        /// Send email when appointment is created
        /// 
        /// </summary>
        [CellInfo(GroupName = "HandOver", Tips = "Send email when appointment is created")]
        public bool SendAppointmentNotification
        {
            get { return GetProperty(SendAppointmentNotificationProperty).ToBoolean(); }
            set { SetProperty(SendAppointmentNotificationProperty, value ? SPConstants.YES : SPConstants.NO); }
        }

        public static readonly PropertyInfo<string> CustomerURLProperty = RegisterProperty<string>(c => c.CustomerURL);

        /// <summary>
        /// URL to get the customer list. Default is pbs.BO.CRM.CUS
        /// 
        /// </summary>
        [CellInfo("CLS", GroupName = "HandOver", Tips = "URL to get the customer list. Default is pbs.BO.CRM.CUS")]
        public string CustomerURL
        {
            get { return GetProperty(CustomerURLProperty); }
            set { SetProperty(CustomerURLProperty, value); }
        }

        /// <summary>
        /// Backed by SmartInt32 but exposed as a string, so the UI edits text while the stored
        /// value stays numeric.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> RemindMinutesInAdvanceProperty = RegisterProperty<SmartInt32>(c => c.RemindMinutesInAdvance);

        /// <summary>
        /// Send reminder in advance before the handover starts
        /// </summary>
        [CellInfo(GroupName = "HandOver", Tips = "Send reminder in advance before the handover starts")]
        public string RemindMinutesInAdvance
        {
            // Converts the stored SmartInt32 to its string form on every read.
            get { return GetPropertyConvert<SmartInt32, string>(RemindMinutesInAdvanceProperty); }
            // Text is turned into a number with ToInteger before storing; FetchObject passes "30"
            // to Nz as the fallback when the XML has no value.
            set { SetProperty(RemindMinutesInAdvanceProperty, value.ToInteger()); }
        }

        /// <summary>
        /// Same SmartInt32-behind-a-string storage as RemindMinutesInAdvance, but FetchObject gives
        /// it no fallback value.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> ConfirmationDayInAdvanceProperty = RegisterProperty<SmartInt32>(c => c.ConfirmationDayInAdvance);

        /// <summary>
        /// Confirmation in advance before the handover starts
        /// 
        /// <br />'Confirmation via email in advance before the handover starts (day)'
        /// </summary>
        [CellInfo(GroupName = "HandOver", Tips = "Confirmation in advance before the handover starts")]
        public string ConfirmationDayInAdvance
        {
            get { return GetPropertyConvert<SmartInt32, string>(ConfirmationDayInAdvanceProperty); }
            set { SetProperty(ConfirmationDayInAdvanceProperty, value.ToInteger()); }
        }

        /// <summary>
        /// Callers that need a usable code should go through GetCorrectiveWOType, which falls back
        /// to "CORWO" when this is empty.
        /// </summary>
        public static readonly PropertyInfo<string> CorrectiveWOTypeProperty = RegisterProperty<string>(c => c.CorrectiveWOType);

        /// <summary>
        /// CorrectiveWOType is used for creating workorder of corrective works during handover
        /// 
        /// <br />'Workorder for corrective works during handover'
        /// </summary>
        [CellInfo("JALRATO.BO.EAM.WOT", GroupName = "HandOver", Tips = "CorrectiveWOType is used for creating workorder of corrective works during handover")]
        public string CorrectiveWOType
        {
            get { return GetProperty(CorrectiveWOTypeProperty); }
            set { SetProperty(CorrectiveWOTypeProperty, value); }
        }

        /// <summary>
        /// Registered with an empty-string default, so a read before any load returns "" instead of
        /// null.
        /// </summary>
        public static readonly PropertyInfo<string> HandoverAccessCriteriaProperty = RegisterProperty<string>(c => c.HandoverAccessCriteria, "");

        /// <summary>
        /// Formula define if user has access to a handover or not. Default value is 'PersonInCharge=MyCurrentEmplCode'
        /// 
        /// </summary>
        [CellInfo("FormulaEditor", GroupName = "HandOver", Tips = "Formula define if user has access to a handover or not. Default value is 'PersonInCharge=MyCurrentEmplCode'")]
        public string HandoverAccessCriteria
        {
            get { return GetProperty(HandoverAccessCriteriaProperty); }
            set { SetProperty(HandoverAccessCriteriaProperty, value); }
        }

        public static readonly PropertyInfo<string> HandoverAdminProperty = RegisterProperty<string>(c => c.HandoverAdmin, "");

        /// <summary>
        /// Operator Code or Operator Group Code, who always see all handovers regardless of his/her assigment to a handover exists or not
        /// 
        /// </summary>
        [CellInfo("JALRATO.BO.BPP", GroupName = "HandOver", Tips = "Operator Code or Operator Group Code, who always see all handovers regardless of his/her assigment to a handover exists or not")]
        public string HandoverAdmin
        {
            get { return GetProperty(HandoverAdminProperty); }
            set { SetProperty(HandoverAdminProperty, value); }
        }

        /// <summary>
        /// Interpreted by GetDefaultHandOverDatesCriteria: "+" followed by one to three digits, a
        /// range containing "..", or any other text passed through unchanged.
        /// </summary>
        public static readonly PropertyInfo<string> HandOverDatesCriteriaProperty = RegisterProperty<string>(c => c.HandOverDatesCriteria, "");
        
        /// <summary>
        /// Default filter criteria for handovers
        /// 
        /// <br />'Default filter criteria for handovers'
        /// </summary>
        [CellInfo(GroupName = "HandOver", Tips = "Default filter criteria for handovers")]
        public string HandOverDatesCriteria
        {
            get { return GetProperty(HandOverDatesCriteriaProperty); }
            set { SetProperty(HandOverDatesCriteriaProperty, value); }
        }

        public static readonly PropertyInfo<string> HandoverUnitCaptionProperty = RegisterProperty<string>(c => c.HandoverUnitCaption, "");
        /// <summary>
        /// Customize the caption of the property unit
        /// </summary>
        [CellInfo(GroupName = "Handover", Tips = "Customize the caption of the property unit")]
        public string HandoverUnitCaption
        {
            get { return GetProperty(HandoverUnitCaptionProperty); }
            set { SetProperty(HandoverUnitCaptionProperty, value); }
        }

        /// <summary>
        /// Registered with an empty friendly name and an empty SmartDate default; it is filled from
        /// the UPDATED column on fetch and is never written from the XML.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
        /// <summary>
        /// Gets or sets the Updated value.
        /// </summary>
        public string Updated
        {
            get
            {
                // Returns the SmartDate's text form, so an unset date reads as its empty text.
                return GetProperty(UpdatedProperty).Text;
            }
            private set
            {
                // LoadPropertyConvert stores the value without rule checks or marking the object
                // dirty, so loading the date does not create a pending change.
                LoadPropertyConvert(UpdatedProperty, value);
            }
        }

        #endregion

        #region Factory Methods

        public override string ToString()
        {
            return STR_Settings;
        }

        private void AddSharedCommonRules()
        {
        }

        /// <summary>
        /// Builds validation rules from the field metadata in ClassSchema instead of per-property
        /// code.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // For each schema field, a Required flag adds CSLA's Required rule and a non-empty
            // RegexPattern adds a RegExMatch rule, both bound to the property registered under the
            // field's name.
            foreach (Field field in ClassSchema<Settings>._fieldList.Values)
            {
                if (field.Required)
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(field.PropertyName)));
                }

                if (!string.IsNullOrEmpty(field.RegexPattern))
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
                }
            }

            AddSharedCommonRules();
        }

        /// <summary>
        /// Get the DTB by retrieving the current BE.
        /// </summary>
        /// <returns>A string DTB </returns>
        private static string GetDTB()
        {
            // The BE code comes from the ambient context, so every factory call works on whichever
            // entity is current at that moment.
            return Ctx.EntityInfo.CurrentBECode;
        }

        /// <summary>
        /// Runs for DataPortal.Create calls without criteria, such as the one in Fetch(Dictionary);
        /// it sets no values, so properties keep their registered defaults until the caller fills
        /// them.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        /// <summary>
        /// Factory method. Creates a new <see cref="Settings"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="Settings"/> object.</returns> 
        public static Settings NewSettings()
        {
            // Goes through DataPortal_Create(Criteria), which runs locally, fills every property
            // with its empty or false value and then checks rules.
            return DataPortal.Create<Settings>(new Criteria { DB = GetDTB() });
        }

        /// <summary>
        /// Factory method. Loads a <see cref="Settings"/> object from the database, based on given criteria.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="Settings"/> object.</returns>
        public static Settings FetchSettings()
        {
            // The app configuration decides per type whether the REST API or the direct database
            // path is used; both pass the current BE code in the criteria.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(Settings)))
            {
                return APIDataPortalFetch(new Criteria { DB = GetDTB() });
            }
            return DataPortal.Fetch<Settings>(new Criteria { DB = GetDTB() });
        }

        /// <summary>
        /// Factory method. Deletes a <see cref="Settings"/> object.
        /// </summary>
        public static string DeleteSettings()
        {
            // Returns an empty string and performs no delete.
            return string.Empty;
        }

        public static bool Exists()
        {
            // Always reports true without any lookup.
            return true;
        }

        public async Task<IEditable> SaveBOAsync()
        {

            // An unchanged object is rejected before any save work; because IsDirty also checks
            // LogScripts, editing only scripts still counts as a change.
            if (!IsDirty)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            }

            // IsSavable includes the validity check, so failed Required or RegExMatch rules stop
            // the save here.
            if (!IsSavable)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            }

            // Commits the current edit level before saving so pending edits are part of what gets
            // sent.
            ApplyEdit();

            Settings result = this;
            // The same configuration switch used by FetchSettings chooses between the API post and
            // the CSLA data portal save.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(Settings)))
            {
                result = await APIDataPortalPostAsync(this);
            }
            else
            {
                // CSLA's SaveAsync returns the saved object, which may be a different instance
                // from this one.
                result = await base.SaveAsync();
            }

            // Clears the static cache rather than storing the result in it, so the next
            // GetSettings call fetches again.
            InvalidateCache();
            return result;
        }

        public Task<Settings> CopyBOAsync()
        {
            // Returns this same instance, not a copy.
            return Task.FromResult(this);
        }

        /// <summary>
        /// Factory method. Creates a new <see cref="Settings"/> object.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="Settings"/> object.</returns>
        private static Settings APIDataPortalCreate(Criteria criteria)
        {
            // Passes the given criteria straight to the data portal create.
            return DataPortal.Create<Settings>(criteria);
        }

        /// <summary>
        /// Factory method. Loads a <see cref="Settings"/> object from the API fetch.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="Settings"/> object.</returns>
        private static Settings APIDataPortalFetch(Criteria criteria)
        {
            // Asks the API for this object's data by command name; the criteria is not sent.
            var ar = RESTDataPortal.Fetch<APIBOReader>(APICommand);

            // A missing response or missing data falls back to a new default object instead of an
            // error.
            if (ar != null && ar.Data != null)
            {
                var cm = Fetch(ar.Data);
                // Marks the object and its scripts as existing, so a later save is handled as an
                // update rather than an insert.
                cm.MarkOld();
                return cm;
            }
            else
            {
                // The fallback comes from NewSettings and is therefore new, not old, with all
                // values empty or false.
                return NewSettings();
            }
        }

        private static Settings Fetch(Dictionary<string, object> pDic)
        {
            // Uses the criteria-less Create, so the object starts with only registered defaults
            // before the dictionary is copied in.
            Settings cm = DataPortal.Create<Settings>();
            // Copies the API's key/value data onto the new object; keys it does not contain leave
            // the registered defaults in place.
            BO.Serializer.JsonSerialization.PopulateObjectData(cm, pDic);
            return cm;
        }

        private static async Task<Settings> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            // Sends the whole business object to the API under the same command name used for
            // fetch.
            var ar = await RESTDataPortal.SaveAsync(APICommand, pBO);

            if (ar != null && ar.Data != null)
            {
                var cm = Fetch(ar.Data);
                cm.MarkOld();
                // The API's message is shown to the user only when data came back.
                JALRATO.Services.UI.AlertService.Alert(ar.Message);
                return cm;
            }
            else
            {
                // Without response data the object passed in is returned unchanged and is not
                // marked old.
                return pBO as Settings;
            }
        }

        private static Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            // Returns an empty string and performs no delete.
            return Task.FromResult("");
        }

        #endregion

        #region Data Access Portal

        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks lets the public setters store values without running rules or
            // authorization, so defaults can be loaded in one pass.
            using (BypassPropertyChecks)
            {
                // DTB must be set first and comes only from the criteria; it is the key later used
                // on save.
                DTB = criteria.DB;
                AllowNegativeUsageMeter = false;
                AgingBand01 = string.Empty;
                AgingBand02 = string.Empty;
                AgingBand03 = string.Empty;
                AgingBand04 = string.Empty;
                AgingBand05 = string.Empty;
                ForecastBand01 = string.Empty;
                ForecastBand02 = string.Empty;
                ForecastBand03 = string.Empty;
                ForecastBand04 = string.Empty;
                ForecastBand05 = string.Empty;

                Electricity = string.Empty;
                Water = string.Empty;
                Gaz = string.Empty;
                Car = string.Empty;
                Bike = string.Empty;
                ManagementFee = string.Empty;
                RentalFee = string.Empty;
                MotorBike = string.Empty;
                Chiller = string.Empty;
                Fee01 = string.Empty;
                Fee02 = string.Empty;
                Fee03 = string.Empty;

                NoticeBodyTemplate = string.Empty;
                NoticeAttachementTemplate = string.Empty;
                NoticeAttachementType = string.Empty;
                NoticeMailService = string.Empty;

                SendAppointmentNotification = false;
                CustomerURL = string.Empty;
                RemindMinutesInAdvance = string.Empty;
                ConfirmationDayInAdvance = string.Empty;
                CorrectiveWOType = string.Empty;
                HandoverAccessCriteria = string.Empty;
                HandoverAdmin = string.Empty;
                HandOverDatesCriteria = string.Empty;
                HandoverUnitCaption = "";

                Updated = string.Empty;
            }
            // Rules are checked once after all defaults are in place, so the new object reports
            // its validity straight away.
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            // code here to initilize
            // DO NOT POPULATE THE FIELDS HERE
            // They will be overwritten in FetchObject!
            DTB = criteria.DB;

            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            // Looks up the row by BE code, table code "PRT" and the criteria key "RE_Settings".
            using (IDbCommand cm = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString()))
            {
                using (var dr = new Csla.Data.SafeDataReader(cm.ExecuteReader()))
                {

                    // Only the first row is read; if none exists the object keeps DTB and its
                    // registered defaults, and Updated stays unset.
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }
            }
        }

        private void FetchObject(Csla.Data.SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                // The column is trimmed first, so a value made only of trailing spaces counts as
                // empty and skips parsing.
                string data = dr.GetString("PSM_DATA").TrimEnd();
                // With no stored data the properties keep their current values and only Updated is
                // loaded.
                if (!string.IsNullOrEmpty(data))
                {
                    try
                    {
                        // The payload is decompressed and parsed as XML; each element name comes
                        // from GuessFieldName applied to the property name, the same key
                        // AddInsertParameters writes, so renaming a property changes its key and
                        // hides earlier saved values.
                        XElement rootElement = XElement.Parse(JALRATO.Services.Compressor.Decompress(data));
                        // The stored YES/NO text is turned back into a bool and passed through the
                        // setter, which stores YES or NO again.
                        AllowNegativeUsageMeter = rootElement.GetString(nameof(AllowNegativeUsageMeter).GuessFieldName()).ToBoolean();
                        AgingBand01 = rootElement.GetString(nameof(AgingBand01).GuessFieldName()).TrimEnd();
                        AgingBand02 = rootElement.GetString(nameof(AgingBand02).GuessFieldName()).TrimEnd();
                        AgingBand03 = rootElement.GetString(nameof(AgingBand03).GuessFieldName()).TrimEnd();
                        AgingBand04 = rootElement.GetString(nameof(AgingBand04).GuessFieldName()).TrimEnd();
                        AgingBand05 = rootElement.GetString(nameof(AgingBand05).GuessFieldName()).TrimEnd();
                        ForecastBand01 = rootElement.GetString(nameof(ForecastBand01).GuessFieldName()).TrimEnd();
                        ForecastBand02 = rootElement.GetString(nameof(ForecastBand02).GuessFieldName()).TrimEnd();
                        ForecastBand03 = rootElement.GetString(nameof(ForecastBand03).GuessFieldName()).TrimEnd();
                        ForecastBand04 = rootElement.GetString(nameof(ForecastBand04).GuessFieldName()).TrimEnd();
                        ForecastBand05 = rootElement.GetString(nameof(ForecastBand05).GuessFieldName()).TrimEnd();

                        Electricity = rootElement.GetString(nameof(Electricity).GuessFieldName()).TrimEnd();
                        Water = rootElement.GetString(nameof(Water).GuessFieldName()).TrimEnd();
                        Gaz = rootElement.GetString(nameof(Gaz).GuessFieldName()).TrimEnd();
                        Car = rootElement.GetString(nameof(Car).GuessFieldName()).TrimEnd();
                        Bike = rootElement.GetString(nameof(Bike).GuessFieldName()).TrimEnd();
                        ManagementFee = rootElement.GetString(nameof(ManagementFee).GuessFieldName()).TrimEnd();
                        RentalFee = rootElement.GetString(nameof(RentalFee).GuessFieldName()).TrimEnd();
                        MotorBike = rootElement.GetString(nameof(MotorBike).GuessFieldName()).TrimEnd();
                        Chiller = rootElement.GetString(nameof(Chiller).GuessFieldName()).TrimEnd();
                        Fee01 = rootElement.GetString(nameof(Fee01).GuessFieldName()).TrimEnd();
                        Fee02 = rootElement.GetString(nameof(Fee02).GuessFieldName()).TrimEnd();
                        Fee03 = rootElement.GetString(nameof(Fee03).GuessFieldName()).TrimEnd();

                        NoticeBodyTemplate = rootElement.GetString(nameof(NoticeBodyTemplate).GuessFieldName()).TrimEnd();
                        NoticeAttachementTemplate = rootElement.GetString(nameof(NoticeAttachementTemplate).GuessFieldName()).TrimEnd();
                        NoticeAttachementType = rootElement.GetString(nameof(NoticeAttachementType).GuessFieldName()).TrimEnd();
                        NoticeMailService = rootElement.GetString(nameof(NoticeMailService).GuessFieldName()).TrimEnd();

                        SendAppointmentNotification = rootElement.GetString(nameof(SendAppointmentNotification).GuessFieldName()).ToBoolean();
                        CustomerURL = rootElement.GetString(nameof(CustomerURL).GuessFieldName()).TrimEnd();
                        RemindMinutesInAdvance = rootElement.GetString(nameof(RemindMinutesInAdvance).GuessFieldName()).TrimEnd();
                        // Nz is given "30" as the fallback for this value.
                        RemindMinutesInAdvance = RemindMinutesInAdvance.Nz("30");
                        ConfirmationDayInAdvance = rootElement.GetString(nameof(ConfirmationDayInAdvance).GuessFieldName()).TrimEnd();
                        CorrectiveWOType = rootElement.GetString(nameof(CorrectiveWOType).GuessFieldName()).TrimEnd();
                        HandoverAccessCriteria = rootElement.GetString(nameof(HandoverAccessCriteria).GuessFieldName()).TrimEnd();
                        HandoverAdmin = rootElement.GetString(nameof(HandoverAdmin).GuessFieldName()).TrimEnd();
                        HandOverDatesCriteria = rootElement.GetString(nameof(HandOverDatesCriteria).GuessFieldName()).TrimEnd();
                        HandoverUnitCaption = rootElement.GetString(nameof(HandoverUnitCaption).GuessFieldName()).TrimEnd();
                        // Script rows are read from "bo" elements under "LogScripts", the same
                        // names AddInsertParameters writes; each is added to the lazily created
                        // list.
                        foreach (var item in rootElement.Descendants("LogScripts").Descendants("bo"))
                        {
                            LogScripts.Add(LogScript.GetLogScript(item));
                        }
                    }
                    catch (Exception)
                    {
                        // Error as program is trying to populate with an old data, just ignore it!
                    }
                }
                // UPDATED is loaded even when the XML is empty or fails to parse, because it sits
                // outside the try block.
                LoadPropertyConvert(UpdatedProperty, dr.GetString("UPDATED"));
            }
        }

        /// <summary>
        /// Opens a database connection and writes the whole record through ExecuteInsert;
        /// DataPortal_Update calls this too.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            // The same insert-update command serves a first save and every later one.
            using (IDbCommand cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            // Every setting becomes a child element of root "d", keyed by GuessFieldName of the
            // property name, matching what FetchObject reads.
            XElement result = new XElement("d");
            // The raw YES/NO string is written, not a bool, and ToBoolean turns it back on fetch.
            result.AddWithValue(nameof(AllowNegativeUsageMeter).GuessFieldName(), ReadProperty(AllowNegativeUsageMeterProperty).TrimEnd());
            result.AddWithValue(nameof(AgingBand01).GuessFieldName(), ReadProperty(AgingBand01Property).TrimEnd());
            result.AddWithValue(nameof(AgingBand02).GuessFieldName(), ReadProperty(AgingBand02Property).TrimEnd());
            result.AddWithValue(nameof(AgingBand03).GuessFieldName(), ReadProperty(AgingBand03Property).TrimEnd());
            result.AddWithValue(nameof(AgingBand04).GuessFieldName(), ReadProperty(AgingBand04Property).TrimEnd());
            result.AddWithValue(nameof(AgingBand05).GuessFieldName(), ReadProperty(AgingBand05Property).TrimEnd());
            result.AddWithValue(nameof(ForecastBand01).GuessFieldName(), ReadProperty(ForecastBand01Property).TrimEnd());
            result.AddWithValue(nameof(ForecastBand02).GuessFieldName(), ReadProperty(ForecastBand02Property).TrimEnd());
            result.AddWithValue(nameof(ForecastBand03).GuessFieldName(), ReadProperty(ForecastBand03Property).TrimEnd());
            result.AddWithValue(nameof(ForecastBand04).GuessFieldName(), ReadProperty(ForecastBand04Property).TrimEnd());
            result.AddWithValue(nameof(ForecastBand05).GuessFieldName(), ReadProperty(ForecastBand05Property).TrimEnd());

            result.AddWithValue(nameof(Electricity).GuessFieldName(), ReadProperty(ElectricityProperty).TrimEnd());
            result.AddWithValue(nameof(Water).GuessFieldName(), ReadProperty(WaterProperty).TrimEnd());
            result.AddWithValue(nameof(Gaz).GuessFieldName(), ReadProperty(GazProperty).TrimEnd());
            result.AddWithValue(nameof(Car).GuessFieldName(), ReadProperty(CarProperty).TrimEnd());
            result.AddWithValue(nameof(Bike).GuessFieldName(), ReadProperty(BikeProperty).TrimEnd());
            result.AddWithValue(nameof(ManagementFee).GuessFieldName(), ReadProperty(ManagementFeeProperty).TrimEnd());
            result.AddWithValue(nameof(RentalFee).GuessFieldName(), ReadProperty(RentalFeeProperty).TrimEnd());
            result.AddWithValue(nameof(MotorBike).GuessFieldName(), ReadProperty(MotorBikeProperty).TrimEnd());
            result.AddWithValue(nameof(Chiller).GuessFieldName(), ReadProperty(ChillerProperty).TrimEnd());
            result.AddWithValue(nameof(Fee01).GuessFieldName(), ReadProperty(Fee01Property).TrimEnd());
            result.AddWithValue(nameof(Fee02).GuessFieldName(), ReadProperty(Fee02Property).TrimEnd());
            result.AddWithValue(nameof(Fee03).GuessFieldName(), ReadProperty(Fee03Property).TrimEnd());

            result.AddWithValue(nameof(NoticeBodyTemplate).GuessFieldName(), ReadProperty(NoticeBodyTemplateProperty).TrimEnd());
            result.AddWithValue(nameof(NoticeAttachementTemplate).GuessFieldName(), ReadProperty(NoticeAttachementTemplateProperty).TrimEnd());
            result.AddWithValue(nameof(NoticeAttachementType).GuessFieldName(), ReadProperty(NoticeAttachementTypeProperty).TrimEnd());
            result.AddWithValue(nameof(NoticeMailService).GuessFieldName(), ReadProperty(NoticeMailServiceProperty).TrimEnd());
            
            result.AddWithValue(nameof(SendAppointmentNotification).GuessFieldName(), ReadProperty(SendAppointmentNotificationProperty).TrimEnd());
            result.AddWithValue(nameof(CustomerURL).GuessFieldName(), ReadProperty(CustomerURLProperty).TrimEnd());
            // The two SmartInt32 values are passed as-is without TrimEnd; only the string
            // properties are trimmed.
            result.AddWithValue(nameof(RemindMinutesInAdvance).GuessFieldName(), ReadProperty(RemindMinutesInAdvanceProperty));
            result.AddWithValue(nameof(ConfirmationDayInAdvance).GuessFieldName(), ReadProperty(ConfirmationDayInAdvanceProperty));
            result.AddWithValue(nameof(CorrectiveWOType).GuessFieldName(), ReadProperty(CorrectiveWOTypeProperty).TrimEnd());
            result.AddWithValue(nameof(HandoverAccessCriteria).GuessFieldName(), ReadProperty(HandoverAccessCriteriaProperty).TrimEnd());
            result.AddWithValue(nameof(HandoverAdmin).GuessFieldName(), ReadProperty(HandoverAdminProperty).TrimEnd());
            result.AddWithValue(nameof(HandOverDatesCriteria).GuessFieldName(), ReadProperty(HandOverDatesCriteriaProperty).TrimEnd());
            result.AddWithValue(nameof(HandoverUnitCaption).GuessFieldName(), ReadProperty(HandoverUnitCaptionProperty).TrimEnd());
            {
                // Scripts go under one "LogScripts" element, each as a "bo" child, which is the
                // shape FetchObject reads back.
                XElement logScripts = new XElement("LogScripts");
                foreach (var rule in LogScripts)
                {
                    logScripts.Add(rule.ToXml("bo", false, true));
                }
                result.Add(logScripts);
            }

            // DTB, table code and key together identify the row; the key is this object's
            // ToString, the same text Criteria.ToString yields.
            cm.Parameters.AddWithValue("@PBS_DB", DTB);
            cm.Parameters.AddWithValue("@PBS_TB", PBS_TB);
            cm.Parameters.AddWithValue("@KEY_FIELDS", ToString());
            cm.Parameters.AddWithValue("@LOOKUP", string.Empty);
            // The save date is always today, taken from the local clock and formatted with
            // ToSunDate.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            // The XML is compressed before storing; FetchObject decompresses it with the same
            // service.
            cm.Parameters.AddWithValue("@PSM_DATA", JALRATO.Services.Compressor.Compress(result.ToString()));
        }

        /// <summary>
        /// An update rewrites the whole row through the same command as an insert, so both paths
        /// write identical parameters.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Update is same as insert 
            DataPortal_Insert();
        }

        /// <summary>
        /// Removes the row matched by the criteria's BE code, table code "PRT" and key
        /// "RE_Settings".
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                using (IDbCommand cm = cn.Get_RFMSC_DeleteCommand(criteria.DB, PBS_TB, criteria.ToString()))
                {
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// One cached instance is shared by the whole process, and it is not keyed by BE code:
        /// whatever was fetched first is returned until InvalidateCache runs.
        /// </summary>
        [NonSerialized]
        private static Settings _settings = null;

        /// <summary>
        /// Lazily fills the cache through FetchSettings on first call or after InvalidateCache,
        /// then hands out the same instance each time.
        /// </summary>
        public static Settings GetSettings()
        {
            if (_settings == null)
            {
                _settings = FetchSettings();
            }
            return _settings;
        }

        /// <summary>
        /// Only drops the reference; the next GetSettings call builds a fresh object.
        /// </summary>
        public static void InvalidateCache()
        {
            _settings = null;   
        }
        #endregion

        #region ISupportScripts implementation

        /// <summary>
        /// Returns a new, empty, case-insensitive dictionary on each call, so this object supplies
        /// no scripts through this interface.
        /// </summary>
        Dictionary<string, UITasks> ISupportScripts.GetScriptDictionary()
        {
            return new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase);
        }

        public static readonly PropertyInfo<ExtendedBindingList<LogScript>> LogScriptsProperty = RegisterProperty<ExtendedBindingList<LogScript>>(c => c.LogScripts);
        /// <summary>
        /// Scripts executed for handover
        /// </summary>
        [TableRangeInfo("Scripts")]
        public ExtendedBindingList<LogScript> LogScripts
        {
            get
            {
                // The list is created on first access and its AddingNew handler is attached only
                // then, so rows added from the UI get the next free code.
                if (!FieldManager.FieldExists(LogScriptsProperty))
                {
                    LogScripts = new ExtendedBindingList<LogScript>();
                    LogScripts.AddingNew += AddingNewItem;
                }
                return GetProperty(LogScriptsProperty);
            }
            private set
            {
                SetProperty(LogScriptsProperty, value);
            }
        }

        [Browsable(false)]
        public override bool IsValid
        {
            // Validity includes the script list, so one invalid script makes the whole settings
            // object invalid and unsavable.
            get { return base.IsValid && LogScripts.IsValid(); }
        }

        [Browsable(false)]
        public override bool IsDirty
        {
            // Dirtiness includes the script list, which lets SaveBOAsync accept a change made only
            // to scripts.
            get { return base.IsDirty || LogScripts.IsDirty(); }
        }

        private void AddingNewItem(object sender, AddingNewEventArgs e)
        {
            LogScript newLogScript = new LogScript();
            // The first script gets code "1", which the Code getter shows as "01".
            if (LogScripts.Count == 0)
            {
                newLogScript.Code = "1";
            }
            else
            {
                // The new code is one above the highest existing code: with existing codes reading
                // as 1 and 3, max is 3 and the new row gets "4", shown as "04". Gaps are not
                // refilled.
                int max = LogScripts.Max(x => x.Code.ToInteger());
                newLogScript.Code = (max + 1).ToString();
            }
            e.NewObject = newLogScript;
        }

        /// <summary>
        /// After a save or API load, each script is marked old as well, so children are not treated
        /// as new on the next save.
        /// </summary>
        protected override void MarkOld()
        {
            base.MarkOld();
            foreach (LogScript childItem in LogScripts)
            {
                childItem.MarkAsOld();
            }
        }

        /// <summary>
        /// Criteria of <see cref="Settings"/>
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// Gives the key for fetch and delete; it must stay equal to Settings.ToString, which
            /// is the key written on save.
            /// </summary>
            public override string ToString()
            {
                return STR_Settings;
            }
        }

        #endregion

        #region LogScript
        /// <summary>
        /// A single script row: an event name in ExecuteOn paired with a command in CommandUrl,
        /// identified by a numeric code. Rows are stored inside the parent's XML and never saved on
        /// their own.
        /// </summary>
        [Serializable]
        public class LogScript : BusinessBase<LogScript>, ILookupProvider, IInfo
        {
            #region Constructor
            public LogScript()
            {
                
            }
            #endregion
            #region Registration of proprerties

            /// <summary>
            /// Stored as an int and exposed as text, so codes compare and sort as numbers.
            /// </summary>
            public static readonly PropertyInfo<int> CodeProperty = RegisterProperty<int>(c => c.Code);
            [System.ComponentModel.DataObjectField(true, false)]
            public string Code
            {
                get
                {
                    // Formats with at least two digits: 4 becomes "04", 123 stays "123".
                    return $"{GetProperty(CodeProperty):00}";
                }

                internal set
                {
                    // The text is converted with ToInteger, so "04" and "4" store the same value.
                    SetProperty(CodeProperty, value.ToInteger());
                }
            }

            public static readonly PropertyInfo<string> ExecuteOnProperty = RegisterProperty<string>(c => c.ExecuteOn, "");

            /// <summary>
            /// When this script is executed 
            /// 
            /// </summary>
            [CellInfo(ControlType = CtrlType.Event, Tips = "When this script is executed")]
            public string ExecuteOn
            {
                get { return GetProperty(ExecuteOnProperty); }
                set { SetProperty(ExecuteOnProperty, value); }
            }

            public static readonly PropertyInfo<string> CommandUrlProperty = RegisterProperty<string>(c => c.CommandUrl, "");

            /// <summary>
            /// Commands, tiggerred by handover actions 
            /// 
            /// </summary>
            [CellInfo("JALRATO.BO.CLS", Tips = "Commands, tiggerred by handover actions")]
            public string CommandUrl
            {
                get { return GetProperty(CommandUrlProperty); }
                set { SetProperty(CommandUrlProperty, value); }
            }

            #endregion

            #region IInfo
            /// <summary>
            /// In list views the command is the description, the event name is the lookup and the
            /// status is always empty.
            /// </summary>
            string IInfo.Description
            {
                get { return CommandUrl; }
            }
            string IInfo.Lookup
            {
                get { return ExecuteOn; }
            }
            string IInfo.Status
            {
                get { return ""; }
            }
            #endregion

            #region ILookup
            /// <summary>
            /// Returns null for every property name.
            /// </summary>
            public string GetLookupURL(string pName)
            {
                return null;
            }
            #endregion
            #region Constants
            /// <summary>
            /// Appointment confirmed
            /// </summary>
            public const string ApConfirmed = "ApConfirmed";

            /// <summary>
            /// Appointment declined
            /// </summary>
            public const string ApDeclined = "ApDeclined";


            /// <summary>
            /// Employee submits the handover (internal)
            /// </summary>
            public const string HOSubmitE1 = "HOSubmitE1";

            /// <summary>
            /// Employee submits the handover with customer account
            /// </summary>
            public const string HOSubmitE2 = "HOSubmitE2";


            /// <summary>
            /// Customer submits the handover
            /// </summary>
            public const string HOSubmitC2 = "HOSubmitC2";
            #endregion
            #region Method
            /// <summary>
            /// Lets the parent call the protected MarkOld on each child after a save or load.
            /// </summary>
            internal void MarkAsOld()
            {
                this.MarkOld();
            }

            /// <summary>
            /// Builds one script from a "bo" element: a null element gives null, otherwise preset
            /// values come from the XML and Code from its "Code" attribute.
            /// </summary>
            internal static LogScript GetLogScript(XElement ele)
            {
                if (ele == null)
                {
                    return null;
                }
                LogScript logScript = new LogScript();
                // Presets are applied first and Code is set afterwards, so the attribute value is
                // the one that remains.
                logScript.ApplyPresetFormXml(ele, true);
                logScript.Code = ele.GetStringAttribute("Code");
                return logScript;
            }

            /// <summary>
            /// Supplies picklist values for the script grid; pName must not be null, because Equals
            /// is called on it.
            /// </summary>
            public Task<IEnumerable> GetLookupListForPropertyAsync(string pName)
            {
                // The name is compared with ordinal, case-sensitive equality, so only "ExecuteOn"
                // gets a list.
                if (pName.Equals(nameof(ExecuteOn)))
                {
                    // The five codes match the constants above, each with its display text.
                    return Task.FromResult<IEnumerable>(new List<SimpleInfo>
                {
                    new SimpleInfo{_Code = ApConfirmed, _Description = "Appointment Confirmed"},
                    new SimpleInfo{_Code = ApDeclined, _Description = "Appointment Declined"},
                    new SimpleInfo{_Code = HOSubmitE1, _Description = "Handover submitted by employee Round 1 (internal)"},
                    new SimpleInfo{_Code = HOSubmitE2, _Description = "Handover submitted by customer using staff's account"},
                    new SimpleInfo{_Code = HOSubmitC2, _Description = "Handover submitted by customer using their own account"},
                });
                }

                // Any other property gets a completed task whose result is null, meaning no
                // picklist.
                return Task.FromResult<IEnumerable>(null);

            }

            #endregion
        }

        #endregion

        #region ISupportLocalStorage
        /// <summary>
        /// Writes the record into the local SQLite store with the same insert-update command and
        /// parameters as the server save, running synchronously before a completed task is
        /// returned.
        /// </summary>
        Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            using (IDbConnection cn = SqliteProvider.GetConnection())
            {
                ExecuteInsert(cn);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is removed; the task completes immediately.
        /// </summary>
        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Always yields null, so nothing is restored from local storage.
        /// </summary>
        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            return Task.FromResult<ISupportLocalStorage>(null);
        }

        #endregion
        #region Addtional fields

        /// <summary>
        /// Nz is given "CORWO" as the fallback for this value.
        /// </summary>
        public string GetCorrectiveWOType()
        {
            return CorrectiveWOType.Nz("CORWO");
        }

        /// <summary>
        /// Turns the stored handover date filter into a "&lt;&lt;start..end" range string when it
        /// is in one of the two recognized forms; anything else is returned unchanged.
        /// </summary>
        public string GetDefaultHandOverDatesCriteria()
        {
            // Nz is given "<ALL>" as the fallback, and "<ALL>" itself matches neither pattern
            // below, so it comes back unchanged.
            string criteria = HandOverDatesCriteria.Nz("<ALL>");
            string result = "";
            // Matches "+" followed by one to three digits only, such as "+30"; this test runs
            // before the ".." test.
            if (criteria.MatchesRegExp("^\\+[0-9]{1,3}$", true))
            {
                // For "+30" the result is "<<", today's date from ToSunDate, "..", then the
                // DBValueInt of SmartDate.Parse("+30").
                result = $"<<{DateTime.Today.ToSunDate()}..{SmartDate.Parse(criteria).DBValueInt}";
            }
            else if (criteria.Contains(".."))
            {
                // Takes the text before ".." while skipping leading "<" characters, so "<<A..B"
                // and "A..B" both yield "A".
                var _d01 = criteria.GetTextByRegExp("[^<]+(?=\\.\\.)", true).Trim();
                // Takes everything after the first "..", so "A..B" yields "B"; both ends are
                // trimmed and then parsed as SmartDate values.
                var _d02 = criteria.GetTextByRegExp("(?<=\\.\\.).+", true).Trim();
                result = $"<<{SmartDate.Parse(_d01).DBValueInt}..{SmartDate.Parse(_d02).DBValueInt}";
            }
            else
            {
                // Text with neither form, including "<ALL>", is returned exactly as stored.
                result = criteria;
            }

            return result;
        }

        #endregion
    }
}
