namespace JALRATO.BO.RE;

using JALRATO.Database;
using JALRATO.Interfaces;
using System;
using System.Collections.Generic;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using System.Threading.Tasks;
using System.Data;

/// <summary>
/// Represents the Contract the master entity that contract information
/// </summary>
/// <remarks>
/// tables involved:
/// pbs_CONTRACT            ... master entity
/// pbs_CONTRACT_PAYMENT_PLAN   ... payment plan
/// </remarks>
[Serializable]
#region Descriptive Attributes
[JALRATO.Helper.LanletecCommand(Desc = "Contract (RE)")]
[JALRATO.Helper.DB(TableName = "pbs_CONTRACT")]
#endregion
public class CTR : EBO<CTR>, IEditable, ISupportScripts
{
	#region backing API attributes
	/// <summary>
	/// Command name for the backing API; as a const it is compiled into every caller that
	/// references it, so changing it requires rebuilding those callers.
	/// </summary>
	public const string APICommand = "pbs_bo_re_ctr";
	#endregion

	/// <summary>
	/// This is the database name of the entity
	/// </summary>
	/// <remarks>
	/// DTB is not intent to expose to the user.
	/// </remarks>
	internal string DTB
	{
		// DTB reads the base EntityCode and writes through SetEntity, so every query and parameter
		// below that binds this.DTB uses the entity code held by the base object; it is set by
		// DataPortal_Create, DataPortal_Fetch and CopyBOAsync.
		get { return EntityCode; }
		set { SetEntity(value); }
	}

	/// <summary>
	/// The Contract ID of the new contract 
	/// </summary>
	/// <remarks>
	/// ContractId has to be unique
	/// </remarks>
	/// <example>
	/// <b>CTR c = await CTR.NewCTRAsync("NORTHWD");</b>
	/// </example>
	[System.ComponentModel.DataObjectField(true, false)]
	[CellInfo("CTR", GroupName = "Short Info")]
	[JALRATO.Helper.Rule(Required = true)]
	public string ContractId
	{
		// The setter is private and uses LoadProperty, so outside code cannot change the key; it
		// is assigned only in DataPortal_Create and CopyBOAsync, while FetchObject loads the field
		// directly.
		get { return GetProperty(ContractIdProperty); }
		private set { LoadProperty(ContractIdProperty, value); }
	}

	/// <summary>
	/// The title of the contract
	/// </summary>
	/// <remarks>
	/// Usually it is the unit IDs and client's names
	/// </remarks>
	/// <example>
	/// <b>contract.Title = "Apartment Unit A101";</b>
	/// </example>
	[CellInfo(GroupName = "Short Info")]
	public string Title
	{
		get { return GetProperty(TitleProperty); }
		set { SetProperty(TitleProperty, value); }
	}

	/// <summary>
	/// Contract type
	/// </summary>
	[CellInfo(GroupName = "Short Info", Tips = "Contract type is used to classify contracts to groups. It stored to Analysis O8")]
	public string ContractType
	{
		// ContractType has no field of its own: it reads and writes AnalO8, so a change to either
		// property is the same change and is persisted in the ANAL_O8 column.
		get { return AnalO8; }
		set { AnalO8 = value; }
	}

	/// <summary>
	/// ClientId identifies whom orders this contract.
	/// </summary>
	/// <remarks>
	/// It is a foreign key to the Client Entity 
	/// </remarks>
	/// <example>
	/// <b>contract.ClientId = "ALFKI";</b>
	/// </example>
	[CellInfo(GroupName = "Client Info")]
	[JALRATO.Helper.Rule(Required = true)]
	public string ClientId
	{
		get { return GetProperty(ClientIdProperty); }
		set { SetProperty(ClientIdProperty, value); }
	}

	/// <summary>
	/// PropertyId identifies the property of this contract.
	/// </summary>
	/// <remarks>
	/// It is a foreign key to the Property Entity 
	/// </remarks>
	[CellInfo("JALRATO.BO.RE.PRO", GroupName = "Property Info")]
	public string PropertyId
	{
		get { return GetProperty(PropertyIdProperty); }
		set { SetProperty(PropertyIdProperty, value); }
	}

	/// <summary>
	/// Employee ID who oversee this contract (responsible person)
	/// </summary>
	/// <remarks>
	/// EmplId refers to the employee IDs in Employee table, which is responsible of this contract
	/// </remarks>
	[CellInfo("JALRATO.BO.HR.EMP", GroupName = "Short Info",Tips = "Person in charge, who take care of this contract")]
	public string EmplId
	{
		get { return GetProperty(EmplIdProperty); }
		set { SetProperty(EmplIdProperty, value); }
	}

	/// <summary>
	/// Employee ID who signed this contract.
	/// </summary>
	/// <remarks>
	/// EmplId refers to the employee IDs in Employee table, who signed this contract.
	/// </remarks>
	[CellInfo("JALRATO.BO.HR.EMP", GroupName = "Short Info", Tips = "Employee who signs this contract")]
	public string SignedBy
	{
		// SignedBy and Dag are separate properties but are saved together in SIGNED_BY; see
		// AddInsertParameters and FetchObject for the 10 plus 5 character layout.
		get { return GetProperty(SignedByProperty); }
		set { SetProperty(SignedByProperty, value); }
	}

	/// <summary>
	/// Department Code 
	/// </summary>
	[CellInfo("JALRATO.UsrMan.DA", GroupName = "Short Info")]
	public string Dag
	{
		get { return GetProperty(DagProperty); }
		set { SetProperty(DagProperty, value); }
	}
	/// <summary>
	/// The contract date
	/// </summary>
	/// <remarks>
	/// The contract date refers to the business date which the contract is signed
	/// </remarks>
	/// <example>
	/// <b>cb.ContrDate = "20170518";</b><br/>
	/// <b>Console.WriteLine(cb.ContrDate);</b>
	/// </example>
	[CellInfo("Calendar", GroupName = "Contract Dates", Tips = "The date when contract is signed")]
	public string ContrDate
	{
		get
		{
			// The getter returns the SmartDate's Text and the setter hands the string to
			// SetPropertyConvert, which turns it into a SmartDate; in the database the value lives
			// in an integer column. StartDate, EndDate and AnnualRevDate follow the same pattern.
			return GetProperty(ContrDateProperty).Text;
		}
		set { SetPropertyConvert(ContrDateProperty, value); }
	}

