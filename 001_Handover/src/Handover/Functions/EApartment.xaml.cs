using AppConfig = JALRATO.Ctx.AppConfig;
using Convert = JALRATO.Helper.Transform.Convert;
using DataFilter = JALRATO.Helper.Transform.DataFilter;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

using JALRATO;
using JALRATO.CORE;
using JALRATO.Helper.Extension;
using JALRATO.Services;
using static JALRATO.Ctx;
using JALRATO.UI;
using JALRATO.Interfaces;
using JALRATO.ViewModel;
using JALRATO.Services.UI;
using JALRATO.BO.CRM;
using JALRATO.BO.RE;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Handover.Localization;

namespace Handover.Functions;

public partial class EApartment : ContentPage, ICommandRouter, IHasActivityIndicator
{
    /// <summary>
    /// Item the page's commands act on, set by tap, swipe or button click. Confirm, Decline,
    /// BuyerInfo and OpenCheckList do nothing while it is null.
    /// </summary>
    HandOverStatus.UnitHandOver _current;

    /// <summary>
    /// When set, the next OnAppearing reloads the list. Commands that open other pages set it so
    /// the list is fresh on return.
    /// </summary>
    bool _refresh;
    /// <summary>
    /// Holds the list's vertical scroll offset (ScrollY), used to restore the position after a
    /// reload.
    /// </summary>
    double? _viewIndex;
    bool _firstLoad = true;

    string _searchCriteria = "";
    /// <summary>
    /// Replaced on every keystroke so that older pending filter delays can be cancelled.
    /// </summary>
    CancellationTokenSource cts = new CancellationTokenSource();

    public EApartment()
    {
        InitializeComponent();
        SearchBar.TextChanged += SearchGadget_TextChanged;
        BindingContext = new HandOverStatus();
        // Pull-to-refresh goes through LaunchActionAsync so its finally block clears IsRefreshing
        // even if the reload throws.
        rfv.Command = new Command(async () => await ((ICommandRouter)this).LaunchActionAsync("Refresh"));
        AList.ItemTapped += AList_ItemTapped;
        AList.SwipeStarted += AList_SwipeStarted;
        // Swiping, which exposes PinOffline, is only enabled when the app is online.
        if (!AppConfig.IsOffline)
        {
            AList.AllowSwiping = true;
        }
    }

    HandOverStatus model => BindingContext as HandOverStatus;

    public static readonly BindableProperty NewMsgProperty = BindableProperty.Create(propertyName: "NewMsg",
                                                                                     returnType: typeof(string),
                                                                                     declaringType: typeof(EApartment),
                                                                                     defaultValue: "");

    public string NewMsg
    {
        get { return (string)GetValue(NewMsgProperty); }
        set { SetValue(NewMsgProperty, value.Nz()); }
    }

    ActivityIndicatorModel IHasActivityIndicator.AI => model.AI;

    /// <summary>
    /// async void, so every failure is caught and shown here. The finally clears _firstLoad even
    /// after an error, so setup is not repeated.
    /// </summary>
    protected override async void OnAppearing()
    {
        try
        {
            if (_firstLoad)
            {
                AList.ItemsSource = model.ItemsSource;
                if (!AppConfig.IsOffline)
                {
                    AList.AllowSwiping = true;
                }
                _searchCriteria = JALRATO.BO.RE.Settings
                    .GetSettings().GetDefaultHandOverDatesCriteria();
                badge.BindingContext = this;
            }
            if (_refresh || _firstLoad)
            {
                var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                dict.Add("Purchaser", "<>!");
                dict.Add("Dates", JALRATO.BO.RE.Settings.GetSettings().GetDefaultHandOverDatesCriteria());
                // The cache is invalidated before the new parameters are set, so LoadAsync queries
                // again instead of reusing old results.
                model.InvalidateCache();
                model.SetParameters(dict);
                await model.LoadAsync();
            }
            this.TranslateAsync().TaskFireAndForget();
            // The offset is recorded after loading and reapplied at once, along with the
            // selection.
            MarkCurrentViewIndex();
            ScrollToViewIndex();
            UpdateNewMessagesAsync().TaskFireAndForget();
        }
        catch (Exception ex)
        {
            AlertService.ShowError(ex);
        }
        finally
        {
            _firstLoad = false;
            model.AI.Done();
            base.OnAppearing();
        }
    }

