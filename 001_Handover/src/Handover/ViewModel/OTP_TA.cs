/*
 * Holds a phone number and a one-time code for checking a user's phone, as a CSLA editable
 * business object. SendOTPAsync validates the number and derives a six-digit code from the number
 * and the current UTC time. It stores that code with a ten-minute expiry through a Writer, then
 * texts it through the nested SMS helper. IsOTPCorrectAsync sends the number and the typed code to
 * a verification endpoint. On a data value of OK, it saves the number for the subscriber and in
 * user info. Both methods address the number in the form GetToPhoneNo builds, so that form must
 * stay shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using Csla;
using JALRATO.CORE;
using JALRATO.Services;
using JALRATO.Helper;
using JALRATO.Set.FileSys;
using JALRATO.Cloud.Members;
using JALRATO.Cloud.Table;
using JALRATO.Bash;
using JALRATO.Services.UI;
using static JALRATO.Ctx;
using Xamarin.Essentials;
using JALRATO.Helper.Exceptions;
using System.Net.Http;
using Newtonsoft.Json;
using JALRATO.Helper.Extension;
using static Handover.ViewModel.OTP_TA;

namespace Handover.ViewModel
{
    [Serializable]
    public class OTP_TA : EBO<OTP_TA>
    {

        public static readonly PropertyInfo<string> CountryCodeProperty = RegisterProperty<string>(c => c.CountryCode, "84");
        public string CountryCode
        {
            get { return GetProperty(CountryCodeProperty); }
            set { SetProperty(CountryCodeProperty, value); }
        }


        public static readonly PropertyInfo<string> PhoneNoProperty = RegisterProperty<string>(c => c.PhoneNo, "");
        public string PhoneNo
        {
            get { return GetProperty(PhoneNoProperty); }
            set { SetProperty(PhoneNoProperty, value); }
        }

        public static readonly PropertyInfo<string> OtpCodeProperty = RegisterProperty<string>(c => c.OtpCode, "");
        public string OtpCode
        {
            get { return GetProperty(OtpCodeProperty); }
            set { SetProperty(OtpCodeProperty, value); }
        }

        /// <summary>
        /// RunLocal keeps creation on the client, and Create sets the country code again when the
        /// object is made.
        /// </summary>
        [Csla.RunLocalAttribute]
        [Csla.Create]
        private void Create()
        {
            CountryCode = "84";
        }

        #region Authenticate, validate or generate OTPs

        /// <summary>
        /// Spaces are removed before the pattern of 9 to 12 digits or whitespace is tried, so '090
        /// 123 4567' is tested as '0901234567'. A null number fails before any match.
        /// </summary>
        public bool IsTelephoneValid()
        {
            if ((PhoneNo == null) || (!PhoneNo.Replace(" ", String.Empty).MatchesRegExp(@"[0-9\s]{9,12}")))
            {
                return false;
            }
            return true;
        }
        public async Task SendOTPAsync()
        {
            try
            {

                if (!IsTelephoneValid())
                {
                    ExceptionThower.BusinessRuleStop(JALRATO.Helper.Voca.Translate("Telephone Number is not valid"));
                    return;
                }

                string toPhoneNo = GetToPhoneNo();
                var sentMsg = JALRATO.Helper.Voca.Translate("Your OTP code is: {0}");

                string otp, result;
                // The code is saved under toPhoneNo before the SMS goes out, which is the same key
                // the verify call sends as phoneno.
                otp = await GenerateOTPAsync(toPhoneNo);

                var msg = string.Format(sentMsg, otp);
                var json = await SMSService_TA.SendSMSAsync(toPhoneNo, msg);

                var resp = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                // The success toast shows only when the gateway's JSON has status "1". Any other
                // reply ends without a message.
                if (resp.TryGetValue("status", out result) && result == "1")
                {
                    AlertService.Toast("OTP has been sent to " + PhoneNo);
                }
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
            }
            finally
            {
                // Runs on success and on error alike.
                WaitingService.Done();
            }

        }

        /// <summary>The number the code is sent to and kept under: the bare number in Vietnam (84), else +country code and number.</summary>
        private string GetToPhoneNo()
        {
            // The plus sign is dropped first. '+84' is treated as 84, while '+1' with '555 0100'
            // gives '+15550100'.
            string countryCode = CountryCode.Trim().Replace("+", "");
            if (countryCode == "84")
            {
                return PhoneNo.Replace(" ", String.Empty);
            }
            return "+" + countryCode + PhoneNo.Replace(" ", String.Empty);
        }

        /// <summary>
        /// The number and the typed code travel as request headers on a GET. A non-success status
        /// throws at EnsureSuccessStatusCode. A success reply without data equal to OK returns
        /// false.
        /// </summary>
        public async Task<Boolean> IsOTPCorrectAsync()
        {
            string endpoint = AppConfig.GetAppConfigInfo("HANDOVER_OTP_SERVICE").Nz("https://otp-services.example/api/VerifyOTPService");
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            headers.Add("phoneno", GetToPhoneNo());
            headers.Add("otp", OtpCode.Replace(" ", String.Empty));
            HttpRequestMessage request = BuildRequest(HttpMethod.Get, endpoint, headers);
            var client = new HttpClient();
            AI.Wait("Verifying OTP", PhoneNo);
            var dataResponse = await client.SendAsync(request);
            AI.Done();
            dataResponse.EnsureSuccessStatusCode();
            if (dataResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                if (JsonConvert.DeserializeObject<Dictionary<string, string>>(await dataResponse.Content.ReadAsStringAsync()).TryGetValue("data", out string result) && result == "OK")
                {
                    // The subscriber update is not awaited; the local user info is written right
                    // after it.
                    Subscriber.UpdatePhoneNoAsync(UserInfo.GetInfo("SubscriberId"), PhoneNo).TaskFireAndForget();
                    UserInfo.GetUserInfos().InsertUpdate("PhoneNo", PhoneNo);
                    AlertService.Toast("OTP code is OK");
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Headers that are already on the request are skipped. The case-insensitive dictionaries
        /// built by the callers already rule out keys that differ only by case.
        /// </summary>
        private static HttpRequestMessage BuildRequest(HttpMethod pVerb, string CommandUrl, Dictionary<string, string> pHeader)
        {
            var httpRequestMessage = new HttpRequestMessage
            {
                Method = pVerb,
                RequestUri = new Uri(CommandUrl)
            };

            if (pHeader != null)
            {
                foreach (var item in pHeader)
                {
                    if (!httpRequestMessage.Headers.Contains(item.Key))
                    {
                        httpRequestMessage.Headers.Add(item.Key, item.Value);
                    }
                }
            }
            return httpRequestMessage;
        }

        #endregion

        /// <summary>
        /// Sends texts to the gateway using a Basic Authorization header. The sender, destination
        /// and message are posted as form fields.
        /// </summary>
        private static class SMSService_TA
        {

            public static string EndPoint => AppConfig.GetAppConfigInfo("HANDOVER_SMS_GATEWAY").Nz("https://sms.example/apismsservice");
            public const string Source = "DEMO SENDER";
            public const string userName = "<sms-username>";
            public const string password = "<sms-password>";

            internal static async Task<string> SendSMSAsync(string phoneno, string msg)
            {

                var client = new HttpClient();

                // The credential is the base64 of name, a colon and password, with only the name
                // trimmed.
                var byteArray = Encoding.UTF8.GetBytes(userName.Trim() + ":" + password);
                var credential = Convert.ToBase64String(byteArray);
                client.DefaultRequestHeaders.Add("Authorization", "Basic " + credential);

                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                headers.Add("Src", Source);
                headers.Add("Des", phoneno);
                headers.Add("Message", msg);
                HttpRequestMessage request = BuildRequest(HttpMethod.Post, EndPoint, headers);

                var dataResponse = await client.SendAsync(request);
                dataResponse.EnsureSuccessStatusCode();
                if (dataResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return await dataResponse.Content.ReadAsStringAsync();

                }
                // Reached only for a 2xx status other than OK, which the caller then gets as an
                // empty string.
                return string.Empty;



            }
            /// <summary>
            /// Unlike the outer BuildRequest, this one puts the pairs into a form-urlencoded body
            /// rather than into headers.
            /// </summary>
            private static HttpRequestMessage BuildRequest(HttpMethod pVerb, string CommandUrl, Dictionary<string, string> @params)
            {
                var httpRequestMessage = new HttpRequestMessage
                {
                    Method = pVerb,
                    RequestUri = new Uri(CommandUrl)
                };

                if (@params != null)
                {
                    var list = new List<KeyValuePair<string, string>>();
                    foreach (var item in @params)
                    {
                        list.Add(item);
                    }
                    httpRequestMessage.Content = new FormUrlEncodedContent(list);
                }
                return httpRequestMessage;
            }
        }

        /// <summary>
        /// The seed is the number joined to the UTC time to the second, as number_yyyyMMddHHmmss.
        /// The expiry is stored ten minutes later in the same format, keyed by the number.
        /// </summary>
        private static async Task<String> GenerateOTPAsync(string phoneno)
        {
            DateTime now;
            string nowCreatedDateString;
            now = DateTime.UtcNow;
            var timeToPass = now.AddMinutes(10);
            nowCreatedDateString = phoneno + "_" + string.Format("{0:yyyyMMddHHmmss}", now);
            var OTPCode = GenerateOTP(nowCreatedDateString, 6);

            var writer = new Writer("jalrato.OTPCodes", phoneno);
            await writer.SaveDictionaryAsync(phoneno, OTPCode, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "ExpireAt", string.Format("{0:yyyyMMddHHmmss}", timeToPass) } });

            return OTPCode;
        }


        /// <summary>
        /// The length is capped at 10. The CRC32 of the hash is taken modulo 10^len, then FitLeft
        /// fits the result to len with '0'. For example, a checksum of 4000123 with len 6 leaves
        /// 123, which becomes '000123'.
        /// </summary>
        private static string GenerateOTP(string theText, int len = 6)
        {
            len = Math.Min(len, 10);
            var hash = JALRATOHash.Hash(theText);
            return (Convert.ToInt64(CRC32.ComputeChecksum(hash)) % (long)Math.Pow(10, len)).ToString().FitLeft(len, '0');
        }
    }
}
