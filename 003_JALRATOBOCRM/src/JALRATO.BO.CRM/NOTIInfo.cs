/*
 * Read-only CSLA info object for one notification row, used where a list or lookup entry is needed
 * rather than an editable object. It carries the same columns as NOTI plus two read-tracking
 * values, READ_BY_MU_ID and DEVICE_NO, which the reader passed to FetchObject must also contain.
 * Through IInfo, Code, Description and Lookup map to LineNo, Title and NotificationType. Rows are
 * filled by the overridden FetchObject, while EmptyNOTIInfo builds a blank entry through the local
 * Create.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;

using Csla;
using Csla.Serialization;
using Csla.Data;
using JALRATO.Helper.Exceptions;
using C = JALRATO.Helper.Constants;
using I = JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Database;
using JALRATO.CORE;
using JALRATO.SmartData;
using SmartDate = JALRATO.SmartData.SmartDate;

namespace JALRATO.BO.CRM
{
	[Serializable]
	public class NOTIInfo : RBOInfo<NOTIInfo>, I.IInfo
	{
		[DataObjectField(true, true)]
		public string LineNo
		{
			get { return ReadProperty<int>(LineNoProperty).ToString(); }
			private set { LoadProperty(LineNoProperty, value.ToInteger()); }
		}
		public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

		public string NotificationType
		{
			get { return ReadProperty<string>(NotificationTypeProperty); }
			private set { LoadProperty<string>(NotificationTypeProperty, value); }
		}
		public static readonly PropertyInfo<string> NotificationTypeProperty = RegisterProperty<string>(c => c.NotificationType);

		public string Title
		{
			get { return ReadProperty<string>(TitleProperty); }
			private set { LoadProperty<string>(TitleProperty, value); }
		}
		public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);

		public string Notice
		{
			get { return ReadProperty<string>(NoticeProperty); }
			private set { LoadProperty<string>(NoticeProperty, value); }
		}
		public static readonly PropertyInfo<string> NoticeProperty = RegisterProperty<string>(c => c.Notice);

		public string TargetGroup
		{
			get { return ReadProperty<string>(TargetGroupProperty); }
			private set { LoadProperty<string>(TargetGroupProperty, value); }
		}
		public static readonly PropertyInfo<string> TargetGroupProperty = RegisterProperty<string>(c => c.TargetGroup);

		public string TargetUserName
		{
			get { return ReadProperty<string>(TargetUserNameProperty); }
			private set { LoadProperty<string>(TargetUserNameProperty, value); }
		}
		public static readonly PropertyInfo<string> TargetUserNameProperty = RegisterProperty<string>(c => c.TargetUserName);

		public string ClickAction
		{
			get { return ReadProperty<string>(ClickActionProperty); }
			private set { LoadProperty<string>(ClickActionProperty, value); }
		}
		public static readonly PropertyInfo<string> ClickActionProperty = RegisterProperty<string>(c => c.ClickAction);

		public string NoticeDate
		{
			// Dates are shown through DateViewFormat here, whereas NOTI exposes the SmartDate
			// Text.
			get { return GetProperty<SmartDate>(NoticeDateProperty).DateViewFormat(); }
			private set { LoadPropertyConvert<SmartDate, string>(NoticeDateProperty, value); }
		}
		public static readonly PropertyInfo<SmartDate> NoticeDateProperty = RegisterProperty<SmartDate>(c => c.NoticeDate);

		public string PublishDate
		{
			get { return GetProperty<SmartDate>(PublishDateProperty).DateViewFormat(); }
			private set { LoadPropertyConvert<SmartDate, string>(PublishDateProperty, value); }
		}
		public static readonly PropertyInfo<SmartDate> PublishDateProperty = RegisterProperty<SmartDate>(c => c.PublishDate);

		public string UpdatedBy
		{
			get { return ReadProperty<string>(UpdatedByProperty); }
			private set { LoadProperty<string>(UpdatedByProperty, value); }
		}
		public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

		public string Updated
		{
			get { return GetProperty<SmartDate>(UpdatedProperty).DateViewFormat(); }
			private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
		}
		public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

		#region UI Joined Properties
		/// <summary>
		/// Holds the READ_BY_MU_ID column as loaded.
		/// </summary>
		public int ReadBy
		{
			get { return GetProperty<int>(ReadByProperty); }
			private set { LoadProperty<int>(ReadByProperty, value); }
		}
		public static readonly PropertyInfo<int> ReadByProperty = RegisterProperty<int>(c => c.ReadBy);
		public string UserId
		{
			get { return GetProperty<string>(UserIdProperty); }
			private set { LoadProperty<string>(UserIdProperty, value); }
		}
		public static readonly PropertyInfo<string> UserIdProperty = RegisterProperty<string>(c => c.UserId);
		/// <summary>
		/// Derived from ReadBy: a value of 12 gives true, while 0 or any negative value gives
		/// false.
		/// </summary>
		public Boolean IsRead
		{
			get { return (GetProperty<int>(ReadByProperty) > 0); }
		}
		#endregion

		#region Overrid Methods
		public override string ToString()
		{
			return this.LineNo.TrimEnd();
		}
		#endregion

		#region IInfo Interface
		string I.IInfo.Code { get { return this.LineNo; } }
		string I.IInfo.Description { get { return this.Title; } }
		string I.IInfo.Lookup { get { return this.NotificationType; } }
		/// <summary>
		/// Notifications report no status, so this is always an empty string.
		/// </summary>
		string I.IInfo.Status { get { return ""; } }
		#endregion

		#region Data Access

		#region Data Access - Create (new)
		/// <summary>
		/// RunLocal keeps this in process. It gives every field an empty value and the key "0".
		/// </summary>
		[RunLocal]
		[Create]
		private void Create()
		{
			LineNo = "0";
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

		/// <summary>
		/// Creates a blank entry through the DataPortal, then overwrites the "0" key with pLineNo.
		/// The default empty string is converted by ToInteger like any other value.
		/// </summary>
		internal static NOTIInfo EmptyNOTIInfo(string pLineNo = "")
		{
			var cm = DataPortal.Create<NOTIInfo>();
			cm.LineNo = pLineNo;
			return cm;
		}
		#endregion

		#region Data Access - Fetch
		protected override void FetchObject(SafeDataReader dr)
		{
			// String columns are trimmed at the end, and date columns are read as ints and
			// converted to SmartDate, matching NOTI.FetchObject.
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
			// These two columns are not part of NOTI's fetch, so only a reader that also returns
			// READ_BY_MU_ID and DEVICE_NO can fill this object. DEVICE_NO is loaded without
			// trimming.
			LoadProperty(ReadByProperty, dr.GetInt32("READ_BY_MU_ID"));
			LoadProperty(UserIdProperty, dr.GetString("DEVICE_NO"));
		}

		#endregion
		#endregion
	}
}
