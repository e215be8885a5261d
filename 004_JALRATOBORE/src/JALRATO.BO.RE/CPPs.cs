/*
 * Keeps a CSLA child list of CPP lines under a CTR parent: factory methods create or load the
 * list, new lines are numbered and filled from the parent, and Update saves changes. Each new line
 * gets a two-digit payment number one above the highest existing one, plus the parent's contract
 * id and currency. Update deletes removed lines first, then inserts or updates the rest with the
 * parent's contract id and DTB.
 */
using System;
using System.Linq;
using System.Data;
using Csla;
using Csla.Data;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.RE
{
    [Serializable]
    public class CPPs : BusinessListBase<CPPs, CPP>
    {
        [RunLocal]
        [Create]
        private void Create()
        { }

        protected override CPP AddNewCore()
        {
            // When the parent is not a CTR, the base class creates the item instead.
            if (Parent is CTR)
            {
                CPP _line = CPP.NewChildCPP((CTR)Parent);
                AddNewLine(_line);
                _line.CheckRules();

                return _line;
            }
            else
                return base.AddNewCore();
        }

        internal void AddNewLine(CPP _line)
        {
            if (_line == null) return;
            int line = 1;
            // The next number comes from the highest existing payment number, not the count: with
            // lines "01" and "03" the next is 4, formatted as "04".
            if (this.Count > 0) line = (this.Select(line1 => line1.PaymentNo.ToInteger()).ToList()).Max() + 1;
            _line.PaymentNo = String.Format("{0:00}", line);
            if (Parent is CTR)
            {
                CTR _parent = (CTR)Parent;
                _line.ContractId = _parent.ContractId;
                _line.Currency = _parent.ConvCode;
            }
            this.Add(_line);
        }

        #region Factory Methods

        internal static CPPs NewChildCPPs(CTR parent)
        {
            CPPs child = DataPortal.CreateChild<CPPs>();
            child.MarkAsChild();
            return child;
        }

        internal static CPPs GetChildCPPs(SafeDataReader dr, CTR parent)
        {
            CPPs child = DataPortal.CreateChild<CPPs>();
            child.FetchObject(dr);
            child.MarkAsChild();
            return child;
        }

        private void FetchObject(SafeDataReader dr)
        {
            // Turned off while loading so the Add calls raise no list-change events, then turned
            // back on.
            RaiseListChangedEvents = false;
            bool creator = true;
            while (dr.Read())
            {
                CPP child = CPP.GetChildCPP(dr, creator);
                Add(child);
            }
            RaiseListChangedEvents = true;
        }

        internal void Update(IDbConnection cn, CTR parent)
        {
            RaiseListChangedEvents = false;
            foreach (CPP cpp in DeletedList)
            {
                cpp.ContractId = parent.ContractId;
                cpp.DeleteSelf(cn);
            }
            // Cleared after deleting so the same lines are not deleted again on a later save.
            DeletedList.Clear();
            foreach (CPP cpp in this)
            {
                cpp.DTB = parent.DTB;
                cpp.ContractId = parent.ContractId;
                if (cpp.IsNew)
                {
                    cpp.Insert(cn);
                }
                else
                {
                    cpp.Update(cn);
                }
            }
            RaiseListChangedEvents = true;
        }
        #endregion
    }
}
