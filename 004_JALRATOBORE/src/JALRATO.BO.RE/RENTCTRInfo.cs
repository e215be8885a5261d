/*
 * Represents one rental contract row as a read-only CSLA object whose properties all have private
 * setters. The three internal factories each call DataPortal.Create, which runs the empty local
 * Create handler, and then fill the fields either from a SafeDataReader row through FetchObject or
 * from a name/value dictionary through DataMapper. Dates and numbers are stored as SmartDate,
 * SmartInt32 and SmartFloat values and converted to string, int or decimal when read. The IDocLink
 * and IInfo members expose the contract id, title and client id to generic document-link and
 * lookup code.
 */
using Csla;
using Csla.Data;
using JALRATO.BO.CM;
using JALRATO.BO.RE.Common;
using JALRATO.CORE.Common;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Serializable is needed so the object can be copied across a data portal boundary.
    /// ReadOnlyBase gives callers no public way to change fields after a factory has loaded them.
    /// </summary>
    [Serializable]
    public class RENTCTRInfo : ReadOnlyBase<RENTCTRInfo>, IDocLink, IInfo
    {
        /// <summary>
        /// RunLocal keeps DataPortal.Create on the calling side, so no remote portal call happens.
        /// The body is empty because every factory below fills the fields itself right after Create
        /// returns, leaving the registered defaults in place until then.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        #region Business Methods
        /// <summary>
        /// Each static PropertyInfo registers its field with CSLA under the property name taken
        /// from the lambda. That name is also what DataMapper matches dictionary keys against in
        /// GetRENTCTRInfo(Dictionary), so renaming a property changes which key fills it.
        /// </summary>
        public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
        /// <summary>
        /// Marks ContractId as the primary key and not an identity column for data-binding
        /// designers that read DataObjectField. The same value backs ToString, the document link
        /// reference and IInfo.Code.
        /// </summary>
        [DataObjectField(true, false)]
        public string ContractId
        {
            // ReadProperty and LoadProperty go straight to the CSLA field store without the
            // authorization checks that GetProperty and SetProperty would run.
            get { return ReadProperty(ContractIdProperty); }
            private set { LoadProperty(ContractIdProperty, value); }
        }

        public static readonly PropertyInfo<string> OriginalContractIdProperty = RegisterProperty<string>(c => c.OriginalContractId);
        public string OriginalContractId
        {
            get { return ReadProperty(OriginalContractIdProperty); }
            private set { LoadProperty(OriginalContractIdProperty, value); }
        }

        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);
        public string Title
        {
            get { return ReadProperty(TitleProperty); }
            private set { LoadProperty(TitleProperty, value); }
        }

        public static readonly PropertyInfo<string> ContractTypeProperty = RegisterProperty<string>(c => c.ContractType);
        public string ContractType
        {
            get { return ReadProperty(ContractTypeProperty); }
            private set { LoadProperty(ContractTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> ClientIdProperty = RegisterProperty<string>(c => c.ClientId);
        public string ClientId
        {
            get { return ReadProperty(ClientIdProperty); }
            private set { LoadProperty(ClientIdProperty, value); }
        }

        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        public string PropertyId
        {
            get { return ReadProperty(PropertyIdProperty); }
            private set { LoadProperty(PropertyIdProperty, value); }
        }

        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);
        public string EmplCode
        {
            get { return ReadProperty(EmplCodeProperty); }
            private set { LoadProperty(EmplCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> SignedByProperty = RegisterProperty<string>(c => c.SignedBy);
        public string SignedBy
        {
            get { return ReadProperty(SignedByProperty); }
            private set { LoadProperty(SignedByProperty, value); }
        }

        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        public string Dag
        {
            get { return ReadProperty(DagProperty); }
            private set { LoadProperty(DagProperty, value); }
        }

        /// <summary>
        /// The backing field is a SmartDate, but the property is exposed as a string. Getting and
        /// setting pass through the ReadPropertyConvert and LoadPropertyConvert helpers, so the
        /// text form comes from those helpers and not from SmartDate directly.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ContrDateProperty = RegisterProperty<SmartDate>(c => c.ContrDate);
        public string ContrDate
        {
            get { return this.ReadPropertyConvert<SmartDate, string>(ContrDateProperty); }
            private set { this.LoadPropertyConvert<SmartDate, string>(ContrDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> StartDateProperty = RegisterProperty<SmartDate>(c => c.StartDate);
        public string StartDate
        {
            get { return this.ReadPropertyConvert<SmartDate, string>(StartDateProperty); }
            private set { this.LoadPropertyConvert<SmartDate, string>(StartDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> EndDateProperty = RegisterProperty<SmartDate>(c => c.EndDate);
        public string EndDate
        {
            get { return this.ReadPropertyConvert<SmartDate, string>(EndDateProperty); }
            private set { this.LoadPropertyConvert<SmartDate, string>(EndDateProperty, value); }
        }

        /// <summary>
        /// The setter converts from string the same way as ContrDate, but the getter reads the raw
        /// SmartDate and formats it with DateViewFormat instead of ReadPropertyConvert. FeeDate,
        /// PriceCorrectionStartDate, FocStartDate and Updated use the same getter form. Keep each
        /// getter's path as it is unless the displayed text is meant to change.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> AnnualRevDateProperty = RegisterProperty<SmartDate>(c => c.AnnualRevDate);
        public string AnnualRevDate
        {
            get { return this.ReadProperty<SmartDate>(AnnualRevDateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(AnnualRevDateProperty, value); }
        }

        /// <summary>
        /// Stored as SmartInt32 but exposed as a plain int, so callers get an int through the
        /// conversion helper rather than a SmartInt32.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> NotifyDaysProperty = RegisterProperty<SmartInt32>(c => c.NotifyDays);
        public int NotifyDays
        {
            get { return this.ReadPropertyConvert<SmartInt32, int>(NotifyDaysProperty); }
            private set { this.LoadPropertyConvert<SmartInt32, int>(NotifyDaysProperty, value); }
        }

        /// <summary>
        /// UnitPrice keeps a SmartFloat like DepositAmount, but it is exposed as a string, while
        /// the other SmartFloat fields are exposed as decimal. Code that does arithmetic on it has
        /// to parse the text.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> UnitPriceProperty = RegisterProperty<SmartFloat>(c => c.UnitPrice);
        public string UnitPrice
        {
            get { return this.ReadPropertyConvert<SmartFloat, string>(UnitPriceProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, string>(UnitPriceProperty, value); }
        }

        /// <summary>
        /// TaxRate is stored and exposed as text and is not a number, unlike the SmartFloat amounts
        /// around it.
        /// </summary>
        public static readonly PropertyInfo<string> TaxRateProperty = RegisterProperty<string>(c => c.TaxRate);
        public string TaxRate
        {
            get { return ReadProperty(TaxRateProperty); }
            private set { LoadProperty(TaxRateProperty, value); }
        }

        public static readonly PropertyInfo<string> ConvCodeProperty = RegisterProperty<string>(c => c.ConvCode);
        public string ConvCode
        {
            get { return ReadProperty(ConvCodeProperty); }
            private set { LoadProperty(ConvCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> PaymtTermsProperty = RegisterProperty<string>(c => c.PaymtTerms);
        public string PaymtTerms
        {
            get { return ReadProperty(PaymtTermsProperty); }
            private set { LoadProperty(PaymtTermsProperty, value); }
        }

        public static readonly PropertyInfo<string> PaymtDescProperty = RegisterProperty<string>(c => c.PaymtDesc);
        public string PaymtDesc
        {
            get { return ReadProperty(PaymtDescProperty); }
            private set { LoadProperty(PaymtDescProperty, value); }
        }

        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public string Status
        {
            get { return ReadProperty(StatusProperty); }
            private set { LoadProperty(StatusProperty, value); }
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        public string Notes
        {
            get { return ReadProperty(NotesProperty); }
            private set { LoadProperty(NotesProperty, value); }
        }

        public static readonly PropertyInfo<string> InterestProfileProperty = RegisterProperty<string>(c => c.InterestProfile);
        public string InterestProfile
        {
            get { return ReadProperty(InterestProfileProperty); }
            private set { LoadProperty(InterestProfileProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> FeeDateProperty = RegisterProperty<SmartDate>(c => c.FeeDate);
        public string FeeDate
        {
            get { return this.ReadProperty<SmartDate>(FeeDateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(FeeDateProperty, value); }
        }

        /// <summary>
        /// Stored as SmartFloat and handed out as decimal through the conversion helpers.
        /// PriceCorrection, the ExtValue fields, ManagementUnitFee and RentArea follow the same
        /// pattern.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> DepositAmountProperty = RegisterProperty<SmartFloat>(c => c.DepositAmount);
        public decimal DepositAmount
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(DepositAmountProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(DepositAmountProperty, value); }
        }

        public static readonly PropertyInfo<string> RentalPurposeProperty = RegisterProperty<string>(c => c.RentalPurpose);
        public string RentalPurpose
        {
            get { return ReadProperty(RentalPurposeProperty); }
            private set { LoadProperty(RentalPurposeProperty, value); }
        }

        public static readonly PropertyInfo<string> FirstBillingProperty = RegisterProperty<string>(c => c.FirstBilling);
        public string FirstBilling
        {
            get { return ReadProperty(FirstBillingProperty); }
            private set { LoadProperty(FirstBillingProperty, value); }
        }

        public static readonly PropertyInfo<string> BillingFreqProperty = RegisterProperty<string>(c => c.BillingFreq);
        public string BillingFreq
        {
            get { return ReadProperty(BillingFreqProperty); }
            private set { LoadProperty(BillingFreqProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> PriceCorrectionProperty = RegisterProperty<SmartFloat>(c => c.PriceCorrection);
        public decimal PriceCorrection
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(PriceCorrectionProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(PriceCorrectionProperty, value); }
        }

        public static readonly PropertyInfo<string> CorrectionFreqProperty = RegisterProperty<string>(c => c.CorrectionFreq);
        public string CorrectionFreq
        {
            get { return ReadProperty(CorrectionFreqProperty); }
            private set { LoadProperty(CorrectionFreqProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> PriceCorrectionStartDateProperty = RegisterProperty<SmartDate>(c => c.PriceCorrectionStartDate);
        public string PriceCorrectionStartDate
        {
            get { return this.ReadProperty<SmartDate>(PriceCorrectionStartDateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(PriceCorrectionStartDateProperty, value); }
        }

        /// <summary>
        /// FocMonths is held as a string even though its name suggests a count, so it is neither
        /// parsed nor validated here.
        /// </summary>
        public static readonly PropertyInfo<string> FocMonthsProperty = RegisterProperty<string>(c => c.FocMonths);
        public string FocMonths
        {
            get { return ReadProperty(FocMonthsProperty); }
            private set { LoadProperty(FocMonthsProperty, value); }
        }

        public static readonly PropertyInfo<string> FocFreqProperty = RegisterProperty<string>(c => c.FocFreq);
        public string FocFreq
        {
            get { return ReadProperty(FocFreqProperty); }
            private set { LoadProperty(FocFreqProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> FocStartDateProperty = RegisterProperty<SmartDate>(c => c.FocStartDate);
        public string FocStartDate
        {
            get { return this.ReadProperty<SmartDate>(FocStartDateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(FocStartDateProperty, value); }
        }

        /// <summary>
        /// NcRc0 to NcRc9 form ten parallel string slots that are loaded from the NC_RC0 to NC_RC9
        /// columns in the same order. Adding a slot needs a new registration, a property and a
        /// matching line in FetchObject.
        /// </summary>
        public static readonly PropertyInfo<string> NcRc0Property = RegisterProperty<string>(c => c.NcRc0);
        public string NcRc0
        {
            get { return ReadProperty(NcRc0Property); }
            private set { LoadProperty(NcRc0Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc1Property = RegisterProperty<string>(c => c.NcRc1);
        public string NcRc1
        {
            get { return ReadProperty(NcRc1Property); }
            private set { LoadProperty(NcRc1Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc2Property = RegisterProperty<string>(c => c.NcRc2);
        public string NcRc2
        {
            get { return ReadProperty(NcRc2Property); }
            private set { LoadProperty(NcRc2Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc3Property = RegisterProperty<string>(c => c.NcRc3);
        public string NcRc3
        {
            get { return ReadProperty(NcRc3Property); }
            private set { LoadProperty(NcRc3Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc4Property = RegisterProperty<string>(c => c.NcRc4);
        public string NcRc4
        {
            get { return ReadProperty(NcRc4Property); }
            private set { LoadProperty(NcRc4Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc5Property = RegisterProperty<string>(c => c.NcRc5);
        public string NcRc5
        {
            get { return ReadProperty(NcRc5Property); }
            private set { LoadProperty(NcRc5Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc6Property = RegisterProperty<string>(c => c.NcRc6);
        public string NcRc6
        {
            get { return ReadProperty(NcRc6Property); }
            private set { LoadProperty(NcRc6Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc7Property = RegisterProperty<string>(c => c.NcRc7);
        public string NcRc7
        {
            get { return ReadProperty(NcRc7Property); }
            private set { LoadProperty(NcRc7Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc8Property = RegisterProperty<string>(c => c.NcRc8);
        public string NcRc8
        {
            get { return ReadProperty(NcRc8Property); }
            private set { LoadProperty(NcRc8Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc9Property = RegisterProperty<string>(c => c.NcRc9);
        public string NcRc9
        {
            get { return ReadProperty(NcRc9Property); }
            private set { LoadProperty(NcRc9Property, value); }
        }

        /// <summary>
        /// ExtDesc0 to ExtDesc9 mirror the NcRc slots: ten text fields loaded one to one from
        /// EXT_DESC0 to EXT_DESC9.
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        public string ExtDesc0
        {
            get { return ReadProperty(ExtDesc0Property); }
            private set { LoadProperty(ExtDesc0Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        public string ExtDesc1
        {
            get { return ReadProperty(ExtDesc1Property); }
            private set { LoadProperty(ExtDesc1Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        public string ExtDesc2
        {
            get { return ReadProperty(ExtDesc2Property); }
            private set { LoadProperty(ExtDesc2Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        public string ExtDesc3
        {
            get { return ReadProperty(ExtDesc3Property); }
            private set { LoadProperty(ExtDesc3Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        public string ExtDesc4
        {
            get { return ReadProperty(ExtDesc4Property); }
            private set { LoadProperty(ExtDesc4Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc5Property = RegisterProperty<string>(c => c.ExtDesc5);
        public string ExtDesc5
        {
            get { return ReadProperty(ExtDesc5Property); }
            private set { LoadProperty(ExtDesc5Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc6Property = RegisterProperty<string>(c => c.ExtDesc6);
        public string ExtDesc6
        {
            get { return ReadProperty(ExtDesc6Property); }
            private set { LoadProperty(ExtDesc6Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc7Property = RegisterProperty<string>(c => c.ExtDesc7);
        public string ExtDesc7
        {
            get { return ReadProperty(ExtDesc7Property); }
            private set { LoadProperty(ExtDesc7Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc8Property = RegisterProperty<string>(c => c.ExtDesc8);
        public string ExtDesc8
        {
            get { return ReadProperty(ExtDesc8Property); }
            private set { LoadProperty(ExtDesc8Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc9Property = RegisterProperty<string>(c => c.ExtDesc9);
        public string ExtDesc9
        {
            get { return ReadProperty(ExtDesc9Property); }
            private set { LoadProperty(ExtDesc9Property, value); }
        }

        /// <summary>
        /// Only EXT_VALUE0 to EXT_VALUE2 keep their generic names. EXT_VALUE3 and EXT_VALUE4 are
        /// loaded into ManagementUnitFee and RentArea instead.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> ExtValue0Property = RegisterProperty<SmartFloat>(c => c.ExtValue0);
        public decimal ExtValue0
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(ExtValue0Property); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(ExtValue0Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue1Property = RegisterProperty<SmartFloat>(c => c.ExtValue1);
        public decimal ExtValue1
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(ExtValue1Property); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(ExtValue1Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue2Property = RegisterProperty<SmartFloat>(c => c.ExtValue2);
        public decimal ExtValue2
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(ExtValue2Property); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(ExtValue2Property, value); }
        }

        /// <summary>
        /// Filled from the EXT_VALUE3 column in FetchObject, not from a column with its own name.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> ManagementUnitFeeProperty = RegisterProperty<SmartFloat>(c => c.ManagementUnitFee);
        public decimal ManagementUnitFee
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(ManagementUnitFeeProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(ManagementUnitFeeProperty, value); }
        }

        /// <summary>
        /// Filled from the EXT_VALUE4 column in FetchObject.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> RentAreaProperty = RegisterProperty<SmartFloat>(c => c.RentArea);
        public decimal RentArea
        {
            get { return this.ReadPropertyConvert<SmartFloat, decimal>(RentAreaProperty); }
            private set { this.LoadPropertyConvert<SmartFloat, decimal>(RentAreaProperty, value); }
        }

        /// <summary>
        /// Only this registration passes an explicit friendly name and default value. It starts as
        /// a new SmartDate, so Updated gets that default when no loader sets it, for example after
        /// EmptyRENTCTRInfo.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated
        {
            get { return this.ReadProperty<SmartDate>(UpdatedProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Returns the contract id without trailing spaces. FetchObject has already trimmed it, but
        /// values loaded through EmptyRENTCTRInfo or the dictionary factory are not trimmed, so
        /// this keeps the text consistent. It needs ContractId to be non-null.
        /// </summary>
        public override string ToString()
        {
            return ContractId.TrimEnd();
        }
        #endregion


        #region Factory Methods

        /// <summary>
        /// Builds a placeholder with only ContractId set, for example EmptyRENTCTRInfo("C1") gives
        /// ContractId "C1". Every other field keeps the value it had after the Create handler.
        /// </summary>
        internal static RENTCTRInfo EmptyRENTCTRInfo(string pContractId = "")
        {
            // Create has to run first, because LoadProperty needs an instance whose CSLA field
            // manager exists.
            var info = DataPortal.Create<RENTCTRInfo>();
            info.LoadProperty(ContractIdProperty, pContractId);
            return info;
        }

        /// <summary>
        /// Builds the object from the reader's current row. The caller positions the reader, and
        /// this method does not advance it.
        /// </summary>
        internal static RENTCTRInfo GetRENTCTRInfo(SafeDataReader dr)
        {
            var info = DataPortal.Create<RENTCTRInfo>();
            info.FetchObject(dr);
            return info;
        }

        /// <summary>
        /// Copies dictionary entries onto properties whose names match the keys, such as
        /// "ContractId" or "RentArea", not the column names that FetchObject reads. This path skips
        /// FetchObject, so values are not trimmed and EXT_VALUE3 and EXT_VALUE4 are not renamed.
        /// </summary>
        internal static RENTCTRInfo GetRENTCTRInfo(Dictionary<string, object> pDic)
        {
            var info = DataPortal.Create<RENTCTRInfo>();
            // The true argument tells DataMapper to suppress errors on individual properties. A
            // key with no matching property, or a value that cannot be set, is skipped instead of
            // aborting the whole map.
            DataMapper.Map(pDic, info, true);
            return info;
        }

        /// <summary>
        /// Loads every field from fixed column names. A column that is missing from the query makes
        /// the reader throw, so the select list must supply all of them. SafeDataReader turns
        /// database nulls into empty strings and zeros, so TrimEnd and the numeric reads do not
        /// fail on null columns.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            // Each string column is trimmed at the end so padded values such as "C1   " are stored
            // as "C1". Comparisons and the document link reference depend on this.
            LoadProperty(ContractIdProperty, dr.GetString("CONTRACT_ID").TrimEnd());
            LoadProperty(OriginalContractIdProperty, dr.GetString("ORIGINAL_CONTRACT_ID").TrimEnd());
            LoadProperty(TitleProperty, dr.GetString("TITLE").TrimEnd());
            LoadProperty(ContractTypeProperty, dr.GetString("CONTRACT_TYPE").TrimEnd());
            LoadProperty(ClientIdProperty, dr.GetString("CLIENT_ID").TrimEnd());
            LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
            LoadProperty(EmplCodeProperty, dr.GetString("EMPL_CODE").TrimEnd());
            LoadProperty(SignedByProperty, dr.GetString("SIGNED_BY").TrimEnd());
            LoadProperty(DagProperty, dr.GetString("DAG").TrimEnd());
            // Dates are read as Int32 columns and turned into SmartDate by the conversion helper.
            // If a date column's type changes, this read has to change with it.
            this.LoadPropertyConvert(ContrDateProperty, dr.GetInt32("CONTR_DATE"));
            this.LoadPropertyConvert(StartDateProperty, dr.GetInt32("START_DATE"));
            this.LoadPropertyConvert(EndDateProperty, dr.GetInt32("END_DATE"));
            this.LoadPropertyConvert(AnnualRevDateProperty, dr.GetInt32("ANNUAL_REV_DATE"));
            // NOTIFY_DAYS is read as Int32 and converted into the SmartInt32 field.
            this.LoadPropertyConvert(NotifyDaysProperty, dr.GetInt32("NOTIFY_DAYS"));
            // Monetary and measure columns are read as decimal and converted into SmartFloat
            // fields, whatever type each property later exposes.
            this.LoadPropertyConvert(UnitPriceProperty, dr.GetDecimal("UNIT_PRICE"));
            LoadProperty(TaxRateProperty, dr.GetString("TAX_RATE").TrimEnd());
            LoadProperty(ConvCodeProperty, dr.GetString("CONV_CODE").TrimEnd());
            LoadProperty(PaymtTermsProperty, dr.GetString("PAYMT_TERMS").TrimEnd());
            LoadProperty(PaymtDescProperty, dr.GetString("PAYMT_DESC").TrimEnd());
            LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
            LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
            LoadProperty(InterestProfileProperty, dr.GetString("INTEREST_PROFILE").TrimEnd());
            this.LoadPropertyConvert(FeeDateProperty, dr.GetInt32("FEE_DATE"));
            this.LoadPropertyConvert(DepositAmountProperty, dr.GetDecimal("DEPOSIT_AMOUNT"));
            LoadProperty(RentalPurposeProperty, dr.GetString("RENTAL_PURPOSE").TrimEnd());
            LoadProperty(FirstBillingProperty, dr.GetString("FIRST_BILLING").TrimEnd());
            LoadProperty(BillingFreqProperty, dr.GetString("BILLING_FREQ").TrimEnd());
            this.LoadPropertyConvert(PriceCorrectionProperty, dr.GetDecimal("PRICE_CORRECTION"));
            LoadProperty(CorrectionFreqProperty, dr.GetString("CORRECTION_FREQ").TrimEnd());
            this.LoadPropertyConvert(PriceCorrectionStartDateProperty, dr.GetInt32("PRICE_CORRECTION_START_DATE"));
            LoadProperty(FocMonthsProperty, dr.GetString("FOC_MONTHS").TrimEnd());
            LoadProperty(FocFreqProperty, dr.GetString("FOC_FREQ").TrimEnd());
            this.LoadPropertyConvert(FocStartDateProperty, dr.GetInt32("FOC_START_DATE"));
            LoadProperty(NcRc0Property, dr.GetString("NC_RC0").TrimEnd());
            LoadProperty(NcRc1Property, dr.GetString("NC_RC1").TrimEnd());
            LoadProperty(NcRc2Property, dr.GetString("NC_RC2").TrimEnd());
            LoadProperty(NcRc3Property, dr.GetString("NC_RC3").TrimEnd());
            LoadProperty(NcRc4Property, dr.GetString("NC_RC4").TrimEnd());
            LoadProperty(NcRc5Property, dr.GetString("NC_RC5").TrimEnd());
            LoadProperty(NcRc6Property, dr.GetString("NC_RC6").TrimEnd());
            LoadProperty(NcRc7Property, dr.GetString("NC_RC7").TrimEnd());
            LoadProperty(NcRc8Property, dr.GetString("NC_RC8").TrimEnd());
            LoadProperty(NcRc9Property, dr.GetString("NC_RC9").TrimEnd());
            LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
            LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
            LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
            LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
            LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
            LoadProperty(ExtDesc5Property, dr.GetString("EXT_DESC5").TrimEnd());
            LoadProperty(ExtDesc6Property, dr.GetString("EXT_DESC6").TrimEnd());
            LoadProperty(ExtDesc7Property, dr.GetString("EXT_DESC7").TrimEnd());
            LoadProperty(ExtDesc8Property, dr.GetString("EXT_DESC8").TrimEnd());
            LoadProperty(ExtDesc9Property, dr.GetString("EXT_DESC9").TrimEnd());
            this.LoadPropertyConvert(ExtValue0Property, dr.GetDecimal("EXT_VALUE0"));
            this.LoadPropertyConvert(ExtValue1Property, dr.GetDecimal("EXT_VALUE1"));
            this.LoadPropertyConvert(ExtValue2Property, dr.GetDecimal("EXT_VALUE2"));
            // The generic EXT_VALUE3 column fills ManagementUnitFee. Changing this line changes
            // what that property reports.
            this.LoadPropertyConvert(ManagementUnitFeeProperty, dr.GetDecimal("EXT_VALUE3"));
            // The generic EXT_VALUE4 column fills RentArea.
            this.LoadPropertyConvert(RentAreaProperty, dr.GetDecimal("EXT_VALUE4"));
            // UPDATED is read as an Int32 date like the other date columns. This replaces the
            // explicit new SmartDate default from the registration.
            this.LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }

        #endregion

        #region IDocLink Members

        /// <summary>
        /// Builds a reference of the form "type#id" by joining the document type and the contract
        /// id with "#". For example, doc type "X" and ContractId "C1" give "X#C1". ContractId is
        /// used untrimmed here, so any trailing spaces left by the dictionary or empty factories
        /// appear in the reference.
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            // The explicit interface cast is needed because GetDocType is implemented explicitly
            // and cannot be called as a plain member.
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), ContractId);
        }

        /// <summary>
        /// The document type comes from the runtime type, run through ToEditableClassName and Leaf.
        /// A subclass would therefore report a different value.
        /// </summary>
        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }
        #endregion

        #region IInfo
        /// <summary>
        /// These IInfo members are implemented explicitly and can be reached only through an IInfo
        /// reference. Code maps to ContractId, Description to Title and Lookup to ClientId.
        /// </summary>
        string IInfo.Code => ContractId;
        string IInfo.Description => Title;
        string IInfo.Lookup => ClientId;
        #endregion
    }
}
