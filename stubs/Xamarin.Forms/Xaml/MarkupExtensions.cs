// Stand-in for the Xamarin.Forms.Xaml public surface the Handover app and its XAML use: LoadFromXaml, the
// XamlCompilation attribute, IMarkupExtension and the markup extensions ({Binding}, {StaticResource},
// {DynamicResource}, {x:Reference}, {x:Type}, {x:Static}, {x:Null}, x:Array, {OnPlatform}), and
// XamlParseException. The loader itself is in XamlLoader.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    /// <summary>Accepted and ignored: this stand-in always loads the XAML at run time.</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    /// <summary>Names the .xaml file a generated partial class came from.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath) { FilePath = filePath; }
        public string FilePath { get; }
    }

    public static class Extensions
    {
        /// <summary>
        /// Fills <paramref name="view"/> from the XAML whose x:Class is <paramref name="callingType"/>'s full name, found among
        /// the embedded resources (*.xaml) of callingType's assembly whatever their names.
        /// </summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            if (callingType == null) throw new ArgumentNullException(nameof(callingType));
            var xaml = XamlResources.Find(callingType)
                       ?? throw new XamlParseException($"No embedded .xaml resource with x:Class=\"{callingType.FullName}\" in assembly {callingType.Assembly.GetName().Name}");
            XamlLoader.Load(view, xaml, callingType.Assembly);
            return view;
        }

        /// <summary>Fills <paramref name="view"/> from XAML text.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.Load(view, xaml, Assembly.GetCallingAssembly());
            return view;
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(FormatMessage(message, xmlInfo), innerException) { XmlInfo = xmlInfo; }
        public IXmlLineInfo XmlInfo { get; }
        static string FormatMessage(string message, IXmlLineInfo info)
            => info != null && info.HasLineInfo() ? $"Position {info.LineNumber}:{info.LinePosition}. {message}" : message;
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        /// <summary>The BindableProperty, PropertyInfo or attached setter being set.</summary>
        object TargetProperty { get; }
    }

    public interface IRootObjectProvider { object RootObject { get; } }
    public interface IReferenceProvider { object FindByName(string name); }
    public interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);
        bool TryResolve(string qualifiedTypeName, out Type type);
    }

    /// <summary>Resource lookup from where the XAML is being loaded (enclosing dictionaries, the page, the app).</summary>
    internal interface IResourceFinder { bool TryFindResource(string key, out object value); }

    /// <summary>Thrown while loading when {x:Reference} names an element not created yet: the loader retries at the end.</summary>
    internal sealed class DeferReferenceException : Exception
    {
        public DeferReferenceException(string name) : base("Reference to " + name + " not resolved yet") { Name = name; }
        public string Name { get; }
    }

    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null) throw new XamlParseException("you must specify a key in {StaticResource}");
            if (serviceProvider?.GetService(typeof(IResourceFinder)) is IResourceFinder f && f.TryFindResource(Key, out var v)) return v;
            if (serviceProvider?.GetService(typeof(IProvideValueTarget)) is IProvideValueTarget t
                && t.TargetObject is BindableObject b && ResourceLookup.TryFind(b, Key, out v)) return v;
            var app = Application.Current;
            if (app != null && app.IsResourcesCreated && app.Resources.TryGetValue(Key, out v)) return v;
            throw new XamlParseException($"StaticResource not found for key {Key}", serviceProvider?.GetService(typeof(IXmlLineInfo)) as IXmlLineInfo);
        }
    }

    [ContentProperty("Key")]
    public sealed class DynamicResourceExtension : IMarkupExtension<DynamicResource>
    {
        public string Key { get; set; }
        public DynamicResource ProvideValue(IServiceProvider serviceProvider)
            => new DynamicResource(Key ?? throw new XamlParseException("DynamicResource markup require a key"));
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Name")]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var rp = serviceProvider?.GetService(typeof(IReferenceProvider)) as IReferenceProvider;
            var found = rp?.FindByName(Name);
            if (found != null) return found;
            // Loaded by this loader, a name that is not registered yet throws
            // DeferReferenceException, and the loader runs the assignment again once the whole
            // document is built. Xamarin.Forms instead throws XamlParseException as soon as the
            // name is not found.
            if (rp is XamlServiceProvider) throw new DeferReferenceException(Name);
            throw new XamlParseException($"Can not find the object referenced by `{Name}`");
        }
    }

    [ContentProperty("TypeName")]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }
        public Type Type { get; set; }
        public Type ProvideValue(IServiceProvider serviceProvider)
        {
            if (Type != null) return Type;
            var r = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver
                    ?? throw new ArgumentException("No IXamlTypeResolver in IServiceProvider");
            return r.Resolve(TypeName, serviceProvider);
        }
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Member")]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            int dot = Member?.LastIndexOf('.') ?? -1;
            if (dot < 0) throw new XamlParseException("Syntax for x:Static is [Member=][prefix:]typeName.staticMemberName");
            // The provider is not checked for an IXamlTypeResolver here, so without one r is null
            // and the next line throws NullReferenceException. Xamarin.Forms throws
            // ArgumentException in that case.
            var r = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver;
            var type = r.Resolve(Member.Substring(0, dot), serviceProvider);
            var name = Member.Substring(dot + 1);
            const BindingFlags F = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var f = type.GetField(name, F);
            if (f != null) return f.GetValue(null);
            var p = type.GetProperty(name, F);
            if (p != null) return p.GetValue(null);
            throw new XamlParseException($"No static member found for {Member}");
        }
    }

    public sealed class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    [ContentProperty("Items")]
    public sealed class ArrayExtension : IMarkupExtension<Array>
    {
        public Type Type { get; set; }
        public IList Items { get; } = new List<object>();
        public Array ProvideValue(IServiceProvider serviceProvider)
        {
            if (Type == null) throw new InvalidOperationException("Type argument mandatory for x:Array extension");
            var array = Array.CreateInstance(Type, Items.Count);
            for (int i = 0; i < Items.Count; i++)
            {
                var v = Items[i];
                if (v != null && !Type.IsInstanceOfType(v) && BindingExpression.TryConvert(v, Type, out var c)) v = c;
                array.SetValue(v, i);
            }
            return array;
        }
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Path")]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source)
            {
                UpdateSourceEventName = UpdateSourceEventName,
                FallbackValue = FallbackValue,
                TargetNullValue = TargetNullValue,
            };
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Default")]
    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Android { get; set; }
        public object iOS { get; set; }
        public object UWP { get; set; }
        public object macOS { get; set; }
        public object GTK { get; set; }
        public object Tizen { get; set; }
        public object WPF { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            object v;
            // A platform value is used only when it is not null, so a platform set to {x:Null}
            // falls back to Default, and with nothing set at all the result is null. Xamarin.Forms
            // tells an unset value apart from null and throws XamlParseException when neither a
            // platform value nor Default is given.
            switch (Device.RuntimePlatform)
            {
                case Device.Android: v = Android ?? Default; break;
                case Device.iOS: v = iOS ?? Default; break;
                case Device.UWP: v = UWP ?? Default; break;
                case Device.macOS: v = macOS ?? Default; break;
                case Device.GTK: v = GTK ?? Default; break;
                case Device.Tizen: v = Tizen ?? Default; break;
                case Device.WPF: v = WPF ?? Default; break;
                default: v = Default; break;
            }
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            var type = (target?.TargetProperty as BindableProperty)?.ReturnType ?? (target?.TargetProperty as PropertyInfo)?.PropertyType;
            if (Converter != null) return Converter.Convert(v, type, ConverterParameter, System.Globalization.CultureInfo.CurrentUICulture);
            if (type != null && v != null && !type.IsInstanceOfType(v) && BindingExpression.TryConvert(v, type, out var c)) return c;
            return v;
        }
    }
}
