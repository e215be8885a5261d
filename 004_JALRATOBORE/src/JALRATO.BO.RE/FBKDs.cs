/*
 * Editable child collection of FBKD lines held under an FBK parent. New lines take the next free
 * line number. Loading reads one child per reader row. Update first deletes removed children, then
 * inserts or updates the rest, copying the parent's DTB, LineNo and ProjectCode onto each child.
 */
using JALRATO.API;
using static JALRATO.Helper.Extension.Reflect;
using System;
using System.Data;
using System.Linq;
using Csla;
using Csla.Data;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using JALRATO.QD;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.CORE;
using JALRATO.CORE.Services;
using JALRATO.Database;

namespace JALRATO.BO.RE
{
    [Serializable]
    public class FBKDs : BusinessListBase<FBKDs, FBKD>
    {

        #region  Factory Methods 

        [RunLocal]
        [Create]
        private void Create()
        {
        }

        #endregion

        #region 覆盖基类方法

        protected override FBKD AddNewCore()
        {
            // Under an FBK parent, the new child is tied to the parent's LineNo, numbered, and has
            // its rules checked before it is returned; otherwise base behaviour applies.
            if (Parent is FBK parent)
            {
                var nChild = FBKD.NewChildFBKD(parent.LineNo);
                AddNewLine(nChild);
                nChild.CheckRules();
                return nChild;
            }
            return base.AddNewCore();
        }

        internal void AddNewLine(FBKD pline)
        {
            if (pline==null)
                return;
            // The number is one above the highest numeric LineNo: lines "1" and "3" give "4", and
            // an empty list gives "1".
            int newLineNo = 1;
            if (this.Count > 0)
            {
                var lineList = this.Select(line => line.LineNo.ToInteger()).ToList();
                newLineNo = lineList.Max() + 1;
            }
            pline.LineNo = newLineNo.ToString();
            this.Add(pline);
        }
        #endregion

        #region  DataAccess - Data Portal 

        internal static FBKDs NewChildFBKDs()
        {
            return DataPortal.CreateChild<FBKDs>();
        }

        internal static FBKDs GetFBKDs(SafeDataReader dr)
        {
            FBKDs obj = DataPortal.CreateChild<FBKDs>();
            obj.Fetch(dr);
            return obj;
        }

        private void Fetch(SafeDataReader dr)
        {
            // Change events stay off while the rows are added one by one.
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                FBKD child = FBKD.GetChildFBKD(dr);
                this.Add(child);
            }
            RaiseListChangedEvents = true;
        }

        internal void Update(IDbConnection cn, FBK parent)
        {

            RaiseListChangedEvents = false;
            // update (thus deleting) any deleted child objects
            foreach (var deleted in DeletedList)
            {
                // Deleted children take the parent's DTB so that the delete runs against the
                // parent's entity database.
                deleted.DTB = parent.DTB;
                deleted.DeleteSelf(cn);
            }

            // clear the list of deleted objects because they are truly gone now
            DeletedList.Clear();

            foreach (var item in this)
            {
                item.DTB = parent.DTB;
                // FbkId takes the parent's LineNo, which links each saved child to its parent
                // record.
                item.FbkId = parent.LineNo;
                item.ProjectCode = parent.ProjectCode;
                // IsNew decides between insert and update, so children loaded from the database
                // are updated, not inserted again.
                if (item.IsNew)
                {
                    item.Insert(cn);
                }
                else
                {
                    item.Update(cn);
                }
            }
            RaiseListChangedEvents = true;
        }
        #endregion
    }

}
