/*
 * Runs the offline hand-over flow against both the server and a device-local SQLite database: each
 * test builds its data on the server, pins or copies it to the local database, switches
 * connection, and checks what arrived. The data and the local database live under a fresh temp
 * folder set as HANDOVER_DATA per test instance, while alerts are captured by a Recorder. Order
 * matters: data is pinned while connected to the server, Connect("Local") then makes later reads
 * and saves go to the local copy, and Connect("DEMO") returns to the server. Dispose undoes each
 * switch so the next test, run alone in the same process, starts online and clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using Handover.Model;
using JALRATO;
using JALRATO.BO.CRM;
using JALRATO.BO.EAM;
using JALRATO.BO.PS;
using JALRATO.BO.RE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.Database;
using JALRATO.SmartData;
using JALRATO.ViewModel;
using Microsoft.Data.Sqlite;
using Xunit;
using static Handover.Tests.Filters;
using static Handover.Tests.LocalDatabase;
using APTM = JALRATO.BO.RE.APTM;
using APTMInfoList = JALRATO.BO.RE.APTMInfoList;
using UnitHandOver = JALRATO.BO.RE.HandOverStatus.UnitHandOver;

namespace Handover.Tests.RealEstate
{
    /// <summary>
    /// Offline work: the local database's set-up, a hand-over pinned offline, the offline sign-in, the offline
    /// hand-overs walked and uploaded. Each test has its own app data folder (HANDOVER_DATA), so its own local database.
    /// </summary>
    public class OfflineTests : IDisposable
    {
        /// <summary>
        /// Eight upper-case hex characters from a GUID, used as suffix in every key (HOP, C, U,
        /// HO-, F, ST, SEQ, T), so rows left on the shared server by other runs never collide.
        /// </summary>
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        /// <summary>
        /// Kept so Dispose can restore it; if it was unset this is null, and setting null removes
        /// the variable again.
        /// </summary>
        private readonly string _oldData = Environment.GetEnvironmentVariable("HANDOVER_DATA");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and thus its
        /// own local database.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), "handover-offline-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Collects every alert, toast and error text; tests assert on these messages.
        /// </summary>
        private readonly Recorder _alerts;

        public OfflineTests()
        {
            Environment.SetEnvironmentVariable("HANDOVER_DATA", _data);
            _alerts = Recorder.Install();
            JALRATO.Cache.ModuleRegister.CheckIn();
        }

        /// <summary>
        /// Undoes the constructor and whatever a test switched: offline flag, user context, CSLA
        /// user, any registered local database service, cached modules.
        /// </summary>
        public void Dispose()
        {
            Ctx.AppConfig.IsOffline = false;
            Ctx.DeleteOldUserContext();
            Csla.ApplicationContext.User = null;
            // The setup test registers its own local database service; removing it keeps it from
            // reaching later tests in the process.
            ServicesContainer.UnRegister<ILocalDB>();
            JALRATO.Cache.ModuleRegister.RemoveMemoryCache();
            // Pooled SQLite connections keep the database file open, which would block deleting
            // the folder.
            SqliteConnection.ClearAllPools();
            Environment.SetEnvironmentVariable("HANDOVER_DATA", _oldData);
            // An IOException from a still-locked file is swallowed, leaving the temp folder behind
            // rather than failing the test.
            try { Directory.Delete(_data, true); } catch (IOException) { }
        }

        /// <summary>Working offline or back online, as the sign-in switches the connection (and the app drops what it cached).</summary>
        private static async Task Connect(string pConnection)
        {
            await Ctx.AppConfig.SetDefaultConnectionAsync(pConnection);
            // Cleared after the switch, so lists cached from one database are not reused against
            // the other.
            JALRATO.Cache.ModuleRegister.RemoveMemoryCache();
        }

        /// <summary>On the server: a unit sold to a buyer, its check list (Doors, Keys) and its hand-over appointment; the unit's hand-over as the units page lists it.</summary>
        private async Task<UnitHandOver> NewHandOver()
        {
            await NewHandOverData(_s);
            var screen = new HandOverStatus();
            // Filters by the buyer made for this test only, so Single() finds exactly this unit;
            // it throws if none or several are listed.
            screen.SetParameters(F("Purchaser", "C" + _s));
            await screen.LoadAsync();
            return screen.ItemsSource.Cast<UnitHandOver>().Single();
        }

        /// <summary>The unit U+<paramref name="pKey"/> sold to the buyer C+<paramref name="pKey"/>, its check list (Doors, Keys) and its appointment today.</summary>
        internal static async Task NewHandOverData(string pKey)
        {
            var hop = await HOP.NewHOPAsync("HOP" + pKey);
            hop.Description = "Apartments";
            hop.Duration = "1:30";
            foreach (var text in new[] { "Doors", "Keys" })
            {
                var item = hop.CheckItems.AddNew();
                // Count is read after AddNew, so Doors gets line and sorting "1", Keys "2".
                item.LineNo = item.Sorting = hop.CheckItems.Count.ToString();
                item.Description = text;
            }
            await hop.SaveBOAsync();
            var cus = await CUS.NewCUSAsync("C" + pKey);
            cus.Name = "Buyer " + pKey;
            await cus.SaveBOAsync();
            var unit = await PRO.NewPROAsync("U" + pKey);
            unit.Caption = "Apartment " + pKey;
            unit.Purchaser = "C" + pKey;
            // AnalP9 carries the check list code HOP+key made above.
            unit.AnalP9 = "HOP" + pKey;
            unit.Status = "S1";
            await unit.SaveBOAsync();
            // The hand-over is generated from the unit's info, dated today as SmartDate text.
            var ho = await HOCHK.GenerateHOAsync(UnitHandOver.GetUnitHandOverFor(PROInfoList.GetPROInfo("U" + pKey)), new SmartDate(DateTime.Today).Text);
            ho.CheckListNo = "HO-" + pKey;
            // Reassigned because SaveBOAsync returns the saved object; its LineNo, read below,
            // comes from that copy.
            ho = (HOCHK)await ho.SaveBOAsync();
            var aptm = await APTM.NewAPTMAsync("");
            aptm.ApDate = new SmartDate(DateTime.Today).Text;
            aptm.PropertyId = "U" + pKey;
            aptm.FromTime = "09:00";
            aptm.ToTime = "10:30";
            aptm.CustomerId = "C" + pKey;
            // Links the appointment to the hand-over by its line number.
            aptm.HandOverId = ho.LineNo;
            aptm.Status = "Appointment";
            await aptm.SaveBOAsync();
        }

        /// <summary>
        /// The hand-over pinned, then offline: the offline hand-overs page lists it, its check list is walked (Doors done; Keys a
        /// defect, whose failure report with a photo is saved and linked to the item), all saved in the local database.
        /// </summary>
        private async Task<(string LineNo, string ReportNo, string Photo)> PinAndWalkOffline()
        {
            var unit = await NewHandOver();
            // Pinned while still on the server connection; only then does the connection switch,
            // so everything below reads and writes the local database.
            await unit.PinToOfflineDBAsync();
            await Connect("Local");

            var page = OfflineHOsVM.NewVM();
            await ((IViewModel)page).LoadAsync();
            var pinned = page.Items.Single(u => u.PropertyId == "U" + _s);
            // Both the hand-over number and the appointment's start time must have reached the
            // local copy.
            Assert.Equal(("HO-" + _s, "09:00"), (pinned.HandOverNo, pinned._APTMInfo.FromTime));

            var ho = await HOCHK.GetHOCHKAsync(pinned.LineNo);
            ho.CheckItems.Single(i => i.CheckItem == "Doors").Status = "Done";
            var keys = ho.CheckItems.Single(i => i.CheckItem == "Keys");
            keys.CheckingNotes = "One key missing";

            // The photo sits in the test's data folder, so Dispose removes it with the folder.
            var photo = Path.Combine(_data, "keys" + _s + ".jpg");
            File.WriteAllText(photo, "photo of the lock");
            var frep = await FREP.NewFREPAsync("F" + _s);
            frep.WorkType = "CORWO";
            frep.Location = "U" + _s;
            frep.Observation = keys.CheckingNotes;
            var attachment = DataPortal.Create<FREP.Attachment>();
            attachment.Url = photo;
            attachment.DocId = "0";
            frep.Attachments.Add(attachment);
            // Replaced by the saved copy so ReportNo is the number actually stored.
            frep = (FREP)await frep.SaveBOAsync();
            // The item is linked to the report before the hand-over is saved, so the link is saved
            // with it.
            keys.WoNum = frep.ReportNo;
            keys.Status = "Corrective";
            await ho.SaveBOAsync();
            // Returned so the upload test can look the same records up on the server.
            return (pinned.LineNo, frep.ReportNo, photo);
        }

        /// <summary>
        /// Seeds server reference data (person, status, sequence, one EWT record), then drives the
        /// setup page through create, repair online, repair offline and the sample database; the
        /// finally block removes the seeded server rows.
        /// </summary>
        [Fact]
        public async Task System_setup_creates_the_local_database_with_the_reference_data_repairs_it_without_loss_and_loads_the_sample()
        {
            var person = await HandOverPerson.NewHandOverPersonAsync("HP" + _s);
            person.Name = "Anna";
            await ((IEditable)person).SaveBOAsync();
            var status = await HOStatus.NewHOStatusAsync("ST" + _s);
            status.Description = "Waiting for the buyer";
            await ((IEditable)status).SaveBOAsync();
            // Prefix HO-, length 4 and last number 41: taking a number gives 41 + 1 = 42, padded
            // to four digits, which is the HO-0042 checked offline below.
            await SQLCommander.RunInsertUpdateAsync($"INSERT INTO pbs_SEQ_DEMO (CODE, PREFIX, NUMBER_LENGTH, LAST_NO) VALUES ('SEQ{_s}', 'HO-', 4, 41)");
            var wotData = new System.Xml.Linq.XElement("d");
            wotData.AddWithValue("DESCRIPTN", "Defects " + _s);
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                // The record's fields are stored as compressed XML under database DEMO, table EWT,
                // key T+suffix.
                cm.AddRFMSCParameters("DEMO", "EWT", "T" + _s, wotData.ToString().Compress());
                cm.ExecuteNonQuery();
            }
            // Invalidated so the record inserted directly is seen rather than a cached list.
            WOTInfoList.InvalidateCache();
            try
            {
                // the System setup page: no local entity yet; "create" makes the database and copies the reference data
                var page = LocalDBVM.NewLocalDBVM();
                await ((IViewModel)page).LoadAsync();
                Assert.False(page.IsLocalEntityExists);
                await page.CreateLocalDBAsync();
                Assert.Contains("Local Database DEMO has been created", _alerts.Messages);
                await ((IViewModel)page).LoadAsync();
                Assert.Equal((true, "Demo entity", "Y"), (page.IsLocalEntityExists, page.EntityName, Ctx.EntityInfo.GetInfo("IsLocalEntityExists")));
                Assert.Equal("Anna", Local($"SELECT DESCRIPTN FROM pbs_LOOKUP_DEMO WHERE CATEGORY = 'CRM_RESRC' AND CODE = 'HP{_s}'"));
                Assert.Equal("Waiting for the buyer", Local($"SELECT DESCRIPTN FROM pbs_LOOKUP_DEMO WHERE CATEGORY = 'HOSTATUS' AND CODE = 'ST{_s}'"));
                // SQLite returns integers as 64-bit values, hence the long literals in these
                // checks.
                Assert.Equal(41L, Local($"SELECT LAST_NO FROM pbs_SEQ_DEMO WHERE CODE = 'SEQ{_s}'"));
                Assert.Equal(1L, Local($"SELECT COUNT(*) FROM pbs_RFMSC WHERE PBS_DB = 'DEMO' AND PBS_TB = 'EWT' AND KEY_FIELDS = 'T{_s}'"));
                Assert.Equal(1L, Local("SELECT COUNT(*) FROM pbs_RFMSC WHERE PBS_DB = 'DEMO' AND PBS_TB = 'PRT'"));

                // damaged (a column and a procedure lost, a table dropped) while it holds a pinned check list: repaired, nothing lost
                Local("INSERT INTO pbs_RE_HOCHKLIST_DEMO (LINE_NO, REC_TYPE, CHECK_LIST_NO) VALUES (987654, 'H', 'KEEP')");
                // Damage of three kinds at once: a dropped column, a dropped table and a deleted
                // stored procedure.
                Local("ALTER TABLE pbs_RE_HOCHKLIST_DEMO DROP COLUMN TASK_NUM; DROP TABLE pbs_EAM_WODEMO; DELETE FROM pbs_SQLITE_PROC WHERE NAME = 'pbs_HOCHK_DEMO_InsertUpdate'");
                await page.CreateLocalDBAsync();
                Assert.Contains("Local Database DEMO has been updated", _alerts.Messages);
                // The row inserted before the damage must survive the repair.
                Assert.Equal("KEEP", Local("SELECT CHECK_LIST_NO FROM pbs_RE_HOCHKLIST_DEMO WHERE LINE_NO = 987654"));
                // The dropped column comes back, and the existing row reads "" there.
                Assert.Equal("", Local("SELECT TASK_NUM FROM pbs_RE_HOCHKLIST_DEMO WHERE LINE_NO = 987654"));
                Assert.Equal(0L, Local("SELECT COUNT(*) FROM pbs_EAM_WODEMO"));
                Assert.Equal(1L, Local("SELECT COUNT(*) FROM pbs_SQLITE_PROC WHERE NAME = 'pbs_HOCHK_DEMO_InsertUpdate'"));

                // offline, the page repairs the local database alone
                await Connect("Local");
                // Now offline, a procedure is removed so the next create has something to repair
                // with no server to copy from.
                Local("DELETE FROM pbs_SQLITE_PROC WHERE NAME = 'pbs_PRO_InsertUpdate'");
                await page.CreateLocalDBAsync();
                Assert.Equal(1L, Local("SELECT COUNT(*) FROM pbs_SQLITE_PROC WHERE NAME = 'pbs_PRO_InsertUpdate'"));
                // Taking a number offline uses the sequence copied at creation, giving HO-0042
                // from last number 41.
                Assert.Equal("HO-0042", await JALRATO.BO.SEQ.TakeNumberAsync("SEQ" + _s));     // the copied sequence numbers offline
                await Connect("DEMO");

                // the sample database the app's local database service gives (lava_EHO.db in the file cache): made from the scripts
                var service = (ILocalDB)Activator.CreateInstance(typeof(LocalDBVM).Assembly.GetType("JALRATO.Services.Database.LocalDBService_Imp"));
                var sample = service.CopySampleDBToDeviceIfNotExists("");
                Assert.Equal(FileRepository.GetFullFileName("lava_EHO.db", FileRepository.FolderType.FileCache), sample);
                // Once registered, the local database path follows this service, which the next
                // assertion checks against the sample file.
                ServicesContainer.Register<ILocalDB>(service);
                Assert.Equal(sample, SqliteProvider.DatabasePath);
                // The sample holds no check lists but does hold its stored procedures, more than
                // ten of them.
                Assert.Equal(0L, Local("SELECT COUNT(*) FROM pbs_RE_HOCHKLIST_DEMO"));
                Assert.True(File.Exists(sample));
                Assert.True((long)Local("SELECT COUNT(*) FROM pbs_SQLITE_PROC") > 10);
            }
            finally
            {
                // Runs even when an assertion fails, so the server keeps no seeded rows.
                await HandOverPerson.DeleteHandOverPersonAsync("HP" + _s);
                await JALRATO.BO.LOOKUP.DeleteLOOKUPAsync("HOSTATUS", "ST" + _s);
                await SQLCommander.RunInsertUpdateAsync($"DELETE FROM pbs_SEQ_DEMO WHERE CODE = 'SEQ{_s}'");
                await SQLCommander.RunInsertUpdateAsync($"DELETE FROM pbs_RFMSC WHERE PBS_DB = 'DEMO' AND PBS_TB = 'EWT' AND KEY_FIELDS = 'T{_s}'");
                WOTInfoList.InvalidateCache();
            }
        }

        [Fact]
        public async Task Back_online_the_upload_puts_the_offline_changes_on_the_server_and_clears_the_local_copy()
        {
            // Walks the hand-over offline first; the returned keys find the same records on the
            // server afterwards.
            var (lineNo, reportNo, photo) = await PinAndWalkOffline();
            try
            {
                // Back on the server before loading the page, since the upload sends the local
                // changes there.
                await Connect("DEMO");
                var page = OfflineHOsVM.NewVM();
                await ((IViewModel)page).LoadAsync();
                await page.Items.Single(u => u.PropertyId == "U" + _s).SubmitOfflineDataAsync();

                Assert.Contains(_alerts.Messages, m => m.Contains("Handover has been uploaded."));
                var server = await HOCHK.GetHOCHKAsync(lineNo);
                // Ordered by item name so Doors comes before Keys; Doors has no report, so its
                // WoNum is "".
                Assert.Equal(new[] { ("Doors", "Done", ""), ("Keys", "Corrective", reportNo) },
                    server.CheckItems.Select(i => (i.CheckItem, i.Status, i.WoNum)).OrderBy(i => i.CheckItem));
                var frep = await FREP.GetFREPAsync(reportNo);
                Assert.Equal(("One key missing", photo), (frep.Observation, frep.Attachments.Single().Url));

                // After the upload the local hand-over, work order, document and document link
                // copies must all be gone.
                Assert.Empty(HOCHKInfoList.GetInfoList_FromLocalStorage(null));
                Assert.Equal(0L, Local($"SELECT COUNT(*) FROM pbs_EAM_WODEMO WHERE WO_NUM = '{reportNo}'"));
                Assert.Equal(0L, Local($"SELECT COUNT(*) FROM pbs_DOC WHERE URL = '{photo}'"));
                // LIKE with a leading % matches any reference ending in the report number.
                Assert.Equal(0L, Local($"SELECT COUNT(*) FROM pbs_DOCLINK WHERE REFERENCE LIKE '%{reportNo}'"));
                var home = HomeVM.GetHomeVM();
                await ((IViewModel)home).LoadAsync();
                // The home page's offline count text is empty when nothing is pinned.
                Assert.Equal("", home.OfflineHOs);
                await ((IViewModel)page).LoadAsync();
                Assert.Empty(page.Items);
            }
            finally
            {
                // The failure report on the server is removed whatever the assertions found.
                await FREP.DeleteFREPAsync(reportNo);
            }
        }
    }
}