	/// <summary>
	/// The starting date
	/// </summary>
	/// <remarks>
	/// StartDate refers to the starting time in which the contract enter into force. 
	/// For the non-loyalty units, the amount of handling fee will be accumulated since the starting date.
	/// Mostly, startdate is the same as EJB (enter into business) date, when the unit is to transfer to customer.  
	/// </remarks>
	[CellInfo("Calendar", GroupName = "Contract Dates", Tips = "The date when contract start to generate receivables transactions")]
	public string StartDate
	{
		get
		{
			return GetProperty(StartDateProperty).Text;
		}
		set { SetPropertyConvert(StartDateProperty, value); }
	}

	/// <summary>
	/// This is the delivery date (with conditions)
	/// </summary>
	/// <remarks>
	/// the ending date refers to the expiration of the contract.
	/// </remarks>
	[CellInfo("Calendar", GroupName = "Contract Dates", Tips = "The delivery date of this contract. When contract object is handled to customer")]
	public string EndDate
	{
		get
		{
			return GetProperty(EndDateProperty).Text;
		}
		set { SetPropertyConvert(EndDateProperty, value); }
	}

    /// <summary>
    /// This is the annual revision date
    /// </summary>
    /// <remarks>
    /// the annual review date refers to when the client is going to alert to work on the yearly revision.
	///  The date is to be redefined for the next period
    /// </remarks>
    [CellInfo("Calendar", GroupName = "Contract Dates", Tips="In case the contract is needed to revise annually (renting). This date is used to alert the person in charge.", Hidden = true)]
	public string AnnualRevDate
    {
        get
        {
            return GetProperty(AnnualRevDateProperty).Text;
        }
        set { SetPropertyConvert(AnnualRevDateProperty, value); }
    }

	/// <summary>
	/// Number of days before the contract's ending date (0 means OFF) 
	/// </summary>
	[CellInfo( GroupName = "Contract Dates", Tips = "How many days before the end date of contract. The person incharge should take action.", Hidden = true)]
	public string NotifyDays
	{
		// NotifyDays is held as a SmartInt32 and converted to a string on every read and back on
		// every write; it is saved as an integer.
		get { return GetPropertyConvert<SmartInt32, string>(NotifyDaysProperty); }
		set { SetPropertyConvert(NotifyDaysProperty, value); }
	}

    /// <summary>
    /// Amount
    /// </summary>
    /// <example>
    /// <b>cb.Amount = "1000.90"</b><br/>
    /// <b>string amount = cb.Amount</b>
    /// </example>
    [CellInfo(GroupName = "Contract Values", Tips = "Enter the contract value")]
    public string Amount
    {
        // Amount is held as a SmartFloat, shown as its Text and sent to the AMOUNT parameter as a
        // decimal.
        get { return GetProperty(AmountProperty).Text; }
		set { SetPropertyConvert(AmountProperty, value); }
    }
    /// <summary>
    /// Tax Rate
    /// </summary>
    /// <example>
    /// <b>cb.TaxRate = "0.1"</b><br/>
    /// </example>
    [CellInfo(GroupName = "Contract Values", Tips = "Enter the tax rate")]
	[JALRATO.Helper.Rule(RegexRule = "^[0-9,\\.]*$")]
    public string TaxRate
    {
        // TaxRate stays plain text with no numeric conversion; the pattern in the Rule attribute
        // admits only digits, commas and dots, so "0.1" and "0,1" pass, "10%" does not, and an
        // empty string also matches.
        get { return GetProperty(TaxRateProperty);}
        set { SetProperty(TaxRateProperty, value); }

    }
   
    /// <summary>
    /// Currency Code
    /// </summary>
    [CellInfo("JALRATO.BO.LA.CN", GroupName = "Contract Values", Tips = "The currency of contract value")]
    public string ConvCode
    {
		get { return GetProperty(ConvCodeProperty); }
		set { SetProperty(ConvCodeProperty, value); }
	}

	#region Payment terms

	/// <summary>
	/// PaymentTerms code
	/// </summary>
	[CellInfo("PTD", GroupName = "Payment Plan", Tips = "Select from the list of payment term, applying for this contract. If empty, the payment term of the attached unit is used")]
	public string PaymtTerms
	{
		get { return GetProperty(PaymtTermsProperty); }
		set { SetProperty(PaymtTermsProperty, value); }
	}

	/// <summary>
	/// Description of PaymentTerms
	/// </summary>
	[CellInfo(GroupName = "Payment Plan", Tips = "Short description of the payment term")]
	public string PaymtDesc
	{
		get { return GetProperty(PaymtDescProperty); }
		set { SetProperty(PaymtDescProperty, value); }
	}

	#endregion Payment terms

	/// <summary>
	/// Template and layout of the contract
	/// </summary>
	[CellInfo(GroupName = "Short Info", Tips = "The template, which is used to print out this contract")]
	public string ContrTemplate
	{
		get { return GetProperty(ContrTemplateProperty); }
		set { SetProperty(ContrTemplateProperty, value); }
	}

    /// <summary>
    /// Status of the contract.
    /// </summary>
    /// <remarks>
    /// Contract Status will be changed when some activities related to the contracts are handled
    /// </remarks>
    /// <example>
    /// <b>contract.ContrStatus = CTRStatus.Pending;</b>
    /// </example>
    [CellInfo(GroupName = "Short Info", Tips = "Contract status is normally set by contract processing.")]
	public CTRStatus ContrStatus
    {
        // The status stays an enum in memory and is read from and written to CONTR_STATUS as an
        // int; a new contract starts as CTRStatus.Draft.
        get { return GetProperty(ContrStatusProperty); }
        set { SetProperty(ContrStatusProperty, value); }
    }

