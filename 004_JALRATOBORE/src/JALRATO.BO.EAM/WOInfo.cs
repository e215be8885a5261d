/*
 * Adds the interface side of the read-only object. IInfo maps Code, Description, Lookup and Status
 * to WoNum, Descriptn, WorkType and Status, ToString returns WoNum without trailing spaces, and
 * IDocLink builds a reference from the doc type and WoNum.
 */
using System;
using System.Linq.Expressions;
using Csla;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Sql;
using JALRATO.Interfaces;
using Csla.Serialization;
using JALRATO.SmartData;
using JALRATO.CORE;

#pragma warning disable 1591

namespace JALRATO.BO.EAM
{
    public partial class WOInfo
    {
        #region " Service call "


        #endregion

        #region " IInfo Implementation "
        string IInfo.Code
        {
            get { return WoNum; }
        }
        string IInfo.Description
        {
            get { return Descriptn; }
        }
        string IInfo.Lookup
        {
            get { return WorkType; }
        }
        string IInfo.Status
        {
            get { return Status; }
        }
        #endregion

        #region " ToString "
        public override string ToString()
        {
            return this.WoNum.TrimEnd();
        }
        #endregion

        #region " DocLink "
        string IDocLink.GetDocLinkRef()
        {
            // If GetDocType returns "T" and WoNum is "A1", the result is "T#A1"; WoNum is not
            // trimmed here, unlike in ToString.
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), this.WoNum);
        }

        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }
        #endregion

        #region " Factory Methods "
        #endregion
    }
}
