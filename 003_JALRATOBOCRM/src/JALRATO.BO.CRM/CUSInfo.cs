/*
 * Holds one customer as a read-only list entry, with the same customer columns CUS reads except
 * the update user and date. Properties are filled only by FetchObject from a data reader row, or
 * by EmptyCUSInfo for a code alone. The IInfo members give generic lookups a code, description and
 * lookup text.
 */
using System;
using System.ComponentModel;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Helper.Extension;
using I = JALRATO.Interfaces;

namespace JALRATO.BO.CRM
{
	/// <summary>A customer as the lists show it.</summary>
	[Serializable]
	public class CUSInfo : RBOInfo<CUSInfo>, I.IInfo
	{
		/// <summary>
		/// Marked as the key of the data object, like CustomerCode in CUS.
		/// </summary>
		[DataObjectField(true, false)]
		public string CustomerCode
		{
			get { return ReadProperty(CustomerCodeProperty); }
			private set { LoadProperty(CustomerCodeProperty, value); }
		}
		public static readonly PropertyInfo<string> CustomerCodeProperty = RegisterProperty<string>(c => c.CustomerCode);

		public string Name
		{
			get { return ReadProperty(NameProperty); }
			private set { LoadProperty(NameProperty, value); }
		}
		public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);

		public string Telephone
		{
			get { return ReadProperty(TelephoneProperty); }
			private set { LoadProperty(TelephoneProperty, value); }
		}
		public static readonly PropertyInfo<string> TelephoneProperty = RegisterProperty<string>(c => c.Telephone);

		public string Email
		{
			get { return ReadProperty(EmailProperty); }
			private set { LoadProperty(EmailProperty, value); }
		}
		public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);

		public string Nationality
		{
			get { return ReadProperty(NationalityProperty); }
			private set { LoadProperty(NationalityProperty, value); }
		}
		public static readonly PropertyInfo<string> NationalityProperty = RegisterProperty<string>(c => c.Nationality);

		public string JobTitle
		{
			get { return ReadProperty(JobTitleProperty); }
			private set { LoadProperty(JobTitleProperty, value); }
		}
		public static readonly PropertyInfo<string> JobTitleProperty = RegisterProperty<string>(c => c.JobTitle);

		public string Occupation
		{
			get { return ReadProperty(OccupationProperty); }
			private set { LoadProperty(OccupationProperty, value); }
		}
		public static readonly PropertyInfo<string> OccupationProperty = RegisterProperty<string>(c => c.Occupation);

		public string Address
		{
			get { return ReadProperty(AddressProperty); }
			private set { LoadProperty(AddressProperty, value); }
		}
		public static readonly PropertyInfo<string> AddressProperty = RegisterProperty<string>(c => c.Address);

		public string Country
		{
			get { return ReadProperty(CountryProperty); }
			private set { LoadProperty(CountryProperty, value); }
		}
		public static readonly PropertyInfo<string> CountryProperty = RegisterProperty<string>(c => c.Country);

		public override string ToString()
		{
			return this.CustomerCode.TrimEnd();
		}

		/// <summary>
		/// Generic lists see the code as Code, the name as Description and the telephone as Lookup.
		/// </summary>
		string I.IInfo.Code { get { return this.CustomerCode; } }
		string I.IInfo.Description { get { return this.Name; } }
		string I.IInfo.Lookup { get { return this.Telephone; } }
		/// <summary>
		/// Customers carry no status, so Status is always empty.
		/// </summary>
		string I.IInfo.Status { get { return ""; } }

		/// <summary>
		/// Empty on purpose, so a created info holds only the registered defaults until something
		/// loads it.
		/// </summary>
		[RunLocal]
		[Create]
		private void Create()
		{
		}

		/// <summary>An info with only the code, for a customer that is not in the list.</summary>
		public static CUSInfo EmptyCUSInfo(string pCustomerCode = "")
		{
			// Created locally through the data portal, then only the code is set, so every other
			// field keeps its default.
			var info = DataPortal.Create<CUSInfo>();
			info.CustomerCode = pCustomerCode;
			return info;
		}

		protected override void FetchObject(SafeDataReader dr)
		{
			// Trailing spaces are trimmed from each column, as CUS does, so codes match between
			// the list and the edited object.
			LoadProperty(CustomerCodeProperty, dr.GetString("CUSTOMER_CODE").TrimEnd());
			LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
			LoadProperty(TelephoneProperty, dr.GetString("TELEPHONE").TrimEnd());
			LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd());
			LoadProperty(NationalityProperty, dr.GetString("NATIONALITY").TrimEnd());
			LoadProperty(JobTitleProperty, dr.GetString("JOB_TITLE").TrimEnd());
			LoadProperty(OccupationProperty, dr.GetString("OCCUPATION").TrimEnd());
			LoadProperty(AddressProperty, dr.GetString("ADDRESS").TrimEnd());
			LoadProperty(CountryProperty, dr.GetString("COUNTRY").TrimEnd());
		}
	}
}
