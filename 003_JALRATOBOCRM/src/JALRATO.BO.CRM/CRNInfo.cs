/*
 * Represents one read-only CRM record of type CRN (CRN Info) as a CSLA object whose values can
 * only be loaded, never edited. Every instance is first created through the data portal's local
 * Create handler. It is then filled in one of three ways: from a database row by FetchObject, from
 * a name/value dictionary by the JSON serializer helper, or with only a line number as an empty
 * placeholder. Most values are kept as trimmed strings. The line number is stored as an int, and
 * dates are stored as SmartDate values that are exposed as formatted strings. The IInfo and
 * IDocLink members map these fields onto generic code, description, lookup, status and
 * document-link values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using Csla;

namespace JALRATO.BO.CRM
{
	/// <summary>
	/// CRN Info
	/// </summary>
	[Serializable]
	public class CRNInfo : ReadOnlyBase<CRNInfo>, IDocLink, IInfo
	{
		#region Properties

		/// <summary>
		/// The line number is registered as an int but exposed as a string, so a stored 42 reads
		/// back as "42" through the LineNo property.
		/// </summary>
		public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
		/// <summary>
		/// DataObjectField(true, true) marks LineNo as the primary key and an identity field for
		/// data-binding components.
		/// </summary>
		[DataObjectField(true, true)]
		public string LineNo
		{
			get { return ReadProperty(LineNoProperty).ToString(); }
			// Incoming text is turned into the stored int with the ToInteger extension;
			// EmptyCRNInfo sets the line number through this setter.
			private set { LoadProperty(LineNoProperty, value.ToInteger()); }
		}

		public static readonly PropertyInfo<string> CusCodeProperty = RegisterProperty<string>(c => c.CusCode);
		public string CusCode
		{
			get { return ReadProperty(CusCodeProperty); }
			private set { LoadProperty(CusCodeProperty, value); }
		}

		public static readonly PropertyInfo<string> ProspectIdProperty = RegisterProperty<string>(c => c.ProspectId);
		public string ProspectId
		{
			get { return ReadProperty(ProspectIdProperty); }
			private set { LoadProperty(ProspectIdProperty, value); }
		}

		public static readonly PropertyInfo<string> ProductTypeProperty = RegisterProperty<string>(c => c.ProductType);
		public string ProductType
		{
			get { return ReadProperty(ProductTypeProperty); }
			private set { LoadProperty(ProductTypeProperty, value); }
		}

		/// <summary>
		/// Price is held as plain text rather than a number and is used verbatim in the IInfo
		/// description.
		/// </summary>
		public static readonly PropertyInfo<string> PriceProperty = RegisterProperty<string>(c => c.Price);
		public string Price
		{
			get { return ReadProperty(PriceProperty); }
			private set { LoadProperty(PriceProperty, value); }
		}

		public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
		public string Location
		{
			get { return ReadProperty(LocationProperty); }
			private set { LoadProperty(LocationProperty, value); }
		}

		/// <summary>
		/// Concern01 to Concern10 are ten parallel free-text slots, each filled from the matching
		/// CONCERN01 to CONCERN10 column with trailing spaces trimmed.
		/// </summary>
		public static readonly PropertyInfo<string> Concern01Property = RegisterProperty<string>(c => c.Concern01);
		public string Concern01
		{
			get { return ReadProperty(Concern01Property); }
			private set { LoadProperty(Concern01Property, value); }
		}

		public static readonly PropertyInfo<string> Concern02Property = RegisterProperty<string>(c => c.Concern02);
		public string Concern02
		{
			get { return ReadProperty(Concern02Property); }
			private set { LoadProperty(Concern02Property, value); }
		}

		public static readonly PropertyInfo<string> Concern03Property = RegisterProperty<string>(c => c.Concern03);
		public string Concern03
		{
			get { return ReadProperty(Concern03Property); }
			private set { LoadProperty(Concern03Property, value); }
		}

		public static readonly PropertyInfo<string> Concern04Property = RegisterProperty<string>(c => c.Concern04);
		public string Concern04
		{
			get { return ReadProperty(Concern04Property); }
			private set { LoadProperty(Concern04Property, value); }
		}

		public static readonly PropertyInfo<string> Concern05Property = RegisterProperty<string>(c => c.Concern05);
		public string Concern05
		{
			get { return ReadProperty(Concern05Property); }
			private set { LoadProperty(Concern05Property, value); }
		}

		public static readonly PropertyInfo<string> Concern06Property = RegisterProperty<string>(c => c.Concern06);
		public string Concern06
		{
			get { return ReadProperty(Concern06Property); }
			private set { LoadProperty(Concern06Property, value); }
		}

		public static readonly PropertyInfo<string> Concern07Property = RegisterProperty<string>(c => c.Concern07);
		public string Concern07
		{
			get { return ReadProperty(Concern07Property); }
			private set { LoadProperty(Concern07Property, value); }
		}

		public static readonly PropertyInfo<string> Concern08Property = RegisterProperty<string>(c => c.Concern08);
		public string Concern08
		{
			get { return ReadProperty(Concern08Property); }
			private set { LoadProperty(Concern08Property, value); }
		}

		public static readonly PropertyInfo<string> Concern09Property = RegisterProperty<string>(c => c.Concern09);
		public string Concern09
		{
			get { return ReadProperty(Concern09Property); }
			private set { LoadProperty(Concern09Property, value); }
		}

		public static readonly PropertyInfo<string> Concern10Property = RegisterProperty<string>(c => c.Concern10);
		public string Concern10
		{
			get { return ReadProperty(Concern10Property); }
			private set { LoadProperty(Concern10Property, value); }
		}

		/// <summary>
		/// RecordDate keeps a SmartDate internally while the public property is a string; the same
		/// pattern is used by ExtDate0 to ExtDate4 and Updated.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> RecordDateProperty = RegisterProperty<SmartDate>(c => c.RecordDate);
		public string RecordDate
		{
			// Date getters use GetProperty, which goes through CSLA's read-authorization check,
			// whereas the plain string getters use ReadProperty, which does not.
			get { return GetProperty(RecordDateProperty).DateViewFormat(); }
			// A string assigned here is coerced into a SmartDate by CSLA's LoadPropertyConvert,
			// for example when the dictionary factory populates the object.
			private set { LoadPropertyConvert<SmartDate, string>(RecordDateProperty, value); }
		}

		public static readonly PropertyInfo<string> RecordSourceProperty = RegisterProperty<string>(c => c.RecordSource);
		public string RecordSource
		{
			get { return ReadProperty(RecordSourceProperty); }
			private set { LoadProperty(RecordSourceProperty, value); }
		}

		public static readonly PropertyInfo<string> RecorderProperty = RegisterProperty<string>(c => c.Recorder);
		public string Recorder
		{
			get { return ReadProperty(RecorderProperty); }
			private set { LoadProperty(RecorderProperty, value); }
		}

		/// <summary>
		/// ExtDesc0 to ExtDesc4 and ExtDate0 to ExtDate4 form five extension text slots and five
		/// extension date slots, loaded from EXT_DESC0 to EXT_DESC4 and EXT_DATE0 to EXT_DATE4.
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

		public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
		public string ExtDate0
		{
			get { return GetProperty(ExtDate0Property).DateViewFormat(); }
			private set { LoadPropertyConvert<SmartDate, string>(ExtDate0Property, value); }
		}

		public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
		public string ExtDate1
		{
			get { return GetProperty(ExtDate1Property).DateViewFormat(); }
			private set { LoadPropertyConvert<SmartDate, string>(ExtDate1Property, value); }
		}

		public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
		public string ExtDate2
		{
			get { return GetProperty(ExtDate2Property).DateViewFormat(); }
			private set { LoadPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
		}

		public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
		public string ExtDate3
		{
			get { return GetProperty(ExtDate3Property).DateViewFormat(); }
			private set { LoadPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
		}

		public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
		public string ExtDate4
		{
			get { return GetProperty(ExtDate4Property).DateViewFormat(); }
			private set { LoadPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
		}

		public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
		public string Notes
		{
			get { return ReadProperty(NotesProperty); }
			private set { LoadProperty(NotesProperty, value); }
		}

		/// <summary>
		/// Unlike the other dates, Updated is registered with an empty friendly name and an
		/// explicit new SmartDate() default, so an object that was never fetched still has a
		/// defined Updated value.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
		public string Updated
		{
			get { return GetProperty(UpdatedProperty).DateViewFormat(); }
			private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
		}

		public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
		public string UpdatedBy
		{
			get { return ReadProperty(UpdatedByProperty); }
			private set { LoadProperty(UpdatedByProperty, value); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// The trimmed line number doubles as the key that CRNInfoList uses to index cached items,
		/// so changing this output changes how GetCRNInfoAsync finds records.
		/// </summary>
		public override string ToString()
		{
			return this.LineNo.TrimEnd();
		}

		/// <summary>
		/// Code exposes the line number, the same value that identifies the record in the list
		/// cache.
		/// </summary>
		string IInfo.Code => this.LineNo;
		/// <summary>
		/// The description concatenates four fields with fixed separators; for example CusCode
		/// "C1", ProductType "Flat", Location "North" and Price "100" give "C1. Flat - North: 100".
		/// </summary>
		string IInfo.Description => this.CusCode + ". " + this.ProductType + " - " + this.Location + ": " + this.Price;
		/// <summary>
		/// Lookup returns the prospect id and Status returns the notes text, so callers that work
		/// only through IInfo see these two fields under those generic names.
		/// </summary>
		string IInfo.Lookup => this.ProspectId;
		string IInfo.Status => this.Notes;

		/// <summary>
		/// The link reference joins the document type and the prospect id with "#"; a prospect id
		/// of "P7" yields the document type followed by "#P7".
		/// </summary>
		string IDocLink.GetDocLinkRef() => $"{((IDocLink)this).GetDocType()}#{(this.ProspectId)}";

		/// <summary>
		/// The document type is derived from this object's runtime type name through
		/// ToEditableClassName and then Leaf, so it depends on the class name rather than on any
		/// stored field.
		/// </summary>
		string IDocLink.GetDocType() => this.GetType().ToEditableClassName().Leaf();

		#endregion

		#region Data Access

		/// <summary>
		/// RunLocal makes the data portal run this empty handler on the calling side, so
		/// DataPortal.Create just returns a blank object, and all three factory methods start from
		/// that object.
		/// </summary>
		[RunLocal]
		[Create]
		private void Create()
		{
		}
		#endregion

		#region Factory Methods

		/// <summary>
		/// Builds a placeholder that carries only the line number, with the other fields left at
		/// their defaults; the optional parameter defaults to an empty string, which is converted
		/// through the LineNo setter.
		/// </summary>
		internal static CRNInfo EmptyCRNInfo(string pLineNo = "")
		{
			var result = DataPortal.Create<CRNInfo>();
			result.LineNo = pLineNo;
			return result;
		}

		/// <summary>
		/// Creates a blank object and fills it from the reader's current row; the caller must
		/// already have advanced the reader with Read.
		/// </summary>
		internal static CRNInfo GetCRNInfo(Csla.Data.SafeDataReader dr)
		{
			var result = DataPortal.Create<CRNInfo>();
			result.FetchObject(dr);
			return result;
		}

		/// <summary>
		/// Fills a blank object from a name/value dictionary through the JSON serialization helper,
		/// which sets values by property name, including the string-typed date and line-number
		/// setters.
		/// </summary>
		internal static CRNInfo GetCRNInfo(Dictionary<string, object> pDic)
		{
			var result = DataPortal.Create<CRNInfo>();
			JALRATO.BO.Serializer.JsonSerialization.PopulateObjectData(result, pDic);
			return result;
		}

		#endregion

		#region Fetch Methods

		/// <summary>
		/// Maps each column of the current row onto one property; text columns are trimmed of
		/// trailing spaces, and the line number and date columns are read as int values.
		/// </summary>
		private void FetchObject(Csla.Data.SafeDataReader dr)
		{
			// The line number is loaded straight as an int, which bypasses the string setter and
			// its conversion.
			LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
			LoadProperty(CusCodeProperty, dr.GetString("CUS_CODE").TrimEnd());
			LoadProperty(ProspectIdProperty, dr.GetString("PROSPECT_ID").TrimEnd());
			LoadProperty(ProductTypeProperty, dr.GetString("PRODUCT_TYPE").TrimEnd());
			LoadProperty(PriceProperty, dr.GetString("PRICE").TrimEnd());
			LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
			LoadProperty(Concern01Property, dr.GetString("CONCERN01").TrimEnd());
			LoadProperty(Concern02Property, dr.GetString("CONCERN02").TrimEnd());
			LoadProperty(Concern03Property, dr.GetString("CONCERN03").TrimEnd());
			LoadProperty(Concern04Property, dr.GetString("CONCERN04").TrimEnd());
			LoadProperty(Concern05Property, dr.GetString("CONCERN05").TrimEnd());
			LoadProperty(Concern06Property, dr.GetString("CONCERN06").TrimEnd());
			LoadProperty(Concern07Property, dr.GetString("CONCERN07").TrimEnd());
			LoadProperty(Concern08Property, dr.GetString("CONCERN08").TrimEnd());
			LoadProperty(Concern09Property, dr.GetString("CONCERN09").TrimEnd());
			LoadProperty(Concern10Property, dr.GetString("CONCERN10").TrimEnd());
			// Date columns hold integers that LoadPropertyConvert turns into SmartDate values; the
			// getters later turn these into display strings with DateViewFormat.
			LoadPropertyConvert<SmartDate, int>(RecordDateProperty, dr.GetInt32("RECORD_DATE"));
			LoadProperty(RecordSourceProperty, dr.GetString("RECORD_SOURCE").TrimEnd());
			LoadProperty(RecorderProperty, dr.GetString("RECORDER").TrimEnd());
			LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
			LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
			LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
			LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
			LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
			LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
			LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
			LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
			LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
			LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
			LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
			LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
			LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
		}
		#endregion
	}
}
