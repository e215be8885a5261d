/*
 * Holds the line items of a parent HOCHK record as a CSLA child list. A new line gets preset
 * values and HeaderNo from the parent, plus the next LineNo. Fetched lines are read row by row
 * from a data reader. Update deletes removed items, then copies the parent's key fields onto each
 * remaining item and inserts or updates it.
 */
using System;
using System.Linq;
using System.Data;
using Csla;
using Csla.Data;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Helper.Para;

namespace JALRATO.BO.RE
{
    [Serializable()]
    public class HOCHIs : BusinessListBase<HOCHIs, HOCHI>
    {
        #region overrides
        internal HOCHK _parent = null;
        /// <summary>
        /// A numbered, preset child is built only when the list knows its parent; otherwise CSLA's
        /// default creation is used.
        /// </summary>
        protected override HOCHI AddNewCore()
        {
            if (_parent != null)
            {
                var item = HOCHI.NewChildHOCHI(_parent.ToString());
                AddNewLine(item);
                item.CheckRules();
                return item;
            }
            else
                return base.AddNewCore();
        }

        internal void AddNewLine(HOCHI _line)
        {
            if (_line == null) return;

            int nLineNo = 1;
            // Example: existing LineNo values "1" and "3" give 4, and an empty list starts at 1,
            // so gaps are never refilled.
            if (this.Count > 0)
                nLineNo = (from line in this
                           select line.LineNo.ToInteger()).ToList().Max() + 1;


            if (_parent != null)
            {
                BOFactory.ApplyPreset(_line, _parent.Obj2Dictionary(false));
                _line.HeaderNo = _parent.LineNo;
            }
            _line.LineNo = nLineNo.ToString();
            Add(_line);
        }
        #endregion

        #region Construction
        internal static HOCHIs NewHOCHIs(HOCHK pParent)
        {
            HOCHIs child = DataPortal.Create<HOCHIs>();
            child._parent = pParent;
            child.MarkAsChild();
            return child;
        }

        internal static HOCHIs GetHOCHIs(SafeDataReader dr, HOCHK pParent)
        {
            HOCHIs child = DataPortal.Create<HOCHIs>();
            child._parent = pParent;
            child.FetchObject(dr);
            child.MarkAsChild();
            return child;
        }

        private void FetchObject(SafeDataReader dr)
        {
            // Change notifications are off during the load so listeners don't react to every row.
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                var item = HOCHI.GetChildHOCHI(dr);
                Add(item);
            }
            RaiseListChangedEvents = true;
        }
        #endregion

        #region Update

        internal void Update(IDbConnection cn, HOCHK parent)
        {
            RaiseListChangedEvents = false;
            // Deletions run before inserts and updates, and each deleted item needs the parent's
            // DTB set first.
            foreach (var item in DeletedList)
            {
                item.DTB = parent.DTB;
                item.DeleteSelf(cn);
            }
            DeletedList.Clear();
            foreach (HOCHI x in this)
            {
                // Parent fields are copied again on every save, so header edits also reach lines
                // that already exist.
                x.DTB = parent.DTB;
                x.HeaderNo = parent.LineNo;
                x.TransType = parent.TransType;
                x.CheckListNo = parent.CheckListNo;
                x.PropertyCode = parent.PropertyCode;
                x.ContractNo = parent.ContractNo;

                if (x.IsNew)
                {
                    x.Insert(cn);
                }
                else
                    x.Update(cn);
           }

           RaiseListChangedEvents = true;
        }
        #endregion
    }
}
