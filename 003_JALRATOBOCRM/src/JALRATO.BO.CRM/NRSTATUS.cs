/*
 * Loads, creates, saves and deletes one row of a per-entity notification read-status table, keyed
 * by an integer line number, as an editable CSLA business object. The static factories build a
 * Criteria holding the entity code and line number and pass it to the CSLA data portal, which
 * calls the matching DataPortal_Create, DataPortal_Fetch or DataPortal_Delete here. SaveBOAsync
 * goes through SaveAsync, which reaches DataPortal_Insert or DataPortal_Update. Table and stored
 * procedure names end with the entity code held in DTB, so DTB has to be set before any database
 * step runs.
 */
using Csla;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.EBO;
using JALRATO.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using JALRATO.QD;
using System.ComponentModel.DataAnnotations;
using Csla.Rules.CommonRules;
using JALRATO.DataAnnotations;
using JALRATO.Helper.Exceptions;
using JALRATO.Rules;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using static JALRATO.Ctx;
using Csla.Data;
using JALRATO.Interfaces;

namespace JALRATO.BO.CRM
{
	[Serializable]
	[LanletecCommand(Desc = "Notification Read Status")]
	[DB(TableName = "pbs_CRM_NREADSTATUS_XXX")]
	public class NRSTATUS : EBO<NRSTATUS>, IEditable
	{
		public const string APICommand = "pbs_bo_crm_nrstatus";
		#region Criteria
		/// <summary>
		/// Key passed to the data portal: LineNo is held as an int and given out as a string, so
		/// "007" comes back as "7", and the factories also fill DB with the entity code.
		/// </summary>
		[Serializable]
		private class Criteria: CRB<Criteria>
		{
			public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

			public string LineNo
			{
				get { return (this.ReadProperty(LineNoProperty)).ToString(); }
				set { this.LoadProperty(LineNoProperty, value.ToInteger()); }
			}

			/// <summary>
			/// Builds a dictionary with case-insensitive keys, so "lineno" and "LINE NO"-style
			/// casing of "LineNo" both find the one entry.
			/// </summary>
			internal Dictionary<string, string> GetFilter()
			{
				return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
				{
					{ "LineNo", this.LineNo.ToString() }
				};
			}

			override public string ToString()
			{

				return this.LineNo.TrimEnd();
			}


		}
		#endregion  Criteria			
		#region Business Methods
		/// <summary>
		/// Entity code that forms the suffix of every table and procedure name below; reads
		/// EntityCode and writes through SetEntity.
		/// </summary>
		private string DTB
		{
			get
			{
				return this.EntityCode;
			}
			set
			{
				this.SetEntity(value);
			}
		}

		/// <summary>
		/// Primary key; its setter is private, and the value is stored as an int, so any string set
		/// here is reduced by ToInteger.
		/// </summary>
		[DataObjectField(true, true)]
		public string LineNo
		{
			get
			{
				return GetPropertyConvert<int, string>(LineNoProperty);
			}
			private set
			{
				LoadProperty(LineNoProperty, value.ToInteger());
			}
		}
		public string NotificationId
		{
			get
			{
				return GetPropertyConvert<SmartInt32, string>(NotificationIdProperty);
			}
			set
			{
				SetProperty(NotificationIdProperty, value.ToInteger());
			}
		}

		[CellInfo("pbs.BO.CRM.Mobile.MU", Tips = "This notification has been read by user")]

		internal string ReadByMuId
		{
			get
			{
				return GetProperty(ReadByMuIdProperty);
			}
			set
			{
				SetProperty(ReadByMuIdProperty, value);
			}
		}

		[CellInfo("pbs.BO.CRM.DEVICE", Tips = "This notification has been read on device")]
		public string DeviceNo
		{
			get
			{
				return GetProperty(DeviceNoProperty);
			}
			set
			{
				SetProperty(DeviceNoProperty, value);
			}
		}
		/// <summary>
		/// Stored as a SmartDate: the getter returns its Text and the setter converts from a
		/// string, so an empty string gives an empty date.
		/// </summary>
		internal string ReadDate
		{
			get
			{
				return GetProperty(ReadDateProperty).Text;
			}
			set
			{
				SetPropertyConvert(ReadDateProperty, value);
			}
		}
		override public string ToString()
		{
			return this.LineNo.TrimEnd();
		}
		#endregion

