/*
 * Holds one row of the pbs_CONTRACT_PAYMENT_PLAN table as a CSLA editable object, keyed by the
 * integer LineNo and tagged with DTB. The static factories pass a Criteria through the CSLA
 * DataPortal, which runs DataPortal_Create, DataPortal_Fetch or DataPortal_Delete. SaveBOAsync
 * calls SaveAsync, which reaches DataPortal_Insert or DataPortal_Update, and both build their
 * parameters through AddInsertParameters. The same row can be handled as a child: NewChildCPP and
 * GetChildCPP build child objects, and Insert, Update and DeleteSelf work on a connection the
 * caller supplies. Every property except LineNo is exposed as a string, and the date, period,
 * amount and frequency ones hold Smart types that convert on each get and set.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.ComponentModel;

using Csla;
using Csla.Data;

using JALRATO.UI;
using static JALRATO.Ctx;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Helper;
using JALRATO.Database;

using JALRATO.Interfaces;
using JALRATO.Helper.IO;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using JALRATO.Rules.BR;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Contract Payment Plan
    /// </summary>
    [Serializable()]
    [LanletecCommand(Desc = "Contract Payment Plan")]
    [DBAttribute(TableName = "pbs_CONTRACT_PAYMENT_PLAN")]
    public class CPP : EBO<CPP>, IEditable, ISupportScripts
    {
        public const string APICommand = "pbs_bo_re_cpp";

        #region Attributes
        internal string DTB { get => base.EntityCode; set => base.SetEntity(value); }
#pragma warning disable 0169
        #region LineNo  

		/// <summary>
		/// Marked by DataObjectField(true, true) as both key and identity. The private setter uses
		/// LoadProperty, so assigning it runs no rules and leaves the object clean. ExecuteInsert
		/// overwrites it with the value the stored procedure returns.
		/// </summary>
		public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
		[DataObjectField(true, true)]
        [CellInfo(GroupName = "Short Info")]
        public int LineNo
		{
			get { return GetProperty(LineNoProperty); }
			private set {  LoadProperty(LineNoProperty, value); }
		}

		#endregion

		#region ContractId  

		/// <summary>
		/// NewChildCPP fills this from the parent's ContractId. DocLinkField also returns this
		/// property's name.
		/// </summary>
		public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
		[CellInfo("CTR", CellDataType.Combo, GroupName = "Short Info")]
        public string ContractId
		{
			get { return GetProperty(ContractIdProperty); }
			set { SetProperty(ContractIdProperty, value); }
		}

		#endregion

		#region Description  

		public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
		[CellInfo(GroupName = "Short Info",Hidden = true)]
        public string Description
		{
			get { return GetProperty(DescriptionProperty); }
			set { SetProperty(DescriptionProperty, value); }
		}

		#endregion

		#region AnalR0  

		/// <summary>
		/// AnalR0 to AnalR9 map one to one onto the ANAL_R0 to ANAL_R9 columns in FetchObject and
		/// AddInsertParameters. They carry no CellInfo attribute.
		/// </summary>
		public static readonly PropertyInfo<string> AnalR0Property = RegisterProperty<string>(c => c.AnalR0);
        public string AnalR0
		{
			get { return GetProperty(AnalR0Property); }
			set { SetProperty(AnalR0Property, value); }
		}

		#endregion

		#region AnalR1  

		public static readonly PropertyInfo<string> AnalR1Property = RegisterProperty<string>(c => c.AnalR1);
        public string AnalR1
		{
			get { return GetProperty(AnalR1Property); }
			set { SetProperty(AnalR1Property, value); }
		}

		#endregion

		#region AnalR2  

		public static readonly PropertyInfo<string> AnalR2Property = RegisterProperty<string>(c => c.AnalR2);
        public string AnalR2
		{
			get { return GetProperty(AnalR2Property); }
			set { SetProperty(AnalR2Property, value); }
		}

		#endregion

		#region AnalR3  

		public static readonly PropertyInfo<string> AnalR3Property = RegisterProperty<string>(c => c.AnalR3);
        public string AnalR3
		{
			get { return GetProperty(AnalR3Property); }
			set { SetProperty(AnalR3Property, value); }
		}

		#endregion

		#region AnalR4  

		public static readonly PropertyInfo<string> AnalR4Property = RegisterProperty<string>(c => c.AnalR4);
        public string AnalR4
		{
			get { return GetProperty(AnalR4Property); }
			set { SetProperty(AnalR4Property, value); }
		}

		#endregion

		#region AnalR5  

		public static readonly PropertyInfo<string> AnalR5Property = RegisterProperty<string>(c => c.AnalR5);
        public string AnalR5
		{
			get { return GetProperty(AnalR5Property); }
			set { SetProperty(AnalR5Property, value); }
		}

		#endregion

		#region AnalR6  

		public static readonly PropertyInfo<string> AnalR6Property = RegisterProperty<string>(c => c.AnalR6);
        public string AnalR6
		{
			get { return GetProperty(AnalR6Property); }
			set { SetProperty(AnalR6Property, value); }
		}

		#endregion

		#region AnalR7  

		public static readonly PropertyInfo<string> AnalR7Property = RegisterProperty<string>(c => c.AnalR7);
        public string AnalR7
		{
			get { return GetProperty(AnalR7Property); }
			set { SetProperty(AnalR7Property, value); }
		}

		#endregion

		#region AnalR8  

		public static readonly PropertyInfo<string> AnalR8Property = RegisterProperty<string>(c => c.AnalR8);
        public string AnalR8
		{
			get { return GetProperty(AnalR8Property); }
			set { SetProperty(AnalR8Property, value); }
		}

		#endregion

		#region AnalR9  

		public static readonly PropertyInfo<string> AnalR9Property = RegisterProperty<string>(c => c.AnalR9);
        public string AnalR9
		{
			get { return GetProperty(AnalR9Property); }
			set { SetProperty(AnalR9Property, value); }
		}

		#endregion

		#region UpdatedBy  

		public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
		[CellInfo(GroupName = "Short Info",Hidden = true)]
        public string UpdatedBy
		{
			get { return GetProperty(UpdatedByProperty); }
			set { SetProperty(UpdatedByProperty, value); }
		}

		#endregion

		#region Updated  

		public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
		[CellInfo(GroupName = "Short Info",Hidden = true)]
        public string Updated
		{
			get { return GetProperty(UpdatedProperty).DateViewFormat(); }
			private set { LoadPropertyConvert<SmartDate,string>(UpdatedProperty, value); }
		}

		#endregion

		#region PaymentNo  

		public static readonly PropertyInfo<string> PaymentNoProperty = RegisterProperty<string>(c => c.PaymentNo);
		[CellInfo(GroupName ="Planning")]
        public string PaymentNo
		{
			get { return GetProperty(PaymentNoProperty); }
			set { SetProperty(PaymentNoProperty, value); }
		}

		#endregion

		#region PayDate  

		/// <summary>
		/// The column holds an Int32 (FetchObject reads PAY_DATE with GetInt32), which is held as a
		/// SmartDate and shown as text through DateViewFormat. SetPropertyConvert parses the
		/// incoming string.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> PayDateProperty = RegisterProperty<SmartDate>(c => c.PayDate);
		[CellInfo("Calendar", CellDataType.Combo, GroupName ="Planning")]
        public string PayDate
		{
			get { return GetProperty(PayDateProperty).DateViewFormat(); }
			set { SetPropertyConvert<SmartDate,string>(PayDateProperty, value); }
		}

		#endregion

		#region PayPeriod  

		/// <summary>
		/// Same pattern as PayDate, with a SmartPeriod stored as an Int32 column and shown through
		/// PeriodViewFormat.
		/// </summary>
		public static readonly PropertyInfo<SmartPeriod> PayPeriodProperty = RegisterProperty<SmartPeriod>(c => c.PayPeriod);
		[CellInfo("Period", CellDataType.Combo, GroupName ="Planning")]
        public string PayPeriod
		{
			get { return GetProperty(PayPeriodProperty).PeriodViewFormat(); }
			set { SetPropertyConvert<SmartPeriod,string>(PayPeriodProperty, value); }
		}

		#endregion

		#region TransAmt  

		/// <summary>
		/// The getter returns the SmartFloat's Text form, while ConvRate below builds its string
		/// from Float.ToString().
		/// </summary>
		public static readonly PropertyInfo<SmartFloat> TransAmtProperty = RegisterProperty<SmartFloat>(c => c.TransAmt);
		[CellInfo(GroupName ="Planning")]
        public string TransAmt
		{
			get { return  GetProperty(TransAmtProperty).Text; }
			set { SetPropertyConvert<SmartFloat,string>(TransAmtProperty, value); }
		}

		#endregion

		#region Currency  

		public static readonly PropertyInfo<string> CurrencyProperty = RegisterProperty<string>(c => c.Currency);
		[CellInfo("CN", CellDataType.Combo, GroupName ="Planning")]
        public string Currency
		{
			get { return GetProperty(CurrencyProperty); }
			set { SetProperty(CurrencyProperty, value); }
		}

		#endregion

		#region ConvRate  

		/// <summary>
		/// Unlike the other amount fields, this getter turns the numeric Float value into a string
		/// instead of returning Text.
		/// </summary>
		public static readonly PropertyInfo<SmartFloat> ConvRateProperty = RegisterProperty<SmartFloat>(c => c.ConvRate);
		[CellInfo(GroupName ="Planning",Hidden = true)]
        public string ConvRate
		{
			get { return  GetProperty(ConvRateProperty).Float.ToString(); }
			set { SetPropertyConvert<SmartFloat,string>(ConvRateProperty, value); }
		}

		#endregion

		#region Amount 

		public static readonly PropertyInfo<SmartFloat> AmountProperty = RegisterProperty<SmartFloat>(c => c.Amount);
		[CellInfo(GroupName ="Planning",Hidden = true)]
        public string Amount
		{
			get { return  GetProperty(AmountProperty).Text; }
			set { SetPropertyConvert<SmartFloat,string>(AmountProperty, value); }
		}

		#endregion

		#region MemoAmt  

		public static readonly PropertyInfo<SmartFloat> MemoAmtProperty = RegisterProperty<SmartFloat>(c => c.MemoAmt);
		[CellInfo(GroupName ="Planning",Hidden = true)]
        public string MemoAmt
		{
			get { return  GetProperty(MemoAmtProperty).Text; }
			set { SetPropertyConvert<SmartFloat,string>(MemoAmtProperty, value); }
		}

		#endregion

		#region BillingFromDate  

		/// <summary>
		/// This getter and BillingToDate return SmartDate.Text, whereas PayDate and Updated use
		/// DateViewFormat, so the two groups may show dates differently.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> BillingFromDateProperty = RegisterProperty<SmartDate>(c => c.BillingFromDate);
		[CellInfo("Calendar", CellDataType.Combo, GroupName ="Rental Billing")]
        public string BillingFromDate
		{
			get { return  GetProperty(BillingFromDateProperty).Text; }
			set { SetPropertyConvert<SmartDate,string>(BillingFromDateProperty, value); }
		}

		#endregion

		#region BillingToDate  

		public static readonly PropertyInfo<SmartDate> BillingToDateProperty = RegisterProperty<SmartDate>(c => c.BillingToDate);
		[CellInfo("Calendar", CellDataType.Combo, GroupName ="Rental Billing")]
        public string BillingToDate
		{
			get { return  GetProperty(BillingToDateProperty).Text; }
			set { SetPropertyConvert<SmartDate,string>(BillingToDateProperty, value); }
		}

		#endregion

		#region Quantity  

		public static readonly PropertyInfo<SmartFloat> QuantityProperty = RegisterProperty<SmartFloat>(c => c.Quantity);
		[CellInfo(GroupName ="Rental Billing",Tips = "Example : 120 m2")]
        public string Quantity
		{
			get { return  GetProperty(QuantityProperty).Text; }
			set { SetPropertyConvert<SmartFloat,string>(QuantityProperty, value); }
		}

		#endregion

		#region UnitPrice  

		public static readonly PropertyInfo<SmartFloat> UnitPriceProperty = RegisterProperty<SmartFloat>(c => c.UnitPrice);
		[CellInfo(GroupName ="Rental Billing",Tips = "Example 35$/m2 per month")]
        public string UnitPrice
		{
			get { return  GetProperty(UnitPriceProperty).Text; }
			set { SetPropertyConvert<SmartFloat,string>(UnitPriceProperty, value); }
		}

		#endregion

		#region BillingValue  

		public static readonly PropertyInfo<SmartFloat> BillingValueProperty = RegisterProperty<SmartFloat>(c => c.BillingValue);
		[CellInfo(GroupName ="Rental Billing")]
        public string BillingValue
		{
			get { return  GetProperty(BillingValueProperty).Text; }
			set { SetPropertyConvert<SmartFloat,string>(BillingValueProperty, value); }
		}

		#endregion

		#region BillingFreq  

		/// <summary>
		/// The only property that reads through GetPropertyConvert. The others call a member of the
		/// Smart value directly.
		/// </summary>
		public static readonly PropertyInfo<SmartInt32> BillingFreqProperty = RegisterProperty<SmartInt32>(c => c.BillingFreq);
		[CellInfo(GroupName ="Rental Billing", Tips = "Use together with BillingFreqUnit")]
        public string BillingFreq
		{
			get { return  GetPropertyConvert<SmartInt32,string>(BillingFreqProperty); }
			set { SetPropertyConvert<SmartInt32,string>(BillingFreqProperty, value); }
		}

		#endregion

		#region BillingFreqUnit  

		public static readonly PropertyInfo<string> BillingFreqUnitProperty = RegisterProperty<string>(c => c.BillingFreqUnit);
		[CellInfo("PaymtTerms", CellDataType.Combo, GroupName ="Rental Billing", Tips = "M-Monthly, ME=MonthEnd, empty = Monthly, Q=quarterly, QE=End of quarter")]
        public string BillingFreqUnit
		{
			get { return GetProperty(BillingFreqUnitProperty); }
			set { SetProperty(BillingFreqUnitProperty, value); }
		}

		#endregion

		#region ExtDesc  

		public static readonly PropertyInfo<string> ExtDescProperty = RegisterProperty<string>(c => c.ExtDesc);
		[CellInfo(GroupName ="Rental Billing")]
        public string ExtDesc
		{
			get { return GetProperty(ExtDescProperty); }
			set { SetProperty(ExtDescProperty, value); }
		}

		#endregion

#pragma warning restore 0169
#endregion
        
        /// <summary>
        /// Shows the key only. A created object shows the line number that came from its criteria
        /// until an insert replaces it.
        /// </summary>
        public override string ToString()
        {
			return LineNo.ToString();
        }
        /// <summary>
        /// Returns the property name ContractId to the base class through this override.
        /// </summary>
        protected override string DocLinkField() { return "ContractId"; }

        #region Factory Methods

        /// <summary>
        /// Creates a new Contract Payment Plan (CPP) object.
        /// </summary>
        /// <returns>A reference to the created <see cref="CPP"/> object.</returns>
        public static async Task<CPP> NewCPPAsync(string pLineNo)
        {
			// The string line number is turned into an integer by Criteria. DataPortal_Create then
			// fills defaults and checks rules before the object comes back.
			return await DataPortal.CreateAsync<CPP>(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
		}


        /// <summary>
        /// Returns a Contract Payment Plan (CPP) object, based on given parameters.
        /// </summary>
        /// <param name="pLineNo">The LineNo parameter of the CPP to fetch.</param>
        /// <returns>A reference to the fetched <see cref="CPP"/> object.</returns>
        public static async Task<CPP> GetCPPAsync(string pLineNo)
        {
			// DataPortal_Fetch filters by LINE_NO alone. If no row matches, the returned object
			// has only DTB set and keeps its registered property defaults.
			return await DataPortal.FetchAsync<CPP>(new Criteria(){ DB = GetDTB(), LineNo = pLineNo});
		}

        /// <summary>
        /// Deletes the Contract Payment Plan (CPP) object from database.
        /// </summary>
        /// <param name="pLineNo">The LineNo parameter of the CPP to delete.</param>
        public static async Task<string> DeleteCPPAsync(string pLineNo)
        {
			// The result of the delete is not examined, so the same line number string is returned
			// whether or not a row was removed.
			await DataPortal.DeleteAsync<CPP>(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
			return pLineNo;
        }

        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            // A result of zero or less returns false without querying. For example, "12" becomes
            // 12 and goes to the COUNT query.
            int pline = pLineNo.ToInteger();
            if (pline <= 0) return false;

            // Single quotes are doubled so the code stays inside the SQL literal. For example,
            // AB'C becomes AB''C.
            string entityCode = Ctx.EntityInfo.GetMasterEntityCode(typeof(CPP))?.Replace("'", "''");
            // Counts rows matching both DTB and line number, so two or more matches still give
            // true.
            int result = await SQLCommander.GetScalarIntegerAsync($"SELECT COUNT(*) FROM pbs_CONTRACT_PAYMENT_PLAN WHERE DTB='{entityCode}' AND LINE_NO = {pline}");
            return result > 0;
        }
        #endregion

        /// <summary>
        /// Two guards run in order before saving. An unchanged object is reported as not dirty
        /// before the savable check runs. ApplyEdit closes any open edit level, which CSLA requires
        /// before a root object is saved. SaveAsync returns the saved instance, so callers must use
        /// the returned object. The CPPInfoList cache is invalidated only when
        /// Ctx.IsBatchSavingMode is false.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
		{
			if (!IsDirty)
				ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
			if (!IsSavable)
				ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));
			ApplyEdit();
			var result = await SaveAsync();
			if(Ctx.IsBatchSavingMode == false)
				CPPInfoList.InvalidateCache();
			return result;
		}
		

		/// <summary>
		/// Clones this object and gives the copy the current DTB and the new line number. MarkNew
		/// makes its next save an insert, and the stored procedure's output then replaces that line
		/// number. Rules are checked on the copied values so broken rules are current, and the
		/// result is wrapped with Task.FromResult without awaiting anything.
		/// </summary>
		public Task<CPP> CopyBOAsync(string pLineNo)
		{
			CPP newBO = this.Clone();
			newBO.DTB = GetDTB();
			newBO.LineNo = pLineNo.ToInteger();
			newBO.MarkNew();
			// Business Rule
			newBO.BusinessRules.CheckRules();
			newBO.ApplyEdit();
			return Task.FromResult(newBO);
		}	
        

        #region Data Access - Create

        /// <summary>
        /// Called when creating a new Contract Payment Plan (CPP) object.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Inside BypassPropertyChecks, SetProperty assigns values without per-property checks.
            // SetDefaultValues runs first, so the assignments below override any defaults it sets
            // for the same properties.
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                DTB = criteria.DB;
                LineNo = criteria.LineNo.ToInteger();
				#region DefaultValue
			
				// Every property is reset to an empty string. For the Smart-typed ones, the empty
				// text goes through their conversion, so the stored value is whatever each Smart
				// type makes of empty input.
				ContractId = string.Empty;
				Description = string.Empty;
				AnalR0 = string.Empty;
				AnalR1 = string.Empty;
				AnalR2 = string.Empty;
				AnalR3 = string.Empty;
				AnalR4 = string.Empty;
				AnalR5 = string.Empty;
				AnalR6 = string.Empty;
				AnalR7 = string.Empty;
				AnalR8 = string.Empty;
				AnalR9 = string.Empty;
				UpdatedBy = string.Empty;
				// Allowed here because the private setter is reachable inside the class.
				Updated = string.Empty;
				PaymentNo = string.Empty;
				PayDate = string.Empty;
				PayPeriod = string.Empty;
				TransAmt = string.Empty;
				Currency = string.Empty;
				ConvRate = string.Empty;
				Amount = string.Empty;
				MemoAmt = string.Empty;
				BillingFromDate = string.Empty;
				BillingToDate = string.Empty;
				Quantity = string.Empty;
				UnitPrice = string.Empty;
				BillingValue = string.Empty;
				BillingFreq = string.Empty;
				BillingFreqUnit = string.Empty;
				ExtDesc = string.Empty;
				#endregion
            }

            // Rules run once, after all defaults are in place, so broken rules for a new object
            // reflect the complete set of values.
            BusinessRules.CheckRules();
            
        }
        #endregion

        #region Data Access - Fetch

        /// <summary>
        /// Loads a Contract Payment Plan (CPP) object from the database, based on given parameters.
        /// </summary>
        /// <param name="criteria">The fetch criteria.</param>
        private void DataPortal_Fetch(Criteria criteria)
        {
			// DTB comes from the criteria, not from the fetched row, because the SELECT does not
			// filter on it.
			DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn,criteria);
            }
        }

        /// <summary>
        /// Loads a Contract Payment Plan (CPP) object from the database, based on given criteria.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
				
                // Criteria.LineNo is the ToString of a stored int, so the interpolated text is
                // always an integer literal.
                cm.SetDBCommand(CommandType.Text,$"SELECT * FROM pbs_CONTRACT_PAYMENT_PLAN WHERE LINE_NO = { criteria.LineNo }");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is read. With no row, FetchObject is skipped and the
                    // properties keep their current values.
                    if (dr.Read())
                        FetchObject(dr);
                }
            }
            
        } 

        /// <summary>
        /// Transfers Raw data from the DataReader to the object fields
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            // LoadProperty writes values without marking the object dirty or running rules.
            // SafeDataReader returns empty strings and zeros for database nulls, so TrimEnd never
            // sees null. TrimEnd drops trailing spaces, so "C001   " loads as "C001".
            using (BypassPropertyChecks)
            {
				LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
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
				// Date columns arrive as Int32 and convert into SmartDate. A null column reads as
				// 0 through SafeDataReader before conversion.
				LoadPropertyConvert<SmartDate,Int32>(UpdatedProperty, dr.GetInt32("UPDATED"));
				LoadProperty(PaymentNoProperty, dr.GetString("PAYMENT_NO").TrimEnd());
				LoadPropertyConvert<SmartDate,Int32>(PayDateProperty, dr.GetInt32("PAY_DATE"));
				LoadPropertyConvert<SmartPeriod,Int32>(PayPeriodProperty, dr.GetInt32("PAY_PERIOD"));
				// Decimal columns convert into SmartFloat here, and AddInsertParameters converts
				// them back to Decimal, so the types match both ways.
				LoadPropertyConvert<SmartFloat,Decimal>(TransAmtProperty, dr.GetDecimal("TRANS_AMT"));
				LoadProperty(CurrencyProperty, dr.GetString("CURRENCY").TrimEnd());
				LoadPropertyConvert<SmartFloat,Decimal>(ConvRateProperty, dr.GetDecimal("CONV_RATE"));
				LoadPropertyConvert<SmartFloat,Decimal>(AmountProperty, dr.GetDecimal("AMOUNT"));
				LoadPropertyConvert<SmartFloat,Decimal>(MemoAmtProperty, dr.GetDecimal("MEMO_AMT"));
				LoadPropertyConvert<SmartDate,Int32>(BillingFromDateProperty, dr.GetInt32("BILLING_FROM_DATE"));
				LoadPropertyConvert<SmartDate,Int32>(BillingToDateProperty, dr.GetInt32("BILLING_TO_DATE"));
				LoadPropertyConvert<SmartFloat,Decimal>(QuantityProperty, dr.GetDecimal("QUANTITY"));
				LoadPropertyConvert<SmartFloat,Decimal>(UnitPriceProperty, dr.GetDecimal("UNIT_PRICE"));
				LoadPropertyConvert<SmartFloat,Decimal>(BillingValueProperty, dr.GetDecimal("BILLING_VALUE"));
				LoadPropertyConvert<SmartInt32,Int32>(BillingFreqProperty, dr.GetInt32("BILLING_FREQ"));
				LoadProperty(BillingFreqUnitProperty, dr.GetString("BILLING_FREQ_UNIT").TrimEnd());
				LoadProperty(ExtDescProperty, dr.GetString("EXT_DESC").TrimEnd());
            }
        }
        #endregion

        #region Data Access - Insert

        /// <summary>
        /// Inserts a new Contract Payment Plan (CPP) object in the database.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // Opens its own connection and delegates. The child Insert method reuses ExecuteInsert
            // with a connection passed in by the parent.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
				ExecuteInsert(cn);
            }
        }

		/// <summary>
        /// Inserts a new Contract Payment Plan (CPP) object in the database.
        /// </summary>
        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The stored procedure receives @LINE_NO as an output parameter. After execution
                // its value replaces LineNo, so the database decides the key.
                cm.SetDBCommand(CommandType.StoredProcedure,"pbs_CPP_Insert1");
                cm.AddWithValue("@LINE_NO", LineNo, ParameterDirection.Output);
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
				// Assigning through the private setter uses LoadProperty, so the new key does not
				// mark the object dirty.
				LineNo = cm.GetReturnIdAsInteger("@LINE_NO");
			}
        }

		private void AddInsertParameters(IDbCommand cm)
		{
			cm.AddWithValue("@DTB",DTB);
			cm.AddWithValue("@CONTRACT_ID",ReadProperty(ContractIdProperty));
			cm.AddWithValue("@DESCRIPTION",ReadProperty(DescriptionProperty));
			cm.AddWithValue("@ANAL_R0",ReadProperty(AnalR0Property));
			cm.AddWithValue("@ANAL_R1",ReadProperty(AnalR1Property));
			cm.AddWithValue("@ANAL_R2",ReadProperty(AnalR2Property));
			cm.AddWithValue("@ANAL_R3",ReadProperty(AnalR3Property));
			cm.AddWithValue("@ANAL_R4",ReadProperty(AnalR4Property));
			cm.AddWithValue("@ANAL_R5",ReadProperty(AnalR5Property));
			cm.AddWithValue("@ANAL_R6",ReadProperty(AnalR6Property));
			cm.AddWithValue("@ANAL_R7",ReadProperty(AnalR7Property));
			cm.AddWithValue("@ANAL_R8",ReadProperty(AnalR8Property));
			cm.AddWithValue("@ANAL_R9",ReadProperty(AnalR9Property));
			cm.AddWithValue("@UPDATED_BY",ReadProperty(UpdatedByProperty));
			// The stored Updated property is ignored here. Each insert or update stamps the
			// current date converted by ToSunDate.
			cm.AddWithValue("@UPDATED",DateTime.Today.ToSunDate());
			cm.AddWithValue("@PAYMENT_NO",ReadProperty(PaymentNoProperty));
			// Converts the Smart values back to the Int32 and Decimal types that FetchObject
			// reads, so values round-trip through the same column types.
			cm.AddWithValue("@PAY_DATE",ReadPropertyConvert<SmartDate,Int32>(PayDateProperty));
			cm.AddWithValue("@PAY_PERIOD",ReadPropertyConvert<SmartPeriod,Int32>(PayPeriodProperty));
			cm.AddWithValue("@TRANS_AMT",ReadPropertyConvert<SmartFloat,Decimal>(TransAmtProperty));
			cm.AddWithValue("@CURRENCY",ReadProperty(CurrencyProperty));
			cm.AddWithValue("@CONV_RATE",ReadPropertyConvert<SmartFloat,Decimal>(ConvRateProperty));
			cm.AddWithValue("@AMOUNT",ReadPropertyConvert<SmartFloat,Decimal>(AmountProperty));
			cm.AddWithValue("@MEMO_AMT",ReadPropertyConvert<SmartFloat,Decimal>(MemoAmtProperty));
			cm.AddWithValue("@BILLING_FROM_DATE",ReadPropertyConvert<SmartDate,Int32>(BillingFromDateProperty));
			cm.AddWithValue("@BILLING_TO_DATE",ReadPropertyConvert<SmartDate,Int32>(BillingToDateProperty));
			cm.AddWithValue("@QUANTITY",ReadPropertyConvert<SmartFloat,Decimal>(QuantityProperty));
			cm.AddWithValue("@UNIT_PRICE",ReadPropertyConvert<SmartFloat,Decimal>(UnitPriceProperty));
			cm.AddWithValue("@BILLING_VALUE",ReadPropertyConvert<SmartFloat,Decimal>(BillingValueProperty));
			cm.AddWithValue("@BILLING_FREQ",ReadPropertyConvert<SmartInt32,Int32>(BillingFreqProperty));
			cm.AddWithValue("@BILLING_FREQ_UNIT",ReadProperty(BillingFreqUnitProperty));
			cm.AddWithValue("@EXT_DESC",ReadProperty(ExtDescProperty));
		}

		#endregion

        #region Data Access - Update

        /// <summary>
        /// Updates in the database all changes made to the Contract Payment Plan (CPP) object.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
				ExecuteUpdate(cn);
            }
        }

		/// <summary>
        /// Updates in the database all changes made to the Contract Payment Plan (CPP) object.
        /// </summary>
        private void ExecuteUpdate(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure,"pbs_CPP_Update1");
                // Here @LINE_NO is an input that names the row to change, and the remaining
                // parameters are the same ones the insert sends.
                cm.AddWithValue("@LINE_NO",LineNo);
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        #endregion

        #region Data Access - Delete

        /// <summary>
        /// Self-deletes the Contract Payment Plan (CPP) object from database.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            // The row is chosen by the integer text of the criteria line number alone.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
				using (var cm = cn.CreateSQLCommand(CommandType.Text))
				{
					cm.CommandText = "DELETE FROM pbs_CONTRACT_PAYMENT_PLAN WHERE LINE_NO = " + criteria.LineNo + " ";
					cm.ExecuteNonQuery();
				}
            }
        }
        #endregion
		#region UI Methods
		/// <summary>
		/// Builds the UI task descriptor for RentalFeePlan, with its icon, caption and button
		/// placement. AddCallMethod registers the method by name under the Chores category.
		/// GetScriptDictionary calls this to fill its entry.
		/// </summary>
		UITasks RentalFeePlan_Imp() 
		{
			UITasks methods = new UITasks(this)
			{
				IconName = "Scheduling/Calendar",
				CaptionKey = "Rental Plan",
				ButtonLocation = ScriptButtonLocation.BottomAndPopup
			};
			methods.AddCallMethod(ScriptCategory.Chores,nameof(RentalFeePlan));
			return methods;
		}
		
		void RentalFeePlan()
		{
		}
		#endregion
		/// <summary>
		/// A fresh case-insensitive dictionary and UITasks instance are built on every call, so a
		/// key such as "rentalfeeplan" finds the same entry.
		/// </summary>
		Dictionary<string, UITasks> ISupportScripts.GetScriptDictionary()
		{
			return new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase)
			{
				{ nameof(RentalFeePlan), RentalFeePlan_Imp() }
			};
		}
		#region Child Factory Methods
		/// <summary>
		/// Lets other classes in the assembly trigger this object's rule check.
		/// </summary>
		internal void CheckRules() { BusinessRules.CheckRules(); }
		[SerializableAttribute]
		private class Criteria :CRB<Criteria>
		{
			public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
			public string LineNo
			{
				get { return ReadProperty(LineNoProperty).ToString(); }
				set { LoadProperty(LineNoProperty, value.ToInteger()); }
			}
			public override string ToString()
			{
				return LineNo.ToString();
			}
		}
		/// <summary>
		/// Built with a synchronous Create, then given the parent's ContractId. MarkAsChild means
		/// it is saved through the parent calling Insert, Update or DeleteSelf, not through its own
		/// SaveAsync.
		/// </summary>
		internal static CPP NewChildCPP(CTR parentCTR)
		{
			CPP BO = DataPortal.Create<CPP>();
			BO.ContractId = parentCTR.ContractId;
			BO.MarkAsChild();
			return BO;
		}

		/// <summary>
		/// Loads from the caller's reader at its current row, and the caller moves the reader
		/// forward. MarkOld makes a later save call Update rather than Insert, and MarkAsChild ties
		/// saving to the parent.
		/// </summary>
		internal static CPP GetChildCPP(SafeDataReader dr, bool SuppressValidation)
        {
            CPP BO = DataPortal.Create<CPP>();
			BO.FetchObject(dr);
			BO.MarkOld();
			BO.MarkAsChild();
            return BO;
        }

		/// <summary>
		/// A new object has no row yet, so there is nothing to delete and the method returns early.
		/// </summary>
		internal void DeleteSelf(IDbConnection cn)
        {
            if (IsNew == true)
                return;
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Deletes by LineNo alone, in the connection the caller supplies.
                cm.CommandText = $"DELETE FROM pbs_CONTRACT_PAYMENT_PLAN WHERE LINE_NO = {LineNo} ";
                cm.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Clean objects are skipped. After the insert, MarkOld clears the new and dirty state, so
        /// the next save of this child runs Update.
        /// </summary>
        internal void Insert(IDbConnection cn)
        {
            if (!IsDirty)
                return;
			ExecuteInsert(cn);
            MarkOld();
        }

        /// <summary>
        /// Updates in the database all changes made to the CPP in an ADO.NET SQLTransaction Context.
        /// </summary>
        internal void Update(IDbConnection cn)
        {
			// Same pattern as Insert. Only dirty children are written, and MarkOld then clears the
			// dirty state.
			if (!IsDirty)
                return;
			ExecuteUpdate(cn);
            MarkOld();
        }        
        #endregion
    }
}
