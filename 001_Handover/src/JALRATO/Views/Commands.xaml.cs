/*
 * A Xamarin.Forms page that lists the available commands, lets the user type a command or pick one
 * into an editor, and runs it. On appearing, it registers CreateLocalDB as a runnable type and
 * binds the command list. Typing in the editor is debounced for 500 ms and then filters the list
 * through the shared search text. Buttons route through LaunchActionAsync. It sends "?" to a
 * function help picker, text starting with "=" to the formula evaluator, and anything else to the
 * URL runner.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using JALRATO.CORE;
using JALRATO.Services;
using JALRATO.BO;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;
using JALRATO.Services.UI;
using JALRATO.Cloud;
using JALRATO.Interfaces;

namespace JALRATO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Commands : ContentPage, ICommandRouter, IHasActivityIndicator
    {
        ActivityIndicatorModel AI;
        /// <summary>
        /// Replaced on every keystroke, and cancelling the previous source stops that keystroke's
        /// pending filter.
        /// </summary>
        CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Read by FilterData for each item, and when null or empty every item is shown.
        /// </summary>
        String _searchingText = null;

        public Commands()
        {
            this.InitializeComponent();
            this.CmdEditor.TextChanged += Search_TextChanged;
            this.AI = ActivityIndicatorModel.NewAI();
            this.AIView.BindingContext = this.AI;
        }

        ActivityIndicatorModel IHasActivityIndicator.AI => AI;

        protected override void OnAppearing()
        {
            try
            {
                // CreateLocalDB is added under its full type name only when that key is absent, so
                // showing the page again doesn't throw on a duplicate Add.
                var runableType = JALRATOTypes.GetRunableTypes();
                Type cType = typeof(CreateLocalDB);
                if (!runableType.ContainsKey(cType.ToString()))
                {
                    runableType.Add(cType.ToString(), cType);
                }
                var AllCmds = CLSInfoList.GetCommandsList();

                this.BindingContext = AllCmds;
                this.cmdList.ItemsSource = AllCmds;
            }
            catch (Exception ex)
            {
                TextLogger.Log(ex);
            }
            finally
            {
                // Placed in finally so base handling and WaitingService.Done still run when
                // loading the list throws.
                base.OnAppearing();
                WaitingService.Done();
            }
        }

        async Task ICommandRouter.LaunchActionAsync(string pAction)
        {
            switch (pAction)
            {
                case "Run":
                    var cmdText = this.CmdEditor.Text;
                    if (String.IsNullOrEmpty(cmdText))
                    {
                        AlertService.Alert("Please enter the command and Tap the Lauch Icon");
                        break;
                    }
                    // For example, "=?" and " ? " both reduce to "?", which opens the function
                    // picker instead of evaluating anything.
                    if (cmdText.Replace("=", "").Trim() == "?")
                    {
                        var selectedFunction = await ValueSelector.SelectAsync(FormulaServiceImp.GetLanletecSupportedFunctionsInfoList(), "Supported functions");
                        if (String.IsNullOrEmpty(selectedFunction))
                        {
                            break;
                        }
                        // The chosen name is lowercased and appended to "reporttags/", so picking
                        // SUM asks for the help topic "reporttags/sum".
                        await RunURLService.RunAsync(new CmdArg(await HelpService.GetHelpTopicUrlAsync("reporttags/" + selectedFunction.ToLower())));
                        break;
                    }
                    if (cmdText.StartsWith("="))
                    {
                        // Only the leading "=" is removed, so "=1+2" evaluates "1+2" and the alert
                        // echoes that expression before the result.
                        cmdText = cmdText.RegExpReplace("^=", string.Empty, true);
                        var r = Str.DNz(FormulaService.Evaluate(cmdText.Trim()), "Null");
                        AlertService.Alert(cmdText + " => " + r);
                        break;
                    }
                    await RunURLService.RunAsync(new CmdArg(cmdText.Trim()));
                    break;
                case "Back":
                case "Cancel":
                    await this.Navigation.PopAsync();
                    break;
                default: break;

            }
            // Reached after every case, including the early breaks.
            WaitingService.Done();
        }

        private void Item_DoubleTapped(object sender, ItemDoubleTappedEventArgs e)
        {
            if (e.ItemData == null)
            {
                return;
            }
            var g = CmdEditor.Text;
            // The pattern matches everything before the last "?", so the chosen code replaces that
            // prefix and keeps the "?" and whatever follows it.
            if (g?.Contains("?") == true)
            {
                CmdEditor.Text = g.RegExpReplace(".+(?=\\?)", (e.ItemData as CLSInfo).Code, true);
            }
            else
            {
                CmdEditor.Text = (e.ItemData as CLSInfo).Code;
            }
        }

        void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The new source is installed before the old one is cancelled. The delay started
                // by an earlier keystroke then ends cancelled, and its continuation, limited to
                // OnlyOnRanToCompletion, never runs.
                Interlocked
            .Exchange(ref cts, new CancellationTokenSource()).Cancel();
                // The continuation is scheduled on the UI synchronization context so the list is
                // filtered on the thread that owns it.
                Task.Delay(TimeSpan.FromMilliseconds(500), cts.Token).ContinueWith(_ =>
                {
                    ApplyFilter(e.NewTextValue);
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception) { }

        }

        private void ApplyFilter(String searchText)
        {
            _searchingText = searchText;
            this.cmdList.DataSource.Filter = FilterData;
            // Re-applies the predicate to every item using the new search text.
            this.cmdList.DataSource.RefreshFilter();
        }

        private bool FilterData(object obj)
        {
            if (string.IsNullOrEmpty(_searchingText))
                return true;
            return DataFilter.IsObjectContainsText(obj, _searchingText);
        }

        /// <summary>
        /// Both refresh hooks do nothing on this page.
        /// </summary>
        Task ICommandRouter.RefreshAfterRunCmd()
        {
            return Task.CompletedTask;
        }
        Task ICommandRouter.ForceRefreshWhenActive()
        {
            return Task.CompletedTask;
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if (sender is Button btn)
            {
                // The action string is built from the button's CommandParameter and AutomationId
                // and must match a case in LaunchActionAsync, such as "Run" or "Cancel". Any other
                // value only ends the waiting indicator.
                await ((ICommandRouter)this).LaunchActionAsync(Str.DNz(btn.CommandParameter, btn.AutomationId));
            }
        }
    }
}
