/*
 * Read-only snapshot of one media-link row with the same columns as MEDIA, built either from a
 * data-reader row or from a dictionary of values. Each static builder first makes an empty
 * instance through the local Create handler and then fills it. The type also supplies lookup text
 * for IInfo and a document-link reference for IDocLink.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Csla;
using Csla.Data;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.BO.Serializer;

namespace JALRATO.BO.CRM
{
    [Serializable]
    public class MEDIAInfo : ReadOnlyBase<MEDIAInfo>, IInfo, IDocLink
	{
		#region Business Properties and Methods

        /// <summary>
        /// Stored as an int and exposed as its string form, so a line number of 7 reads back as
        /// "7".
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        [DataObjectField(true, true)]
        public string LineNo
		{
			get { return ReadProperty<int>(LineNoProperty).ToString(); }
			private set { LoadProperty<int>(LineNoProperty, value.ToInteger()); }
		}

        public static readonly PropertyInfo<string> ParentIdProperty = RegisterProperty<string>(c => c.ParentId);
        public string ParentId
        {
            get { return ReadProperty<string>(ParentIdProperty); }
            private set { LoadProperty<string>(ParentIdProperty, value); }
        }

        public static readonly PropertyInfo<string> MediaNameProperty = RegisterProperty<string>(c => c.MediaName);
        public string MediaName
        {
            get { return ReadProperty<string>(MediaNameProperty); }
            private set { LoadProperty<string>(MediaNameProperty, value); }
        }

        public static readonly PropertyInfo<string> MediaTypeProperty = RegisterProperty<string>(c => c.MediaType);
        public string MediaType
        {
            get { return ReadProperty<string>(MediaTypeProperty); }
            private set { LoadProperty<string>(MediaTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        public string Descriptn
        {
            get { return ReadProperty<string>(DescriptnProperty); }
            private set { LoadProperty<string>(DescriptnProperty, value); }
        }

        public static readonly PropertyInfo<string> UrlProperty = RegisterProperty<string>(c => c.Url);
        public string Url
        {
            get { return ReadProperty<string>(UrlProperty); }
            private set { LoadProperty<string>(UrlProperty, value); }
        }

        /// <summary>
        /// Loaded from an integer column with an empty SmartDate as default, and shown through
        /// DateViewFormat.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated
        {
            get { return GetProperty<SmartDate>(UpdatedProperty).DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return ReadProperty<string>(UpdatedByProperty); }
            private set { LoadProperty<string>(UpdatedByProperty, value); }
        }

        #region SmartInfoCache

        public override string ToString()
		{
			return LineNo.TrimEnd();
		}

        string IInfo.Code
        {
            get { return LineNo; }
        }

        string IInfo.Description
        {
            get { return Descriptn; }
        }

        /// <summary>
        /// Type and name joined by a dot, the same as in MEDIA.
        /// </summary>
        string IInfo.Lookup
        {
            get { return MediaType + "." + MediaName; }
        }

        /// <summary>
        /// This type reports the Url as its status, whereas MEDIA returns an empty string.
        /// </summary>
        string IInfo.Status
        {
            get { return Url; }
        }

        string IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), LineNo);
        }

        string IDocLink.GetDocType()
        {
            // base.GetType() still returns the runtime type. Its name is passed through
            // ToEditableClassName and then Leaf.
            return (base.GetType().ToEditableClassName()).Leaf();
        }

        #endregion

        #endregion

        #region Data Access

        /// <summary>
        /// Empty RunLocal create handler. It lets DataPortal.Create build a blank instance locally,
        /// without any data access.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        /// <summary>
        /// The line number defaults to an empty string and goes through the ToInteger conversion in
        /// the LineNo setter.
        /// </summary>
        internal static MEDIAInfo EmptyMEDIAInfo(string pLineNo = "")
        {
            var obj = DataPortal.Create<MEDIAInfo>();
            obj.LineNo = pLineNo;
            return obj;
        }

        /// <summary>
        /// Fills the instance from the reader's current row.
        /// </summary>
        internal static MEDIAInfo GetMEDIAInfo(SafeDataReader dr)
        {
            var obj = DataPortal.Create<MEDIAInfo>();
            obj.FetchObject(dr);
            return obj;
        }

        /// <summary>
        /// Fills the instance from the dictionary through JsonSerialization.PopulateObjectData
        /// instead of from a reader.
        /// </summary>
        internal static MEDIAInfo GetMEDIAInfo(Dictionary<string, object> pDic)
        {
            var obj = DataPortal.Create<MEDIAInfo>();
            JsonSerialization.PopulateObjectData(obj, pDic);
            return obj;
        }

        /// <summary>
        /// Uses the same column names and trimming as MEDIA.FetchObject, so the two must change
        /// together.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            LoadProperty(ParentIdProperty, dr.GetString("PARENT_ID").TrimEnd());
            LoadProperty(MediaNameProperty, dr.GetString("MEDIA_NAME").TrimEnd());
            LoadProperty(MediaTypeProperty, dr.GetString("MEDIA_TYPE").TrimEnd());
            LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
            LoadProperty(UrlProperty, dr.GetString("URL").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }


        #endregion
    }
}