    /// <summary>
    /// Counts unread notifications addressed to this subscriber, to the user's group, or with no
    /// target user name. The result becomes the badge text.
    /// </summary>
    private async Task UpdateNewMessagesAsync()
    {
        try
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            dict.InsertUpdate("DeviceNo", "!");
            var lst = await JALRATO.BO.CRM.NOTIInfoList.GetInfoListAsync(dict);
            int count = 0;
            foreach (var item in lst)
            {
                if (item.IsRead) continue;
                if (item.TargetUserName == UserInfo.GetInfo("SubscriberId")
                || item.TargetGroup == UserInfo.CurrentUserGroup
                || item.TargetUserName == "")
                {
                    count++;
                }
            }
            if (count > 0)
            {
                NewMsg = count.ToString();
            }
            else NewMsg = "";
        }
        catch (Exception ex)
        {
            // Errors are only logged, so the badge keeps its previous value.
            TextLogger.Log(ex);
        }
    }

    async Task ICommandRouter.LaunchActionAsync(string Cmd)
    {
        try
        {
            CmdArg arg = new CmdArg(Cmd);
            UITasks t;
            // A scripted task for the shortcut runs first, and the built-in branches below still
            // run for the same command.
            if (model.GetScriptDictionary().TryGetValue(arg.ShortCut, out t))
            {
                await ScriptRunner.RunTasksAsync(this, t);
            }
            // The first five branches compare the first shortcut segment, while the rest compare
            // the whole command string.
            string sc = arg.GetShortCutSegment(0);
            if (sc == "Confirm")
            {
                await ConfirmAppointment();
            }
            else if (sc == "Decline")
            {
                await DeclineAppointment();
            }
            else if (sc == "BuyerInfo")
            {
                await ShowBuyerInfo();
            }
            else if (sc == "PinOffline")
            {
                // The open swipe row is closed before pinning the swiped item, which
                // AList_SwipeStarted stored in _current.
                AList.ResetSwipe(false);
                await _current.PinToOfflineDBAsync();
            }
            else if (sc == "OpenCheckList")
            {
                await OpenCheckList();
            }
            else if (Cmd == "Refresh")
            {
                await ReloadHandoversAsync();
            }
            else if (Cmd == "Back")
            {
                MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", Id.ToString());
            }
            else if (Cmd == "UserProfile")
            {
                await ((IMainApp)Application.Current).OpenPageAsync(new Admin.UserProfile());
            }
            else if (Cmd == "Notification")
            {
                await ((IMainApp)Application.Current).OpenPageAsync(new Notification(new CmdArg("")));
            }
        }
        catch (Exception ex)
        {
            AlertService.ShowError(ex);
        }
        finally
        {
            // Runs for every command, so the refresh spinner and activity indicator never stay on.
            rfv.IsRefreshing = false;
            model.AI.Done();
        }
    }

    private async Task OpenCheckList()
    {
        if (_current != null)
        {
            await RunURLService.RunAsync(
            new CmdArg($"Handover.Functions.ECheckList?" +
            $" LineNo={_current.LineNo}" +
            $"&AppointmentNo ={_current.AppointmentNo}"
            ));
        }
    }

    private async Task ShowBuyerInfo()
    {
        if (_current != null)
        {
            await RunURLService.RunAsync(
            new CmdArg($"Handover.Functions.BuyerInfo?Client=" + _current.Client));
        }
    }

    /// <summary>
    /// Cancels the appointment, then updates the property status, then opens the decline schedule
    /// page. _refresh is set before that page opens so the list reloads on return.
    /// </summary>
    private async Task DeclineAppointment()
    {
        if (_current != null)
        {
            await RunURLService.RunAsync(
            new CmdArg($"JALRATO.BO.CRM.CancelAPTM?LineNo=" + _current.AppointmentNo + "&Comment=Cancel"));
            await RunURLService.RunAsync(
            new CmdArg($"JALRATO.BO.RE.PRO?PropertyId=" + _current.PropertyId + "&Status=RS&$Action=Update"));

            _refresh = true;
            await RunURLService.RunAsync(
            new CmdArg($"Handover.Functions.DeclineSchedule?PersonInCharge=" + _current.PersonInCharge));
        }
    }

    /// <summary>
    /// Same sequence as DeclineAppointment, with the confirm command and status CF.
    /// </summary>
    private async Task ConfirmAppointment()
    {
        if (_current != null)
        {
            await RunURLService.RunAsync(
            new CmdArg($"JALRATO.BO.CRM.ConfirmAPTM?LineNo=" + _current.AppointmentNo + "&Comment=Done"));
            await RunURLService.RunAsync(
            new CmdArg($"JALRATO.BO.RE.PRO?PropertyId=" + _current.PropertyId + "&Status=CF&$Action=Update"));
            _refresh = true;
            await RunURLService.RunAsync(
            new CmdArg($"Handover.Functions.ConfirmSchedule"));
        }
    }

    private async Task ReloadHandoversAsync()
    {
        model.InvalidateCache();
        await model.LoadAsync();
        model.AI.Done();
        MarkCurrentViewIndex();
        ScrollToViewIndex();
        rfv.IsRefreshing = false;
    }

    /// <summary>
    /// Only flags a reload, and the reload itself happens in the next OnAppearing.
    /// </summary>
    Task ICommandRouter.RefreshAfterRunCmd()
    {
        _refresh = true;
        return Task.CompletedTask;
    }

    Task ICommandRouter.ForceRefreshWhenActive()
    {
        _refresh = true;
        return Task.CompletedTask;
    }

    void SearchGadget_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            // Debounce step. The swap cancels the previous delay, so only text left unchanged for
            // 900 ms reaches ApplyFilter. Cancelled delays skip the continuation, and the
            // continuation runs on the UI context.
            Interlocked.Exchange(ref cts, new CancellationTokenSource()).Cancel();
            Task.Delay(TimeSpan.FromMilliseconds(900), cts.Token).ContinueWith(
                     _ => ApplyFilter(e.NewTextValue), CancellationToken.None,
                     TaskContinuationOptions.OnlyOnRanToCompletion,
                     TaskScheduler.FromCurrentSynchronizationContext());
        }
        catch (Exception)
        {
        }
    }

    private void ApplyFilter(string searchText)
    {
        _searchCriteria = searchText;
        if (AList.DataSource != null)
        {
            AList.DataSource.Filter = FilterData;
            AList.DataSource.RefreshFilter();
        }
    }

    bool FilterData(object obj)
    {
        // An empty search shows every item.
        if (string.IsNullOrEmpty(_searchCriteria))
        {
            return true;
        }
        return DataFilter.IsObjectContainsText(obj, _searchCriteria);
    }


    /// <summary>
    /// Restores the scroll offset, then reselects _current by ToString match rather than by
    /// reference. This finds the matching entry even if the list holds other instances after a
    /// reload, and the first match wins.
    /// </summary>
    private void ScrollToViewIndex()
    {
        if (_viewIndex.HasValue && AList != null)
        {
            AList.SelectedItem = _current;
            AList.ScrollTo(_viewIndex.Value, true);
        }
        if (_current != null)
        {
            foreach (var item in (System.Collections.IEnumerable)AList.ItemsSource)
            {
                if (item.ToString() == _current.ToString())
                {
                    AList.SelectedItem = item;
                    break;
                }
            }
        }
    }

    private void MarkCurrentViewIndex()
    {
        if (AList?.DataSource?.DisplayItems != null)
        {
            _viewIndex = AList?.GetScrollView()?.ScrollY;
        }
    }

    private async void Button_Clicked(object sender, EventArgs e)

    {
        if (sender is Button btn && btn.CommandParameter != null)
        {
            var current = btn.BindingContext as HandOverStatus.UnitHandOver;
            // _current only changes when the bound context is a handover item; otherwise the
            // previous item stays current.
            if (current != null)
            {
                _current = current;
            }
            var action = Str.DNz(btn.CommandParameter, btn.AutomationId);
            await ((ICommandRouter)this).LaunchActionAsync(action.DecorateWithDictionary(Convert.Obj2Dictionary(btn.BindingContext)));
        }
        else if (sender is View v)
        {
            var current = v.BindingContext as HandOverStatus.UnitHandOver;
            if (current != null)
            {
                _current = current;
            }
            await ((ICommandRouter)this).LaunchActionAsync(v.AutomationId);
        }
    }

    private async Task PinOffline(HandOverStatus.UnitHandOver pCurrent)
    {
        await pCurrent.PinToOfflineDBAsync();
    }

    private void AList_SwipeStarted(object sender, SwipeStartedEventArgs e)
    {
        _current = e.ItemData as HandOverStatus.UnitHandOver;
    }

    /// <summary>
    /// A tap both selects the item in the model and opens its checklist.
    /// </summary>
    private async void AList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
    {
        _current = e.ItemData as HandOverStatus.UnitHandOver;
        model.UserSelectItem(_current);
        await ((ICommandRouter)this).LaunchActionAsync("OpenCheckList");
    }
}
