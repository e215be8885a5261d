/*
 * Exercises corrective maintenance: failure reports created from hand-over check items, report
 * photos, the pending work-order query, duplicate numbers, work-order types and work-order
 * deletion. The check-item test installs a Recorder in place of the URL service. Running the
 * CreateCorrectiveWO command then records the page it asks to open, and the test acts out that
 * page: it saves the report and applies the sub-command that links the report back to the check
 * item. The corrective type in the shared settings is set temporarily and put back afterwards.
 * Codes use an upper-case random suffix per test instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using JALRATO;
using JALRATO.BO.EAM;
using JALRATO.BO.EAM.Commands;
using JALRATO.BO.RE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using Xunit;
using static Handover.Tests.Filters;
using Convert = JALRATO.Helper.Transform.Convert;

namespace Handover.Tests.RealEstate
{
    /// <summary>Corrective work orders (EAM): failure reports with photos, work orders, work-order types.</summary>
    public class WorkOrderTests
    {
        /// <summary>
        /// The first 8 hex characters of a new GUID, upper-cased, created once per test instance.
        /// </summary>
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        public WorkOrderTests()
        {
            JALRATO.Cache.ModuleRegister.CheckIn();
        }

        /// <summary>
        /// Writes a small text file with a .jpg name to the temp folder. The same name always gives
        /// the same path, so assertions call it again to get the expected URL.
        /// </summary>
        private static string Photo(string pName)
        {
            var file = Path.Combine(Path.GetTempPath(), pName + ".jpg");
            File.WriteAllText(file, "photo " + pName);
            return file;
        }

        /// <summary>
        /// Saves only when the type actually changes. Used both to set CORWO and to restore the
        /// previous value.
        /// </summary>
        private static async Task SetCorrectiveType(JALRATO.BO.RE.Settings pSettings, string pType)
        {
            if (pSettings.CorrectiveWOType == pType) return;
            pSettings.CorrectiveWOType = pType;
            await pSettings.SaveBOAsync();
        }

        [Fact]
        public async Task A_check_item_defect_becomes_a_saved_failure_report_linked_back_to_the_item()
        {
            var item = await HOCHI.NewHOCHIAsync("0");
            item.CheckListNo = "CL" + _s;
            item.PropertyCode = "U" + _s;
            item.SortingNo = "3";
            item.CheckGroup = "Kitchen";
            item.CheckItem = "Sink";
            item.CheckingNotes = "Tap leaks";
            item.PersonInCharge = "E" + _s;
            // The saved object replaces the new one, so item.LineNo is the stored number rather
            // than "0".
            item = (HOCHI)await item.SaveBOAsync();

            var settings = JALRATO.BO.RE.Settings.GetSettings();
            var before = settings.CorrectiveWOType;
            await SetCorrectiveType(settings, "CORWO");

            // the command as the hand-over page builds it for a check item (HandOverVM.CheckItem.CreateNewFREPAsync)
            var cmd = new CmdArg("JALRATO.BO.EAM.Commands.CreateCorrectiveWO") { Action = "Run" };
            cmd.Merge("WorkType", JALRATO.BO.RE.Settings.GetSettings().CorrectiveWOType, true);
            // The check item's own properties go in first, and the named keys are merged after
            // them.
            cmd.Merge(Convert.Obj2Dictionary(item, false), true);
            cmd.Merge("CalledByEmployee", "Y", true);
            cmd.Merge("PropertyCode", "U" + _s, true);
            cmd.Merge("ContractNo", "C" + _s, true);
            cmd.Merge("EmplCode", "E" + _s, true);
            cmd.Merge("CheckListNo", "CL" + _s, true);
            cmd.Merge("LineNo", item.LineNo, true);
            cmd.Merge("Notes", "3.Kitchen.Sink", true);
            var link = new CmdArg(typeof(HOCHI).ToString()) { Action = "Update" };
            link.Merge("LineNo", item.LineNo, true);
            link.Merge("WoNum", "[ReportNo]", true);
            cmd.MySubCmdArgs.Add(link);

            // Later requests to open a page are collected in urls.Args instead of being shown.
            var urls = Recorder.Install();
            // Creates the class named by the command's shortcut and runs it through IRunable.
            await ((IRunable)Activator.CreateInstance(cmd.ShortCut.GetClassType())).RunAsync(cmd);

            // Exactly one page request is expected: the creation page for the failure report,
            // carrying the unsaved report in _bo.
            var page = urls.Args.Single();
            Assert.Equal(("JALRATO.BO.EAM.FREP", "Create"), (page.ShortCut, page.Action));
            var frep = (FREP)page._bo;
            Assert.Equal("CORWO", frep.WorkType);
            // Expected mapping: PropertyCode becomes Location, ContractNo becomes CtrNo, EmplCode
            // becomes ReportedBy, and Notes becomes Descriptn.
            Assert.Equal(("U" + _s, "C" + _s, "E" + _s, "3.Kitchen.Sink", "Internal"), (frep.Location, frep.CtrNo, frep.ReportedBy, frep.Descriptn, frep.NcWo9));
            // The check item's notes, person in charge, line and check list become Observation,
            // Supervisor, CheckItemNo and FollowupFrom.
            Assert.Equal(("Tap leaks", "E" + _s, item.LineNo, "CL" + _s), (frep.Observation, frep.Supervisor, frep.CheckItemNo, frep.FollowupFrom));

            // the defect page saves the report, then runs the link: the check item takes the report's number
            frep = (FREP)await frep.SaveBOAsync();
            // The saved report number is expected to contain no "?".
            Assert.DoesNotContain("?", frep.ReportNo);
            await SetCorrectiveType(settings, before);
            // Decorating with the report's properties replaces "[ReportNo]" by the report's actual
            // number.
            var woNum = page.MySubCmdArgs.Single().GetValueByKey("WoNum").DecorateWithDictionary(Convert.Obj2Dictionary(frep, false));
            var linked = await HOCHI.GetHOCHIAsync(page.MySubCmdArgs.Single().GetValueByKey("LineNo"));
            linked.WoNum = woNum;
            await linked.SaveBOAsync();

            Assert.Equal(frep.ReportNo, (await HOCHI.GetHOCHIAsync(item.LineNo)).WoNum);
            Assert.Equal(("Tap leaks", item.LineNo), ((await FREP.GetFREPAsync(frep.ReportNo)).Observation, (await FREP.GetFREPAsync(frep.ReportNo)).CheckItemNo));
            Assert.Contains(await FREPInfoList.GetInfoListAsync(F("Location", "U" + _s)), i => i.ReportNo == frep.ReportNo);
        }

        [Fact]
        public async Task A_failure_report_is_changed_its_photos_added_read_and_removed_and_it_is_deleted()
        {
            var frep = await FREP.NewFREPAsync("F" + _s);
            frep.WorkType = "CORWO";
            frep.Observation = "Crack in the wall";
            foreach (var name in new[] { "A" + _s, "B" + _s })
            {
                // as the defect page adds a photo taken
                var photo = DataPortal.Create<FREP.Attachment>();
                photo.Url = Photo(name);
                photo.DocId = "0";
                frep.Attachments.Add(photo);
            }
            await frep.SaveBOAsync();

            var read = await FREP.GetFREPAsync("F" + _s);
            // Loads image content from the database where needed before the URLs are compared.
            await read.DownloadImageFromDBIfNeededAsync();
            // Sorted on both sides because the order of attachments is not asserted.
            Assert.Equal(new[] { Photo("A" + _s), Photo("B" + _s) }, read.Attachments.Select(a => a.Url).OrderBy(u => u));
            Assert.All(read.Attachments, a => Assert.True(a.DocId.ToInteger() > 0));

            read.Observation = "Crack widened";
            await read.RemoveAttachmentsAsync(read.Attachments.Where(a => a.Url == Photo("A" + _s)).ToList());
            await read.SaveBOAsync();
            var again = await FREP.GetFREPAsync("F" + _s);
            Assert.Equal("Crack widened", again.Observation);
            Assert.Equal(Photo("B" + _s), again.Attachments.Single().Url);

            await FREP.DeleteFREPAsync("F" + _s);
            Assert.False(await FREP.ExistsAsync("F" + _s));
        }

        [Fact]
        public async Task Units_with_corrective_items_that_have_work_orders_are_listed_with_them()
        {
            var unit = await PRO.NewPROAsync("U" + _s);
            unit.Caption = "Apartment " + _s;
            await unit.SaveBOAsync();
            // Two corrective items with work orders, one corrective item without, and one Done
            // item with a work order. Only the first two are expected to be counted (WOCount 2).
            foreach (var (status, wo) in new[] { ("Corrective", "W1" + _s), ("Corrective", "W2" + _s), ("Corrective", ""), ("Done", "W3" + _s) })
            {
                var item = await HOCHI.NewHOCHIAsync("0");
                item.PropertyCode = "U" + _s;
                item.WoNum = wo;
                await item.SaveBOAsync();
                // The status is set after saving, through ResetInternalStatusAsync.
                await item.ResetInternalStatusAsync(status);
            }

            var query = new PendingWOs();
            query.SetParameters(F("PropertyCode", "U" + _s));
            // Exactly one row, for the one unit, is expected.
            var unitWOs = (PendingWOs.HOWO)(await query.GetBOListAsync()).Cast<object>().Single();
            Assert.Equal(("U" + _s, "Apartment " + _s, 2), (unitWOs.UnitCode, unitWOs.Description, unitWOs.WOCount));
            // The work orders come back as one comma-separated string. It is sorted here because
            // its order is not asserted.
            Assert.Equal(new[] { "W1" + _s, "W2" + _s }, unitWOs.WorkOrders.Split(',').OrderBy(w => w));
        }

        [Fact]
        public async Task A_new_failure_report_with_a_number_already_taken_is_refused()
        {
            // The same number is used twice: the first save succeeds, the second must throw, and
            // the first report's observation survives.
            foreach (var attempt in new[] { "first", "second" })
            {
                var frep = await FREP.NewFREPAsync("D" + _s);
                frep.WorkType = "CORWO";
                frep.Observation = attempt;
                if (attempt == "first") await frep.SaveBOAsync();
                else await Assert.ThrowsAsync<JALRATO.Helper.Exceptions.LanletecException>(() => frep.SaveBOAsync());
            }
            Assert.Equal("first", (await FREP.GetFREPAsync("D" + _s)).Observation);
            await FREP.DeleteFREPAsync("D" + _s);
        }

        [Fact]
        public async Task Work_order_types_list_the_stored_ones_and_the_corrective_type()
        {
            // Builds the work-order type's fields as XML and stores them compressed in pbs_RFMSC
            // under table EWT, keyed by the type code.
            var data = new System.Xml.Linq.XElement("d");
            data.AddWithValue("DESCRIPTN", "Defects " + _s);
            data.AddWithValue("SEQ_NUMBERING", "SQ" + _s);
            data.AddWithValue("IS_FAILURE_REPORTING", "Y");
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                cm.AddRFMSCParameters("DEMO", "EWT", "T" + _s, data.ToString().Compress());
                cm.ExecuteNonQuery();
            }
            // The finally block deletes the row and clears the cache even when an assertion fails.
            try
            {
                // Clears the cache so the list re-reads and includes the row just inserted.
                WOTInfoList.InvalidateCache();
                var list = await WOTInfoList.GetInfoListAsync(null);
                Assert.Equal("SQ" + _s, list.Single(t => t.WoType == "T" + _s).SeqNumbering);
                Assert.Equal("CORWO", list.Single(t => t.WoType == "CORWO").SeqNumbering);
                Assert.Contains("T" + _s, WOTInfoList.GetFailureReportingTypes());
                Assert.Contains("CORWO", WOTInfoList.GetFailureReportingTypes());

                var wot = await WOT.GetWOTAsync("T" + _s);
                // The stored "Y" is read back as true.
                Assert.Equal(("Defects " + _s, "SQ" + _s, true), (wot.Descriptn, wot.SeqNumbering, wot.IsFailureReporting));
                Assert.Null(await WOT.GetWOTAsync("CORWO"));
            }
            finally
            {
                await SQLCommander.RunInsertUpdateAsync($"DELETE FROM pbs_RFMSC WHERE PBS_DB = 'DEMO' AND PBS_TB = 'EWT' AND KEY_FIELDS = 'T{_s}'");
                WOTInfoList.InvalidateCache();
            }
        }

        [Fact]
        public async Task A_work_order_is_created_read_listed_and_deleted_with_its_child_rows()
        {
            var wo = await WO.NewWOAsync("W" + _s);
            wo.WorkType = "CORWO";
            wo.Descriptn = "Fix the door";
            wo.Location = "U" + _s;
            await wo.SaveBOAsync();
            // Adds one row keyed by WO_NUM to each of five child tables named pbs_EAM_{child}DEMO.
            foreach (var child in new[] { "WPL", "WPM", "WPT", "WAT", "WAL" })
                await SQLCommander.RunInsertUpdateAsync($"INSERT INTO pbs_EAM_{child}DEMO (WO_NUM) VALUES ('W{_s}')");

            var read = await WO.GetWOAsync("W" + _s);
            Assert.Equal(("CORWO", "Fix the door", "U" + _s), (read.WorkType, read.Descriptn, read.Location));
            Assert.Equal("Fix the door", (await WOInfoList.GetInfoListAsync(F("Location", "U" + _s))).Single().Descriptn);

            // Deleting the work order is expected to remove its rows from all five child tables as
            // well.
            await WO.DeleteWOAsync("W" + _s);
            Assert.False(await WO.ExistsAsync("W" + _s));
            foreach (var child in new[] { "WPL", "WPM", "WPT", "WAT", "WAL" })
                Assert.Equal(0, await SQLCommander.GetScalarIntegerAsync($"SELECT COUNT(*) FROM pbs_EAM_{child}DEMO WHERE WO_NUM = 'W{_s}'"));
        }
    }
}
