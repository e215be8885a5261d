/*
 * Shows a list of notifications. Each time the page appears it loads the list while an activity
 * indicator is shown, binds the list to the list view and translates the page text. Double-tapping
 * an item opens its title and notice in a memo editor, then runs a command that marks that line as
 * read. Button taps are turned into command strings for LaunchActionAsync, where "back" asks the
 * host to close this page.
 */
using JALRATO;
using JALRATO.BO.CRM;
using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using Syncfusion.ListView.XForms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using JALRATO.CORE.UsrMan;
using Handover.Localization;

namespace Handover.Functions
{
    public partial class Notification : ContentPage, ICommandRouter
    {
        CmdArg _arg;
        private readonly ActivityIndicatorModel AI;

        /// <summary>
        /// This reads BindingContext, so it is null until OnAppearing has assigned the loaded list.
        /// </summary>
        private NOTIInfoList model { get { return BindingContext as NOTIInfoList; } }

        public Notification(CmdArg arg)
        {
            InitializeComponent();

            _arg = arg;

            AI = ActivityIndicatorModel.NewAI();
            AIViewer.BindingContext = AI;
        }

        NOTIInfo _current;

        /// <summary>
        /// Errors are caught and logged so this async void handler cannot throw. The finally block
        /// calls base.OnAppearing and clears the indicator even when loading fails, so the spinner
        /// never stays up.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                AI.Wait(ResStrConst.LoadingItem("Notification"), "...");

                var args = _arg.GetDictionary();
                args.InsertUpdate("DeviceNo", "!");
                var info = await NOTIInfoList.GetInfoListAsync(args);

                // The same list object becomes both the binding context and the item source, so
                // model and the view share one instance.
                BindingContext = info;
                NotiView.ItemsSource = model;

                await this.TranslateAsync();
            }
            catch (Exception Ex)
            {
                TextLogger.Log(Ex);
            }
            finally
            {
                base.OnAppearing();
                AI.Done();
            }
        }

        /// <summary>
        /// Executes the specified navigation action.
        /// </summary>
        /// <param name="Cmd">Navigation string, expecting key value pairs delimited by ?key=value?key2=value2 format where keys are trimmed for operations.</param>
        /// <returns></returns>
        public Task LaunchActionAsync(string Cmd)
        {
            try
            {
                if (Cmd.Contains("?"))
                {
                    var newarg = new CmdArg(Cmd);

                }
                else
                {
                    // Lower-casing lets "Back" or "BACK" match the "back" case, and any other
                    // command falls to the default and does nothing.
                    Cmd = Cmd.ToLower();

                    switch (Cmd)
                    {
                        case "back":
                            // The page Id tells the receiver which page to close.
                            MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", Id.ToString());
                            break;

                        default:

                            break;
                    }



                }
            }
            catch (Exception ex)
            {
                JALRATO.Services.UI.AlertService.ShowError(ex);
            }

            // All work here is synchronous, so a completed task is returned, and failures are
            // shown in an alert instead of being passed to the caller.
            return Task.CompletedTask;

        }

        Task ICommandRouter.RefreshAfterRunCmd() { return Task.CompletedTask; }

        Task ICommandRouter.ForceRefreshWhenActive() { return Task.CompletedTask; }

        private void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Managing different type of controls
            if (sender is ImageButton imgbtn && imgbtn.CommandParameter != null)
            {
                // An ImageButton with a CommandParameter sends that parameter as the command. Any
                // other View sends its AutomationId instead. Neither call is awaited.
                LaunchActionAsync(((Xamarin.Forms.ImageButton)sender).CommandParameter.ToString()).TaskFireAndForget();
            }
            else if (sender is View btn)
            {
                LaunchActionAsync(((Xamarin.Forms.View)sender).AutomationId).TaskFireAndForget();
            }
        }

        // Method to show double clicked data in memoedit
        async void NotiView_ItemDoubleTapped(object sender, ItemDoubleTappedEventArgs e)
        {
            try
            {
                _current = e.ItemData as NOTIInfo;

                // Items that are not NOTIInfo are ignored.
                if (_current != null)
                {
                    await MemoEditService.GetStringAsync(_current.Title, _current.Notice);
                    // This runs only after the memo editor's await completes. For example, LineNo
                    // 7 produces "JALRATO.BO.CRM.Commands.NOTI.MarkAsRead?LineNo=7".
                    await RunURLService.RunAsync(new CmdArg("JALRATO.BO.CRM.Commands.NOTI.MarkAsRead?LineNo=" + _current.LineNo));
                }
            }
            catch (Exception Ex)
            {
                TextLogger.Log(Ex);
            }
        }
    }
}
