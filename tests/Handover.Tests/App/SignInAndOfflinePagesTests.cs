/*
 * Runs the app host with scripted commands such as type, tap, back, show and quit, then checks the
 * text it prints. The scripts cover sign-in, the profile page, password reset, the home tiles,
 * local database setup, offline sign-in and upload, and the command page. Run signs out and
 * appends quit, so every script starts at the sign-in page. After cuts the output at the last echo
 * of a command. Dispose resets the process-wide state the host leaves behind, and tests that
 * change shared rows or settings undo them in finally.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.BO.CRM;
using JALRATO.BO.RE;
using JALRATO.Database;
using JALRATO.SmartData;
using Microsoft.Data.Sqlite;
using Xunit;
using APTM = JALRATO.BO.RE.APTM;
using Settings = JALRATO.BO.RE.Settings;

namespace Handover.Tests.App
{
    /// <summary>Through the host: sign-in, profile and passwords, the home tiles, the offline pages, the command page.</summary>
    public class SignInAndOfflinePagesTests : IDisposable
    {
        /// <summary>
        /// Eight upper-case hex characters that make the rows and passwords a test creates unique
        /// to this instance, such as the ZZ entity id, the apartment, the prospect name and the new
        /// password.
        /// </summary>
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        private readonly string _oldData = Environment.GetEnvironmentVariable("HANDOVER_DATA");
        /// <summary>
        /// The per-test data folder; the cloud's subscribers.json that Cloud reads lives under it.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), "handover-signin-" + Guid.NewGuid().ToString("N"));

        public SignInAndOfflinePagesTests()
        {
            Environment.SetEnvironmentVariable("HANDOVER_DATA", _data);
        }

        public void Dispose()
        {
            SignOut();
            // Removes the local database service from the container so the next test does not pick
            // up the one registered during this test.
            JALRATO.ServicesContainer.UnRegister<JALRATO.Services.Database.ILocalDB>();
            JALRATO.Cache.ModuleRegister.RemoveMemoryCache();
            // Culture is reset to English because one test switches the app to Vietnamese, and
            // later tests match English texts.
            CultureInfo.DefaultThreadCurrentUICulture = null;
            CultureInfo.CurrentUICulture = new CultureInfo("en");
            // Closes pooled SQLite connections left over from the host runs.
            SqliteConnection.ClearAllPools();
            Environment.SetEnvironmentVariable("HANDOVER_DATA", _oldData);
        }

        private static string[] SignIn(string pUser, string pPassword)
            => new[] { $"type \"Enter User Name\" {pUser}", $"type \"Enter Your Password\" {pPassword}", "tap SignIn" };

        private static string Run(params string[][] pParts)
        {
            SignOut();
            // SelectMany joins the parts in order: SignIn's three commands plus two taps plus
            // "quit" make six host commands.
            return AppHostTests.Run(pParts.SelectMany(p => p).Concat(new[] { "quit" }).ToArray());
        }

        // the app starts on the home page while a user is signed in (process-wide): each run starts signed out
        private static void SignOut()
        {
            Ctx.AppConfig.IsOffline = false;
            Ctx.DeleteOldUserContext();
            Csla.ApplicationContext.User = null;
        }

        /// <summary>
        /// LastIndexOf finds the final echo of "&gt; " plus the command, so a repeated command such
        /// as "tap Select" yields the text after its last run. A command that was never echoed
        /// gives -1, and Substring then throws.
        /// </summary>
        private static string After(string pShown, string pCommand) => pShown.Substring(pShown.LastIndexOf("> " + pCommand, StringComparison.Ordinal));

        /// <summary>
        /// Reads the cloud subscriber records straight from this test's data folder, so saved
        /// values can be checked without going through the app.
        /// </summary>
        private string Cloud() => File.ReadAllText(Path.Combine(_data, "cloud", "subscribers.json"));

        [Fact]
        public async Task With_two_connections_and_two_entities_the_user_picks_one_of_each_from_the_list_dialog()
        {
            // This run only picks the first connection; the home page must follow the Select.
            var shown = Run(SignIn("binh@company.example", "Binh#2024"), new[] { "tap 1", "tap Select" });
            Assert.Contains("== Select Connection == (modal)", shown);
            Assert.Contains("[item 2] TRAINING", shown);
            Assert.Contains("== Home page(DEMO) ==", After(shown, "tap Select"));

            // Adds a second entity row with a unique ZZ id so the next run also shows the entity
            // list. The finally block deletes it even if an assert fails.
            await SQLCommander.RunInsertUpdateAsync($"INSERT INTO pbs_DB (DB_ID, DESCRIPTN, STATUS, UPDATED) VALUES ('ZZ{_s}', 'Second entity', '', 20240101)");
            try
            {
                // The second run uses a separate data folder. Dispose still restores the original
                // variable.
                Environment.SetEnvironmentVariable("HANDOVER_DATA", _data + "-2");
                shown = Run(SignIn("binh@company.example", "Binh#2024"), new[] { "tap 1", "tap Select", "tap 1", "tap Select" });
                // The text after the last "tap 1" is the entity list, which must show the added
                // row as "id | description".
                var entities = After(shown, "tap 1");
                Assert.Contains($"ZZ{_s} | Second entity", entities);
                Assert.Contains("== Home page(DEMO) ==", After(shown, "tap Select"));
            }
            finally
            {
                await SQLCommander.RunInsertUpdateAsync($"DELETE FROM pbs_DB WHERE DB_ID = 'ZZ{_s}'");
            }
        }

        [Fact]
        public void Signing_out_from_the_user_profile_returns_to_the_sign_in_page_with_the_user_name_kept()
        {
            // Only the output after LogOut is checked, so sign-in page text from the start of the
            // run cannot satisfy the asserts.
            var shown = After(Run(SignIn("anna@company.example", "Anna#2024"), new[] { "tap UserProfile", "tap LogOut" }), "tap LogOut");
            Assert.Contains("Goodbye Anna Tran!!!", shown);
            Assert.Contains("== SignIn ==", shown);
            Assert.Contains("[entry Enter User Name] anna@company.example", shown);
        }

        [Fact]
        public void The_profile_page_switches_to_vietnamese_and_back_and_keeps_the_language_saved()
        {
            var shown = Run(SignIn("anna@company.example", "Anna#2024"), new[] { "tap UserProfile", "tap Vietnamese", "back" });
            Assert.Contains("[label] Tài khoản của bạn", After(shown, "tap Vietnamese"));
            // The language choice is saved in the cloud subscriber file as "VI".
            Assert.Contains("\"Language\": \"VI\"", Cloud());

            // the app starts in the language kept (the sign-in page's texts in Vietnamese)
            shown = Run(new[] { "type \"Nhập mật khẩu\" Anna#2024", "tap SignIn", "tap UserProfile", "tap English", "back" });
            // The second run types only the password, into the Vietnamese-labelled field. The user
            // name was kept from the first run, and the page opens in the saved language.
            Assert.Contains("[label] Your account", After(shown, "tap English"));
            // Only the part of the file before the other user's record is searched, so another
            // subscriber's saved language cannot fail the check.
            Assert.DoesNotContain("\"Language\": \"VI\"", Cloud().Substring(0, Cloud().IndexOf("binh@", StringComparison.Ordinal)));
        }

        [Fact]
        public void A_password_change_needs_the_current_password_and_then_only_the_new_one_signs_in()
        {
            // The first ChangePassword attempt uses a wrong current password and must be refused.
            // The retry in the next part gives the right one, and After on the last tap must show
            // UserProfile.
            var change = new[] { "tap UserProfile", "tap ChangePassword", "type CurrentPassword nope", "type NewPassword New#" + _s, "type ReTypeNewPassword New#" + _s, "tap ChangePassword", "" };
            var shown = Run(SignIn("anna@company.example", "Anna#2024"), change, new[] { "type CurrentPassword Anna#2024", "tap ChangePassword" });
            Assert.Contains("The current password is not correct", shown);
            Assert.Contains("== UserProfile ==", After(shown, "tap ChangePassword"));

            // After the change the old password is refused, and only the new one reaches the home
            // page.
            Assert.Contains("wrong user id and/or password", Run(SignIn("anna@company.example", "Anna#2024"), new[] { "" }));
            Assert.Contains("== Home page(DEMO) ==", Run(SignIn("anna@company.example", "New#" + _s)));
        }

        [Fact]
        public void A_password_reset_is_recorded_and_leads_back_to_the_sign_in_page()
        {
            // A reset is asked for from the sign-in page, with no sign-in first.
            var shown = After(Run(new[] { "tap ResetPassword", "type Email anna@company.example", "tap SubmitEmail", "" }), "tap SubmitEmail");
            Assert.Contains("Request to reset password has been sent", shown);
            Assert.Contains("== SignIn ==", shown);
            // Line endings are normalised so the match on the indented JSON works on any platform.
            // It requires the subscriber id to be followed by a SecurityCode entry.
            Assert.Contains("\"SubscriberId\": \"anna@company.example\",\n      \"SecurityCode\"", Cloud().Replace("\r\n", "\n"));
        }

        [Fact]
        public void Each_home_tile_opens_its_page()
        {
            // Each pair is the tile to tap and the heading expected. Every tap is followed by
            // back, so each tile is opened from the home page.
            var tiles = new[] { ("InternalCheck", "EApartment"), ("HandoverToCustomer", "CustomerHandovers"), ("OfflineHOs", "OfflineHOs"), ("CorrectiveTasks", "PendingWOs"), ("UserProfile", "UserProfile"), ("SystemSetup", "SystemSetup") };
            var shown = Run(SignIn("anna@company.example", "Anna#2024"), tiles.SelectMany(t => new[] { "tap " + t.Item1, "back" }).ToArray());
            foreach (var (tile, page) in tiles)
            {
                var opened = After(shown, "tap " + tile);
                // The first line starting with "== " after the tap is that page's heading. It is
                // compared exactly, so a heading printed later in the output does not count.
                Assert.Equal($"== {page} ==", opened.Replace("\r\n", "\n").Split('\n').First(l => l.StartsWith("== ")));
                Assert.Contains("== Home page(DEMO) ==", After(opened, "back"));
            }
        }

        [Fact]
        public void The_system_setup_page_creates_the_local_database()
        {
            // Creating the local database shows a confirmation, turns the Created switch on, and
            // shows the entity name read-only.
            var shown = After(Run(SignIn("anna@company.example", "Anna#2024"), new[] { "tap SystemSetup", "tap Setup LocalDB" }), "tap Setup LocalDB");
            Assert.Contains("Local Database DEMO has been created", shown);
            Assert.Contains("[entrycell Entity Name] Entity Name: Demo entity (read-only)", shown);
            Assert.Contains("[switch Created] Created: on", shown);
        }

        [Fact]
        public void After_an_online_sign_in_the_operator_signs_in_offline_to_the_offline_home_with_the_same_password_only()
        {
            // Setup LocalDB builds the offline database, and Exit returns to sign-in. The short
            // user name then signs in offline: the wrong password must be refused first, and the
            // right one must reach the offline home and set IsOffline.
            var shown = Run(SignIn("anna@company.example", "Anna#2024"), new[] { "tap SystemSetup", "tap Setup LocalDB", "back", "tap Exit" }, SignIn("anna", "wrong"), new[] { "" }, SignIn("anna", "Anna#2024"));
            Assert.Contains("wrong user id and/or password", After(shown, "type \"Enter Your Password\" wrong"));
            Assert.Contains("== Offline functions(DEMO) ==", After(shown, "tap SignIn"));
            Assert.True(Ctx.AppConfig.IsOffline);
        }

        [Fact]
        public async Task A_hand_over_pinned_from_the_apartment_list_is_listed_offline_and_uploaded_from_the_offline_hand_overs_page()
        {
            Recorder.Install();
            JALRATO.Cache.ModuleRegister.CheckIn();
            await Handover.Tests.RealEstate.OfflineTests.NewHandOverData(_s);
            var settings = Settings.GetSettings();
            // The current HandoverAdmin and HandOverDatesCriteria are kept here so the finally
            // block can save them back after the test's own values are used.
            var (admin, dates) = (settings.HandoverAdmin, settings.HandOverDatesCriteria);
            settings.HandoverAdmin = "ANNA";
            settings.HandOverDatesCriteria = "+30";
            await settings.SaveBOAsync();
            try
            {
                // the search bar filters after a pause: "show" lets it
                var shown = Run(SignIn("anna@company.example", "Anna#2024"), new[] { "tap InternalCheck", "type SearchBar " + _s, "show", "tap 1/Send Offline", "back", "tap Exit" },
                    SignIn("anna", "Anna#2024"), new[] { "", "tap InternalCheck", "back", "tap Exit" },
                    SignIn("anna@company.example", "Anna#2024"), new[] { "tap OfflineHOs", "tap 1/BuyerInfo", "back", "tap 1/Submit" });
                var pinned = After(shown, "tap 1/Send Offline");
                Assert.Contains("[toast] Handover has been sent to offline DB", pinned);
                // The badge is checked only in the text before Exit, where it must count the
                // single hand-over just pinned.
                Assert.Contains("[badgeview] 1", pinned.Substring(0, pinned.IndexOf("> tap Exit", StringComparison.Ordinal)));
                var offline = After(shown, "tap InternalCheck");          // signed in offline
                // The offline InternalCheck output is cut at the following back, so the list
                // asserts see only the offline apartment list.
                offline = offline.Substring(0, offline.IndexOf("> back", StringComparison.Ordinal));
                Assert.Contains("== EApartment ==", offline);
                Assert.Contains("[list AList] 1 item", offline);
                Assert.Contains("Apartment " + _s, offline);
                Assert.Contains("Apartment " + _s, After(shown, "tap OfflineHOs"));
                Assert.Contains($"[entrycell Name] Name: Buyer {_s}", After(shown, "tap 1/BuyerInfo"));
                Assert.Contains("Handover has been uploaded.", After(shown, "tap 1/Submit"));
                // Once the upload succeeds, no hand-over is left in local storage.
                Assert.Empty(HOCHKInfoList.GetInfoList_FromLocalStorage(null));
            }
            finally
            {
                settings = Settings.GetSettings();
                (settings.HandoverAdmin, settings.HandOverDatesCriteria) = (admin, dates);
                await settings.SaveBOAsync();
            }
        }

        [Fact]
        public async Task The_command_page_lists_prospects_and_an_update_url_changes_one()
        {
            var prospect = await PROS.NewPROSAsync("0");
            prospect.ProspectName = "Nguyen " + _s;
            // Saving returns the stored object, which is cast back so its LineNo can be used for
            // the update command and the delete in finally.
            prospect = (PROS)await prospect.SaveBOAsync();
            try
            {
                // The first command lists prospects by class name. The second is a URL-style
                // command carrying the record's LineNo, a new ProspectName and $Action=Update.
                var shown = Run(SignIn("anna@company.example", "Anna#2024"), new[] { "tap SystemSetup", "tap Commands",
                    "type CmdEditor JALRATO.BO.CRM.PROS", "tap Run", "back",
                    $"type CmdEditor JALRATO.BO.CRM.PROS?LineNo={prospect.LineNo}&ProspectName=Tran {_s}&$Action=Update", "tap Run" });
                // The "\n" in the search text pins the first command's echo, which differs from
                // the later update command only by what follows the class name.
                Assert.Contains("== Prospect ==", After(shown, "type CmdEditor JALRATO.BO.CRM.PROS\n").Replace("\r\n", "\n"));
                Assert.Contains("Nguyen " + _s, After(shown, "type CmdEditor JALRATO.BO.CRM.PROS\n"));
                Assert.Equal("Tran " + _s, (await PROS.GetPROSAsync(prospect.LineNo)).ProspectName);
            }
            finally
            {
                await PROS.DeletePROSAsync(prospect.LineNo);
            }
        }
    }
}