    #region Notes property

    
    /// <summary>
    /// Statement for the contract
    /// </summary>
    [CellInfo(ControlType = CtrlType.RichEdit, GroupName = "Memo")]
    public string Notes
    {
        get { return GetProperty(NotesProperty); }
        set { SetProperty(NotesProperty, value); }
    }

    #endregion Notes property

    #region Analysis codes

	public string AnalO0
	{
		get { return GetProperty(AnalO0Property); }
		set { SetProperty(AnalO0Property, value); }
	}
	public string AnalO1
	{
		get { return GetProperty(AnalO1Property); }
		set { SetProperty(AnalO1Property, value); }
	}

	public string AnalO2
	{
		get { return GetProperty(AnalO2Property); }
		set { SetProperty(AnalO2Property, value); }
	}

	public string AnalO3
	{
		get { return GetProperty(AnalO3Property); }
		set { SetProperty(AnalO3Property, value); }
	}

	public string AnalO4
	{
		get { return GetProperty(AnalO4Property); }
		set { SetProperty(AnalO4Property, value); }
	}
	public string AnalO5
	{
		get { return GetProperty(AnalO5Property); }
		set { SetProperty(AnalO5Property, value); }
	}
	public string AnalO6
	{
		get { return GetProperty(AnalO6Property); }
		set { SetProperty(AnalO6Property, value); }
	}
	public string AnalO7
	{
		get { return GetProperty(AnalO7Property); }
		set { SetProperty(AnalO7Property, value); }
	}
	/// <summary>
	/// Contract Type
	/// </summary>
	public string AnalO8
	{
		get { return GetProperty(AnalO8Property); }
		set { SetProperty(AnalO8Property, value); }
	}

	/// <summary>
	/// AnalOg="InterestInfo" Profile
	/// </summary>
	[CellInfo(Tips="This profile is the Pricebook Code, which is used for calculation fine of late payment. See user table OverdueDeptFine")]
	public string InterestProfile
	{
		// InterestProfile wraps AnalO9 the same way ContractType wraps AnalO8, so it is saved in
		// the ANAL_O9 column.
		get { return AnalO9; }
		set { AnalO9 = value; }
	}
	/// <summary>
	/// AnalOg="InterestInfo" Profile
	/// </summary>
	public string AnalO9
	{
		get { return GetProperty(AnalO9Property); }
		set { SetProperty(AnalO9Property, value); }
	}
	#endregion analysis code

	#region Extended Description
	/// <summary>
	/// Extension code01
	/// </summary>
	[CellInfo(GroupName = "Extended", Hidden = true)]
	public string ExtDesc01
	{
		get { return GetProperty(ExtDesc01Property); }
		set { SetProperty(ExtDesc01Property, value); }
	}

	/// <summary>
	/// Extension code02
	/// </summary>
	[CellInfo(GroupName = "Extended", Hidden = true)]
	public string ExtDesc02
	{
		get { return GetProperty(ExtDesc02Property); }
		set { SetProperty(ExtDesc02Property, value); }
	}

	/// <summary>
	/// Extension code03
	/// </summary>
	[CellInfo(GroupName = "Extended", Hidden = true)]
	public string ExtDesc03
	{
		get { return GetProperty(ExtDesc03Property); }
		set { SetProperty(ExtDesc03Property, value); }
	}
	/// <summary>
	/// Extension code04
	/// </summary>
	[CellInfo(GroupName = "Extended", Hidden = true)]
	public string ExtDesc04
	{
		get { return GetProperty(ExtDesc04Property); }
		set { SetProperty(ExtDesc04Property, value); }
	}

	/// <summary>
	/// Extension code05
	/// </summary>
	[CellInfo(GroupName = "Extended", Hidden = true)]
	public string ExtDesc05
	{
		get { return GetProperty(ExtDesc05Property); }
		set { SetProperty(ExtDesc05Property, value); }
	}

	/// <summary>
	/// Extension code06
	/// </summary>
	[CellInfo(GroupName = "Extended", Hidden = true)]
	public string ExtDesc06
	{
		get { return GetProperty(ExtDesc06Property); }
		set { SetProperty(ExtDesc06Property, value); }
	}

	/// <summary>
	/// Extension code07
	/// </summary>
	[CellInfo(GroupName = "Extended", Hidden = true)]
	public string ExtDesc07
	{
		get { return GetProperty(ExtDesc07Property); }
		set { SetProperty(ExtDesc07Property, value); }
	}
	/// <summary>
	/// Extension code08
	/// </summary>
	[CellInfo(GroupName = "Extended", Hidden = true)]
	public string ExtDesc08
	{
		get { return GetProperty(ExtDesc08Property); }
		set { SetProperty(ExtDesc08Property, value); }
	}

	/// <summary>
	/// Extension code09
	/// </summary>
	[CellInfo(GroupName = "Extended", Hidden = true)]
	public string ExtDesc09
	{
		get { return GetProperty(ExtDesc09Property); }
		set { SetProperty(ExtDesc09Property, value); }
	}

	/// <summary>
	/// Extension code10
	/// </summary>
	[CellInfo(GroupName = "Extended",  Hidden = true)]
	public string ExtDesc10
    {
		get { return GetProperty(ExtDesc10Property); }
		set { SetProperty(ExtDesc10Property, value); }
	}
	#endregion Extended Description

	#region System public property

	/// <summary>
	/// Updated - yyyyMMdd
	/// </summary>
	[CellInfo(Hidden = true)]
    public string Updated
    {
        get
        {
			return GetProperty(UpdatedProperty).Text;
		}
        // The private setter is used only inside this class; the UPDATED value written on save is
        // not taken from this property but recomputed in AddInsertParameters.
        private set { LoadPropertyConvert(UpdatedProperty, value); }
    }

    /// <summary>
    /// UpdatedBy - UserCode
    /// </summary>
    public string UpdatedBy
    {
        get { return GetProperty(UpdatedByProperty); }
        private set { LoadProperty(UpdatedByProperty, value); }
    }

    #endregion System public property

	#region Child objects

