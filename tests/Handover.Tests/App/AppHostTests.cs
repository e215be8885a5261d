using System;
using System.IO;
using Handover.Host;
using Xunit;

namespace Handover.Tests.App
{
    /// <summary>The app as the host runs it: the real App started, its pages printed, commands typed on its input.</summary>
    public class AppHostTests : IDisposable
    {
        /// <summary>
        /// the value from before the test, put back in Dispose so a data folder set outside the
        /// tests outlives them
        /// </summary>
        private readonly string _oldData = Environment.GetEnvironmentVariable("HANDOVER_DATA");

        public AppHostTests()
        {
            // xUnit makes a new instance for each test, so each test gets its own new data folder
            // and no run reads the files of another
            Environment.SetEnvironmentVariable("HANDOVER_DATA", Path.Combine(Path.GetTempPath(), "handover-app-" + Guid.NewGuid().ToString("N")));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HANDOVER_DATA", _oldData);
        }

        /// <summary>Runs the app on the given input lines (its console, as the stand-ins use it) and returns what it printed.</summary>
        internal static string Run(params string[] pLines)
            => Run(new StringReader(string.Join("\n", pLines) + "\n"), new TextHost(() => new Handover.App()) { SettleTime = TimeSpan.FromSeconds(1) });

        /// <summary>Runs the app on the host given, on the input given (also the console's, as the stand-ins use it), and returns what it printed.</summary>
        internal static string Run(TextReader pInput, TextHost pHost)
        {
            var (oldIn, oldOut) = (Console.In, Console.Out);
            var output = new StringWriter();
            Console.SetIn(pInput);
            Console.SetOut(output);
            // the app starts as on a phone, in a new process: nobody is signed in (an earlier run's sign-in stays in this one)
            Csla.ApplicationContext.User = null;
            try
            {
                pHost.Run(pInput, output);
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                // the app's services show through its pages and wait for a user: the tests that run after this one have neither
                JALRATO.ServicesContainer.UnRegister<JALRATO.Services.UI.IValueSelectionService>();
                JALRATO.ServicesContainer.UnRegister<JALRATO.Services.UI.IMemoEditService>();
                JALRATO.ServicesContainer.UnRegister<JALRATO.Services.UI.IConfirmService>();
                JALRATO.ServicesContainer.UnRegister<JALRATO.Services.UI.IWaitingPanel>();
                JALRATO.ServicesContainer.UnRegister<JALRATO.Services.UI.IAlertService>();
                JALRATO.ServicesContainer.UnRegister<JALRATO.Services.UI.IRunURLService>();
                // nor do they expect the app's vocabulary
                JALRATO.Helper.Voca.Register(null);
            }
            // read after the console is put back: everything the run printed went to this writer
            return output.ToString();
        }

        [Fact]
        public void An_app_link_opens_the_page_its_url_names_where_the_cache_folder_command_opens_the_folder()
        {
            var shown = Run("type \"Enter User Name\" anna@company.example", "type \"Enter Your Password\" Anna#2024", "tap SignIn",
                "applink https://x.applinks.example/applink/JALRATO.Views.Commands", "type CmdEditor JALRATO.Cache.LocalFile.CacheFolder", "tap Run", "quit");
            // LastIndexOf keeps only what was printed after the app link, not the pages shown
            // while signing in
            Assert.Contains("== Commands ==", shown.Substring(shown.LastIndexOf("> applink", StringComparison.Ordinal)));
            var run = shown.Substring(shown.LastIndexOf("> tap Run", StringComparison.Ordinal));
            // the cache folder is expected in the temp folder, under JALRATO
            Assert.Contains("[open folder] " + Path.Combine(Path.GetTempPath(), "JALRATO"), run);
            Assert.DoesNotContain("Error", run);
        }

        [Fact]
        public void The_app_starts_on_the_sign_in_page_and_a_typed_name_reaches_its_model()
        {
            var shown = Run("type \"Enter User Name\" someone@company.example", "quit");
            Assert.Contains("== SignIn ==", shown);
            Assert.Contains("[button SignIn] Sign in", shown);
            Assert.Contains("[entry Enter User Name] someone@company.example", shown);
        }

        [Fact]
        public void Signing_in_leads_to_the_home_page_and_a_wrong_password_is_refused()
        {
            // the empty line comes after the refusal's message, before the next command
            var refused = Run("type \"Enter User Name\" anna@company.example", "type \"Enter Your Password\" wrong", "tap SignIn", "", "quit");
            Assert.Contains("Sorry, you entered the wrong user id and/or password", refused);
            Assert.DoesNotContain("== Home page", refused);

            var home = Run("type \"Enter User Name\" anna@company.example", "type \"Enter Your Password\" Anna#2024", "tap SignIn", "quit");
            Assert.Contains("== Home page(DEMO) ==", home);
            Assert.Contains("[tap InternalCheck] Internal check", home);
        }

        [Fact]
        public void Signing_out_returns_to_the_sign_in_page_with_the_user_name_kept()
        {
            var shown = Run("type \"Enter User Name\" anna@company.example", "type \"Enter Your Password\" Anna#2024", "tap SignIn", "tap Exit", "quit");
            // the name entry was printed before signing in too: only what follows the sign-out
            // shows it kept
            var afterExit = shown.Substring(shown.LastIndexOf("> tap Exit", StringComparison.Ordinal));
            Assert.Contains("Goodbye Anna Tran!!!", afterExit);
            Assert.Contains("[entry Enter User Name] anna@company.example", afterExit);
        }
    }
}
