/*
 * Read-only view of one HOStatus entry for lists and lookups. Its values are set only by the
 * internal factories: one fills a DataPortal-created instance from a LOOKUPInfo, and the other
 * builds a placeholder for a code that has no entry. HOStatusInfoList uses both factories, and the
 * IInfo and IDocLink members expose the same data to generic consumers.
 */
using System;
using System.IO;
using Csla;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using System.ComponentModel;
using JALRATO.CORE.Interfaces;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// HOStatus (read only object).<br/>
    /// This is a generated <see cref="HOStatusInfo"/> business object.
    /// </summary>
    [Serializable]
    public class HOStatusInfo : ReadOnlyBase<HOStatusInfo>, IInfo, IDocLink
    {

        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        /// <summary>
        /// Gets the HOStatus Code.
        /// </summary>
        public string Code
        {
            // Code uses ReadProperty, which skips the per-property read authorization check that
            // GetProperty runs for the other properties.
            get {  return ReadProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        /// <summary>
        /// Gets the Description.
        /// </summary>
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            private set { LoadProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
        /// <summary>
        /// Gets the  in other language.
        /// </summary>
        public string ExtDescription
        {
            get { return GetProperty(ExtDescriptionProperty); }
            private set { LoadProperty(ExtDescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> SortingProperty = RegisterProperty<string>(c => c.Sorting);
        /// <summary>
        /// Gets the For sorting in output report.
        /// </summary>
        [CellInfo("JALRATO.BO.CRM.HOStatus")]
        public string Sorting
        {
            get { return GetProperty(SortingProperty); }
            private set { LoadProperty(SortingProperty, value); }
        }

        /// <summary>
        /// Generic lookup consumers get Sorting as the lookup value, while Status is an empty
        /// string for every item.
        /// </summary>
        string IInfo.Lookup
        {
            get { return this.Sorting; }
        }

        string IInfo.Status
        {
            get { return ""; }
        }


        #region Obj Identifier Implementation
        protected override object GetIdValue()
        {
            return Code;
        }
        #endregion


        public void InvalidateCache()
        {
            HOStatusInfoList.InvalidateCache();
        }

        /// <summary>
        /// The empty body lets DataPortal.Create return a blank instance built locally, which the
        /// factories below then fill.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        #region "Factory"
        /// <summary>
        /// Uses the same mapping as HOStatus: Descriptn to Description, Descriptn1 to
        /// ExtDescription and LookupAlt to Sorting.
        /// </summary>
        internal static HOStatusInfo GetHOStatusInfo(LOOKUPInfo info)
        {
            HOStatusInfo HOStatusInfo = DataPortal.Create<HOStatusInfo>();
            HOStatusInfo.Code = info.Code;
            HOStatusInfo.Description = info.Descriptn;
            HOStatusInfo.ExtDescription = info.Descriptn1;
            HOStatusInfo.Sorting = info.LookupAlt;
            return HOStatusInfo;
        }

        /// <summary>
        /// Placeholder for a code with no lookup entry. It keeps the requested code, takes the
        /// given description ("Description" by default), and leaves ExtDescription and Sorting
        /// unset.
        /// </summary>
        internal static HOStatusInfo EmptyHOStatusInfo(string pHOStatus = "", string pDescription = "Description")
        {
            HOStatusInfo HOStatusInfo = DataPortal.Create<HOStatusInfo>();
            HOStatusInfo.Code = pHOStatus;
            HOStatusInfo.Description = pDescription;

            return HOStatusInfo;
        }
        #endregion
        #region "Document Link"

        string IDocLink.GetDocType()
        {
            return this.GetType().ToClassSchemaName().Leaf();
        }

        string IDocLink.GetDocLinkRef()
        {
            // Joins doc type and code with '#', so doc type "X" and code "01" give "X#01".
            return String.Format("{0}#{1}", ((IDocLink)this).GetDocType(), this.Code);
        }


        #endregion
    }
}
