// Stand-in for Acr.UserDialogs, written from the app's calls (PromptAsync, TimePromptAsync, ShowLoading,
// HideLoading). Dialogs go through the host: a prompt writes one line to Console.Out (tag, title, message,
// default/hint) and reads exactly ONE line from Console.In.
//   PromptAsync:     end of input = cancelled (Ok=false). An empty line = the default Text if one is set,
//                    else cancelled (or Ok with "" when IsCancellable is false). Anything else = Ok with it.
//   TimePromptAsync: the answer is HH:mm (or H:mm, HH:mm:ss). Empty line = SelectedTime if set, else
//                    cancelled; end of input or a line that is not a time of day = cancelled.
//   ShowLoading prints "[loading] title"; HideLoading prints "[loading done]" if a loading was showing.
// UserDialogs.Instance can be replaced (e.g. by the host).
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum InputType { Default, Name, Email, Number, DecimalNumber, Password, NumericPassword, Phone, Url }

    public enum MaskType { Black, Clear, Gradient, None }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public string Placeholder { get; set; }
        public string Text { get; set; }
        public InputType InputType { get; set; }
        public bool IsCancellable { get; set; } = true;
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text) { Ok = ok; Text = text; }
        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public class TimePromptConfig
    {
        public string Title { get; set; }
        public TimeSpan? SelectedTime { get; set; }
        public bool Use24HourClock { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public bool IsCancellable { get; set; } = true;
    }

    public class TimePromptResult
    {
        public TimePromptResult(bool ok, TimeSpan time) { Ok = ok; SelectedTime = time; }
        public bool Ok { get; }
        public TimeSpan SelectedTime { get; }
        public TimeSpan Value => SelectedTime;
    }

    public interface IUserDialogs
    {
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        void Toast(string message);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new HostUserDialogs();
    }

    internal sealed class HostUserDialogs : IUserDialogs
    {
        static readonly string[] timeFormats = { @"h\:mm", @"hh\:mm", @"h\:mm\:ss", @"hh\:mm\:ss" };
        bool loading;

        static string Join(params string[] parts) => string.Join(" - ", Array.FindAll(parts, p => !string.IsNullOrWhiteSpace(p)));

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var hasDefault = !string.IsNullOrEmpty(config.Text);
            var line = Join(config.Title, config.Message)
                + (hasDefault ? $" [default: {config.Text}]" : "")
                + (string.IsNullOrEmpty(config.Placeholder) ? "" : $" (hint: {config.Placeholder})")
                + (hasDefault ? " (empty line = default)" : config.IsCancellable ? " (empty line = cancel)" : "");
            Console.Out.WriteLine("[prompt] " + line);
            var answer = Console.In.ReadLine();
            if (answer == null) return Task.FromResult(new PromptResult(false, ""));
            if (answer.Length > 0) return Task.FromResult(new PromptResult(true, answer));
            if (hasDefault) return Task.FromResult(new PromptResult(true, config.Text));
            return Task.FromResult(new PromptResult(!config.IsCancellable, ""));
        }

        public Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null)
        {
            var def = config.SelectedTime;
            Console.Out.WriteLine("[time] " + Join(config.Title, "HH:mm?")
                + (def.HasValue ? $" [default: {def.Value:hh\\:mm}] (empty line = default)" : " (empty line = cancel)"));
            var answer = Console.In.ReadLine()?.Trim();
            if (answer == null) return Task.FromResult(new TimePromptResult(false, def ?? TimeSpan.Zero));
            if (answer.Length == 0) return Task.FromResult(new TimePromptResult(def.HasValue, def ?? TimeSpan.Zero));
            if (TimeSpan.TryParseExact(answer, timeFormats, CultureInfo.InvariantCulture, out var time) && time < TimeSpan.FromDays(1))
                return Task.FromResult(new TimePromptResult(true, time));
            Console.Out.WriteLine("[time] not a time of day (HH:mm): " + answer);
            return Task.FromResult(new TimePromptResult(false, def ?? TimeSpan.Zero));
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            loading = true;
            Console.Out.WriteLine("[loading] " + title);
        }

        /// <summary>A short message that needs no answer: printed for the host.</summary>
        public void Toast(string message)
        {
            Console.Out.WriteLine("[toast] " + message);
        }

        public void HideLoading()
        {
            if (!loading) return;
            loading = false;
            Console.Out.WriteLine("[loading done]");
        }
    }
}
