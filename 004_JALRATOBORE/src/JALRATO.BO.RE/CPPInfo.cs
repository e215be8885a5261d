/*
 * Loads one payment-plan row and exposes it as a read-only CSLA object whose values are stored as
 * Smart types but read and set as strings. An instance can be built three ways: as an empty
 * placeholder carrying only a line number, from the current row of a SafeDataReader, or from a
 * name/value dictionary through DataMapper. CPPInfoList uses the first two on its lookup and SQL
 * paths and the third on its API path. Through IInfo and IDocLink, LineNo becomes the item's code
 * and doc-link key, and ContractId becomes its lookup text.
 */
using System;
using Csla;
using Csla.Data;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using System.Data;

namespace JALRATO.BO.RE
{
  /// <summary>
  /// Every setter is private, so after construction values enter only through LoadProperty in
  /// FetchObject or through the private setters that DataMapper reaches.
  /// </summary>
  [Serializable()]
  public class CPPInfo : ReadOnlyBase<CPPInfo>, IDocLink, IInfo
  {
    #region Business Properties

    public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>(c => c.LineNo);
    /// <summary>
    /// DataObjectField(true, true) marks LineNo as primary key and identity for data-binding tools.
    /// The same number also feeds ToString, IInfo.Code and the doc-link reference, and those feed
    /// the list's cache keys.
    /// </summary>
    [System.ComponentModel.DataObjectField(true, true)]
    public Int32 LineNo
    {
      get { return ReadProperty(LineNoProperty); }
      private set { LoadProperty(LineNoProperty, value); }
    }

    public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
    public string ContractId
    {
      get { return ReadProperty(ContractIdProperty); }
      private set { LoadProperty(ContractIdProperty, value); }
    }

    public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
    public string Description
    {
      get { return ReadProperty(DescriptionProperty); }
      private set { LoadProperty(DescriptionProperty, value); }
    }

    public static readonly PropertyInfo<SmartFloat> UpdatedProperty = RegisterProperty<SmartFloat>(c => c.Updated);
    /// <summary>
    /// Updated is filled from an Int32 column but held as SmartFloat. The public string comes from
    /// a conversion of that SmartFloat, not from the raw integer.
    /// </summary>
    public string Updated
    {
      get { return ReadPropertyConvert<SmartFloat, string>(UpdatedProperty); }
      private set { LoadPropertyConvert<SmartFloat, string>(UpdatedProperty, value); }
    }

    public static readonly PropertyInfo<string> PaymentNoProperty = RegisterProperty<string>(c => c.PaymentNo);
    public string PaymentNo
    {
      get { return ReadProperty(PaymentNoProperty); }
      private set { LoadProperty(PaymentNoProperty, value); }
    }

    public static readonly PropertyInfo<SmartDate> PayDateProperty = RegisterProperty<SmartDate>(c => c.PayDate);
    public string PayDate
    {
      get { return ReadPropertyConvert<SmartDate, string>(PayDateProperty); }
      private set { LoadPropertyConvert<SmartDate, string>(PayDateProperty, value); }
    }

    public static readonly PropertyInfo<SmartPeriod> PayPeriodProperty = RegisterProperty<SmartPeriod>(c => c.PayPeriod);
    public string PayPeriod
    {
      // Unlike the other Smart-typed properties, the getter formats the period with the
      // PeriodViewFormat extension instead of a plain conversion. Text read back can therefore go
      // through a different path than the text the setter accepts.
      get { return ReadProperty(PayPeriodProperty).PeriodViewFormat(); }
      private set { LoadPropertyConvert<SmartPeriod, string>(PayPeriodProperty, value); }
    }

    public static readonly PropertyInfo<SmartFloat> TransAmtProperty = RegisterProperty<SmartFloat>(c => c.TransAmt);
    public string TransAmt
    {
      get { return ReadPropertyConvert<SmartFloat, string>(TransAmtProperty); }
      private set { LoadPropertyConvert<SmartFloat, string>(TransAmtProperty, value); }
    }

    public static readonly PropertyInfo<string> CurrencyProperty = RegisterProperty<string>(c => c.Currency);
    public string Currency
    {
      get { return ReadProperty(CurrencyProperty); }
      private set { LoadProperty(CurrencyProperty, value); }
    }

    public static readonly PropertyInfo<SmartFloat> ConvRateProperty = RegisterProperty<SmartFloat>(c => c.ConvRate);
    public string ConvRate
    {
      get { return ReadPropertyConvert<SmartFloat, string>(ConvRateProperty); }
      private set { LoadPropertyConvert<SmartFloat, string>(ConvRateProperty, value); }
    }

