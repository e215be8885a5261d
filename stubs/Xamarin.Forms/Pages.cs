// Stand-in for Xamarin.Forms Application, Page, ContentPage, NavigationPage and INavigation, written from how the
// Handover app uses them: MainPage, the modal stack and NavigationPage stacks (push, pop, insert),
// OnAppearing/OnDisappearing when a page is shown or hidden, OnStart and app links (sent by the host), resources,
// and the DisplayAlert / DisplayActionSheet / DisplayPromptAsync dialogs, which go to
// the host's text console (Xamarin.Forms.Internals.HostDialogs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopModalAsync();
        Task PushAsync(Page page);
        Task PushModalAsync(Page page);
    }

    /// <summary>A page's Navigation: its NavigationPage's stack, and the application's modal stack.</summary>
    internal sealed class NavigationProxy : INavigation
    {
        public static readonly NavigationProxy Detached = new NavigationProxy(null);
        const string NoNavigationPage = "PushAsync is not supported globally on Android, please use a NavigationPage.";
        readonly Page _page;
        public NavigationProxy(Page page) { _page = page; }

        NavigationPage NavPage
        {
            get
            {
                for (Element e = _page; e != null; e = e.Parent)
                    if (e is NavigationPage np) return np;
                return null;
            }
        }

        NavigationPage Required => NavPage ?? throw new InvalidOperationException(NoNavigationPage);

        static Application App => Application.Current;

        public IReadOnlyList<Page> ModalStack => App?.ModalPages ?? (IReadOnlyList<Page>)Array.Empty<Page>();

        public IReadOnlyList<Page> NavigationStack
        {
            get
            {
                var np = NavPage;
                if (np != null) return np.Pages;
                var top = App?.TopPage;
                if (top is NavigationPage tnp) return tnp.Pages;
                return top == null ? Array.Empty<Page>() : new[] { top };
            }
        }

        public void InsertPageBefore(Page page, Page before) => Required.InsertPageBefore(page, before);
        public Task<Page> PopAsync() => Required.PopAsync();
        public Task<Page> PopModalAsync()
            => (App ?? throw new InvalidOperationException("No Application")).PopModal();
        public Task PushAsync(Page page) => Required.PushAsync(page);
        public Task PushModalAsync(Page page)
            => (App ?? throw new InvalidOperationException("No Application")).PushModal(page);
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        NavigationProxy _navigation;
        bool _hasAppeared;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal INavigation PageNavigation => _navigation ?? (_navigation = new NavigationProxy(this));

        /// <summary>True while the page is on screen (between SendAppearing and SendDisappearing).</summary>
        public bool HasAppeared => _hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        public virtual void SendAppearing()
        {
            if (_hasAppeared) return;
            _hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public virtual void SendDisappearing()
        {
            if (!_hasAppeared) return;
            _hasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        // ---- dialogs: printed to the host's console; the next input line is the answer ----
        public Task DisplayAlert(string title, string message, string cancel)
        {
            // This blocks the calling thread until HostDialogs reads a line, then hands back a
            // task that is already complete. In Xamarin.Forms the alert is shown and the returned
            // task completes only when the user taps a button.
            HostDialogs.Alert(title, message, null, cancel);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The answer is read at once on the calling thread, so the task is already finished when
        /// it is returned, where a Xamarin.Forms alert's task waits for the user.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => Task.FromResult(HostDialogs.Alert(title, message, accept, cancel));

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => Task.FromResult(HostDialogs.ActionSheet(title, cancel, destruction, buttons));

        /// <summary>
        /// The keyboard argument is never passed on, so it has no effect here, unlike
        /// Xamarin.Forms, which uses it for the prompt's entry.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = default, string initialValue = "")
            => Task.FromResult(HostDialogs.Prompt(title, message, accept, cancel, placeholder, maxLength, initialValue));
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { var p = (ContentPage)b; p.RemoveLogicalChild((View)o); p.AddLogicalChild((View)n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { PushPage(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => _stack.LastOrDefault();
        internal IReadOnlyList<Page> Pages => _stack.ToList();

        public override IEnumerable<Element> LogicalChildren => _stack;

        void PushPage(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the navigation stack.");
            if (page.Parent != null && !ReferenceEquals(page.Parent, this)) throw new InvalidOperationException("Page must not already have a parent.");
            _stack.Add(page);
            page.Parent = this;
        }

        /// <summary>
        /// The returned task is already complete and there is no animation or Pushed event, whereas
        /// Xamarin.Forms finishes the task after the page transition and raises
        /// NavigationPage.Pushed.
        /// </summary>
        public Task PushAsync(Page page)
        {
            var old = CurrentPage;
            PushPage(page);
            if (HasAppeared) { old?.SendDisappearing(); page.SendAppearing(); }
            OnPropertyChanged(nameof(CurrentPage));
            return Task.CompletedTask;
        }

        /// <summary>
        /// No Popped event is raised here, unlike Xamarin.Forms NavigationPage, which raises Popped
        /// when a page leaves the stack.
        /// </summary>
        public Task<Page> PopAsync()
        {
            if (_stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            if (HasAppeared) { page.SendDisappearing(); CurrentPage?.SendAppearing(); }
            page.Parent = null;
            OnPropertyChanged(nameof(CurrentPage));
            return Task.FromResult(page);
        }

        public void InsertPageBefore(Page page, Page before)
        {
            int i = _stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            if (_stack.Contains(page)) throw new ArgumentException("Cannot insert page which is already in the navigation stack");
            _stack.Insert(i, page);
            page.Parent = this;
        }

        public override void SendAppearing()
        {
            if (HasAppeared) return;
            base.SendAppearing();
            CurrentPage?.SendAppearing();
        }

        public override void SendDisappearing()
        {
            if (!HasAppeared) return;
            CurrentPage?.SendDisappearing();
            base.SendDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (_stack.Count > 1) { PopAsync(); return true; }
            return base.OnBackButtonPressed();
        }
    }

    public class Application : Element, IResourcesProvider
    {
        static Application s_current;
        readonly List<Page> _modal = new List<Page>();
        ResourceDictionary _resources;
        Page _mainPage;
        bool _started;

        public Application() { s_current = this; }

        public static Application Current { get => s_current; set => s_current = value; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (ReferenceEquals(_mainPage, value)) return;
                var old = _mainPage;
                if (_started)
                {
                    foreach (var m in _modal.AsEnumerable().Reverse().ToList()) { m.SendDisappearing(); m.Parent = null; }
                    old?.SendDisappearing();
                }
                _modal.Clear();
                if (old != null && ReferenceEquals(old.Parent, this)) old.Parent = null;
                _mainPage = value;
                value.Parent = this;
                OnPropertyChanged();
                if (_started) value.SendAppearing();
            }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null) { _resources = new ResourceDictionary(); _resources.Owner = this; }
                return _resources;
            }
            set
            {
                if (_resources != null) _resources.Owner = null;
                _resources = value;
                if (value != null) value.Owner = this;
                ResourceLookup.RefreshSubtree(this);
            }
        }

        bool IResourcesProvider.IsResourcesCreated => _resources != null;
        internal bool IsResourcesCreated => _resources != null;

        public override IEnumerable<Element> LogicalChildren
            => (_mainPage == null ? Enumerable.Empty<Element>() : new Element[] { _mainPage }).Concat(_modal);

        /// <summary>The modal pages, bottom first.</summary>
        public IReadOnlyList<Page> ModalPages => _modal.ToList();

        /// <summary>What is on screen: the top modal page, else MainPage.</summary>
        public Page TopPage => _modal.Count > 0 ? _modal[_modal.Count - 1] : _mainPage;

        internal Task PushModal(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_modal.Contains(page)) throw new InvalidOperationException("The page is already on the modal stack.");
            var below = TopPage;
            _modal.Add(page);
            page.Parent = this;
            if (_started) { below?.SendDisappearing(); page.SendAppearing(); }
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            if (_modal.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = _modal[_modal.Count - 1];
            _modal.RemoveAt(_modal.Count - 1);
            if (_started) { page.SendDisappearing(); TopPage?.SendAppearing(); }
            page.Parent = null;
            return Task.FromResult(page);
        }

        protected virtual void OnStart() { }
        /// <summary>
        /// Nothing in this stub calls OnSleep or OnResume, since only SendStart and
        /// SendOnAppLinkRequestReceived are offered to the host, whereas Xamarin.Forms calls them
        /// when the app goes to the background and comes back.
        /// </summary>
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        protected virtual void OnAppLinkRequestReceived(Uri uri) { }

        /// <summary>The host starts the app: OnStart, then the page on screen appears.</summary>
        public void SendStart()
        {
            OnStart();
            _started = true;
            TopPage?.SendAppearing();
        }

        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);
    }
}
