// Stands in for the two outside services of the phone verification (Handover.ViewModel.OTP_TA), which can't be had here:
//  - the SMS gateway (https://sms.example/apismsservice): POST, Basic authorization, form fields Src, Des, Message;
//    answers {"status":"1"} when it took the message. Each message is printed ("[sms] to=DES TEXT") and kept: in
//    Messages, and as a line "time<TAB>to<TAB>text" in <app data>/sms/messages.txt.
//  - the OTP verification service (https://otp-services.example/api/VerifyOTPService): GET, headers phoneno and otp;
//    checks the code against the row the app wrote through the cloud stand-in's table Writer ("jalrato.OTPCodes":
//    the phone number as row key, the code as Value, ExpireAt UTC yyyyMMddHHmmss) and answers {"data":"OK"} when the
//    code is that row's and not past ExpireAt, else {"data":"WRONG"|"EXPIRED"|"NOT_FOUND", "message":...}.
// Both are one HTTP server on 127.0.0.1 (port HANDOVER_OTP_PORT, else a free one), started by Start(), which points the
// settings HANDOVER_SMS_GATEWAY and HANDOVER_OTP_SERVICE at it when they are not set. The host and the tests call Start().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JALRATO.Cloud.Table;
using JALRATO.Services;

namespace Otp
{
    /// <summary>A text message the gateway was given.</summary>
    public sealed class SmsMessage
    {
        public DateTime At { get; init; }
        public string From { get; init; }
        public string To { get; init; }
        public string Text { get; init; }

        public override string ToString() => $"to={To} {Text}";
    }

    public static class OtpServer
    {
        public const string SmsPath = "/apismsservice";
        public const string VerifyPath = "/api/VerifyOTPService";
        public const string OtpTable = "jalrato.OTPCodes";

        private static readonly object _lock = new object();
        private static readonly List<SmsMessage> _messages = new List<SmsMessage>();
        private static HttpListener _listener;

        /// <summary>The server's address ("http://127.0.0.1:PORT"), empty until started.</summary>
        public static string BaseAddress { get; private set; } = string.Empty;

        /// <summary>
        /// Starts the server once (later calls return the same address) and points HANDOVER_SMS_GATEWAY and
        /// HANDOVER_OTP_SERVICE at it unless they are set already. Returns the server's address.
        /// </summary>
        public static string Start()
        {
            lock (_lock)
            {
                if (_listener == null)
                {
                    var fixedPort = int.TryParse(Environment.GetEnvironmentVariable("HANDOVER_OTP_PORT"), out var p) && p > 0 ? p : 0;
                    for (var attempt = 0; ; attempt++)
                    {
                        var port = fixedPort > 0 ? fixedPort : FreePort();
                        var listener = new HttpListener();
                        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                        try
                        {
                            listener.Start();
                        }
                        catch (HttpListenerException) when (fixedPort == 0 && attempt < 5)
                        {
                            continue;
                        }
                        _listener = listener;
                        BaseAddress = $"http://127.0.0.1:{port}";
                        break;
                    }
                    var started = _listener;
                    Task.Run(() => ServeAsync(started));
                }
                SetDefault("HANDOVER_SMS_GATEWAY", BaseAddress + SmsPath);
                SetDefault("HANDOVER_OTP_SERVICE", BaseAddress + VerifyPath);
                return BaseAddress;
            }
        }

        /// <summary>The messages the gateway was given since the program started, oldest first.</summary>
        public static IReadOnlyList<SmsMessage> Messages
        {
            get { lock (_messages) return _messages.ToList(); }
        }

        /// <summary>The last message sent to <paramref name="pTo"/> (spaces ignored), or null.</summary>
        public static SmsMessage LastMessageTo(string pTo)
        {
            var to = (pTo ?? string.Empty).Replace(" ", string.Empty);
            lock (_messages) return _messages.LastOrDefault(m => m.To == to);
        }

        /// <summary>The file that keeps every message, one a line: time, tab, recipient, tab, text.</summary>
        public static string MessagesFile
        {
            get
            {
                var folder = Path.Combine(FileRepository.GetAppFolder(), "sms");
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, "messages.txt");
            }
        }

