/*
 * Read-only CSLA view of one notification read-status row, with the same five fields as NRSTATUS.
 * It does no database work of its own. The internal factories create an empty instance through the
 * local Create, then fill it from a SafeDataReader row or from a dictionary through JSON
 * population, or set just the line number. IInfo shows it in generic form: code, description,
 * lookup and status.
 */
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.EBO;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.QD;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;

namespace JALRATO.BO.CRM
{
	[Serializable]
	public class NRSTATUSInfo : ReadOnlyBase<NRSTATUSInfo>, IInfo
	{
		#region Business Methods
		[DataObjectField(true, true)]
		public string LineNo
		{
			get
			{
				return this.ReadProperty(LineNoProperty).ToString();
			}
			private set
			{
				this.LoadProperty(LineNoProperty, value.ToInteger());
			}
		}
		public string NotificationId
		{
			get
			{
				return this.ReadPropertyConvert<SmartData.SmartInt32, string>(NotificationIdProperty);
			}
			private set
			{
				this.LoadPropertyConvert(NotificationIdProperty, value);
			}
		}
		public string ReadByMuId
		{
			get
			{
				return this.ReadProperty(ReadByMuIdProperty);
			}
			private set
			{
				this.LoadProperty(ReadByMuIdProperty, value);
			}
		}
		public string DeviceNo
		{
			get
			{
				return this.ReadProperty(DeviceNoProperty);
			}
			private set
			{
				this.LoadProperty(DeviceNoProperty, value);
			}
		}
		public string ReadDate
		{
			get
			{
				// Formatted for display with DateViewFormat, whereas NRSTATUS.ReadDate returns the
				// SmartDate Text.
				return (this.GetProperty(ReadDateProperty)).DateViewFormat();
			}
			private set
			{
				this.LoadPropertyConvert(ReadDateProperty, value);
			}
		}
		override public string ToString()
		{
			return LineNo.TrimEnd();
		}

		#endregion

		#region Factory Methods
		public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
		public static readonly PropertyInfo<SmartData.SmartInt32> NotificationIdProperty = RegisterProperty<SmartData.SmartInt32>(c => c.NotificationId);
		public static readonly PropertyInfo<string> ReadByMuIdProperty = RegisterProperty<string>(c => c.ReadByMuId);
		public static readonly PropertyInfo<string> DeviceNoProperty = RegisterProperty<string>(c => c.DeviceNo);
		public static readonly PropertyInfo<SmartData.SmartDate> ReadDateProperty = RegisterProperty<SmartData.SmartDate>(c => c.ReadDate);
		string IInfo.Code
		{
			get
			{
				return LineNo;
			}
		}
		/// <summary>
		/// Joins the notification id and device number, e.g. "15. D01".
		/// </summary>
		string IInfo.Description
		{
			get
			{
				return NotificationId + ". " + DeviceNo;
			}
		}
		string IInfo.Lookup
		{
			get
			{
				return this.ReadByMuId;
			}
		}
		/// <summary>
		/// Status shows the formatted read date.
		/// </summary>
		string IInfo.Status
		{
			get
			{
				return this.ReadDate;
			}
		}
		/// <summary>
		/// Empty body so that DataPortal.Create can build an instance locally, which every factory
		/// below relies on.
		/// </summary>
		[RunLocal]
		[Create]
		private void Create()
		{ }

		/// <summary>
		/// Placeholder with only the line number set; every other field keeps its default.
		/// </summary>
		static internal NRSTATUSInfo EmptyNRSTATUSInfo(string pLineNo = "")
		{

			var lnfo = DataPortal.Create<NRSTATUSInfo>();
			lnfo.LineNo = pLineNo;
			return lnfo;
		}
		static internal NRSTATUSInfo GetNRSTATUSInfo(SafeDataReader dr)
		{
			var lnfo = DataPortal.Create<NRSTATUSInfo>();
			lnfo.FetchObject(dr);
			return lnfo;
		}
		static internal NRSTATUSInfo GetNRSTATUSInfo(Dictionary<string, object> pDic)
		{
			var lnfo = DataPortal.Create<NRSTATUSInfo>();
			BO.Serializer.JsonSerialization.PopulateObjectData(lnfo, pDic);
			return lnfo;
		}
		/// <summary>
		/// Uses the same column mapping as NRSTATUS.FetchObject: the reader Guid becomes a string
		/// and DEVICE_NO is trimmed of trailing spaces.
		/// </summary>
		void FetchObject(SafeDataReader dr)
		{
			LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
			LoadPropertyConvert(NotificationIdProperty, dr.GetInt32("NOTIFICATION_ID"));
			LoadProperty(ReadByMuIdProperty, dr.GetGuid("READ_BY_MU_ID").ToString());
			LoadProperty(DeviceNoProperty, dr.GetString("DEVICE_NO").TrimEnd());
			LoadPropertyConvert(ReadDateProperty, dr.GetDateTime("READ_DATE"));
		}
		
		#endregion  Factory Methods
	}
}