    public static readonly PropertyInfo<SmartFloat> AmountProperty = RegisterProperty<SmartFloat>(c => c.Amount);
    public string Amount
    {
      get { return ReadPropertyConvert<SmartFloat, string>(AmountProperty); }
      private set { LoadPropertyConvert<SmartFloat, string>(AmountProperty, value); }
    }

    public static readonly PropertyInfo<SmartFloat> MemoAmtProperty = RegisterProperty<SmartFloat>(c => c.MemoAmt);
    public string MemoAmt
    {
      get { return ReadPropertyConvert<SmartFloat, string>(MemoAmtProperty); }
      private set { LoadPropertyConvert<SmartFloat, string>(MemoAmtProperty, value); }
    }

    public static readonly PropertyInfo<SmartDate> BillingFromDateProperty = RegisterProperty<SmartDate>(c => c.BillingFromDate);
    public string BillingFromDate
    {
      get { return ReadPropertyConvert<SmartDate, string>(BillingFromDateProperty); }
      private set { LoadPropertyConvert<SmartDate, string>(BillingFromDateProperty, value); }
    }

    public static readonly PropertyInfo<SmartDate> BillingToDateProperty = RegisterProperty<SmartDate>(c => c.BillingToDate);
    public string BillingToDate
    {
      get { return ReadPropertyConvert<SmartDate, string>(BillingToDateProperty); }
      private set { LoadPropertyConvert<SmartDate, string>(BillingToDateProperty, value); }
    }

    public static readonly PropertyInfo<SmartFloat> QuantityProperty = RegisterProperty<SmartFloat>(c => c.Quantity);
    public string Quantity
    {
      get { return ReadPropertyConvert<SmartFloat, string>(QuantityProperty); }
      private set { LoadPropertyConvert<SmartFloat, string>(QuantityProperty, value); }
    }

    public static readonly PropertyInfo<SmartFloat> UnitPriceProperty = RegisterProperty<SmartFloat>(c => c.UnitPrice);
    public string UnitPrice
    {
      get { return ReadPropertyConvert<SmartFloat, string>(UnitPriceProperty); }
      private set { LoadPropertyConvert<SmartFloat, string>(UnitPriceProperty, value); }
    }

    public static readonly PropertyInfo<SmartFloat> BillingValueProperty = RegisterProperty<SmartFloat>(c => c.BillingValue);
    public string BillingValue
    {
      get { return ReadPropertyConvert<SmartFloat, string>(BillingValueProperty); }
      private set { LoadPropertyConvert<SmartFloat, string>(BillingValueProperty, value); }
    }

    /// <summary>
    /// BillingFreq holds only the count as a SmartInt32. Its unit is kept separately as free text
    /// in BillingFreqUnit.
    /// </summary>
    public static readonly PropertyInfo<SmartInt32> BillingFreqProperty = RegisterProperty<SmartInt32>(c => c.BillingFreq);
    public string BillingFreq
    {
      get { return ReadPropertyConvert<SmartInt32, string>(BillingFreqProperty); }
      private set { LoadPropertyConvert<SmartInt32, string>(BillingFreqProperty, value); }
    }

    public static readonly PropertyInfo<string> BillingFreqUnitProperty = RegisterProperty<string>(c => c.BillingFreqUnit);
    public string BillingFreqUnit
    {
      get { return ReadProperty(BillingFreqUnitProperty); }
      private set { LoadProperty(BillingFreqUnitProperty, value); }
    }

    /// <summary>
    /// AnalR0 through AnalR9 are ten plain string fields, each filled from the matching ANAL_R
    /// column with trailing blanks trimmed.
    /// </summary>
    public static readonly PropertyInfo<string> AnalR0Property = RegisterProperty<string>(c => c.AnalR0);
    public string AnalR0
    {
      get { return ReadProperty(AnalR0Property); }
      private set { LoadProperty(AnalR0Property, value); }
    }

    public static readonly PropertyInfo<string> AnalR1Property = RegisterProperty<string>(c => c.AnalR1);
    public string AnalR1
    {
      get { return ReadProperty(AnalR1Property); }
      private set { LoadProperty(AnalR1Property, value); }
    }

    public static readonly PropertyInfo<string> AnalR2Property = RegisterProperty<string>(c => c.AnalR2);
    public string AnalR2
    {
      get { return ReadProperty(AnalR2Property); }
      private set { LoadProperty(AnalR2Property, value); }
    }

