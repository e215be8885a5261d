// Stand-in for the other Xamarin.CommunityToolkit namespaces the Handover app imports with `using` but calls nothing
// from (ObjectModel, Extensions, Helpers, Effects, UI.Views.Options, Markup): one small working type in each, so
// the usings compile. Each is a toolkit type the app does not declare itself, so no name in the app becomes
// ambiguous.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>An ObservableCollection that adds or replaces many items with one Reset notification.</summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection() { }
        public ObservableRangeCollection(IEnumerable<T> items) : base(items) { }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList()) Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ReplaceRange(IEnumerable<T> items)
        {
            var list = items.ToList();
            Items.Clear();
            AddRange(list);
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    /// <summary>XAML: an image embedded in an assembly, by resource id ({xct:ImageResource Id=...}).</summary>
    [ContentProperty(nameof(Id))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Id { get; set; }
        public Type TypeAssembly { get; set; }
        public ImageSource ProvideValue(IServiceProvider serviceProvider)
            => Id == null ? null : ImageSource.FromResource(Id, (TypeAssembly ?? typeof(ImageResourceExtension)).Assembly);
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>A text made by a function, announced again (PropertyChanged "Localized") on Invalidate().</summary>
    public class LocalizedString : INotifyPropertyChanged
    {
        readonly Func<string> _generator;
        public LocalizedString(Func<string> generator) { _generator = generator ?? throw new ArgumentNullException(nameof(generator)); }
        public string Localized => _generator();
        public event PropertyChangedEventHandler PropertyChanged;
        public void Invalidate() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Localized)));
        public static implicit operator LocalizedString(Func<string> generator) => new LocalizedString(generator);
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>The attached IconTintColorEffect.TintColor (kept; nothing is drawn).</summary>
    public static class IconTintColorEffect
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(IconTintColorEffect), Color.Default);
        public static Color GetTintColor(BindableObject view) => (Color)view.GetValue(TintColorProperty);
        public static void SetTintColor(BindableObject view, Color value) => view.SetValue(TintColorProperty, value);
    }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    /// <summary>The message of a toast or snack bar.</summary>
    public class MessageOptions
    {
        public string Message { get; set; }
        public Color Foreground { get; set; } = Color.Default;
        public double FontSize { get; set; } = -1;
    }
}

namespace Xamarin.CommunityToolkit.Markup
{
    /// <summary>Grid rows in one call: Rows.Define(GridLength.Auto, GridLength.Star).</summary>
    public static class Rows
    {
        public static RowDefinitionCollection Define(params GridLength[] heights)
        {
            var rows = new RowDefinitionCollection();
            foreach (var h in heights) rows.Add(new RowDefinition(h));
            return rows;
        }
    }
}
