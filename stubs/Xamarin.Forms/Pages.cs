// Stand-in for Xamarin.Forms Application, Page, ContentPage, NavigationPage and INavigation, written from how the
// Handover app uses them: MainPage, the modal stack and NavigationPage stacks (push, pop, insert, remove, pop to
// root), OnAppearing/OnDisappearing when a page is shown or hidden, OnStart/OnSleep/OnResume and app links (sent
// by the host), resources, and the DisplayAlert / DisplayActionSheet / DisplayPromptAsync dialogs, which go to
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
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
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
        public Task<Page> PopAsync(bool animated) => Required.PopAsync(animated);
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated)
            => (App ?? throw new InvalidOperationException("No Application")).PopModal();
        public Task PopToRootAsync() => Required.PopToRootAsync();
        public Task PopToRootAsync(bool animated) => Required.PopToRootAsync(animated);
        public Task PushAsync(Page page) => Required.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => Required.PushAsync(page, animated);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Page page, bool animated)
            => (App ?? throw new InvalidOperationException("No Application")).PushModal(page);
        public void RemovePage(Page page) => Required.RemovePage(page);
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), null);

        NavigationProxy _navigation;
        bool _hasAppeared;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }

        internal INavigation PageNavigation => _navigation ?? (_navigation = new NavigationProxy(this));

        /// <summary>True while the page is on screen (between SendAppearing and SendDisappearing).</summary>
        public bool HasAppeared => _hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        protected virtual void LayoutChildren(double x, double y, double width, double height) => LayoutChanged?.Invoke(this, EventArgs.Empty);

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
            HostDialogs.Alert(title, message, null, cancel);
            return Task.CompletedTask;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => Task.FromResult(HostDialogs.Alert(title, message, accept, cancel));

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => Task.FromResult(HostDialogs.ActionSheet(title, cancel, destruction, buttons));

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

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);
        public static readonly BindableProperty TitleIconImageSourceProperty = BindableProperty.CreateAttached("TitleIconImageSource", typeof(ImageSource), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null);

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static ImageSource GetTitleIconImageSource(BindableObject b) => (ImageSource)b.GetValue(TitleIconImageSourceProperty);
        public static void SetTitleIconImageSource(BindableObject b, ImageSource value) => b.SetValue(TitleIconImageSourceProperty, value);
        public static View GetTitleView(BindableObject b) => (View)b.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject b, View value) => b.SetValue(TitleViewProperty, value);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { PushPage(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => _stack.LastOrDefault();
        public Page RootPage => _stack.FirstOrDefault();
        internal IReadOnlyList<Page> Pages => _stack.ToList();

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public override IEnumerable<Element> LogicalChildren => _stack;

        void PushPage(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the navigation stack.");
            if (page.Parent != null && !ReferenceEquals(page.Parent, this)) throw new InvalidOperationException("Page must not already have a parent.");
            _stack.Add(page);
            page.Parent = this;
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            PushPage(page);
            if (HasAppeared) { old?.SendDisappearing(); page.SendAppearing(); }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            OnPropertyChanged(nameof(CurrentPage));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            if (HasAppeared) { page.SendDisappearing(); CurrentPage?.SendAppearing(); }
            page.Parent = null;
            Popped?.Invoke(this, new NavigationEventArgs(page));
            OnPropertyChanged(nameof(CurrentPage));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1) return Task.CompletedTask;
            var top = CurrentPage;
            var removed = _stack.Skip(1).ToList();
            _stack.RemoveRange(1, _stack.Count - 1);
            if (HasAppeared) { top.SendDisappearing(); CurrentPage.SendAppearing(); }
            foreach (var p in removed) p.Parent = null;
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(RootPage));
            OnPropertyChanged(nameof(CurrentPage));
            return Task.CompletedTask;
        }

        public void InsertPageBefore(Page page, Page before)
        {
            int i = _stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            if (_stack.Contains(page)) throw new ArgumentException("Cannot insert page which is already in the navigation stack");
            _stack.Insert(i, page);
            page.Parent = this;
        }

        public void RemovePage(Page page)
        {
            if (ReferenceEquals(page, CurrentPage)) { PopAsync(); return; }
            if (ReferenceEquals(page, RootPage) && _stack.Count == 1) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (_stack.Remove(page)) page.Parent = null;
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

    public class ModalEventArgs : EventArgs
    {
        public ModalEventArgs(Page modal) { Modal = modal; }
        public Page Modal { get; }
    }
    public class ModalPushedEventArgs : ModalEventArgs { public ModalPushedEventArgs(Page modal) : base(modal) { } }
    public class ModalPoppedEventArgs : ModalEventArgs { public ModalPoppedEventArgs(Page modal) : base(modal) { } }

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

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public Task SavePropertiesAsync() => Task.CompletedTask;

        public override IEnumerable<Element> LogicalChildren
            => (_mainPage == null ? Enumerable.Empty<Element>() : new Element[] { _mainPage }).Concat(_modal);

        /// <summary>The modal pages, bottom first.</summary>
        public IReadOnlyList<Page> ModalPages => _modal.ToList();

        /// <summary>What is on screen: the top modal page, else MainPage.</summary>
        public Page TopPage => _modal.Count > 0 ? _modal[_modal.Count - 1] : _mainPage;

        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;

        internal Task PushModal(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_modal.Contains(page)) throw new InvalidOperationException("The page is already on the modal stack.");
            var below = TopPage;
            _modal.Add(page);
            page.Parent = this;
            if (_started) { below?.SendDisappearing(); page.SendAppearing(); }
            ModalPushed?.Invoke(this, new ModalPushedEventArgs(page));
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            if (_modal.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = _modal[_modal.Count - 1];
            _modal.RemoveAt(_modal.Count - 1);
            if (_started) { page.SendDisappearing(); TopPage?.SendAppearing(); }
            page.Parent = null;
            ModalPopped?.Invoke(this, new ModalPoppedEventArgs(page));
            return Task.FromResult(page);
        }

        protected virtual void OnStart() { }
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

        public void SendSleep()
        {
            OnSleep();
            TopPage?.SendDisappearing();
            _started = false;
        }

        public void SendResume()
        {
            _started = true;
            OnResume();
            TopPage?.SendAppearing();
        }

        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);
    }
}
