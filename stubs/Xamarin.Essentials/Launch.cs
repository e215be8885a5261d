// Stand-in for Xamarin.Essentials Email, Sms, Browser and Launcher, written from the app's calls: the host
// has no mail client, messenger or browser, so each request is handed to the host as one line on
// Console.Out ("[email] ...", "[sms] ...", "[browser] url", "[launch] url", "[open file] path").
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<string> Cc { get; set; } = new List<string>();
        public List<string> Bcc { get; set; } = new List<string>();
    }

    public class SmsMessage
    {
        public string Body { get; set; }
        public List<string> Recipients { get; set; } = new List<string>();
    }

    public enum BrowserLaunchMode { SystemPreferred, External }
    public enum BrowserTitleMode { Default, Show, Hide }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
    }

    public class OpenFileRequest
    {
        public string Title { get; set; }
        public ReadOnlyFile File { get; set; }
    }

    internal static class HostOut
    {
        internal static void Line(string text) => Console.Out.WriteLine(text);
        internal static string OneLine(string s) => (s ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        internal static string List(IEnumerable<string> items) => items == null ? "" : string.Join(",", items);
    }

    public static class Email
    {
        /// <summary>
        /// Writes one line and completes at once instead of opening a mail composer as
        /// Xamarin.Essentials does.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            var line = "[email] to=" + HostOut.List(message.To);
            if (message.Cc?.Count > 0) line += " cc=" + HostOut.List(message.Cc);
            if (message.Bcc?.Count > 0) line += " bcc=" + HostOut.List(message.Bcc);
            HostOut.Line(line + " subject=" + HostOut.OneLine(message.Subject) + " body=" + HostOut.OneLine(message.Body));
            return Task.CompletedTask;
        }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            HostOut.Line("[sms] to=" + HostOut.List(message?.Recipients) + " body=" + HostOut.OneLine(message?.Body));
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            HostOut.Line("[browser] " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// True for any absolute URI, whereas Xamarin.Essentials asks the system whether an app can
        /// handle it.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));

        public static Task OpenAsync(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var u)) throw new UriFormatException("Not an absolute URI: " + uri);
            HostOut.Line("[launch] " + u.OriginalString);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Any absolute URI counts as opened, whereas in Xamarin.Essentials false also means that
        /// no app could open it.
        /// </summary>
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri) return Task.FromResult(false);
            HostOut.Line("[launch] " + uri.OriginalString);
            return Task.FromResult(true);
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            var path = request?.File?.FullPath ?? throw new ArgumentNullException(nameof(request));
            if (!File.Exists(path) && !Directory.Exists(path)) throw new FileNotFoundException("File not found", path);
            HostOut.Line((File.Exists(path) ? "[open file] " : "[open folder] ") + path);
            return Task.CompletedTask;
        }
    }
}
