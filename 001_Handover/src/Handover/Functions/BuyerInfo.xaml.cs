/*
 * Shows one customer record as a page. When it appears with nothing bound, it reads the client key
 * from the command argument. It then binds the stored customer if one exists, or a new one
 * otherwise, and translates the page. Each button passes its AutomationId as a command to
 * LaunchActionAsync, where "back" asks for this page to be closed through MessagingCenter.
 */
using JALRATO;
using JALRATO.CORE;
using JALRATO.CORE.Services;
using JALRATO.CORE.UsrMan.Helper.FCM;
using JALRATO.Services;
using JALRATO.Services.UI;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using JALRATO.BO.CRM;
using Handover.Localization;
using FENRADEX.Models.APIModels;
using JALRATO.CORE.Enums;
using JALRATO.Helper.Extension;
using FlexCel.Report;
using JALRATO.Interfaces;

namespace Handover.Functions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuyerInfo : ContentPage,ICommandRouter
    {
        CmdArg _arg;
        public BuyerInfo()
        {
            InitializeComponent();
            
        }

        public BuyerInfo(CmdArg arg)
        {
            InitializeComponent();
            // A null argument is replaced with an empty one, so later key lookups always have an
            // object to query.
            _arg = arg ?? new CmdArg("");
        }

        /// <summary>
        /// The bound customer, or null when nothing or a non-CUS object is bound.
        /// </summary>
        private CUS model
        {
            get { return this.BindingContext as CUS; }
        }

        protected override async void OnAppearing()
        {
            try
            {
                // Loading only when nothing is bound keeps a customer already on screen from being
                // reloaded each time the page reappears.
                if (model == null)
                {
                    // Uses the "Client" key, falling back to the argument's default parameter.
                    string Cust = _arg.GetValueByKey("Client", _arg.GetDefaultParameter());

                    if (!string.IsNullOrEmpty(Cust) && await CUS.ExistsAsync(Cust))
                    {
                        
                        var cus = await CUS.GetCUSAsync(Cust);
                        this.BindingContext = cus;

                    }
                    else
                    {
                        
                        var i = await CUS.NewCUSAsync("?NEW");

                        this.BindingContext = i;
                    }

                }
                await this.TranslateAsync();
            }
            catch (System.Exception ex)
            {
                AlertService.ShowError(ex);
            }
            finally
            {
                base.OnAppearing();
            }
        }

        private void Button_Clicked(object sender, System.EventArgs e)
        {
            var b = sender as View;
            // The button's AutomationId names the command, so an AutomationId of "Back" reaches
            // the check as "back".
            if (b != null) LaunchActionAsync(b.AutomationId).TaskFireAndForget();
        }



        public async Task LaunchActionAsync(string Cmd)
        {
            try
            {
               
                // Lower-casing makes command matching case-insensitive.
                Cmd = Cmd.ToLower();
                     // The page Id tells the listener which page to close.
                     if (Cmd == "back") MessagingCenter.Send<ICommandRouter, string>(this, "ClosePageAsync", this.Id.ToString());

            }
            catch (System.Exception ex1)
            {
                TextLogger.Log(ex1);
                await Task.Delay(1);
            }
            finally
            {
                // Runs after every command, whether it matched, did nothing or threw.
                model.AI.Done();
            }
        }

        #region ICommandRouter Members

        /// <summary>
        /// No state needs reloading after a command, so both refresh hooks complete immediately.
        /// </summary>
        Task ICommandRouter.RefreshAfterRunCmd()
        {
            return Task.CompletedTask;
        }

      

        Task ICommandRouter.ForceRefreshWhenActive()
        {
            return Task.CompletedTask;
        }


        #endregion
    }
}
