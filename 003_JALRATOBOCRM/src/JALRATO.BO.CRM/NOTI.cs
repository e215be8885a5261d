/*
 * Editable CSLA business object for one notification row, keyed by an integer line number that
 * callers see as a string. The static factory methods wrap the DataPortal: creation first checks
 * that the key is not already taken, while fetch and delete pass a Criteria holding the key. Every
 * SQL text and stored procedure name is built by appending the entity code held in DTB. DTB must
 * therefore be set before any fetch, insert, update or delete runs: from the Criteria on create
 * and fetch, and from GetDTB on copy. Saving goes through SaveBOAsync, which checks state, calls
 * SaveAsync and clears the NOTIInfoList cache outside batch mode.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using C = JALRATO.Helper.Constants;
using I = JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Database;
using JALRATO.CORE;
using JALRATO.CORE.Services;
using JALRATO.CORE.Annotation;
using SmartDate = JALRATO.SmartData.SmartDate;

namespace JALRATO.BO.CRM
{
	[Serializable]
	[LanletecCommand(Desc = "Notification (CRM)")]
	[DB(TableName = "pbs_CRM_NOTIFICATION_XXX")]
	public class NOTI : EBO<NOTI>, I.IEditable
	{
		/// <summary>
		/// Entity code used as the suffix of the table and stored procedure names. Reads and writes
		/// go through the base entity members, so it has no registered property of its own.
		/// </summary>
		string DTB
		{
			get { return this.EntityCode; }
			set { this.SetEntity(value); }
		}

		[DataObjectField(true, true)]
		public string LineNo
		{
			// Held as an int but exchanged as a string. The private setter converts with
			// ToInteger, so only data access code and CopyBOAsync can change the key.
			get { return GetPropertyConvert<int, string>(LineNoProperty); }
			private set { LoadProperty(LineNoProperty, value.ToInteger()); }
		}
		public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);


		public string NotificationType
		{
			get { return GetProperty<string>(NotificationTypeProperty); }
			set { SetProperty<string>(NotificationTypeProperty, value); }
		}
		public static readonly PropertyInfo<string> NotificationTypeProperty = RegisterProperty<string>(c => c.NotificationType);

		[CellInfo(ControlType = CtrlType.Textbox)]
		public string Title
		{
			get { return GetProperty<string>(TitleProperty); }
			set { SetProperty<string>(TitleProperty, value); }
		}
		public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);

		[CellInfo(ControlType = CtrlType.Textbox)]
		public string Notice
		{
			get { return GetProperty<string>(NoticeProperty); }
			set { SetProperty<string>(NoticeProperty, value); }
		}
		public static readonly PropertyInfo<string> NoticeProperty = RegisterProperty<string>(c => c.Notice);


		public string TargetGroup
		{
			get { return GetProperty<string>(TargetGroupProperty); }
			set { SetProperty<string>(TargetGroupProperty, value); }
		}
		public static readonly PropertyInfo<string> TargetGroupProperty = RegisterProperty<string>(c => c.TargetGroup);


		public string TargetUserName
		{
			get { return GetProperty<string>(TargetUserNameProperty); }
			set { SetProperty<string>(TargetUserNameProperty, value); }
		}
		public static readonly PropertyInfo<string> TargetUserNameProperty = RegisterProperty<string>(c => c.TargetUserName);


		[CellInfo(Tips = "When mobile user read the notification and click to an action. Which function will be used for continuing the user action")]
		public string ClickAction
		{
			get { return GetProperty<string>(ClickActionProperty); }
			set { SetProperty<string>(ClickActionProperty, value); }
		}
		public static readonly PropertyInfo<string> ClickActionProperty = RegisterProperty<string>(c => c.ClickAction);


		/// <summary>
		/// Held as a SmartDate and exchanged as its Text. The database column is an int, converted
		/// in FetchObject and AddInsertParameters.
		/// </summary>
		[CellInfo("Calendar", CellDataType.Text, "", CtrlType.Text, Tips = "The date which this notice is created")]
		public string NoticeDate
		{
			get { return GetProperty<SmartDate>(NoticeDateProperty).Text; }
			set { SetPropertyConvert<SmartDate, string>(NoticeDateProperty, value); }
		}
		public static readonly PropertyInfo<SmartDate> NoticeDateProperty = RegisterProperty<SmartDate>(c => c.NoticeDate);
		

		[CellInfo("Calendar", CellDataType.Text, "", CtrlType.Text, Tips = "The date which this notice is published")]
		public string PublishDate
		{
			get { return GetProperty<SmartDate>(PublishDateProperty).Text; }
			set { SetPropertyConvert<SmartDate, string>(PublishDateProperty, value); }
		}
		public static readonly PropertyInfo<SmartDate> PublishDateProperty = RegisterProperty<SmartDate>(c => c.PublishDate);


		/// <summary>
		/// The private setter means callers cannot set it. Insert and update write the current user
		/// code instead of this value, so it only changes on the next fetch.
		/// </summary>
		public string UpdatedBy
		{
			get { return GetProperty<string>(UpdatedByProperty); }
			private set { LoadProperty(UpdatedByProperty, value); }
		}
		public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);


		public string Updated
		{
			get { return GetProperty<SmartDate>(UpdatedProperty).Text; }
			private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
		}
		/// <summary>
		/// Registered with a new SmartDate as its default, so the getter has a SmartDate to read
		/// before any fetch or create sets one.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
		

		#region Overrid Methods
		public override string ToString()
		{
			// Returns the key text, so a list or log shows the line number.
			return this.LineNo.TrimEnd();
		}
		#endregion

		#region Factory Methods

		public static async Task<NOTI> NewNOTIAsync(string pLineNo)
		{
			// A non-empty key that already exists stops the create with an already-exists business
			// rule. A null or empty key passes, because ExistsAsync returns false for it.
			if (await NOTI.ExistsAsync(pLineNo)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(NOTI).ToString(), pLineNo));
			return await DataPortal.CreateAsync<NOTI>(new Criteria(pLineNo));
		}

		public static async Task<NOTI> GetNOTIAsync(string pLineNo)
		{
			return await DataPortal.FetchAsync<NOTI>(new Criteria(pLineNo));
		}

		public static async Task<string> DeleteNOTIAsync(string pLineNo)
		{
			// Returns the key it was given, not anything read back from the database.
			await DataPortal.DeleteAsync<NOTI>(new Criteria(pLineNo));
			return pLineNo;
		}

		public static async Task<bool> ExistsAsync(string pLineNo)
		{
			// Null or empty keys return false without touching the database.
			if (String.IsNullOrEmpty(pLineNo)) return false;

			// Counts the rows with this LINE_NO in the table for the entity code from GetDTB. The
			// key goes through ToInteger before it is placed in the SQL text.
			var Count = await JALRATO.Database.SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_CRM_NOTIFICATION_" + GetDTB() + " WHERE LINE_NO = " + pLineNo.ToInteger());
			return Count > 0;
		}
		#endregion

		#region Data Access - CRUD (DataPortal Methods)

		public async Task<I.IEditable> SaveBOAsync()
		{
			// Both checks run before ApplyEdit, so a clean or invalid object is rejected without
			// ending its edit level.
			if (!this.IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
			if (!this.IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));

			ApplyEdit();
			// In CSLA, SaveAsync returns the saved instance. Callers should keep the returned
			// object rather than this one.
			var cm = await SaveAsync();

			// In batch saving mode the list cache is left alone here.
			if (!Ctx.IsBatchSavingMode) NOTIInfoList.InvalidateCache();
			return cm;
		}

		/// <summary>
		/// Clones this object, points the clone at the current entity code, gives it the new key
		/// and marks it new, so its next save inserts rather than updates. Rules are rechecked on
		/// the clone, and the result is wrapped in a completed task. On insert, the stored
		/// procedure's output value replaces the key set here.
		/// </summary>
		public Task<NOTI> CopyBOAsync(string pLineNo)
		{
			NOTI cm = Clone();
			cm.DTB = GetDTB();
			cm.LineNo = pLineNo;
			cm.MarkNew();
			cm.BusinessRules.CheckRules();
			cm.ApplyEdit();
			return Task.FromResult(cm);
		}

		#region Data Access - Create
		[RunLocal]
		[Create]
		private void DataPortal_Create(Criteria criteria)
		{
			// BypassPropertyChecks stops SetProperty from running rules on each assignment. Rules
			// are checked once at the end instead.
			using (BypassPropertyChecks)
			{
				// SetDefaultValues runs first. Every property is then assigned explicitly, so any
				// value it gave these properties is replaced with the criteria values or empty
				// strings.
				SetDefaultValues();
				DTB = criteria.DB;
				LineNo = criteria.LineNo;
				NotificationType = string.Empty;
				Title = string.Empty;
				Notice = string.Empty;
				TargetGroup = string.Empty;
				TargetUserName = string.Empty;
				ClickAction = string.Empty;
				NoticeDate = string.Empty;
				PublishDate = string.Empty;
				UpdatedBy = string.Empty;
				Updated = string.Empty;
			}

			BusinessRules.CheckRules();
		}
		#endregion

		#region Data Access - Fetch
		private void DataPortal_Fetch(Criteria criteria)
		{
			// DTB must be set before ExecuteFetch, because the SELECT text is built from it.
			DTB = criteria.DB;
			using (var cn = ConnectionFactory.GetDBConnection(true)) ExecuteFetch(cn, criteria);
		}
		private void ExecuteFetch(IDbConnection cn, Criteria criteria)
		{
			using (var cm = cn.CreateSQLCommand(CommandType.Text))
			{
				cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_NOTIFICATION_" + DTB + " WHERE LINE_NO = " + criteria.LineNo);
				using (var dr = new SafeDataReader(cm.ExecuteReader()))
				{
					// If no row matches, nothing is loaded and no error is raised here. The object
					// keeps its current values.
					if (dr.Read()) this.FetchObject(dr);
				}
			}
		}
		private void FetchObject(SafeDataReader dr)
		{
			using (BypassPropertyChecks)
			{
				// LoadProperty stores the values without marking the object dirty. String columns
				// are trimmed at the end, and the three date columns are read as ints and
				// converted to SmartDate.
				LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
				LoadProperty(NotificationTypeProperty, dr.GetString("NOTIFICATION_TYPE").TrimEnd());
				LoadProperty(TitleProperty, dr.GetString("TITLE").TrimEnd());
				LoadProperty(NoticeProperty, dr.GetString("NOTICE").TrimEnd());
				LoadProperty(TargetGroupProperty, dr.GetString("TARGET_GROUP").TrimEnd());
				LoadProperty(TargetUserNameProperty, dr.GetString("TARGET_USER_NAME").TrimEnd());
				LoadProperty(ClickActionProperty, dr.GetString("CLICK_ACTION").TrimEnd());
				LoadPropertyConvert<SmartDate, int>(NoticeDateProperty, dr.GetInt32("NOTICE_DATE"));
				LoadPropertyConvert<SmartDate, int>(PublishDateProperty, dr.GetInt32("PUBLISH_DATE"));
				LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
				LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
			}
		}
		#endregion

		#region Data Access - Insert
		protected override void DataPortal_Insert()
		{
			using (var cn = ConnectionFactory.GetDBConnection(true)) ExecuteInsert(cn);
		}
		private void ExecuteInsert(IDbConnection cn)
		{
			using (var cm = cn.CreateSQLCommand(CommandType.Text))
			{
				// The insert procedure name is built from the entity code.
				cm.SetDBCommand(CommandType.StoredProcedure, "pbs_NOTI_" + DTB + "_Insert");
				// @LINE_NO is an output parameter seeded with the current key. The value the
				// procedure returns becomes the object's key on the following lines.
				cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger(), ParameterDirection.Output);
				AddInsertParameters(cm);
				cm.ExecuteNonQuery();
				LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
			}
		}
		/// <summary>
		/// Shared by insert and update. UPDATED_BY and UPDATED are taken from the current user code
		/// and today's date, not from the object's properties.
		/// </summary>
		private void AddInsertParameters(IDbCommand cm)
		{
			cm.Parameters.AddWithValue("@NOTIFICATION_TYPE", ReadProperty<string>(NotificationTypeProperty));
			cm.Parameters.AddWithValue("@TITLE", ReadProperty<string>(TitleProperty));
			cm.Parameters.AddWithValue("@NOTICE", ReadProperty<string>(NoticeProperty));
			cm.Parameters.AddWithValue("@TARGET_GROUP", ReadProperty<string>(TargetGroupProperty));
			cm.Parameters.AddWithValue("@TARGET_USER_NAME", ReadProperty<string>(TargetUserNameProperty));
			cm.Parameters.AddWithValue("@CLICK_ACTION", ReadProperty<string>(ClickActionProperty));
			cm.Parameters.AddWithValue("@NOTICE_DATE", ReadPropertyConvert<SmartDate, int>(NoticeDateProperty));
			cm.Parameters.AddWithValue("@PUBLISH_DATE", ReadPropertyConvert<SmartDate, int>(PublishDateProperty));
			cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
			cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
		}
		#endregion

		#region Data Access - Update
		protected override void DataPortal_Update()
		{
			using (var cn = ConnectionFactory.GetDBConnection(true))
			{
				using (var cm = cn.CreateSQLCommand(CommandType.Text))
				{
					cm.SetDBCommand(CommandType.StoredProcedure, "pbs_NOTI_" + DTB + "_Update");
					// For update, the key is a plain input parameter identifying the row to
					// change.
					cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
					AddInsertParameters(cm);
					cm.ExecuteNonQuery();
				}
			}
		}
		#endregion

		#region Data Access - Delete
		private void DataPortal_Delete(Criteria criteria)
		{
			using (var cn = ConnectionFactory.GetDBConnection(true))
			{
				using (var cm = cn.CreateSQLCommand(CommandType.Text))
				{
					// Uses the Criteria's DB value rather than DTB, because the static delete path
					// never loads an object to set DTB.
					cm.CommandText = "DELETE FROM pbs_CRM_NOTIFICATION_" + criteria.DB + " WHERE LINE_NO = " + criteria.LineNo;
					cm.ExecuteNonQuery();
				}
			}
		}
		#endregion

		#region Criteria
		/// <summary>
		/// Carries the key for create, fetch and delete. The key is stored as an int through
		/// ToInteger and read back as its string form.
		/// </summary>
		[Serializable]
		class Criteria : CRB<Criteria>
		{
			public string LineNo
			{
				get { return ReadProperty<int>(LineNoProperty).ToString(); }
				set { LoadProperty(LineNoProperty, value.ToInteger()); }
			}
			public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

			internal Criteria(string pLineNo)
			{
				this.LineNo = pLineNo;
			}

			public override string ToString()
			{
				return LineNo.TrimEnd();
			}
		}
		#endregion

		#endregion
	}
}
