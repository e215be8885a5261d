/*
 * Backs the sign-in screen. LoadAsync prefills the user name, password and connection from device
 * storage. DoLogin authenticates, then picks a back-end connection and a working entity before
 * loading settings. A user name without "@" signs in against the local SQLite store. One with "@"
 * signs in online when the internet is reachable and then copies the identity into local storage;
 * when offline it falls back to the local store. Both sign-in paths share SelectConnectionAsync
 * followed by SelectEntityAsync. Whether Connection was edited decides whether a remembered entity
 * may be reused.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRATO.Services;
using JALRATO.Properties;
using JALRATO.BO.EXC;
using JALRATO.BO.PPM;
using System.Security.Principal;
using JALRATO.Services.Storage;
using JALRATO.Security;
using JALRATO.BO.SCR;
using JALRATO.Services.UI;
using static JALRATO.Ctx;
using Csla;
using JALRATO.BO.RE;
using JALRATO.BO.Interface.CommonExtensions;
using JALRATO.BO.Interface;
using JALRATO.BO.PS;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.ViewModel;
using JALRATO.UsrMan;
using JALRATO.Cloud.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;

namespace JALRATO.ViewModel
{
    [Serializable]
    public class SignIn : EBO<SignIn>, IViewModel
    {
        /// <summary>
        /// User-repository key for the last working entity. It is cleared when the chosen
        /// connection differs from the stored default, so an entity remembered for one connection
        /// isn't offered for another.
        /// </summary>
        public const string WorkingEntity = "WorkingEntity";

        public static readonly Csla.PropertyInfo<string> UserNameProperty = RegisterProperty<string>(c => c.UserName);

        [CellInfo(GroupName = "Credential", Tips = "SubscriberId"), Rule(Required = true)]
        public string UserName
        {
            get { return GetProperty(UserNameProperty); }
            set { SetProperty(UserNameProperty, value); }
        }

        public static readonly Csla.PropertyInfo<string> PasswordProperty = RegisterProperty<string>(c => c.Password);

        [CellInfo(GroupName = "Credential", ControlType = CtrlType.Password), Rule(Required = true)]
        public string Password
        {
            get { return GetProperty(PasswordProperty); }
            set { SetProperty(PasswordProperty, value); }
        }

        public static readonly PropertyInfo<string> ConnectionProperty = RegisterProperty<string>(c => c.Connection);

        [CellInfo(GroupName = "BackEnd")]
        public string Connection
        {
            get { return GetProperty(ConnectionProperty); }
            set { SetProperty(ConnectionProperty, value); }
        }

        public static readonly PropertyInfo<string> ServerNameProperty = RegisterProperty<string>(c => c.ServerName);

        [CellInfo(GroupName = "System Info", Tips = "Default Server Name")]
        public string ServerName
        {
            get { return GetProperty(ServerNameProperty); }
            set { SetProperty(ServerNameProperty, value); }
        }

        public static readonly PropertyInfo<string> ProductNameProperty = RegisterProperty<string>(c => c.ProductName);

        [CellInfo(GroupName = "System Info", Tips = "Product Name")]
        public string ProductName
        {
            get { return GetProperty(ProductNameProperty); }
            set { SetProperty(ProductNameProperty, value); }
        }

        /// <summary>
        /// Set once a Connection change is reported and never reset here. While it is true,
        /// SelectEntityAsync skips remembered entities and asks the user whenever more than one
        /// entity is available.
        /// </summary>
        private bool _isConnectionChanged = false;

        protected override void OnMetaPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(Connection)) _isConnectionChanged = true;
            base.OnMetaPropertyChanged(propertyName);
        }

        [Csla.RunLocal]
        [Csla.Create]
        private void Create()
        {
            // The commands are built only in the data-portal create. Each one runs its async
            // method without the command's Execute waiting for it.
            DoLogin = new Xamarin.Forms.Command(async () => { await DoLoginAsync(); });
            ResetDefaultConnection = new Xamarin.Forms.Command(async () => { await ResetDefaultConnectionAsync(); });
            ProductName = AppConfig.ProductName + " " + AppConfig.ProductVersion;
        }

        public System.Windows.Input.ICommand ResetDefaultConnection { get; private set; }

        public System.Windows.Input.ICommand DoLogin { get; private set; }

        public async Task DoLoginAsync()
        {
            try
            {
                if (AI.IsRunning) return;
                // Any previous identity is cleared first, so the IsAuthenticated checks in the
                // login paths reflect only this attempt.
                DeleteOldUserContext();
                ApplicationContext.User = null;
                // Example: "admin" goes to the local store. "name@domain" goes online if
                // InternetChecker reports a connection, and to the local store otherwise.
                if (!UserName.Contains("@"))
                {
                    await DoLoginLocalDBAsync();
                    return;
                }
                if (InternetChecker.IsOnline())
                {
                    await DoLoginOnlineAsync();
                    await CopyIdentityToLocalDBAsync();
                    // After an online login, the object returned by DB.NewDBAsync("") is cast to
                    // ISupportLocalStorage and asked to fetch data for the current entity code.
                    await ((ISupportLocalStorage)await DB.NewDBAsync("")).FetchFromLocalStorageAsync(EntityInfo.CurrentBECode);
                    return;
                }
                await DoLoginLocalDBAsync();
            }
            finally
            {
                // Runs on every exit, including the early return and exceptions thrown by either
                // login path.
                AI.Done();
            }
        }

        private async Task DoLoginOnlineAsync()
        {
            try
            {
                if (AI.IsRunning) return;
                InternetChecker.OnlineGuard();
                AI.Wait(ResStrConst.GetItem("App Info"), "...");
                await Task.Delay(100);
                await AppConfig.LoadAppInfosAsync();
                // ReadProperty reads the value directly, without the authorization check that
                // GetProperty applies.
                string thePass = ReadProperty(PasswordProperty);
                AI.Wait(Voca.Translate("Login"), UserName + " ...");
                await Task.Delay(100);
                await AzureLogin.LoginWithSubscriberId(UserName, thePass);

                // On success the user name and password are saved without being awaited, so
                // sign-in goes on to choose the connection and entity without waiting for the
                // saves.
                if (ApplicationContext.User.Identity.IsAuthenticated)
                {
                    DeviceRepositoryService.SaveToRepositoryAsync("username", UserName).TaskFireAndForget();
                    SavePasswordAsync(ReadProperty(PasswordProperty)).TaskFireAndForget();

                    await SelectConnectionAsync();
                    await SelectEntityAsync();
                    Settings.GetSettings();
                }
                else
                {
                    ExceptionThower.WarningAndStop(Voca.Translate("Sorry, you entered the wrong user id and/or password"));
                }
            }
            finally
            {
                AI.Done();
            }
        }

        private async Task DoLoginLocalDBAsync()
        {
            // Local sign-in makes "Local" the default connection before the shared connection and
            // entity selection.
            Login.LoginToLocalSQlite(UserName, Password);
            if (ApplicationContext.User.Identity.IsAuthenticated)
            {
                await JALRATO.Ctx.AppConfig.SetDefaultConnectionAsync("Local");
                DeviceRepositoryService.SaveToRepositoryAsync("username", UserName).TaskFireAndForget();
                SavePasswordAsync(ReadProperty(PasswordProperty)).TaskFireAndForget();
                await SelectConnectionAsync();
                await SelectEntityAsync();
                Settings.GetSettings();
            }
            else
            {
                ExceptionThower.WarningAndStop(Voca.Translate("Sorry, you entered the wrong user id and/or password"));
            }
        }

        private static async Task SavePasswordAsync(string pPassword)
        {
            // A null password is stored as empty. The plain repository copy is then overwritten
            // with an empty string, so the value is kept only in SecureStorage.
            await Xamarin.Essentials.SecureStorage.SetAsync("password", pPassword ?? string.Empty);
            await DeviceRepositoryService.SaveToRepositoryAsync("password", "");
        }

        private static async Task<string> LoadPasswordAsync()
        {
            try
            {
                string thePassword = await Xamarin.Essentials.SecureStorage.GetAsync("password");
                // SecureStorage gives null when nothing is stored. The repository value is then
                // used and, if it is non-empty, moved into SecureStorage through
                // SavePasswordAsync.
                if (thePassword == null)
                {
                    thePassword = await DeviceRepositoryService.LoadFromRepositoryAsync("password");
                    if (!string.IsNullOrEmpty(thePassword))
                    {
                        await SavePasswordAsync(thePassword);
                    }
                }
                return thePassword;
            }
            catch (Exception e)
            {
                // Any failure yields an empty password instead of an exception, so LoadAsync still
                // completes.
                TextLogger.Log(e);
                return "";
            }
        }

        private async Task CopyIdentityToLocalDBAsync()
        {
            // Skipped when AppConfig is offline. Otherwise the object fetched by OD.GetODAsync for
            // the user's LanletecOd info gets the current entity code as its default and is copied
            // to local storage.
            if (AppConfig.IsOffline) return;
            string LanletecOd = UserInfo.GetInfo("LanletecOd");
            if (!string.IsNullOrEmpty(LanletecOd))
            {
                OD theOd = await OD.GetODAsync(LanletecOd);
                theOd.DefaultEntity = EntityInfo.CurrentBECode;
                await ((ISupportLocalStorage)theOd).CopyToLocalStorageAsync();
            }
        }

        private async Task SelectConnectionAsync()
        {
            // The connection is chosen by case. The fixed local user always gets "Local". A user
            // with an empty SubscriberId gets the stored default. Everyone else gets one of the
            // connections assigned to them.
            string theConnection = "";
            string pDefaultConnection = await AppConfig.GetDefaultConnectionAsync();
            if (UserInfo.Email == "local@localuser.example")
            {
                theConnection = "Local";
            }
            else if (UserInfo.GetInfo("SubscriberId") == "")
            {
                theConnection = pDefaultConnection;
            }
            else
            {
                AI.Wait(ResStrConst.SearchItem("Connections"), "Usable to " + UserInfo.AzureAccount);
                List<JALRATO.Cloud.Database.UserConnections.Connection> con = await JALRATO.Cloud.Database.UserConnections.GetConnectionsAsync();
                // With none assigned, it falls back to the demo connection and shows a warning.
                // With exactly one, that one is taken.
                if (con.Count == 0)
                {
                    theConnection = "LanletecDemo";
                    ExceptionThower.WarningAndStop(Voca.Translate("There is no data connection assigned to your email. Please contact your System Admin. By now you can play-around with our demo database"));
                }
                else if (con.Count == 1)
                {
                    theConnection = con[0].Code;
                }
                else if (con.Count > 1)
                {
                    AI.Wait(ResStrConst.SelectItemText("Connection"), "...");
                    // With several, the stored default is used when it is in the list. For
                    // example, list A and B with default B picks B silently, while default C or no
                    // default opens a selector.
                    foreach (var item in con)
                    {
                        if (item.Code == pDefaultConnection)
                        {
                            theConnection = item.Code;
                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(theConnection))
                    {
                        theConnection = await ValueSelector.SelectAsync(con, ResStrConst.SelectItemText("Connection"), "");
                    }
                }
            }
            if (!string.IsNullOrEmpty(theConnection))
            {
                AI.Wait(Voca.Translate("Connecting ..."), theConnection);
                string theCon = await JALRATO.Cloud.Connection.GetSystemConnectionAsync(theConnection);
                string result = await JALRATO.Cloud.Connection.TestConnectionCodeAsync(theConnection, theCon);
                // Only the exact result "OK" counts as success; any other text is logged as the
                // failure detail.
                if (result == "OK")
                {
                    Connection = theConnection;
                    AI.Wait(Voca.Translate("Connected"), theConnection);
                    await JALRATO.Ctx.AppConfig.SetDefaultConnectionAsync(theConnection, theCon);
                    AI.Wait(ResStrConst.LoadingItem(Voca.Translate("User Info")), UserInfo.AzureAccount);
                    await SystemServicesRegister.RegisterDBDependentServicesAsync();
                    // Moving to a connection other than the previous default clears the remembered
                    // working entity.
                    if (theConnection != pDefaultConnection)
                    {
                        await UserRepositoryService.SaveToRepositoryAsync(WorkingEntity, "");
                    }
                }
                else
                {
                    TextLogger.Log(result);
                    ExceptionThower.BusinessRuleStop("Lanletec can't connect to the back-end service with connection " + theConnection + ". Please contact your system admin");
                    await DeviceRepositoryService.SaveToRepositoryAsync("C1", "");
                    Connection = (await DeviceRepositoryService.LoadFromRepositoryAsync("C1")).Nz("Default connection is not defined");
                }
            }
            else
            {
                // An empty choice leaves the connection untouched and only shows an alert.
                AlertService.Alert(Voca.Translate("Please select one connection to start"));
            }
        }

        private async Task SelectEntityAsync()
        {
            // A single available entity is taken directly. With several, and only if Connection
            // wasn't edited, the user's DefaultEntity info is tried, then the saved working
            // entity; either is used only if it is in the list. Otherwise the user picks.
            string pEntity = "";
            AI.Wait(ResStrConst.SearchItem("Entities"), "Accessible to " + UserInfo.CurrentUserCode + "." + UserInfo.GetInfo("Name"));
            DBInfoList AvailableEntities = await DBInfoList.GetInfoListAsync(null);
            if (AvailableEntities.Count == 1)
            {
                pEntity = AvailableEntities[0].DbId;
            }
            else if (AvailableEntities.Count > 1)
            {
                if (!_isConnectionChanged)
                {
                    string defaultEnt = UserInfo.GetInfo("DefaultEntity");
                    if (string.IsNullOrEmpty(defaultEnt))
                    {
                        defaultEnt = await UserRepositoryService.LoadFromRepositoryAsync(WorkingEntity);
                    }
                    if (!string.IsNullOrEmpty(defaultEnt))
                    {
                        foreach (DBInfo entity in AvailableEntities)
                        {
                            if (entity.DbId == defaultEnt)
                            {
                                pEntity = entity.DbId;
                                break;
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(pEntity))
                {
                    pEntity = await ValueSelector.SelectAsync(AvailableEntities, ResStrConst.SelectItemText("Entity"), "");
                }
            }
            // No entities, or no pick, leaves the current entity unchanged and shows an alert.
            if (!string.IsNullOrEmpty(pEntity))
            {
                AI.Wait(Voca.Translate("Switching entity..."), pEntity);
                await DB.SwitchToAsync(pEntity);
                AI.Done();
            }
            else
            {
                AlertService.Alert(Voca.Translate("Please select one entity to start"));
            }
        }

        public async Task ResetDefaultConnectionAsync()
        {
            // Clears the stored "C1" key that LoadAsync reads, and blanks the displayed fields.
            await DeviceRepositoryService.SaveToRepositoryAsync("C1", "");
            ServerName = "";
            Connection = "";
            AlertService.Toast("Default connection is cleared");

        }

        void IViewModel.SetParamaters(System.Collections.Generic.Dictionary<string, string> pParam)
        {
            // The parameters are ignored; only the product caption is refreshed.
            ProductName = AppConfig.ProductName + " " + AppConfig.ProductVersion;
        }

        async Task IViewModel.LoadAsync()
        {
            // Stored values prefill the form, with "local" as the user name when none is saved.
            UserName = (await DeviceRepositoryService.LoadFromRepositoryAsync("username")).Nz("local");
            Password = await LoadPasswordAsync();
            Connection = (await DeviceRepositoryService.LoadFromRepositoryAsync("C1")).Nz("No Connection");
            // Reads the same "C1" key as Connection; only the fallback text differs.
            ServerName = (await DeviceRepositoryService.LoadFromRepositoryAsync("C1")).Nz("Default connection is not defined");

        }
    }
}
