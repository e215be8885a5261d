/*
 * Acts as the application root: at construction it registers services and picks the first page
 * based on whether the current Csla identity is an authenticated JALRATO identity. At start it
 * sets the UI culture, applies the light theme and subscribes to MessagingCenter messages sent by
 * command routers and the URL service. Handlers for those messages switch the root page, push
 * pages or modal dialogs, pop pages found by their Id, refresh pages, swap themes or hand off to
 * the email, SMS, browser, file and app launchers. Most navigation starts from GetCurrentPage,
 * which returns the top modal page, then the top stacked page, then MainPage. Most handlers move
 * their work onto the main thread when a message arrives on another thread.
 */
using JALRATO;
using JALRATO.Security;
using System;
using Handover;
using Handover.Functions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;
using System.Globalization;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using Handover.Interfaces;
using JALRATO.Services;
using JALRATO.Services.Storage;
using JALRATO.UI.Themes;
using System.Linq;
using JALRATO.View.BindingConverters;
using static JALRATO.Ctx;
using Xamarin.Essentials;
using System.Net.Http;

namespace Handover
{
    public partial class App : Application, IMainApp
    {
        /// <summary>
        /// Root layouts chosen by SwitchNavigationStack. Only Login and OTP behave differently
        /// there; MainEmp and MainBuyer both get the same start page from GetStartPage.
        /// </summary>
        public enum StackEnum
        {
            Login,
            MainEmp,
            MainBuyer,
            OTP
        }

        /// <summary>
        /// Incoming app links are handled only when the URI host ends with this value, compared
        /// case-insensitively.
        /// </summary>
        const string linkdomain = "applinks.example";
        public App()
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            InitializeComponent();
            // Services are registered before anything reads the identity or builds pages, because
            // the start pages below may depend on them.
            SystemServicesRegister.RegisterAll();
            Csla.DataPortalClient.HttpProxy.UseTextSerialization = true;

            // Both checks are needed: a signed-in user of any other identity type still gets the
            // login page.
            if(Csla.ApplicationContext.User.Identity is JALRATO.Security.Identity && Csla.ApplicationContext.User.Identity.IsAuthenticated)
            {
                MainPage = GetStartPage();
            }
            else
            {
                MainPage = GetLogin();
            }
        }

