/*
 * Tests the hand-over flow: check lists generated from a unit's profile, check item status
 * changes, appointments with a mailed notice, the confirm, cancel and done commands, and hand-over
 * persons with their free time slots. NewCheckList builds everything a check list needs: a profile
 * with three items, a sequence row inserted by SQL, and a unit linked to both profile and person.
 * It then generates the list, numbers it and saves it. NewAppointment saves an appointment for
 * that unit. Run creates the class named in a command URL, runs it, and returns the argument so
 * its return code can be checked. An upper-case random suffix keeps all codes unique per test
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.BO;
using JALRATO.BO.RE;
using JALRATO.BO.CRM;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using Xunit;
using static Handover.Tests.Scripts;
using APTM = JALRATO.BO.RE.APTM;
using APTMInfoList = JALRATO.BO.RE.APTMInfoList;
using Settings = JALRATO.BO.RE.Settings;

namespace Handover.Tests.RealEstate
{
    /// <summary>Check lists, appointments and their commands, hand-over persons.</summary>
    public class HandOverFlowTests
    {
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        public HandOverFlowTests()
        {
            JALRATO.Cache.ModuleRegister.CheckIn();
        }

        /// <summary>A unit whose profile (HOP) has three check items and the sequence HO-0042 next; its check list made and saved.</summary>
        private async Task<HOCHK> NewCheckList()
        {
            var hop = await HOP.NewHOPAsync("HOP" + _s);
            hop.Description = "Apartments";
            hop.Sequence = "SEQ" + _s;
            foreach (var text in new[] { "Doors", "Windows", "Keys" })
            {
                var item = hop.CheckItems.AddNew();
                // The line number is the running count, 1 to 3, and Sorting copies it, so the
                // items keep the order Doors, Windows, Keys.
                item.LineNo = hop.CheckItems.Count.ToString();
                item.Sorting = item.LineNo;
                item.Description = text;
            }
            await hop.SaveBOAsync();
            // LAST_NO 41 with prefix "HO-" and length 4 is why the first reference taken is
            // expected to be HO-0042.
            await SQLCommander.RunInsertUpdateAsync($"INSERT INTO pbs_SEQ_DEMO (CODE, PREFIX, NUMBER_LENGTH, LAST_NO) VALUES ('SEQ{_s}', 'HO-', 4, 41)");
            var unit = await PRO.NewPROAsync("U" + _s);
            unit.Caption = "Apartment";
            // AnalP9 links the unit to the profile made above. PLegalRep is expected to become the
            // check list's PersonInCharge.
            unit.AnalP9 = "HOP" + _s;
            unit.PLegalRep = "EMP" + _s;
            await unit.SaveBOAsync();

            var uho = HandOverStatus.UnitHandOver.GetUnitHandOverFor(PROInfoList.GetPROInfo("U" + _s));
            // The list is generated from the unit's hand-over status for a date seven days ahead.
            var ho = await HOCHK.GenerateHOAsync(uho, new SmartDate(DateTime.Today.AddDays(7)).Text);
            // The reference is taken before the save so the saved list carries the number drawn
            // from the sequence.
            await ((ISupportAutoReference)ho).TakeNextReferenceAsync();
            return (HOCHK)await ho.SaveBOAsync();
        }

        private async Task<APTM> NewAppointment(string pPerson, DateTime pDate, string pFrom, string pTo, string pEmail = "")
        {
            var aptm = await APTM.NewAPTMAsync("");
            aptm.ApDate = new SmartDate(pDate).Text;
            aptm.PropertyId = "U" + _s;
            aptm.EmplCode = pPerson;
            aptm.FromTime = pFrom;
            aptm.ToTime = pTo;
            aptm.CustomerId = "C" + _s;
            aptm.Status = "Appointment";
            aptm.Email = pEmail;
            return (APTM)await aptm.SaveBOAsync();
        }

        private static async Task<CmdArg> Run(string pUrl)
        {
            var arg = new CmdArg(pUrl);
            // The shortcut in the URL resolves to a class type, which needs a parameterless
            // constructor for Activator.CreateInstance and must implement IRunable, or the cast
            // throws.
            await ((IRunable)Activator.CreateInstance(arg.ShortCut.GetClassType())).RunAsync(arg);
            return arg;
        }

        [Fact]
        public async Task A_check_list_made_from_the_unit_profile_is_numbered_and_saved_with_its_items()
        {
            var saved = await NewCheckList();

            var read = await HOCHK.GetHOCHKAsync(saved.LineNo);
            Assert.Equal(("HO-0042", "U" + _s, "EMP" + _s), (read.CheckListNo, read.PropertyCode, read.PersonInCharge));
            Assert.Equal(new[] { "Doors", "Windows", "Keys" }, read.CheckItems.Select(i => i.CheckItem));
            // Every item carries its header's LineNo, the check list number and the person in
            // charge.
            Assert.All(read.CheckItems, i => Assert.Equal((read.LineNo, "HO-0042", "EMP" + _s), (i.HeaderNo, i.CheckListNo, i.PersonInCharge)));
            Assert.Equal(read.LineNo, (await HOCHKInfoList.GetInfoListAsync(new Dictionary<string, string> { ["PropertyCode"] = "U" + _s })).Single().LineNo);
            Assert.Equal("HO-0042", (await HOCHKInfoList.GetHOCHKInfoAsync(read.LineNo)).CheckListNo);

            await HOCHK.DeleteHOCHKAsync(read.LineNo);
            // The count comes straight from the table, to show the delete also removed the check
            // items.
            Assert.Equal(0, await SQLCommander.GetScalarIntegerAsync($"SELECT COUNT(*) FROM pbs_RE_HOCHKLIST_DEMO WHERE PROPERTY_CODE = 'U{_s}'"));
        }

        [Fact]
        public async Task A_check_item_is_checked_saved_reset_and_its_corrective_work_order_cleared()
        {
            var ho = await HOCHK.GetHOCHKAsync((await NewCheckList()).LineNo);
            var item = await HOCHI.GetHOCHIAsync(ho.CheckItems[1].LineNo);
            // An explicit status is set before the other fields, and it survives the save.
            await item.ResetStatusAsync("Done");
            item.CheckingDate = "T";
            item.CheckingNotes = "Scratched frame";
            item.WoNum = "WO" + _s;
            item.IsInternalWo = true;
            await item.SaveBOAsync();
            var read = await HOCHI.GetHOCHIAsync(item.LineNo);
            Assert.Equal(("Done", "Scratched frame", "WO" + _s, true), (read.Status, read.CheckingNotes, read.WoNum, read.IsInternalWo));
            // The "T" value is stored as today's SmartDate text.
            Assert.Equal(new SmartDate(DateTime.Today).Text, read.CheckingDate);

            await read.ResetStatusAsync();          // with a work order and no status given: Corrective
            await read.ResetInternalStatusAsync("Done");
            // Clearing the corrective work orders is expected to blank WoNum and clear
            // IsInternalWo. The item is read again so all three changes are checked from the
            // store.
            await read.ClearCorrectiveWOsAsync();
            read = await HOCHI.GetHOCHIAsync(item.LineNo);
            Assert.Equal(("Corrective", "Done", "", false), (read.Status, read.InternalStatus, read.WoNum, read.IsInternalWo));
        }

        [Fact]
        public async Task An_appointment_is_saved_read_listed_and_found_by_person_and_unit_with_its_notice_mailed()
        {
            var outbox = Path.Combine(Path.GetTempPath(), "outbox" + _s);
            // The notice is expected to be written as a file into this folder. The variable and
            // the setting are reset in the finally block, so a failing save does not leave mailing
            // on for other tests.
            Environment.SetEnvironmentVariable("HANDOVER_OUTBOX", outbox);
            var settings = Settings.GetSettings();
            settings.SendAppointmentNotification = true;
            await settings.SaveBOAsync();
            var date = DateTime.Today.AddDays(3);
            APTM saved;
            try { saved = await NewAppointment("HP" + _s, date, "09:30", "11:00", "buyer@example.com"); }
            finally
            {
                Environment.SetEnvironmentVariable("HANDOVER_OUTBOX", null);
                settings = Settings.GetSettings();
                settings.SendAppointmentNotification = false;
                await settings.SaveBOAsync();
            }
            // Single requires exactly one mail file in the fresh folder.
            var mail = File.ReadAllText(Directory.GetFiles(outbox).Single());
            Assert.Contains("To: buyer@example.com", mail);
            Assert.Contains("U" + _s, mail);

            var read = await APTM.GetAPTMAsync(saved.LineNo);
            Assert.Equal(("HP" + _s, "U" + _s, "09:30", "11:00", "Appointment"), (read.EmplCode, read.PropertyId, read.FromTime, read.ToTime, read.Status));
            Assert.Contains(APTMInfoList.GetInfoList(new Dictionary<string, string> { ["EmplCode"] = "HP" + _s }), i => i.LineNo.ToInteger() == read.LineNo.ToInteger());
            Assert.Equal("U" + _s, (await APTMInfoList.GetAPTMInfoAsync(read.LineNo.ToInteger().ToString())).PropertyId);
            // The day key for the booking lookups is the date's DBValueInt turned into a string.
            var day = new SmartDate(date).DBValueInt.ToString();
            Assert.Equal(read.LineNo.ToInteger(), APTMInfoList.GetBookedAppointmentsByResource(day, "HP" + _s).Single().LineNo.ToInteger());
            Assert.Equal(read.LineNo.ToInteger(), (await APTMInfoList.GetBookedAppointmentsByResourceAsync(day, "HP" + _s)).Single().LineNo.ToInteger());
            Assert.Equal(read.LineNo.ToInteger(), APTMInfoList.GetBookedAppointmentsByLocation(day, "U" + _s).Single().LineNo.ToInteger());
        }

        [Fact]
        public async Task Appointments_are_confirmed_cancelled_with_a_comment_only_and_marked_done_through_their_commands()
        {
            var date = DateTime.Today.AddDays(4);
            var first = await NewAppointment("HP" + _s, date, "08:00", "09:30");
            var second = await NewAppointment("HP" + _s, date, "14:00", "15:30");

            // The CRM command is given the LineNo of an RE appointment, and its result is read
            // back through the CRM APTM.
            var confirm = await Run($"JALRATO.BO.CRM.ConfirmAPTM?LineNo={first.LineNo}&Comment=Buyer agreed");
            Assert.Equal("100. OK", confirm.APIReturnCode);
            var crm = await JALRATO.BO.CRM.APTM.GetAPTMAsync(first.LineNo);
            Assert.Equal("Confirmed", crm.Status);
            Assert.Contains("Buyer agreed", crm.Notes);

            var refused = await Run($"JALRATO.BO.CRM.CancelAPTM?LineNo={second.LineNo}");   // no comment, and no one to ask
            // Without a comment the cancel is refused with "900. ERROR" and the status stays
            // unchanged.
            Assert.Equal("900. ERROR", refused.APIReturnCode);
            Assert.Equal("Appointment", (await APTM.GetAPTMAsync(second.LineNo)).Status);
            Assert.Equal("100. OK", (await Run($"JALRATO.BO.CRM.CancelAPTM?LineNo={second.LineNo}&Comment=Cancel")).APIReturnCode);
            Assert.Equal("Cancel", (await APTM.GetAPTMAsync(second.LineNo)).Status);
            // The cancelled appointment no longer counts as booked, so only the first one is
            // listed for the person that day.
            Assert.Equal(new[] { first.LineNo.ToInteger() }, APTMInfoList.GetBookedAppointmentsByResource(new SmartDate(date).DBValueInt.ToString(), "HP" + _s).Select(a => a.LineNo.ToInteger()));

            await DoneAPTM.MarkAPTMAsDoneAsync(first.LineNo);
            var done = await APTM.GetAPTMAsync(first.LineNo);
            Assert.Equal("Done", done.Status);
            Assert.Contains("Buyer agreed", done.Notes);
            // Running the done command on an appointment that is already Done returns an error.
            Assert.Equal("900. ERROR", (await Run($"JALRATO.BO.CRM.DoneAPTM?LineNo={first.LineNo}")).APIReturnCode);
        }

        [Fact]
        public async Task Hand_over_persons_are_added_listed_as_usable_and_give_their_free_slots_for_a_date()
        {
            var person = await HandOverPerson.NewHandOverPersonAsync("HP" + _s);
            person.Name = "Anna";
            // Even with Suspend "Y", the person is expected to appear in the usable list below.
            person.Suspend = "Y";
            await ((IEditable)person).SaveBOAsync();
            // The trailing "*" in the code pattern is expected to match this person.
            var usable = HandOverPersonInfoList.GetUsableHandOverPersonInfoList("HP" + _s + "*").Cast<HandOverPersonInfo>().Single();
            Assert.Equal(("HP" + _s, "Anna", "Y"), (usable.EmplCode, usable.Name, usable.Suspend));

            // The date starts five days ahead and is moved forward to the first working day.
            var date = DateTime.Today.AddDays(5);
            while (!JALRATO.Calendar.IsWorkingDay(date)) date = date.AddDays(1);
            var table = await TIMETBL.NewTIMETBLAsync("0");
            table.HandoverPerson = "HP" + _s;
            table.DayType = "W";
            table.EffectiveDate = new SmartDate(date).Text;
            // The Scripts helper runs GenerateTimeSlots on the table before it is saved.
            await RunScript(table, "GenerateTimeSlots");
            await table.SaveBOAsync();
            await NewAppointment("HP" + _s, date, "09:30", "11:00");

            var timeTable = await ((ISchedulingResource)usable).GetTimeTableAtAsync(new SmartDate(date).Text);
            // Slots of 1:30 are asked for. The 09:30 to 11:00 booking removes the 09:30 start,
            // leaving 08:00, 11:00, 12:30, 14:00 and 15:30.
            Assert.Equal(new[] { "08:00", "11:00", "12:30", "14:00", "15:30" }, timeTable.GetUsableTimeSlots(new SmartDuration("1:30")).Select(t => t.From));
        }
    }
}
