/*
 * Runs a handover checklist page in which a check item can be marked complete or incomplete, given
 * a corrective work order, or submitted as a whole. The constructor builds the bound view model,
 * and `OnAppearing` loads the checklist once and reloads it when the command router asked for a
 * refresh. Taps and buttons record the chosen item in `_current` and then pass a command string to
 * `LaunchActionAsync`. When a submit succeeds, the page asks its caller to refresh, updates the
 * property status and replaces itself on the navigation stack with a defect or done page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Csla;
using JALRATO;
using JALRATO.CORE;
using JALRATO.BO.RE;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using Handover.Interfaces;
using Handover.Localization;
using Syncfusion.DataSource.Extensions;

namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ECheckList : ContentPage, ICommandRouter, IPage
    {
        private CmdArg _arg;
        /// <summary>
        /// Set by `ForceRefreshWhenActive` and cleared at the end of the next `OnAppearing`, which
        /// is when the reload happens.
        /// </summary>
        private bool _refresh = false;
        /// <summary>
        /// Makes sure the checklist and parts load only on the first appearance. It is cleared in
        /// `finally`, so a failed first load is not tried again.
        /// </summary>
        private bool _firstLoad  = true;
        /// <summary>
        /// Item most recently tapped or clicked. The item commands act on it, and it stays null
        /// until the user picks a row.
        /// </summary>
        private Model.HandOverVM.CheckItem _current;
        #region Constructors
        public ECheckList(CmdArg arg)
        {
            InitializeComponent();
            _arg = arg;
            // The page starts in employee mode (`IsPerformedByBuyer` false). A missing `LineNo` or
            // `AppointmentNo` key gives "0".
            var m = DataPortal.Create<Model.HandOverVM>();
            m.IsPerformedByBuyer = false;
            m.HandOverNo = arg.GetValueByKey("LineNo", "0");
            m.AppointmentNo = arg.GetValueByKey("AppointmentNo", "0");
            BindingContext = m;
            CheckItems.ItemTapped += CheckItems_ItemTapped;
        }

        private void CheckItems_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try{
                _current =  e.ItemData as Model.HandOverVM.CheckItem;
            }catch(Exception ax){}
        }

        /// <summary>
        /// Every member reaches the view model through this cast, so replacing `BindingContext`
        /// with another type makes it null.
        /// </summary>
        Model.HandOverVM model => BindingContext as Model.HandOverVM;


        #endregion

        #region Methods - Events
        protected override async void OnAppearing()
        {
            try
            {
                if (_firstLoad)
                {
                    // The wait indicator started here is always closed by `model.AI.Done()` in
                    // `finally`, even when loading throws.
                    model.AI.Wait(ResStrConst.LoadingItem("CheckList"), model.HandOverNo);
                    await model.GetCheckListAsync();
                    await this.LoadingPartsAsync();
                }
                // When both flags are set on the first appearance, the model loads and then
                // reloads at once.
                if (_refresh)
                {
                    await model.ReLoadAsync();
                }
                // Translation is not awaited, so the page appears without waiting for the labels
                // to be translated.
                this.TranslateAsync().TaskFireAndForget();
            }
            catch (Exception ax)
            {
                AlertService.ShowError(ax);
            }
            finally
            {
                _refresh = false; _firstLoad = false;
                model.AI.Done();
                base.OnAppearing();
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // An image button with a `CommandParameter` uses that value as its command. Any other
            // view uses its `AutomationId`. In both cases the tapped row's binding context becomes
            // `_current`.
            if (sender is Xamarin.Forms.ImageButton ib && ib.CommandParameter != null)
            {
                    _current = ib.BindingContext as Model.HandOverVM.CheckItem;
                    LaunchActionAsync(ib.CommandParameter.ToString()).TaskFireAndForget();
                    return;
            }
            if (sender is Xamarin.Forms.View v)
            {
                _current = v.BindingContext as Model.HandOverVM.CheckItem;
                LaunchActionAsync(v.AutomationId).TaskFireAndForget();
            }
        }

        private void GroupHeader_Tapped(object sender, EventArgs e)
        {
            if (sender is View v)
            {
                try
                {
                    // The header's `AutomationId` has to equal the group key's string form. Only
                    // the first group that matches is toggled.
                    var k = v.AutomationId;
                    foreach (GroupResult g in CheckItems.DataSource.Groups)
                    {
                        if (g.Key?.ToString() == k)
                        {
                            if (g.IsExpand)
                            {
                                CheckItems.CollapseGroup(g);
                            }
                            else
                            {
                                CheckItems.ExpandGroup(g);
                            }
                            break;

                        }
                    }

                }
                catch (Exception ax)
                {
                    TextLogger.Log(ax);
                }
            }

        }
        #endregion
        #region
        Task ICommandRouter.ForceRefreshWhenActive()
        {
            // This only sets a flag, and the reload waits for the next `OnAppearing`.
            // `RefreshAfterRunCmd` below reloads at once.
            _refresh = true;
            return Task.CompletedTask;
        }
        async Task ICommandRouter.RefreshAfterRunCmd()
        {
            await model.ReLoadAsync();
        }
        #endregion

        #region Implements - IPage
        string IPage.CallerPageId { get; set; }

        #endregion

        #region Actions
        public async Task LaunchActionAsync(string Cmd)
        {
                try
                {
                    var cc = new CmdArg(Cmd);
                    // The command is lowercased so that matching ignores case, for example
                    // "Submit" and "submit".
                    Cmd = Cmd.ToLower();
                    switch (Cmd)
                    {
                        case "correctivewo":
                            // Launch Corrective WO page
                            await _current.CorrectiveWOAsync(CalledByEmployee: !model.IsPerformedByBuyer,
                                                             IsEditable: model.IsPerformedByBuyer ? model.CanSubmitPhase2 : model.CanSubmitPhase1);

                            break;
                        case "complete":
                            EmployeeMarkAsComplete();
                            break;
                        case "euncomplete":
                            EmployeeMarkAsUncomplete();
                            break;
                        case "back":
                            MessagingCenter.Send(this as ICommandRouter, "ClosePageAsync", Id.ToString());
                            break;
                        case "switch_to_customer_checklist":
                            break;
                        case "submit":
                           
                            GuardStatus();
                            // `ttlUc` counts unchecked items without a work order, and `ttlWo`
                            // counts unchecked items that have one. For example, 3 checked items,
                            // 1 unchecked with a work order and 1 unchecked without give ttlUc=1
                            // and ttlWo=1, so the user is alerted and no status is updated.
                            int ttlWo = 0; int ttlUc = 0;
                            foreach (var item in model.CheckItems)
                            {
                                if (!item.IsChecked && !item.HasCorrectiveWO) ttlUc++;
                                if (item.HasCorrectiveWO && !item.IsChecked) ttlWo++;
                            }

                            if (ttlUc > 0)
                            {
                                AlertService.Alert("There are {0} unchecked item(s)".Translate(), ttlUc);
                            }
                            else if (model.Prop != null)
                            {
                                RefreshCallerWhenActive();
                                model.AI.Wait("Update Status".Translate(), model.PropertyCode);
                                if (model.IsPerformedByBuyer)
                                {
                                    model.MarkAsCustomerCheckAsync().TaskFireAndForget();
                                }
                                // When nothing is left unchecked, any open work order sends the
                                // flow to the defect page, and none sends it to the done page,
                                // which also clears the work orders.
                                var p = model.Prop;
                                if (ttlWo > 0)
                                {
                                    await CheckList.UpdatePROStatusWithCorrectiveWO(p);
                                    NavigateToInsertedPage(GetDefectPageResult());
                                }
                                else
                                {
                                    await CheckList.UpdatePROStatusOnComplete(p);
                                    model.ClearAllCorrectiveWOsAsync().TaskFireAndForget();
                                    NavigateToInsertedPage(GetSuccessPageResult());
                                }
                                // The appointment is marked done only after the status update has
                                // been awaited.
                                await model.MarkRelatedAppointmentAsDoneAsync();
                            }
                            // Logging runs on every submit that gets past `GuardStatus`, including
                            // one stopped by unchecked items or a null `Prop`.
                            if (model.IsPerformedByBuyer)
                            {
                                HandOverStatus.ExecuteLoggingAsync("HOSubmitE2", model.Handover).TaskFireAndForget();
                            }
                            else
                            {
                                HandOverStatus.ExecuteLoggingAsync("HOSubmitE1", model.Handover).TaskFireAndForget();
                            }
                            break;
                        default:
                            break;
                    }

                }
                catch (Exception ax)
                {
                    // A `LanletecException` is shown as a short toast. Any other exception opens
                    // the full error dialog.
                    if(ax is JALRATO.Helper.Exceptions.LanletecException)
                    {
                        AlertService.Toast(ax.Message);
                    }
                    else
                    {
                        AlertService.ShowError(ax);
                    }
                    
                }
                finally {
                    // Closes any wait indicator the command started, on every path through the
                    // method.
                    model.AI.Done();
                }

            
        }

        private void EmployeeMarkAsComplete()
        {
            // With no row selected this does nothing. `GuardStatus` can throw before the wait
            // starts, and the caller turns that into a toast.
            if (_current != null) {
                GuardStatus();
                model.AI.Wait("Mark as complete".Translate(), "No " + _current.LineNo);
                // The update is not awaited, and `LaunchActionAsync` calls `Done` as soon as this
                // returns.
                _current.MarkAsCompletedAsync().TaskFireAndForget();
            }
        }
        private void EmployeeMarkAsUncomplete()
        {
            if (_current != null)
            {
                GuardStatus();
                model.AI.Wait("Mark as in-complete".Translate(), "No " + _current.LineNo);
                _current.MarkAsUnCompletedAsync().TaskFireAndForget();
            }
        }
        private void RefreshCallerWhenActive()
        {
            var ca = new CmdArg("RefreshCaller");
            // Sends a "Refresh" action, addressed by the caller page id, through the
            // `RouteCommand` message.
            ca._bo = (this as IPage).CallerPageId;
            ca.Action = "Refresh";
            MessagingCenter.Send(this as ICommandRouter, "RouteCommand", ca);
        }
        private void NavigateToInsertedPage(ContentPage newPage2)
        {
            NavigationPage.SetHasNavigationBar(newPage2, false);
            // Inserts the result page below this one and then closes this one, so Back never comes
            // back to the submitted checklist.
            Navigation.InsertPageBefore(newPage2, this);
            MessagingCenter.Send(this as ICommandRouter, "ClosePageAsync", Id.ToString());
        }
        private ContentPage GetDefectPageResult()
        {
            // Employees (round 1) and buyers (round 2) get different result pages.
            if (!model.IsPerformedByBuyer) return new DefectRound1();
            return new DefectRound2();
        }
        private ContentPage GetSuccessPageResult()
        {
            if (!model.IsPerformedByBuyer) return new DoneRound1();
            return new DoneRound2();
        }
        private void GuardStatus()
        {
            if (model != null)
            {
                // Only phase-1 permission is checked here, for employees and buyers alike. A null
                // model skips the check.
                if (!model.CanSubmitPhase1)
                {
                    JALRATO.Helper.Exceptions.ExceptionThower.BusinessRuleStop("This Checklist is not editable now".Translate());
                }
            }
        }

        #endregion
    }
}
