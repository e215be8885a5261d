/*
 * A Xamarin.Forms page that shows the item list of an InfoListVM and reloads it each time the page
 * appears. The load parameters are "$ClassId", taken from the first shortcut segment of the
 * command argument, merged with the argument's own dictionary. Tapping a row opens a follow-up
 * page chosen by the row's type. Buttons pass their command to LaunchActionAsync, where only
 * "Back" is acted on.
 */
using JALRATO.BO.CRM;
using JALRATO.BO.SRV;
using JALRATO.Helper;
using JALRATO.Helper.Dataset;
using JALRATO.Helper.Dataset.Controllers;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALRATO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoList : ContentPage, IHasActivityIndicator, ICommandRouter
    {
        CmdArg _arg;
        object _current;
        InfoListVM model => BindingContext as InfoListVM;

        public InfoList(CmdArg arg)
        {
            InitializeComponent();
            _arg = arg;
            // A null argument becomes an empty CmdArg, so the later GetShortCutSegment calls
            // always have an object to work on.
            if (_arg == null) _arg = new CmdArg("");
            BindingContext = InfoListVM.NewVM();
            
            AList.ItemTapped += AList_ItemTapped;
            // This runs after BindingContext is set, because model reads the view model from
            // BindingContext.
            AList.ItemsSource = model.Items;
        }
        JALRATO.CORE.ActivityIndicatorModel IHasActivityIndicator.AI { get => model.AI; }

        protected override async void OnAppearing()
        {
            try
            {
                var dict = new Dictionary<string, string>() {
                    { "$ClassId",_arg.GetShortCutSegment(0) }
                };
                dict = dict.Merge(_arg.GetDictionary());
                ((IViewModel)model).SetParamaters(dict);
                await ((IViewModel)model).LoadAsync();
            }
            catch (Exception) {}
        }
        async Task ICommandRouter.ForceRefreshWhenActive()
        {
            await ((IViewModel)model).LoadAsync();
        }

        async Task ICommandRouter.LaunchActionAsync(string pCmd)
        {
            try
            {
                // The page Id is sent with the message so that whoever handles "ClosePageAsync"
                // can tell which page to close.
                if (pCmd == "Back") MessagingCenter.Send<ICommandRouter, String>(this, "ClosePageAsync", this.Id.ToString());
            }
            catch (Exception ex)
            {
                JALRATO.Services.UI.AlertService.ShowError(ex);
            }
        }
        async Task ICommandRouter.RefreshAfterRunCmd()
        {
            // A Refresh command for the same id runs before the list reloads.
            new JALRATO.BO.Commands.Refresh().Run( new CmdArg("Refresh?id=" + _arg.GetShortCutSegment(0) ));
            await ((IViewModel)model).LoadAsync();
        }


		private async void Button_Clicked(object sender, EventArgs e)
        {
            var idx = sender as Xamarin.Forms.View;
            // Records the clicked row's bound item before any command runs.
            if (idx != null) _current = idx.BindingContext;

            var btn = sender as Button;
            if (btn != null)
            {
                var cmd = Str.DNz(btn.CommandParameter, btn.AutomationId);
                if (!string.IsNullOrEmpty(cmd)) await (this as ICommandRouter).LaunchActionAsync(cmd);
            }
        }

        private void AList_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            _current = e.Item;
            // The item's type picks the target page: a CUSInfo opens BuyerInfo with Client set to
            // its customer code, and a FREPInfo with report number R1 opens FREP with
            // "?ReportNo=R1&$Action=Amend".
            CUSInfo item = _current as CUSInfo;
            if (item != null)
                JALRATO.Services.UI.RunURLService.RunAsync(new CmdArg(typeof(Handover.Functions.BuyerInfo).ToString()+"?Client=" + item.CustomerCode)).TaskFireAndForget();
            if (_current is JALRATO.BO.EAM.FREPInfo report)
                JALRATO.Services.UI.RunURLService.RunAsync(new CmdArg(typeof(JALRATO.BO.EAM.FREP) + "?ReportNo=" + report.ReportNo + "&$Action=Amend")).TaskFireAndForget();

        }

    }
}
