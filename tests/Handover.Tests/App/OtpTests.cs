/*
 * Drives the one-time-code flow from end to end. A user is signed in through AzureLogin, an OTP_TA
 * model sends a code to a phone number, and the code that was texted is read back from OtpServer's
 * message log. The constructor points HANDOVER_DATA at a new folder for each test, and Dispose
 * restores the previous value. SignOut runs before and after each test because the signed-in user
 * lives in process-wide state: ApplicationContext.User and the stored user context. The tests
 * check that a correct code stores the phone and that a wrong or expired code stores nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Csla;
using Handover.ViewModel;
using JALRATO.Cloud.Members;
using JALRATO.Cloud.Table;
using JALRATO.Security;
using Otp;
using Xunit;
using static JALRATO.Ctx;

namespace Handover.Tests.App
{
    /// <summary>
    /// Phone verification by a one-time code, through OTP_TA as the pages SendOTP and VerifyOTP call it, with
    /// the SMS gateway and OTP service stand-in (stubs/Otp) and the cloud stand-in's chi@partner.example, who has no phone
    /// number. Each test has a data folder of its own (and so its own copy of the cloud's data).
    /// </summary>
    public class OtpTests : IDisposable
    {
        const string User = "chi@partner.example";
        const string Password = "Chi#2024";
        const string Phone = "0987 654 321";
        const string PhoneDigits = "0987654321";

        /// <summary>
        /// Field initializers run before the constructor body replaces the variable, so this
        /// captures the process's own value, even null, for Dispose to put back.
        /// </summary>
        private readonly string _oldData = Environment.GetEnvironmentVariable("HANDOVER_DATA");

        public OtpTests()
        {
            // The "N" format gives 32 hex digits with no dashes, so each test instance gets a
            // distinct folder name.
            Environment.SetEnvironmentVariable("HANDOVER_DATA", Path.Combine(Path.GetTempPath(), "handover-otp-" + Guid.NewGuid().ToString("N")));
            SignOut();
            // Started before any test sends a code, because SendCodeAsync reads the messages that
            // OtpServer records.
            OtpServer.Start();
        }

        public void Dispose()
        {
            SignOut();
            JALRATO.Helper.Voca.Register(null); // the host runs' App registered its vocabulary: tests after these expect none
            Environment.SetEnvironmentVariable("HANDOVER_DATA", _oldData);
        }

        static void SignOut()
        {
            ApplicationContext.User = null;
            // Both the CSLA user and the saved user context are cleared, so that the next host run
            // begins signed out.
            DeleteOldUserContext();
        }

        static async Task SignInAsync()
        {
            // Clears any leftover context before logging in. The assert fails the test right away
            // if the credentials are rejected, instead of failing later in an OTP step.
            DeleteOldUserContext();
            await AzureLogin.LoginWithSubscriberId(User, Password);
            Assert.True(ApplicationContext.User.Identity.IsAuthenticated);
        }

        /// <summary>SendOTP's "Next" with the phone number typed (and the country code, 84 by default): returns its model and the code the text message carried.</summary>
        static async Task<(OTP_TA model, string code)> SendCodeAsync(string pCountryCode = "84")
        {
            var model = DataPortal.Create<OTP_TA>();
            model.CountryCode = pCountryCode;
            model.PhoneNo = Phone;
            // Comparing the count before and after the send proves SendOTPAsync added exactly one
            // message, so the code read below is a new one.
            var count = OtpServer.Messages.Count;
            await model.SendOTPAsync();
            Assert.Equal(count + 1, OtpServer.Messages.Count);
            // The recipient key depends on the country code: "84" uses the bare digits, and any
            // other code is prefixed with "+", so "65" looks up "+650987654321". The regex
            // captures the digits after "code is: " at the end of the text.
            var match = Regex.Match(OtpServer.LastMessageTo((pCountryCode == "84" ? "" : "+" + pCountryCode) + PhoneDigits).Text, @"code is: (\d+)$");
            Assert.True(match.Success);
            return (model, match.Groups[1].Value);
        }

        /// <summary>
        /// Runs the app host through a sign-in as this user, then quits, and returns everything the
        /// host printed so that callers can look for page headings.
        /// </summary>
        static string SignInOnTheHost() => AppHostTests.Run($"type \"Enter user name\" {User}", $"type \"Enter your password\" {Password}", "tap SignIn", "quit");

        [Fact]
        public async Task A_user_without_a_phone_gets_the_send_page_and_a_six_digit_code_by_sms()
        {
            // A user with no phone number on file is sent to the SendOTP page right after signing
            // in.
            Assert.Contains("== SendOTP ==", SignInOnTheHost());

            await SignInAsync();
            var recorder = Recorder.Install();
            var (_, code) = await SendCodeAsync();

            Assert.Matches("^[0-9]{6}$", code);
            Assert.Contains("OTP has been sent to " + Phone, recorder.Messages);
            // Both sides are lower-cased so the check ignores case. The expected line is a tab,
            // the digits-only number, a tab, then the message text.
            Assert.Contains($"\t{PhoneDigits}\tYour otp code is: {code}".ToLowerInvariant(), File.ReadAllText(OtpServer.MessagesFile).ToLowerInvariant());
        }

        [Fact]
        public async Task The_right_code_saves_the_phone_and_the_next_sign_in_goes_home()
        {
            await SignInAsync();
            var recorder = Recorder.Install();
            var (model, code) = await SendCodeAsync();

            model.OtpCode = code;
            Assert.True(await model.IsOTPCorrectAsync());

            Assert.Contains("OTP code is OK", recorder.Messages);
            // The local user info keeps the phone as typed, with spaces, while the subscriber
            // record holds only the digits.
            Assert.Equal(Phone, UserInfo.GetInfo("PhoneNo"));
            Assert.Equal(PhoneDigits, (await Subscriber.GetSubscriberAsync(User)).PhoneNo);
            // A code sent with another country code must verify as well. After that, a host
            // sign-in lands on the home page and not on SendOTP, because a phone is now saved.
            var (abroad, abroadCode) = await SendCodeAsync("65");
            abroad.OtpCode = abroadCode;
            Assert.True(await abroad.IsOTPCorrectAsync());
            var next = SignInOnTheHost();
            Assert.Contains("== Home page(DEMO) ==", next);
            Assert.DoesNotContain("== SendOTP ==", next);
        }

        [Fact]
        public async Task A_wrong_code_and_a_code_past_its_ten_minutes_are_refused()
        {
            await SignInAsync();
            var recorder = Recorder.Install();
            var (model, code) = await SendCodeAsync();

            // Adds one and wraps at a million so the wrong code stays six digits: 123456 becomes
            // 123457, and 999999 becomes 000000.
            model.OtpCode = ((int.Parse(code) + 1) % 1000000).ToString("000000");
            Assert.False(await model.IsOTPCorrectAsync());

            // Overwrites the stored entry for this phone with the same code but an ExpireAt one
            // minute in the past, in yyyyMMddHHmmss UTC form. That way only the expiry can explain
            // the refusal that follows.
            await new Writer("jalrato.OTPCodes", PhoneDigits).SaveDictionaryAsync(PhoneDigits, code,
                new Dictionary<string, string> { { "ExpireAt", DateTime.UtcNow.AddMinutes(-1).ToString("yyyyMMddHHmmss") } });
            model.OtpCode = code;
            Assert.False(await model.IsOTPCorrectAsync());

            Assert.DoesNotContain("OTP code is OK", recorder.Messages);
            // Neither refusal may store the phone, so both the local info and the subscriber
            // record stay empty.
            Assert.Equal("", UserInfo.GetInfo("PhoneNo"));
            Assert.Equal("", (await Subscriber.GetSubscriberAsync(User)).PhoneNo);
        }
    }
}
