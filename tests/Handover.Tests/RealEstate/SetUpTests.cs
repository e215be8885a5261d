/*
 * Exercises the real-estate hand-over set-up against the database: profiles with check items,
 * hand-over statuses, time tables and the RE settings record. Each test builds its codes from a
 * random suffix, so rows left by earlier runs or other tests do not clash with the ones it
 * creates. Object scripts are run through the shared RunScript helper, and settings are read
 * through a process-wide cache. The settings test invalidates that cache and deletes the stored
 * row both before and after it runs, so the other tests see the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.BO.RE;
using JALRATO.Database;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using Xunit;
using static Handover.Tests.Scripts;

namespace Handover.Tests.RealEstate
{
    /// <summary>Hand-over profiles, statuses, time tables and the RE settings.</summary>
    public class SetUpTests
    {
        /// <summary>
        /// The first 8 hex characters of a new GUID. xUnit builds a new instance for each test, so
        /// each test gets its own suffix.
        /// </summary>
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8);

        public SetUpTests()
        {
            // Runs before each test because of the per-test instance, so the modules are
            // registered before any factory method is called.
            JALRATO.Cache.ModuleRegister.CheckIn();
        }

        /// <summary>Runs a script of an object the way the app's script runner does.</summary>
        [Fact]
        public async Task A_profile_with_check_items_is_saved_listed_reset_and_estimates_for_a_unit()
        {
            var hop = await HOP.NewHOPAsync("HOP" + _s);
            hop.Description = "Apartments";
            hop.Duration = "2:00";
            hop.Sequence = "SEQ" + _s;
            foreach (var (sorting, text) in new[] { ("B", "Doors"), ("A", "Windows"), ("C", "Keys") })
            {
                var item = hop.CheckItems.AddNew();
                // Count is read after AddNew, so it already includes the new item: the first item
                // gets "1", the third "3".
                item.LineNo = (hop.CheckItems.Count).ToString();
                item.Sorting = sorting;
                item.Description = text;
            }
            await hop.SaveBOAsync();

            var read = await HOP.GetHOPAsync("HOP" + _s);
            Assert.Equal(new[] { "001:Doors", "002:Windows", "003:Keys" }, read.CheckItems.Select(i => i.LineNo + ":" + i.Description));
            Assert.False(read.IsDirty);
            // After Reset, the line numbers follow Sorting (Windows, A, gets 001; Doors, B, gets
            // 002), while the list keeps its stored order.
            await RunScript(read, "Reset");
            Assert.Equal(new[] { "002:Doors", "001:Windows", "003:Keys" }, read.CheckItems.Select(i => i.LineNo + ":" + i.Description));

            var info = HOPInfoList.GetHOPInfo("HOP" + _s);
            // Duration "2:00" is expected to read as 120 minutes, that is, hours and minutes.
            Assert.Equal(("Apartments", 3, 120), (info.Description, info.CheckItems.Count, info.GetDuration().TotalMinutes));
            // An unknown code asked for with true still yields an info, and its duration is
            // expected to be 60 minutes.
            Assert.Equal(60, HOPInfoList.GetHOPInfo("NONE" + _s, true).GetDuration().TotalMinutes);
            // Seeds the profile's sequence with prefix HO-, length 4 and last number 41. The
            // estimate is expected to be the next number, 42, padded to 0042.
            await SQLCommander.RunInsertUpdateAsync($"INSERT INTO pbs_SEQ_DEMO (CODE, PREFIX, NUMBER_LENGTH, LAST_NO) VALUES ('SEQ{_s}', 'HO-', 4, 41)");
            Assert.Equal("HO-0042", info.EstimateSeqNumber());

            var unit = await PRO.NewPROAsync("U" + _s);
            unit.Caption = "Apartment";
            unit.PLegalRep = "EMP" + _s;
            await unit.SaveBOAsync();
            // The person in charge is expected to come from the unit's PLegalRep.
            Assert.Equal("EMP" + _s, info.GetPersonInCharge(PROInfoList.GetPROInfo("U" + _s)));
        }

        [Fact]
        public async Task A_profile_code_is_refused_twice()
        {
            var hop = await HOP.NewHOPAsync("TWICE" + _s);
            hop.Description = "First";
            await hop.SaveBOAsync();
            var again = await HOP.NewHOPAsync("TWICE" + _s);
            again.Description = "Second";
            // The second object with the same code is refused only when it is saved, not when it
            // is created.
            await Assert.ThrowsAsync<LanletecException>(() => again.SaveBOAsync());
        }

        [Fact]
        public async Task Statuses_are_added_listed_described_and_an_existing_code_is_refused()
        {
            var status = await HOStatus.NewHOStatusAsync("ST" + _s);
            status.Description = "Keys handed over";
            await ((IEditable)status).SaveBOAsync();

            Assert.Contains(HOStatusInfoList.GetInfoList(), i => i.Code == "ST" + _s);
            Assert.Equal("Keys handed over", HOStatusInfoList.GetDescription("ST" + _s));
            Assert.True(HOStatusInfoList.ContainsCode("ST" + _s, out var found));
            Assert.Equal("Keys handed over", found.Description);
            // An unknown code returns false but still hands back an info carrying the requested
            // code.
            Assert.False(HOStatusInfoList.ContainsCode("NO" + _s, out var empty));
            Assert.Equal("NO" + _s, empty.Code);
            // Unlike profiles, a status code that already exists is refused as soon as the new
            // object is created.
            await Assert.ThrowsAsync<LanletecException>(() => HOStatus.NewHOStatusAsync("ST" + _s));
        }

        [Fact]
        public async Task A_time_table_generates_its_slots_and_gives_them_for_a_date()
        {
            // Starts tomorrow and moves forward to the first working day, so the table's effective
            // date has slots.
            var date = DateTime.Today.AddDays(1);
            while (!JALRATO.Calendar.IsWorkingDay(date)) date = date.AddDays(1);
            var table = await TIMETBL.NewTIMETBLAsync("0");
            table.Description = "Working days";
            table.HandoverPerson = "HP" + _s;
            table.DayType = "W";
            table.EffectiveDate = new SmartDate(date).Text;
            await RunScript(table, "GenerateTimeSlots");
            // Six 90-minute slots from 08:00 to 17:00 are expected.
            Assert.Equal(new[] { "08:00-09:30", "09:30-11:00", "11:00-12:30", "12:30-14:00", "14:00-15:30", "15:30-17:00" }, table.TimeSlots.Select(t => t.ToString()));
            // The saved copy is the one that carries the LineNo it was stored under.
            var saved = (TIMETBL)await table.SaveBOAsync();

            Assert.Equal(6, (await TIMETBL.GetTIMETBLAsync(saved.LineNo)).TimeSlots.Count);
            var slots = TIMETBLInfoList.GetTimeTable("HP" + _s, new SmartDate(date).DBValue.ToString()).GetPlanningTimeSlots();
            Assert.Equal(new[] { "08:00", "09:30", "11:00", "12:30", "14:00", "15:30" }, slots.Select(t => t.From));
            // The offset gives yesterday. For example, with date three days ahead: -1 - 3 = -4
            // days from date. That day is before the effective date, so no slots are expected.
            Assert.Empty(TIMETBLInfoList.GetTimeTable("HP" + _s, new SmartDate(date.AddDays(-1 - (date - DateTime.Today).Days)).DBValue.ToString()).GetPlanningTimeSlots());
        }

        [Fact]
        public async Task The_settings_start_with_their_defaults_and_are_read_back_after_a_save()
        {
            Settings.InvalidateCache();
            // Removes any stored settings row so that GetSettings falls back to the defaults.
            await SQLCommander.RunInsertUpdateAsync("DELETE FROM pbs_RFMSC WHERE PBS_DB = 'DEMO' AND PBS_TB = 'PRT' AND KEY_FIELDS = 'RE_Settings'");
            var settings = Settings.GetSettings();
            // Defaults: corrective type CORWO and dates criteria "<ALL>".
            Assert.Equal(("CORWO", "<ALL>"), (settings.GetCorrectiveWOType(), settings.GetDefaultHandOverDatesCriteria()));

            settings.CorrectiveWOType = "FIX" + _s;
            settings.HandOverDatesCriteria = "+30";
            await settings.SaveBOAsync();
            Settings.InvalidateCache();
            var read = Settings.GetSettings();
            Assert.NotSame(settings, read);
            Assert.Equal("FIX" + _s, read.GetCorrectiveWOType());
            // "+30" expands to a range from today to today plus 30 days, written yyyyMMdd and
            // prefixed with "<<".
            Assert.Equal($"<<{DateTime.Today:yyyyMMdd}..{DateTime.Today.AddDays(30):yyyyMMdd}", read.GetDefaultHandOverDatesCriteria());

            read.HandOverDatesCriteria = "01/01/2030..31/01/2030";
            // A dd/MM/yyyy range is converted the same way on the unsaved object.
            Assert.Equal("<<20300101..20300131", read.GetDefaultHandOverDatesCriteria());
            Settings.InvalidateCache();             // the other tests start from the defaults again
            // Removes the row this test saved.
            await SQLCommander.RunInsertUpdateAsync("DELETE FROM pbs_RFMSC WHERE PBS_DB = 'DEMO' AND PBS_TB = 'PRT' AND KEY_FIELDS = 'RE_Settings'");
        }
    }
}
