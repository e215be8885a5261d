/*
 * Holds the price lines of a rental contract as a CSLA child list, numbering new lines and saving
 * them over the parent's connection. Lists built by NewChildRentingPrices or GetChildRentingPrices
 * keep their RENTCTR parent, so AddNewCore can create lines bound to its ContractId. Fetch loads
 * rows from a reader, and Update deletes removed lines before inserting or updating the rest,
 * stamping each with the parent's DTB and ContractId.
 */
using System;
using System.Linq;
using Csla;

namespace JALRATO.BO.RE
{
    [Serializable]
    public class RentingPrices : BusinessListBase<RentingPrices, RentingPrice>
    {
        /// <summary>
        /// Set only by NewChildRentingPrices; without it AddNewCore uses the base behaviour.
        /// </summary>
        private RENTCTR _parent;

        [RunLocal]
        [Create]
        private void Create()
        {
        }

        protected override RentingPrice AddNewCore()
        {
            if (_parent != null)
            {
                var item = RentingPrice.NewChildRentingPrice(_parent.ContractId);
                AddNewLine(item);
                // Rules are checked after the line has its PriceNo and sits in the list.
                item.CheckRules();
                return item;
            }
            else
            {
                return base.AddNewCore();
            }
        }

        internal void AddNewLine(RentingPrice pline)
        {
            if (pline == null)
                return;
            // The new number is one above the highest PriceNo, or 1 when empty; numbers 1, 2 and 5
            // give 6, so gaps are never reused.
            int max = 1;
            if (this.Count > 0)
            {
                max = this.Select(line => line.PriceNo).ToList().Max() + 1;
            }
            pline.PriceNo = max;
            this.Add(pline);
        }
        internal static RentingPrices NewChildRentingPrices(RENTCTR pParent)
        {
            RentingPrices reclist = DataPortal.Create<RentingPrices>();
            reclist._parent = pParent;
            reclist.MarkAsChild();
            return reclist;
        }

        internal static RentingPrices GetChildRentingPrices(Csla.Data.SafeDataReader dr, RENTCTR pParent)
        {
            RentingPrices newRentingPrices = NewChildRentingPrices(pParent);
            newRentingPrices.MarkAsChild();
            newRentingPrices.Fetch(dr);
            return newRentingPrices;
        }

        private void Fetch(Csla.Data.SafeDataReader dr)
        {
            // Events are off while loading so bindings are not notified for every row.
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                RentingPrice rline = RentingPrice.GetChildRentingPrice(dr);
                this.Add(rline);
            }
            RaiseListChangedEvents = true;
        }

        internal void Update(System.Data.IDbConnection cn, RENTCTR parent)
        {
            RaiseListChangedEvents = false;
            // remove deleted
            foreach (RentingPrice rline in DeletedList)
            {
                rline.DTB = parent.DTB;
                rline.RentContract = parent.ContractId;
                rline.DeleteSelf(cn);
            }
            // Cleared so a later save does not delete these lines again.
            DeletedList.Clear();
            // process new and existing
            foreach (var rline in this)
            {
                rline.DTB = parent.DTB;
                rline.RentContract = parent.ContractId;
                if (rline.IsNew)
                {
                    rline.Insert(cn);
                }
                else
                {
                    rline.Update(cn);
                }
            }
            RaiseListChangedEvents = true;
        }
    }
}