        protected override async void OnStart()
        {
            try
            {
                Voca.Register(new Handover.Localization.AppVoca());

                try
                {
                    // The stored "language" value becomes the UI culture for new threads and for
                    // the current thread. An unknown culture name makes CultureInfo throw; the
                    // inner catch logs it, keeps the existing culture and lets the subscriptions
                    // below still run.
                    var deviceculture = await UserRepositoryService.LoadFromRepositoryAsync("language");

                    var selectedculture = new CultureInfo(deviceculture.Nz("en"));

                    CultureInfo.DefaultThreadCurrentUICulture = selectedculture;

                    Thread.CurrentThread.CurrentUICulture = selectedculture;
                }
                catch (Exception ex)
                {
                    TextLogger.Log(ex);
                }

                MessagingCenter.Unsubscribe<IPageView, bool>(this, "SwitchNavigationStack");
                // Each message is unsubscribed before it is subscribed so that running OnStart
                // again on the same instance does not attach the same handler twice.
                // MessagingCenter matches a subscription by subscriber, message name and sender
                // type, so both calls must use the same sender type to cancel each other.
                MessagingCenter.Subscribe<ICommandRouter, bool>(this, "SwitchNavigationStack", SwitchNavigationStack);



                MessagingCenter.Unsubscribe<ICommandRouter, string>(this, "ClosePageAsync");
                MessagingCenter.Subscribe<ICommandRouter, string>(this, "ClosePageAsync", ClosePageAsync);

                MessagingCenter.Unsubscribe<ICommandRouter, CmdArg>(this, "RouteCommand");
                MessagingCenter.Subscribe<ICommandRouter,CmdArg>(this, "RouteCommand", RouteCommand);

                MessagingCenter.Unsubscribe<RunUrlService_Imp, Page>(this, "NavigateTo");
                MessagingCenter.Subscribe<RunUrlService_Imp, Page>(this, "NavigateTo", NavigateToMessage);

                MessagingCenter.Unsubscribe<RunUrlService_Imp, Page>(this, "ShowDialog");
                MessagingCenter.Subscribe<RunUrlService_Imp,Page>(this, "ShowDialog", ShowDialogMessage);

                MessagingCenter.Unsubscribe<RunUrlService_Imp, CmdArg>(this, "LaunchApp");
                MessagingCenter.Subscribe<RunUrlService_Imp,CmdArg>(this, "LaunchApp", LaunchApp);

                MessagingCenter.Unsubscribe<RunUrlService_Imp, CmdArg>(this, "LaunchMail");
                MessagingCenter.Subscribe<RunUrlService_Imp, CmdArg>(this, "LaunchMail", LaunchMail);

                MessagingCenter.Unsubscribe<RunUrlService_Imp, CmdArg>(this, "LaunchSMS");
                MessagingCenter.Subscribe<RunUrlService_Imp, CmdArg>(this, "LaunchSMS", LaunchSMS);

                MessagingCenter.Unsubscribe<RunUrlService_Imp, CmdArg>(this, "LaunchBrowser");
                MessagingCenter.Subscribe<RunUrlService_Imp, CmdArg>(this, "LaunchBrowser", LaunchBrowser);

                MessagingCenter.Unsubscribe<RunUrlService_Imp, string>(this, "LaunchAction");
                MessagingCenter.Subscribe<RunUrlService_Imp, string>(this, "LaunchAction", LaunchAction);

                MessagingCenter.Unsubscribe<RunUrlService_Imp, CmdArg>(this, "OpenFile");
                MessagingCenter.Subscribe<RunUrlService_Imp, CmdArg>(this, "OpenFile", OpenFile);

                MessagingCenter.Unsubscribe<IUITheme>(this, "SetTheme");
                MessagingCenter.Subscribe<IUITheme>(this, "SetTheme", SetTheme);

                // This is the initial theme. SetTheme later clears the merged dictionaries and
                // replaces this entry.
                Resources.MergedDictionaries.Add(new LightTheme());


            }
            catch (Exception e)
            {
                TextLogger.Log(e);
            }


        }

        protected override void OnSleep()
        {
        }

        protected override async void OnResume()
        {
            try
            {
                // On resume the default connection is tested again with the configured code. Any
                // failure is only logged, and the current page stays as it is.
                string con = await AppConfig.GetDefaultConnectionAsync();
                string code = AppConfig.GetAppConfigInfo("CON_STRING_SQL");
                await JALRATO.Cloud.Connection.TestConnectionCodeAsync(con, code);

            }
            catch (Exception e)
            {
                TextLogger.Log(e);
            }
        }
        /// <summary>
        /// Checks run in a fixed order and the first match wins. An unauthenticated user gets the
        /// login page. A user with no "PhoneNo", whose SubscriberId lacks the marker text and who
        /// is not on SQLite, gets the OTP page. A buyer gets the buyer stack. Otherwise the
        /// employee stack is used, and if a local entity exists the system setup page is also
        /// opened on top of it.
        /// </summary>
        public static void SwitchNavigationStack(ICommandRouter pPage, bool IsAuthenticated)
        {
            
            if(!IsAuthenticated)
            {

                SwitchNavigationStack(StackEnum.Login);
            }
            else if (string.IsNullOrEmpty(UserInfo.GetInfo("PhoneNo")) && 
                        (!UserInfo.GetInfo("SubscriberId").Contains("company.example")
                        && !AppConfig.UseSqlite))
            {
                SwitchNavigationStack(StackEnum.OTP);
            }
             else  if(UserInfo.GetInfo("IsBuyer").ToBoolean())
            {
                SwitchNavigationStack(StackEnum.MainBuyer);
            }
            else if(EntityInfo.GetInfo("IsLocalEntityExists").ToBoolean())
            {
                SwitchNavigationStack(StackEnum.MainEmp);
                IMainApp mainApp = Xamarin.Forms.Application.Current as IMainApp;

                // This is fire-and-forget, so SwitchNavigationStack returns before the setup page
                // has finished opening.
                mainApp?.OpenPageAsync(new Admin.SystemSetup()).TaskFireAndForget();
            }
            else
            {
                SwitchNavigationStack(StackEnum.MainEmp);
            }
        }

