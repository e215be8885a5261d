/*
 * Holds one read-only project record, filled from a database row, from a key/value dictionary, or
 * with only a project code. Each factory first calls DataPortal.Create, which runs the empty local
 * Create method, and then loads the properties directly. Dates and amounts are stored as SmartDate
 * and SmartFloat but exposed as strings through conversion on every read. The record is also
 * exposed through the IDocLink and IInfo interfaces, so generic code can get its code,
 * description, lookup value and document reference.
 */
using System;
using Csla;
using JALRATO.CORE;
using System.Reflection;
using Csla.Data;
using System.Collections.Generic;
using JALRATO.Interfaces;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Every property has a private setter, so values change only through the factory and fetch
    /// methods below, which call LoadProperty directly.
    /// </summary>
    [Serializable]
    public class PRJInfo : ReadOnlyBase<PRJInfo>, IDocLink, IInfo
    {
        #region Properties

        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
        /// <summary>
        /// The DataObjectField attribute marks ProjectCode as the key field, not an identity, for
        /// data-bound controls; the list class also uses its trimmed value as the dictionary key.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, false)]
        public string ProjectCode
        {
            get { return ReadProperty(ProjectCodeProperty); }
            private set { LoadProperty( ProjectCodeProperty,value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
		public string Name
        {
            get { return ReadProperty(NameProperty); }
            private set { LoadProperty( NameProperty,value); }
        }

        public static readonly PropertyInfo<string> Address1Property = RegisterProperty<string>(c => c.Address1);
		public string Address1
        {
            get { return ReadProperty(Address1Property); }
            private set { LoadProperty( Address1Property,value); }
        }

        public static readonly PropertyInfo<string> Address2Property = RegisterProperty<string>(c => c.Address2);
		public string Address2
        {
            get { return ReadProperty(Address2Property); }
            private set { LoadProperty( Address2Property,value); }
        }

        public static readonly PropertyInfo<string> DistrictProperty = RegisterProperty<string>(c => c.District);
		public string District
        {
            get { return ReadProperty(DistrictProperty); }
            private set { LoadProperty( DistrictProperty,value); }
        }

        public static readonly PropertyInfo<string> CityProperty = RegisterProperty<string>(c => c.City);
		public string City
        {
            get { return ReadProperty(CityProperty); }
            private set { LoadProperty( CityProperty,value); }
        }

        public static readonly PropertyInfo<string> GeoLocationProperty = RegisterProperty<string>(c => c.GeoLocation);
		public string GeoLocation
        {
            get { return ReadProperty(GeoLocationProperty); }
            private set { LoadProperty( GeoLocationProperty,value); }
        }

        public static readonly PropertyInfo<string> ParentProjectProperty = RegisterProperty<string>(c => c.ParentProject);
		public string ParentProject
        {
            get { return ReadProperty(ParentProjectProperty); }
            private set { LoadProperty( ParentProjectProperty,value); }
        }

        public static readonly PropertyInfo<string> ProjectTypeProperty = RegisterProperty<string>(c => c.ProjectType);
		public string ProjectType
        {
            get { return ReadProperty(ProjectTypeProperty); }
            private set { LoadProperty( ProjectTypeProperty,value); }
        }

        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);
		public string PaymentTerm
        {
            get { return ReadProperty(PaymentTermProperty); }
            private set { LoadProperty( PaymentTermProperty,value); }
        }

        public static readonly PropertyInfo<string> NcRe1Property = RegisterProperty<string>(c => c.NcRe1);
		public string NcRe1
        {
            get { return ReadProperty(NcRe1Property); }
            private set { LoadProperty( NcRe1Property,value); }
        }

        public static readonly PropertyInfo<string> NcRe2Property = RegisterProperty<string>(c => c.NcRe2);
		public string NcRe2
        {
            get { return ReadProperty(NcRe2Property); }
            private set { LoadProperty( NcRe2Property,value); }
        }

        public static readonly PropertyInfo<string> NcRe3Property = RegisterProperty<string>(c => c.NcRe3);
		public string NcRe3
        {
            get { return ReadProperty(NcRe3Property); }
            private set { LoadProperty( NcRe3Property,value); }
        }

        public static readonly PropertyInfo<string> NcRe4Property = RegisterProperty<string>(c => c.NcRe4);
		public string NcRe4
        {
            get { return ReadProperty(NcRe4Property); }
            private set { LoadProperty( NcRe4Property,value); }
        }

        public static readonly PropertyInfo<string> DataAccessGroupProperty = RegisterProperty<string>(c => c.DataAccessGroup);
		public string DataAccessGroup
        {
            get { return ReadProperty(DataAccessGroupProperty); }
            private set { LoadProperty( DataAccessGroupProperty,value); }
        }

        /// <summary>
        /// The backing field is a SmartDate, but the public property is a string, so
        /// ReadPropertyConvert and LoadPropertyConvert convert the value on every get and set.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);
		public string ProjectionStartDate
        {
            get { return ReadPropertyConvert<SmartDate,string>(ProjectionStartDateProperty); }
            private set { LoadPropertyConvert<SmartDate,string>( ProjectionStartDateProperty,value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
		public string ExtDate2
        {
            get { return ReadPropertyConvert<SmartDate,string>(ExtDate2Property); }
            private set { LoadPropertyConvert<SmartDate,string>( ExtDate2Property,value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
		public string ExtDate3
        {
            get { return ReadPropertyConvert<SmartDate,string>(ExtDate3Property); }
            private set { LoadPropertyConvert<SmartDate,string>( ExtDate3Property,value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
		public string ExtDate4
        {
            get { return ReadPropertyConvert<SmartDate,string>(ExtDate4Property); }
            private set { LoadPropertyConvert<SmartDate,string>( ExtDate4Property,value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate5Property = RegisterProperty<SmartDate>(c => c.ExtDate5);
		public string ExtDate5
        {
            get { return ReadPropertyConvert<SmartDate,string>(ExtDate5Property); }
            private set { LoadPropertyConvert<SmartDate,string>( ExtDate5Property,value); }
        }

        /// <summary>
        /// Amounts follow the same pattern as the dates: stored as SmartFloat and read or written
        /// as strings through conversion.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> Value1Property = RegisterProperty<SmartFloat>(c => c.Value1);
		public string Value1
        {
            get { return ReadPropertyConvert<SmartFloat,string>(Value1Property); }
            private set { LoadPropertyConvert<SmartFloat,string>( Value1Property,value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value2Property = RegisterProperty<SmartFloat>(c => c.Value2);
		public string Value2
        {
            get { return ReadPropertyConvert<SmartFloat,string>(Value2Property); }
            private set { LoadPropertyConvert<SmartFloat,string>( Value2Property,value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value3Property = RegisterProperty<SmartFloat>(c => c.Value3);
		public string Value3
        {
            get { return ReadPropertyConvert<SmartFloat,string>(Value3Property); }
            private set { LoadPropertyConvert<SmartFloat,string>( Value3Property,value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value4Property = RegisterProperty<SmartFloat>(c => c.Value4);
		public string Value4
        {
            get { return ReadPropertyConvert<SmartFloat,string>(Value4Property); }
            private set { LoadPropertyConvert<SmartFloat,string>( Value4Property,value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value5Property = RegisterProperty<SmartFloat>(c => c.Value5);
		public string Value5
        {
            get { return ReadPropertyConvert<SmartFloat,string>(Value5Property); }
            private set { LoadPropertyConvert<SmartFloat,string>( Value5Property,value); }
        }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
		public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty( UpdatedByProperty,value); }
        }

        /// <summary>
        /// Unlike the other dates, Updated is registered with an empty friendly name and an
        /// explicit new SmartDate() as its default, so an object that was never fetched still has a
        /// date to convert.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
		public  string Updated
        {
            get { return ReadPropertyConvert<SmartDate,string>(UpdatedProperty); }
            private set { LoadPropertyConvert<SmartDate,string>( UpdatedProperty,value); }
        }
		 

        #endregion  // Properties
        #region Utilities

        /// <summary>
        /// Returns the project code with trailing spaces removed; PRJInfoList uses this string as
        /// the dictionary key, so lookups must pass the trimmed code.
        /// </summary>
        public override string ToString()
        {
            return ProjectCode.TrimEnd();
        }

        public string GetPaymentTerm()
        {
            return PaymentTerm;
        }

        /// <summary>
        /// Turns a null ProjectionStartDate into string.Empty, so callers always get a non-null
        /// string.
        /// </summary>
        public string GetProjectionStartDate()
        {
            if (!string.IsNullOrEmpty(ProjectionStartDate))
                return ProjectionStartDate;

            return string.Empty;
        }
		#endregion
        
        #region IDocLink Members

        /// <summary>
        /// Joins the document type and project code with '#'; for example, type "PRJ" and code
        /// "P001" give "PRJ#P001".
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), ProjectCode);
        }

        /// <summary>
        /// The type name comes from the runtime type through the ToEditableClassName and Leaf
        /// extensions, so a subclass would give its own name.
        /// </summary>
        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }
        #endregion

        #region IInfo Members
        /// <summary>
        /// The IInfo members map Code to ProjectCode, Description to Name and Lookup to
        /// ProjectType.
        /// </summary>
        string IInfo.Code
        {
            get { return ProjectCode; }
        }

        string IInfo.Description
        {
            get { return Name; }
        }

        string IInfo.Lookup
        {
            get { return ProjectType; }
        }

        /// <summary>
        /// This record has no status field, so Status is always an empty string.
        /// </summary>
        string IInfo.Status
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion
        /// <summary>
        /// RunLocal makes DataPortal.Create run this empty method in-process with no server call;
        /// the factories rely on that to get a blank object they then fill.
        /// </summary>
        [RunLocal]
        [Create]
        void Create() {}

        #region Static Methods

        /// <summary>
        /// Gives a placeholder holding only the project code, with every other property at its
        /// default; PRJInfoList returns this when asked for an unknown code with EmptyInfo set.
        /// </summary>
        internal static PRJInfo EmptyPRJInfo(string pProjectCode = "")
        {
            PRJInfo obj = DataPortal.Create<PRJInfo>();
            obj.LoadProperty(ProjectCodeProperty, pProjectCode);
            return obj;
        }
        /// <summary>
        /// Builds one record from the current row of an open reader; the caller controls the Read
        /// loop.
        /// </summary>
        internal static PRJInfo GetPRJInfo(SafeDataReader dr)
        {
            PRJInfo obj = DataPortal.Create<PRJInfo>();
            obj.FetchObject(dr);
            return obj;
        }
        /// <summary>
        /// Fills the object from dictionary keys matched to property names; the true argument
        /// suppresses mapping exceptions, so keys that cannot be mapped are skipped.
        /// </summary>
        internal static PRJInfo GetPRJInfo(Dictionary<string, object> pDic)
        {
            PRJInfo obj = DataPortal.Create<PRJInfo>();
            DataMapper.Map(pDic, obj, true);
            return obj;
        }
        
        #endregion  // Static Methods
        #region Data fetching 
        
        /// <summary>
        /// SafeDataReader returns an empty string for null text columns and zero for null numbers,
        /// so TrimEnd does not meet a null and a missing number loads as zero.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
			// Text columns are trimmed at the end only, which strips trailing padding from
			// fixed-width columns but keeps leading spaces.
			LoadProperty( ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
            LoadProperty( NameProperty, dr.GetString("NAME").TrimEnd());
            LoadProperty( Address1Property, dr.GetString("ADDRESS1").TrimEnd());
            LoadProperty( Address2Property, dr.GetString("ADDRESS2").TrimEnd());
            LoadProperty( DistrictProperty, dr.GetString("DISTRICT").TrimEnd());
            LoadProperty( CityProperty, dr.GetString("CITY").TrimEnd());
            LoadProperty( GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
            LoadProperty( ParentProjectProperty, dr.GetString("PARENT_PROJECT").TrimEnd());
            LoadProperty( ProjectTypeProperty, dr.GetString("PROJECT_TYPE").TrimEnd());
            LoadProperty( PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
            LoadProperty( NcRe1Property, dr.GetString("NC_RE1").TrimEnd());
            LoadProperty( NcRe2Property, dr.GetString("NC_RE2").TrimEnd());
            LoadProperty( NcRe3Property, dr.GetString("NC_RE3").TrimEnd());
            LoadProperty( NcRe4Property, dr.GetString("NC_RE4").TrimEnd());
            // DataAccessGroup reads the NC_RE1 column, the same column as NcRe1, so the two
            // properties always load the same value.
            LoadProperty( DataAccessGroupProperty, dr.GetString("NC_RE1").TrimEnd());
            // ProjectionStartDate is loaded from the EXT_DATE1 column; each date column is read as
            // an int and converted into a SmartDate.
            LoadPropertyConvert<SmartDate, int>( ProjectionStartDateProperty, dr.GetInt32("EXT_DATE1"));
            LoadPropertyConvert<SmartDate, int>( ExtDate2Property, dr.GetInt32("EXT_DATE2"));
            LoadPropertyConvert<SmartDate, int>( ExtDate3Property, dr.GetInt32("EXT_DATE3"));
            LoadPropertyConvert<SmartDate, int>( ExtDate4Property, dr.GetInt32("EXT_DATE4"));
            LoadPropertyConvert<SmartDate, int>( ExtDate5Property, dr.GetInt32("EXT_DATE5"));
            // Amount columns are read as decimal and converted into SmartFloat.
            LoadPropertyConvert<SmartFloat, decimal>( Value1Property, dr.GetDecimal("VALUE_1"));
            LoadPropertyConvert<SmartFloat, decimal>( Value2Property, dr.GetDecimal("VALUE_2"));
            LoadPropertyConvert<SmartFloat, decimal>( Value3Property, dr.GetDecimal("VALUE_3"));
            LoadPropertyConvert<SmartFloat, decimal>( Value4Property, dr.GetDecimal("VALUE_4"));
            LoadPropertyConvert<SmartFloat, decimal>( Value5Property, dr.GetDecimal("VALUE_5"));
            LoadProperty( UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            LoadPropertyConvert<SmartDate, int>( UpdatedProperty, dr.GetInt32("UPDATED"));
        }
        #endregion
    }
}
