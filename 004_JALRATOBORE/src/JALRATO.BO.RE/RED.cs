/*
 * Holds one record of real-estate settings for each business entity as a CSLA editable object,
 * loaded and saved either through a REST command or directly through the database, as
 * AppConfig.UseAPIDataPortal decides. In the database path, every setting except DTB becomes a
 * child of an XML element and is stored in the PSM_DATA column of a row keyed by the current
 * business entity code and the ZRE table code. On fetch, that column is decompressed and parsed,
 * and each element is copied back into its property. Flag settings are kept as "Y"/"N" text behind
 * bool properties, and two settings are kept as SmartInt32 and SmartFloat but exposed as strings.
 * GetRED hands out one static cached instance, refetched when the business entity code changes,
 * and SaveBOAsync clears that cache after each save.
 */
using Csla;
using Csla.Data;
using Csla.Rules;
using Csla.Rules.CommonRules;
using JALRATO.API;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.SmartData;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Threading.Tasks;
using System.Xml.Linq;


namespace JALRATO.BO.RE {
    /// <summary>
    /// A singleton settings object whose table name in the DB attribute resolves to
    /// "pbs_RFMSC/ZRE". All of its values live in one row, so there is no per-record key beyond the
    /// business entity code held in DTB.
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "Real-Estate Settings")]
    [DB(TableName = "pbs_RFMSC/" + STR_RED)]
    public class RED : BusinessBase<RED>, IEditable, ISingleton
    {

        /// <summary>
        /// The data portal builds instances through this parameterless constructor, both for
        /// DataPortal_Create and for the dictionary mapping in Fetch, so it must remain available
        /// even though callers go through NewRED, FetchRED or GetRED.
        /// </summary>
        public RED()
        {
            // Use factory methods instead of new operator.
        }

        #region Const

        /// <summary>
        /// Used only to compose the table name in the class's DB attribute. It holds the same text
        /// as PBS_TB.
        /// </summary>
        public const string STR_RED = "ZRE";

        /// <summary>
        /// Name of the REST command used by both APIDataPortalFetch and APIDataPortalPostAsync.
        /// Fetch and save must agree on it, or a saved record would not be read back.
        /// </summary>
        public const string APICommand = "pbs_bo_re_red";
        /// <summary>
        /// Table code passed to the fetch, insert/update and delete commands. Together with the
        /// business entity code, it identifies the one row these settings occupy.
        /// </summary>
        public const string PBS_TB = "ZRE";

        #endregion

        /// <summary>
        /// Returns the business entity code the object was created or fetched for, not any of the
        /// settings.
        /// </summary>
        public override string ToString()
        {
            // Returns DTB, so an object made by the parameterless Create path and filled through
            // Fetch(Dictionary) shows whatever the dictionary mapped into DTB, or the registered
            // empty-string default if nothing was mapped.
            return DTB;
        }



        #region Business Properties and Methods



        /// <summary>
        /// Holds the business entity code the settings belong to. It is set from Criteria.DB in
        /// DataPortal_Create and DataPortal_Fetch, and GetRED compares it with
        /// EntityInfo.CurrentBECode to decide whether the cached instance still applies.
        /// </summary>
        private string DTB
        {
            // ReadProperty skips the authorization checks that GetProperty runs, so internal reads
            // such as ToString and GetRED always get the value.
            get { return ReadProperty(DTBProperty); }
            // LoadProperty stores the value without running business rules or marking the object
            // dirty, so assigning the business entity code during create or fetch never makes the
            // object look edited.
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// Syntax: FromPeriod
        /// </summary>
        [CellInfo(GroupName = "Open Periods")]
        public string FromPeriod
        {
            // Plain text with no parsing or range check in this class. Only rules supplied by the
            // schema in AddBusinessRules can constrain it.
            get { return GetProperty(FromPeriodProperty); }
            set { SetProperty(FromPeriodProperty, value); }
        }


        /// <summary>
        /// Syntax: ToPeriod
        /// </summary>
        [CellInfo(GroupName = "Open Periods")]
        public string ToPeriod
        {
            get { return GetProperty(ToPeriodProperty); }
            set { SetProperty(ToPeriodProperty, value); }
        }


        /// <summary>
        /// Syntax: FromDate
        /// </summary>
        [CellInfo(GroupName = "Open Periods")]
        public string FromDate
        {
            // Kept as free text, not as a date type, so whatever text is entered is stored and
            // read back as given, apart from TrimEnd on save and fetch.
            get { return GetProperty(FromDateProperty); }
            set { SetProperty(FromDateProperty, value); }
        }


        /// <summary>
        /// Syntax: ToDate
        /// </summary>
        [CellInfo(GroupName = "Open Periods")]
        public string ToDate
        {
            get { return GetProperty(ToDateProperty); }
            set { SetProperty(ToDateProperty, value); }
        }


        /// <summary>
        /// Syntax: ProformaInterface
        /// </summary>
        [CellInfo("LI", CellDataType.String, "", JALRATO.Helper.CtrlType.TEXTBOX, GroupName = "Ledger Interface")]
        public string ProformaInterface
        {
            // Plain string setting. SetProperty runs the registered rules for it and marks the
            // object dirty, which is what later lets SaveBOAsync pass its IsDirty check.
            get { return GetProperty(ProformaInterfaceProperty); }
            set { SetProperty(ProformaInterfaceProperty, value); }
        }


        /// <summary>
        /// Syntax: SaleInvInterface
        /// </summary>
        [CellInfo("LI", CellDataType.String, "", JALRATO.Helper.CtrlType.TEXTBOX, GroupName = "Ledger Interface")]
        public string SaleInvInterface
        {
            get { return GetProperty(SaleInvInterfaceProperty); }
            set { SetProperty(SaleInvInterfaceProperty, value); }
        }


        /// <summary>
        /// Syntax: CjInterface
        /// </summary>
        [CellInfo("LI", CellDataType.String, "", JALRATO.Helper.CtrlType.TEXTBOX, GroupName = "Ledger Interface")]
        public string CjInterface
        {
            get { return GetProperty(CjInterfaceProperty); }
            set { SetProperty(CjInterfaceProperty, value); }
        }


        /// <summary>
        /// Syntax: ProformaSeq
        /// </summary>
        [CellInfo("SN", CellDataType.String, "", JALRATO.Helper.CtrlType.TEXTBOX, GroupName = "Behaviors", Tips = "Use in Lanletec 3.5 at UI level only")]
        public string ProformaSeq
        {
            // Stored as text like the other interface and sequence settings. It is saved in the
            // XML blob like every other setting.
            get { return GetProperty(ProformaSeqProperty); }
            set { SetProperty(ProformaSeqProperty, value); }
        }


        /// <summary>
        /// Syntax: InvPrefix
        /// </summary>
        [CellInfo(GroupName = "Behaviors")]
        public string InvPrefix
        {
            // Text setting with no format rule in this class, saved and fetched with trailing
            // spaces trimmed.
            get { return GetProperty(InvPrefixProperty); }
            set { SetProperty(InvPrefixProperty, value); }
        }


        /// <summary>
        /// Syntax: UpdateConvRate
        /// </summary>
        [CellInfo(GroupName = "Behaviors", ControlType = CtrlType.CHECK_BOX, Tips = "Update convertion rate for receivables instalments transactions")]
        public bool UpdateConvRate
        {
            // The backing property is a string. The getter turns the stored text into a bool
            // through ToBoolean, and the setter stores "Y" for true and "N" for false. Every bool
            // setting in this class follows this same pattern.
            get { return GetProperty(UpdateConvRateProperty).ToBoolean(); }
            // Writing through the setter always leaves "Y" or "N" in the backing store. The insert
            // code writes that raw text into the XML, so the stored form of every flag is this
            // one-letter code.
            set { SetProperty(UpdateConvRateProperty, value ? "Y" : "N"); }
        }


        /// <summary>
        /// Syntax: ShowFeatures
        /// </summary>
        [CellInfo(GroupName = "Behaviors", ControlType = CtrlType.CHECK_BOX, Tips = "Show features in property function (3.5 only)", Hidden = true)]
        public bool ShowFeatures
        {
            // Marked Hidden in CellInfo, yet it is still created, fetched and saved like the
            // visible flags.
            get { return GetProperty(ShowFeaturesProperty).ToBoolean(); }
            set { SetProperty(ShowFeaturesProperty, value ? "Y" : "N"); }
        }


        /// <summary>
        /// Syntax: ShowImages
        /// </summary>
        [CellInfo(GroupName = "Behaviors", ControlType = CtrlType.CHECK_BOX, Tips = "Show images in property function (3.5 only)", Hidden = true)]
        public bool ShowImages
        {
            get { return GetProperty(ShowImagesProperty).ToBoolean(); }
            set { SetProperty(ShowImagesProperty, value ? "Y" : "N"); }
        }


        /// <summary>
        /// Syntax: AlwaysUpdateContractList
        /// </summary>
        [CellInfo(GroupName = "Behaviors", Tips = "(3.5 Only). When user create a journal for RE Ledger. the contract list and property list, which is not updated may raise an exception that the contract does not exists. This option will invalidate the lists when start a new journal.", Hidden = true)]
        public bool AlwaysUpdateContractList
        {
            // Another Hidden flag. It follows the same "Y"/"N" storage as UpdateConvRate and is
            // still saved and fetched with the other settings.
            get { return GetProperty(AlwaysUpdateContractListProperty).ToBoolean(); }
            set { SetProperty(AlwaysUpdateContractListProperty, value ? "Y" : "N"); }
        }


        /// <summary>
        /// Syntax: RedExtDesc0
        /// </summary>
        [CellInfo(Hidden = true)]
        public string RedExtDesc0
        {
            // Hidden text setting that still takes part in create, fetch and save exactly like the
            // visible ones.
            get { return GetProperty(RedExtDesc0Property); }
            set { SetProperty(RedExtDesc0Property, value); }
        }


        /// <summary>
        /// Syntax: RedExtDate0
        /// </summary>
        [CellInfo(Hidden = true)]
        public string RedExtDate0
        {
            get { return GetProperty(RedExtDate0Property); }
            set { SetProperty(RedExtDate0Property, value); }
        }


        /// <summary>
        /// Syntax: TaxRate
        /// </summary>
        [CellInfo(GroupName = "Rules", Tips = "Default Tax rate for calculation tax for each installment transaction. Ex: 10 or 10G (gross) ")]
        public string TaxRate
        {
            // Kept as raw text, so a value such as "10" or "10G" from the tip is stored unchanged.
            // No parsing of the rate or of a trailing letter happens in this class.
            get { return GetProperty(TaxRateProperty); }
            set { SetProperty(TaxRateProperty, value); }
        }


        /// <summary>
        /// Syntax: MaintenanceFeeRate
        /// </summary>
        [CellInfo(GroupName = "Rules", Tips = "Maintenance Fee Rate (by default = 2% of the contract amount). Set '-' means no charge for mainternance")]
        public string MaintenanceFeeRate
        {
            // Raw text as well, so a '-' entry is stored as the literal character. This class does
            // not interpret it.
            get { return GetProperty(MaintenanceFeeRateProperty); }
            set { SetProperty(MaintenanceFeeRateProperty, value); }
        }


        /// <summary>
        /// Syntax: CollectionJournalType
        /// </summary>
        [CellInfo("REJD", CellDataType.String, "", JALRATO.Helper.CtrlType.TEXTBOX, GroupName = "Rules", Tips = "Collection Journal Type is used for automatic collection. If more than one is defined, then user will select at runtime")]
        public string CollectionJournalType
        {
            get { return GetProperty(CollectionJournalTypeProperty); }
            set { SetProperty(CollectionJournalTypeProperty, value); }
        }


        /// <summary>
        /// Syntax: RoughMode
        /// </summary>
        [CellInfo(ControlType = CtrlType.COMBO, GroupName = "Rules", Tips = "0 - No rought/1 - Rough Journal by Default/ 2- User select Rough mode", InputOptions = "0=No rough book&1=Rough Journal by Default&2=User select Rough mode")]
        public string RoughMode
        {
            // The combo offers "0", "1" and "2", but the value is kept as free text.
            // DataPortal_Create sets it to an empty string, which is none of the three options.
            get { return GetProperty(RoughModeProperty); }
            set { SetProperty(RoughModeProperty, value); }
        }


        /// <summary>
        /// Syntax: InvoiceDecimalPlace
        /// </summary>
        [CellInfo(GroupName = "Invoicing"
            , Tips = "0->2. This affect the rounding of Sale Invoice Value")]
        public string InvoiceDecimalPlace
        {
            // The backing store is a SmartInt32 exposed as text. GetPropertyConvert and
            // SetPropertyConvert convert between the two on every read and write, so the empty
            // string assigned in DataPortal_Create also passes through that conversion.
            get { return GetPropertyConvert<SmartInt32, string>(InvoiceDecimalPlaceProperty); }
            // Because the stored type is SmartInt32, AddInsertParameters writes this value as the
            // SmartInt32 object, not through TrimEnd like the string settings.
            set { SetPropertyConvert<SmartInt32, string>(InvoiceDecimalPlaceProperty, value); }
        }


        /// <summary>
        /// Syntax: ConvertedInvoiceTemplate
        /// </summary>
        [CellInfo(GroupName = "Invoicing"
            , Tips = "This template will be used for printing converted e-invoice")]
        public string ConvertedInvoiceTemplate
        {
            get { return GetProperty(ConvertedInvoiceTemplateProperty); }
            set { SetProperty(ConvertedInvoiceTemplateProperty, value); }
        }


        /// <summary>
        /// Syntax: CancelInvoiceTemplate
        /// </summary>
        [CellInfo(GroupName = "Invoicing"
            , Tips = "This template will be used for printing the cancelled e-invoice")]
        public string CancelInvoiceTemplate
        {
            get { return GetProperty(CancelInvoiceTemplateProperty); }
            set { SetProperty(CancelInvoiceTemplateProperty, value); }
        }


        /// <summary>
        /// Syntax: UseCloudInvoiceNumbering
        /// </summary>
        [CellInfo(GroupName = "Invoicing", ControlType = CtrlType.CHECK_BOX
            , Tips = "If your company registered to JALRATO e-Invoicing service. Turn this option ON in case you have more than one billing site. All your site will use a single source of invoice numbers in the cloud, although they are not connected together.")]
        public bool UseCloudInvoiceNumbering
        {
            // Stored as "Y"/"N" like the other flags. Only the stored flag is handled here.
            get { return GetProperty(UseCloudInvoiceNumberingProperty).ToBoolean(); }
            set { SetProperty(UseCloudInvoiceNumberingProperty, value ? "Y" : "N"); }
        }


        /// <summary>
        /// Syntax: InvoiceCustomerEmail
        /// </summary>
        [CellInfo(GroupName = "Notification", ControlType = JALRATO.Helper.CtrlType.MEMO
            , Tips = "Field contains customer email in invoice Sugest to use the Field Notes")]
        public string InvoiceCustomerEmail
        {
            get { return GetProperty(InvoiceCustomerEmailProperty); }
            set { SetProperty(InvoiceCustomerEmailProperty, value); }
        }


        /// <summary>
        /// Syntax: SuspendInvoiceNotification
        /// </summary>
        [CellInfo(GroupName = "Notification", ControlType = JALRATO.Helper.CtrlType.CHECK_BOX
            , Tips = "Do not send invoices to customer after release them.")]
        public bool SuspendInvoiceNotification
        {
            // Stored as "Y"/"N". Only the flag itself is kept in this class.
            get { return GetProperty(SuspendInvoiceNotificationProperty).ToBoolean(); }
            set { SetProperty(SuspendInvoiceNotificationProperty, value ? "Y" : "N"); }
        }


        /// <summary>
        /// Syntax: LinkDocToSignedInvoice
        /// </summary>
        [CellInfo(GroupName = "Invoicing", ControlType = CtrlType.CHECK_BOX
            , Tips = "After sign and releasing an invoice, link the signed pdf file to the related invoice record")]
        public bool LinkDocToSignedInvoice
        {
            get { return GetProperty(LinkDocToSignedInvoiceProperty).ToBoolean(); }
            set { SetProperty(LinkDocToSignedInvoiceProperty, value ? "Y" : "N"); }
        }

        /// <summary>
        /// Syntax: CheckSumTaxCode
        /// </summary>
        [CellInfo(GroupName = "Invoicing", ControlType = CtrlType.CHECK_BOX
            , Tips = "When user enter a Tax Code in sales invoice, program will run the check sum on the entered tax code")]
        public bool CheckSumTaxCode
        {
            get { return GetProperty(CheckSumTaxCodeProperty).ToBoolean(); }
            set { SetProperty(CheckSumTaxCodeProperty, value ? "Y" : "N"); }
        }


        /// <summary>
        /// Syntax: BankPaymentForAmountGreater
        /// </summary>
        [CellInfo(GroupName = "Invoicing"
            , Tips = "Check the Payment method must equal CK if amount > this value (default is 20 mil)")]
        public string BankPaymentForAmountGreater
        {
            // The backing store is a SmartFloat exposed as text through conversion.
            // AddInsertParameters reads it through this public getter, so the XML receives the
            // converted string form, not the raw SmartFloat.
            get { return GetPropertyConvert<SmartFloat, string>(BankPaymentForAmountGreaterProperty); }
            set { SetPropertyConvert<SmartFloat, string>(BankPaymentForAmountGreaterProperty, value); }
        }


        /// <summary>
        /// Syntax: AllowsEmptyInvoice
        /// </summary>
        [CellInfo(GroupName = "Invoicing", ControlType = CtrlType.CHECK_BOX
            , Tips = "Allows user to create an empty invoice")]
        public bool AllowsEmptyInvoice
        {
            get { return GetProperty(AllowsEmptyInvoiceProperty).ToBoolean(); }
            set { SetProperty(AllowsEmptyInvoiceProperty, value ? "Y" : "N"); }
        }


        /// <summary>
        /// Syntax: CheckInvoiceDateWhenIssue
        /// </summary>
        [CellInfo(GroupName = "Invoicing", ControlType = CtrlType.CHECK_BOX
            , Tips = "When user issue an invoice the invoice date will be check with the previous one to prevent the back date issuing")]
        public bool CheckInvoiceDateWhenIssue
        {
            get { return GetProperty(CheckInvoiceDateWhenIssueProperty).ToBoolean(); }
            set { SetProperty(CheckInvoiceDateWhenIssueProperty, value ? "Y" : "N"); }
        }


        /// <summary>
        /// Syntax: INPField
        /// </summary>
        [CellInfo(GroupName = "Invoicing", ControlType = CtrlType.MEMO
            , Tips = "This field will be used for keeping the INP profile in the invoice header. Lanletec uses this profile for assigning the invoice number during issuing.")]
        public string INPField
        {
            // Free-text memo setting, saved and fetched with trailing spaces trimmed like the
            // other strings.
            get { return GetProperty(INPFieldProperty); }
            set { SetProperty(INPFieldProperty, value); }
        }


        /// <summary>
        /// Syntax: CreateNewEventUrl
        /// </summary>
        [CellInfo("CLS", CellDataType.String, "", JALRATO.Helper.CtrlType.TEXTBOX, GroupName = "Events", Tips = "When user create a New Event (PVE). Program will ask user to select an event type from the list. This URL, if setup, will define the selection list")]
        public string CreateNewEventUrl
        {
            // Text setting stored as entered. No check that it is a well-formed URL happens here.
            get { return GetProperty(CreateNewEventUrlProperty); }
            set { SetProperty(CreateNewEventUrlProperty, value); }
        }


        /// <summary>
        /// Syntax: MatchingFields
        /// </summary>
        [CellInfo(GroupName = "Allocation", ControlType = JALRATO.Helper.CtrlType.MEMO
            , Tips = "Transaction matching will use those fields for automatic allocation. If you need the matchingkey calculated exactly as your formula, add = sign before expression. Otherwise, the matchingkey is a concatenate string of all listed fields here")]
        public string MatchingFields
        {
            // Memo text kept as one string. Any leading '=' mentioned in the tip is stored
            // unchanged and not evaluated here.
            get { return GetProperty(MatchingFieldsProperty); }
            set { SetProperty(MatchingFieldsProperty, value); }
        }


        /// <summary>
        /// Syntax: AdjustProjectionWithActual
        /// </summary>
        [CellInfo(GroupName = "Projection", ControlType = CtrlType.CHECK_BOX
            , Tips = "Funtion Generate Receivable will keep the generated transaction un-modified. All the difference will be adjust to the next non-generated transaction")]
        public bool AdjustProjectionWithActual
        {
            // Flag stored as "Y"/"N" like the others.
            get { return GetProperty(AdjustProjectionWithActualProperty).ToBoolean(); }
            set { SetProperty(AdjustProjectionWithActualProperty, value ? "Y" : "N"); }
        }


        /// <summary>
        /// Syntax: SplitJournalImportBy
        /// </summary>
        [CellInfo(GroupName = "Journal Import", ControlType = JALRATO.Helper.CtrlType.MEMO
            , Tips = "When import to ledger with Journal Import function. We may need to split data and post to different journal. This field define the data column, using for splitting journals. Example: JrnalType")]
        public string SplitJournalImportBy
        {
            // Memo text naming a data column, stored as given.
            get { return GetProperty(SplitJournalImportByProperty); }
            set { SetProperty(SplitJournalImportByProperty, value); }
        }
             
        /// <summary>
        /// Place for additional shared business rules
        /// </summary>
        private void AddSharedCommonRules()
        {
        }

        #endregion



        #region Data Portal
        /// <summary>
        /// Adds the required and regular expression rules of the schema fields
        /// </summary>
        protected override void AddBusinessRules()
        {
            // Lets CSLA register its base rules first, before the schema-driven rules are added.
            base.AddBusinessRules();
            // Walks the schema field list for RED. Each field's PropertyName must match a property
            // registered in this class, because FieldManager.GetRegisteredProperty looks it up by
            // that name.
            foreach (Field f in ClassSchema<RED>._fieldList.Values)
            {
                // A field marked Required gets a CSLA Required rule, so an empty value makes the
                // object invalid and IsSavable false.
                if (f.Required)
                {
                    BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(f.PropertyName)));
                };
                // A non-empty regex pattern adds a RegExMatch rule. A field can carry both a
                // Required and a RegExMatch rule at the same time.
                if (!string.IsNullOrEmpty(f.RegexPattern))
                {
                    BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(f.PropertyName), f.RegexPattern));
                }
            }
            // Shared rules are added last, after all schema rules.
            AddSharedCommonRules();
        }



        /// <summary>
        /// Get DTB, the default database
        /// </summary>
        /// <returns></returns>
        private static string GetDTB()
        {
            // Returns the current business entity code. NewRED and FetchRED put it into
            // Criteria.DB, which then becomes DTB.
            return EntityInfo.CurrentBECode;
        }

        /// <summary>
        /// Parameterless create, run locally. It is reached by DataPortal.Create&lt;RED&gt;() in
        /// Fetch(Dictionary) and leaves every property at its registered default, without the empty
        /// values and rule check that DataPortal_Create applies.
        /// </summary>
        [Csla.RunLocal]
        [Create]
        private void Create()
        {
        }

        /// <summary>
        /// Creates a new object for the current business entity through
        /// DataPortal_Create(Criteria). All settings start empty or false, and rules are checked
        /// once.
        /// </summary>
        public static RED NewRED()
        {
            return DataPortal.Create<RED>(new Criteria() { DB = GetDTB() });
        }

        /// <summary>
        /// Chooses the REST path or the database path for this type. Either way the result is a
        /// RED, and on the REST path a missing record falls back to a new one.
        /// </summary>
        public static RED FetchRED()
        {
            // The same switch is tested again in SaveBOAsync, so an object is saved through the
            // same path it was fetched through, as long as the configuration does not change in
            // between.
            if (AppConfig.UseAPIDataPortal(typeof(RED)))
            {
                return APIDataPortalFetch(new Criteria() { DB = GetDTB() });
            }
            else
            {
                // The data portal runs DataPortal_Fetch and marks the result as old, so a later
                // save goes to DataPortal_Update.
                return DataPortal.Fetch<RED>(new Criteria() { DB = GetDTB() });
            }
        }

        /// <summary>
        /// Returns an empty string without touching storage or the cache.
        /// </summary>
        public static string DeleteRED()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns true unconditionally. GetRED always yields an object, whether fetched, mapped or
        /// newly created.
        /// </summary>
        public static bool Exists()
        {
            return true;
        }

        /// <summary>
        /// Validates, commits pending edits, saves through the configured path and then clears the
        /// cache. The object returned is the result of the save, which can be a different instance
        /// from the one called on, so callers should keep using the returned value.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // An unchanged object is rejected before any save is attempted.
            if (!IsDirty)
            {
                // The "not dirty" warning is raised through ExceptionThower.WarningAndStop before
                // the savable check, so an unchanged object gets this message rather than the
                // generic one.
                ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            }
            // IsSavable also covers broken rules, for example a Required field left empty after
            // DataPortal_Create.
            if (!IsSavable)
            {
                ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));
            };
            // ApplyEdit commits any open BeginEdit level. CSLA refuses to save an object that is
            // still being edited, so this step must come before the save.
            ApplyEdit();
            IEditable ret = this;
            if (AppConfig.UseAPIDataPortal(typeof(RED)))
            {
                // REST path. The result is rebuilt from the server's reply, or, if the reply
                // carries no data, it is this same object.
                ret = await APIDataPortalPostAsync(this);
            }
            else
            {
                // Database path. CSLA runs DataPortal_Update for an existing object or
                // DataPortal_Insert for a new one, and both end in the same insert/update command.
                ret = await base.SaveAsync();
            }
            // Clears the static cache instead of storing ret in it, so the next GetRED fetches the
            // stored values again.
            InvalidateCache();
            return ret;
        }

        /// <summary>
        /// For versioning purpose only
        /// </summary>
        public Task<RED> CopyBOAsync()
        {
            // Returns this same instance wrapped in a completed task. No copy is made, so changes
            // made through the result also change the original.
            return Task.FromResult(this);
        }


        /// <summary>
        /// Same call as NewRED but with a caller-supplied criteria. It goes through
        /// DataPortal_Create(Criteria).
        /// </summary>
        private static RED APIDataPortalCreate(Criteria criteria)
        {
            return DataPortal.Create<RED>(criteria);
        }

        /// <summary>
        /// Reads the settings through the REST command instead of the database.
        /// </summary>
        private static RED APIDataPortalFetch(Criteria criteria)
        {
            // The second argument is null, so the request carries only the command name. The
            // business entity code is not sent from here.
            APIBOReader dataReader = RESTDataPortal.Fetch<APIBOReader>(RED.APICommand, null);
            // A null reader or null Data means nothing came back. In that case a fresh object from
            // NewRED is returned, which is new and will be inserted on its first save.
            if (dataReader != null && dataReader.Data != null)
            {
                RED ret = Fetch(dataReader.Data);
                // Mapping goes through property setters, which mark the object dirty. MarkOld
                // clears that and marks the object as existing, so it is neither new nor dirty
                // until the user edits it.
                ret.MarkOld();
                return ret;
            }
            else
            {
                return NewRED();
            }
        }

        /// <summary>
        /// Builds a RED from a name/value dictionary. The object starts from the parameterless
        /// Create, so any key that is missing leaves that property at its registered default.
        /// </summary>
        private static RED Fetch(Dictionary<string, object> pDic)
        {
            RED ret = Csla.DataPortal.Create<RED>();
            // The final true argument suppresses mapping exceptions, so keys that match no
            // property, or values that fail to convert, are skipped without stopping the rest of
            // the mapping.
            Csla.Data.DataMapper.Map(pDic, ret, true);
            return ret;
        }

        /// <summary>
        /// Sends the object to the REST command. When the server returns data, a new object is
        /// built from it, marked old, and the server's message is shown.
        /// </summary>
        private static async Task<RED> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            // The whole business object is handed to RESTDataPortal.SaveAsync. How it is
            // serialized is decided there.
            APIBOReader dataReader = await RESTDataPortal.SaveAsync(RED.APICommand, pBO);
            if (dataReader != null && dataReader.Data != null)
            {
                RED ret = Fetch(dataReader.Data);
                ret.MarkOld();
                // The alert is raised only when data came back. An empty reply returns the
                // original object without any alert.
                AlertService.Alert(dataReader.Message);
                return ret;
            }
            else
                return pBO as RED;
        }

        /// <summary>
        /// Returns an empty string in a completed task without calling the REST command.
        /// </summary>
        private static Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            return Task.FromResult("");
        }

        /// <summary>
        /// Creates a new object for the business entity in criteria.DB. It sets every setting to an
        /// empty string or false, then evaluates all rules once.
        /// </summary>
        [Csla.RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Inside BypassPropertyChecks, the public setters skip per-assignment rule checks and
            // authorization, so the many assignments below do not each trigger validation.
            using (BypassPropertyChecks)
            {
                {
                    // DTB comes from the criteria, which NewRED fills with the current business
                    // entity code. GetRED compares this value later.
                    DTB = criteria.DB;
                {
                    FromPeriod = string.Empty;
                    ToPeriod = string.Empty;
                    FromDate = string.Empty;
                    ToDate = string.Empty;
                    ProformaInterface = string.Empty;
                    SaleInvInterface = string.Empty;
                    CjInterface = string.Empty;
                    ProformaSeq = string.Empty;
                    InvPrefix = string.Empty;
                    // Assigning false through the setter stores "N", so a new object already holds
                    // the one-letter form that AddInsertParameters writes out.
                    UpdateConvRate = false;
                    ShowFeatures = false;
                    ShowImages = false;
                    AlwaysUpdateContractList = false;
                    RedExtDesc0 = string.Empty;
                    RedExtDate0 = string.Empty;
                    TaxRate = string.Empty;
                    MaintenanceFeeRate = string.Empty;
                    CollectionJournalType = string.Empty;
                    RoughMode = string.Empty;
                    // The empty string goes through SetPropertyConvert into the SmartInt32 backing
                    // store, not into a plain string.
                    InvoiceDecimalPlace = string.Empty;
                    ConvertedInvoiceTemplate = string.Empty;
                    CancelInvoiceTemplate = string.Empty;
                    UseCloudInvoiceNumbering = false;
                    InvoiceCustomerEmail = string.Empty;
                    SuspendInvoiceNotification = false;
                    LinkDocToSignedInvoice = false;
                    CheckSumTaxCode = false;
                    // The empty string is converted into the SmartFloat backing store, just like
                    // InvoiceDecimalPlace.
                    BankPaymentForAmountGreater = string.Empty;
                    AllowsEmptyInvoice = false;
                    CheckInvoiceDateWhenIssue = false;
                    INPField = string.Empty;
                    CreateNewEventUrl = string.Empty;
                    MatchingFields = string.Empty;
                    AdjustProjectionWithActual = false;
                    SplitJournalImportBy = string.Empty;
                }
                }
            }
            // Rules were skipped inside the bypass block, so they are checked here once. This
            // fills the broken-rule list, and IsValid and IsSavable then reflect any Required or
            // pattern rule that the empty values fail.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Invoked by DataPortal.Fetch on the database path. It loads the single settings row into
        /// this fresh instance.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB must be set before ExecuteFetch, because the fetch command is built from it.
            DTB = criteria.DB;
            // The connection is disposed when the fetch ends, whether or not reading succeeded.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Runs the fetch command for this business entity and table, then hands the reader to
        /// FetchObject.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            // The key text is criteria.ToString(), which returns EntityInfo.CurrentBECode at call
            // time, not criteria.DB. In the factory paths both hold the same code.
            using (var cm = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString()))
            {
                // SafeDataReader returns an empty string for a database null in GetString, so a
                // null PSM_DATA ends up as empty text below.
                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }

        }
        /// <summary>
        /// Reads at most the first row. With no row, every setting keeps its registered default and
        /// DTB stays as set by DataPortal_Fetch.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            if(dr.Read())
            {
                // Assignments bypass rule checks, and nothing re-checks rules after the fetch, so
                // broken rules are not evaluated during loading.
                using (BypassPropertyChecks)
                {
                    // Trailing spaces are trimmed so that padding on a fixed-width column does not
                    // stop the text from decompressing and parsing.
                    var pbsData = dr.GetString("PSM_DATA").TrimEnd();
                    // An empty blob skips all parsing, so the object stays at its defaults without
                    // raising an error.
                    if (!string.IsNullOrEmpty(pbsData))
                    {
                        try
                        {
                            // The stored text is decompressed and then parsed as XML. Each setting
                            // is read from a child element whose name comes from GuessFieldName,
                            // the same mapping AddInsertParameters uses when writing.
                            XElement ele = XElement.Parse(Compressor.Decompress(pbsData));
                            // String settings are trimmed on the right after reading, matching the
                            // TrimEnd applied when they are saved.
                            FromPeriod= ele.GetString("FromPeriod".GuessFieldName()).TrimEnd();
                            ToPeriod= ele.GetString("ToPeriod".GuessFieldName()).TrimEnd();
                            FromDate= ele.GetString("FromDate".GuessFieldName()).TrimEnd();
                            ToDate= ele.GetString("ToDate".GuessFieldName()).TrimEnd();
                            ProformaInterface= ele.GetString("ProformaInterface".GuessFieldName()).TrimEnd();
                            SaleInvInterface= ele.GetString("SaleInvInterface".GuessFieldName()).TrimEnd();
                            CjInterface= ele.GetString("CjInterface".GuessFieldName()).TrimEnd();
                            ProformaSeq= ele.GetString("ProformaSeq".GuessFieldName()).TrimEnd();
                            InvPrefix= ele.GetString("InvPrefix".GuessFieldName()).TrimEnd();
                            // A flag is read as text and passed through ToBoolean, and the bool
                            // setter stores "Y" or "N" again. A flag stored as "Y" therefore comes
                            // back as "Y" after the round trip.
                            UpdateConvRate= ele.GetString("UpdateConvRate".GuessFieldName()).ToBoolean();
                            ShowFeatures= ele.GetString("ShowFeatures".GuessFieldName()).ToBoolean();
                            ShowImages= ele.GetString("ShowImages".GuessFieldName()).ToBoolean();
                            AlwaysUpdateContractList= ele.GetString("AlwaysUpdateContractList".GuessFieldName()).ToBoolean();
                            RedExtDesc0= ele.GetString("RedExtDesc0".GuessFieldName()).TrimEnd();
                            RedExtDate0= ele.GetString("RedExtDate0".GuessFieldName()).TrimEnd();
                            TaxRate= ele.GetString("TaxRate".GuessFieldName()).TrimEnd();
                            MaintenanceFeeRate= ele.GetString("MaintenanceFeeRate".GuessFieldName()).TrimEnd();
                            CollectionJournalType= ele.GetString("CollectionJournalType".GuessFieldName()).TrimEnd();
                            RoughMode= ele.GetString("RoughMode".GuessFieldName()).TrimEnd();
                            // This assignment passes through SetPropertyConvert, turning the text
                            // back into the SmartInt32 backing store.
                            InvoiceDecimalPlace= ele.GetString("InvoiceDecimalPlace".GuessFieldName()).TrimEnd();
                            ConvertedInvoiceTemplate= ele.GetString("ConvertedInvoiceTemplate".GuessFieldName()).TrimEnd();
                            CancelInvoiceTemplate= ele.GetString("CancelInvoiceTemplate".GuessFieldName()).TrimEnd();
                            UseCloudInvoiceNumbering= ele.GetString("UseCloudInvoiceNumbering".GuessFieldName()).ToBoolean();
                            InvoiceCustomerEmail= ele.GetString("InvoiceCustomerEmail".GuessFieldName()).TrimEnd();
                            SuspendInvoiceNotification= ele.GetString("SuspendInvoiceNotification".GuessFieldName()).ToBoolean();
                            LinkDocToSignedInvoice= ele.GetString("LinkDocToSignedInvoice".GuessFieldName()).ToBoolean();
                            CheckSumTaxCode= ele.GetString("CheckSumTaxCode".GuessFieldName()).ToBoolean();
                            // This assignment passes through SetPropertyConvert into the
                            // SmartFloat backing store.
                            BankPaymentForAmountGreater= ele.GetString("BankPaymentForAmountGreater".GuessFieldName()).TrimEnd();
                            AllowsEmptyInvoice= ele.GetString("AllowsEmptyInvoice".GuessFieldName()).ToBoolean();
                            CheckInvoiceDateWhenIssue= ele.GetString("CheckInvoiceDateWhenIssue".GuessFieldName()).ToBoolean();
                            INPField= ele.GetString("INPField".GuessFieldName()).TrimEnd();
                            CreateNewEventUrl= ele.GetString("CreateNewEventUrl".GuessFieldName()).TrimEnd();
                            MatchingFields= ele.GetString("MatchingFields".GuessFieldName()).TrimEnd();
                            AdjustProjectionWithActual= ele.GetString("AdjustProjectionWithActual".GuessFieldName()).ToBoolean();
                            SplitJournalImportBy= ele.GetString("SplitJournalImportBy".GuessFieldName()).TrimEnd();
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }
            }
        }



        /// <summary>
        /// The database insert path. DataPortal_Update also ends here, so inserting and updating
        /// run the same code.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // The connection is opened and disposed around the single command.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }
        /// <summary>
        /// Syntax: void ExecuteInsert(IDbConnection cn)
        /// </summary> 
        private void ExecuteInsert(IDbConnection cn)
        {
            // One command serves both new and existing records, which is why DataPortal_Update
            // simply calls DataPortal_Insert.
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Packs every setting into an XML element named "d" and binds the row-level parameters.
        /// The element names must stay in step with the names FetchObject reads, because both sides
        /// derive them through GuessFieldName.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            // The root element name "d" is not read back by FetchObject; only its children matter.
            XElement pbs = new XElement("d");
            // TrimEnd is called on each string value, so every string setting must be non-null at
            // this point. DataPortal_Create and FetchObject always leave them at least as empty
            // text.
            pbs.AddWithValue("FromPeriod".GuessFieldName(), ReadProperty(FromPeriodProperty).TrimEnd());
            pbs.AddWithValue("ToPeriod".GuessFieldName(), ReadProperty(ToPeriodProperty).TrimEnd());
            pbs.AddWithValue("FromDate".GuessFieldName(), ReadProperty(FromDateProperty).TrimEnd());
            pbs.AddWithValue("ToDate".GuessFieldName(), ReadProperty(ToDateProperty).TrimEnd());
            pbs.AddWithValue("ProformaInterface".GuessFieldName(), ReadProperty(ProformaInterfaceProperty).TrimEnd());
            pbs.AddWithValue("SaleInvInterface".GuessFieldName(), ReadProperty(SaleInvInterfaceProperty).TrimEnd());
            pbs.AddWithValue("CjInterface".GuessFieldName(), ReadProperty(CjInterfaceProperty).TrimEnd());
            pbs.AddWithValue("ProformaSeq".GuessFieldName(), ReadProperty(ProformaSeqProperty).TrimEnd());
            pbs.AddWithValue("InvPrefix".GuessFieldName(), ReadProperty(InvPrefixProperty).TrimEnd());
            // For flags, ReadProperty returns the raw "Y"/"N" backing text, not a bool, so the
            // stored form matches what the setters write.
            pbs.AddWithValue("UpdateConvRate".GuessFieldName(), ReadProperty(UpdateConvRateProperty).TrimEnd());
            pbs.AddWithValue("ShowFeatures".GuessFieldName(), ReadProperty(ShowFeaturesProperty).TrimEnd());
            pbs.AddWithValue("ShowImages".GuessFieldName(), ReadProperty(ShowImagesProperty).TrimEnd());
            pbs.AddWithValue("AlwaysUpdateContractList".GuessFieldName(), ReadProperty(AlwaysUpdateContractListProperty).TrimEnd());
            pbs.AddWithValue("RedExtDesc0".GuessFieldName(), ReadProperty(RedExtDesc0Property).TrimEnd());
            pbs.AddWithValue("RedExtDate0".GuessFieldName(), ReadProperty(RedExtDate0Property).TrimEnd());
            pbs.AddWithValue("TaxRate".GuessFieldName(), ReadProperty(TaxRateProperty).TrimEnd());
            pbs.AddWithValue("MaintenanceFeeRate".GuessFieldName(), ReadProperty(MaintenanceFeeRateProperty).TrimEnd());
            pbs.AddWithValue("CollectionJournalType".GuessFieldName(), ReadProperty(CollectionJournalTypeProperty).TrimEnd());
            pbs.AddWithValue("RoughMode".GuessFieldName(), ReadProperty(RoughModeProperty).TrimEnd());
            // Written without TrimEnd because the backing value is a SmartInt32, not a string.
            pbs.AddWithValue("InvoiceDecimalPlace".GuessFieldName(), ReadProperty(InvoiceDecimalPlaceProperty));
            pbs.AddWithValue("ConvertedInvoiceTemplate".GuessFieldName(), ReadProperty(ConvertedInvoiceTemplateProperty).TrimEnd());
            pbs.AddWithValue("CancelInvoiceTemplate".GuessFieldName(), ReadProperty(CancelInvoiceTemplateProperty).TrimEnd());
            pbs.AddWithValue("UseCloudInvoiceNumbering".GuessFieldName(), ReadProperty(UseCloudInvoiceNumberingProperty).TrimEnd());
            pbs.AddWithValue("InvoiceCustomerEmail".GuessFieldName(), ReadProperty(InvoiceCustomerEmailProperty).TrimEnd());
            pbs.AddWithValue("SuspendInvoiceNotification".GuessFieldName(), ReadProperty(SuspendInvoiceNotificationProperty).TrimEnd());
            pbs.AddWithValue("LinkDocToSignedInvoice".GuessFieldName(), ReadProperty(LinkDocToSignedInvoiceProperty).TrimEnd());
            pbs.AddWithValue("CheckSumTaxCode".GuessFieldName(), ReadProperty(CheckSumTaxCodeProperty).TrimEnd());
            // Read through the public getter, so the SmartFloat is written in its converted string
            // form.
            pbs.AddWithValue("BankPaymentForAmountGreater".GuessFieldName(), BankPaymentForAmountGreater);
            pbs.AddWithValue("AllowsEmptyInvoice".GuessFieldName(), ReadProperty(AllowsEmptyInvoiceProperty).TrimEnd());
            pbs.AddWithValue("CheckInvoiceDateWhenIssue".GuessFieldName(), ReadProperty(CheckInvoiceDateWhenIssueProperty).TrimEnd());
            pbs.AddWithValue("INPField".GuessFieldName(), ReadProperty(INPFieldProperty).TrimEnd());
            pbs.AddWithValue("CreateNewEventUrl".GuessFieldName(), ReadProperty(CreateNewEventUrlProperty).TrimEnd());
            pbs.AddWithValue("MatchingFields".GuessFieldName(), ReadProperty(MatchingFieldsProperty).TrimEnd());
            pbs.AddWithValue("AdjustProjectionWithActual".GuessFieldName(), ReadProperty(AdjustProjectionWithActualProperty).TrimEnd());
            pbs.AddWithValue("SplitJournalImportBy".GuessFieldName(), ReadProperty(SplitJournalImportByProperty).TrimEnd());
            // The row is identified by the business entity code in DTB. The same code also goes
            // into @KEY_FIELDS, while PBS_TB supplies the table code.
            cm.Parameters.AddWithValue("@PBS_DB", DTB);
            cm.Parameters.AddWithValue("@PBS_TB", PBS_TB);
            cm.Parameters.AddWithValue("@KEY_FIELDS", DTB);
            // The lookup column is always written as an empty string.
            cm.Parameters.AddWithValue("@LOOKUP", String.Empty);
            // The update stamp is today's date converted by ToSunDate, so two saves on the same
            // day record the same value.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            // The whole XML text of the settings goes into the single PSM_DATA parameter.
            cm.Parameters.AddWithValue("@PSM_DATA", pbs.ToString());
        }



        /// <summary>
        /// No separate update statement is used; the insert/update command replaces the row's data.
        /// </summary>
        protected override void DataPortal_Update()
        {
            DataPortal_Insert();
        }

        /// <summary>
        /// Deletes the settings row for the business entity and table. The key text comes from
        /// criteria.ToString(), the current business entity code at call time.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.Get_RFMSC_DeleteCommand(criteria.DB, PBS_TB, criteria.ToString()))
                {
                    cm.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Criteria for create, fetch and delete. Its DB value is filled by the factory methods
        /// with the current business entity code.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<RED.Criteria>
        {
            /// <summary>
            /// Always returns a new, empty dictionary whose keys compare without regard to case.
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Returns the current business entity code, not the DB value stored in the criteria.
            /// The fetch and delete commands use this text as their key.
            /// </summary>
            public override string ToString()
            {
                return EntityInfo.CurrentBECode;
            }
        }

        #endregion

        #region Field Properties and methods

        /// <summary>
        /// used to identify db
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);

        /// <summary>
        /// Syntax: FromPeriod
        /// </summary> 
        public static readonly PropertyInfo<string> FromPeriodProperty = RegisterProperty<string>(c => c.FromPeriod);

        /// <summary>
        /// Syntax: ToPeriod
        /// </summary> 
        public static readonly PropertyInfo<string> ToPeriodProperty = RegisterProperty<string>(c => c.ToPeriod);

        /// <summary>
        /// Syntax: FromDate
        /// </summary> 
        public static readonly PropertyInfo<string> FromDateProperty = RegisterProperty<string>(c => c.FromDate);

        /// <summary>
        /// Syntax: ToDate
        /// </summary> 
        public static readonly PropertyInfo<string> ToDateProperty = RegisterProperty<string>(c => c.ToDate);

        /// <summary>
        /// Syntax: ProformaInterface
        /// </summary> 
        public static readonly PropertyInfo<string> ProformaInterfaceProperty = RegisterProperty<string>(c => c.ProformaInterface);

        /// <summary>
        /// Syntax: SaleInvInterface
        /// </summary> 
        public static readonly PropertyInfo<string> SaleInvInterfaceProperty = RegisterProperty<string>(c => c.SaleInvInterface);

        /// <summary>
        /// Syntax: CjInterface
        /// </summary> 
        public static readonly PropertyInfo<string> CjInterfaceProperty = RegisterProperty<string>(c => c.CjInterface);

        /// <summary>
        /// Syntax: ProformaSeq
        /// </summary> 
        public static readonly PropertyInfo<string> ProformaSeqProperty = RegisterProperty<string>(c => c.ProformaSeq);

        /// <summary>
        /// Syntax: InvPrefix
        /// </summary> 
        public static readonly PropertyInfo<string> InvPrefixProperty = RegisterProperty<string>(c => c.InvPrefix);

        /// <summary>
        /// Syntax: UpdateConvRate
        /// </summary> 
        public static readonly PropertyInfo<string> UpdateConvRateProperty = RegisterProperty<string>(c => c.UpdateConvRate);

        /// <summary>
        /// Syntax: ShowFeatures
        /// </summary> 
        public static readonly PropertyInfo<string> ShowFeaturesProperty = RegisterProperty<string>(c => c.ShowFeatures);

        /// <summary>
        /// Syntax: ShowImages
        /// </summary> 
        public static readonly PropertyInfo<string> ShowImagesProperty = RegisterProperty<string>(c => c.ShowImages);

        /// <summary>
        /// Syntax: AlwaysUpdateContractList
        /// </summary> 
        public static readonly PropertyInfo<string> AlwaysUpdateContractListProperty = RegisterProperty<string>(c => c.AlwaysUpdateContractList);

        /// <summary>
        /// Syntax: RedExtDesc0
        /// </summary> 
        public static readonly PropertyInfo<string> RedExtDesc0Property = RegisterProperty<string>(c => c.RedExtDesc0);

        /// <summary>
        /// Syntax: RedExtDate0
        /// </summary> 
        public static readonly PropertyInfo<string> RedExtDate0Property = RegisterProperty<string>(c => c.RedExtDate0);

        /// <summary>
        /// Syntax: TaxRate
        /// </summary> 
        public static readonly PropertyInfo<string> TaxRateProperty = RegisterProperty<string>(c => c.TaxRate);

        /// <summary>
        /// Syntax: MaintenanceFeeRate
        /// </summary> 
        public static readonly PropertyInfo<string> MaintenanceFeeRateProperty = RegisterProperty<string>(c => c.MaintenanceFeeRate);

        /// <summary>
        /// Syntax: CollectionJournalType
        /// </summary> 
        public static readonly PropertyInfo<string> CollectionJournalTypeProperty = RegisterProperty<string>(c => c.CollectionJournalType);

        /// <summary>
        /// Syntax: RoughMode
        /// </summary> 
        public static readonly PropertyInfo<string> RoughModeProperty = RegisterProperty<string>(c => c.RoughMode);

        /// <summary>
        /// Syntax: InvoiceDecimalPlace
        /// </summary> 
        public static readonly PropertyInfo<SmartInt32> InvoiceDecimalPlaceProperty = RegisterProperty<SmartInt32>(c => c.InvoiceDecimalPlace);

        /// <summary>
        /// Syntax: ConvertedInvoiceTemplate
        /// </summary> 
        public static readonly PropertyInfo<string> ConvertedInvoiceTemplateProperty = RegisterProperty<string>(c => c.ConvertedInvoiceTemplate);

        /// <summary>
        /// Syntax: CancelInvoiceTemplate
        /// </summary> 
        public static readonly PropertyInfo<string> CancelInvoiceTemplateProperty = RegisterProperty<string>(c => c.CancelInvoiceTemplate);

        /// <summary>
        /// Syntax: UseCloudInvoiceNumbering
        /// </summary> 
        public static readonly PropertyInfo<string> UseCloudInvoiceNumberingProperty = RegisterProperty<string>(c => c.UseCloudInvoiceNumbering);

        /// <summary>
        /// Syntax: InvoiceCustomerEmail
        /// </summary> 
        public static readonly PropertyInfo<string> InvoiceCustomerEmailProperty = RegisterProperty<string>(c => c.InvoiceCustomerEmail);

        /// <summary>
        /// Syntax: SuspendInvoiceNotification
        /// </summary> 
        public static readonly PropertyInfo<string> SuspendInvoiceNotificationProperty = RegisterProperty<string>(c => c.SuspendInvoiceNotification);

        /// <summary>
        /// Syntax: LinkDocToSignedInvoice
        /// </summary> 
        public static readonly PropertyInfo<string> LinkDocToSignedInvoiceProperty = RegisterProperty<string>(c => c.LinkDocToSignedInvoice);

        /// <summary>
        /// Syntax: CheckSumTaxCode
        /// </summary> 
        public static readonly PropertyInfo<string> CheckSumTaxCodeProperty = RegisterProperty<string>(c => c.CheckSumTaxCode);

        /// <summary>
        /// Syntax: BankPaymentForAmountGreater
        /// </summary> 
        public static readonly PropertyInfo<SmartFloat> BankPaymentForAmountGreaterProperty = RegisterProperty<SmartFloat>(c => c.BankPaymentForAmountGreater);

        /// <summary>
        /// Syntax: AllowsEmptyInvoice
        /// </summary> 
        public static readonly PropertyInfo<string> AllowsEmptyInvoiceProperty = RegisterProperty<string>(c => c.AllowsEmptyInvoice);

        /// <summary>
        /// Syntax: CheckInvoiceDateWhenIssue
        /// </summary> 
        public static readonly PropertyInfo<string> CheckInvoiceDateWhenIssueProperty = RegisterProperty<string>(c => c.CheckInvoiceDateWhenIssue);

        /// <summary>
        /// Syntax: INPField
        /// </summary> 
        public static readonly PropertyInfo<string> INPFieldProperty = RegisterProperty<string>(c => c.INPField);

        /// <summary>
        /// Syntax: CreateNewEventUrl
        /// </summary> 
        public static readonly PropertyInfo<string> CreateNewEventUrlProperty = RegisterProperty<string>(c => c.CreateNewEventUrl);

        /// <summary>
        /// Syntax: MatchingFields
        /// </summary> 
        public static readonly PropertyInfo<string> MatchingFieldsProperty = RegisterProperty<string>(c => c.MatchingFields);

        /// <summary>
        /// Syntax: AdjustProjectionWithActual
        /// </summary> 
        public static readonly PropertyInfo<string> AdjustProjectionWithActualProperty = RegisterProperty<string>(c => c.AdjustProjectionWithActual);

        /// <summary>
        /// Syntax: SplitJournalImportBy
        /// </summary> 
        public static readonly PropertyInfo<string> SplitJournalImportByProperty = RegisterProperty<string>(c => c.SplitJournalImportBy);



        #endregion

        #region Singleton
        /// <summary>
        /// The single cached settings instance, shared by every caller of GetRED. It is excluded
        /// from serialization.
        /// </summary>
        [NonSerialized]
        private static RED _settings = null;
        /// <summary>
        /// Returns the cached settings, fetching them again when nothing is cached or when the
        /// cached DTB differs from the current business entity code. For example, with settings
        /// cached for entity A, switching to B triggers a fetch; switching back to A fetches again,
        /// because only one instance is kept.
        /// </summary>
        public static RED GetRED()
        {
            if(_settings==null || _settings.DTB!=EntityInfo.CurrentBECode)
            {
                // FetchRED picks the REST or database path. Whatever it returns is cached,
                // including a fallback new object from the REST path.
                _settings = FetchRED();
            }
            // Callers receive the shared instance itself, so edits made through it are seen by
            // every later GetRED call until the cache is cleared or refetched.
            return _settings;
        }

        /// <summary>
        /// Drops the cached instance so the next GetRED fetches again. SaveBOAsync calls this after
        /// every successful save path.
        /// </summary>
        public static void InvalidateCache()
        {
            _settings = null;
        }
        #endregion
    }
}