        /// <summary>
        /// The whole MainPage is replaced, which discards every page pushed on the previous stack.
        /// For OTP, SendOTP is pushed onto the new start page without waiting for the push to
        /// finish.
        /// </summary>
        public static void SwitchNavigationStack(StackEnum stack)
        {
            if(stack  == StackEnum.Login)
            {
                Application.Current.MainPage = GetLogin();
            }
            else
            {
                Application.Current.MainPage = GetStartPage();
                if (stack == StackEnum.OTP) Application.Current.MainPage.Navigation.PushAsync(new SendOTP()).TaskFireAndForget();
            }
        }
        /// <summary>
        /// In offline mode the offline theme and the local home page are used; otherwise the light
        /// theme and the normal home page are used. The theme is set before the NavigationPage is
        /// built so that the bar colours read from Theme match the chosen theme.
        /// </summary>
        static Page GetStartPage()
        {
            if (AppConfig.IsOffline)
            {
                Theme.SetTheme(new OfflineTheme());
                NavigationPage startpage = new NavigationPage(new Functions.HomeLocal())
                {
                    BarTextColor = Theme.GetColor("BarTextColor"),
                    BarBackgroundColor = Theme.GetColor("BarBackGroundColor"),
                    Padding = new Thickness(0)
                };
                return startpage;
            }
            else
            {
                Theme.SetTheme(new LightTheme());

                NavigationPage startpage = new NavigationPage(new Home())
                {
                    BarTextColor = Theme.GetColor("BarTextColor"),
                    BarBackgroundColor = Theme.GetColor("BarBackGroundColor"),
                    Padding = new Thickness(0)
                };
                return startpage;
            }
          
        }

        static Page GetLogin()
        {
                    
            return new SignIn();
        }

        async Task OpenEmailClientAsync(CmdArg Arg)
        {
            EmailMessage message = new EmailMessage
            {
                Subject = Arg.GetValueByKey("Subject", "No subject"),
                To = Arg.ShortCut.Replace("mailto://", string.Empty).Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                Cc = Arg.GetValueByKey("cc", string.Empty).Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                Bcc = Arg.GetValueByKey("bcc", string.Empty).Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries).ToList()
            };
            // When the shortcut yields no recipients, the "to" value is used instead.
            if(message.To == null || message.To.Count == 0)
            {
                message.To = Arg.GetValueByKey("to", string.Empty).Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            // A string _bo becomes the body and takes precedence over any "body" key. Any other
            // _bo type falls back to the "body" key, or to an empty body.
            if (Arg._bo != null && Arg._bo.GetType() == typeof(string))
            {
                message.Body = (string)Arg._bo;
            }
            else
            {
                message.Body = Arg.GetValueByKey("body", string.Empty);
            }

            await Email.ComposeAsync(message);
        }

