using Csla;
using Csla.Data;
using JALRATO.BO.Serializer;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SmartDate = JALRATO.SmartData.SmartDate;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// FBKDInfo (Read only object).
    /// </summary>
    [Serializable]
    public class FBKDInfo : ReadOnlyBase<FBKDInfo>, IDocLink, IInfo
    {
        #region Business Properties

        /// <summary>
        /// Maintains metadata about <see cref="LineNo"/> property.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        /// <summary>
        /// Gets the Line No.
        /// </summary>
        /// <value>The Line No.</value>
        [DataObjectField(true, true)]
        public string LineNo
        {
            get {
                // The key is stored as an int but exposed as text, so this getter returns
                // int.ToString() and never carries leading zeros or padding. Code that compares
                // LineNo as a string must use that form: a stored 7 reads back as "7".
                return ReadProperty(LineNoProperty).ToString();
            }
            // Text assigned here is converted to the stored int. Only the integer survives the
            // round trip, and any other formatting of the text is lost.
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="FbkId"/> property.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> FbkIdProperty = RegisterProperty<SmartInt32>(c => c.FbkId);
        /// <summary>
        /// Gets the Fbk.
        /// </summary>
        /// <value>The Fbk.</value>
        public string FbkId
        {
            // The backing value is a SmartInt32, so every read and write converts between it and
            // text.
            get { return ReadPropertyConvert<SmartInt32, string>(FbkIdProperty); }
            private set { LoadPropertyConvert<SmartInt32, string>(FbkIdProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ProjectCode"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
        /// <summary>
        /// Gets the Project Code.
        /// </summary>
        /// <value>The Project Code.</value>
        public string ProjectCode
        {
            get { return ReadProperty(ProjectCodeProperty); }
            private set { LoadProperty(ProjectCodeProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="PropertyId"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        /// <summary>
        /// Gets the Property Id.
        /// </summary>
        /// <value>The Property Id.</value>
        public string PropertyId
        {
            get { return ReadProperty(PropertyIdProperty); }
            private set { LoadProperty(PropertyIdProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="PerformanceDate"/> property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> PerformanceDateProperty = RegisterProperty<SmartDate>(c => c.PerformanceDate);
        /// <summary>
        /// Gets the Performance Date.
        /// </summary>
        /// <value>The Performance Date.</value>
        public string PerformanceDate
        {
            // Dates are stored as SmartDate but read back as display text. GetProperty goes
            // through the CSLA read authorization check, which the ReadProperty calls elsewhere in
            // this class skip.
            get { return GetProperty(PerformanceDateProperty).DateViewFormat(); }
            // The assigned string is converted into a SmartDate by LoadPropertyConvert. Text that
            // the conversion cannot handle fails here rather than being stored as is.
            private set { LoadPropertyConvert<SmartDate, string>(PerformanceDateProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Descriptn"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        /// <summary>
        /// Gets the Descriptn.
        /// </summary>
        /// <value>The Descriptn.</value>
        public string Descriptn
        {
            get { return ReadProperty(DescriptnProperty); }
            private set { LoadProperty(DescriptnProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Status"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        /// <summary>
        /// Gets the Status.
        /// </summary>
        /// <value>The Status.</value>
        public string Status
        {
            get { return ReadProperty(StatusProperty); }
            private set { LoadProperty(StatusProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NextAction"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> NextActionProperty = RegisterProperty<string>(c => c.NextAction);
        /// <summary>
        /// Gets the Next Action.
        /// </summary>
        /// <value>The Next Action.</value>
        public string NextAction
        {
            get { return ReadProperty(NextActionProperty); }
            private set { LoadProperty(NextActionProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NextActionDate"/> property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> NextActionDateProperty = RegisterProperty<SmartDate>(c => c.NextActionDate);
        /// <summary>
        /// Gets the Next Action Date.
        /// </summary>
        /// <value>The Next Action Date.</value>
        public string NextActionDate
        {
            // This follows the same pattern as PerformanceDate: a SmartDate loaded from an int
            // column, read back as display text through the authorization-checked GetProperty.
            get { return GetProperty(NextActionDateProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(NextActionDateProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Pic"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> PicProperty = RegisterProperty<string>(c => c.Pic);
        /// <summary>
        /// Gets the Pic.
        /// </summary>
        /// <value>The Pic.</value>
        public string Pic
        {
            get { return ReadProperty(PicProperty); }
            private set { LoadProperty(PicProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Notes"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        /// <summary>
        /// Gets the Notes.
        /// </summary>
        /// <value>The Notes.</value>
        public string Notes
        {
            get { return ReadProperty(NotesProperty); }
            private set { LoadProperty(NotesProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NcFd0"/> property.
        /// </summary>
        /// <value>The Nc Fd0.</value>
        public static readonly PropertyInfo<string> NcFd0Property = RegisterProperty<string>(c => c.NcFd0);
        /// <summary>
        /// This is stored and exposed as a plain string with no conversion. FetchObject fills it
        /// right-trimmed from NC_FD0.
        /// </summary>
        public string NcFd0
        {
            get { return ReadProperty(NcFd0Property); }
            private set { LoadProperty(NcFd0Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NcFd1"/> property.
        /// </summary>
        /// <value>The Nc Fd1.</value>
        public static readonly PropertyInfo<string> NcFd1Property = RegisterProperty<string>(c => c.NcFd1);
        public string NcFd1
        {
            get { return ReadProperty(NcFd1Property); }
            private set { LoadProperty(NcFd1Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NcFd2"/> property.
        /// </summary>
        /// <value>The Nc Fd2.</value>
        public static readonly PropertyInfo<string> NcFd2Property = RegisterProperty<string>(c => c.NcFd2);
        public string NcFd2
        {
            get { return ReadProperty(NcFd2Property); }
            private set { LoadProperty(NcFd2Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NcFd3"/> property.
        /// </summary>
        /// <value>The Nc Fd3.</value>
        public static readonly PropertyInfo<string> NcFd3Property = RegisterProperty<string>(c => c.NcFd3);
        public string NcFd3
        {
            get { return ReadProperty(NcFd3Property); }
            private set { LoadProperty(NcFd3Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NcFd4"/> property.
        /// </summary>
        /// <value>The Nc Fd4.</value>
        public static readonly PropertyInfo<string> NcFd4Property = RegisterProperty<string>(c => c.NcFd4);
        public string NcFd4
        {
            get { return ReadProperty(NcFd4Property); }
            private set { LoadProperty(NcFd4Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NcFd5"/> property.
        /// </summary>
        /// <value>The Nc Fd5.</value>
        public static readonly PropertyInfo<string> NcFd5Property = RegisterProperty<string>(c => c.NcFd5);
        public string NcFd5
        {
            get { return ReadProperty(NcFd5Property); }
            private set { LoadProperty(NcFd5Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NcFd6"/> property.
        /// </summary>
        /// <value>The Nc Fd6.</value>
        public static readonly PropertyInfo<string> NcFd6Property = RegisterProperty<string>(c => c.NcFd6);
        public string NcFd6
        {
            get { return ReadProperty(NcFd6Property); }
            private set { LoadProperty(NcFd6Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NcFd7"/> property.
        /// </summary>
        /// <value>The Nc Fd7.</value>
        public static readonly PropertyInfo<string> NcFd7Property = RegisterProperty<string>(c => c.NcFd7);
        public string NcFd7
        {
            get { return ReadProperty(NcFd7Property); }
            private set { LoadProperty(NcFd7Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NcFd8"/> property.
        /// </summary>
        /// <value>The Nc Fd8.</value>
        public static readonly PropertyInfo<string> NcFd8Property = RegisterProperty<string>(c => c.NcFd8);
        public string NcFd8
        {
            get { return ReadProperty(NcFd8Property); }
            private set { LoadProperty(NcFd8Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="NcFd9"/> property.
        /// </summary>
        /// <value>The Nc Fd9.</value>
        public static readonly PropertyInfo<string> NcFd9Property = RegisterProperty<string>(c => c.NcFd9);
        public string NcFd9
        {
            get { return ReadProperty(NcFd9Property); }
            private set { LoadProperty(NcFd9Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtDate0"/> property.
        /// </summary>
        /// <value>The Ext Date0.</value>
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        /// <summary>
        /// The extension dates share the SmartDate pattern: an int column on load, display text on
        /// read, and a string converted back through SmartDate on set.
        /// </summary>
        public string ExtDate0
        {
            get { return GetProperty(ExtDate0Property).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate0Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtDate1"/> property.
        /// </summary>
        /// <value>The Ext Date1.</value>
        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        public string ExtDate1
        {
            get { return GetProperty(ExtDate1Property).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate1Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtDate2"/> property.
        /// </summary>
        /// <value>The Ext Date2.</value>
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtDate3"/> property.
        /// </summary>
        /// <value>The Ext Date3.</value>
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtDate4"/> property.
        /// </summary>
        /// <value>The Ext Date4.</value>
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtDesc0"/> property.
        /// </summary>
        /// <value>The Ext Desc0.</value>
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        /// <summary>
        /// The extension descriptions are plain strings, right-trimmed on load like the other text
        /// columns.
        /// </summary>
        public string ExtDesc0
        {
            get { return ReadProperty(ExtDesc0Property); }
            private set { LoadProperty(ExtDesc0Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtDesc1"/> property.
        /// </summary>
        /// <value>The Ext Desc1.</value>
        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        public string ExtDesc1
        {
            get { return ReadProperty(ExtDesc1Property); }
            private set { LoadProperty(ExtDesc1Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtDesc2"/> property.
        /// </summary>
        /// <value>The Ext Desc2.</value>
        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        public string ExtDesc2
        {
            get { return ReadProperty(ExtDesc2Property); }
            private set { LoadProperty(ExtDesc2Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtDesc3"/> property.
        /// </summary>
        /// <value>The Ext Desc3.</value>
        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        public string ExtDesc3
        {
            get { return ReadProperty(ExtDesc3Property); }
            private set { LoadProperty(ExtDesc3Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtDesc4"/> property.
        /// </summary>
        /// <value>The Ext Desc4.</value>
        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        public string ExtDesc4
        {
            get { return ReadProperty(ExtDesc4Property); }
            private set { LoadProperty(ExtDesc4Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtValue0"/> property.
        /// </summary>
        /// <value>The Ext Value0.</value>
        public static readonly PropertyInfo<SmartFloat> ExtValue0Property = RegisterProperty<SmartFloat>(c => c.ExtValue0);
        /// <summary>
        /// The backing value is a SmartFloat while the property is a decimal, so each access
        /// converts between the two.
        /// </summary>
        public decimal ExtValue0
        {
            get { return ReadPropertyConvert<SmartFloat, decimal>(ExtValue0Property); }
            private set { LoadPropertyConvert<SmartFloat, decimal>(ExtValue0Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtValue1"/> property.
        /// </summary>
        /// <value>The Ext Value1.</value>
        public static readonly PropertyInfo<SmartFloat> ExtValue1Property = RegisterProperty<SmartFloat>(c => c.ExtValue1);
        public decimal ExtValue1
        {
            get { return ReadPropertyConvert<SmartFloat, decimal>(ExtValue1Property); }
            private set { LoadPropertyConvert<SmartFloat, decimal>(ExtValue1Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtValue2"/> property.
        /// </summary>
        /// <value>The Ext Value2.</value>
        public static readonly PropertyInfo<SmartFloat> ExtValue2Property = RegisterProperty<SmartFloat>(c => c.ExtValue2);
        public decimal ExtValue2
        {
            get { return ReadPropertyConvert<SmartFloat, decimal>(ExtValue2Property); }
            private set { LoadPropertyConvert<SmartFloat, decimal>(ExtValue2Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtValue3"/> property.
        /// </summary>
        /// <value>The Ext Value3.</value>
        public static readonly PropertyInfo<SmartFloat> ExtValue3Property = RegisterProperty<SmartFloat>(c => c.ExtValue3);
        public decimal ExtValue3
        {
            get { return ReadPropertyConvert<SmartFloat, decimal>(ExtValue3Property); }
            private set { LoadPropertyConvert<SmartFloat, decimal>(ExtValue3Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="ExtValue4"/> property.
        /// </summary>
        /// <value>The Ext Value4.</value>
        public static readonly PropertyInfo<SmartFloat> ExtValue4Property = RegisterProperty<SmartFloat>(c => c.ExtValue4);
        public decimal ExtValue4
        {
            get { return ReadPropertyConvert<SmartFloat, decimal>(ExtValue4Property); }
            private set { LoadPropertyConvert<SmartFloat, decimal>(ExtValue4Property, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="Updated"/> property.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated);
        /// <summary>
        /// Gets the Updated.
        /// </summary>
        /// <value>The Updated.</value>
        public string Updated
        {
            // The Updated stamp follows the same int-to-SmartDate path as the other dates and
            // reads back as display text.
            get { return GetProperty(UpdatedProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        /// <summary>
        /// Maintains metadata about <see cref="UpdatedBy"/> property.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        /// <summary>
        /// Gets the Updated By.
        /// </summary>
        /// <value>The Updated By.</value>
        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // ToString yields the line number text, which is what code falling back to ToString
            // shows for this object.
            return this.LineNo.TrimEnd();
        }

        /// <summary>
        /// IInfo exposes this record generically: Code maps to LineNo, Lookup to FbkId, Description
        /// to Descriptn and Status to Status.
        /// </summary>
        string IInfo.Code
        {
            get { return LineNo; }
        }

        string IInfo.Lookup
        {
            // Lookup returns the converted text of the SmartInt32 FbkId, not the raw backing
            // value.
            get { return FbkId; }
        }

        string IInfo.Description
        {
            get { return Descriptn; }
        }

        string IInfo.Status
        {
            get { return Status; }
        }

        #region IDoclink

        /// <summary>
        /// GenerateDocLinkRef
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            // The link reference joins the document type and the line number with '#'. For
            // example, a type "T" and LineNo 12 give "T#12". Changing either part changes every
            // reference built from this record.
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), LineNo);
        }

        /// <summary>
        /// GetDocLinkType
        /// </summary>
        string IDocLink.GetDocType()
        {
            // The name is derived from the runtime type, so a subclass produces its own document
            // type.
            return GetType().ToEditableClassName().Leaf();
        }
        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="FBKDInfo"/> object, based on given parameters.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        /// <returns>A reference to the created <see cref="FBKDInfo"/> object.</returns>
        internal static FBKDInfo GetFBKDInfo(SafeDataReader dr)
        {
            // DataPortal.Create runs the empty [Create] method locally because of RunLocal. The
            // object therefore starts with every property at its default before FetchObject fills
            // it.
            FBKDInfo obj = DataPortal.Create<FBKDInfo>();
            // The reader must already be positioned on a row. This loads only the current row and
            // does not advance the reader.
            obj.FetchObject(dr);
            return obj;
        }
        internal static FBKDInfo GetFBKDInfo(Dictionary<string, object> pDic)
        {
            FBKDInfo obj = DataPortal.Create<FBKDInfo>();
            // FetchObject is not called on this path, so its right-trimming and int-to-date
            // conversions do not apply. The dictionary contents are handed to JsonSerialization
            // instead.
            JsonSerialization.PopulateObjectData(obj, pDic);
            return obj;
        }


        /// <summary>
        /// Factory method. return empty <see cref="FBKDInfo"/> object, based on given parameters.
        /// </summary>
        /// <returns>A reference to the created <see cref="FBKDInfo"/> object.</returns>
        internal static FBKDInfo EmptyFBKDInfo(string pLineNo = "")
        {
            // This builds a placeholder that carries only a line number. Every other property
            // keeps the default left by the empty Create.
            FBKDInfo emptyFBKDInfo = DataPortal.Create<FBKDInfo>();
            // The text goes through the LineNo setter and is stored as an int.
            emptyFBKDInfo.LineNo = pLineNo;
            return emptyFBKDInfo;
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Create
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        /// <summary>
        /// Loads properties from the current <see cref="SafeDataReader"/> row.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        private void FetchObject(SafeDataReader dr)
        {

            // Value properties
            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            // SafeDataReader returns 0, an empty string or 0m for database nulls, so a null column
            // loads as zero or empty instead of throwing. Each named column must be present in the
            // result set, or the lookup by name fails. FbkId is read as an int and converted into
            // its SmartInt32 backing field.
            LoadPropertyConvert<SmartInt32, int>(FbkIdProperty, dr.GetInt32("FBK_ID"));
            // Every string column is right-trimmed so trailing padding never reaches the
            // properties. The empty string that a null column yields trims without error.
            LoadProperty(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
            LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
            // Date columns hold integers, and the SmartDate conversion turns them into the stored
            // date. A null column reaches that conversion as 0.
            LoadPropertyConvert<SmartDate, int>(PerformanceDateProperty, dr.GetInt32("PERFORMANCE_DATE"));
            LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
            LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
            LoadProperty(NextActionProperty, dr.GetString("NEXT_ACTION").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(NextActionDateProperty, dr.GetInt32("NEXT_ACTION_DATE"));
            LoadProperty(PicProperty, dr.GetString("PIC").TrimEnd());
            LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
            LoadProperty(NcFd0Property, dr.GetString("NC_FD0").TrimEnd());
            LoadProperty(NcFd1Property, dr.GetString("NC_FD1").TrimEnd());
            LoadProperty(NcFd2Property, dr.GetString("NC_FD2").TrimEnd());
            LoadProperty(NcFd3Property, dr.GetString("NC_FD3").TrimEnd());
            LoadProperty(NcFd4Property, dr.GetString("NC_FD4").TrimEnd());
            LoadProperty(NcFd5Property, dr.GetString("NC_FD5").TrimEnd());
            LoadProperty(NcFd6Property, dr.GetString("NC_FD6").TrimEnd());
            LoadProperty(NcFd7Property, dr.GetString("NC_FD7").TrimEnd());
            LoadProperty(NcFd8Property, dr.GetString("NC_FD8").TrimEnd());
            LoadProperty(NcFd9Property, dr.GetString("NC_FD9").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
            LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
            LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
            LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
            LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
            LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
            LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
            LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
            LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
            LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
            // Decimal columns are converted into the SmartFloat backing fields. A null column
            // arrives as 0m.
            LoadPropertyConvert<SmartFloat, decimal>(ExtValue0Property, dr.GetDecimal("EXT_VALUE0"));
            LoadPropertyConvert<SmartFloat, decimal>(ExtValue1Property, dr.GetDecimal("EXT_VALUE1"));
            LoadPropertyConvert<SmartFloat, decimal>(ExtValue2Property, dr.GetDecimal("EXT_VALUE2"));
            LoadPropertyConvert<SmartFloat, decimal>(ExtValue3Property, dr.GetDecimal("EXT_VALUE3"));
            LoadPropertyConvert<SmartFloat, decimal>(ExtValue4Property, dr.GetDecimal("EXT_VALUE4"));
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            // UpdatedBy is trimmed like every other string column. It is the last value loaded,
            // but no property here depends on load order.
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }

        #endregion
    }
}