	/// <summary>
	/// Payment plan of the contract
	/// </summary>
	[TableRangeInfo("Payment Plan")]
	public CPPs PaymentPlan
	{
		get
		{
			// On first read, when the field manager holds no payment plan yet, the getter creates
			// an empty child list with CPPs.NewChildCPPs(this); after a fetch the field already
			// exists and the fetched list is returned. Because IsValid, IsDirty and
			// DataPortal_Insert read this getter, a contract that never touched its plan still has
			// a list to validate and save.
			if (!FieldManager.FieldExists(PaymentPlanProperty))
				PaymentPlan = CPPs.NewChildCPPs(this);
			return GetProperty(PaymentPlanProperty);
		}
		private set
		{
			// LoadProperty stores the child without going through SetProperty, so PropertyChanged
			// is raised by hand afterwards for bound views.
			LoadProperty(PaymentPlanProperty, value);
			OnPropertyChanged(PaymentPlanProperty);
		}
	}

	/// <summary>
	/// Co-owners of the contract
	/// </summary>
	[TableRangeInfo("")]
	public CNTs ContractOwners
	{
		get
		{
			// Same on-demand creation as PaymentPlan, using CNTs.NewChildCNTs(this).
			if (!FieldManager.FieldExists(ContractOwnersProperty))
				ContractOwners = CNTs.NewChildCNTs(this);
			return GetProperty(ContractOwnersProperty);
		}
		private set
		{
			LoadProperty(ContractOwnersProperty, value);
			OnPropertyChanged(ContractOwnersProperty);
		}
	}

	[System.ComponentModel.Browsable(false)]
	public override bool IsValid
	{
		// Valid only when the contract's own rules pass and both child collections are valid;
		// reading the children here creates them if they were never loaded.
		get { return base.IsValid && PaymentPlan.IsValid && ContractOwners.IsValid; }
	}

	[System.ComponentModel.Browsable(false)]
	public override bool IsDirty
	{
		// Dirty when the contract or either child collection has changes, so editing only a
		// payment-plan line still passes the dirty check in SaveBOAsync.
		get { return base.IsDirty || PaymentPlan.IsDirty || ContractOwners.IsDirty; }
	}

	#endregion Child objects

	public override string ToString()
	{
		// Trailing spaces are removed so the displayed id matches the trimmed form used elsewhere.
		return ContractId.TrimEnd();
	}

    #region Factory public method