        async Task OpenSMSClientAsync(CmdArg Arg)
        {
            SmsMessage smsmessage = new SmsMessage();
            smsmessage.Body = Arg.GetValueByKey("Body", "No Text");
            smsmessage.Recipients = Arg.ShortCut.Replace("sms://", string.Empty).Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
           await Sms.ComposeAsync(smsmessage);
        }
        /// <summary>
        /// new Uri throws for a relative or malformed Url. The exception reaches LaunchBrowser,
        /// which shows it as an error.
        /// </summary>
        async Task OpenWithBrowser(CmdArg Arg)
        {
            if(MainThread.IsMainThread)
            {
                await Browser.OpenAsync(new Uri(Arg.Url), new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Hide
                });
            }
            else
            {
                await MainThread.InvokeOnMainThreadAsync(()=> Browser.OpenAsync(new Uri(Arg.Url), new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Hide
                }));
            }
        }

        /// <summary>
        /// The top modal page is checked before the navigation stack, because a modal covers every
        /// pushed page. If both stacks are empty, MainPage itself is returned.
        /// </summary>
        static Page GetCurrentPage()
        {
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                int index = Application.Current.MainPage.Navigation.ModalStack.Count - 1;
                return Application.Current.MainPage.Navigation.ModalStack[index];
            }

            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                int index = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                return Application.Current.MainPage.Navigation.NavigationStack[index];
            }
            return Application.Current.MainPage;
        }
        Page IMainApp.GetCurrentPage()
        {
            return GetCurrentPage();
        }

        /// <summary>
        /// Searches the current page's modal stack first, then its navigation stack, comparing each
        /// ContentPage Id as a string with PageId. IsModal tells the caller which pop to use. A
        /// null or empty PageId, a page that is not a ContentPage, or no match gives null.
        /// </summary>
        internal static Page GetTargetPage(string PageId, out bool IsModal)
        {
            Page targetPage = null;
            IsModal = false;
            var currentPage = GetCurrentPage();


            if (currentPage != null && !string.IsNullOrEmpty(PageId))
            {
                foreach (var page in currentPage.Navigation.ModalStack)
                {
                    if (page is ContentPage)
                    {
                        if ((page as ContentPage).Id.ToString() == PageId)
                        {
                            targetPage = page;
                            IsModal = true;
                            break;
                        }
                    }
                }

                if (targetPage == null)
                {
                    foreach (var page in currentPage.Navigation.NavigationStack)
                    {
                        if (page is ContentPage)
                        {
                            if ((page as ContentPage).Id.ToString() == PageId)
                            {
                                targetPage = page;
                                IsModal = false;
                                break;
                            }
                        }
                    }
                }

            }

            return targetPage;

        }

        /// <summary>
        /// A null page is ignored. Calls from other threads are moved to the main thread because
        /// pushing a page changes the UI.
        /// </summary>
        async Task IMainApp.OpenPageAsync(Page page)
        {
            if(page == null)
            {
                return;
            }

            if(MainThread.IsMainThread)
            {
                await PushPageAsync(page);
            }
            else
            {
                await MainThread.InvokeOnMainThreadAsync(() => PushPageAsync(page));
            }
        }

        async Task PushPageAsync(Page page)
        {
            // The bar colour is set again from the current theme on each push. The pushed page
            // hides its own bar and relies on the host NavigationPage's bar.
            MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Theme.GetColor("BarBackGroundColor"));
            NavigationPage.SetHasNavigationBar(page, false);
            var currentPage = ((IMainApp)this).GetCurrentPage();
            if (currentPage != null)
            {
                if (page is IPage pg)
                {
                    // The caller's Id is stored on the new page so that it can later close or
                    // refresh its caller through RouteCommand or ClosePageAsync.
                    pg.CallerPageId = currentPage.Id.ToString();
                }

                // A page whose Parent is set is already in a visual tree and is not pushed again;
                // the call does nothing in that case.
                if (page.Parent == null)
                {
                    await currentPage.Navigation.PushAsync(page);
                }
            }
            else
            {
                // With no current page, the new page becomes the root instead of being pushed.
                MainPage = page;
            }
        }

        async Task IMainApp.OpenDialogAsync(Page page)
        {
            if (page == null)
            {
                return;
            }

            if (MainThread.IsMainThread)
            {
                await PushDialogAsync(page);
            }
            else
            {
                await MainThread.InvokeOnMainThreadAsync(() => PushDialogAsync(page));
            }
        }

        /// <summary>
        /// Works like PushPageAsync but pushes modally. It does not check Parent and does not
        /// recolour the bar. With no current page, the dialog becomes MainPage.
        /// </summary>
        async Task PushDialogAsync(Page page)
        {
            var mypage = page;
            NavigationPage.SetHasNavigationBar(mypage, false);
            NavigationPage.SetHasNavigationBar(page, false);
            var currentPage = ((IMainApp)this).GetCurrentPage();
            if (currentPage != null)
            {
                
                if (mypage is IPage pg)
                {
                    pg.CallerPageId = currentPage.Id.ToString();
                }
                await currentPage.Navigation.PushModalAsync(mypage);
            }
            else
            {
                MainPage = mypage;
            }
        }

        /// <summary>
        /// CallerId is matched against open pages by GetTargetPage. An unknown Id does nothing. On
        /// the main thread the found page's own Navigation is popped and the call returns without
        /// waiting. Otherwise the pop is queued on the main thread against MainPage's Navigation.
        /// </summary>
        void ClosePageAsync(ICommandRouter part, string CallerId)
        {
            if (MainThread.IsMainThread)
            {
                var page = GetTargetPage(CallerId, out bool IsModal);

                if (page != null)
                {
                    if (IsModal)
                    {
                        page.Navigation.PopModalAsync().TaskFireAndForget();
                    }
                    else
                    {
                        page.Navigation.PopAsync().TaskFireAndForget();
                    }
                }
            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var page = GetTargetPage(CallerId, out bool IsModal);

                    if (page != null)
                    {
                        if (IsModal)
                        {
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                        else
                        {
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                    }
                }).TaskFireAndForget();

            }
        }

        /// <summary>
        /// Only senders that are also ResourceDictionary instances are applied. All merged
        /// dictionaries are cleared first, so only one theme dictionary is active at a time.
        /// </summary>
        private void SetTheme(IUITheme sender)
        {
            if (sender != null)
            {
                var theme = sender as ResourceDictionary;
                if (theme != null)
                {
                    Resources.MergedDictionaries.Clear();
                    Resources.MergedDictionaries.Add(theme);
                }
            }
        }

        /// <summary>
        /// Arg.Url is treated as a file path for ReadOnlyFile. Failures are shown to the user with
        /// AlertService instead of escaping this async void handler.
        /// </summary>
        async void OpenFile(RunUrlService_Imp sender, CmdArg Arg)
        {
            try
            {
                if(MainThread.IsMainThread)
                {
                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(Arg.Url)
                    });
                }
                else
                {
                    await MainThread.InvokeOnMainThreadAsync(async ()=> await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(Arg.Url)
                    }));
                }
               
            }
            catch (Exception ex)
            {
                JALRATO.Services.UI.AlertService.ShowError(ex);
            }
        }

        async void LaunchBrowser(RunUrlService_Imp sender, CmdArg Arg)
        {
            try
            {
                await OpenWithBrowser(Arg);
            }
            catch (Exception ex)
            {
                JALRATO.Services.UI.AlertService.ShowError(ex);
            }
        }
        async void LaunchMail(RunUrlService_Imp sender, CmdArg Arg)
        {
            try
            {
                if(MainThread.IsMainThread)
                {
                    await OpenEmailClientAsync(Arg);
                }
                else
                {
                    await MainThread.InvokeOnMainThreadAsync(()=>OpenEmailClientAsync(Arg));
                }
                
            }
            catch (Exception ex)
            {
                JALRATO.Services.UI.AlertService.ShowError(ex);
            }
        }
        async void LaunchSMS(RunUrlService_Imp sender, CmdArg Arg)
        {
            try
            {
                if(MainThread.IsMainThread)
                {
                    await OpenSMSClientAsync(Arg);
                }
                else
                {
                    await MainThread.InvokeOnMainThreadAsync(() => OpenSMSClientAsync(Arg));
                }
               
            }
            catch (Exception ex)
            {
                JALRATO.Services.UI.AlertService.ShowError(ex);
            }
        }
        /// <summary>
        /// Nothing happens if the system reports that no handler can open the Url. Only a
        /// successful check leads to the launch.
        /// </summary>
        async void LaunchApp(RunUrlService_Imp sender, CmdArg Arg)
        {
            try
            {
                if (await Launcher.CanOpenAsync(Arg.Url))
                {
                    if(MainThread.IsMainThread)
                    {
                        await Launcher.OpenAsync(Arg.Url);
                    }
                    else
                    {
                        await MainThread.InvokeOnMainThreadAsync(()=> Launcher.OpenAsync(Arg.Url));
                    }
                   
                }
            }
            catch (Exception ex)
            {
                JALRATO.Services.UI.AlertService.ShowError(ex);
            }
        }

        async void ShowDialogMessage(RunUrlService_Imp sender, Page pPage)
        {
            if(pPage != null)
            {
                await PushDialogAsync(pPage);
            }
        }

        async void NavigateToMessage(RunUrlService_Imp sender, Page pPage)
        {
            if (pPage != null)
            {
                await PushPageAsync(pPage);
            }
        }

        /// <summary>
        /// The command's _bo, read as text, names the target page Id. Commands with no matching
        /// page are dropped before the action is read.
        /// </summary>
        void RouteCommand(ICommandRouter sender, CmdArg pCmd)
        {
            if (pCmd != null)
            {
                var page = GetTargetPage(pCmd._bo.DNz(string.Empty), out bool IsModal);

                if (page == null)
                {
                    return;
                }


                switch (pCmd.Action)
                {

                    // A modal target is popped from the modal stack and any other target with
                    // PopAsync. Off the main thread the pop is queued and not awaited.
                    case "Close":
                        {
                            if (MainThread.IsMainThread)
                            {
                                if (IsModal)
                                {
                                    page.Navigation.PopModalAsync().TaskFireAndForget();
                                }
                                else
                                {
                                    page.Navigation.PopAsync().TaskFireAndForget();
                                }
                            }
                            else
                            {
                                if (IsModal)
                                {
                                    Device.InvokeOnMainThreadAsync(() => page.Navigation.PopModalAsync());
                                }
                                else
                                {
                                    Device.InvokeOnMainThreadAsync(() => page.Navigation.PopAsync());
                                }
                            }
                         
                            break;
                        }

                    // The page is only asked to refresh, and only if it is an ICommandRouter.
                    // Other page types ignore the command.
                    case "Refresh":
                        {
                            var router = page as ICommandRouter;
                            if (router != null)
                            {
                                router.ForceRefreshWhenActive();
                            }

                            // Any action other than "Close" or "Refresh" falls through the switch
                            // and does nothing.
                            break;
                        }


                }

            }

        }

        /// <summary>
        /// Only works when the current page is an ICommandRouter. "Back" closes that page by its
        /// own Id through ClosePageAsync. Every other action is passed to the page's
        /// LaunchActionAsync on the main thread.
        /// </summary>
        async void LaunchAction(RunUrlService_Imp sender, string pAction)
        {
            var currentPage = GetCurrentPage();

            if (currentPage is ICommandRouter)
            {
                var page = currentPage as ICommandRouter;
                if (pAction == "Back")
                {
                    ClosePageAsync(page, GetCurrentPage().Id.ToString());
                }
                else if(MainThread.IsMainThread)
                {
                    await page.LaunchActionAsync(pAction);
                }
                else
                {
                    await Device.InvokeOnMainThreadAsync(()=> page.LaunchActionAsync(pAction));
                }
                
            }

        }

         protected override async void OnAppLinkRequestReceived(Uri uri)
        {

            // Segments must number exactly three. For a path of the form /applink/X the segments
            // are "/", "applink/" and "X". The middle segment without its slash selects the
            // handling, and X becomes the parameter.
            if (uri.Host.EndsWith(linkdomain, StringComparison.OrdinalIgnoreCase) && uri.Segments != null  && uri.Segments.Length == 3)
            {
                var applinkpage = uri.Segments[1].Replace("/","");
                var myparams = uri.Segments[2];
                if(applinkpage == "applink")
                {
                    if (!string.IsNullOrEmpty(myparams))
                    {

                        // A non-empty parameter is wrapped in a CmdArg and run by RunURLService on
                        // the main thread. An empty parameter is ignored.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await JALRATO.Services.UI.RunURLService.RunAsync(new JALRATO.CmdArg(myparams));
                        });
                    }
                }
                else
                {
                    // On a matching host, any path other than "applink" is handed back to the
                    // system launcher.
                    await Launcher.TryOpenAsync(uri);
                }
                
            }
        }

    }
}