        private static void SetDefault(string pName, string pValue)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(pName)))
                Environment.SetEnvironmentVariable(pName, pValue);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static async Task ServeAsync(HttpListener pListener)
        {
            while (pListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await pListener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!pListener.IsListening)
                {
                    break;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext pContext)
        {
            try
            {
                var request = pContext.Request;
                var path = request.Url?.AbsolutePath.TrimEnd('/') ?? string.Empty;
                if (path.Equals(SmsPath, StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
                    ReceiveSms(pContext);
                else if (path.Equals(VerifyPath, StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "GET")
                    Verify(pContext);
                else
                    Answer(pContext, 404, new Dictionary<string, string> { { "error", $"No service at {request.HttpMethod} {path}" } });
            }
            catch (Exception ex)
            {
                try { Answer(pContext, 500, new Dictionary<string, string> { { "error", ex.Message } }); } catch { }
            }
        }

        // The SMS gateway: Basic authorization with a user name, a sender, a phone number and a text.
        private static void ReceiveSms(HttpListenerContext pContext)
        {
            var request = pContext.Request;
            if (!HasBasicUser(request.Headers["Authorization"]))
            {
                Answer(pContext, 401, new Dictionary<string, string> { { "status", "0" }, { "error", "Basic authorization is needed" } });
                return;
            }
            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                body = reader.ReadToEnd();
            var form = ParseForm(body);
            form.TryGetValue("Src", out var from);
            form.TryGetValue("Des", out var to);
            form.TryGetValue("Message", out var text);
            to = (to ?? string.Empty).Replace(" ", string.Empty);
            if (!Regex.IsMatch(to, @"^\+?[0-9]{6,15}$") || string.IsNullOrWhiteSpace(text))
            {
                Answer(pContext, 400, new Dictionary<string, string> { { "status", "0" }, { "error", "A phone number (Des) and a text (Message) are needed" } });
                return;
            }

            var message = new SmsMessage { At = DateTime.Now, From = from ?? string.Empty, To = to, Text = text };
            lock (_messages)
            {
                _messages.Add(message);
                File.AppendAllText(MessagesFile, $"{message.At:yyyy-MM-dd HH:mm:ss}\t{to}\t{text.Replace("\r", " ").Replace("\n", " ")}{Environment.NewLine}");
            }
            Console.Out.WriteLine("[sms] " + message);
            Answer(pContext, 200, new Dictionary<string, string> { { "status", "1" } });
        }

        // The OTP verification: the code must be the one stored for the phone number and not past its ExpireAt.
        private static void Verify(HttpListenerContext pContext)
        {
            var phone = (pContext.Request.Headers["phoneno"] ?? string.Empty).Replace(" ", string.Empty);
            var otp = (pContext.Request.Headers["otp"] ?? string.Empty).Replace(" ", string.Empty);
            if (phone.Length == 0)
            {
                Answer(pContext, 400, new Dictionary<string, string> { { "data", "BAD_REQUEST" }, { "message", "The header phoneno is needed" } });
                return;
            }

            string data, message;
            var row = FindCode(phone);
            if (row == null)
            {
                data = "NOT_FOUND";
                message = "No OTP code was sent to " + phone;
            }
            else if (otp.Length == 0 || !row.TryGetValue("Value", out var code) || code != otp)
            {
                data = "WRONG";
                message = "The OTP code is not correct";
            }
            else if (!row.TryGetValue("ExpireAt", out var expireAt)
                     || !DateTime.TryParseExact(expireAt, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var expiry)
                     || DateTime.UtcNow > expiry)
            {
                data = "EXPIRED";
                message = "The OTP code has expired";
            }
            else
            {
                data = "OK";
                message = "The OTP code is correct";
            }
            Console.Out.WriteLine($"[otp] {phone} {otp}: {data}");
            Answer(pContext, 200, new Dictionary<string, string> { { "data", data }, { "message", message } });
        }

        /// <summary>
        /// The row stored for the phone number: the row whose key is the number, else (a number with a country code,
        /// "+CC" and the number) the newest row whose key is "+" ... the number.
        /// </summary>
        private static Dictionary<string, string> FindCode(string pPhone)
        {
            var file = Writer.TableFile(OtpTable);
            if (!File.Exists(file)) return null;
            var rows = (JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(file)) ?? new List<Dictionary<string, string>>())
                .Select(r => new Dictionary<string, string>(r, StringComparer.OrdinalIgnoreCase))
                .ToList();
            string Key(Dictionary<string, string> r) => r.TryGetValue("RowKey", out var k) ? k : string.Empty;
            string Stamp(Dictionary<string, string> r) => r.TryGetValue("Timestamp", out var t) ? t : string.Empty;
            return rows.Where(r => Key(r) == pPhone).OrderByDescending(Stamp, StringComparer.Ordinal).FirstOrDefault()
                ?? rows.Where(r => Key(r).StartsWith("+") && Key(r).EndsWith(pPhone)).OrderByDescending(Stamp, StringComparer.Ordinal).FirstOrDefault();
        }

        private static bool HasBasicUser(string pAuthorization)
        {
            if (pAuthorization == null || !pAuthorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            try
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(pAuthorization.Substring(6).Trim()));
                var colon = pair.IndexOf(':');
                return colon > 0 && pair.Substring(0, colon).Trim().Length > 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static Dictionary<string, string> ParseForm(string pBody)
        {
            var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (pBody ?? string.Empty).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        private static void Answer(HttpListenerContext pContext, int pStatus, Dictionary<string, string> pJson)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(pJson));
            pContext.Response.StatusCode = pStatus;
            pContext.Response.ContentType = "application/json; charset=utf-8";
            pContext.Response.ContentLength64 = bytes.Length;
            pContext.Response.OutputStream.Write(bytes, 0, bytes.Length);
            pContext.Response.OutputStream.Close();
        }
    }
}