    /// <summary>
    /// Create a new contract in database by contract ID
    /// </summary>
    public static async Task<CTR> NewCTRAsync(string pContractId)
	{
        // ExistsAsync returns false for a null or empty id, so such an id passes this check and
        // reaches DataPortal.CreateAsync; the created object exists only in memory until
        // SaveBOAsync runs.
        if (await CTR.ExistsAsync(pContractId))
            ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(CTR).ToString(), pContractId));
        return await DataPortal.CreateAsync<CTR>(new Criteria { DB = GetDTB(),  ContractId = pContractId });
    }
	
    /// <summary>
    /// Fetch existed contract object by primary key
    /// </summary>
    public static async Task<CTR> GetCTRAsync(string pContractId)
	{
		// The Criteria carries the entity code from GetDTB and the id, and the data portal routes
		// it to DataPortal_Fetch; when no row matches, FetchObject leaves the master fields unset
		// rather than raising an error.
		return await DataPortal.FetchAsync<CTR>(new Criteria { DB = GetDTB(), ContractId = pContractId});
	}

    /// <summary>
    /// Deletes by key through DataPortal_Delete, which removes the contract row, its payment-plan
    /// rows and the matching contact rows, then returns the id it was given.
    /// </summary>
    public static async Task<string> DeleteCTRAsync(string pContractId)
    {
		await DataPortal.DeleteAsync<CTR>( new Criteria { DB = GetDTB(), ContractId = pContractId});
		return pContractId;
    }

    /// <summary>
    /// Check if the contract exists in the table
    /// </summary>
    public static async Task<bool> ExistsAsync(string pContractId)
    {
        // A null or empty id returns false without opening a connection.
        if (string.IsNullOrEmpty(pContractId))
            return false;

		// The entity code is resolved from Ctx.EntityInfo for the CTR type before the query moves
		// to a worker thread.
		var dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(CTR));
		// Task.Run moves the synchronous ADO.NET call onto the thread pool so the awaiting caller
		// is not blocked while it runs.
		return await Task.Run(() =>
		{
			using (var cn = ConnectionFactory.GetDBConnection(true))
			{
				using (var cm = cn.CreateSQLCommand(CommandType.Text))
				{
					cm.SetDBCommand(CommandType.Text
						, "SELECT COUNT(*) FROM pbs_CONTRACT WHERE DTB=@DTB AND CONTRACT_ID = @CONTRACT_ID");
					cm.Parameters.AddWithValue("@DTB", dtb);
					cm.Parameters.AddWithValue("@CONTRACT_ID", pContractId);
					var result = cm.ExecuteScalar();
					// COUNT(*) comes back as a scalar; null or DBNull gives false, and any count
					// above zero, such as 1 or 2, counts as existing.
					return result != null && result != DBNull.Value && Convert.ToInt32(result) > 0;
				}
			}
		});
	}

	#endregion Factory public method

	#region Methods

	#region Database method

    /// <summary>
    /// Save the contract object
    /// </summary>
    public new async Task<IEditable> SaveBOAsync()
    {
        // Checks run in order: nothing to save, then not savable (CSLA's IsSavable also needs the
        // object valid and not busy), then for a new object an id that already exists. Existing
        // objects skip the existence check because their row is expected. Declared with new, this
        // hides the base SaveBOAsync, so a caller holding the object as its base type reaches the
        // base version instead.
        if (!this.IsDirty)
            ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));

        if (!this.IsSavable)
            ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));

        if (this.IsNew)
        {
            if (await ExistsAsync(this.ContractId))
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
        }

		// ApplyEdit closes any open BeginEdit level; CSLA refuses to save a root object that is
		// still being edited.
		ApplyEdit();
		// SaveAsync goes through the data portal to DataPortal_Insert or DataPortal_Update and
		// returns the saved instance, which callers should keep in place of this one.
		var r = await SaveAsync().ConfigureAwait(true);
        if (!Ctx.IsBatchSavingMode)
        {
            // After a single save the CTRInfoList cache is cleared so lists reload the changed
            // contract; in batch saving mode this method leaves the cache alone.
            CTRInfoList.InvalidateCache();
        }

        return r;
    }

    #endregion Database method


    /// <summary>
    /// This function is used to create another CTR, which is duplicate from the current CTR
    /// </summary>
    /// <param name="pContractId">New contractId</param>
    /// <returns></returns>
    public async Task<CTR> CopyBOAsync(string pContractId)
    {
        // The target id is checked first so a copy cannot be prepared under an id that already
        // exists; SaveBOAsync checks again when the copy is saved, because it is marked new.
        if (await ExistsAsync(pContractId))
        {
            ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().LanletecCommandDesc()));
        }
        // Clone gives a deep copy of the object graph, including both child collections, so edits
        // to the copy do not affect this contract.
        CTR newBo = this.Clone();
        newBo.DTB= GetDTB();
        newBo.ContractId = pContractId;
		// MarkNew makes the copy save as a new object; rules are then re-evaluated for the new id
		// and the edit level is committed. The copy is returned unsaved, and the caller must call
		// SaveBOAsync on it.
		newBo.MarkNew();
		newBo.BusinessRules.CheckRules();
		newBo.ApplyEdit();
        return newBo;
    }
    #endregion Methods

    #region Data Portal
   
    /// <summary>
    /// RunLocal keeps creation on the calling side with no trip to a data portal server; nothing
    /// here touches the database.
    /// </summary>
    [RunLocal]
    [Create]
    private void DataPortal_Create(Criteria criteria)
    {
        // BypassPropertyChecks lets the defaults be assigned without rules or authorization
        // running on each assignment; rules are then checked once after the block, so a new
        // contract with an empty ClientId can start out invalid until it is filled in.
        using (BypassPropertyChecks)
        {
            // The base defaults run first so the explicit assignments below take precedence over
            // whatever they set.
            base.SetDefaultValues();
            DTB = criteria.DB;
            ContractId = criteria.ContractId;
            Title = string.Empty;
			// ContractType and InterestProfile write AnalO8 and AnalO9, which are assigned again
			// below; both writes leave the same empty value.
			ContractType = string.Empty;
			ClientId = string.Empty;
			PropertyId = string.Empty;
			EmplId = string.Empty;
			SignedBy = string.Empty;
			Dag = string.Empty;
			ContrDate = string.Empty;
            StartDate = string.Empty;
            EndDate = string.Empty;
			AnnualRevDate = string.Empty;
			NotifyDays = string.Empty;
			Amount = string.Empty;
			TaxRate = string.Empty;
			ConvCode = string.Empty;
			PaymtTerms = string.Empty;
			PaymtDesc = string.Empty;
			ContrTemplate = string.Empty;
			// Draft is the only default that is not an empty string.
			ContrStatus = CTRStatus.Draft;
            Notes = string.Empty;
			AnalO0 = string.Empty;
			AnalO1 = string.Empty;
			AnalO2 = string.Empty;
			AnalO3 = string.Empty;
			AnalO4 = string.Empty;
			AnalO5 = string.Empty;
			AnalO6 = string.Empty;
			AnalO7 = string.Empty;
			AnalO8 = string.Empty;
			InterestProfile = string.Empty;
			AnalO9 = string.Empty;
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
		}        
        base.BusinessRules.CheckRules();
    }

    private void DataPortal_Fetch(Criteria criteria)
    {
        // DTB must be set before ExecuteFetch because every query there binds this.DTB, not the
        // criteria's DB.
        this.DTB = criteria.DB;
        using (var cn = ConnectionFactory.GetDBConnection(true))
        {
            // One connection serves all three queries in ExecuteFetch.
            ExecuteFetch(cn, criteria);
        }
    }

    private void ExecuteFetch(IDbConnection cn, Criteria criteria)
    {
        using (var cm = cn.CreateSQLCommand(CommandType.Text))
        {
            cm.SetDBCommand(CommandType.Text
                , "SELECT * FROM pbs_CONTRACT WHERE DTB=@DTB AND CONTRACT_ID = @CONTRACT_ID");
            cm.Parameters.AddWithValue("@DTB", this.DTB);
            cm.Parameters.AddWithValue("@CONTRACT_ID", criteria.ContractId);
            using (var dr = new SafeDataReader(cm.ExecuteReader()))
            {
                // FetchObject reads at most the first row of this result.
                FetchObject(dr);
            }
        }

		// Hook-Up CPPs child object.
		using (var cm = cn.CreateSQLCommand(CommandType.Text))
		{
			cm.SetDBCommand(CommandType.Text
				, "SELECT * FROM pbs_CONTRACT_PAYMENT_PLAN WHERE DTB=@DTB AND CONTRACT_ID = @CONTRACT_ID");
			cm.Parameters.AddWithValue("@DTB", this.DTB);
			cm.Parameters.AddWithValue("@CONTRACT_ID", criteria.ContractId);
			using (var dr = new SafeDataReader(cm.ExecuteReader()))
			{
				// Payment-plan rows with the same key go to CPPs.GetChildCPPs, and the private
				// setter stores the resulting list so the lazy getter never replaces it.
				PaymentPlan = CPPs.GetChildCPPs(dr, this);
			}
		}

		// Hook-Up CNTs child object.
		using (var cm = cn.CreateSQLCommand(CommandType.Text))
		{
			// Owners come from pbs_CONTACT rows whose TITLE column equals the contract id;
			// DataPortal_Delete removes rows by the same match.
			cm.SetDBCommand(CommandType.Text
				, "SELECT * FROM pbs_CONTACT WHERE DTB=@DTB AND TITLE = @CONTRACT_ID");
			cm.Parameters.AddWithValue("@DTB", this.DTB);
			cm.Parameters.AddWithValue("@CONTRACT_ID", criteria.ContractId);
			using (var dr = new SafeDataReader(cm.ExecuteReader()))
			{
				ContractOwners = CNTs.GetCNTs(dr, this);
			}
		}
	}


	private void FetchObject(SafeDataReader dr)
    {

		// With no matching row Read returns false and nothing is loaded, so the object keeps its
		// unset fields.
		if (dr.Read())
		{

            using (BypassPropertyChecks)
			{

                // SafeDataReader returns an empty string for a NULL string column and zero for a
                // NULL number, so TrimEnd and the converters below get non-null input.
                LoadProperty(ContractIdProperty, dr.GetString("CONTRACT_ID").TrimEnd());
				LoadProperty(TitleProperty, dr.GetString("TITLE").TrimEnd());
				LoadProperty(ClientIdProperty, dr.GetString("CLIENT_ID").TrimEnd());
				LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
				LoadProperty(EmplIdProperty, dr.GetString("EMPL_ID").TrimEnd());
				// PadRight(15) guarantees both Substring calls stay in range. Example: "E01
				// SALES" gives SignedBy "E01       " (trailing spaces kept) and Dag "SALES"; an
				// empty column gives ten and five spaces. Characters past the fifteenth are
				// ignored. These two go through their setters, unlike the other fields loaded
				// here.
				var signby = dr.GetString("SIGNED_BY").PadRight(15);
				SignedBy = signby.Substring(0, 10);
				Dag = signby.Substring(10, 5);
				// Dates come from integer columns and LoadPropertyConvert turns them into
				// SmartDate values; a NULL column arrives as zero and goes through the same
				// conversion.
				LoadPropertyConvert(ContrDateProperty, dr.GetInt32("CONTR_DATE"));
				LoadPropertyConvert(StartDateProperty, dr.GetInt32("START_DATE"));
				LoadPropertyConvert(EndDateProperty, dr.GetInt32("END_DATE"));
				LoadPropertyConvert(AnnualRevDateProperty, dr.GetInt32("ANNUAL_REV_DATE"));
				LoadPropertyConvert(NotifyDaysProperty, dr.GetInt32("NOTIFY_DAYS"));
				LoadPropertyConvert(AmountProperty, dr.GetDecimal("AMOUNT"));
				LoadProperty(TaxRateProperty, dr.GetString("TAX_RATE").TrimEnd());
				LoadProperty(ConvCodeProperty, dr.GetString("CONV_CODE").TrimEnd());
				LoadProperty(PaymtTermsProperty, dr.GetString("PAYMT_TERMS").TrimEnd());
				LoadProperty(PaymtDescProperty, dr.GetString("PAYMT_DESC").TrimEnd());
				LoadProperty(ContrTemplateProperty, dr.GetString("CONTR_TEMPLATE").TrimEnd());
				// The stored int is converted back into a CTRStatus value.
				LoadPropertyConvert(ContrStatusProperty, dr.GetInt32("CONTR_STATUS"));
				LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
				LoadProperty(AnalO0Property, dr.GetString("ANAL_O0").TrimEnd());
				LoadProperty(AnalO1Property, dr.GetString("ANAL_O1").TrimEnd());
				LoadProperty(AnalO2Property, dr.GetString("ANAL_O2").TrimEnd());
				LoadProperty(AnalO3Property, dr.GetString("ANAL_O3").TrimEnd());
				LoadProperty(AnalO4Property, dr.GetString("ANAL_O4").TrimEnd());
				LoadProperty(AnalO5Property, dr.GetString("ANAL_O5").TrimEnd());
				LoadProperty(AnalO6Property, dr.GetString("ANAL_O6").TrimEnd());
				LoadProperty(AnalO7Property, dr.GetString("ANAL_O7").TrimEnd());
				LoadProperty(AnalO8Property, dr.GetString("ANAL_O8").TrimEnd());
				LoadProperty(AnalO9Property, dr.GetString("ANAL_O9").TrimEnd());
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
				// UPDATED is an integer column converted into the SmartDate behind Updated.
				LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
				LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
			}
		}
	}

    protected override void DataPortal_Insert()
    {
		// The master row is written first, then both children are updated on the same connection
		// with this contract as parent; reading PaymentPlan and ContractOwners creates empty lists
		// if they were never loaded, so both child updates run on every save.
		using (var cn = ConnectionFactory.GetDBConnection(true))
		{
			ExecuteInsert(cn);
			PaymentPlan.Update(cn, this);
			ContractOwners.Update(cn, this);
		}
	}

    private void ExecuteInsert(IDbConnection cn)
    {
        using (var cm = cn.CreateSQLCommand(CommandType.Text))
        {
            // The command is created as Text and switched to StoredProcedure by SetDBCommand;
            // pbs_CTR_InsertUpdate serves both new and existing contracts.
            cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CTR_InsertUpdate");
            AddInsertParameters(cm);
            cm.ExecuteNonQuery();
        }
    }


    private void AddInsertParameters(IDbCommand cm)
    {
        // @SITE is sent as an empty string on every save.
        cm.Parameters.AddWithValue("@DTB", this.DTB);
        cm.Parameters.AddWithValue("@SITE", "");
        cm.Parameters.AddWithValue("@CONTRACT_ID", this.ReadProperty(ContractIdProperty));
        cm.Parameters.AddWithValue("@TITLE", this.ReadProperty(TitleProperty));
        cm.Parameters.AddWithValue("@CLIENT_ID", this.ReadProperty(ClientIdProperty));
        cm.Parameters.AddWithValue("@PROPERTY_ID", this.ReadProperty(PropertyIdProperty));
        cm.Parameters.AddWithValue("@EMPL_ID", this.ReadProperty(EmplIdProperty));
        // SignedBy "E01" and Dag "SALES" become "E01       SALES", 15 characters. PadRight never
        // truncates, so SignedBy must stay within 10 characters and Dag within 5 for FetchObject's
        // split to give back the same values.
        var signby = this.SignedBy.PadRight(10) + this.Dag.PadRight(5);
        cm.Parameters.AddWithValue("@SIGNED_BY", signby);
		// ReadPropertyConvert turns each SmartDate into the int the date columns hold.
		cm.Parameters.AddWithValue("@CONTR_DATE", this.ReadPropertyConvert<SmartDate, int>(ContrDateProperty));
        cm.Parameters.AddWithValue("@START_DATE", this.ReadPropertyConvert<SmartDate, int>(StartDateProperty));
        cm.Parameters.AddWithValue("@END_DATE", this.ReadPropertyConvert<SmartDate, int>(EndDateProperty));
        cm.Parameters.AddWithValue("@ANNUAL_REV_DATE", this.ReadPropertyConvert<SmartDate, int>(AnnualRevDateProperty));
        // NotifyDays goes out as an int and Amount as a decimal, matching how FetchObject reads
        // them.
        cm.Parameters.AddWithValue("@NOTIFY_DAYS", this.ReadPropertyConvert<SmartInt32, int>(NotifyDaysProperty));
        cm.Parameters.AddWithValue("@AMOUNT", this.ReadPropertyConvert<SmartFloat, decimal>(AmountProperty));
        cm.Parameters.AddWithValue("@TAX_RATE", this.ReadProperty(TaxRateProperty));
        cm.Parameters.AddWithValue("@CONV_CODE", this.ReadProperty(ConvCodeProperty));
        cm.Parameters.AddWithValue("@PAYMT_TERMS", this.ReadProperty(PaymtTermsProperty));
        cm.Parameters.AddWithValue("@PAYMT_DESC", this.ReadProperty(PaymtDescProperty));
        cm.Parameters.AddWithValue("@CONTR_TEMPLATE", this.ReadProperty(ContrTemplateProperty));
		// The enum is written as its int value.
		cm.Parameters.AddWithValue("@CONTR_STATUS", this.ReadPropertyConvert<CTRStatus, int>(ContrStatusProperty));
		cm.Parameters.AddWithValue("@NOTES", this.ReadProperty(NotesProperty));
        cm.Parameters.AddWithValue("@ANAL_O0", this.ReadProperty(AnalO0Property));
        cm.Parameters.AddWithValue("@ANAL_O1", this.ReadProperty(AnalO1Property));
        cm.Parameters.AddWithValue("@ANAL_O2", this.ReadProperty(AnalO2Property));
        cm.Parameters.AddWithValue("@ANAL_O3", this.ReadProperty(AnalO3Property));
        cm.Parameters.AddWithValue("@ANAL_O4", this.ReadProperty(AnalO4Property));
        cm.Parameters.AddWithValue("@ANAL_O5", this.ReadProperty(AnalO5Property));
        cm.Parameters.AddWithValue("@ANAL_O6", this.ReadProperty(AnalO6Property));
        cm.Parameters.AddWithValue("@ANAL_O7", this.ReadProperty(AnalO7Property));
        cm.Parameters.AddWithValue("@ANAL_O8", this.ReadProperty(AnalO8Property));
        cm.Parameters.AddWithValue("@ANAL_O9", this.ReadProperty(AnalO9Property));
        cm.Parameters.AddWithValue("@EXT_DESC01", this.ReadProperty(ExtDesc01Property));
        cm.Parameters.AddWithValue("@EXT_DESC02", this.ReadProperty(ExtDesc02Property));
        cm.Parameters.AddWithValue("@EXT_DESC03", this.ReadProperty(ExtDesc03Property));
        cm.Parameters.AddWithValue("@EXT_DESC04", this.ReadProperty(ExtDesc04Property));
        cm.Parameters.AddWithValue("@EXT_DESC05", this.ReadProperty(ExtDesc05Property));
        cm.Parameters.AddWithValue("@EXT_DESC06", this.ReadProperty(ExtDesc06Property));
        cm.Parameters.AddWithValue("@EXT_DESC07", this.ReadProperty(ExtDesc07Property));
        cm.Parameters.AddWithValue("@EXT_DESC08", this.ReadProperty(ExtDesc08Property));
        cm.Parameters.AddWithValue("@EXT_DESC09", this.ReadProperty(ExtDesc09Property));
        cm.Parameters.AddWithValue("@EXT_DESC10", this.ReadProperty(ExtDesc10Property));
		// UPDATED and UPDATED_BY are computed at save time from today's date and the current user
		// code, not from the Updated and UpdatedBy properties.
		cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
		cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
    }

    protected override void DataPortal_Update()
    {
        // Because update reuses insert, saving an existing contract also reruns both child updates
        // on a fresh connection.
        DataPortal_Insert();//for insert and update, it used the same sp
    }

    /// <summary>
    /// Reached through DeleteCTRAsync with a Criteria; the contract is not loaded first, and the
    /// key comes from criteria.DB and criteria.ContractId.
    /// </summary>
    private void DataPortal_Delete(Criteria criteria)
    {
		using (var cn = ConnectionFactory.GetDBConnection(true))
		{
			// The three DELETE statements run as one batch sharing the @DTB and @CONTRACT_ID
			// parameters; the pbs_CONTACT delete matches TITLE, as the owners query in
			// ExecuteFetch does.
			using (var cm = cn.CreateSQLCommand(CommandType.Text))
			{
				//in order to delete one contract, all child objects must be deleted too.
				cm.CommandText = "DELETE FROM pbs_CONTRACT WHERE DTB=@DTB AND CONTRACT_ID = @CONTRACT_ID; " + Environment.NewLine
					+ "DELETE FROM pbs_CONTRACT_PAYMENT_PLAN WHERE DTB=@DTB AND CONTRACT_ID= @CONTRACT_ID; " + Environment.NewLine
					+ "DELETE FROM pbs_CONTACT WHERE DTB=@DTB AND TITLE = @CONTRACT_ID";
				cm.Parameters.AddWithValue("@DTB", criteria.DB);
				cm.Parameters.AddWithValue("@CONTRACT_ID", criteria.ContractId);
                // A key with no rows simply affects zero rows.
                var dr = cm.ExecuteNonQuery();
            };
        }
    }


    #endregion Data Portal

    #region ILanletecUIScript implementation
    /// <summary>
    /// Builds a UITasks bound to this contract, shown as a toolbar button, with one LocalSync call
    /// to the method named by nameof(BuildPaymentPlan), so a rename keeps the name and the method
    /// in step.
    /// </summary>
    private UI.UITasks BuildPaymentPlan_Imp()
    {
        UI.UITasks st = new(this)
        {
            IconName = "",
            ButtonLocation = UI.ScriptButtonLocation.Toolbar
        };
        st.AddCallMethod(UI.UITaskAttribute.UITaskType.LocalSync, nameof(BuildPaymentPlan));
        return st;
    }

    private void BuildPaymentPlan()
    {
    }

	/// <summary>
	/// This explicit interface implementation is reachable only through ISupportScripts; each call
	/// returns a new dictionary whose keys ignore case, so "buildpaymentplan" finds the same entry.
	/// </summary>
	System.Collections.Generic.Dictionary<string, JALRATO.UI.UITasks> JALRATO.Interfaces.ISupportScripts.GetScriptDictionary()
	{
		return new Dictionary<string, UI.UITasks>(StringComparer.OrdinalIgnoreCase)
		{
			{nameof(BuildPaymentPlan), BuildPaymentPlan_Imp()}
		};
	}
	#endregion ILanletecUIScript implementation

	#region Property registrations

	/// <summary>
	/// Each static PropertyInfo ties a property to CSLA's field manager, with the lambda supplying
	/// the property name; where the registered type (SmartDate, SmartInt32, SmartFloat) differs
	/// from the string the property exposes, the accessors use the Convert variants.
	/// </summary>
	public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
	public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);
	public static readonly PropertyInfo<string> ClientIdProperty = RegisterProperty<string>(c => c.ClientId);
	public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
	public static readonly PropertyInfo<string> EmplIdProperty = RegisterProperty<string>(c => c.EmplId);
	public static readonly PropertyInfo<string> SignedByProperty = RegisterProperty<string>(c => c.SignedBy);
	public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
	public static readonly PropertyInfo<SmartDate> ContrDateProperty = RegisterProperty<SmartDate>(c => c.ContrDate);
	public static readonly PropertyInfo<SmartDate> StartDateProperty = RegisterProperty<SmartDate>(c => c.StartDate);
	public static readonly PropertyInfo<SmartDate> EndDateProperty = RegisterProperty<SmartDate>(c => c.EndDate);
	public static readonly PropertyInfo<SmartDate> AnnualRevDateProperty = RegisterProperty<SmartDate>(c => c.AnnualRevDate);
	public static readonly PropertyInfo<SmartInt32> NotifyDaysProperty = RegisterProperty<SmartInt32>(c => c.NotifyDays);
	public static readonly PropertyInfo<SmartFloat> AmountProperty = RegisterProperty<SmartFloat>(c => c.Amount);
	public static readonly PropertyInfo<string> TaxRateProperty = RegisterProperty<string>(c => c.TaxRate);
	public static readonly PropertyInfo<string> ConvCodeProperty = RegisterProperty<string>(c => c.ConvCode);
	public static readonly PropertyInfo<string> PaymtTermsProperty = RegisterProperty<string>(c => c.PaymtTerms);
	public static readonly PropertyInfo<string> PaymtDescProperty = RegisterProperty<string>(c => c.PaymtDesc);
	public static readonly PropertyInfo<string> ContrTemplateProperty = RegisterProperty<string>(c => c.ContrTemplate);
	public static readonly PropertyInfo<CTRStatus> ContrStatusProperty = RegisterProperty<CTRStatus>(c => c.ContrStatus);
	public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
	public static readonly PropertyInfo<string> AnalO0Property = RegisterProperty<string>(c => c.AnalO0);
	public static readonly PropertyInfo<string> AnalO1Property = RegisterProperty<string>(c => c.AnalO1);
	public static readonly PropertyInfo<string> AnalO2Property = RegisterProperty<string>(c => c.AnalO2);
	public static readonly PropertyInfo<string> AnalO3Property = RegisterProperty<string>(c => c.AnalO3);
	public static readonly PropertyInfo<string> AnalO4Property = RegisterProperty<string>(c => c.AnalO4);
	public static readonly PropertyInfo<string> AnalO5Property = RegisterProperty<string>(c => c.AnalO5);
	public static readonly PropertyInfo<string> AnalO6Property = RegisterProperty<string>(c => c.AnalO6);
	public static readonly PropertyInfo<string> AnalO7Property = RegisterProperty<string>(c => c.AnalO7);
	public static readonly PropertyInfo<string> AnalO8Property = RegisterProperty<string>(c => c.AnalO8);
	public static readonly PropertyInfo<string> AnalO9Property = RegisterProperty<string>(c => c.AnalO9);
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
	/// Updated is registered with an empty friendly name and a new SmartDate as its default value.
	/// </summary>
	public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
	public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
	/// <summary>
	/// LazyLoad means these children are not created with the object; the PaymentPlan and
	/// ContractOwners getters create them on first read.
	/// </summary>
	public static readonly PropertyInfo<CPPs> PaymentPlanProperty = RegisterProperty<CPPs>(c => c.PaymentPlan, RelationshipTypes.LazyLoad);
	public static readonly PropertyInfo<CNTs> ContractOwnersProperty = RegisterProperty<CNTs>(c => c.ContractOwners, RelationshipTypes.LazyLoad);

	#endregion Property registrations

	#region Criteria

	/// <summary>
	/// Private, so only CTR's factories build it; Serializable so it can be passed through the data
	/// portal. The DB value it carries comes from the CRB base.
	/// </summary>
	[Serializable]
	private class Criteria : CRB<Criteria>
	{
		public string ContractId
		{
			// The accessors use the Criteria's own ContractIdProperty, registered below, not
			// CTR.ContractIdProperty.
			get { return ReadProperty(ContractIdProperty); }
			set { LoadProperty(ContractIdProperty, value); }
		}

		public override string ToString()
		{
			// Trailing spaces are removed, as in CTR.ToString.
			return ContractId.TrimEnd();
		}

		public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
	}

	#endregion Criteria
}
