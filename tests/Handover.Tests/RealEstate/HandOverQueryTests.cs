/*
 * Integration tests for the real-estate hand-over screens: hand-over status, customer list, check
 * list, booking summary, person time slots, appointment generation and pending work orders. Each
 * test instance takes a short random suffix _s and appends it to every code it creates, then
 * narrows results by that suffix so it can run against a shared database. The helpers must run in
 * order: NewProfileAndBuyer creates the profile, sequence, buyer and hand-over person that units,
 * check lists, appointments and time tables refer to by code. The Recorder installed per instance
 * captures the messages, URLs and command arguments the screens raise, and the tests assert on
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.BO.CRM;
using JALRATO.BO.RE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.SmartData;
using Xunit;
using static Handover.Tests.Scripts;
using static Handover.Tests.Filters;
using APTM = JALRATO.BO.RE.APTM;
using APTMInfoList = JALRATO.BO.RE.APTMInfoList;
using Settings = JALRATO.BO.RE.Settings;
using UnitHandOver = JALRATO.BO.RE.HandOverStatus.UnitHandOver;

namespace Handover.Tests.RealEstate
{
    /// <summary>The query screens (and the pending work orders): hand-over status, customers, check list, bookings, planning.</summary>
    public class HandOverQueryTests
    {
        /// <summary>
        /// The first eight hex digits of a new GUID, upper-cased; xUnit builds a new instance for
        /// each test, so every test gets its own suffix.
        /// </summary>
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        /// <summary>
        /// Installed at construction, so it captures everything the test triggers.
        /// </summary>
        private readonly Recorder _alerts = Recorder.Install();

        public HandOverQueryTests()
        {
            JALRATO.Cache.ModuleRegister.CheckIn();
        }

        /// <summary>
        /// Moves forward one day at a time from today plus pFromToday until Calendar.IsWorkingDay
        /// accepts the date; if that day is not a working day, the day after is tried, and so on.
        /// </summary>
        private static DateTime WorkingDay(int pFromToday)
        {
            var date = DateTime.Today.AddDays(pFromToday);
            while (!JALRATO.Calendar.IsWorkingDay(date)) date = date.AddDays(1);
            return date;
        }

        /// <summary>The profile HOP (Doors, Keys; 1:30; sequence with HO-0042 next), the buyer C and the hand-over person HP.</summary>
        private async Task NewProfileAndBuyer()
        {
            var hop = await HOP.NewHOPAsync("HOP" + _s);
            hop.Description = "Apartments";
            hop.Duration = "1:30";
            hop.Sequence = "SEQ" + _s;
            foreach (var text in new[] { "Doors", "Keys" })
            {
                var item = hop.CheckItems.AddNew();
                // LineNo and Sorting both take the count after AddNew, giving "1" for Doors and
                // "2" for Keys.
                item.LineNo = item.Sorting = hop.CheckItems.Count.ToString();
                item.Description = text;
            }
            await hop.SaveBOAsync();
            // With prefix HO-, a length of 4 and LAST_NO 41, the tests expect the first reference
            // taken to be HO-0042 and the next to be HO-0043.
            await SQLCommander.RunInsertUpdateAsync($"INSERT INTO pbs_SEQ_DEMO (CODE, PREFIX, NUMBER_LENGTH, LAST_NO) VALUES ('SEQ{_s}', 'HO-', 4, 41)");
            var cus = await CUS.NewCUSAsync("C" + _s);
            cus.Name = "Buyer " + _s;
            await cus.SaveBOAsync();
            var person = await HandOverPerson.NewHandOverPersonAsync("HP" + _s);
            person.Name = "Anna";
            await ((IEditable)person).SaveBOAsync();
        }

        /// <summary>A unit sold to the buyer, with the profile and the hand-over person in charge.</summary>
        private async Task NewUnit(string pUnit, string pStatus = "S1")
        {
            // The unit ties the data together: Purchaser is the buyer, AnalP9 the profile and
            // PLegalRep the hand-over person. The status defaults to S1.
            var unit = await PRO.NewPROAsync(pUnit + _s);
            unit.Caption = "Apartment " + pUnit;
            unit.Purchaser = "C" + _s;
            unit.AnalP9 = "HOP" + _s;
            unit.PLegalRep = "HP" + _s;
            unit.Status = pStatus;
            await unit.SaveBOAsync();
        }

        /// <summary>The unit's check list, made from its profile, numbered and saved.</summary>
        private async Task<HOCHK> NewCheckList(string pUnit, DateTime? pDate = null)
        {
            // Generates the check list from the unit's hand-over row for the given date (today if
            // none) and takes the next number from the profile's sequence. It then saves and
            // reloads the list by LineNo, so callers get it as stored, with its check items.
            var ho = await HOCHK.GenerateHOAsync(UnitHandOver.GetUnitHandOverFor(PROInfoList.GetPROInfo(pUnit + _s)), new SmartDate(pDate ?? DateTime.Today).Text);
            await ((ISupportAutoReference)ho).TakeNextReferenceAsync();
            return await HOCHK.GetHOCHKAsync(((HOCHK)await ho.SaveBOAsync()).LineNo);
        }

        private async Task<APTM> NewAppointment(string pUnit, DateTime pDate, string pFrom, string pTo, string pHandOver = "")
        {
            // By default pHandOver is empty, which leaves the appointment unlinked to any check
            // list.
            var aptm = await APTM.NewAPTMAsync("");
            aptm.ApDate = new SmartDate(pDate).Text;
            aptm.PropertyId = pUnit + _s;
            aptm.EmplCode = "HP" + _s;
            aptm.FromTime = pFrom;
            aptm.ToTime = pTo;
            aptm.CustomerId = "C" + _s;
            aptm.HandOverId = pHandOver;
            aptm.Status = "Appointment";
            return (APTM)await aptm.SaveBOAsync();
        }

        /// <summary>The hand-over person's working-day time table from the date on (08:00 to 17:00 in slots of 1:30).</summary>
        private async Task NewTimeTable(DateTime pFrom)
        {
            var table = await TIMETBL.NewTIMETBLAsync("0");
            table.HandoverPerson = "HP" + _s;
            table.DayType = "W";
            table.EffectiveDate = new SmartDate(pFrom).Text;
            // Slots are generated before saving; 08:00 to 17:00 is nine hours, which in slots of
            // 1:30 gives six slots a day, the count asserted by the booking tests.
            await RunScript(table, "GenerateTimeSlots");
            await table.SaveBOAsync();
        }

        [Fact]
        public async Task The_hand_overs_of_the_selected_sold_units_are_generated_from_their_profile_and_numbered()
        {
            await NewProfileAndBuyer();
            await NewUnit("U1");
            await NewUnit("U2");
            var screen = new HandOverStatus();
            screen.SetParameters(F("Purchaser", "C" + _s));
            await screen.LoadAsync();
            Assert.Equal(new[] { "U1" + _s, "U2" + _s }, screen.ItemsSource.Cast<UnitHandOver>().Select(u => u.PropertyId).OrderBy(u => u));

            // Selects every loaded row. The script is then expected to raise exactly one
            // TransferIn command for HOCHK that carries the generated list.
            screen.UpdateSelectedLines(screen.ItemsSource);
            await RunScript(screen, "GenerateHandOvers");
            var cmd = _alerts.Args.Single();
            Assert.Equal(("JALRATO.BO.RE.HOCHK", "TransferIn"), (cmd.ShortCut, cmd.Action));
            foreach (var ho in (List<HOCHK>)cmd._bo)          // as the page the hand-overs are transferred to saves them
            {
                await ((ISupportAutoReference)ho).TakeNextReferenceAsync();
                await ho.SaveBOAsync();
            }

            // Invalidated so the reload shows the saved hand-over numbers instead of the earlier
            // result.
            screen.InvalidateCache();
            await screen.LoadAsync();
            var rows = screen.ItemsSource.Cast<UnitHandOver>().OrderBy(u => u.PropertyId).ToList();
            // Two units took two numbers in a row from the sequence, 42 and 43.
            Assert.Equal(new[] { "HO-0042", "HO-0043" }, rows.Select(u => u.HandOverNo).OrderBy(n => n));
            foreach (var row in rows)
                Assert.Equal(new[] { "Doors", "Keys" }, (await HOCHK.GetHOCHKAsync(row.LineNo)).CheckItems.Select(i => i.CheckItem));

            screen.UserSelectItem(rows[0]);           // a unit that has its hand-over already: not made again
            await RunScript(screen, "GenerateHandOvers");
            // Still a single recorded command: the second run raised no new transfer.
            Assert.Single(_alerts.Args);
            Assert.Contains(_alerts.Messages, m => m.Contains("already created for the property U1" + _s));
        }

        [Fact]
        public async Task Units_awaiting_hand_over_show_their_appointment_and_buyer_to_the_admin_only_and_log_their_events()
        {
            await NewProfileAndBuyer();
            var status = await HOStatus.NewHOStatusAsync("ST" + _s);
            status.Description = "Waiting for the buyer";
            await ((IEditable)status).SaveBOAsync();
            await NewUnit("U1", "ST" + _s);
            await NewUnit("U2", "CF");
            var ho = await NewCheckList("U1");
            var date = DateTime.Today.AddDays(2);
            await NewAppointment("U1", date, "09:30", "11:00", ho.LineNo);
            await NewAppointment("U2", date, "14:00", "15:30");
            var settings = Settings.GetSettings();
            // The current admin is kept so the finally block can restore it, and the script added
            // here is removed there by its URL ending in _s.
            var (admin, script) = (settings.HandoverAdmin, settings.LogScripts.AddNew());
            settings.HandoverAdmin = "ADM" + _s;
            script.ExecuteOn = "ApConfirmed";
            // [PropertyId] and [ClientName] are filled from the row, as the URL asserted further
            // down shows.
            script.CommandUrl = "JALRATO.BO.CRM.CRMLOG?Unit=[PropertyId]&Buyer=[ClientName]&Run=" + _s;
            await settings.SaveBOAsync();
            Ctx.UserInfo.SetInfo("EmplCode", "E" + _s);
            // The user's group equals HandoverAdmin, so the admin sees the unit even though it is
            // not the person in charge.
            Ctx.UserInfo.SetInfo("UserGroup", "ADM" + _s);
            try
            {
                var screen = new HandOverStatus();
                var day = new SmartDate(date).DBValue;
                // U2 has status CF, so only U1 matches the status filter; both appointments fall
                // on the one-day date range.
                screen.SetParameters(F("Purchaser", "<>!", "Dates", $"<<{day}..{day}", "Status", "ST" + _s, "PropertyId", "*" + _s));
                await screen.LoadAsync();
                var row = screen.ItemsSource.Cast<UnitHandOver>().Single();
                Assert.Equal(("Apartment U1", "ST" + _s + ". Waiting for the buyer", new SmartDate(date).Text, "09:30", "11:00", "Buyer " + _s, "HO-0042", "HP" + _s),
                    (row.Caption, row.StatusDesc, row.AppointmentDate, row.From, row.To, row.ClientName, row.HandOverNo, row.PersonInCharge));

                Ctx.UserInfo.SetInfo("UserGroup", "STAFF");       // not the admin, and not the person in charge
                screen.InvalidateCache();
                await screen.LoadAsync();
                Assert.Empty(screen.ItemsSource);
                // The message reports that the user could see none of the one unit found.
                Assert.Contains($"Employee E{_s} can access 0/1 units", _alerts.Messages);

                // Builds the same row straight from the check list, without the screen, and it
                // gives the same unit, buyer and number.
                var offline = UnitHandOver.GetUnitHandOverFor(await HOCHKInfoList.GetHOCHKInfoAsync(ho.LineNo));
                Assert.Equal(("U1" + _s, "Buyer " + _s, "HO-0042"), (offline.PropertyId, offline.ClientName, offline.HandOverNo));

                // Runs the log script registered for ApConfirmed against the row, which records
                // the URL with its placeholders filled.
                await HandOverStatus.ExecuteLoggingAsync("ApConfirmed", row);
                Assert.Contains($"JALRATO.BO.CRM.CRMLOG?Unit=U1{_s}&Buyer=Buyer {_s}&Run={_s}", _alerts.Args.Select(a => a.Url));
            }
            finally
            {
                Ctx.UserInfo.SetInfo("EmplCode", "");
                Ctx.UserInfo.SetInfo("UserGroup", "");
                settings = Settings.GetSettings();
                settings.HandoverAdmin = admin;
                // ToList takes a copy first, so removing entries does not change the list being
                // enumerated.
                foreach (var s in settings.LogScripts.Where(l => l.CommandUrl.EndsWith(_s)).ToList()) settings.LogScripts.Remove(s);
                await settings.SaveBOAsync();
            }
        }

        [Fact]
        public async Task Customers_are_listed_with_their_hand_overs_and_checked_items_of_one_are_completed()
        {
            await NewProfileAndBuyer();
            await NewUnit("U1");
            await NewUnit("U2");
            var ho = await NewCheckList("U1");
            await NewCheckList("U2");

            var customers = new CustomerHandover();
            customers.SetParameters(new Dictionary<string, string>());
            // Only this test's buyer is checked; two check lists give 2 hand-overs, and Units
            // lists the units separated by commas.
            var mine = (await customers.GetBOListAsync()).Cast<CustomerHandover.CustomerHO>().Single(c => c.CustomerId == "C" + _s);
            Assert.Equal(("Buyer " + _s, 2), (mine.Customer, mine.Handovers));
            Assert.Equal(new[] { "U1" + _s, "U2" + _s }, mine.Units.Split(',').OrderBy(u => u));
            var page = new Handover.ViewModel.CustomerHOVM();
            // The indicator is taken before reloading, so the same instance can be checked after
            // the load.
            var indicator = page.AI;
            await page.ReloadDataAsync(new Dictionary<string, string>());
            Assert.False(indicator.IsRunning); // the indicator the page showed while loading stops

            var checkList = new HandOverCheckList();
            checkList.SetParameters(F("LineNo", ho.LineNo));
            await checkList.LoadAsync();
            var items = checkList.ItemsSource.Cast<HOCHI>().ToList();
            Assert.Equal("U1" + _s, checkList.PropertyCode);
            Assert.Equal(new[] { "Doors", "Keys" }, items.Select(i => i.CheckItem));
            // Only Keys is selected, so Complete marks Keys Done with today's date while Doors
            // keeps an empty status.
            checkList.UserSelectItem(items[1]);
            await RunScript(checkList, "Complete");
            var done = await HOCHI.GetHOCHIAsync(items[1].LineNo);
            Assert.Equal(("Done", new SmartDate(DateTime.Today).Text), (done.Status, done.CheckingDate));
            Assert.Equal("", (await HOCHI.GetHOCHIAsync(items[0].LineNo)).Status);
        }

        [Fact]
        public async Task Bookings_are_summed_per_day_against_the_planned_slots_and_a_person_s_slots_drill_down_to_the_appointment()
        {
            await NewProfileAndBuyer();
            var date = WorkingDay(1);
            await NewTimeTable(date);
            var booked = await NewAppointment("U1", date, "09:30", "11:00");    // 9:30 falls in the slot 09:30-11:00
            var day = new SmartDate(date).DBValue.ToString();

            var summary = new BookingSummary();
            summary.SetParameters(F("FromDate", day, "ToDate", day, "HandoverEmployee", "HP" + _s));
            var bs = (await summary.GetBOListAsync()).Cast<BookingSummary.BSData>().Single();
            // Six planned slots, one of them booked, leaves five; the 09:30 to 11:00 booking adds
            // up to "1.5" hours.
            Assert.Equal((new SmartDate(date).Text, 6, 1, 5, "1.5", true), (bs.AppointmentDate, bs.PlanningSlots, bs.Appointments, bs.RemainingSlots, bs.BookedTime, bs.IsOpenForBooking));
            Assert.DoesNotContain("09:30-11:00", bs.GetAvailableTimeSlots().Keys);

            // Next moves to the following month. The table applies from the chosen date on, so
            // every working day of that month is expected with six slots and no appointments.
            await RunScript(summary, "Next");
            var next = new DateTime(date.Year, date.Month, 1).AddMonths(1);
            var month = (await summary.GetBOListAsync()).Cast<BookingSummary.BSData>().ToList();
            Assert.Equal(Enumerable.Range(0, DateTime.DaysInMonth(next.Year, next.Month)).Select(i => next.AddDays(i)).Count(JALRATO.Calendar.IsWorkingDay), month.Count);
            Assert.All(month, d => Assert.Equal((next.Month, 6, 0), (new SmartDate(d.AppointmentDate).Date.Month, d.PlanningSlots, d.Appointments)));

            var slots = new HandoverTimeSlots();
            slots.SetParameters(F("HandoverEmployee", "HP" + _s, "HandoverDate", day));
            var list = (await slots.GetBOListAsync()).Cast<HandoverTimeSlots.PersonTimeSlot>().ToList();
            // 08:00 to 09:30 is the first slot, so the 09:30 booking shows as the second.
            Assert.Equal(new[] { "Free", "Booked", "Free", "Free", "Free", "Free" }, list.Select(t => ((IInfo)t).Status));
            slots.UserSelectItem(list[1]);
            // Drilling into the booked slot opens its appointment in View mode by LineNo.
            var open = ((ISupportDrillDown)slots).GetDrillDownCommands().First();
            Assert.Equal(("JALRATO.BO.RE.APTM", "View", booked.LineNo.ToInteger().ToString()), (open.ShortCut, open.Action, open.GetValueByKey("LineNo")));

            // Next on this screen moves one day forward.
            await RunScript(slots, "Next");
            Assert.Contains(new SmartDate(date.AddDays(1)).Text, slots.GetTitle());
            Assert.All((await slots.GetBOListAsync()).Cast<HandoverTimeSlots.PersonTimeSlot>(), t => Assert.Equal(new SmartDate(date.AddDays(1)).Text, t.HandoverDate));
        }

        [Fact]
        public async Task An_appointment_is_planned_in_the_person_s_first_free_slot_from_the_preferred_date()
        {
            await NewProfileAndBuyer();
            await NewUnit("U1");
            var date = WorkingDay(3);
            await NewTimeTable(date);
            var ho = await NewCheckList("U1", date);
            // This booking takes 08:00 to 09:30, so the first free slot on the preferred date is
            // 09:30 to 11:00.
            await NewAppointment("U2", date, "08:00", "09:30");

            var arg = new CmdArg($"JALRATO.BO.RE.GenerateAppointment?LineNo={ho.LineNo}&$background=Y");
            await new GenerateAppointment().RunAsync(arg);
            // Output is expected to be 1 after generating for the one check list.
            Assert.Equal(1, arg.Output);
            var planned = APTMInfoList.GetBookedAppointmentsByResource(new SmartDate(date).DBValue.ToString(), "HP" + _s).Single(a => a.PropertyId == "U1" + _s);
            // The planned appointment is linked to the check list, the buyer and its number
            // HO-0042.
            Assert.Equal(("09:30", "11:00", ho.LineNo, "C" + _s, "HO-0042"), (planned.FromTime, planned.ToTime, planned.HandOverId, planned.CustomerId, planned.Reference));
        }

        [Fact]
        public async Task Units_with_corrective_items_whose_work_orders_are_pending_are_listed_with_their_work_orders()
        {
            await NewProfileAndBuyer();
            await NewUnit("U1");
            await NewUnit("U2");
            // U1's items become Corrective and U2's Done, so only U1 is expected among the pending
            // rows.
            foreach (var (unit, status) in new[] { ("U1", "Corrective"), ("U2", "Done") })
            {
                var ho = await NewCheckList(unit);
                foreach (var item in ho.CheckItems)
                {
                    var hochi = await HOCHI.GetHOCHIAsync(item.LineNo);
                    hochi.WoNum = "W" + item.CheckItem + _s;
                    await hochi.SaveBOAsync();
                    // The internal status is reset after the work order number is saved.
                    await hochi.ResetInternalStatusAsync(status);
                }
            }

            var pending = new PendingWOs();
            pending.SetParameters(new Dictionary<string, string>());
            // Narrowed to this test's units, since other data in the database may also have
            // pending work orders.
            var rows = (await pending.GetBOListAsync()).Cast<PendingWOs.HOWO>().Where(w => w.UnitCode.EndsWith(_s)).ToList();
            var row = Assert.Single(rows);
            Assert.Equal(("U1" + _s, "Apartment U1", 2), (row.UnitCode, row.Description, row.WOCount));
            Assert.Equal(new[] { "WDoors" + _s, "WKeys" + _s }, row.WorkOrders.Split(',').OrderBy(w => w));
        }
    }
}
