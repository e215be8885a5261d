/*
 * A CSLA view model for one handover checklist. It holds the handover number, property code and
 * caption, appointment number and a buyer flag, and builds an observable list of CheckItem rows
 * from a loaded HOCHK. GetCheckListAsync does the first load and creates a row for each HOCHI
 * item. ReLoadAsync fetches the handover again and matches rows by LineNo, so existing row objects
 * are updated in place rather than replaced. Both loaders set the Prop field, which
 * CanSubmitPhase1 and CanSubmitPhase2 read, and then raise change notifications for both. The
 * other actions clear corrective work orders, write a customer note through an SQL update and mark
 * the linked appointment done.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Csla;
using Csla.Core;
using JALRATO.BO.CRM;
using JALRATO.BO.RE;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.ViewModel;
using Voca = JALRATO.Helper.Voca;

namespace Handover.Model
{
    [Serializable]
    public partial class HandOverVM : EBO<HandOverVM>
    {
        #region Properties

        public static readonly PropertyInfo<string> HandOverNoProperty = RegisterProperty<string>(c => c.HandOverNo);

        public string HandOverNo
        {
            get => GetProperty(HandOverNoProperty);
            set => SetProperty(HandOverNoProperty, value);
        }

        public static readonly PropertyInfo<string> PropertyCodeProperty = RegisterProperty<string>(c => c.PropertyCode);

        public string PropertyCode
        {
            get => GetProperty(PropertyCodeProperty);
            set => SetProperty(PropertyCodeProperty, value);
        }

        public static readonly PropertyInfo<string> PropertyCaptionProperty = RegisterProperty<string>(c => c.ProCaption);

        public string ProCaption
        {
            get => GetProperty(PropertyCaptionProperty);
            set => SetProperty(PropertyCaptionProperty, value);
        }

        public static readonly PropertyInfo<string> AppointmentNoProperty = RegisterProperty<string>(c => c.AppointmentNo);

        public string AppointmentNo { 
            get => GetProperty(AppointmentNoProperty); 
            set => SetProperty(AppointmentNoProperty, value); 
        }
                
        /// <summary>
        /// Whenever this flag changes, PropertyHasChanged copies it onto every row, and both
        /// loaders copy it onto each row they add or match.
        /// </summary>
        public static readonly PropertyInfo<bool> IsPerformedByBuyerProperty = RegisterProperty<bool>(c => c.IsPerformedByBuyer);
        public bool IsPerformedByBuyer
        {
            get => GetProperty(IsPerformedByBuyerProperty);
            set => SetProperty(IsPerformedByBuyerProperty, value);
        }

        /// <summary>
        /// The list is created on first read, so callers get an empty collection rather than null;
        /// the loaders only add rows and never remove them.
        /// </summary>
        private ObservableCollection<CheckItem> _checkItems;
        public ObservableCollection<CheckItem> CheckItems
        {
            get
            {
                if (_checkItems == null)
                    _checkItems = new ObservableCollection<CheckItem>();
                
                return _checkItems;
            }
        }

        public bool CanSubmitPhase1
        {
            get
            {
                // Phase 1 is allowed at status "S1" or "CF", and phase 2 only at "CF". Both are
                // false until a loader sets Prop. They are computed from a plain field, so the UI
                // only refreshes them when the loaders raise OnPropertyChanged explicitly.
                return Prop != null && (Prop.Status == "S1" || Prop.Status == "CF");
            }
        }

        public bool CanSubmitPhase2
        {
            get
            {
                return Prop != null && Prop.Status == "CF";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// RunLocal runs the create on the client. BypassPropertyChecks sets the default without
        /// running rules, so no propagation happens while the list is still empty.
        /// </summary>
        [RunLocal, Create]
        void Create()
        {
            using (BypassPropertyChecks)
            {
                IsPerformedByBuyer = false;
            }
        }

        /// <summary>
        /// The base call runs first so CSLA's own change handling still happens before the flag is
        /// pushed down to the rows.
        /// </summary>
        protected override void PropertyHasChanged(IPropertyInfo property)
        {
            base.PropertyHasChanged(property);

            if (property.Name == nameof(IsPerformedByBuyer))
            {
                // Propagate the change to the individual check items.
                if (CheckItems != null)
                {
                    foreach (CheckItem itm in CheckItems)
                        itm.IsPerformedByBuyer = IsPerformedByBuyer;
                }
            }

        }

        #endregion

        #region Actions

        /// <summary>
        /// This field is left unset by Create. If it is assigned before GetCheckListAsync runs,
        /// that handover is reused instead of fetched.
        /// </summary>
        internal HOCHK Handover;

        public PRO Prop;

        internal async Task GetCheckListAsync()
        {
            // Load Handover if not already loaded
            if (Handover == null)
                Handover = await HOCHK.GetHOCHKAsync(HandOverNo);

            // Load property information
            this.PropertyCode = Handover.PropertyCode;
            // If no PRO record exists, a new one is created and the caption falls back to the raw
            // property code.
            if (await PRO.ExistsAsync(PropertyCode))
            {
                this.Prop = await PRO.GetPROAsync(PropertyCode);
                this.ProCaption = Prop.GetUnitCaption();
            }
            else
            {
                this.Prop = await PRO.NewPROAsync(PropertyCode);
                this.ProCaption = PropertyCode;
            }

            // Rows are appended to the list, so this method is for the first load; ReLoadAsync
            // merges by line number instead.
            foreach (HOCHI itm in Handover.CheckItems)
            {
                CheckItem theCheckItem = CheckItem.GetFromHOCHI(itm, Handover);
                theCheckItem.IsPerformedByBuyer = IsPerformedByBuyer;
                CheckItems.Add(theCheckItem);
            }

            this.OnPropertyChanged(nameof(this.CanSubmitPhase1));
            this.OnPropertyChanged(nameof(this.CanSubmitPhase2));
        }

        /// <summary>
        /// Keyed by LineNo. When two rows share a line number, only the first one is kept for
        /// lookup.
        /// </summary>
        private Dictionary<string, CheckItem> GetCheckDictionary()
        {
            var ret = new Dictionary<string, CheckItem>();
            foreach (var i in this.CheckItems)
            {
                if (!ret.ContainsKey(i.LineNo))
                    ret.Add(i.LineNo, i);
            }
            return ret;
        }

        internal async Task ReLoadAsync()
        {
            var theDic = GetCheckDictionary();

            // Reload Handover
            this.Handover = await HOCHK.GetHOCHKAsync(HandOverNo);
            this.PropertyCode = Handover.PropertyCode;

            if (await PRO.ExistsAsync(PropertyCode))
            {
                this.Prop = await PRO.GetPROAsync(PropertyCode);
            }
            else
            {
                this.Prop = await PRO.NewPROAsync(PropertyCode);
            }

            foreach (HOCHI itm in Handover.CheckItems)
            {
                // Check if exists
                if (theDic.TryGetValue(itm.LineNo, out CheckItem theFound))
                {
                    theFound.IsPerformedByBuyer = IsPerformedByBuyer;
                    theFound.UpdateFrom(itm, Handover);
                } else
                {
                    CheckItem theCheckItem = CheckItem.GetFromHOCHI(itm, Handover);
                    theCheckItem.IsPerformedByBuyer = IsPerformedByBuyer;
                    CheckItems.Add(theCheckItem);
                }
            }

            this.OnPropertyChanged(nameof(this.CanSubmitPhase1));
            this.OnPropertyChanged(nameof(this.CanSubmitPhase2));
        }

        /// <summary>
        /// A wait indicator is shown while the loop runs. If the buyer did not perform the check,
        /// only items flagged as internal work orders are cleared; otherwise every item is cleared.
        /// Items are handled one at a time, so an exception stops the remaining items. The
        /// exception is logged and swallowed, and the finally block always closes the indicator.
        /// </summary>
        internal async Task ClearAllCorrectiveWOsAsync()
        {
            try
            {
                AI.Wait(Voca.Translate("Submiting CheckList"), "No: " + HandOverNo);
                if (this.Handover != null && this.Handover.CheckItems.Count > 0)
                {
                    foreach (var item in this.Handover.CheckItems)
                    {
                        if (!IsPerformedByBuyer)
                        {
                            if (item.IsInternalWo)
                            {
                                item.WoNum = "";
                                item.IsInternalWo = false;

                                await item.ClearCorrectiveWOsAsync();
                            }
                        }
                        else
                        {
                            item.WoNum = "";
                            item.IsInternalWo = false;

                            await item.ClearCorrectiveWOsAsync();
                        }
                    }
                }


            }
            catch (Exception theException)
            {
                TextLogger.Log(theException);
            }
            finally
            {
                AI.Done();
            }
        }

        internal async Task MarkAsCustomerCheckAsync()
        {
            // The table name is suffixed with the current BE code, and LINE_NO is compared with
            // HandOverNo after ToInteger conversion, so only the converted number goes into the
            // statement.
            string theSQL = string.Format(@"UPDATE pbs_RE_HOCHKLIST_{0} SET CHECKING_NOTES='CUSTOMER' WHERE LINE_NO = '{1}'", 
                EntityInfo.CurrentBECode, this.HandOverNo.ToInteger());
            await JALRATO.Database.SQLCommander.RunInsertUpdateAsync(theSQL, "", 0);
        }

        internal async Task MarkRelatedAppointmentAsDoneAsync()
        {
            // Runs only when AppointmentNo converts to a positive number. Any error from the call
            // is discarded, so this method does not throw from it.
            if (this.AppointmentNo.ToInteger() > 0)
            {
                try
                {
                    await DoneAPTM.MarkAPTMAsDoneAsync(this.AppointmentNo);
                }
                catch (Exception) {}
            }
        }
        #endregion
    }
}
