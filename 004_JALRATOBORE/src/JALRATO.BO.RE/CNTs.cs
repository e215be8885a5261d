/*
 * Holds the editable contact children of a contract and handles their numbering and saving. A
 * factory links the list to its parent contract, and that parent supplies the contract id used to
 * title and number new contacts. A contact whose id is still the "???" placeholder gets the
 * contract id plus a two-digit sequence number. Update deletes removed contacts first, then saves
 * the rest, stamping each one with the parent's DTB and contract id.
 */
using System;
using System.Data;
using System.Linq;
using Csla;
using Csla.Data;
using Csla.Rules;
using JALRATO.BO.LA;
using JALRATO.BO.Rules;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using System.ComponentModel.DataAnnotations;
using JALRATO.SmartData.DataAnnotations;
using JALRATO.API;

namespace JALRATO.BO.RE
{
    [Serializable]
    public class CNTs : BusinessListBase<CNTs, CNT>
    {
        #region Factory Methods

        [RunLocal]
        [Create]
        private void Create()
        { }

        /// <summary>
        /// Set only by the two factories. Without a parent, AddNewCore falls back to the base
        /// behavior, and AddNewLine cannot build an id.
        /// </summary>
        internal CTR _parent = null;
        protected override CNT AddNewCore()
        {
            if (_parent != null)
            {
                // The preset numbering returns "???" when it has no ContactId entry, and
                // AddNewLine then assigns the id.
                var child = CNT.NewChildCNT((string)NumberingRules.GetPresetNumbering(typeof(CNT).ToString()).GetValueByKey("ContactId", "???"));
                child.Title = _parent.ContractId;
                AddNewLine(child);

                child.CheckRules();
                return child;
            }
            else
            {
                return base.AddNewCore();
            }
        }
        internal void AddNewLine(CNT pline)
        {
            if (pline == null) return;
            if (pline.ContactId == "???")
            {
                int l = 1;
                if (this.Count > 0)
                {
                    // Takes the trailing digits of the highest existing ContactId and adds one.
                    // For example, a maximum of "C1-03" gives 4 and the new id "C1-04"; an empty
                    // list starts at 1.
                    l = this.Select(line => line.ContactId).ToList().Max().GetTextByRegExp("[0-9]+$", true).ToInteger() + 1;
                }
                string attachedID = String.Format("{0}-{1:00}", _parent.ContractId.PadRight(12).Trim(), l); //12 is max field length of contact.Title
                NumberingRule.SetFieldValue(pline, "_contactId", attachedID);
            }
            Add(pline);
        }
        internal static CNTs NewChildCNTs(CTR pParent)
        {
            var child = Csla.DataPortal.Create<CNTs>();
            child._parent = pParent;
            child.MarkAsChild();
            return child;
        }

        internal static CNTs GetCNTs(SafeDataReader dr, CTR pParent)
        {
            var CNTs = Csla.DataPortal.Create<CNTs>();
            CNTs._parent = pParent;
            CNTs.FetchObject(dr);
            CNTs.MarkAsChild();
            return CNTs;
        }

        private void FetchObject(SafeDataReader dr)
        {
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                var child = CNT.GetChildCNT(dr);
                this.Add(child);
            }
            RaiseListChangedEvents = true;
        }

        /// <summary>
        /// Deletions run before saves, and DeletedList is cleared so they are not repeated. Every
        /// remaining child is saved through InsertUpdate, whether it is new or existing.
        /// </summary>
        internal void Update(IDbConnection cn, CTR parent)
        {
            RaiseListChangedEvents = false;
            foreach (CNT Child in DeletedList)
            {
                Child.SetChildrenDTB(parent.DTB);
                Child.DeleteSelf(cn);
            }
            DeletedList.Clear();

            foreach (CNT Child in this)
            {
                Child.SetChildrenDTB(parent.DTB);
                Child.Title = parent.ContractId;
                if (Child.IsNew)
                {
                    Child.InsertUpdate(cn);
                }
                else
                {
                    Child.InsertUpdate(cn);
                }
            }
            RaiseListChangedEvents = true;
        }
        #endregion
    }
}
