// Stand-in for Xamarin.Forms Element / VisualElement / View / name scopes / gesture recognizers, written from
// how the Handover app uses them: the logical tree (Parent, children), BindingContext flowing from parent to
// children, x:Name lookup (FindByName), resources looked up the tree to Application.Current.Resources,
// implicit and explicit styles, and tap gestures.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>Names given with x:Name in one XAML document (or one template instance).</summary>
    public sealed class NameScope
    {
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        public NameScope Parent { get; set; }
        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            _names[name] = scopedElement;
        }
        public object FindByName(string name)
            => _names.TryGetValue(name, out var o) ? o : Parent?.FindByName(name);
    }

    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty =
            BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);
        public static readonly BindableProperty ClassIdProperty =
            BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);

        Element _parent;

        public Guid Id { get; } = Guid.NewGuid();
        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        /// <summary>Set to the x:Name by the XAML loader (as Xamarin.Forms does) when not set otherwise.</summary>
        public string StyleId { get; set; }

        internal NameScope NameScope { get; set; }

        public Element Parent
        {
            get => _parent;
            set
            {
                if (ReferenceEquals(_parent, value)) return;
                _parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnPropertyChanged(nameof(Parent));
                if (value != null) ResourceLookup.RefreshSubtree(this);
            }
        }

        /// <summary>The logical children (layout children, content, cells, pages of a navigation stack...).</summary>
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (ReferenceEquals(child.Parent, this)) child.Parent = null;
        }

        internal void AddLogicalChild(Element child) { if (child != null) OnChildAdded(child); }
        internal void RemoveLogicalChild(Element child) { if (child != null) OnChildRemoved(child); }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren.ToList())
                SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }

        /// <summary>Finds an element named with x:Name in this element's XAML (or an enclosing one).</summary>
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e.NameScope != null) return e.NameScope.FindByName(name);
            return null;
        }

        public T FindByName<T>(string name) => FindByName(name) is T t ? t : default;

        // ---- styles ----
        internal Style AppliedStyle;
        internal bool HasExplicitStyle;

        internal void ApplyStyle(Style style, bool isExplicit)
        {
            if (isExplicit) HasExplicitStyle = true;
            if (ReferenceEquals(style, AppliedStyle)) return;
            AppliedStyle = style;
            style?.ApplyTo(this);
        }
    }

    /// <summary>Something that has a resource dictionary (VisualElement, Application).</summary>
    internal interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }
        ResourceDictionary Resources { get; }
    }

    /// <summary>Resource lookup up the element tree, then Application.Current.Resources.</summary>
    internal static class ResourceLookup
    {
        public static bool TryFind(BindableObject start, string key, out object value)
        {
            for (var e = start as Element; e != null; e = e.Parent)
                if (e is IResourcesProvider rp && rp.IsResourcesCreated && rp.Resources.TryGetValue(key, out value)) return true;
            var app = Application.Current;
            if (app != null && app.IsResourcesCreated && app.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        /// <summary>Re-applies implicit styles and dynamic resources in a subtree (after re-parenting or a dictionary change).</summary>
        public static void RefreshSubtree(Element root)
        {
            var stack = new Stack<Element>();
            stack.Push(root);
            int guard = 0;
            while (stack.Count > 0 && guard++ < 100000)
            {
                var e = stack.Pop();
                if (!e.HasExplicitStyle)
                {
                    var style = FindImplicitStyle(e);
                    if (style != null) e.ApplyStyle(style, false);
                }
                e.RefreshDynamicResources();
                foreach (var c in e.LogicalChildren) if (c != null) stack.Push(c);
            }
        }

        static Style FindImplicitStyle(Element e)
        {
            for (var t = e.GetType(); t != null && t != typeof(Element); t = t.BaseType)
            {
                if (TryFind(e, t.FullName, out var v) && v is Style s && (t == e.GetType() || s.ApplyToDerivedTypes))
                    return s;
            }
            return null;
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : Element, IResourcesProvider
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).ApplyStyle((Style)n, true));
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        ResourceDictionary _resources;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        // No renderer: there is no layout pass, so sizes stay as requested (or -1).
        public double Width => WidthRequest;
        public double Height => HeightRequest;
        /// <summary>
        /// X and Y are fixed at 0 in this stub; in Xamarin.Forms they are the position the layout
        /// pass gives the element inside its parent.
        /// </summary>
        public double X => 0;
        public double Y => 0;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        public bool Focus()
        {
            // In this stub Focus always succeeds: it sets IsFocused, raises Focused and returns
            // true. In Xamarin.Forms the request goes to the platform renderer, and Focus returns
            // false when no renderer handles it.
            if (IsFocused) return true;
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValue(IsFocusedProperty, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>
        /// In this stub ForceLayout raises SizeChanged directly. In Xamarin.Forms ForceLayout only
        /// invalidates the layout, and SizeChanged is raised when Width or Height actually change
        /// after a layout pass.
        /// </summary>
        public void ForceLayout() => SizeChanged?.Invoke(this, EventArgs.Empty);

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

        /// <summary>The navigation of the page this element is on.</summary>
        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is Page p) return p.PageNavigation;
                return NavigationProxy.Detached;
            }
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        readonly ObservableCollection<IGestureRecognizer> _gestures = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            _gestures.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (var g in e.NewItems.OfType<Element>()) AddLogicalChild(g);
                if (e.OldItems != null) foreach (var g in e.OldItems.OfType<Element>()) RemoveLogicalChild(g);
            };
        }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures;

        public override IEnumerable<Element> LogicalChildren => _gestures.OfType<Element>();
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

        public event EventHandler Tapped;

        /// <summary>Performs the tap on <paramref name="sender"/> (the view the recognizer is on): Tapped, then Command.</summary>
        public void SendTapped(View sender)
        {
            var p = CommandParameter;
            Tapped?.Invoke(sender, new TappedEventArgs(p));
            if (Command != null && Command.CanExecute(p)) Command.Execute(p);
        }
    }
}
