/*
 * Holds one read-only news entry as a CSLA object whose values are loaded once and afterwards only
 * read. Entries come from three internal factories: an empty entry carrying just a line number, a
 * database row read through FetchObject, or one dictionary from an API response. Each factory
 * first goes through DataPortal.Create, which runs the empty local Create. Dates and the post time
 * are stored as SmartDate and SmartTime but exposed as strings, and the line number is stored as
 * an integer but exposed as a string. Through IInfo the entry reports its line number as code,
 * "Title. ShortDesc" as description, category as lookup and post date as status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Csla;
using Csla.Data;
using JALRATO.API;
using JALRATO.BO.Serializer;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Services;
using JALRATO.SmartData;
using StaticExtensions;
using Csla.Core;

namespace JALRATO.BO.CRM
{
/// <summary>
/// Serializable so the data portal can move entries as whole objects; all setters are private, so
/// outside code cannot change values and they are filled only by the factories and FetchObject
/// below.
/// </summary>
[Serializable]
public class NEWSInfo : ReadOnlyBase<NEWSInfo>, Interfaces.IDocLink, Interfaces.IInfo
{
        /// <summary>
        /// The backing value is an Int32 while LineNo is a string: reading a stored 42 gives "42",
        /// and writing passes the text through ToInteger before storing.
        /// </summary>
        public static readonly PropertyInfo<Int32> LineNoProperty = RegisterProperty<Int32>(c => c.LineNo);

        /// <summary>
        /// Marks LineNo as primary key and identity for components that read
        /// DataObjectFieldAttribute.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, true)]
        public string LineNo
        {
            get { return ReadProperty<Int32>(LineNoProperty).ToString(); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }
        public static readonly PropertyInfo<string> CategoryProperty = RegisterProperty<string>(c => c.Category);

        public string Category
        {
            get { return ReadProperty(CategoryProperty); }
            private set { LoadProperty(CategoryProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> PostDateProperty = RegisterProperty<SmartDate>(c => c.PostDate);

        /// <summary>
        /// The getter uses GetProperty, which goes through CSLA's read authorization, unlike the
        /// ReadProperty getters of the plain string fields; the SmartDate is then formatted with
        /// DateViewFormat.
        /// </summary>
        public string PostDate
        {
            get { return GetProperty(PostDateProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(PostDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartTime> PostTimeProperty = RegisterProperty<SmartTime>(c => c.PostTime);

        /// <summary>
        /// PostTime converts between SmartTime and string in both directions through the Convert
        /// variants, with no authorization check on read.
        /// </summary>
        public string PostTime
        {
            get { return ReadPropertyConvert<SmartTime, string>(PostTimeProperty); }
            private set { LoadPropertyConvert<SmartTime, string>(PostTimeProperty, value); }
        }
        public static readonly PropertyInfo<string> PostedByProperty = RegisterProperty<string>(c => c.PostedBy);

        public string PostedBy
        {
            get { return ReadProperty(PostedByProperty); }
            private set { LoadProperty(PostedByProperty, value); }
        }
        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);

        public string Title
        {
            get { return ReadProperty(TitleProperty); }
            private set { LoadProperty(TitleProperty, value); }
        }
        public static readonly PropertyInfo<string> ShortDescProperty = RegisterProperty<string>(c => c.ShortDesc);

        public string ShortDesc
        {
            get { return ReadProperty(ShortDescProperty); }
            private set { LoadProperty(ShortDescProperty, value); }
        }
        /// <summary>
        /// Body is the only text column that FetchObject passes through Decompress instead of
        /// TrimEnd.
        /// </summary>
        public static readonly PropertyInfo<string> BodyProperty = RegisterProperty<string>(c => c.Body);

        public string Body
        {
            get { return ReadProperty(BodyProperty); }
            private set { LoadProperty(BodyProperty, value); }
        }
        public static readonly PropertyInfo<string> SourceLinkProperty = RegisterProperty<string>(c => c.SourceLink);

        public string SourceLink
        {
            get { return ReadProperty(SourceLinkProperty); }
            private set { LoadProperty(SourceLinkProperty, value); }
        }
        /// <summary>
        /// ExtDesc0 to ExtDesc4 each map to the EXT_DESC column with the same digit and are trimmed
        /// like the other text fields.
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
        /// <summary>
        /// ExtDate0 to ExtDate4 each map to the integer EXT_DATE column with the same digit and are
        /// shown through DateViewFormat like PostDate.
        /// </summary>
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
        /// <summary>
        /// Unlike the other dates, Updated is registered with an empty friendly name and an
        /// explicit default of new SmartDate().
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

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

        /// <summary>
        /// Returns the line number text without trailing spaces; NEWSInfoList uses this text as the
        /// key of its lookup dictionary, so changing it changes how GetNEWSInfoAsync and
        /// ContainsCodeAsync match line numbers.
        /// </summary>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        // interface member
        string JALRATO.Interfaces.IInfo.Code { get { return LineNo; } }

        // interface member
        string JALRATO.Interfaces.IInfo.Description { get { return Title + ". " + ShortDesc; } }

        // interface member
        string JALRATO.Interfaces.IInfo.Lookup { get { return Category; } }

        // interface member
        string JALRATO.Interfaces.IInfo.Status { get { return PostDate; } }

        /// <summary>
        /// Joins the doc type and line number with "#": a doc type T and line number 42 give
        /// "T#42".
        /// </summary>
        string Interfaces.IDocLink.GetDocLinkRef() { return $"{(this as Interfaces.IDocLink).GetDocType()}#{LineNo}"; }

        /// <summary>
        /// Maps the runtime type through ToEditableClassName and keeps the Leaf of that name.
        /// </summary>
        string Interfaces.IDocLink.GetDocType() { return GetType().ToEditableClassName().Leaf(); }

        #region " Info Common Factory "

        /// <summary>
        /// RunLocal keeps creation on the calling side, and the empty body leaves every property at
        /// its registered default until a factory loads values.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {

        }

        /// <summary>
        /// Used by NEWSInfoList.GetNEWSInfoAsync when a line number is not found and EmptyInfo is
        /// true; only LineNo is set, through the converting private setter.
        /// </summary>
        internal static NEWSInfo EmptyNEWSInfo(string pLineNo = "")
        {
            var info = DataPortal.Create<NEWSInfo>();

            info.LineNo = pLineNo;

            return info;
        }

        /// <summary>
        /// Reads only the reader's current row; the caller advances the reader, as
        /// NEWSInfoList.DataPortal_Fetch does once per row.
        /// </summary>
        internal static NEWSInfo GetNEWSInfo(SafeDataReader dr)
        {
            var info = DataPortal.Create<NEWSInfo>();

            info.FetchObject(dr);

            return info;
        }

        /// <summary>
        /// Builds an entry from one item of an API response, as NEWSInfoList.ReadJSON does; which
        /// properties get filled depends on how PopulateObjectData matches the dictionary keys.
        /// </summary>
        internal static NEWSInfo GetNEWSInfo(Dictionary<string, object> pDic)
        {
            var info = DataPortal.Create<NEWSInfo>();

            JsonSerialization.PopulateObjectData(info, pDic);

            return info;
        }

        /// <summary>
        /// Public parameterless constructor through which DataPortal.Create builds instances in the
        /// factories above.
        /// </summary>
        public NEWSInfo()
        {
        }

        /// <summary>
        /// LoadProperty sets values without running rules or authorization. SafeDataReader returns
        /// an empty string for a database null, so the TrimEnd calls do not meet null.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            // value properties
            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            // TrimEnd drops trailing padding, so a stored "GENERAL   " reads as "GENERAL".
            LoadProperty(CategoryProperty, dr.GetString("CATEGORY").TrimEnd());
            // Dates and times are stored as integer columns and converted into SmartDate or
            // SmartTime by LoadPropertyConvert.
            LoadPropertyConvert<SmartDate, int>(PostDateProperty, dr.GetInt32("POST_DATE"));
            LoadPropertyConvert<SmartTime, int>(PostTimeProperty, dr.GetInt32("POST_TIME"));
            LoadProperty(PostedByProperty, dr.GetString("POSTED_BY").TrimEnd());
            LoadProperty(TitleProperty, dr.GetString("TITLE").TrimEnd());
            LoadProperty(ShortDescProperty, dr.GetString("SHORT_DESC").TrimEnd());
            // Not trimmed: the raw BODY text goes through Decompress before being stored.
            LoadProperty(BodyProperty, dr.GetString("BODY").Decompress());
            LoadProperty(SourceLinkProperty, dr.GetString("SOURCE_LINK").TrimEnd());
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
            // The update date follows the same integer-to-SmartDate conversion as the other dates.
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }

        #endregion
}
}
