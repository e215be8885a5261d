// The host's part (in place of the phone): runs a Xamarin.Forms application (the stand-in in stubs/Xamarin.Forms)
// on one UI thread, prints the page on screen as text and performs the user's commands read one per line:
//   tap TARGET          a button, image button, tile/element with a tap gesture, switch, cell or list item, by its
//                       text, x:Name, AutomationId or command parameter; "N" or "N/TARGET" for list item N
//   type TARGET TEXT    an entry, editor, search bar, entry cell or picker, by x:Name, AutomationId or placeholder
//   applink URI         hands the link to the app as the phone does (OnAppLinkRequestReceived)
//   back | show | quit  (end of input also quits; empty lines and lines starting with # are skipped)
// After each command the UI thread runs until the work the command started is done (no queued continuation, no
// running async void handler or task let run on with TaskFireAndForget, and nothing new for SettleTime), then the page
// is printed again.
// Dialogs (DisplayAlert, DisplayActionSheet, DisplayPromptAsync) print their text and take the next input line
// (Xamarin.Forms.Internals.HostDialogs); other stand-ins may read Console.In the same way, so the host reads its
// commands line by line from the same reader and never ahead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Handover.Host
{
    /// <summary>
    /// Holds the hosted application, the single-threaded context it runs on and the output writer.
    /// The first constructor fills in the application; Run creates the rest. Every command, settle
    /// and print afterwards goes through these fields.
    /// </summary>
    public sealed class TextHost
    {
        /// <summary>
        /// Set only by the factory constructor. Run calls it on the UI context when no application
        /// was passed in.
        /// </summary>
        readonly Func<Application> _create;
        Application _app;
        /// <summary>
        /// Null until Run sets it, so Tap, TypeText, Print and Settle work only from inside Run.
        /// </summary>
        UiContext _ui;
        TextWriter _out;

        /// <summary>Hosts an application already constructed.</summary>
        public TextHost(Application app) { _app = app ?? throw new ArgumentNullException(nameof(app)); }

        /// <summary>Hosts an application constructed on the host's UI thread (so its constructor's async work runs there too).</summary>
        public TextHost(Func<Application> createApp) { _create = createApp ?? throw new ArgumentNullException(nameof(createApp)); }

        /// <summary>How long the UI thread must stay quiet before the page is printed.</summary>
        public TimeSpan SettleTime { get; set; } = TimeSpan.FromMilliseconds(600);

        /// <summary>The longest wait for running handlers before printing anyway.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(120);

        /// <summary>Most list items printed per list.</summary>
        public int MaxItems { get; set; } = 100;

        /// <summary>Starts the app, prints its page and runs the commands until quit or end of input. Returns 0.</summary>
        public int Run(TextReader input, TextWriter output)
        {
            // The context and platform services are installed before the app is created or
            // started, so that continuations, BeginInvokeOnMainThread and timers all land in the
            // one queue that Settle pumps.
            _out = output;
            _ui = new UiContext(output);
            var previous = SynchronizationContext.Current;
            var previousServices = Device.PlatformServices;
            SynchronizationContext.SetSynchronizationContext(_ui);
            Device.PlatformServices = _ui;
            HostDialogs.In = input;
            HostDialogs.Out = output;
            try
            {
                // Run reports what the constructor or OnStart throws as an "[error]" line instead
                // of letting it escape.
                _ui.Run(() => { if (_app == null) _app = _create(); });
                _ui.Run(() => _app.SendStart());
                // The work started by OnStart is pumped before the first page is printed.
                Settle();
                Print();
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    output.WriteLine("> " + line);
                    // For example, "TAP Save Button" gives the verb "tap" and rest "Save Button".
                    // A line without a space has an empty rest.
                    var space = line.IndexOf(' ');
                    var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
                    var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                    // Quitting leaves the loop before any further settle or print.
                    if (verb == "quit" || verb == "exit") break;
                    switch (verb)
                    {
                        case "show": break;
                        case "tap": _ui.Run(() => Tap(rest)); break;
                        case "type": _ui.Run(() => TypeText(rest)); break;
                        case "back": _ui.Run(Back); break;
                        // A malformed URI makes the Uri constructor throw inside Run, where it is
                        // printed as an error.
                        case "applink": _ui.Run(() => _app.SendOnAppLinkRequestReceived(new Uri(rest))); break;
                        default: output.WriteLine("? commands: tap TARGET | type TARGET TEXT | applink URI | back | show | quit"); break;
                    }
                    // Every command, including show and an unknown verb, is followed by a settle
                    // and a fresh print.
                    Settle();
                    Print();
                }
                return 0;
            }
            finally
            {
                // Runs on every exit, exception included, and puts back the context and platform
                // services that were in place before Run.
                output.Flush();
                SynchronizationContext.SetSynchronizationContext(previous);
                Device.PlatformServices = previousServices;
            }
        }

        // a handler awaiting a dialog page (list, date, memo) waits for the user while a modal page is open: print then
        bool DialogOpen() => _app != null && _app.ModalPages.Count > 0;

        void Settle()
        {
            // RunUntilIdle returns false only when MaxWait runs out; the page is then printed in
            // whatever state it has reached.
            if (!_ui.RunUntilIdle(SettleTime, MaxWait, DialogOpen)) _out.WriteLine("(still busy after " + MaxWait.TotalSeconds + " s)");
        }

        // ---------------- commands ----------------

        void Tap(string target)
        {
            // An empty target is rejected here, because Find would otherwise match it by substring
            // against the first key.
            if (target.Length == 0) { _out.WriteLine("? tap what?"); return; }
            // The tree is walked again at tap time, so the target is matched against the page as
            // it is now. Only nodes with a tap action take part.
            var nodes = Collect(out _).Where(n => n.Tap != null).ToList();
            var node = Find(nodes, target);
            if (node == null) { _out.WriteLine($"? nothing to tap called \"{target}\""); return; }
            // The tap handler runs synchronously on the UI thread. Whatever it starts
            // asynchronously runs during the Settle that follows.
            node.Tap();
        }

        void TypeText(string rest)
        {
            var nodes = Collect(out _).Where(n => n.Type != null).ToList();
            Node best = null; string text = null;
            // A quoted target such as "type "User Name" bob" gives the target User Name and the
            // text bob. Without a closing quote, end is -1 and nothing is found.
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                if (end > 0) { best = Find(nodes, rest.Substring(1, end - 1)); text = rest.Substring(end + 1).TrimStart(); }
            }
            else
            {
                // the longest key that the line starts with ("Enter User Name bob" -> "Enter User Name")
                int bestLen = -1;
                // Every key of every typeable node is tried. With keys "Enter" and "Enter User
                // Name", the line "Enter User Name bob" matches both, the longer one wins, and the
                // text is "bob". A line equal to a key gives an empty text.
                foreach (var n in nodes)
                    foreach (var k in n.Keys)
                        if (k.Length > bestLen && (rest.Equals(k, StringComparison.OrdinalIgnoreCase)
                                                   || rest.StartsWith(k + " ", StringComparison.OrdinalIgnoreCase)))
                        { best = n; bestLen = k.Length; text = rest.Substring(Math.Min(rest.Length, k.Length)).TrimStart(); }
                // When no key starts the line, the first word is looked up through Find (exact,
                // item number, then substring), and the rest of the line is the text.
                if (best == null)
                {
                    var space = rest.IndexOf(' ');
                    var t = space < 0 ? rest : rest.Substring(0, space);
                    best = Find(nodes, t);
                    text = space < 0 ? "" : rest.Substring(space + 1);
                }
            }
            if (best == null) { _out.WriteLine($"? nothing to type into: \"{rest}\""); return; }
            best.Type(text ?? "");
        }

        /// <summary>
        /// Asks the top page first. A true result from SendBackButtonPressed means the page handled
        /// back itself.
        /// </summary>
        void Back()
        {
            var top = _app.TopPage;
            if (top == null) return;
            if (top.SendBackButtonPressed()) return;
            // The pop is not awaited. Its continuation is queued and runs during the next Settle.
            if (_app.ModalPages.Count > 0) { _app.MainPage.Navigation.PopModalAsync(); return; }
            _out.WriteLine("(nothing to go back to)");
        }

        /// <summary>
        /// Looks up a node in three steps: exact key (case-insensitive), then a bare number as list
        /// item N, then a key that contains the target.
        /// </summary>
        static Node Find(List<Node> nodes, string target)
        {
            target = target.Trim();
            int slash = target.IndexOf('/');
            // "2/Delete" narrows the search to the non-item nodes of list item 2 and then looks
            // for "Delete" among them. A leading slash, or a prefix that is not a number, leaves
            // the whole text as the target.
            if (slash > 0 && int.TryParse(target.Substring(0, slash), out var item))
            {
                var inner = target.Substring(slash + 1);
                return Find(nodes.Where(n => n.Item == item && n.Kind != "item").ToList(), inner);
            }
            return nodes.FirstOrDefault(n => n.Keys.Any(k => k.Equals(target, StringComparison.OrdinalIgnoreCase)))
                   ?? (int.TryParse(target, out var no) ? nodes.FirstOrDefault(n => n.Kind == "item" && n.Item == no) : null)
                   ?? nodes.FirstOrDefault(n => n.Keys.Any(k => k.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        // ---------------- printing ----------------

        /// <summary>One printed thing: a line, and what tapping or typing into it does.</summary>
        sealed class Node
        {
            public string Kind;
            /// <summary>
            /// Null for nodes that are kept only for lookup (controls inside a list row); Print
            /// skips them.
            /// </summary>
            public string Line;
            /// <summary>
            /// Texts that Find matches a target against. Blank keys are dropped when the node is
            /// added.
            /// </summary>
            public List<string> Keys = new List<string>();
            /// <summary>
            /// Null when the node cannot be tapped; Tap filters on this.
            /// </summary>
            public Action Tap;
            /// <summary>
            /// Null when the node cannot be typed into; TypeText filters on this.
            /// </summary>
            public Action<string> Type;
            public int Item;          // list item number it belongs to (0 = none)
            public bool IsText;       // plain text (a label): part of a list row's text
        }

        void Print()
        {
            // Collecting and printing run through Run on the UI context, so a getter that throws
            // is reported instead of ending the host.
            _ui.Run(() =>
            {
                var nodes = Collect(out var header);
                _out.WriteLine(header);
                foreach (var n in nodes.Where(n => n.Line != null)) _out.WriteLine(n.Line);
                _out.Flush();
            });
        }

        List<Node> Collect(out string header)
        {
            var nodes = new List<Node>();
            var top = _app?.TopPage;
            // With no page there is nothing to walk: only the header is printed, and commands find
            // no target.
            if (top == null) { header = "== (no page) =="; return nodes; }
            bool modal = _app.ModalPages.Count > 0;
            // Nested navigation pages are unwrapped to their innermost current page, which gives
            // both the title and the tree that is walked.
            var page = top;
            while (page is NavigationPage np && np.CurrentPage != null) page = np.CurrentPage;
            // An untitled page is shown by its type name.
            var title = string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : page.Title.Trim();
            header = "== " + title + " ==" + (modal ? " (modal)" : "");
            var walker = new Walker(this, nodes);
            walker.Visit(page, 0);
            return nodes;
        }

        /// <summary>
        /// Walks the element tree depth first and adds one Node per control it recognizes. _itemNo
        /// numbers list items, from 1, across every list of the walked tree.
        /// </summary>
        sealed class Walker
        {
            readonly TextHost _host;
            readonly List<Node> _nodes;
            int _itemNo;
            public Walker(TextHost host, List<Node> nodes) { _host = host; _nodes = nodes; }

            /// <summary>
            /// Collapses lines and trims them: " a\r\n b " becomes "a b". Blank or null input gives
            /// null.
            /// </summary>
            static string Clean(string s) => string.IsNullOrWhiteSpace(s) ? null : string.Join(" ", s.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim())).Trim();
            /// <summary>
            /// A StyleId of "this" is not treated as a name.
            /// </summary>
            static string NameOf(Element e) => Clean(e.AutomationId) ?? (e.StyleId == "this" ? null : Clean(e.StyleId));

            Node Add(string kind, string name, string text, int item, params string[] keys)
            {
                // Builds the printed line, e.g. "[button Save] Save" or "[label] Total 12".
                var label = name == null ? $"[{kind}]" : $"[{kind} {name}]";
                var n = new Node { Kind = kind, Item = item, Line = text == null ? label : label + " " + text };
                n.Keys.AddRange(keys.Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()));
                _nodes.Add(n);
                return n;
            }

            /// <summary>
            /// Elements that are not visual (cells, sections) always count as visible.
            /// </summary>
            static bool Visible(Element e) => !(e is VisualElement ve) || ve.IsVisible;

            /// <summary>
            /// Only the first tap gesture of a view is used.
            /// </summary>
            static TapGestureRecognizer TapOf(Element e)
                => (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

            /// <summary>
            /// Only visual elements, cells and table sections are walked. Other logical children,
            /// such as gesture recognizers, are left out.
            /// </summary>
            IEnumerable<Element> Children(Element e)
                => e.LogicalChildren.Where(c => c is VisualElement || c is Cell || c is TableSectionBase);

            public void Visit(Element e, int item)
            {
                // A hidden element is skipped together with everything under it.
                if (e == null || !Visible(e)) return;
                if (e is IHostItemsView list) { VisitList(e, list, item); return; }
                var tap = TapOf(e);
                // A view with a tap gesture becomes one "tap" node carrying the texts inside it,
                // and its children get no nodes of their own. Buttons and image buttons keep their
                // own cases.
                if (tap != null && !(e is Button) && !(e is ImageButton))
                {
                    // a tappable element (a tile, a tappable label or row): one line with the texts inside it
                    var texts = e is Label tl ? new[] { Clean(tl.DisplayText) }.Where(t => t != null).ToList() : Texts(e).ToList();
                    var name = NameOf(e);
                    var view = (View)e;
                    // The keys are the name, all the texts joined, and each text alone. IsEnabled
                    // is checked when the tap happens, not when the page is printed.
                    Add("tap", name, texts.Count > 0 ? string.Join(" ", texts) : null, item, new[] { name, string.Join(" ", texts) }.Concat(texts).ToArray())
                        .Tap = () => { if (((VisualElement)e).IsEnabled) tap.SendTapped(view); };
                    return;
                }
                switch (e)
                {
                    case Label l:
                    {
                        var t = Clean(l.DisplayText);
                        // Only labels with text are added, and they are marked as text so list
                        // rows and tap nodes can gather them.
                        if (t != null) { var n = Add("label", null, t, item, t); n.IsText = true; }
                        return;
                    }
                    case Button b:
                    {
                        var t = Clean(b.Text);
                        // A button whose text is "-" is treated as having no text.
                        if (t == "-") t = null;
                        // The command parameter becomes the name only when the button has neither
                        // an AutomationId/StyleId nor text.
                        var name = NameOf(b) ?? (t == null ? Clean(b.CommandParameter as string) : null);
                        var n = Add("button", name, Suffix(t, b.IsEnabled), item, t, NameOf(b), b.CommandParameter as string, b.AutomationId);
                        n.Tap = b.SendClicked;
                        return;
                    }
                    case ImageButton ib:
                    {
                        var name = NameOf(ib) ?? Clean(ib.CommandParameter as string) ?? Clean(ib.Source?.ToString());
                        var n = Add("imagebutton", name, ib.IsEnabled ? null : "(disabled)", item, NameOf(ib), ib.CommandParameter as string, ib.AutomationId);
                        n.Tap = ib.SendClicked;
                        return;
                    }
                    case InputView iv:
                    {
                        var kind = iv is Editor ? "editor" : iv is SearchBar ? "search" : "entry";
                        var name = NameOf(iv) ?? Clean(iv.Placeholder);
                        // A password entry with text prints "****" and never the text itself.
                        string text = iv is Entry en && en.IsPassword && !string.IsNullOrEmpty(iv.Text) ? "****" : Clean(iv.Text);
                        // An empty field shows its placeholder in parentheses, unless the
                        // placeholder is already used as the name.
                        if (text == null && iv.Placeholder != null && Clean(iv.Placeholder) != name) text = "(" + Clean(iv.Placeholder) + ")";
                        if (iv.IsReadOnly || !iv.IsEnabled) text = (text == null ? "" : text + " ") + "(read-only)";
                        var n = Add(kind, name, text, item, NameOf(iv), iv.AutomationId, iv.Placeholder);
                        // Focusing before and unfocusing after setting the text raises the focus
                        // and unfocus events, as a real edit would.
                        if (!iv.IsReadOnly && iv.IsEnabled) n.Type = s => { iv.Focus(); iv.Text = s; iv.Unfocus(); };
                        // Tapping a search bar presses its search button; tapping an entry
                        // completes it.
                        if (iv is SearchBar sb) n.Tap = sb.OnSearchButtonPressed;
                        else if (iv is Entry en2) n.Tap = en2.SendCompleted;
                        return;
                    }
                    case Picker p:
                    {
                        var name = NameOf(p) ?? Clean(p.Title);
                        var options = p.Items.ToList();
                        // A selected index outside the options prints "(none)".
                        var sel = p.SelectedIndex >= 0 && p.SelectedIndex < options.Count ? options[p.SelectedIndex] : "(none)";
                        var n = Add("picker", name, sel + "  {" + string.Join(" | ", options) + "}", item, NameOf(p), p.Title, p.AutomationId);
                        n.Type = s =>
                        {
                            // An option is chosen by its text, ignoring case, or else by its
                            // 1-based number: with options {A, B, C}, "2" selects B. Anything else
                            // prints a message and leaves the selection as it is.
                            int i = options.FindIndex(o => o.Equals(s.Trim(), StringComparison.OrdinalIgnoreCase));
                            if (i < 0 && int.TryParse(s, out var k)) i = k - 1;
                            if (i >= 0 && i < options.Count) p.SelectedIndex = i; else _host._out.WriteLine($"? no option \"{s}\"");
                        };
                        return;
                    }
                    case Switch sw:
                    {
                        var name = NameOf(sw);
                        // Tapping flips the toggle.
                        Add("switch", name, sw.IsToggled ? "on" : "off", item, name).Tap = () => sw.IsToggled = !sw.IsToggled;
                        return;
                    }
                    case ActivityIndicator ai:
                        // An activity indicator appears only while it runs, as a line "[busy]".
                        if (ai.IsRunning) Add("busy", null, null, item);
                        return;
                    // Images and box views are skipped together with their children.
                    case Image _:
                    case BoxView _:
                        return;
                    case TableSectionBase section:
                    {
                        var t = Clean(section.Title);
                        if (t != null) Add("section", null, t, item, t).IsText = true;
                        // Break rather than return, so the cells of the section are visited after
                        // its title.
                        break;
                    }
                    case EntryCell ec:
                    {
                        var name = NameOf(ec) ?? Clean(ec.Label) ?? Clean(ec.Placeholder);
                        // Printed as "Label: text". A disabled cell is marked read-only and gets
                        // no Type action.
                        var text = (Clean(ec.Label) != null ? Clean(ec.Label) + ": " : "") + (Clean(ec.Text) ?? "");
                        if (!ec.IsEnabled) text += " (read-only)";
                        var n = Add("entrycell", name, text, item, NameOf(ec), ec.Label, ec.Placeholder);
                        if (ec.IsEnabled) n.Type = s => ec.Text = s;
                        return;
                    }
                    case SwitchCell sc:
                    {
                        var name = NameOf(sc) ?? Clean(sc.Text);
                        var n = Add("switch", name, (Clean(sc.Text) != null ? Clean(sc.Text) + ": " : "") + (sc.On ? "on" : "off"), item, NameOf(sc), sc.Text);
                        if (sc.IsEnabled) n.Tap = () => sc.On = !sc.On;
                        return;
                    }
                    case TextCell tc:
                    {
                        var t = Clean(tc.Text);
                        var d = Clean(tc.Detail);
                        // Printed as "Text - Detail" when there is a detail, else just the text.
                        var n = Add("cell", NameOf(tc), d == null ? t : t + " - " + d, item, t, NameOf(tc), d);
                        n.Tap = tc.SendTapped;
                        return;
                    }
                    case Page _:
                    case Layout _:
                    case ViewCell _:
                        // Containers add no line of their own; only their children are visited.
                        break;
                    default:
                    {
                        // another control (e.g. a toolkit badge): print its Text if it has one
                        var textProp = e.GetType().GetProperty("Text", BindingFlags.Public | BindingFlags.Instance);
                        var t = textProp?.PropertyType == typeof(string) ? Clean(textProp.GetValue(e) as string) : null;
                        if (t != null) Add(e.GetType().Name.ToLowerInvariant(), NameOf(e), t, item, t, NameOf(e));
                        break;
                    }
                }
                // Children inherit the list item number of their parent.
                foreach (var c in Children(e)) Visit(c, item);
            }

            /// <summary>The texts of the labels (and cells) inside an element.</summary>
            IEnumerable<string> Texts(Element e)
            {
                // The texts come from a separate walker with its own list, so nothing it finds is
                // printed. Cutting each line at its first "]" removes the "[kind name]" label.
                var sub = new List<Node>();
                var w = new Walker(_host, sub);
                foreach (var c in Children(e)) w.Visit(c, 0);
                return sub.Where(n => n.IsText || n.Kind == "cell").Select(n => n.Line.Substring(n.Line.IndexOf(']') + 1).Trim()).Where(t => t.Length > 0);
            }

            /// <summary>
            /// Appends "(disabled)" to the text, or shows it alone when there is no text.
            /// </summary>
            static string Suffix(string text, bool enabled) => enabled ? text : (text == null ? "(disabled)" : text + " (disabled)");

            void VisitList(Element e, IHostItemsView list, int outerItem)
            {
                // A null item source is treated as an empty list.
                var items = list.HostItems?.ToList() ?? new List<object>();
                var name = NameOf(e);
                // The list's own line gives its item count, e.g. "[list] 3 items" or "1 item".
                Add("list", name, items.Count + (items.Count == 1 ? " item" : " items"), outerItem, name);
                int shown = 0;
                foreach (var item in items)
                {
                    // With MaxItems 100 and 150 items, 100 rows are printed, then "50 more items
                    // not shown". The remaining items get no nodes and cannot be tapped.
                    if (shown++ >= _host.MaxItems) { Add("more", null, (items.Count - _host.MaxItems) + " more items not shown", outerItem); break; }
                    // Item numbers keep counting across lists, so two lists on one page never
                    // share a number.
                    int no = ++_itemNo;
                    var row = list.HostRowFor(item);
                    var sub = new List<Node>();
                    if (row != null)
                    {
                        // The row is walked by its own walker, and every node in it is tagged with
                        // this row's number.
                        var w = new Walker(_host, sub) { _itemNo = 0 };
                        w.Visit(row, no);
                        // rows of nested lists keep their own numbering inside this row
                    }
                    var texts = sub.Where(n => n.IsText).Select(n => n.Line.Substring(n.Line.IndexOf(']') + 1).Trim()).ToList();
                    // A row with no label text and no interactive control falls back to the item's
                    // ToString, or "(null)".
                    if (row == null || (texts.Count == 0 && sub.All(n => n.Tap == null && n.Type == null)))
                        texts.Add(item?.ToString() ?? "(null)");
                    var others = sub.Where(n => !n.IsText).ToList();
                    // Cells and tap nodes inside the row add their texts to the row line and its
                    // keys.
                    var cellTexts = others.Where(n => n.Kind == "cell" || n.Kind == "tap").Select(n => n.Line.Substring(n.Line.IndexOf(']') + 1).Trim());
                    var line = string.Join(" | ", texts.Concat(cellTexts).Where(t => t.Length > 0));
                    // Other interactive controls in the row are printed after the row text, e.g.
                    // "[button Delete] Delete".
                    var extra = string.Join("  ", others.Where(n => n.Kind != "cell" && n.Kind != "tap" && (n.Tap != null || n.Type != null)).Select(n => n.Line));
                    var node = new Node { Kind = "item", Item = no, Line = $"  [item {no}] {line}" + (extra.Length > 0 ? "  " + extra : "") };
                    node.Keys.AddRange(texts.Concat(cellTexts));
                    var captured = item;
                    // The loop variable is copied before the lambda captures it.
                    node.Tap = () => list.HostTap(captured);
                    _nodes.Add(node);
                    // The row's controls are added without a printed line. "N/TARGET" in Find
                    // reaches them through the item number.
                    foreach (var n in others) { n.Line = null; n.Item = no; _nodes.Add(n); }
                }
            }
        }

        // ---------------- the UI thread ----------------

        /// <summary>A single-threaded synchronization context: the host's UI thread, which the host pumps.</summary>
        sealed class UiContext : SynchronizationContext, IPlatformServices
        {
            /// <summary>
            /// Posted work waiting to run. It is guarded by _lock, which Post and RunUntilIdle
            /// pulse and wait on.
            /// </summary>
            readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();
            readonly object _lock = new object();
            /// <summary>
            /// The thread that created the context. Run creates it on its own thread, which then
            /// counts as the UI thread.
            /// </summary>
            readonly Thread _thread = Thread.CurrentThread;
            readonly TextWriter _out;
            /// <summary>
            /// The number of async void methods still running: the async void builder calls
            /// OperationStarted and OperationCompleted on the current context.
            /// </summary>
            int _operations;

            public UiContext(TextWriter output) { _out = output; }

            /// <summary>
            /// Returning this instance keeps every copy on the one queue.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;

            public override void Post(SendOrPostCallback d, object state)
            {
                // The pulse wakes a RunUntilIdle that is waiting for work.
                lock (_lock) { _queue.Enqueue((d, state)); Monitor.PulseAll(_lock); }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                // On the UI thread, Send runs the callback at once, because waiting for a queued
                // copy there could never finish.
                if (Thread.CurrentThread == _thread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    // From any other thread, the callback is queued and the caller blocks until
                    // the host pumps the queue. An exception is carried back and rethrown wrapped.
                    Post(s => { try { d(s); } catch (Exception ex) { error = ex; } finally { done.Set(); } }, state);
                    done.Wait();
                    if (error != null) throw new TargetInvocationException(error);
                }
            }

            public override void OperationStarted() => Interlocked.Increment(ref _operations);

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _operations);
                // The pulse makes an idle wait re-check whether anything is still running.
                lock (_lock) Monitor.PulseAll(_lock);
            }

            /// <summary>Runs an action on the UI thread now (the host's own thread), reporting what it throws.</summary>
            public void Run(Action action)
            {
                // Exceptions are printed and swallowed, so one failing command or continuation
                // does not stop the host.
                try { action(); }
                catch (Exception ex) { Report(ex); }
            }

            void Report(Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                _out.WriteLine($"[error] {ex.GetType().Name}: {ex.Message}");
                if (Environment.GetEnvironmentVariable("HANDOVER_HOST_TRACE") == "1") _out.WriteLine(ex.StackTrace);
            }

            /// <summary>Runs queued work until none is queued, no async void handler runs and nothing new came for <paramref name="settle"/>.</summary>
            public bool RunUntilIdle(TimeSpan settle, TimeSpan maxWait, Func<bool> waitingForUser = null)
            {
                // Work runs one item at a time until the queue is empty. The method returns false
                // when maxWait ends, and true when a quiet period of length settle passes with
                // nothing queued and either no async void handler running or waitingForUser
                // reporting a modal dialog.
                var deadline = DateTime.UtcNow + maxWait;
                while (true)
                {
                    (SendOrPostCallback, object) work;
                    lock (_lock)
                    {
                        while (_queue.Count == 0)
                        {
                            var left = deadline - DateTime.UtcNow;
                            if (left <= TimeSpan.Zero) return false;
                            bool busy = Volatile.Read(ref _operations) > 0;
                            // While handlers run and there is no waitingForUser callback, the wait
                            // lasts until the deadline or the next pulse. Otherwise it lasts at
                            // most settle.
                            var wait = busy && waitingForUser == null ? left : (settle < left ? settle : left);
                            // For example, with a settle of 600 ms, a handler awaiting a 1 s delay
                            // keeps busy true, so the first quiet period does not end the loop.
                            // Its continuation is then posted and run, and the next empty 600 ms
                            // period ends the loop.
                            if (!Monitor.Wait(_lock, wait) && _queue.Count == 0 && (!busy || waitingForUser())) return true;
                        }
                        work = _queue.Dequeue();
                    }
                    // The work runs outside the lock, so it can post more work without blocking.
                    Run(() => work.Item1(work.Item2));
                }
            }

            // IPlatformServices
            public string RuntimePlatform => Device.Android;
            public bool IsInvokeRequired => Thread.CurrentThread != _thread;
            /// <summary>
            /// Work handed to the main thread is queued and runs on the next pump, never at once.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => Post(_ => action(), null);

            /// <summary>
            /// Builds a repeating timer from one-shot ticks. Each tick posts the callback to the UI
            /// queue. The timer is armed again only after the callback returns true, so the next
            /// tick comes one interval after that run, and a false result disposes the timer.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Post(__ =>
                {
                    if (!callback()) timer.Dispose();
                    else timer.Change(interval, Timeout.InfiniteTimeSpan);
                }, null), null, interval, Timeout.InfiniteTimeSpan);
            }
        }
    }
}
