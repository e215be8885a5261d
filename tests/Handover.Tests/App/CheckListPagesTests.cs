/*
 * Runs the check list pages end to end through the text host. Each test first stores a sold unit
 * with a profile of three check items, a generated check list and an appointment, then feeds the
 * signed-in app a script of host commands. Afterwards it checks the printed pages and reloads the
 * stored objects. Run adds the sign-in lines in front and "quit" at the end, and wraps the script
 * in UrlLines so that "url X" lines open pages through the app's URL service. Before and after
 * each run it removes Application subscribers from the MessagingCenter. After cuts the output
 * between commands, and Item and AppointmentStatus read back what the app saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using JALRATO;
using JALRATO.BO.CRM;
using JALRATO.BO.RE;
using JALRATO.Database;
using JALRATO.SmartData;
using Xunit;
using HOCHI = JALRATO.BO.RE.HOCHI;
using APTM = JALRATO.BO.RE.APTM;
using Settings = JALRATO.BO.RE.Settings;
using UnitHandOver = JALRATO.BO.RE.HandOverStatus.UnitHandOver;

namespace Handover.Tests.App
{
    /// <summary>The check list pages (internal round, round with the buyer, defects with photos, done pages, pending work orders) run in the app through the host.</summary>
    public class CheckListPagesTests : IDisposable
    {
        /// <summary>
        /// Eight upper-case hex characters from a new GUID, used in every code this test writes
        /// (HOP, SEQ, C, U and report codes), so rows left by other tests or earlier runs in the
        /// same database never clash.
        /// </summary>
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        private readonly string _oldData = Environment.GetEnvironmentVariable("HANDOVER_DATA");

        public CheckListPagesTests()
        {
            JALRATO.Cache.ModuleRegister.CheckIn();
            // The earlier value was already captured in _oldData, because field initializers run
            // before the constructor body; Dispose puts it back.
            Environment.SetEnvironmentVariable("HANDOVER_DATA", Path.Combine(Path.GetTempPath(), "handover-app-" + Guid.NewGuid().ToString("N")));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HANDOVER_DATA", _oldData);
        }

        /// <summary>
        /// Put in front of every script, so the test lines start on the page reached after a
        /// successful sign-in.
        /// </summary>
        private static readonly string[] SignIn = { "type \"Enter User Name\" anna@company.example", "type \"Enter Your Password\" Anna#2024", "tap SignIn" };

        /// <summary>
        /// Runs the app on the host after signing in; a line "url X" opens the page X through the app's URL service, as a tap
        /// on the apartment list does (the host is then told to "show" the page).
        /// </summary>
        private static string Run(params string[] pLines)
        {
            // Done before the run so this run's app is the only Application subscriber, and again
            // in finally so the next test is clean even when the host throws.
            ForgetEarlierApps();
            try
            {
                // The script is sign-in, then the test's lines, then "quit", which ends the host's
                // loop.
                return AppHostTests.Run(new UrlLines(SignIn.Concat(pLines).Concat(new[] { "quit" })),
                    new Handover.Host.TextHost(() => new Handover.App()) { SettleTime = TimeSpan.FromSeconds(1) });
            }
            finally
            {
                ForgetEarlierApps();
            }
        }

        /// <summary>
        /// The apps of earlier runs in this process are still subscribed to the app's messages (the message center keeps its
        /// subscribers, and a phone has one app): they would open and close this run's pages a second time.
        /// </summary>
        private static void ForgetEarlierApps()
        {
            // Reads MessagingCenter's private "_subs" dictionary by reflection; if Xamarin.Forms
            // names the field differently, GetField returns null and this line throws
            // NullReferenceException.
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var subscriptions = (System.Collections.IDictionary)typeof(Xamarin.Forms.MessagingCenter).GetField("_subs", flags).GetValue(Xamarin.Forms.MessagingCenter.Instance);
            // Each value is a list of subscriptions, and each subscription's "Subscriber" field
            // holds the object that subscribed. The loop walks backwards so RemoveAt never shifts
            // an entry that has not been visited yet.
            foreach (System.Collections.IList list in subscriptions.Values)
                for (int i = list.Count - 1; i >= 0; i--)
                    if (list[i].GetType().GetField("Subscriber").GetValue(list[i]) is Xamarin.Forms.Application) list.RemoveAt(i);
        }

        /// <summary>The input lines; "url X" is run on the app's UI thread through its URL service and read as "show".</summary>
        private sealed class UrlLines : TextReader
        {
            /// <summary>
            /// Filled once at construction; each ReadLine call takes one line, in order.
            /// </summary>
            private readonly System.Collections.Generic.Queue<string> _lines;
            public UrlLines(System.Collections.Generic.IEnumerable<string> pLines) { _lines = new System.Collections.Generic.Queue<string>(pLines); }

            public override string ReadLine()
            {
                // A null line marks the end of input to the host, as a real reader does once it is
                // exhausted.
                if (_lines.Count == 0) return null;
                var line = _lines.Dequeue();
                // Plain commands pass through unchanged; only lines starting with "url " are
                // rewritten.
                if (!line.StartsWith("url ")) return line;
                var url = line.Substring(4);
                // Echoed with the "> " prefix the host prints before other commands, so After can
                // find the url line in the output.
                Console.Out.WriteLine("> " + line);
                // Queued on the UI thread and not awaited, so ReadLine returns at once. The page
                // the URL opens is then printed by the "show" returned below.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await JALRATO.Services.UI.RunURLService.RunAsync(new CmdArg(url)));
                return "show";
            }
        }

        /// <summary>A unit (status S1) sold to a buyer, with a profile of check items in two groups, its check list and an appointment.</summary>
        private async Task<(HOCHK HandOver, APTM Appointment)> NewUnitWithCheckList(string pStatus = "S1")
        {
            // the corrective work orders are numbered by the type's sequence (other tests leave another type in the settings)
            Settings.InvalidateCache();
            // Read after the cache is dropped, so a type saved by another test is seen; it is
            // saved only when it differs.
            var settings = Settings.GetSettings();
            if (settings.CorrectiveWOType != "CORWO")
            {
                settings.CorrectiveWOType = "CORWO";
                await settings.SaveBOAsync();
            }
            // The profile's Sequence names the sequence row inserted below.
            var hop = await HOP.NewHOPAsync("HOP" + _s);
            hop.Description = "Apartments";
            hop.Duration = "1:30";
            hop.Sequence = "SEQ" + _s;
            // Item line numbers and Sorting take the count right after AddNew, giving 1, 2 and 3.
            // The page lists a header row for each group, so the rows are Entrance 1, Doors 2,
            // Keys 3, Kitchen 4 and Sink 5; that is why the scripts tap 2, 3 and 5.
            foreach (var (group, text) in new[] { ("Entrance", "Doors"), ("Entrance", "Keys"), ("Kitchen", "Sink") })
            {
                var item = hop.CheckItems.AddNew();
                item.LineNo = item.Sorting = hop.CheckItems.Count.ToString();
                item.Group = group;
                item.Description = text;
            }
            await hop.SaveBOAsync();
            // Written with raw SQL: a row with the 'HO-' prefix, number length 4 and last number
            // 0, under the code given to the profile's Sequence.
            await SQLCommander.RunInsertUpdateAsync($"INSERT INTO pbs_SEQ_DEMO (CODE, PREFIX, NUMBER_LENGTH, LAST_NO) VALUES ('SEQ{_s}', 'HO-', 4, 0)");
            var cus = await CUS.NewCUSAsync("C" + _s);
            cus.Name = "Buyer " + _s;
            await cus.SaveBOAsync();
            var unit = await PRO.NewPROAsync("U" + _s);
            unit.Caption = "Apartment " + _s;
            unit.Purchaser = "C" + _s;
            // AnalP9 holds the profile code, and the buyer is the customer saved just above.
            unit.AnalP9 = "HOP" + _s;
            // Status is S1 for the internal round and CF for the round with the buyer.
            unit.Status = pStatus;
            await unit.SaveBOAsync();

            // The check list is generated from the unit's hand-over record, dated today.
            var ho = await HOCHK.GenerateHOAsync(UnitHandOver.GetUnitHandOverFor(PROInfoList.GetPROInfo("U" + _s)), new SmartDate(DateTime.Today).Text);
            // A reference is taken before the first save; the object is then reloaded by LineNo,
            // so its CheckItems are the stored rows that Item looks up.
            await ((JALRATO.Interfaces.ISupportAutoReference)ho).TakeNextReferenceAsync();
            ho = await HOCHK.GetHOCHKAsync(((HOCHK)await ho.SaveBOAsync()).LineNo);

            // The appointment points at the unit, buyer and check list. Its status "Appointment"
            // is what the tests expect to turn into "Done" after Submit.
            var aptm = await APTM.NewAPTMAsync("");
            aptm.ApDate = new SmartDate(DateTime.Today).Text;
            aptm.PropertyId = "U" + _s;
            aptm.FromTime = "09:30";
            aptm.ToTime = "11:00";
            aptm.CustomerId = "C" + _s;
            aptm.HandOverId = ho.LineNo;
            aptm.Status = "Appointment";
            aptm = (APTM)await aptm.SaveBOAsync();
            return (ho, aptm);
        }

        /// <summary>
        /// The file holds plain text under a .jpg name; the script types its path after "tap
        /// PickPhoto".
        /// </summary>
        private string Photo()
        {
            var file = Path.Combine(Path.GetTempPath(), "defect" + _s + ".jpg");
            File.WriteAllText(file, "photo " + _s);
            return file;
        }

        /// <summary>What was printed from the last time the command was given to the next command.</summary>
        private static string After(string pShown, string pCommand)
        {
            // LastIndexOf picks the last time a command was given, so a command repeated in a
            // script is judged by its final run.
            var from = pShown.LastIndexOf("> " + pCommand, StringComparison.Ordinal);
            Assert.True(from >= 0, pCommand + " not given");
            // The search starts at the end of the command's own line, then looks for the next "\n>
            // ", which is where the following command begins. When no command follows, the rest of
            // the output is returned.
            var next = pShown.IndexOf("\n> ", pShown.IndexOf('\n', from), StringComparison.Ordinal);
            return next < 0 ? pShown.Substring(from) : pShown.Substring(from, next - from);
        }

        /// <summary>
        /// Single throws when no item, or more than one item, has that name. The item is reloaded
        /// from storage so changes made by the app are seen.
        /// </summary>
        private async Task<HOCHI> Item(HOCHK pHandOver, string pName) =>
            await HOCHI.GetHOCHIAsync(pHandOver.CheckItems.Cast<HOCHI>().Single(i => i.CheckItem == pName).LineNo);

        /// <summary>
        /// Read back from storage after the run, so the status the app saved is compared.
        /// </summary>
        private static async Task<string> AppointmentStatus(APTM pAppointment) => (await JALRATO.BO.CRM.APTM.GetAPTMAsync(pAppointment.LineNo)).Status;

        [Fact]
        public async Task The_internal_round_lists_the_items_by_group_marks_them_and_when_all_are_ok_the_unit_goes_to_round_2_and_the_appointment_is_done()
        {
            // Sink is completed and then un-completed, so the first Submit is refused with one
            // unchecked item; after Sink is completed again, the second Submit goes through.
            var (ho, aptm) = await NewUnitWithCheckList();

            // as the apartment list opens it (EApartment.OpenCheckList)
            var shown = Run($"url Handover.Functions.ECheckList? LineNo={ho.LineNo}&AppointmentNo ={aptm.LineNo}",
                "tap 2/Complete", "tap 3/Complete", "tap 5/Complete", "tap 5/EUnComplete", "tap Submit", "", "tap 5/Complete", "tap Submit");

            var list = After(shown, "show");
            Assert.Contains("== ECheckList ==", list);
            Assert.Contains($"[label] Apartment {_s}", list);
            Assert.Contains("[item 1] Entrance 2 Items", list);
            Assert.Contains("[item 2] Doors  [imagebutton Complete]  [imagebutton CorrectiveWO]", list);
            Assert.Contains("[item 4] Kitchen 1 Items", list);
            // After takes the last "tap 5/Complete", so this shows the row once Sink is completed,
            // with EUnComplete on offer.
            Assert.Contains("[item 5] Sink  [imagebutton Complete]  [imagebutton EUnComplete]  [imagebutton CorrectiveWO]", After(shown, "tap 5/Complete"));
            Assert.Contains("[item 5] Sink  [imagebutton Complete]  [imagebutton CorrectiveWO]", After(shown, "tap 5/EUnComplete"));
            Assert.Contains("There are 1 unchecked item(s)", shown);
            Assert.Contains("== DoneRound1 ==", After(shown, "tap Submit"));
            Assert.Contains("[label] Handover successfully, thank you!", After(shown, "tap Submit"));

            // With every item Done, the unit moves from S1 to R2. Status stays "" on the items
            // because this round sets only InternalStatus.
            Assert.Equal("R2", (await PRO.GetPROAsync("U" + _s)).Status);
            Assert.Equal(("Done", ""), ((await Item(ho, "Doors")).InternalStatus, (await Item(ho, "Doors")).Status));
            Assert.Equal("Done", (await Item(ho, "Sink")).InternalStatus);
            Assert.Equal("Done", await AppointmentStatus(aptm));
        }

        [Fact]
        public async Task An_item_not_ok_gets_a_defect_report_with_a_photo_that_is_amended_and_the_round_ends_with_the_unit_in_defect()
        {
            var (ho, aptm) = await NewUnitWithCheckList();
            var photo = Photo();

            var shown = Run($"url Handover.Functions.ECheckList?LineNo={ho.LineNo}&AppointmentNo={aptm.LineNo}",
                "tap 2/Complete", "tap 3/Complete",
                "tap 5/CorrectiveWO", "type DetailsInfo Tap leaks", "tap PickPhoto", photo, "tap Save",
                "tap 5/CorrectiveWO", "type DetailsInfo Tap leaks under the sink", "tap Save",
                "tap Submit");

            // The second "tap 5/CorrectiveWO" opens the report saved by the first, so its editor
            // still shows the first text.
            var defect = After(shown, "tap 5/CorrectiveWO");
            var sink = await Item(ho, "Sink");
            Assert.NotEqual("", sink.WoNum);
            Assert.Equal(("Corrective", true), (sink.InternalStatus, sink.IsInternalWo));
            Assert.Contains("[entry] 3.Kitchen.Sink", shown);
            Assert.Contains("[picker Select checking phase] Internal", shown);
            Assert.Contains("[list PhotoLinks] 1 item", After(shown, "tap PickPhoto"));
            // saved: back on the list, the item shows its work order (the red hammer), which opens to be amended
            Assert.Contains("[item 5] Sink  [imagebutton Complete]  [imagebutton CorrectiveWO]  [imagebutton CorrectiveWO]", After(shown, "tap Save"));
            Assert.Contains($"== Defect# {sink.WoNum} ==", defect);
            Assert.Contains("[editor DetailsInfo] Tap leaks", defect);

            var frep = await JALRATO.BO.EAM.FREP.GetFREPAsync(sink.WoNum);
            // The report keeps the last saved text, the unit code as Location, "Internal" as NcWo9
            // and the item's LineNo.
            Assert.Equal(("Tap leaks under the sink", "U" + _s, "Internal", sink.LineNo), (frep.Observation, frep.Location, frep.NcWo9, frep.CheckItemNo));
            // One attachment, from the one photo picked before the first save.
            Assert.Single(frep.Attachments);

            Assert.Contains("== DefectRound1 ==", After(shown, "tap Submit"));
            Assert.Contains("[label] We are on it, thank you!", After(shown, "tap Submit"));
            // One corrective item ends the round with the unit in D1 rather than R2.
            Assert.Equal("D1", (await PRO.GetPROAsync("U" + _s)).Status);
            Assert.Equal("Done", await AppointmentStatus(aptm));
        }

        [Fact]
        public async Task The_round_with_the_buyer_checks_and_resets_items_records_a_defect_and_ends_with_the_unit_in_defect()
        {
            // Status CF, and the round is opened on CheckList rather than ECheckList.
            var (ho, aptm) = await NewUnitWithCheckList("CF");
            var shown = Run($"url Handover.Functions.CheckList?LineNo={ho.LineNo}&AppointmentNo={aptm.LineNo}",
                "tap 2/Complete", "tap 3/Complete", "tap 3/UnComplete", "tap 3/Complete",
                "tap 5/CorrectiveWO", "type DetailsInfo Sink is scratched", "tap Save",
                "tap Submit");

            var keys = await Item(ho, "Keys");
            var list = After(shown, "show");
            Assert.Contains("== CheckList ==", list);
            Assert.Contains("[item 1] Entrance 2 Items", list);
            // Here each button carries the item's LineNo in its query.
            Assert.Contains($"[item 3] Keys  [imagebutton Complete?LineNo={keys.LineNo}]  [imagebutton CorrectiveWO?LineNo={keys.LineNo}]", list);
            Assert.Contains($"[item 3] Keys  [imagebutton Complete?LineNo={keys.LineNo}]  [imagebutton UnComplete?LineNo={keys.LineNo}]", After(shown, "tap 3/Complete"));
            Assert.Contains($"[item 3] Keys  [imagebutton Complete?LineNo={keys.LineNo}]  [imagebutton CorrectiveWO?LineNo={keys.LineNo}]", After(shown, "tap 3/UnComplete"));
            Assert.Contains("[picker Select checking phase] WithClient", After(shown, "tap 5/CorrectiveWO"));
            Assert.Contains("== DefectRound2 ==", After(shown, "tap Submit"));

            // The round with the buyer sets Status and leaves InternalStatus "", the reverse of
            // the internal round.
            Assert.Equal(("Done", ""), (keys.Status, keys.InternalStatus));
            var sink = await Item(ho, "Sink");
            // A defect in this round sets both statuses to Corrective, with IsInternalWo false.
            Assert.Equal(("Corrective", "Corrective", false), (sink.Status, sink.InternalStatus, sink.IsInternalWo));
            Assert.Equal("Sink is scratched", (await JALRATO.BO.EAM.FREP.GetFREPAsync(sink.WoNum)).Observation);
            Assert.Equal("D2", (await PRO.GetPROAsync("U" + _s)).Status);
            Assert.Equal("Done", await AppointmentStatus(aptm));
        }

        [Fact]
        public async Task The_pending_work_orders_of_a_unit_are_listed_and_one_opens_its_defect_report()
        {
            var (ho, aptm) = await NewUnitWithCheckList();
            // "back" leaves the check list before the pending work orders of the unit are opened
            // by URL.
            var shown = Run($"url Handover.Functions.ECheckList?LineNo={ho.LineNo}&AppointmentNo={aptm.LineNo}",
                "tap 5/CorrectiveWO", "type DetailsInfo Tap leaks", "tap Save", "back",
                $"url Handover.Functions.PendingWOs?PropertyCode=U{_s}", "tap 1");
            var sink = await Item(ho, "Sink");

            // The row shows the count, the caption with the unit code, and the report numbers.
            Assert.Contains($"[item 1] 1 | Apartment {_s} (U{_s}) | WOs:{sink.WoNum}", After(shown, "show"));
            Assert.Contains($"== Defect# {sink.WoNum} ==", After(shown, "tap 1"));
            Assert.Contains("[editor DetailsInfo] Tap leaks", After(shown, "tap 1"));
        }

        [Fact]
        public async Task Corrective_tasks_of_a_unit_with_two_work_orders_list_only_its_two_reports_and_one_opens()
        {
            var (ho, _) = await NewUnitWithCheckList();
            // FX is stored for another unit (code X plus the suffix) and is linked to no item. The
            // list below must leave it out, because it filters on the unit code.
            foreach (var (report, unit, item) in new[] { ("F1", "U", "Doors"), ("F2", "U", "Sink"), ("FX", "X", "") })   // FX: another unit's report
            {
                var frep = await JALRATO.BO.EAM.FREP.NewFREPAsync(report + _s);
                frep.WorkType = "CORWO";
                frep.Location = unit + _s;
                frep.Observation = item + " to mend";
                await frep.SaveBOAsync();
                // Only F1 and F2 are linked to items.
                if (item == "") continue;
                var hochi = await Item(ho, item);
                // Each linked item gets the report as WoNum, and its internal status is reset to
                // Corrective.
                hochi.WoNum = report + _s;
                await hochi.SaveBOAsync();
                await hochi.ResetInternalStatusAsync("Corrective");
            }

            // The list is filtered by the unit code and printed again with "show". "tap 1" opens
            // the unit's reports, and "tap 2" opens the second report.
            var shown = Run("tap CorrectiveTasks", "type FilterText U" + _s, "show", "tap 1", "tap 2");
            Assert.Contains($"[item 1] 2 | Apartment {_s} (U{_s}) | WOs:F1{_s},F2{_s}", After(shown, "show"));
            var reports = After(shown, "tap 1");
            Assert.Contains("[list AList] 2 items", reports);
            Assert.Contains($"[item 1] F1{_s}", reports);
            Assert.Contains($"[item 2] F2{_s}", reports);
            // The second report in the list is F2, the one linked to Sink.
            Assert.Contains($"== Defect# F2{_s} ==", After(shown, "tap 2"));
            Assert.Contains("[editor DetailsInfo] Sink to mend", After(shown, "tap 2"));
        }
    }
}
