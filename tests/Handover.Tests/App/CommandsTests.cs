/*
 * Tests the command page, the tile dashboard, the value dialogs and the lookups, settings and
 * factories they rest on. Most tests build pages on an app started inside the test process,
 * without the host. StartApp creates and starts the app, registers a Recorder as the alert service
 * and sets the signed-in user. Show makes a page the navigation root and raises Appearing, and
 * WaitForPageAsync polls the app's current page. The fields snapshot the service dictionary, the
 * user and Application.Current when xUnit creates the test instance, and Dispose restores all
 * three. One test drives the whole app through AppHostTests.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.BO;
using JALRATO.BO.Mobile;
using JALRATO.BO.PS;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Report.Tags;
using JALRATO.Security;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.SmartData;
using Xamarin.Forms;
using Xunit;

namespace Handover.Tests.App
{
    /// <summary>
    /// The command page, the tile dashboard, the dialogs and the remaining views. First the jobs through the app's
    /// own classes, then the rules they rest on.
    /// </summary>
    public class CommandsTests : IDisposable
    {
        /// <summary>
        /// Eight lower-case hex characters from a new GUID, added to codes and cache keys so rows
        /// from other runs in the same database never clash.
        /// </summary>
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8);

        // the app registers its services and signs a user in for the whole process: both are put back after each test
        private static readonly System.Reflection.FieldInfo Services = typeof(ServicesContainer).GetField("_services", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        /// <summary>
        /// A separate Dictionary copy of the container's private static map, taken before the test
        /// body runs, so registrations made during the test do not change the snapshot.
        /// </summary>
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>((System.Collections.Concurrent.ConcurrentDictionary<Type, object>)Services.GetValue(null));
        private readonly System.Security.Principal.IPrincipal _user = Csla.ApplicationContext.User;
        private readonly Xamarin.Forms.Application _app = Xamarin.Forms.Application.Current;

        public void Dispose()
        {
            // The container's own dictionary object is cleared and refilled in place rather than
            // replaced, so services added during the test (the recorders) are dropped and
            // overwritten ones come back.
            var services = (System.Collections.Concurrent.ConcurrentDictionary<Type, object>)Services.GetValue(null);
            services.Clear();
            foreach (var service in _services) services[service.Key] = service.Value;
            Csla.ApplicationContext.User = _user;
            Xamarin.Forms.Application.Current = _app;
        }

        /// <summary>
        /// Stores a pbs_RFMSC row under the current entity code. AddRFMSCParameters takes the data
        /// before the lookup, the reverse of this method's parameter order. ExecuteNonQuery runs on
        /// the thread pool.
        /// </summary>
        private static async Task PutRFMSCAsync(string pTB, string pKey, string pLookup, string pData)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                cm.AddRFMSCParameters(Ctx.EntityInfo.CurrentBECode, pTB, pKey, pData, pLookup);
                await Task.Run(() => cm.ExecuteNonQuery());
            }
        }

        /// <summary>
        /// Creates and saves a lookup row; the alternative value defaults to "".
        /// </summary>
        private static async Task PutLookupAsync(string pCategory, string pCode, string pDescription, string pAlt = "")
        {
            var lookup = await LOOKUP.NewLOOKUPAsync(pCategory, pCode);
            lookup.Descriptn = pDescription;
            lookup.LookupAlt = pAlt;
            await lookup.SaveBOAsync();
        }

        // ---------------- the app ----------------

        /// <summary>The app started as the host starts it, the user signed in (or not), alerts recorded.</summary>
        private static Recorder StartApp(bool pSignedIn = true)
        {
            // The app is constructed and started as the host would do it, so it registers its
            // services and Application.Current is set.
            var app = new global::Handover.App();
            app.SendStart();
            var recorder = new Recorder();
            // The recorder is registered after the start, so alerts raised by the test's actions
            // are collected in its Messages.
            ServicesContainer.Register<IAlertService>(recorder);
            // When pSignedIn is true, the identity is authenticated with a fixed name; otherwise
            // the name is empty and the identity is not authenticated, which Permission.CanAccess
            // refuses (see the sign-in test below).
            Csla.ApplicationContext.User = new Principal(new Identity(pSignedIn ? "ANNA" : "", "JALRATO", pSignedIn));
            return recorder;
        }

        /// <summary>Shows the page as the app's start page.</summary>
        private static T Show<T>(T pPage) where T : Page
        {
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(pPage);
            // Raised only when the page has not appeared yet, so work done on appearing is not
            // repeated.
            if (!pPage.HasAppeared) pPage.SendAppearing();
            return pPage;
        }

        /// <summary>
        /// The cast fails unless Application.Current is the app started by StartApp.
        /// </summary>
        private static Page CurrentPage => ((IMainApp)Xamarin.Forms.Application.Current).GetCurrentPage();

        private static async Task<T> WaitForPageAsync<T>() where T : Page
        {
            // Polls up to 100 times, 50 ms apart, about 5 seconds in all, then asserts; on a
            // timeout the failure names the page actually shown.
            for (var i = 0; i < 100 && !(CurrentPage is T); i++) await Task.Delay(50);
            return Assert.IsAssignableFrom<T>(CurrentPage);
        }

        /// <summary>
        /// Single requires exactly one button with that text on the page.
        /// </summary>
        private static Button ButtonOf(Element pPage, string pText) => ((VisualElement)pPage).GetChildrenItems<Button>().Single(b => b.Text == pText);

        [Fact]
        public async Task The_command_page_runs_urls_commands_formulas_and_names_an_unknown_class()
        {
            var recorder = StartApp();
            var page = Show(new JALRATO.Views.Commands());
            // The command list on the page includes ResetCache, the command run later in this
            // test.
            Assert.Contains(((System.Collections.IEnumerable)page.FindByName<Syncfusion.ListView.XForms.SfListView>("cmdList").ItemsSource).Cast<CLSInfo>(), c => c.Code == "JALRATO.Cache.SharedMemory.ResetCache");
            var editor = page.FindByName<Editor>("CmdEditor");
            // Does what the Run button does: set the editor text, then launch the page's "Run"
            // action.
            async Task RunAsync(string pText) { editor.Text = pText; await ((ICommandRouter)page).LaunchActionAsync("Run"); }

            // A leading "=" makes the text a formula. Multiplication binds first, so 1+2*3 is 1+6
            // = 7.
            await RunAsync("=1+2*3");
            await RunAsync("=SLookup('pbs.BO.PS.SystemSettings','KeepCaches','none')");
            await RunAsync("JALRATO.BO.Nothing" + _s);
            // The recorder keeps the alerts in the order the three runs raised them.
            Assert.Equal(new[] { "1+2*3 => 7", "SLookup('pbs.BO.PS.SystemSettings','KeepCaches','none') => none", $"JALRATO.BO.Nothing{_s} is not a function of this app" }, recorder.Messages);

            var made = 0;
            // Get calls the factory only when the key is missing. The first Get makes 1; after
            // ResetCache empties the cache, the second Get makes 2. Without the reset, made would
            // stay 1.
            ServicesContainer.ShortCut.Cache.Get("t.cmd" + _s, () => ++made);
            await RunAsync("JALRATO.Cache.SharedMemory.ResetCache");
            ServicesContainer.ShortCut.Cache.Get("t.cmd" + _s, () => ++made);
            Assert.Equal(2, made);

            // A business object class opens its list page.
            await RunAsync("JALRATO.BO.LOOKUP");
            await WaitForPageAsync<JALRATO.Views.InfoList>();
        }

        [Fact]
        public void The_lists_of_the_business_objects_open_with_the_rows_entered_by_url_and_a_visit_keeps_its_duration()
        {
            // the list's URL, the values of a row ({0} its code) and what the list shows of it
            var lists = new[]
            {
                ("JALRATO.BO.RE.PRJ", "ProjectCode={0}&Name=Project {0}", "Project {0}"),
                ("JALRATO.BO.RE.PropType", "Code={0}&Description=Type {0}", "Type {0}"),
                ("JALRATO.BO.RE.HOStatus", "Code={0}&Description=Status {0}", "Status {0}"),
                ("JALRATO.BO.RE.HandOverPerson", "Code={0}&Name=Person {0}", "Person {0}"),
                ("JALRATO.BO.CRM.CustomerGroup", "Code={0}&Name=Group {0}", "Group {0}"),
                ("JALRATO.BO.CRM.VisitType", "Code={0}&Descriptn=Visit {0}", "Visit {0}"),
                ("JALRATO.BO.CRM.NewsCategory", "Code={0}&Name=News {0}", "News {0}"),
                ("JALRATO.BO.RE.RENTCTR", "ContractId={0}&ClientId=Client {0}&ContrDate=T&StartDate=T&FeeDate=T&EndDate=31/12/2030", "Client {0}"),
                ("JALRATO.BO.RE.PEV", "EventType={0}&EventDate=T&Descriptn=Keys", "Event {0}"),
                ("JALRATO.BO.LOOKUP?Category=L" + _s, "LookupCategory=L" + _s + "&Code={0}&Descriptn=Lookup {0}", "Lookup {0}"),
                ("JALRATO.BO.CRM.APTM", "ApDate=T&FromTime=09:00&ToTime=10:00&CustomerId=C1&VisitType={0}", ". {0}"),
                ("JALRATO.BO.CRM.VBKG", "RegDate=T&Name=Visitor&VisitType={0}&EstVisitTime=0:30", ". {0} 0:30"),
            };
            // Signs in, then goes to the command page through SystemSetup.
            var lines = new List<string> { "type \"Enter User Name\" anna@company.example", "type \"Enter Your Password\" Anna#2024", "tap SignIn", "tap SystemSetup", "tap Commands" };
            foreach (var (url, values, _) in lists)
            {
                // Two rows per list, A and B. The list URL's query is dropped before the row
                // values are added. For example, the lookup list becomes
                // JALRATO.BO.LOOKUP?LookupCategory=L…&Code=A…&Descriptn=Lookup A…&$Action=Update.
                foreach (var code in new[] { "A" + _s, "B" + _s })
                    lines.AddRange(new[] { $"type CmdEditor {url.Split('?')[0]}?{string.Format(values, code)}&$Action=Update", "tap Run" });
                // The list is then opened with its full URL and left with "back".
                lines.AddRange(new[] { "type CmdEditor " + url, "tap Run", "back" });
            }
            var shown = AppHostTests.Run(new System.IO.StringReader(string.Join("\n", lines) + "\nquit\n"),
                new global::Handover.Host.TextHost(() => new global::Handover.App()) { SettleTime = TimeSpan.FromMilliseconds(200), MaxItems = 100000 });

            foreach (var (url, _, row) in lists)
            {
                // The "\n" makes the match require the exact list URL, so the update lines above,
                // which carry a query after the class name, are not matched.
                var list = shown.Substring(shown.IndexOf("> type CmdEditor " + url + "\n", StringComparison.Ordinal));
                // The slice ends at the "back" that closed this list.
                list = list.Substring(0, list.IndexOf("> back", StringComparison.Ordinal));
                Assert.Contains(string.Format(row, "A" + _s), list);
                Assert.Contains(string.Format(row, "B" + _s), list);
            }
        }

        [Fact]
        public async Task The_command_page_lists_the_formula_functions_and_opens_the_help_of_the_one_picked()
        {
            StartApp();
            var page = Show(new JALRATO.Views.Commands());
            // A recorder stands in as the URL service, so the help address is collected instead of
            // opened.
            var urls = new Recorder();
            ServicesContainer.Register<IRunURLService>(urls);
            // "=?" makes Run ask for a function in a ValueSelector. The run task is held until the
            // dialog has been answered.
            page.FindByName<Editor>("CmdEditor").Text = "=?";
            var run = ((ICommandRouter)page).LaunchActionAsync("Run");
            var dialog = await WaitForPageAsync<JALRATO.Views.Dialog.ValueSelector>();
            var list = dialog.GetChildrenItems<Syncfusion.ListView.XForms.SfListView>().Single();
            // The first function in the list is tapped and then selected.
            list.SendItemTapped(((System.Collections.IList)list.ItemsSource)[0]);
            ButtonOf(dialog, "Select").SendClicked();
            await run;
            // Exactly one address is recorded: the help of the first function.
            Assert.Equal(new[] { "https://help.example/reporttags/slookup" }, urls.Urls);
        }

        [Fact]
        public async Task A_tile_dashboard_shows_its_groups_and_runs_the_url_of_a_tile_the_user_may_access()
        {
            // The tile format fills in name, group, command and caption. The appearance values are
            // escaped XML kept inside elements.
            const string tile = "<TileItem><Name>{0}</Name><Group>{1}</Group><ItemSize>Large</ItemSize><tile><Command>{2}</Command></tile>"
                + "<AppearanceNormal>&lt;a&gt;&lt;BackColor&gt;Blue&lt;/BackColor&gt;&lt;/a&gt;</AppearanceNormal>"
                + "<TileItemElement><Text>{3}</Text><Image>Refresh</Image><AppearanceNormal>&lt;a/&gt;</AppearanceNormal></TileItemElement></TileItem>";
            // Two groups with one tile each: the first tile runs ResetCache, the second opens the
            // lookup list.
            await PutRFMSCAsync(TileView.RFMSCKind, "TV" + _s, "Desk", "<TileLayout><TileGroup name=\"G1\">Work</TileGroup><TileGroup name=\"G2\">Lists</TileGroup>"
                + string.Format(tile, "T1", "G1", "JALRATO.Cache.SharedMemory.ResetCache", "Clear cache")
                + string.Format(tile, "T2", "G2", "JALRATO.BO.LOOKUP", "Lookups") + "</TileLayout>");
            try
            {
                // The same layout is shown once signed in and once not; only the tap's effect
                // differs.
                foreach (var signedIn in new[] { true, false })
                {
                    StartApp(signedIn);
                    var page = Show(new JALRATO.View.TileView(new CmdArg("JALRATO.View.TileView?Code=TV" + _s)));
                    var urls = new Recorder();
                    ServicesContainer.Register<IRunURLService>(urls);
                    Assert.Equal("Desk", page.Title);
                    var groups = page.FindByName<StackLayout>("Tileroot").Children.Cast<StackLayout>().ToList();
                    Assert.Equal(new[] { "Work", "Lists" }, groups.Select(g => ((Label)g.Children[0]).Text));
                    var tiles = groups.Select(g => ((FlexLayout)g.Children[1]).Children.Cast<JALRATO.Views.Tile>().Single()).ToList();
                    Assert.Equal(new[] { "Clear cache", "Lookups" }, tiles.Select(t => t.Caption));

                    // The second tile is tapped. The delay gives the tap's asynchronous handling
                    // time to reach the URL service.
                    tiles[1].GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(tiles[1]);
                    await Task.Delay(100);
                    // The URL is recorded only for the signed-in user; for the other, nothing
                    // runs.
                    Assert.Equal(signedIn ? new[] { "JALRATO.BO.LOOKUP" } : new string[0], urls.Urls);
                }
            }
            finally
            {
                // Removes the row written above, even when an assertion fails.
                await SQLCommander.RunInsertUpdateAsync($"DELETE FROM pbs_RFMSC WHERE PBS_TB = 'TLV' AND KEY_FIELDS = 'TV{_s}'");
            }
        }

        [Fact]
        public async Task The_dialogs_give_a_date_dates_a_memo_a_text_and_a_list_item_and_nothing_when_cancelled()
        {
            StartApp();
            Show(new ContentPage());

            async Task<string> AskAsync<T>(Func<Task<string>> pAsk, Action<T> pAnswer) where T : Page
            {
                // The question is started first, the dialog it opens is answered, and only then is
                // the answer awaited.
                var answer = pAsk();
                pAnswer(await WaitForPageAsync<T>());
                return await answer;
            }

            // The chosen day comes back as year, month and day joined by dashes.
            Assert.Equal("2026-12-24", await AskAsync<JALRATO.Views.Dialog.DateSelector>(() => ValueSelector.SelectAsync("Calendar", "Date"), d =>
            {
                d.FindByName<Syncfusion.SfCalendar.XForms.SfCalendar>("calendar").SelectedDate = new DateTime(2026, 12, 24);
                ButtonOf(d, "OK").SendClicked();
            }));
            // Cancel gives "", even when an initial value was given.
            Assert.Equal("", await AskAsync<JALRATO.Views.Dialog.DateSelector>(() => ValueSelector.SelectAsync("Calendar", "Date", "20261224"), d => ButtonOf(d, "Cancel").SendClicked()));
            // A month period gives year and month only; setting the calendar's Text answers it
            // without OK.
            Assert.Equal("2026-12", await AskAsync<JALRATO.Views.Dialog.DateSelector>(() => ValueSelector.SelectAsync("Period", "Month"), d => d.FindByName<Syncfusion.SfCalendar.XForms.SfCalendar>("calendar").Text = "2026-12-24"));

            // Several ranges come back after "<<", each as start..end in yyyyMMdd, separated by
            // "|"; a single day is day..day.
            Assert.Equal("<<20261201..20261205|20261224..20261224", await AskAsync<JALRATO.Views.Dialog.DateMultiSelector>(() => ValueSelector.SelectAsync("Dates", "Dates"), d =>
            {
                d.FindByName<Syncfusion.SfCalendar.XForms.SfCalendar>("calendar").SelectedRange = new System.Collections.ObjectModel.ObservableCollection<Syncfusion.SfCalendar.XForms.SelectionRange>
                {
                    new Syncfusion.SfCalendar.XForms.SelectionRange(new DateTime(2026, 12, 1), new DateTime(2026, 12, 5)),
                    new Syncfusion.SfCalendar.XForms.SelectionRange(new DateTime(2026, 12, 24), new DateTime(2026, 12, 24)),
                };
                ButtonOf(d, "OK").SendClicked();
            }));
            Assert.Equal("", await AskAsync<JALRATO.Views.Dialog.DateMultiSelector>(() => ValueSelector.SelectAsync("Dates", "Dates"), d => ButtonOf(d, "Cancel").SendClicked()));

            Assert.Equal("Buyer asks to move", await AskAsync<MemoInput>(() => MemoEditService.GetStringAsync("Reason", "Buyer asks"), m =>
            {
                // The memo dialog shows the title and initial text it was given; OK returns the
                // edited text.
                Assert.Equal(("Reason", "Buyer asks"), (m.Title, m.FindByName<Editor>("MemoValue").Text));
                m.FindByName<Editor>("MemoValue").Text = "Buyer asks to move";
                ButtonOf(m, "OK").SendClicked();
            }));
            Assert.Equal("", await AskAsync<MemoInput>(() => MemoEditService.GetStringAsync("Reason", "x"), m => ButtonOf(m, "Cancel").SendClicked()));

            var input = Console.In;
            try
            {
                // Three console lines are read in turn. The first matches ".+". The empty line
                // gives "", and "Flat" fails "^Flat [0-9]+$", which also gives "".
                Console.SetIn(new System.IO.StringReader("Flat 12\n\nFlat\n"));
                var text = ServicesContainer.Get<IUserInputService>();
                Assert.Equal("Flat 12", await text.GetStringMatchRegexAsync(".+", "Unit", "Which unit?", ""));
                Assert.Equal("", await text.GetStringMatchRegexAsync(".+", "Unit", "Which unit?", ""));
                Assert.Equal("", await text.GetStringMatchRegexAsync("^Flat [0-9]+$", "Unit", "Which unit?", ""));
            }
            finally
            {
                Console.SetIn(input);
            }

            var items = new List<FormulaServiceImp.FunctionInfo>(FormulaServiceImp.GetLanletecSupportedFunctionsInfoList().Cast<FormulaServiceImp.FunctionInfo>());
            // Tapping the second function in the list returns its name.
            Assert.Equal("IIF", await AskAsync<JALRATO.Views.Dialog.ValueSelector>(() => ValueSelector.SelectAsync(items, "Function"), d =>
            {
                var list = d.GetChildrenItems<Syncfusion.ListView.XForms.SfListView>().Single();
                list.SendItemTapped(items[1]);
                ButtonOf(d, "Select").SendClicked();
            }));
            Assert.Equal("", await AskAsync<JALRATO.Views.Dialog.ValueSelector>(() => ValueSelector.SelectAsync(items, "Function"), d => ButtonOf(d, "Cancel").SendClicked()));
        }

        // ---------------- rules ----------------

        [Fact]
        public void The_command_list_holds_the_programs_commands_and_business_objects()
        {
            var list = CLSInfoList.GetCommandsList();
            var reset = list.Single(c => c.Code == "JALRATO.Cache.SharedMemory.ResetCache");
            Assert.Equal((CLSInfoList.CommandGroup, "JALRATO.Cache"), (reset.ClassGroup, reset.ClassModule));
            var lookup = list.Single(c => c.Code == "JALRATO.BO.LOOKUP");
            Assert.Equal(("Lookup", CLSInfoList.BusinessObjectGroup), (lookup.Description, lookup.ClassGroup));
            // Commands come before business objects in the list.
            Assert.True(list.FindIndex(c => c.ClassGroup == CLSInfoList.CommandGroup) < list.FindIndex(c => c.ClassGroup == CLSInfoList.BusinessObjectGroup));
        }

        [Fact]
        public async Task SLookup_gives_the_field_or_description_of_the_item_with_the_key_else_the_default()
        {
            await PutLookupAsync("T" + _s, "K1", "First", "Alt1");
            var slookup = new SLookup_Imp();
            // An empty field name gives the description, and a field name gives that field. An
            // unknown key gives the default, or null when the third value names a field.
            // LookForSingleValueAsync returns the key itself when nothing is found.
            Assert.Equal("First", slookup.Evaluate(new object[] { "T" + _s, "K1", "" }));
            Assert.Equal("Alt1", slookup.Evaluate(new object[] { "T" + _s, "K1", "LookupAlt" }));
            Assert.Equal("none", slookup.Evaluate(new object[] { "T" + _s, "K9", "none" }));
            Assert.Null(slookup.Evaluate(new object[] { "T" + _s, "K9", "Descriptn" }));
            Assert.Equal("First", await SLookup_Imp.LookForSingleValueAsync("T" + _s, "K1", ""));
            Assert.Equal("K9", await SLookup_Imp.LookForSingleValueAsync("T" + _s, "K9", ""));
            // a settings class gives its property named by the key ("pbs." is the old name of "JALRATO.")
            Assert.Equal("keep", slookup.Evaluate(new object[] { "pbs.BO.PS.SystemSettings", "KeepCaches", "keep" }));
            Assert.Equal("False", slookup.Evaluate(new object[] { "pbs.BO.PS.SystemSettings", "CheckOnlineResources", "" }));
        }

        [Fact]
        public async Task A_tile_view_is_read_by_code_and_an_unknown_code_is_refused()
        {
            await PutRFMSCAsync(TileView.RFMSCKind, "TV" + _s, "My tiles", "<TileLayout><TileGroup name=\"G1\">Work</TileGroup></TileLayout>");
            var view = await TileView.GetTileViewAsync("TV" + _s);
            Assert.Equal(("My tiles", "<TileLayout><TileGroup name=\"G1\">Work</TileGroup></TileLayout>"), (view.Name, view.TileLayout));
            // An unknown code throws LanletecException with the code in its message.
            var ex = await Assert.ThrowsAsync<LanletecException>(() => TileView.GetTileViewAsync("NO" + _s));
            Assert.Equal($"Tile view NO{_s} does not exist", ex.Message);
        }

        [Fact]
        public void A_command_is_run_only_for_a_signed_in_user()
        {
            var previous = Csla.ApplicationContext.User;
            try
            {
                // An unauthenticated identity with an empty name may not run the command; the
                // authenticated one may.
                Csla.ApplicationContext.User = new Principal(new Identity("", "", false));
                Assert.False(Permission.CanAccess("JALRATO.View.TileView", ""));
                Csla.ApplicationContext.User = new Principal(new Identity("ANNA", "JALRATO", true));
                Assert.True(Permission.CanAccess("JALRATO.View.TileView", ""));
            }
            finally
            {
                Csla.ApplicationContext.User = previous;
            }
        }

        [Fact]
        public async Task Layouts_are_kept_in_the_database_by_code()
        {
            var manager = new LayoutManager("L" + _s);
            // Nothing is stored under the code yet, so the load gives "".
            Assert.Equal("", await manager.LoadLayoutAsync());
            await manager.SaveLayoutToDBAsync("<ViewCell><Label Text=\"#_Code_#\"/></ViewCell>");
            // A new manager with _searchCloud set reads back the saved layout.
            Assert.Equal("<ViewCell><Label Text=\"#_Code_#\"/></ViewCell>", await new LayoutManager("L" + _s) { _searchCloud = true }.LoadLayoutAsync());
            Assert.False(SystemSettings.GetSystemSettings().AlwaysCheckNewLayout);
        }

        [Fact]
        public async Task Lists_objects_and_colours_are_made_from_command_urls()
        {
            await PutLookupAsync("COLOR", "C" + _s, "Red flag", "#FF0000");
            // A colour lookup gives its alternative value as the colour, and a code with no row is
            // taken as the colour itself.
            Assert.Equal("#FF0000", JALRATO.BO.CommonLookups.ColorLKUInfoList.GetColorLKUInfo("C" + _s).Color);
            Assert.Equal("Blue", JALRATO.BO.CommonLookups.ColorLKUInfoList.GetColorLKUInfo("Blue").Color);

            var entities = await BOFactory.GetDataListAsync(new CmdArg("JALRATO.BO.PS.DB"));
            Assert.Contains(((System.Collections.IEnumerable)entities).Cast<DBInfo>(), e => e.DbId == "DEMO");
            // The [Text] placeholder is filled from the dictionary, and the table is named after
            // the class part of the URL.
            var table = await JALRATO.Report.DataTableFactory.GetDataTableAsync("JALRATO.BO.PS.DB?Description=[Text]", new Dictionary<string, string> { ["Text"] = "x" });
            Assert.Equal("JALRATO.BO.PS.DB", table.TableName);
            Assert.Contains(table.Rows.Cast<System.Data.DataRow>(), r => (string)r["DbId"] == "DEMO");
            // The object is made from the values but not saved, so IsNew is true.
            var lookup = (LOOKUP)await BOFactory.NewBOAsync("JALRATO.BO.LOOKUP", new Dictionary<string, string> { ["LookupCategory"] = "N" + _s, ["Code"] = "1", ["Descriptn"] = "new one" });
            Assert.Equal(("N" + _s, "1", "new one", true), (lookup.LookupCategory, lookup.Code, lookup.Descriptn, lookup.IsNew));
        }
    }
}
