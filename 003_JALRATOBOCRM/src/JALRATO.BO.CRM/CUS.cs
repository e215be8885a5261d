/*
 * Loads, creates and saves one customer row in pbs_CRM_CUSTOMER_<entity>, choosing the table by
 * the object's entity code (DTB). The factories go through the CSLA data portal with a Criteria
 * that carries the customer code: creating fills empty defaults, fetching reads one row by code,
 * and both insert and update run the same InsertUpdate stored procedure. SaveBOAsync is the entry
 * point for saving: it checks the object first and clears the CUSInfoList cache afterwards. The
 * same fetch and insert code also serves a local SQLite copy through ISupportLocalStorage, keyed
 * by the current entity code.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using SmartDate = JALRATO.SmartData.SmartDate;

namespace JALRATO.BO.CRM
{
	/// <summary>A customer (the buyer of a unit). Table pbs_CRM_CUSTOMER_&lt;entity&gt;, saved by pbs_CUS_&lt;entity&gt;_InsertUpdate.</summary>
	[Serializable]
	[LanletecCommand(Desc = "Customer (CRM)")]
	[DB(TableName = "pbs_CRM_CUSTOMER_XXX")]
	public class CUS : EBO<CUS>, IEditable, ISupportLocalStorage
	{
		/// <summary>
		/// Maps onto the base entity code, so setting it picks the entity whose table suffix every
		/// SQL text and procedure name below uses; it must be set before any fetch or insert.
		/// </summary>
		string DTB
		{
			get { return this.EntityCode; }
			set { this.SetEntity(value); }
		}

		/// <summary>
		/// The key is set only through LoadProperty, in create and fetch, so loading it marks
		/// nothing dirty and runs no rules.
		/// </summary>
		[DataObjectField(true, false)]
		[Rule(Required = true)]
		[CellInfo(GroupName = "General")]
		public string CustomerCode
		{
			get { return GetProperty(CustomerCodeProperty); }
			private set { LoadProperty(CustomerCodeProperty, value); }
		}
		public static readonly PropertyInfo<string> CustomerCodeProperty = RegisterProperty<string>(c => c.CustomerCode);

		[Rule(Required = true)]
		[CellInfo(GroupName = "General")]
		public string Name
		{
			get { return GetProperty(NameProperty); }
			set { SetProperty(NameProperty, value); }
		}
		public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);

		[CellInfo(GroupName = "General")]
		public string Telephone
		{
			get { return GetProperty(TelephoneProperty); }
			set { SetProperty(TelephoneProperty, value); }
		}
		public static readonly PropertyInfo<string> TelephoneProperty = RegisterProperty<string>(c => c.Telephone);

		[CellInfo(GroupName = "General")]
		public string Email
		{
			get { return GetProperty(EmailProperty); }
			set { SetProperty(EmailProperty, value); }
		}
		public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);

		[CellInfo(GroupName = "General")]
		public string Nationality
		{
			get { return GetProperty(NationalityProperty); }
			set { SetProperty(NationalityProperty, value); }
		}
		public static readonly PropertyInfo<string> NationalityProperty = RegisterProperty<string>(c => c.Nationality);

		[CellInfo(GroupName = "Work")]
		public string JobTitle
		{
			get { return GetProperty(JobTitleProperty); }
			set { SetProperty(JobTitleProperty, value); }
		}
		public static readonly PropertyInfo<string> JobTitleProperty = RegisterProperty<string>(c => c.JobTitle);

		[CellInfo(GroupName = "Work")]
		public string Occupation
		{
			get { return GetProperty(OccupationProperty); }
			set { SetProperty(OccupationProperty, value); }
		}
		public static readonly PropertyInfo<string> OccupationProperty = RegisterProperty<string>(c => c.Occupation);

		[CellInfo(GroupName = "Address")]
		public string Address
		{
			get { return GetProperty(AddressProperty); }
			set { SetProperty(AddressProperty, value); }
		}
		public static readonly PropertyInfo<string> AddressProperty = RegisterProperty<string>(c => c.Address);

		[CellInfo(GroupName = "Address")]
		public string Country
		{
			get { return GetProperty(CountryProperty); }
			set { SetProperty(CountryProperty, value); }
		}
		public static readonly PropertyInfo<string> CountryProperty = RegisterProperty<string>(c => c.Country);

		[CellInfo(Hidden = true)]
		public string UpdatedBy
		{
			get { return GetProperty(UpdatedByProperty); }
			private set { LoadProperty(UpdatedByProperty, value); }
		}
		public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

		/// <summary>
		/// Shown as text; the private setter converts a string into a SmartDate, and the empty
		/// string given at create gives an empty date.
		/// </summary>
		[CellInfo(Hidden = true)]
		public string Updated
		{
			get { return GetProperty(UpdatedProperty).Text; }
			private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
		}
		/// <summary>
		/// Defaults to an empty SmartDate, so a customer not yet saved shows no update date.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

		public override string ToString()
		{
			return this.CustomerCode.TrimEnd();
		}

		#region Factory Methods

		/// <summary>
		/// Checks the code before creating, so a code already in the table is reported as
		/// AlreadyExists and no object is built.
		/// </summary>
		public static async Task<CUS> NewCUSAsync(string pCustomerCode)
		{
			if (await CUS.ExistsAsync(pCustomerCode)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(CUS).ToString(), pCustomerCode));
			return await DataPortal.CreateAsync<CUS>(new Criteria(pCustomerCode));
		}

		public static async Task<CUS> GetCUSAsync(string pCustomerCode)
		{
			return await DataPortal.FetchAsync<CUS>(new Criteria(pCustomerCode));
		}

		public static async Task<bool> ExistsAsync(string pCustomerCode)
		{
			// Null or empty gives false without a query; a code of only spaces is still queried.
			if (String.IsNullOrEmpty(pCustomerCode)) return false;
			// Counts rows with that code in the table named by GetDTB(); any count above zero
			// means it exists.
			return await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_CRM_CUSTOMER_" + GetDTB() + " WHERE CUSTOMER_CODE = '" + pCustomerCode.PreventSQLInjection() + "'") > 0;
		}

		/// <summary>
		/// The checks run in order: unchanged objects and objects breaking rules are stopped first,
		/// and a new object whose code is already taken is stopped before anything is written.
		/// </summary>
		public async Task<IEditable> SaveBOAsync()
		{
			if (!this.IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
			if (!this.IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
			if (this.IsNew && await CUS.ExistsAsync(this.CustomerCode)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));

			ApplyEdit();
			// The data portal returns the saved object, so callers go on with the returned
			// instance.
			var cm = await SaveAsync();

			// In batch saving mode the cache is left alone, so a run of saves does not invalidate
			// the list each time.
			if (!Ctx.IsBatchSavingMode) CUSInfoList.InvalidateCache();
			return cm;
		}

		#endregion

		#region Data Access

		[RunLocal]
		[Create]
		private void DataPortal_Create(Criteria criteria)
		{
			// Property checks are bypassed so the defaults load without running rules one by one.
			using (BypassPropertyChecks)
			{
				SetDefaultValues();
				DTB = criteria.DB;
				CustomerCode = criteria.CustomerCode;
				Name = string.Empty;
				Telephone = string.Empty;
				Email = string.Empty;
				Nationality = string.Empty;
				JobTitle = string.Empty;
				Occupation = string.Empty;
				Address = string.Empty;
				Country = string.Empty;
				UpdatedBy = string.Empty;
				Updated = string.Empty;
			}
			// Rules run once at the end, so a new customer with an empty Name fails the required
			// rule and is not savable until one is given.
			BusinessRules.CheckRules();
		}

		private void DataPortal_Fetch(Criteria criteria)
		{
			// The entity comes from the criteria, so the row is read from that entity's table.
			DTB = criteria.DB;
			using (var cn = ConnectionFactory.GetDBConnection(true)) ExecuteFetch(cn, criteria);
		}

		private void ExecuteFetch(IDbConnection cn, Criteria criteria)
		{
			using (var cm = cn.CreateSQLCommand(CommandType.Text))
			{
				cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_CUSTOMER_" + DTB + " WHERE CUSTOMER_CODE = @CUSTOMER_CODE");
				cm.Parameters.AddWithValue("@CUSTOMER_CODE", criteria.CustomerCode);
				using (var dr = new SafeDataReader(cm.ExecuteReader()))
				{
					// Only the first row is read; if no row matches, the object keeps its unloaded
					// values and no error is raised here.
					if (dr.Read()) this.FetchObject(dr);
				}
			}
		}

		private void FetchObject(SafeDataReader dr)
		{
			using (BypassPropertyChecks)
			{
				// Every text column is trimmed at the end, so values padded with trailing spaces
				// load without them.
				LoadProperty(CustomerCodeProperty, dr.GetString("CUSTOMER_CODE").TrimEnd());
				LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
				LoadProperty(TelephoneProperty, dr.GetString("TELEPHONE").TrimEnd());
				LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd());
				LoadProperty(NationalityProperty, dr.GetString("NATIONALITY").TrimEnd());
				LoadProperty(JobTitleProperty, dr.GetString("JOB_TITLE").TrimEnd());
				LoadProperty(OccupationProperty, dr.GetString("OCCUPATION").TrimEnd());
				LoadProperty(AddressProperty, dr.GetString("ADDRESS").TrimEnd());
				LoadProperty(CountryProperty, dr.GetString("COUNTRY").TrimEnd());
				LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
				// UPDATED is read as an integer and converted into the SmartDate.
				LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
			}
		}

		protected override void DataPortal_Insert()
		{
			using (var cn = ConnectionFactory.GetDBConnection(true)) ExecuteInsert(cn);
		}

		/// <summary>
		/// Updating runs the same procedure as inserting; the procedure's InsertUpdate name tells
		/// both cases apart by the code.
		/// </summary>
		protected override void DataPortal_Update()
		{
			using (var cn = ConnectionFactory.GetDBConnection(true)) ExecuteInsert(cn);
		}

		private void ExecuteInsert(IDbConnection cn)
		{
			using (var cm = cn.CreateSQLCommand(CommandType.Text))
			{
				// The procedure name is built from the entity code, e.g. an entity "ABC" calls
				// pbs_CUS_ABC_InsertUpdate.
				cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CUS_" + DTB + "_InsertUpdate");
				cm.Parameters.AddWithValue("@CUSTOMER_CODE", ReadProperty(CustomerCodeProperty));
				cm.Parameters.AddWithValue("@NAME", ReadProperty(NameProperty));
				cm.Parameters.AddWithValue("@TELEPHONE", ReadProperty(TelephoneProperty));
				cm.Parameters.AddWithValue("@EMAIL", ReadProperty(EmailProperty));
				cm.Parameters.AddWithValue("@NATIONALITY", ReadProperty(NationalityProperty));
				cm.Parameters.AddWithValue("@JOB_TITLE", ReadProperty(JobTitleProperty));
				cm.Parameters.AddWithValue("@OCCUPATION", ReadProperty(OccupationProperty));
				cm.Parameters.AddWithValue("@ADDRESS", ReadProperty(AddressProperty));
				cm.Parameters.AddWithValue("@COUNTRY", ReadProperty(CountryProperty));
				// Who and when are taken from the current user and today's date at save time, not
				// from the UpdatedBy and Updated properties.
				cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
				cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
				cm.ExecuteNonQuery();
			}
		}

		#endregion

		#region ISupportLocalStorage (the offline copy, as PRO keeps it)

		/// <summary>
		/// Writes this customer into the local SQLite store with the same command ExecuteInsert
		/// builds for the server.
		/// </summary>
		Task ISupportLocalStorage.CopyToLocalStorageAsync()
		{
			using (var cn = SqliteProvider.GetConnection()) ExecuteInsert(cn);
			return Task.CompletedTask;
		}

		Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
		{
			// The criteria gets the current entity code as its DB, so the fetched object reads and
			// later saves against that entity's table.
			var criteria = new Criteria(pObjectId) { DB = Ctx.EntityInfo.CurrentBECode };
			// The data portal's create runs DataPortal_Create first, giving defaults and the code;
			// the local fetch then overwrites them when a row is found, and otherwise the defaults
			// stay.
			var retval = DataPortal.Create<CUS>(criteria);
			using (var cn = SqliteProvider.GetConnection()) retval.ExecuteFetch(cn, criteria);
			return Task.FromResult<ISupportLocalStorage>(retval);
		}

		Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
		{
			using (var cn = SqliteProvider.GetConnection())
			using (var cm = cn.CreateSQLCommand(CommandType.Text))
			{
				// Deletes by code from the current entity's local table; a code that is not there
				// deletes nothing.
				cm.CommandText = "DELETE FROM pbs_CRM_CUSTOMER_" + Ctx.EntityInfo.CurrentBECode + " WHERE CUSTOMER_CODE = @CUSTOMER_CODE";
				cm.Parameters.AddWithValue("@CUSTOMER_CODE", pObjectId);
				cm.ExecuteNonQuery();
			}
			return Task.CompletedTask;
		}

		#endregion

		/// <summary>
		/// Carries the customer code into the data portal methods; CUS reads the entity from its DB
		/// property.
		/// </summary>
		[Serializable]
		class Criteria : CRB<Criteria>
		{
			public static readonly PropertyInfo<string> CustomerCodeProperty = RegisterProperty<string>(c => c.CustomerCode);
			public string CustomerCode
			{
				get { return ReadProperty(CustomerCodeProperty); }
				set { LoadProperty(CustomerCodeProperty, value); }
			}

			internal Criteria(string pCustomerCode)
			{
				this.CustomerCode = pCustomerCode;
			}

			public override string ToString()
			{
				return CustomerCode.TrimEnd();
			}
		}
	}
}