		#region Factory Methods
		public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
		public static readonly PropertyInfo<SmartInt32> NotificationIdProperty = RegisterProperty<SmartInt32>(c => c.NotificationId);
		public static readonly PropertyInfo<string> ReadByMuIdProperty = RegisterProperty<string>(c => c.ReadByMuId);
		public static readonly PropertyInfo<string> DeviceNoProperty = RegisterProperty<string>(c => c.DeviceNo);
		public static readonly PropertyInfo<SmartDate> ReadDateProperty = RegisterProperty<SmartDate>(c => c.ReadDate);
		/// <summary>
		/// Stops with an AlreadyExists business rule error when a row with this line number is
		/// found; an empty pLineNo skips that check, because ExistsAsync returns false for it.
		/// </summary>
		public static async Task<NRSTATUS> NewNRSTATUSAsync(string pLineNo)
		{
			if (await ExistsAsync(pLineNo))
			{
				ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(NRSTATUS).ToString(), pLineNo));
			}
			return (await Csla.DataPortal.CreateAsync<NRSTATUS>(new Criteria
			{
				DB = GetDTB(),
				LineNo = pLineNo
			}));
		}

		public static async Task<NRSTATUS> GetNRSTATUSAsync(string pLineNo)
		{
			return (await Csla.DataPortal.FetchAsync<NRSTATUS>(new Criteria
			{
				DB = GetDTB(),
				LineNo = pLineNo
			}));
		}

		/// <summary>
		/// Returns the line number it was given, not a value read back from the delete.
		/// </summary>
		public static async Task<string> DeleteNRSTATUSAsync(string pLineNo)
		{
			await Csla.DataPortal.DeleteAsync<NRSTATUS>(new Criteria
			{
				DB = GetDTB(),
				LineNo = pLineNo
			});
			return pLineNo;
		}
		#endregion  Factory Methods

		/// <summary>
		/// Null or empty input returns false without a query; otherwise the rows are counted in the
		/// master entity's table, so "7" runs WHERE LINE_NO = 7, and a count of 1 gives true.
		/// </summary>
		public static async Task<bool> ExistsAsync(string pLineNo)
		{
			if (string.IsNullOrEmpty(pLineNo))
				return false;
			string lsql = "SELECT COUNT(*) FROM pbs_CRM_NREADSTATUS_" + Ctx.EntityInfo.GetMasterEntityCode(typeof(NRSTATUS)) + " WHERE LINE_NO = " + pLineNo.ToInteger();
			var result = await SQLCommander.GetScalarIntegerAsync(lsql, "");
			return result > 0;
		}


		/// <summary>
		/// Stops unless the object is both dirty and savable; ApplyEdit commits the edit level
		/// before SaveAsync, and callers should keep the returned object. In batch saving mode the
		/// NRSTATUSInfoList cache is left as it is.
		/// </summary>
		public async Task<IEditable> SaveBOAsync()
		{
			if (!this.IsDirty)
			{
				ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
			}
			if (!this.IsSavable)
			{
				ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
			}
			this.ApplyEdit();
			NRSTATUS saveresult = await this.SaveAsync();
			if (!Ctx.IsBatchSavingMode)
			{
				NRSTATUSInfoList.InvalidateCache();
			}

			return (saveresult);
		}
		/// <summary>
		/// Clones this object under the master entity code and the given line number. MarkNew makes
		/// a later save insert rather than update, and the rules are checked again for the copy;
		/// the work is synchronous and comes back as a completed Task.
		/// </summary>
		public Task<NRSTATUS> CopyBOAsync(string pLineNo)
		{
			NRSTATUS lClone = this.Clone();
			lClone.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(NRSTATUS));
			lClone.LineNo = pLineNo;
			lClone.MarkNew();
			lClone.BusinessRules.CheckRules();
			lClone.ApplyEdit();
			return Task.FromResult(lClone);
		}
		#region Data Access

		/// <summary>
		/// Runs locally: setters run with property checks bypassed, after SetDefaultValues, and the
		/// rules are then checked once at the end.
		/// </summary>
		[Create]
		[RunLocal]
		void DataPortal_Create(Criteria criteria)
		{
			using (this.BypassPropertyChecks)
			{
				SetDefaultValues();
				DTB = criteria.DB;
				LineNo = criteria.LineNo;
				NotificationId = string.Empty;
				ReadByMuId = string.Empty;
				DeviceNo = string.Empty;
				ReadDate = string.Empty;
			}
			BusinessRules.CheckRules();
		}

		private void DataPortal_Fetch(Criteria criteria)
		{
			// DTB has to be set before ExecuteFetch, because the table name is built from it.
			DTB = criteria.DB;
			using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
			{
				ExecuteFetch(cn, criteria);
			}
		}

		private void ExecuteFetch(IDbConnection cn, Criteria criteria)
		{
			using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
			{
				cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_NREADSTATUS_" + this.DTB + " WHERE LINE_NO = " + criteria.LineNo);
				using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
				{
					// When no row matches, the object keeps its default values and no error is
					// raised here.
					if (dr.Read())
					{
						FetchObject(dr);
					}
				}
			}
		}

		/// <summary>
		/// READ_BY_MU_ID is read as a Guid and kept as its string form; trailing spaces are trimmed
		/// from DEVICE_NO.
		/// </summary>
		private void FetchObject(SafeDataReader dr)
		{
			using (this.BypassPropertyChecks)
			{
				LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
				LoadPropertyConvert(NotificationIdProperty, dr.GetInt32("NOTIFICATION_ID"));
				LoadProperty(ReadByMuIdProperty, dr.GetGuid("READ_BY_MU_ID").ToString());
				LoadProperty(DeviceNoProperty, dr.GetString("DEVICE_NO").TrimEnd());
				LoadPropertyConvert(ReadDateProperty, dr.GetDateTime("READ_DATE"));
			}
		}

		protected override void DataPortal_Insert()
		{
			using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
			{
				ExecuteInsert(cn);
			}
		}

		private void ExecuteInsert(IDbConnection cn)
		{
			using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
			{
				// Calls the stored procedure pbs_NRSTATUS_{DTB}_Insert.
				cm.SetDBCommand(CommandType.StoredProcedure, "pbs_NRSTATUS_" + this.DTB + "_Insert");
				// @LINE_NO is an output parameter: after the call, LineNo is replaced by the value
				// the database hands back.
				cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger(), ParameterDirection.Output);
				AddInsertParameters(cm);
				cm.ExecuteNonQuery();
				LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
			}
		}


		/// <summary>
		/// Shared by insert and update: a ReadByMuId that does not parse as a Guid, such as the
		/// empty string set at create, is sent as Guid.Empty. READ_DATE is always the current UTC
		/// time, never the ReadDate property.
		/// </summary>
		private void AddInsertParameters(IDbCommand cm)
		{
			cm.Parameters.AddWithValue("@NOTIFICATION_ID", this.ReadPropertyConvert(NotificationIdProperty));
			
			var readByMuId = this.ReadProperty(ReadByMuIdProperty);
			if (Guid.TryParse(readByMuId, out Guid lReadByMuId))
			{
				cm.Parameters.AddWithValue("@READ_BY_MU_ID", lReadByMuId);
			}
			else
			{
				cm.Parameters.AddWithValue("@READ_BY_MU_ID", Guid.Empty);
			}
			
			cm.Parameters.AddWithValue("@DEVICE_NO", this.ReadProperty(DeviceNoProperty));
			cm.Parameters.AddWithValue("@READ_DATE", DateTime.UtcNow);
		}

		protected override void DataPortal_Update()
		{
			using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
			{
				using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
				{
					cm.SetDBCommand(CommandType.StoredProcedure, "pbs_NRSTATUS_" + this.DTB + "_Update");
					// Here @LINE_NO is a plain input that picks the row to update.
					cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
					AddInsertParameters(cm);
					cm.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Uses criteria.DB, not DTB, because no object has been loaded when a delete runs by
		/// criteria.
		/// </summary>
		private void DataPortal_Delete(Criteria criteria)
		{
			using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
			{
				using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
				{
					cm.CommandText = "DELETE FROM pbs_CRM_NREADSTATUS_" + criteria.DB + " WHERE LINE_NO = " + criteria.LineNo + " ";
					cm.ExecuteNonQuery();
				}
			}
		}
		#endregion
	}
}
