/*
 * Holds one floor record as a read-only CSLA object and works out two of its settings through its
 * block. Rows come in one of two ways. A SafeDataReader path goes through GetFLRInfo and
 * FetchObject, which trims text and converts integer date columns to SmartDate and decimal columns
 * to SmartFloat. A name/value dictionary path is mapped by DataMapper. Every value is exposed as a
 * string with a private setter, so callers outside the class cannot change it. GetPaymentTerm and
 * GetProjectionStartDate use the floor's own value when present and otherwise ask the BLKInfo for
 * its BlockCode, which is cached in a non-serialized field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Csla;
using Csla.Data;
using JALRATO.Helper.Extension;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.SmartData;
using JALRATO.QD;

namespace JALRATO.BO.RE
{
        [Serializable()]
        public class FLRInfo  : ReadOnlyBase<FLRInfo>, JALRATO.Interfaces.IDocLink, JALRATO.Interfaces.IInfo
        {
            #region BusinessRules
                protected override void AddBusinessRules()
                {
                }
             #endregion
                #region Properties

				/// <summary>
				/// Each field is registered once per type with its typed backing (String, SmartDate
				/// or SmartFloat); FetchObject loads into these types, while the public properties
				/// below turn them into text.
				/// </summary>
				public static readonly PropertyInfo<String> FloorCodeProperty = RegisterProperty<String>(c => c.FloorCode);
				public static readonly PropertyInfo<String> DescriptionProperty = RegisterProperty<String>(c => c.Description);
				public static readonly PropertyInfo<String> FloorTypeProperty = RegisterProperty<String>(c => c.FloorType);
				public static readonly PropertyInfo<String> BlockCodeProperty = RegisterProperty<String>(c => c.BlockCode);
				public static readonly PropertyInfo<String> LocationProperty = RegisterProperty<String>(c => c.Location);
				public static readonly PropertyInfo<String> GeoLocationProperty = RegisterProperty<String>(c => c.GeoLocation);
				public static readonly PropertyInfo<String> Address1Property = RegisterProperty<String>(c => c.Address1);
				public static readonly PropertyInfo<String> Address2Property = RegisterProperty<String>(c => c.Address2);
				public static readonly PropertyInfo<String> PaymentTermProperty = RegisterProperty<String>(c => c.PaymentTerm);
				/// <summary>
				/// Backed by the EXT_DATE1 column rather than a column with its own name; see
				/// FetchObject.
				/// </summary>
				public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);
				public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
				public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
				public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
				public static readonly PropertyInfo<SmartDate> ExtDate5Property = RegisterProperty<SmartDate>(c => c.ExtDate5);
				public static readonly PropertyInfo<SmartFloat> Value1Property = RegisterProperty<SmartFloat>(c => c.Value1);
				public static readonly PropertyInfo<SmartFloat> Value2Property = RegisterProperty<SmartFloat>(c => c.Value2);
				public static readonly PropertyInfo<SmartFloat> Value3Property = RegisterProperty<SmartFloat>(c => c.Value3);
				public static readonly PropertyInfo<SmartFloat> Value4Property = RegisterProperty<SmartFloat>(c => c.Value4);
				public static readonly PropertyInfo<SmartFloat> Value5Property = RegisterProperty<SmartFloat>(c => c.Value5);
				public static readonly PropertyInfo<String> UpdatedByProperty = RegisterProperty<String>(c => c.UpdatedBy);
				/// <summary>
				/// Only this registration supplies an explicit default, an empty SmartDate, instead
				/// of relying on the type's default.
				/// </summary>
				public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

				/// <summary>
				/// Marks FloorCode as the key field for data-binding tools; it is also the value
				/// behind ToString, IInfo.Code and the doc link reference.
				/// </summary>
				[System.ComponentModel.DataObjectField(true, false)]
				public String FloorCode
				{
				  get { return ReadProperty(FloorCodeProperty); }
				  private set 	{ LoadProperty(FloorCodeProperty, value);	}
				}
				public String Description
				{
				  get { return ReadProperty(DescriptionProperty); }
				  private set 	{ LoadProperty(DescriptionProperty, value);	}
				}
				public String FloorType
				{
				  get { return ReadProperty(FloorTypeProperty); }
				  private set 	{ LoadProperty(FloorTypeProperty, value);	}
				}
				public String BlockCode
				{
				  get { return ReadProperty(BlockCodeProperty); }
				  private set 	{ LoadProperty(BlockCodeProperty, value);	}
				}
				public String Location
				{
				  get { return ReadProperty(LocationProperty); }
				  private set 	{ LoadProperty(LocationProperty, value);	}
				}
				public String GeoLocation
				{
				  get { return ReadProperty(GeoLocationProperty); }
				  private set 	{ LoadProperty(GeoLocationProperty, value);	}
				}
				public String Address1
				{
				  get { return ReadProperty(Address1Property); }
				  private set 	{ LoadProperty(Address1Property, value);	}
				}
				public String Address2
				{
				  get { return ReadProperty(Address2Property); }
				  private set 	{ LoadProperty(Address2Property, value);	}
				}
				public String PaymentTerm
				{
				  get { return ReadProperty(PaymentTermProperty); }
				  private set 	{ LoadProperty(PaymentTermProperty, value);	}
				}
				/// <summary>
				/// Date and numeric properties are read and written through their typed backing
				/// fields, converting SmartDate or SmartFloat to and from String on every access.
				/// </summary>
				public String ProjectionStartDate
				{
				  get { return ReadPropertyConvert<SmartDate, String>(ProjectionStartDateProperty); }
				  private set 	{ LoadPropertyConvert<SmartDate, String>(ProjectionStartDateProperty, value);	}
				}
				public String ExtDate2
				{
				  get { return ReadPropertyConvert<SmartDate, String>(ExtDate2Property); }
				  private set 	{ LoadPropertyConvert<SmartDate, String>(ExtDate2Property, value);	}
				}
				public String ExtDate3
				{
				  get { return ReadPropertyConvert<SmartDate, String>(ExtDate3Property); }
				  private set 	{ LoadPropertyConvert<SmartDate, String>(ExtDate3Property, value);	}
				}
				public String ExtDate4
				{
				  get { return ReadPropertyConvert<SmartDate, String>(ExtDate4Property); }
				  private set 	{ LoadPropertyConvert<SmartDate, String>(ExtDate4Property, value);	}
				}
				public String ExtDate5
				{
				  get { return ReadPropertyConvert<SmartDate, String>(ExtDate5Property); }
				  private set 	{ LoadPropertyConvert<SmartDate, String>(ExtDate5Property, value);	}
				}
				public String Value1
				{
				  get { return ReadPropertyConvert<SmartFloat, String>(Value1Property); }
				  private set 	{ LoadPropertyConvert<SmartFloat, String>(Value1Property, value);	}
				}
				public String Value2
				{
				  get { return ReadPropertyConvert<SmartFloat, String>(Value2Property); }
				  private set 	{ LoadPropertyConvert<SmartFloat, String>(Value2Property, value);	}
				}
				public String Value3
				{
				  get { return ReadPropertyConvert<SmartFloat, String>(Value3Property); }
				  private set 	{ LoadPropertyConvert<SmartFloat, String>(Value3Property, value);	}
				}
				public String Value4
				{
				  get { return ReadPropertyConvert<SmartFloat, String>(Value4Property); }
				  private set 	{ LoadPropertyConvert<SmartFloat, String>(Value4Property, value);	}
				}
				public String Value5
				{
				  get { return ReadPropertyConvert<SmartFloat, String>(Value5Property); }
				  private set 	{ LoadPropertyConvert<SmartFloat, String>(Value5Property, value);	}
				}
				public String UpdatedBy
				{
				  get { return ReadProperty(UpdatedByProperty); }
				  private set 	{ LoadProperty(UpdatedByProperty, value);	}
				}
				public String Updated
				{
				  get { return ReadPropertyConvert<SmartDate, String>(UpdatedProperty); }
				  private set 	{ LoadPropertyConvert<SmartDate, String>(UpdatedProperty, value);	}
				}
                #endregion

                /// <summary>
                /// Trailing spaces are trimmed so the text matches lookup keys; FLRInfoList uses
                /// this string as its dictionary key.
                /// </summary>
                public override string ToString()
                {
                    return this.FloorCode.TrimEnd();
                }
                //IInfo
                string JALRATO.Interfaces.IInfo.Code
                {
                    get { return this.FloorCode; }
                }
                /// <summary>
                /// Generic IInfo consumers get the parent block code as the lookup value.
                /// </summary>
                string JALRATO.Interfaces.IInfo.Lookup
                {
                    get { return this.BlockCode; }
                }
                string JALRATO.Interfaces.IInfo.Status
                {
                    // Floors report no status, so this is always an empty string.
                    get { return ""; }
                }
                string JALRATO.Interfaces.IDocLink.GetDocLinkRef()
                {
                    // Joins the doc type and the floor code with '#'; for example, doc type X and
                    // floor F1 give X#F1.
                    return string.Format("{0}#{1}", ((JALRATO.Interfaces.IDocLink)this).GetDocType(), this.FloorCode);
                }
                string JALRATO.Interfaces.IDocLink.GetDocType()
                {
                    // The type name is derived from the runtime type through ToEditableClassName
                    // and Leaf, not from a constant.
                    return JALRATO.Helper.Extension.jalratoExtensions.ToEditableClassName(this.GetType()).Leaf();
                }
                /// <summary>
                /// Empty create handler marked RunLocal, so DataPortal.Create in the factories
                /// below builds a blank object locally without a server round trip.
                /// </summary>
                [RunLocal]
		        [Create]
		        private void Create()
		        {
		        }
		
		        /// <summary>
		        /// Builds a placeholder for a floor code that was not found; only FloorCode is set,
		        /// and every other field keeps its registered default.
		        /// </summary>
		        internal static FLRInfo EmptyFLRInfo(string pFloorCode = "")
		        {
			        var item = DataPortal.Create<FLRInfo>();
			        item.LoadProperty(FloorCodeProperty, pFloorCode);
			        return item;
		        }
        
                /// <summary>
                /// Creates a blank object first, then fills it from the current reader row; the
                /// reader must already be positioned on a row.
                /// </summary>
                internal static FLRInfo GetFLRInfo(SafeDataReader dr)
                {
				    var item = DataPortal.Create<FLRInfo>();
				    item.FetchObject(dr);
				    return item;
                }
        
		        /// <summary>
		        /// Fills the object by matching dictionary keys to property names through the
		        /// string setters, so dates and numbers arrive as text; the true argument asks
		        /// DataMapper to suppress errors for entries it cannot set.
		        /// </summary>
		        internal static FLRInfo GetFLRInfo(Dictionary<string, object> pDic)
				{
				    var item = DataPortal.Create<FLRInfo>();
				    DataMapper.Map(pDic, item, true);
				    return item;
				}
					        
				/// <summary>
				/// Reads every column by name, so a column missing from the result set makes the
				/// read fail. SafeDataReader turns database nulls into empty strings and zeros, and
				/// trailing spaces are removed so codes compare equal to the trimmed keys.
				/// </summary>
				private void FetchObject(SafeDataReader dr)
		        {
				  LoadProperty(FloorCodeProperty, dr.GetString("FLOOR_CODE").TrimEnd());
				  LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
				  LoadProperty(FloorTypeProperty, dr.GetString("FLOOR_TYPE").TrimEnd());
				  LoadProperty(BlockCodeProperty, dr.GetString("BLOCK_CODE").TrimEnd());
				  LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
				  LoadProperty(GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
				  LoadProperty(Address1Property, dr.GetString("ADDRESS1").TrimEnd());
				  LoadProperty(Address2Property, dr.GetString("ADDRESS2").TrimEnd());
				  LoadProperty(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
				  // Dates are stored as Int32 and converted to SmartDate by LoadPropertyConvert;
				  // EXT_DATE1 feeds ProjectionStartDate.
				  LoadPropertyConvert<SmartDate, Int32>(ProjectionStartDateProperty, dr.GetInt32("EXT_DATE1"));
				  LoadPropertyConvert<SmartDate, Int32>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
				  LoadPropertyConvert<SmartDate, Int32>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
				  LoadPropertyConvert<SmartDate, Int32>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
				  LoadPropertyConvert<SmartDate, Int32>(ExtDate5Property, dr.GetInt32("EXT_DATE5"));
				  // Numeric columns arrive as Decimal and are converted to SmartFloat.
				  LoadPropertyConvert<SmartFloat, Decimal>(Value1Property, dr.GetDecimal("VALUE_1"));
				  LoadPropertyConvert<SmartFloat, Decimal>(Value2Property, dr.GetDecimal("VALUE_2"));
				  LoadPropertyConvert<SmartFloat, Decimal>(Value3Property, dr.GetDecimal("VALUE_3"));
				  LoadPropertyConvert<SmartFloat, Decimal>(Value4Property, dr.GetDecimal("VALUE_4"));
				  LoadPropertyConvert<SmartFloat, Decimal>(Value5Property, dr.GetDecimal("VALUE_5"));
				  LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
				  LoadPropertyConvert<SmartDate, Int32>(UpdatedProperty, dr.GetInt32("UPDATED"));
		        }
        
		/// <summary>
		/// Marked NonSerialized, so a copy that crosses the data portal starts with no cached block
		/// and fetches it again on first use.
		/// </summary>
		[NonSerialized]
		private BLKInfo _myBlockInfo;
        private BLKInfo GetMyBlockInfo()
		{
			// Fetches again when nothing is cached or when the cached block's code no longer
			// equals BlockCode; Equals here is a case-sensitive comparison.
			if(_myBlockInfo == null || !_myBlockInfo.BlockCode.Equals(this.BlockCode))
				_myBlockInfo = BLKInfoList.GetBLKInfo(this.BlockCode);
			return _myBlockInfo;
		}

		/// <summary>
		/// The floor's own value wins. An empty PaymentTerm falls back to the block's, and with no
		/// BlockCode the result is empty. For example, an empty PaymentTerm with BlockCode B1
		/// returns B1's payment term.
		/// </summary>
		public string GetPaymentTerm()
		{
			if(!string.IsNullOrEmpty(this.PaymentTerm))
				return this.PaymentTerm;
			if(!string.IsNullOrEmpty(this.BlockCode))
				return GetMyBlockInfo().GetPaymentTerm();
			return string.Empty;

		}

		/// <summary>
		/// Same precedence as GetPaymentTerm, tested on the text form of the date: the floor's date
		/// is returned only when that text is non-empty.
		/// </summary>
		public string GetProjectionStartDate()
		{
			if(!string.IsNullOrEmpty(this.ProjectionStartDate))
				return this.ProjectionStartDate;
			if(!string.IsNullOrEmpty(this.BlockCode))
				return GetMyBlockInfo().GetProjectionStartDate();
			return string.Empty;

		}
        }
}
