/*
 * Drives the app through the text host as a signed-in staff user and checks both what the pages
 * print and what the business objects hold afterwards. Each test builds its own profile, buyer,
 * units and appointments under a suffix unique to the test instance, and types that suffix into
 * the search bars so the lists shrink to its own rows. It then runs a script of commands and cuts
 * the printed text with After at the last occurrence of a command before asserting. Tests that
 * change the shared Settings restore them in a finally block, because the other tests expect the
 * list to cover the next 30 days.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Handover.Host;
using JALRATO;
using JALRATO.BO.CRM;
using JALRATO.BO.RE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using Xunit;
using static Handover.Tests.Scripts;
using static Handover.Tests.LocalDatabase;
using APTM = JALRATO.BO.RE.APTM;
using Settings = JALRATO.BO.RE.Settings;
using UnitHandOver = JALRATO.BO.RE.HandOverStatus.UnitHandOver;

namespace Handover.Tests.App
{
    /// <summary>The apartment lists, the schedule's confirm/decline, buyer info, customers and notifications, as staff use them through the host.</summary>
    public class ApartmentPagesTests : IDisposable
    {
        /// <summary>
        /// Eight upper-case hex characters of a new Guid, appended to every code, caption and
        /// search term a test creates, so rows left by earlier runs or other tests never match its
        /// searches.
        /// </summary>
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        /// <summary>
        /// Read before the constructor overwrites it, so Dispose can put it back; when it was unset
        /// this is null, and setting null removes the variable again.
        /// </summary>
        private readonly string _oldData = Environment.GetEnvironmentVariable("HANDOVER_DATA");

        public ApartmentPagesTests()
        {
            JALRATO.Cache.ModuleRegister.CheckIn();
            // A folder name under the temp path that no other instance shares, because each gets a
            // new Guid.
            Environment.SetEnvironmentVariable("HANDOVER_DATA", Path.Combine(Path.GetTempPath(), "handover-app-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// xUnit calls this after every test, so the next test starts from the value read when this
        /// instance was made.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("HANDOVER_DATA", _oldData);

        /// <summary>Input lines; "#wait" lets a second pass, then shows the page: the search bars filter after a pause.</summary>
        private sealed class Input : StringReader
        {
            /// <summary>
            /// Feeds the host the script one line at a time, like a reader of typed commands.
            /// </summary>
            public Input(string pText) : base(pText) { }

            public override string ReadLine()
            {
                var line = base.ReadLine();
                // Every other line, including the null that ends the text, passes through
                // unchanged.
                if (line != "#wait") return line;
                // The pause gives the search bar's delayed filter time to run before the page is
                // printed; a shorter wait could print the unfiltered list.
                Thread.Sleep(1200);
                // Tests pass this "show" to After to find the filtered page.
                return "show";
            }
        }

        /// <summary>As <see cref="AppHostTests.Run"/>, signed in as Anna, with every list item printed.</summary>
        private static string Run(params string[] pLines)
        {
            // The three sign-in lines always come first, so every script starts on the page shown
            // after sign-in.
            var lines = new[] { "type \"Enter User Name\" anna@company.example", "type \"Enter Your Password\" Anna#2024", "tap SignIn" }.Concat(pLines);
            // The trailing newline lets the last command be read as a full line; MaxItems is large
            // so long lists print every item rather than a cut-off.
            return AppHostTests.Run(new Input(string.Join("\n", lines) + "\n"),
                new TextHost(() => new Handover.App()) { SettleTime = TimeSpan.FromMilliseconds(200), MaxItems = 100000 });
        }

        /// <summary>What was printed after the last time the command was typed.</summary>
        private static string After(string pShown, string pCommand) => pShown.Substring(pShown.LastIndexOf("> " + pCommand, StringComparison.Ordinal));

        /// <summary>
        /// The hand-over profile, the buyer C (with its details) and Anna (E001) as an employee. The list shows the appointments
        /// of the settings' dates: the next 30 days.
        /// </summary>
        private async Task NewBuyer()
        {
            // Settings are shared by all tests; "+30" keeps the appointment two days ahead inside
            // the list, and the save runs only when the value actually changed.
            var settings = Settings.GetSettings();
            settings.HandOverDatesCriteria = "+30";
            if (settings.IsDirty) await settings.SaveBOAsync();
            // NewUnit links each unit to this profile through AnalP9, and Sequence names the
            // number series inserted below.
            var hop = await HOP.NewHOPAsync("HOP" + _s);
            hop.Description = "Apartments";
            hop.Duration = "1:30";
            hop.Sequence = "SEQ" + _s;
            // The single check item that the generation test expects as the only item of a
            // generated hand-over.
            var item = hop.CheckItems.AddNew();
            item.LineNo = item.Sorting = "1";
            item.Description = "Keys";
            await hop.SaveBOAsync();
            // Prefix "HO-", four digits and a last number of 0, so the first number taken is
            // "HO-0001", as the generation test asserts.
            await SQLCommander.RunInsertUpdateAsync($"INSERT INTO pbs_SEQ_DEMO (CODE, PREFIX, NUMBER_LENGTH, LAST_NO) VALUES ('SEQ{_s}', 'HO-', 4, 0)");
            // INSERT IGNORE because E001 is shared by every test: a repeated insert is skipped
            // instead of failing on the duplicate key. The decline test expects this name and
            // phone in its message.
            await SQLCommander.RunInsertUpdateAsync("INSERT IGNORE INTO pbs_HR_EMP_DEMO (EMPL_CODE, DESCRIPTN, CELL_PHONE) VALUES ('E001', 'Anna Tran', '0901234567')");
            // "C" plus the suffix matches NewUnit's default buyer prefix.
            var cus = await CUS.NewCUSAsync("C" + _s);
            cus.Name = "Buyer " + _s;
            cus.Telephone = "0909 " + _s;
            cus.Email = "buyer" + _s + "@mail.example";
            cus.Nationality = "Vietnamese";
            await cus.SaveBOAsync();
        }

        /// <summary>A unit sold to the buyer, with its check list and an appointment with Anna in two days at 09:30-11:00.</summary>
        private async Task<APTM> NewUnit(string pUnit, string pStatus = "S2", string pBuyer = "C")
        {
            // For "U1" and suffix "AB12CD34" the unit code is "U1AB12CD34" and the lists print
            // "Apartment U1AB12CD34".
            var unit = await PRO.NewPROAsync(pUnit + _s);
            unit.Caption = "Apartment " + pUnit + _s;
            // With pBuyer "N" this names a purchaser that has no customer record.
            unit.Purchaser = pBuyer + _s;
            unit.AnalP9 = "HOP" + _s;
            unit.Status = pStatus;
            await unit.SaveBOAsync();
            // The hand-over is dated two days ahead, like the appointment; its reference is taken
            // before the save.
            var ho = await HOCHK.GenerateHOAsync(UnitHandOver.GetUnitHandOverFor(PROInfoList.GetPROInfo(pUnit + _s)), new SmartDate(DateTime.Today.AddDays(2)).Text);
            await ((ISupportAutoReference)ho).TakeNextReferenceAsync();
            // The saved instance replaces ho because its LineNo is what the appointment refers to
            // below.
            ho = (HOCHK)await ho.SaveBOAsync();
            // Saved with an empty key; tests use the LineNo of the object this method returns.
            var aptm = await APTM.NewAPTMAsync("");
            aptm.ApDate = new SmartDate(DateTime.Today.AddDays(2)).Text;
            aptm.PropertyId = pUnit + _s;
            aptm.EmplCode = "E001";
            aptm.FromTime = "09:30";
            aptm.ToTime = "11:00";
            aptm.CustomerId = pBuyer + _s;
            aptm.HandOverId = ho.LineNo;
            aptm.Status = "Appointment";
            // Returned so tests can load the appointment again by LineNo and check its status.
            return (APTM)await aptm.SaveBOAsync();
        }

        private async Task<NOTI> NewNotification()
        {
            // Its title with the suffix is what the notification test taps to open it.
            var noti = await NOTI.NewNOTIAsync("0");
            noti.Title = "Keys ready " + _s;
            noti.Notice = "The keys of U1" + _s + " are ready";
            // With this value the notification list is expected to show today's date.
            noti.NoticeDate = "T";
            noti.TargetUserName = "anna@company.example";
            return (NOTI)await noti.SaveBOAsync();
        }

        /// <summary>The number of new notifications the badge shows (none shown: 0).</summary>
        private static int Badge(string pShown) => int.TryParse(Regex.Match(pShown, @"\[badgeview badge\] (\d+)").Groups[1].Value, out var count) ? count : 0;

        [Fact]
        public async Task The_apartment_list_shows_the_units_awaiting_hand_over_and_the_search_narrows_it()
        {
            // Two units for the same buyer: U1 with the default status S2 and U2 with S1, so the
            // search must find units of both statuses.
            await NewBuyer();
            await NewUnit("U1");
            await NewUnit("U2", "S1");
            var date = new SmartDate(DateTime.Today.AddDays(2)).Text;

            var shown = Run("tap InternalCheck", "type SearchBar " + _s, "#wait", "quit");
            var list = After(shown, "tap InternalCheck");
            Assert.Contains($"Apartment U1{_s} | Status: S2. | {date} | 09:30 - 11:00", list);
            Assert.Contains($"[button BuyerInfo] Buyer {_s}", list);
            // Checked only on the text printed before the next typed command, so later pages
            // cannot satisfy or break it.
            Assert.DoesNotContain("No handover job right now", list.Substring(0, list.IndexOf("> type", StringComparison.Ordinal)));
            var found = After(shown, "show");
            // After the pause the filtered list holds just this test's two units.
            Assert.Contains("[list AList] 2 items", found);
            Assert.Contains($"[item 1] Apartment U1{_s}", found);
            Assert.Contains($"[item 2] Apartment U2{_s}", found);

            var none = new HandOverStatus();          // a buyer with no unit: the page's note shows
            // A purchaser code no unit has, so the screen loads no rows.
            none.SetParameters(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Purchaser"] = "NONE" + _s });
            await none.LoadAsync();
            Assert.True(none.NoData);
        }

        [Fact]
        public async Task A_hand_over_is_generated_for_a_unit_that_has_none_with_the_profile_s_items_and_number_then_its_appointment()
        {
            await NewBuyer();
            var unit = await PRO.NewPROAsync("U3" + _s);              // sold, no hand-over yet
            unit.Caption = "Apartment U3" + _s;
            unit.Purchaser = "C" + _s;
            unit.AnalP9 = "HOP" + _s;
            // Links the unit to the hand-over person created next, whose time table supplies the
            // free slots.
            unit.PLegalRep = "HP" + _s;
            unit.Status = "S2";
            await unit.SaveBOAsync();
            var person = await HandOverPerson.NewHandOverPersonAsync("HP" + _s);
            person.Name = "Anna";
            await ((IEditable)person).SaveBOAsync();
            var table = await TIMETBL.NewTIMETBLAsync("0");          // working days 08:00 to 17:00 in slots of 1:30
            table.HandoverPerson = "HP" + _s;
            table.DayType = "W";
            table.EffectiveDate = new SmartDate(DateTime.Today).Text;
            // Generates the table's slots before the save, so they are stored with it.
            await RunScript(table, "GenerateTimeSlots");
            await table.SaveBOAsync();
            var settings = Settings.GetSettings();
            // Kept so the finally block can restore it.
            var admin = settings.HandoverAdmin;
            settings.HandoverAdmin = "ANNA";                          // Anna sees the units of another person in charge
            settings.HandOverDatesCriteria = "";                      // and the units without an appointment
            await settings.SaveBOAsync();
            // Three days ahead, moved forward to the first working day, is the date typed into the
            // calendar.
            var day = DateTime.Today.AddDays(3);
            while (!JALRATO.Calendar.IsWorkingDay(day)) day = day.AddDays(1);
            try
            {
                // Opening steps reused three times: search for the suffix, wait, open the first
                // unit and go back.
                var open = new[] { "tap InternalCheck", "type SearchBar " + _s, "#wait", "tap 1", "back" };
                // The first pass generates the hand-over for the chosen day; the second asks for
                // appointments and then hand-overs again, and that second request asks Yes or No
                // and is answered "No".
                var shown = Run(open.Concat(new[] { "tap GenerateHandOvers", $"type calendar {day:yyyy-MM-dd}", "tap OK", "back" })
                    .Concat(open).Concat(new[] { "tap GenerateAppointments", "tap GenerateHandOvers", "tap OK", "No", "back" }).Concat(open).Concat(new[] { "quit" }).ToArray());
                Assert.Contains("Keys  [imagebutton Complete]", After(shown, "tap 1"));
                // After cuts at the last GenerateHandOvers, so this is the refusal for a unit that
                // already has one.
                Assert.Contains("already created for the property U3" + _s, After(shown, "tap GenerateHandOvers"));
                Assert.Contains("[Yes / No]", After(shown, "tap GenerateHandOvers"));
                // The last "show" is the third search, where the appointment takes the day's first
                // slot, 08:00 to 09:30.
                Assert.Contains($"Apartment U3{_s} | Status: S2. | {new SmartDate(day).Text} | 08:00 - 09:30", After(shown, "show"));
                var row = (await HOCHKInfoList.GetInfoListAsync(new Dictionary<string, string> { ["PropertyCode"] = "U3" + _s })).Single();
                Assert.Equal("HO-0001", row.CheckListNo);
                Assert.Equal(new[] { "Keys" }, (await HOCHK.GetHOCHKAsync(row.LineNo)).CheckItems.Select(i => i.CheckItem));
            }
            finally
            {
                // Read again before restoring, so the restore starts from the stored values.
                settings = Settings.GetSettings();
                (settings.HandoverAdmin, settings.HandOverDatesCriteria) = (admin, "+30");
                await settings.SaveBOAsync();
            }
        }

        [Fact]
        public async Task Confirming_a_schedule_confirms_the_appointment_sets_the_unit_to_CF_and_refreshes_the_list()
        {
            await NewBuyer();
            var aptm = await NewUnit("U1");

            // After confirming, the list is searched again so the refreshed status can be checked.
            var shown = Run("tap InternalCheck", "type SearchBar " + _s, "#wait", "tap 1/Confirm", "back", "type SearchBar " + _s, "#wait", "show", "quit");
            Assert.Contains("== ConfirmSchedule ==", After(shown, "tap 1/Confirm"));
            // The toast prints the appointment's LineNo as an integer.
            Assert.Contains($"[toast] Appointment# {aptm.LineNo.ToInteger()} has been confirmed", shown);
            Assert.Contains($"Apartment U1{_s} | Status: CF.", After(shown, "show"));
            Assert.Equal("Confirmed", (await JALRATO.BO.CRM.APTM.GetAPTMAsync(aptm.LineNo)).Status);
            Assert.Equal("CF", (await PRO.GetPROAsync("U1" + _s)).Status);
        }

        [Fact]
        public async Task Declining_a_schedule_cancels_the_appointment_sets_the_unit_to_RS_and_shows_whom_to_call()
        {
            await NewBuyer();
            var aptm = await NewUnit("U1");

            // Decline needs no return to the list; its page is checked directly.
            var shown = Run("tap InternalCheck", "type SearchBar " + _s, "#wait", "tap 1/Decline", "quit");
            var declined = After(shown, "tap 1/Decline");
            Assert.Contains($"[toast] Appointment# {aptm.LineNo.ToInteger()} has been cancelled", declined);
            Assert.Contains("== DeclineSchedule ==", declined);
            // Name and cell phone come from the E001 row that NewBuyer inserts.
            Assert.Contains("Please call Anna Tran 0901234567 to reschedule", declined);
            var cancelled = await JALRATO.BO.CRM.APTM.GetAPTMAsync(aptm.LineNo);
            Assert.Equal("Cancel", cancelled.Status);
            Assert.Contains("Cancel", cancelled.Notes);
            Assert.Equal("RS", (await PRO.GetPROAsync("U1" + _s)).Status);
        }

        [Fact]
        public async Task A_cancellation_takes_the_reason_typed_and_is_refused_without_one()
        {
            await NewBuyer();
            var aptm = await NewUnit("U1");
            var no = aptm.LineNo.ToInteger();

            // The command page runs the cancellation by URL; the first Run and OK has no reason
            // typed and is refused, the second types one.
            var shown = Run("tap SystemSetup", "tap Commands", $"type CmdEditor JALRATO.BO.CRM.CancelAPTM?LineNo={no}", "tap Run", "tap OK",
                "tap Run", "type MemoValue Buyer is abroad", "tap OK", "quit");
            Assert.Contains("[toast] You should enter the comment for the cancellation", shown);
            // The last "tap OK" is the one that carries the reason.
            Assert.Contains($"[toast] Appointment# {no} has been cancelled", After(shown, "tap OK"));
            var cancelled = await JALRATO.BO.CRM.APTM.GetAPTMAsync(aptm.LineNo);
            Assert.Equal("Cancel", cancelled.Status);
            Assert.Contains("Buyer is abroad", cancelled.Notes);
        }

        [Fact]
        public async Task The_buyer_of_a_unit_shows_the_customer_s_details_and_a_new_buyer_an_empty_customer()
        {
            await NewBuyer();
            await NewUnit("U1");
            await NewUnit("U2", pBuyer: "N");                  // its buyer has no customer record yet

            var shown = Run("tap InternalCheck", "type SearchBar " + _s, "#wait", "tap 1/BuyerInfo", "back", "tap 2/BuyerInfo", "quit");
            var buyer = After(shown, "tap 1/BuyerInfo");
            Assert.Contains("== BuyerInfo ==", buyer);
            Assert.Contains($"[entrycell Name] Name: Buyer {_s}", buyer);
            Assert.Contains($"[entrycell Telephone] Telephone: 0909 {_s}", buyer);
            Assert.Contains($"[entrycell Email] Email: buyer{_s}@mail.example", buyer);
            Assert.Contains("[entrycell Nationality] Nationality: Vietnamese", buyer);
            var empty = After(shown, "tap 2/BuyerInfo");
            Assert.Contains("== BuyerInfo ==", empty);
            // The name cell is empty: only spaces follow the label before the line end.
            Assert.Matches(@"\[entrycell Name\] Name: *\r?\n", empty);
        }

        [Fact]
        public async Task Notifications_are_listed_and_reading_one_marks_it_read_and_drops_the_badge()
        {
            // Needs no buyer or unit, only a notification aimed at the signed-in user.
            var noti = await NewNotification();

            var shown = Run("tap InternalCheck", "tap Notification", $"tap Keys ready {_s}", "tap OK", "back", "quit");
            // The count before reading, compared below with the count after going back.
            var before = Badge(After(shown, "tap InternalCheck"));
            var list = After(shown, "tap Notification");
            Assert.Contains("== Notification ==", list);
            Assert.Contains($"Keys ready {_s} | The keys of U1{_s} are ready | Date: {DateTime.Today:dd/MM/yyyy}", list);
            Assert.Contains($"The keys of U1{_s} are ready", After(shown, "tap Keys ready"));
            // The notification is found in the list by its LineNo.
            Assert.True((await NOTIInfoList.GetInfoListAsync(new Dictionary<string, string> { ["DeviceNo"] = "!" })).Single(n => n.LineNo == noti.LineNo).IsRead);
            // Going back from the read notification shows one fewer.
            Assert.Equal(before - 1, Badge(After(shown, "back")));
        }

        [Fact]
        public async Task Both_apartment_lists_open_the_user_profile()
        {
            await NewBuyer();
            await NewUnit("U1");

            var shown = Run("tap InternalCheck", "tap UserProfile", "back", "back", "tap HandoverToCustomer", "type FilterText " + _s, "#wait", "tap 1", "tap UserProfile", "quit");
            // Only the text before the first "back" is searched, so this is the first list's
            // profile page.
            Assert.Contains("== UserProfile ==", After(shown.Substring(0, shown.IndexOf("> back", StringComparison.Ordinal)), "tap UserProfile"));
            Assert.Contains("== ApartmentList ==", After(shown, "tap 1"));
            Assert.Contains("== UserProfile ==", After(shown, "tap UserProfile"));
        }

        [Fact]
        public async Task A_buyer_s_apartments_are_listed_from_the_customers_and_a_confirmation_there_is_logged()
        {
            await NewBuyer();
            var confirmed = await NewUnit("U1");
            var declined = await NewUnit("U2");
            var settings = Settings.GetSettings();
            // A log script run on "ApConfirmed"; the bracketed names in the URL are filled from
            // the confirmed appointment.
            var script = settings.LogScripts.AddNew();
            script.ExecuteOn = "ApConfirmed";
            script.CommandUrl = $"mailto:log{_s}@company.example?subject=Confirmed [PropertyId] for [ClientName]";
            await settings.SaveBOAsync();
            try
            {
                var shown = Run("tap HandoverToCustomer", "type FilterText " + _s, "#wait", "tap 1", "tap 1/Confirm", "back", "tap 2/Reschedule", "back", "quit");
                var customers = After(shown, "show");
                Assert.Contains("[list ListView] 1 item", customers);
                // "2" is the buyer's number of units, both made above.
                Assert.Contains($"[item 1] 2 | Buyer {_s} (C{_s}) | Units: ", customers);
                // The newline keeps this from matching "tap 1/Confirm".
                var units = After(shown, "tap 1\n");
                Assert.Contains("== ApartmentList ==", units);
                Assert.Contains($"[item 1] Apartment U1{_s} | Status: S2. |", units);
                Assert.Contains($"[item 2] Apartment U2{_s} | Status: S2. |", units);
                Assert.Contains($"log{_s}@company.example", After(shown, "tap 1/Confirm"));
                Assert.Contains("== ConfirmSchedule ==", After(shown, "tap 1/Confirm"));
                Assert.Contains("== DeclineSchedule ==", After(shown, "tap 2/Reschedule"));
                // The last "back" returns to the unit list after both actions, so it shows both
                // new statuses.
                Assert.Contains($"Apartment U1{_s} | Status: CF. |", After(shown, "back"));
                Assert.Contains($"Apartment U2{_s} | Status: RS. |", After(shown, "back"));
                Assert.Equal("Confirmed", (await JALRATO.BO.CRM.APTM.GetAPTMAsync(confirmed.LineNo)).Status);
                Assert.Equal("Cancel", (await JALRATO.BO.CRM.APTM.GetAPTMAsync(declined.LineNo)).Status);
            }
            finally
            {
                // Dropped so the settings are read again from the store before cleanup.
                Settings.InvalidateCache();
                settings = Settings.GetSettings();
                foreach (var s in settings.LogScripts.Where(l => l.CommandUrl.Contains(_s)).ToList()) settings.LogScripts.Remove(s);
                settings.HandOverDatesCriteria = "";          // a removed script alone does not make the settings dirty
                settings.HandOverDatesCriteria = "+30";
                await settings.SaveBOAsync();
            }
        }

        [Fact]
        public async Task The_customer_list_opens_the_buyer_info_of_the_tapped_customer()
        {
            await NewBuyer();
            await NewUnit("U1");
            // The first run signs in online and exits, which copies the user's hash to the device.
            Run("tap Exit", "quit");                                   // Anna has signed in on this device once
            Assert.StartsWith("pbkdf2$", (string)Local("SELECT PASSWORD_HASH FROM pbs_OD WHERE OD_CODE = 'ANNA'")); // and the device keeps a stretched hash of her password
            var screen = new HandOverStatus();                         // and pinned the hand-over to work offline
            screen.SetParameters(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Purchaser"] = "C" + _s });
            await screen.LoadAsync();
            // Pins this buyer's one hand-over so its data is on the device.
            await screen.ItemsSource.Cast<UnitHandOver>().Single().PinToOfflineDBAsync();

            // A user name that is not an e-mail address signs in against the local copy; the empty
            // line is one blank input.
            var shown = Run("tap Exit", "type \"Enter User Name\" ANNA", "type \"Enter Your Password\" Anna#2024", "tap SignIn", "", "tap Customers", $"tap Buyer {_s}", "back", "back", "tap Exit", "quit");
            var customers = After(shown, "tap Customers");
            Assert.Contains("== Customer (CRM) ==", customers);
            Assert.Contains($"[item 1] C{_s} - C{_s}. Buyer {_s}. 0909 {_s}", customers);
            var buyer = After(shown, $"tap Buyer {_s}");
            Assert.Contains("== BuyerInfo ==", buyer);
            Assert.Contains($"[entrycell Name] Name: Buyer {_s}", buyer);
            Assert.Contains($"[entrycell Email] Email: buyer{_s}@mail.example", buyer);
        }

        [Fact]
        public async Task The_settings_saved_by_url_on_the_command_page_set_the_apartment_list_s_dates_and_unit_caption()
        {
            await NewBuyer();
            await NewUnit("U1");                                       // its appointment is in two days
            // The {0} receives the settings' values, sent with an Update action.
            const string save = "type CmdEditor JALRATO.BO.RE.Settings?{0}&$Action=Update";
            try
            {
                var shown = Run("tap SystemSetup", "tap Commands", string.Format(save, "HandOverDatesCriteria=+1"), "tap Run", "back", "tap InternalCheck", "back",
                    "tap SystemSetup", "tap Commands", string.Format(save, "HandOverDatesCriteria=+3&HandoverUnitCaption==[Caption] + ' (' + [PropertyId] + ')'"), "tap Run", "back",
                    "tap InternalCheck", "quit");
                // lists[1] follows the first open with a one-day range, which excludes the
                // appointment two days ahead; lists[2] follows the three-day range and the caption
                // expression.
                var lists = shown.Split("> tap InternalCheck");
                Assert.DoesNotContain($"Apartment U1{_s}", lists[1]);
                Assert.Contains($"Apartment U1{_s} (U1{_s}) | Status: S2.", lists[2]);
            }
            finally
            {
                var settings = Settings.GetSettings();                 // the other tests' list: the next 30 days, the units' own captions
                settings.HandOverDatesCriteria = "+30";
                // Restored to empty, so units show their own captions again.
                settings.HandoverUnitCaption = "";
                if (settings.IsDirty) await settings.SaveBOAsync();
            }
        }
    }
}
