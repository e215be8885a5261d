using System;
using JALRATO;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.Extensions;
using JALRATO.BO.RE;
using static JALRATO.BO.RE.HandOverStatus;
using JALRATO.Interfaces;
using JALRATO.UI;
using JALRATO.ViewModel;
using JALRATO.Services.UI;
using JALRATO.IO.FileSystem;
using JALRATO.Helper.Extension;
using Handover.Admin;
using Handover.T7;
using JALRATO.Cloud;
using Handover.Services;
using Handover;
using Handover.Localization;
using System.Threading.Tasks;
using JALRATO.Helper.Transform;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using JALRATO.Helper;

namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApartmentList : ContentPage,ICommandRouter
    {
        /// <summary>
        /// _list caches the loaded rows between appearances. _refresh forces a reload. _viewIndex
        /// holds the vertical scroll offset to restore.
        /// </summary>
        CmdArg _arg;
        IList _list;
        UnitHandOver _current;
        bool _refresh = false;
        bool _firstLoad = true;
        double? _viewIndex;
        public ApartmentList()
        {
            InitializeComponent();

            this.BindingContext = new HandOverStatus();
            rfv.Command = new Command(async () => await ((ICommandRouter)this).RefreshAfterRunCmd());

            AList.ItemTapped += AList_ItemTapped;
            AList.SwipeStarted += AList_SwipeStarted;
            AList.AllowSwiping = true;
            
            // This guarantees a non-null _arg, because OnAppearing calls GetDictionary on it.
            _arg = _arg ?? new CmdArg("");
        }

        public ApartmentList(CmdArg arg)
        {
            InitializeComponent();

            _arg = arg ?? new CmdArg("");
            this.BindingContext = new HandOverStatus();
            rfv.Command = new Command(async () => await ((ICommandRouter)this).RefreshAfterRunCmd());

            AList.ItemTapped += AList_ItemTapped;
            AList.SwipeStarted += AList_SwipeStarted;
            AList.AllowSwiping = true;
        }
        HandOverStatus model
        {
            get { return this.BindingContext as HandOverStatus; }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // The list is reloaded only on the first appearance or after _refresh has been
                // set. Otherwise the cached list is shown again when returning from a pushed page.
                if (_list == null || _refresh)
                {
                    model.SetParameters(_arg.GetDictionary());
                    model.InvalidateCache();


                    _list = await model.GetBOListAsync() as IList;
                }

                this.TranslateAsync().TaskFireAndForget();

                // The scroll offset is captured before ItemsSource is replaced, because replacing
                // it resets the position.
                MarkCurrentViewIndex();

                this.AList.ItemsSource = _list;
                ScrollToViewIndex();
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
            finally
            {
                _firstLoad = false;
                // This runs in finally so the indicator is cleared even when loading fails.
                model.AI.Done();
                base.OnAppearing();
            }
        }
        async void Button_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            if (btn != null && btn.CommandParameter != null)
            {
                var item = btn.BindingContext as UnitHandOver;
                if (item != null)
                {
                    _current = item;
                }
                // CommandParameter is the command, with AutomationId as the fallback, and the
                // row's properties are added to it as values.
                var cmd = btn.CommandParameter.DNz(btn.AutomationId);
                await ((ICommandRouter)this).LaunchActionAsync(cmd.DecorateWithDictionary(btn.BindingContext.Obj2Dictionary(false)));
            }
            else
            {

                var view = sender as View;
                if (view != null)
                {
                    var item = view.BindingContext as UnitHandOver;
                    if (item != null)
                    {
                        _current = item;
                    }
                    await ((ICommandRouter)this).LaunchActionAsync(view.AutomationId);
                }
            }
        }

        private void AList_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // Swiping selects the row, so the swipe buttons act on the swiped item.
            _current = e.ItemData as UnitHandOver;
        }

        async void AList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            _current = e.ItemData as UnitHandOver;
            model.UserSelectItem(_current);

            await ((ICommandRouter)this).LaunchActionAsync("OpenCheckList");
        }

        async Task ICommandRouter.LaunchActionAsync(string Cmd)
        {
            try
            {
                // The first shortcut segment names the action. The fixed actions are checked
                // first, then the model's script dictionary, and an unknown action does nothing.
                var actionAnchor = new CmdArg(Cmd).GetShortCutSegment(0);

                if (actionAnchor == "OpenCheckList")
                {
                    await this.CustomerCheckingAsync();
                    return;
                }

                if (actionAnchor == "Confirm")
                {
                    await this.DoConfirmAsync();
                    return;
                }

                if (actionAnchor == "Decline")
                {
                    await this.DeclineAsync();

                    return;
                }

                if (actionAnchor == "UserProfile")
                {
                    await (Application.Current as IMainApp).OpenPageAsync(new UserProfile());
                    return;
                }

                if (actionAnchor == "Refresh")
                {
                    await ((ICommandRouter)this).RefreshAfterRunCmd();
                    return;
                }

                if (model.GetScriptDictionary().TryGetValue(actionAnchor, out var tasks))
                {
                    await ScriptRunner.RunTasksAsync(this, tasks, null);
                }
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
            finally
            {
                // This stops both the wait indicator and the pull-to-refresh spinner, including
                // after an error.
                model.AI.Done();
                rfv.IsRefreshing = false;
            }
        }

        async Task ICommandRouter.RefreshAfterRunCmd()
        {
            _refresh = true;
            // Parameters are reset with no arguments here, whereas OnAppearing passes _arg's
            // dictionary.
            model.SetParameters();
            model.InvalidateCache();
            _list = await model.GetBOListAsync() as IList;
            model.AI.Done();

            MarkCurrentViewIndex();

            this.AList.ItemsSource = _list;
            ScrollToViewIndex();


            rfv.IsRefreshing = false;
        }

        Task ICommandRouter.ForceRefreshWhenActive()
        {
            _refresh = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// _refresh is set first so the list reloads on return. Then the appointment is cancelled,
        /// the property status is set to RS, the decline is logged without waiting, and the
        /// schedule page opens.
        /// </summary>
        async Task DeclineAsync()
        {
            if (_current != null)
            {
                _refresh = true;
                await RunURLService.RunAsync(new CmdArg("JALRATO.BO.CRM.CancelAPTM?LineNo=" + _current.AppointmentNo + "&Comment=Cancel"));
                await RunURLService.RunAsync(new CmdArg("JALRATO.BO.RE.PRO?PropertyId=" + _current.PropertyId + "&Status=RS&$Action=Update"));
                HandOverStatus.ExecuteLoggingAsync("ApDeclined", _current).TaskFireAndForget();
                await RunURLService.RunAsync(new CmdArg("Handover.Functions.DeclineSchedule?PersonInCharge=" + _current.PersonInCharge));
            }
        }

        /// <summary>
        /// This is the same sequence as DeclineAsync, but it confirms the appointment and sets the
        /// property status to CF.
        /// </summary>
        async Task DoConfirmAsync()
        {
            if (_current != null)
            {
                _refresh = true;
                await RunURLService.RunAsync(new CmdArg("JALRATO.BO.CRM.ConfirmAPTM?LineNo=" + _current.AppointmentNo + "&Comment=Done"));
                await RunURLService.RunAsync(new CmdArg("JALRATO.BO.RE.PRO?PropertyId=" + _current.PropertyId + "&Status=CF&$Action=Update"));
                HandOverStatus.ExecuteLoggingAsync("ApConfirmed", _current).TaskFireAndForget();
                await RunURLService.RunAsync(new CmdArg("Handover.Functions.ConfirmSchedule?PersonInCharge=" + _current.PersonInCharge));
            }
        }


        /// <summary>
        /// The toast shown depends on the reason the checklist cannot open: completed (CL), not yet
        /// confirmed, or confirmed but not on the appointment date.
        /// </summary>
        async Task CustomerCheckingAsync()
        {
            if (_current!=null)
            {
                if (_current.AllowsCustomerChecking())
                {
                    await RunURLService.RunAsync(new CmdArg("Handover.Functions.CheckList?LineNo=" + _current.LineNo + "&AppointmentNo=" + _current.AppointmentNo));
                }
                else if (_current.Status == "CL")
                {
                    AlertService.Toast(Voca.Translate("Handover {0} is completed"), _current.PropertyId);
                }
                else if (_current.Status != "CF")
                {
                    AlertService.Toast(Voca.Translate("Appointment #{0} not confirmed yet"), _current.AppointmentNo);
                }
                else
                {
                    AlertService.Toast(Voca.Translate("Can be openned on {0} only"), _current.AppointmentDate);
                }
            }
        }



        /// <summary>
        /// The scroll offset is restored first. The selection is then matched by ToString, because
        /// a reloaded list holds new instances of the rows.
        /// </summary>
        void ScrollToViewIndex()
        {
            if (_viewIndex.HasValue && AList != null)
            {
                AList.SelectedItem = _current;
                AList.ScrollTo(_viewIndex.Value, true);
            }
            if (_current != null)
            {
                foreach (var item in (IEnumerable)AList.ItemsSource)
                {
                    if (item.ToString() == _current.ToString())
                    {
                        AList.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// ScrollY is recorded only when the list has display items, so an empty list keeps the
        /// previous offset.
        /// </summary>
        void MarkCurrentViewIndex()
        {
            if (AList?.DataSource?.DisplayItems != null)
            {
                _viewIndex = AList?.GetScrollView()?.ScrollY;
            }
        }
    }

}