    public static readonly PropertyInfo<string> AnalR3Property = RegisterProperty<string>(c => c.AnalR3);
    public string AnalR3
    {
      get { return ReadProperty(AnalR3Property); }
      private set { LoadProperty(AnalR3Property, value); }
    }

    public static readonly PropertyInfo<string> AnalR4Property = RegisterProperty<string>(c => c.AnalR4);
    public string AnalR4
    {
      get { return ReadProperty(AnalR4Property); }
      private set { LoadProperty(AnalR4Property, value); }
    }

    public static readonly PropertyInfo<string> AnalR5Property = RegisterProperty<string>(c => c.AnalR5);
    public string AnalR5
    {
      get { return ReadProperty(AnalR5Property); }
      private set { LoadProperty(AnalR5Property, value); }
    }

    public static readonly PropertyInfo<string> AnalR6Property = RegisterProperty<string>(c => c.AnalR6);
    public string AnalR6
    {
      get { return ReadProperty(AnalR6Property); }
      private set { LoadProperty(AnalR6Property, value); }
    }

    public static readonly PropertyInfo<string> AnalR7Property = RegisterProperty<string>(c => c.AnalR7);
    public string AnalR7
    {
      get { return ReadProperty(AnalR7Property); }
      private set { LoadProperty(AnalR7Property, value); }
    }

    public static readonly PropertyInfo<string> AnalR8Property = RegisterProperty<string>(c => c.AnalR8);
    public string AnalR8
    {
      get { return ReadProperty(AnalR8Property); }
      private set { LoadProperty(AnalR8Property, value); }
    }

    public static readonly PropertyInfo<string> AnalR9Property = RegisterProperty<string>(c => c.AnalR9);
    public string AnalR9
    {
      get { return ReadProperty(AnalR9Property); }
      private set { LoadProperty(AnalR9Property, value); }
    }

    public static readonly PropertyInfo<string> ExtDescProperty = RegisterProperty<string>(c => c.ExtDesc);
    public string ExtDesc
    {
      get { return ReadProperty(ExtDescProperty); }
      private set { LoadProperty(ExtDescProperty, value); }
    }

    public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
    public string UpdatedBy
    {
      get { return ReadProperty(UpdatedByProperty); }
      private set { LoadProperty(UpdatedByProperty, value); }
    }

    #endregion

    /// <summary>
    /// RunLocal keeps DataPortal.Create in the calling process, so the factories below build
    /// instances without a server round trip. The empty body leaves every property at its
    /// registered default until a loader fills it.
    /// </summary>
    [RunLocal]
    [Create]
    void Create()
    {
    }

    /// <summary>
    /// Builds the placeholder that GetCPPInfoAsync returns when asked for an empty info on a
    /// missing line number. Only LineNo is set, parsed from the text by ToInteger, so the default
    /// "0" gives an info with LineNo 0 and every other field at its default.
    /// </summary>
    internal static CPPInfo EmptyCPPInfo(string pLineNo = "0")
    {
      var emptyInfo = DataPortal.Create<CPPInfo>();
      emptyInfo.LineNo = pLineNo.ToInteger();
      return emptyInfo;
    }
    /// <summary>
    /// Reads whatever row the reader is positioned on. The caller must already have called Read, as
    /// DataPortal_Fetch does in its loop.
    /// </summary>
    internal static CPPInfo GetCPPInfo(SafeDataReader dr)
    {
      var info = DataPortal.Create<CPPInfo>();
      info.FetchObject(dr);
      return info;
    }
    /// <summary>
    /// Used for rows returned by the API data portal. Keys are matched to property names, and the
    /// third argument true makes DataMapper suppress errors for keys that fail to map instead of
    /// throwing.
    /// </summary>
    internal static CPPInfo GetCPPInfo(System.Collections.Generic.Dictionary<String, Object> pDic)
    {
      var info = DataPortal.Create<CPPInfo>();
      DataMapper.Map(pDic, info, true);
      return info;
    }

    #region Data Access

