/*
 * Holds a read-only view of one property-type entry from the PRO_TYPE lookup. It is copied from a
 * LOOKUPInfo, with Descriptn, Descriptn1 and LookupAlt mapped to Description, ExtDescription and
 * HandOverProfile, or created as a placeholder for a missing code. PropTypeInfoList builds and
 * caches these items, and the IInfo and IDocLink members expose them to generic code by code and
 * document type.
 */
using System;
using JALRATO.API;
using JALRATO.CORE;
using JALRATO.CORE.Services;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.QD;


using Csla;

namespace JALRATO.BO.RE
{
	/// <summary>
    /// PropTypeInfo (read only object).<br/>
    /// This is a generated <see cref="PropTypeInfo"/> business object.
    /// </summary>
	[Serializable]
	public class PropTypeInfo : ReadOnlyBase<PropTypeInfo>, IInfo, IDocLink
	{
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
        public static readonly PropertyInfo<string> HandOverProfileProperty = RegisterProperty<string>(c => c.HandOverProfile);

		/// <summary>
        /// Gets the Code.
        /// </summary>
        /// <value>The Code.</value>
        public string Code
        {
            // Code is read with ReadProperty, which skips the authorization check that the other
            // getters make through GetProperty.
            get { return ReadProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }

        /// <summary>
        /// Gets the Description.
        /// </summary>
        /// <value>The Description.</value>
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            private set { LoadProperty(DescriptionProperty, value); }
        }

        /// <summary>
        /// Gets the Extended Description.
        /// </summary>
        /// <value>The Extended Description.</value>
        public string ExtDescription
        {
            get { return GetProperty(ExtDescriptionProperty); }
            private set { LoadProperty(ExtDescriptionProperty, value); }
        }

        /// <summary>
        /// Gets the HandOverProfile.
        /// </summary>
        /// <value>The HandOverProfile.</value>
        public string HandOverProfile
        {
            get { return GetProperty(HandOverProfileProperty); }
            private set { LoadProperty(HandOverProfileProperty, value); }
        }

        /// <summary>
        /// The generic lookup value is the HandOverProfile.
        /// </summary>
        string IInfo.Lookup => HandOverProfile;

        /// <summary>
        /// Status is always empty.
        /// </summary>
        string IInfo.Status => string.Empty;

        protected override object GetIdValue()
		{
			return Code; 
		}

        /// <summary>
        /// Instance shortcut that clears the whole PropTypeInfoList cache, not just this item.
        /// </summary>
        public void InvalidateCache()
        {
            PropTypeInfoList.InvalidateCache();
        }

        /// <summary>
        /// Built through DataPortal.Create, so the empty Create hook runs locally before the fields
        /// are loaded.
        /// </summary>
        internal static PropTypeInfo GetPropTypeInfo(LOOKUPInfo info)
        {
            PropTypeInfo propInfo = DataPortal.Create<PropTypeInfo>();
            propInfo.Code = info.Code;
			propInfo.Description = info.Descriptn;
            propInfo.ExtDescription = info.Descriptn1;
            propInfo.HandOverProfile = info.LookupAlt;            
            return propInfo;
        }


        /// <summary>
        /// Placeholder for a code missing from the list: ExtDescription and HandOverProfile stay
        /// unset, and Description defaults to the literal "Description".
        /// </summary>
        internal static PropTypeInfo EmptyPropTypeInfo(string pPropType = "", string pDescription = "Description")
        {
            PropTypeInfo info = DataPortal.Create<PropTypeInfo>();
            info.Code = pPropType;
            info.Description = pDescription;
            return info;
        }

        #region Server-Side Data Portal Methods

        /// <summary>
        /// Creates an empty PropTypeInfo.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        #endregion        

        /// <summary>
        /// The reference is the document type, then "#", then the code; for code "VIL" it reads
        /// "&lt;doc type&gt;#VIL".
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return $"{((IDocLink)this).GetDocType()}#{Code}";
        }

        string IDocLink.GetDocType()
        {
            return GetType().ToClassSchemaName().Leaf();
        }


    }
}
