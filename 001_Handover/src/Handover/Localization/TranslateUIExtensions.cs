/*
 * Builds a case-insensitive vocabulary table from an embedded XML resource, loaded once on first
 * use, and walks Xamarin.Forms visual trees to replace on-screen text with translated strings. The
 * vocabulary holds "en" and "vi" dictionaries keyed by each entry's key, and GetVocaByLanguage
 * hands out one dictionary per language code. The public TranslateAsync extension dispatches on an
 * element's runtime type and recurses into containers. For leaf controls it passes the
 * AutomationId, placeholder, title or DataName to a string TranslateAsync extension and writes the
 * result back. Every child is awaited in turn, so one branch of the tree is translated at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Services;

namespace Handover.Localization
{
    internal static class EmbededVoca
    {
        /// <summary>
        /// Serialises every call to GetVoca, so concurrent first calls build the table only once.
        /// </summary>
        static private object _lock = new object();
        static private Dictionary<string, Dictionary<string, string>> _voca = null;
        static private Dictionary<string, Dictionary<string, string>> GetVoca()
        {
            lock (_lock)
            {
                if (_voca == null)
                {
                    // Assigned before the resource is looked up, so a missing "AppVoca" resource
                    // or a parse failure leaves an empty table that is never reloaded.
                    _voca = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                    if (EmbededFiles.GetResourcesFiles().TryGetValue("AppVoca", out string list))
                    {
                        try
                        {
                            var xml = XElement.Parse(EmbededFiles.GetResourceString(list));
                            var en = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            var vi = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            // Both language dictionaries are registered before parsing the
                            // entries, so an exception partway through the loop keeps whatever
                            // entries were already added.
                            _voca.Add("en", en);
                            _voca.Add("vi", vi);
                            foreach (var element in xml.Descendants("v"))
                            {
                                var key = element.GetStringAttribute("key");
                                var envalue = element.GetStringAttribute("en");
                                // An entry with no English text falls back to text derived from
                                // its key by PascalConv.
                                if (string.IsNullOrEmpty(envalue)) envalue = key.PascalConv();
                                var vivalue = element.GetStringAttribute("vi");
                                // When a key repeats, the first occurrence wins in each language,
                                // and later duplicates are ignored.
                                if (!en.ContainsKey(key)) en.Add(key, envalue);
                                if (!vi.ContainsKey(key)) vi.Add(key, vivalue);
                            }
                        }
                        catch (Exception ex)
                        {
                            TextLogger.Log(ex);
                        }
                    }
                }
                return _voca;
            }
        }
        internal static Dictionary<string, string> GetVocaByLanguage(string lang)
        {
            // Throws on a null code. Any other code is lowered with the current culture before
            // lookup.
            lang = lang.ToLower();
            if (GetVoca().TryGetValue(lang, out Dictionary<string, string> voca))
            {
                return voca;
            }
            else
            {
                // An unknown code, for example "FR" lowered to "fr", gets a new empty dictionary
                // stored under that code, so later calls return the same instance.
                voca = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                GetVoca().Add(lang, voca);
                return voca;
            }
        }
    }
    
    public static class TranslateUIExtensions
    {
        /// <summary>
        /// Translates an existing placeholder in place and uses the AutomationId only when the
        /// placeholder is empty. Running this twice therefore passes already translated text back
        /// through TranslateAsync.
        /// </summary>
        static async Task TranslateAsync(Xamarin.Forms.Entry pView)
        {
            if (pView != null)
            {
                if (!string.IsNullOrEmpty(pView.Placeholder))
                    pView.Placeholder = await pView.Placeholder.TranslateAsync();
                else if (!string.IsNullOrEmpty(pView.AutomationId))
                    pView.Placeholder = await pView.AutomationId.TranslateAsync();
            }
        }
        static async Task TranslateAsync(JALRATO.Views.Tile pView)
        {
            if (!string.IsNullOrEmpty(pView.AutomationId))
                pView.Caption = await pView.AutomationId.TranslateAsync();
        }
        /// <summary>
        /// The label's own text comes from its AutomationId. Each formatted span with its own
        /// AutomationId is then translated separately, and spans without one keep their text.
        /// </summary>
        static async Task TranslateAsync(Xamarin.Forms.Label pView)
        {
            if (pView != null)
            {
                if (!string.IsNullOrEmpty(pView.AutomationId))
                    pView.Text = await pView.AutomationId.TranslateAsync();
            }
            if (pView.FormattedText != null)
            {
                foreach (var span in pView.FormattedText?.Spans)
                {
                    if (span != null)
                    {
                        if (!string.IsNullOrEmpty(span.AutomationId))
                            span.Text = await span.AutomationId.TranslateAsync();
                    }
                }
            }
        }
        /// <summary>
        /// Cells hosting a view are translated through that view, and all other cells go through
        /// the Cell overload. The section title is translated last, from its current text.
        /// </summary>
        static async Task TranslateAsync(Xamarin.Forms.TableSection pView)
        {
            foreach (var i in pView)
            {
                if (i is Xamarin.Forms.ViewCell vc)
                {
                    await TranslateAsync(vc.View);
                }
                else
                    await TranslateAsync(i);
            }
            if (!string.IsNullOrEmpty(pView.Title))
                pView.Title = await pView.Title.TranslateAsync();
        }
        /// <summary>
        /// Only entry, text and view cells are handled, and any other cell type is left unchanged.
        /// </summary>
        static async Task TranslateAsync(Xamarin.Forms.Cell pView)
        {
            if (pView is Xamarin.Forms.EntryCell ec)
            {
                await TranslateAsync(ec);
            }
            else if (pView is Xamarin.Forms.TextCell tc)
            {
                await TranslateAsync(tc);
            }
            else if (pView is Xamarin.Forms.ViewCell vc)
            {
                await TranslateAsync(vc.View);
            }
        }
        static async Task TranslateAsync(Xamarin.Forms.EntryCell pView)
        {
            if (pView != null)
            {
                if (!string.IsNullOrEmpty(pView.AutomationId))
                    pView.Label = await pView.AutomationId.TranslateAsync();
            }
        }
        static async Task TranslateAsync(Xamarin.Forms.TextCell pView)
        {
            if (pView != null)
            {
                if (!string.IsNullOrEmpty(pView.AutomationId))
                    pView.Text = await pView.AutomationId.TranslateAsync();
            }
        }
        static async Task TranslateAsync(Xamarin.Forms.Button pView)
        {
            if (pView != null)
            {
                if (!string.IsNullOrEmpty(pView.AutomationId))
                    pView.Text = await pView.AutomationId.TranslateAsync();
            }
        }
        /// <summary>
        /// Uses DataName as the source, and editors whose CaptionWidth is zero or negative keep
        /// their caption.
        /// </summary>
        static async Task TranslateAsync(JALRATO.Views.BaseView.CustomEditors.DataEditor pView)
        {
            if (pView != null && !string.IsNullOrEmpty(pView.DataName) && pView.CaptionWidth > 0)
            {
                pView.Caption = await pView.DataName.TranslateAsync();
            }
        }
        /// <summary>
        /// Sets the tab header from its AutomationId, then recurses into the tab's content.
        /// </summary>
        static async Task TranslateAsync(Xamarin.CommunityToolkit.UI.Views.TabViewItem pView)
        {
            if (pView != null)
            {
                if (!string.IsNullOrEmpty(pView.AutomationId))
                    pView.Text = await pView.AutomationId.TranslateAsync();
            }
            await TranslateAsync(pView.Content);
        }

        /// <summary>
        /// The first matching type test wins, so a type must be tested before any base type it
        /// derives from, or the base branch would take it. A null element or an unlisted type
        /// matches no branch and is left untouched.
        /// </summary>
        public static async Task TranslateAsync(this Xamarin.Forms.VisualElement element)
        {
            if (element is Xamarin.Forms.Entry entry)
            {
                await TranslateAsync(entry);
            }
            else if (element is JALRATO.Views.Tile tile)
            {
                await TranslateAsync(tile);
            }
            else
            if (element is Xamarin.Forms.Label label)
            {
                await TranslateAsync(label);
            }
            else
            if (element is Xamarin.Forms.Button button)
            {
                await TranslateAsync(button);
            }
            else
            if (element is JALRATO.Views.BaseView.CustomEditors.DataEditor dataEditor)
            {
                await TranslateAsync(dataEditor);
            }
            else
            if (element is Xamarin.Forms.ScrollView scrollView)
            {
                await TranslateAsync(scrollView.Content);
            }
            else
            if (element is Xamarin.Forms.RefreshView refreshView)
            {
                await TranslateAsync(refreshView.Content);
            }
            else
            if (element is Xamarin.CommunityToolkit.UI.Views.TabView tabView)
            {
                // Each tab item is translated through the TabViewItem overload, which covers both
                // its header and its content.
                foreach (var item in tabView.TabItems)
                    await TranslateAsync(item);
            }
            else
            if (element is Xamarin.CommunityToolkit.UI.Views.UniformGrid uniformGrid)
            {
                foreach (var item in uniformGrid.Children)
                    await TranslateAsync(item);
            }
            else
            if (element is Xamarin.Forms.StackLayout stackLayout)
            {
                // Children are translated one at a time, each finishing before the next starts.
                foreach (var item in stackLayout.Children)
                    await TranslateAsync(item);
            }
            else
            if (element is Xamarin.CommunityToolkit.UI.Views.DockLayout dockLayout)
            {
                foreach (var item in dockLayout.Children)
                    await TranslateAsync(item);
            }
            else
            if (element is Xamarin.Forms.FlexLayout flexLayout)
            {
                foreach (var item in flexLayout.Children)
                    await TranslateAsync(item);
            }
            else
            if (element is Xamarin.Forms.Grid grid)
            {
                foreach (var item in grid.Children)
                    await TranslateAsync(item);
            }
            else
            if (element is Xamarin.Forms.Frame frame)
            {
                // A frame is translated only through its single content view.
                await TranslateAsync(frame.Content);
            }
            else
            if (element is Xamarin.CommunityToolkit.UI.Views.Expander exp)
            {
                // Header and content are translated in sequence, and either may be any visual
                // element handled here.
                await TranslateAsync(exp.Header);
                await TranslateAsync(exp.Content);
            }
            else
            if (element is Xamarin.Forms.TableView tableview)
            {
                // Enumerating the table root yields its sections, which handle their own cells and
                // titles.
                foreach (var section in tableview.Root)
                {
                    await TranslateAsync(section);
                }
            }
            else
            if (element is Xamarin.Forms.ContentView view)
            {
                // Any content view not matched by an earlier test is translated through its single
                // content.
                await TranslateAsync(view.Content);
            }
            else
            if (element is Xamarin.Forms.ContentPage cp)
            {
                // The page content is translated before the page title, and the title is replaced
                // only when the page has an AutomationId.
                await TranslateAsync(cp.Content);
                if (cp != null && !string.IsNullOrEmpty(cp.AutomationId))
                    cp.Title = await cp.AutomationId.TranslateAsync();
            }
        }
    }
}
