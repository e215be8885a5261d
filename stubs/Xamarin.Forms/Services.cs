// Stand-in for Xamarin.Forms Device, MessagingCenter and Command / Command<T>, written from how the Handover app
// uses them, plus the hooks a host plugs into (Xamarin.Forms.Internals): the main-thread dispatcher
// (Device.PlatformServices), list views it can print and tap (IHostItemsView), and the text dialogs (HostDialogs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";

        /// <summary>Set by the host: runs actions on its UI thread. Without it, actions run inline.</summary>
        public static IPlatformServices PlatformServices { get; set; }

        /// <summary>The app was written for phones; the stand-in reports Android unless the host says otherwise.</summary>
        public static string RuntimePlatform => PlatformServices?.RuntimePlatform ?? Android;
        public static FlowDirection FlowDirection { get; set; } = FlowDirection.LeftToRight;
        public static bool IsInvokeRequired => PlatformServices?.IsInvokeRequired ?? false;

        /// <summary>
        /// Without PlatformServices the action runs at once on the calling thread. Xamarin.Forms
        /// instead throws when Forms.Init has not set up its platform services.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (PlatformServices != null) PlatformServices.BeginInvokeOnMainThread(action);
            else action();
        }

        public static Task InvokeOnMainThreadAsync(Action action)
            => InvokeOnMainThreadAsync<object>(() => { action(); return null; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (!IsInvokeRequired)
            {
                try { return Task.FromResult(func()); }
                catch (Exception ex) { return Task.FromException<T>(ex); }
            }
            var tcs = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() =>
            {
                try { tcs.TrySetResult(func()); }
                catch (Exception ex) { tcs.TrySetException(ex); }
            });
            return tcs.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
            => InvokeOnMainThreadAsync<object>(async () => { await funcTask().ConfigureAwait(true); return null; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (!IsInvokeRequired)
            {
                try { return funcTask(); }
                catch (Exception ex) { return Task.FromException<T>(ex); }
            }
            var tcs = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(async () =>
            {
                try { tcs.TrySetResult(await funcTask().ConfigureAwait(true)); }
                catch (Exception ex) { tcs.TrySetException(ex); }
            });
            return tcs.Task;
        }

        /// <summary>Calls <paramref name="callback"/> on the main thread every <paramref name="interval"/> while it returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (PlatformServices != null) { PlatformServices.StartTimer(interval, callback); return; }
            // Without PlatformServices the callback runs on thread-pool threads from
            // System.Threading.Timer, not on a main thread as in Xamarin.Forms. The first call
            // comes only after one full interval.
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback()) timer.Dispose();
            }, null, interval, interval);
        }

        /// <summary>Font sizes of the named sizes (Android's).</summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => GetNamedSize(size, targetElementType);

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());

        /// <summary>
        /// These are fixed sizes whatever the platform and element type, and the useOldSizes
        /// overload ends up here too, whereas Xamarin.Forms asks the running platform for them.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        [Obsolete("Use switch(RuntimePlatform) instead.")]
        public static void OnPlatform(Action iOS = null, Action Android = null, Action WinPhone = null, Action Default = null)
        {
            // The WinPhone action is never used here, so any platform other than iOS or Android
            // runs Default, whereas Xamarin.Forms used WinPhone for its Windows platforms.
            var a = RuntimePlatform == Device.iOS ? iOS : RuntimePlatform == Device.Android ? Android : null;
            (a ?? Default)?.Invoke();
        }

        [Obsolete("Use switch(RuntimePlatform) instead.")]
        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
            => RuntimePlatform == Device.iOS ? iOS : RuntimePlatform == Device.Android ? Android : WinPhone;
    }

    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
        void Send<TSender>(TSender sender, string message) where TSender : class;
        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;
        void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
        void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
    }

    /// <summary>Messages between objects: subscribers are keyed by message name, sender type and argument type (as in Xamarin.Forms).</summary>
    public class MessagingCenter : IMessagingCenter
    {
        sealed class Subscription
        {
            /// <summary>
            /// The subscriber and the callback are held by strong references, unlike Xamarin.Forms,
            /// which keeps subscribers weakly. Here a subscription and everything its callback
            /// captures stay alive until Unsubscribe removes them.
            /// </summary>
            public object Subscriber;
            public object Source;
            public Action<object, object> Callback;
        }

        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        readonly Dictionary<(string, Type, Type), List<Subscription>> _subs = new Dictionary<(string, Type, Type), List<Subscription>>();
        readonly object _lock = new object();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => Instance.Send(sender, message, args);
        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Instance.Send(sender, message);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Instance.Unsubscribe<TSender>(subscriber, message);

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);
        }

        void IMessagingCenter.Send<TSender>(TSender sender, string message)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), null, sender, null);
        }

        void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        }

        void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        }

        void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => InnerUnsubscribe(message, typeof(TSender), typeof(TArgs), subscriber);
        void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => InnerUnsubscribe(message, typeof(TSender), null, subscriber);

        void InnerSend(string message, Type senderType, Type argType, object sender, object args)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            List<Subscription> list;
            lock (_lock)
            {
                if (!_subs.TryGetValue((message, senderType, argType), out var l)) return;
                list = l.ToList();
            }
            foreach (var s in list)
            {
                // Each subscription is checked again just before its callback, so one that is
                // removed by an earlier callback during the same Send is skipped.
                lock (_lock) { if (!_subs.TryGetValue((message, senderType, argType), out var now) || !now.Contains(s)) continue; }
                if (s.Source == null || ReferenceEquals(s.Source, sender)) s.Callback(sender, args);
            }
        }

        void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, object source, Action<object, object> callback)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (_lock)
            {
                var key = (message, senderType, argType);
                if (!_subs.TryGetValue(key, out var list)) _subs[key] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = subscriber, Source = source, Callback = callback });
            }
        }

        void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (_lock)
            {
                if (_subs.TryGetValue((message, senderType, argType), out var list))
                    list.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber));
            }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        { _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute)); }
        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => { if (IsValid(o)) execute((T)o); })
        { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(o => { if (IsValid(o)) execute((T)o); }, o => IsValid(o) && canExecute((T)o))
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        static bool IsValid(object o)
        {
            if (o == null) return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            return o is T;
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>What a host supplies: its UI thread (see Device.PlatformServices).</summary>
    public interface IPlatformServices
    {
        string RuntimePlatform { get; }
        bool IsInvokeRequired { get; }
        void BeginInvokeOnMainThread(Action action);
        void StartTimer(TimeSpan interval, Func<bool> callback);
    }

    /// <summary>
    /// A view showing a list of items (ListView here; other stand-ins, e.g. SfListView, may implement it too) so a
    /// text host can print each item's row and tap it.
    /// </summary>
    public interface IHostItemsView
    {
        /// <summary>The items in display order.</summary>
        IEnumerable<object> HostItems { get; }
        /// <summary>The row shown for an item (a cell or a view with the item as BindingContext), or null.</summary>
        Element HostRowFor(object item);
        /// <summary>A tap on the item's row (selection and tap events).</summary>
        void HostTap(object item);
    }

    /// <summary>
    /// The text dialogs: each writes its text to <see cref="Out"/> and reads exactly one line from <see cref="In"/>
    /// (Console.Out / Console.In unless the host sets them). Other stand-ins may do the same with Console directly.
    /// </summary>
    public static class HostDialogs
    {
        static TextReader s_in;
        static TextWriter s_out;
        public static TextReader In { get => s_in ?? Console.In; set => s_in = value; }
        public static TextWriter Out { get => s_out ?? Console.Out; set => s_out = value; }

        /// <summary>Writes <paramref name="prompt"/> and reads the answer line (null at end of input).</summary>
        public static string Ask(string prompt)
        {
            Out.WriteLine(prompt);
            Out.Flush();
            var line = In.ReadLine();
            if (line != null) { Out.WriteLine("> " + line); Out.Flush(); }
            return line;
        }

        static string Join(params string[] parts) => string.Join(": ", parts.Where(p => !string.IsNullOrEmpty(p)));

        /// <summary>An alert. With an accept button: true when the answer is the accept text, "yes", "y" or "ok".</summary>
        public static bool Alert(string title, string message, string accept, string cancel)
        {
            if (accept == null)
            {
                Ask($"[alert] {Join(title, message)} [{cancel ?? "OK"}]");
                return false;
            }
            var answer = Ask($"[alert] {Join(title, message)} [{accept} / {cancel}]")?.Trim();
            if (string.IsNullOrEmpty(answer)) return false;
            if (answer.Equals(accept.Trim(), StringComparison.OrdinalIgnoreCase)) return true;
            if (cancel != null && answer.Equals(cancel.Trim(), StringComparison.OrdinalIgnoreCase)) return false;
            return new[] { "yes", "y", "ok", "true" }.Contains(answer.ToLowerInvariant());
        }

        /// <summary>An action sheet: the answer is a button's number or text; anything else is the cancel text.</summary>
        public static string ActionSheet(string title, string cancel, string destruction, string[] buttons)
        {
            var options = new List<string>();
            if (destruction != null) options.Add(destruction);
            if (buttons != null) options.AddRange(buttons.Where(b => b != null));
            var text = string.Join("  ", options.Select((o, i) => $"{i + 1}) {o}"));
            var answer = Ask($"[choose] {title}: {text}" + (cancel != null ? $"  (cancel: {cancel})" : ""))?.Trim();
            if (string.IsNullOrEmpty(answer)) return cancel;
            if (int.TryParse(answer, out var n) && n >= 1 && n <= options.Count) return options[n - 1];
            var match = options.FirstOrDefault(o => o.Equals(answer, StringComparison.OrdinalIgnoreCase));
            return match ?? cancel;
        }

        /// <summary>A prompt: the answer line is the text; end of input is cancel (null); an empty line keeps the initial value (or cancels when there is none).</summary>
        public static string Prompt(string title, string message, string accept, string cancel, string placeholder, int maxLength, string initialValue)
        {
            var hint = !string.IsNullOrEmpty(initialValue) ? $" [{initialValue}]" : !string.IsNullOrEmpty(placeholder) ? $" ({placeholder})" : "";
            var answer = Ask($"[prompt] {Join(title, message)}{hint}");
            if (answer == null) return null;
            if (answer.Length == 0) return string.IsNullOrEmpty(initialValue) ? null : initialValue;
            if (cancel != null && answer.Trim().Equals(cancel, StringComparison.OrdinalIgnoreCase)) return null;
            return maxLength > 0 && answer.Length > maxLength ? answer.Substring(0, maxLength) : answer;
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    /// <summary>Platform-specific configuration: the app imports these namespaces but uses nothing from them.</summary>
    public sealed class Android { }
    public sealed class iOS { }
    public sealed class Tizen { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public enum UIStatusBarStyle { Default, LightContent, DarkContent }
}

namespace Xamarin.Forms.PlatformConfiguration.TizenSpecific
{
    public enum FontWeight { None, Normal, Bold }
}