    /// <summary>
    /// Columns are read by name, so their order in the result set does not matter. SafeDataReader
    /// turns database nulls into empty strings or zero, so the TrimEnd calls do not receive null. A
    /// column missing from the result set makes the lookup by name fail.
    /// </summary>
    void FetchObject(SafeDataReader dr)
    {
      // refresh properties
      LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
      // Trailing blanks are trimmed from every string column, so values compare and display
      // without padding.
      LoadProperty(ContractIdProperty, dr.GetString("CONTRACT_ID").TrimEnd());
      LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
      LoadProperty(AnalR0Property, dr.GetString("ANAL_R0").TrimEnd());
      LoadProperty(AnalR1Property, dr.GetString("ANAL_R1").TrimEnd());
      LoadProperty(AnalR2Property, dr.GetString("ANAL_R2").TrimEnd());
      LoadProperty(AnalR3Property, dr.GetString("ANAL_R3").TrimEnd());
      LoadProperty(AnalR4Property, dr.GetString("ANAL_R4").TrimEnd());
      LoadProperty(AnalR5Property, dr.GetString("ANAL_R5").TrimEnd());
      LoadProperty(AnalR6Property, dr.GetString("ANAL_R6").TrimEnd());
      LoadProperty(AnalR7Property, dr.GetString("ANAL_R7").TrimEnd());
      LoadProperty(AnalR8Property, dr.GetString("ANAL_R8").TrimEnd());
      LoadProperty(AnalR9Property, dr.GetString("ANAL_R9").TrimEnd());
      LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
      // UPDATED is read as an integer and converted into the SmartFloat backing field. Changing
      // this read to GetDecimal would change which conversion runs.
      LoadPropertyConvert<SmartFloat, Int32>(UpdatedProperty, dr.GetInt32("UPDATED"));
      LoadProperty(PaymentNoProperty, dr.GetString("PAYMENT_NO").TrimEnd());
      // The date and period columns arrive as integers, and LoadPropertyConvert turns them into
      // SmartDate or SmartPeriod values.
      LoadPropertyConvert<SmartDate, Int32>(PayDateProperty, dr.GetInt32("PAY_DATE"));
      LoadPropertyConvert<SmartPeriod, Int32>(PayPeriodProperty, dr.GetInt32("PAY_PERIOD"));
      // Money, rate and quantity columns are read as decimal and converted into SmartFloat.
      LoadPropertyConvert<SmartFloat, decimal>(TransAmtProperty, dr.GetDecimal("TRANS_AMT"));
      LoadProperty(CurrencyProperty, dr.GetString("CURRENCY").TrimEnd());
      LoadPropertyConvert<SmartFloat, decimal>(ConvRateProperty, dr.GetDecimal("CONV_RATE"));
      LoadPropertyConvert<SmartFloat, decimal>(AmountProperty, dr.GetDecimal("AMOUNT"));
      LoadPropertyConvert<SmartFloat, decimal>(MemoAmtProperty, dr.GetDecimal("MEMO_AMT"));
      LoadPropertyConvert<SmartDate, Int32>(BillingFromDateProperty, dr.GetInt32("BILLING_FROM_DATE"));
      LoadPropertyConvert<SmartDate, Int32>(BillingToDateProperty, dr.GetInt32("BILLING_TO_DATE"));
      LoadPropertyConvert<SmartFloat, decimal>(QuantityProperty, dr.GetDecimal("QUANTITY"));
      LoadPropertyConvert<SmartFloat, decimal>(UnitPriceProperty, dr.GetDecimal("UNIT_PRICE"));
      LoadPropertyConvert<SmartFloat, decimal>(BillingValueProperty, dr.GetDecimal("BILLING_VALUE"));
      LoadPropertyConvert<SmartInt32, Int32>(BillingFreqProperty, dr.GetInt32("BILLING_FREQ"));
      LoadProperty(BillingFreqUnitProperty, dr.GetString("BILLING_FREQ_UNIT").TrimEnd());
      LoadProperty(ExtDescProperty, dr.GetString("EXT_DESC").TrimEnd());

    }

    #endregion

    #region To String

    /// <summary>
    /// CPPInfoList keys its lookup dictionary on this text. For LineNo 12 the key is "12", so
    /// changing the format breaks GetCPPInfoAsync and ContainsCodeAsync.
    /// </summary>
    public override string ToString()
    {
      return LineNo.ToString();
    }
    #endregion
    string IInfo.Code => LineNo.ToString();

    string IInfo.Lookup => ContractId;
    /// <summary>
    /// Status is always empty for this type.
    /// </summary>
    string IInfo.Status => "";

    #region IDocLink
    /// <summary>
    /// The reference is the doc type, a '#', then the line number. If GetDocType yields T and
    /// LineNo is 7, the result is "T#7".
    /// </summary>
    string IDocLink.GetDocLinkRef() => string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), LineNo.ToString());
    /// <summary>
    /// The doc type is derived from the runtime type name through the ToEditableClassName and Leaf
    /// extensions, not stored on the object.
    /// </summary>
    string IDocLink.GetDocType() => this.GetType().ToEditableClassName().Leaf();
    #endregion
  }
}
