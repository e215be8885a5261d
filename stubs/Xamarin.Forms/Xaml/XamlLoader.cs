// Stand-in for the Xamarin.Forms runtime XAML loader (what LoadFromXaml does), written from the Handover app's 38
// .xaml files. It reads the XAML with System.Xml and fills the given root object (the x:Class instance):
//  - xmlns: the Forms schema -> Xamarin.Forms (+ .Xaml); x: -> intrinsics (x:String, x:Double, x:Array ...);
//    "clr-namespace:NS[;assembly=A]" / "using:NS" -> types searched in loaded and referenced assemblies (the
//    calling type's assembly first); other URIs (e.g. the toolkit's) -> [XmlnsDefinition] of loaded assemblies,
//    with a built-in fallback for http://xamarin.com/schemas/2020/toolkit. mc:Ignorable prefixes are skipped.
//  - attributes: properties (BindableProperty first, then CLR) with type conversion, attached properties
//    (Grid.Row, xct:DockLayout.Dock), Type.Prop on the element's own type, events (handler method on the root),
//    x:Name (name scope + Element.StyleId), x:Key, x:TypeArguments; x:Class, x:DataType, x:FieldModifier ignored.
//  - property elements (<Grid.RowDefinitions>), content properties, collections, resource dictionaries
//    (keyed, implicit styles, merged), Style/Setter (converted for the style's TargetType), markup extensions in
//    attributes and as elements, {x:Reference} resolved at the end when it names a later element.
//  - DataTemplate content is kept as XML and built by CreateContent, each time with its own name scope.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    /// <summary>Finds a type's XAML among its assembly's embedded resources by x:Class.</summary>
    internal static class XamlResources
    {
        static readonly ConcurrentDictionary<Assembly, Dictionary<string, string>> s_byClass =
            new ConcurrentDictionary<Assembly, Dictionary<string, string>>();

        public static string Find(Type type)
        {
            var map = s_byClass.GetOrAdd(type.Assembly, Scan);
            return map.TryGetValue(type.FullName, out var xaml) ? xaml : null;
        }

        static Dictionary<string, string> Scan(Assembly asm)
        {
            var map = new Dictionary<string, string>();
            foreach (var name in asm.GetManifestResourceNames())
            {
                if (!name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)) continue;
                string text;
                using (var s = asm.GetManifestResourceStream(name))
                {
                    if (s == null) continue;
                    using (var r = new StreamReader(s)) text = r.ReadToEnd();
                }
                var cls = ReadClass(text);
                if (cls != null && !map.ContainsKey(cls)) map[cls] = text;
            }
            return map;
        }

        static string ReadClass(string xaml)
        {
            try
            {
                using (var r = XmlReader.Create(new StringReader(xaml)))
                {
                    while (r.Read())
                        if (r.NodeType == XmlNodeType.Element)
                            return r.GetAttribute("Class", XamlLoader.XNs) ?? r.GetAttribute("Class", XamlLoader.XNs2006);
                }
            }
            catch (XmlException) { }
            return null;
        }
    }

    /// <summary>String to value conversion for XAML attribute values (and bindings).</summary>
    internal static class TypeConversion
    {
        static readonly Dictionary<string, Type> s_converterCache = new Dictionary<string, Type>();

        static object ConverterFrom(ICustomAttributeProvider p)
        {
            if (p == null) return null;
            foreach (var a in p.GetCustomAttributes(true))
            {
                if (a is TypeConverterAttribute xa)
                {
                    var t = xa.ConverterType ?? Type.GetType(xa.ConverterTypeName);
                    if (t != null) return Activator.CreateInstance(t);
                }
                if (a is System.ComponentModel.TypeConverterAttribute sa)
                {
                    var t = Type.GetType(sa.ConverterTypeName);
                    if (t != null) return Activator.CreateInstance(t);
                }
            }
            return null;
        }

        static bool Use(object converter, string s, out object result)
        {
            result = null;
            if (converter is TypeConverter xf) { result = xf.ConvertFromInvariantString(s); return true; }
            if (converter is System.ComponentModel.TypeConverter sc && sc.CanConvertFrom(typeof(string)))
            { result = sc.ConvertFromInvariantString(s); return true; }
            return false;
        }

        public static bool TryConvertString(string s, Type type, MemberInfo member, out object result)
        {
            result = s;
            if (type == typeof(string) || type == typeof(object)) return true;
            if (Use(ConverterFrom(member), s, out result)) return true;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null)
            {
                if (string.IsNullOrEmpty(s) || s == "null") { result = null; return true; }
                type = under;
            }
            if (Use(ConverterFrom(type), s, out result)) return true;
            var v = s.Trim();
            if (type.IsEnum)
            {
                var prefix = type.Name + ".";
                var parts = v.Split(',').Select(p => p.Trim()).Select(p => p.StartsWith(prefix) ? p.Substring(prefix.Length) : p);
                result = Enum.Parse(type, string.Join(",", parts), true);
                return true;
            }
            if (type == typeof(bool)) { result = bool.Parse(v); return true; }
            // Any double property accepts a NamedSize name here, always sized as for Label. In
            // Xamarin.Forms only properties that carry FontSizeConverter, such as FontSize, accept
            // one, and the size is taken for the element's own type.
            if (type == typeof(double) && !double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                && Enum.TryParse<NamedSize>(v, true, out var ns))
            { result = Device.GetNamedSize(ns, typeof(Label)); return true; }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                result = System.Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
                return true;
            }
            if (type == typeof(TimeSpan)) { result = TimeSpan.Parse(v, CultureInfo.InvariantCulture); return true; }
            if (type == typeof(DateTime)) { result = DateTime.Parse(v, CultureInfo.InvariantCulture); return true; }
            if (type == typeof(Guid)) { result = Guid.Parse(v); return true; }
            if (type == typeof(Uri)) { result = new Uri(v, UriKind.RelativeOrAbsolute); return true; }
            if (type == typeof(CultureInfo)) { result = new CultureInfo(v); return true; }
            if (type.IsAssignableFrom(typeof(List<string>)))
            {
                result = v.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
                return true;
            }
            // a static member of the type named by the value (LayoutOptions.Center, Keyboard.Numeric ...)
            var name = v.StartsWith(type.Name + ".") ? v.Substring(type.Name.Length + 1) : v;
            const BindingFlags F = BindingFlags.Public | BindingFlags.Static;
            var f = type.GetField(name, F);
            if (f != null && type.IsAssignableFrom(f.FieldType)) { result = f.GetValue(null); return true; }
            var sp = type.GetProperty(name, F);
            if (sp != null && type.IsAssignableFrom(sp.PropertyType)) { result = sp.GetValue(null); return true; }
            var op = type.GetMethods(F).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type
                                                             && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string));
            if (op != null) { result = op.Invoke(null, new object[] { s }); return true; }
            var sc = TypeDescriptor.GetConverter(type);
            if (sc != null && sc.CanConvertFrom(typeof(string))) { result = sc.ConvertFromInvariantString(v); return true; }
            result = null;
            return false;
        }
    }

    /// <summary>A parsed markup extension ({Name positional, Key=Value ...}); values are strings or nested nodes.</summary>
    internal sealed class MarkupNode
    {
        public string TypeName;
        public readonly List<object> Positional = new List<object>();
        public readonly List<KeyValuePair<string, object>> Named = new List<KeyValuePair<string, object>>();

        public static bool IsMarkup(string s)
        {
            var t = s?.TrimStart();
            return t != null && t.StartsWith("{") && !t.StartsWith("{}");
        }

        public static object ParseValue(string s)
        {
            var t = s.Trim();
            if (t.StartsWith("{}")) return t.Substring(2);
            if (t.StartsWith("{")) return Parse(t);
            if (t.Length >= 2 && (t[0] == '\'' || t[0] == '"') && t[t.Length - 1] == t[0]) return t.Substring(1, t.Length - 2).Replace("\\" + t[0], t[0].ToString());
            return t;
        }

        public static MarkupNode Parse(string s)
        {
            s = s.Trim();
            if (!s.StartsWith("{") || !s.EndsWith("}")) throw new XamlParseException("Markup extension not closed: " + s);
            var inner = s.Substring(1, s.Length - 2).Trim();
            int i = 0;
            while (i < inner.Length && !char.IsWhiteSpace(inner[i]) && inner[i] != ',') i++;
            var node = new MarkupNode { TypeName = inner.Substring(0, i) };
            foreach (var part in Split(inner.Substring(i), ','))
            {
                if (part.Trim().Length == 0) continue;
                int eq = IndexAtTop(part, '=');
                if (eq < 0) node.Positional.Add(ParseValue(part));
                else node.Named.Add(new KeyValuePair<string, object>(part.Substring(0, eq).Trim(), ParseValue(part.Substring(eq + 1))));
            }
            return node;
        }

        static int IndexAtTop(string s, char c)
        {
            int depth = 0; char quote = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (quote != '\0') { if (ch == quote && s[i - 1] != '\\') quote = '\0'; continue; }
                if (ch == '\'' || ch == '"') quote = ch;
                else if (ch == '{') depth++;
                else if (ch == '}') depth--;
                else if (ch == c && depth == 0) return i;
            }
            return -1;
        }

        static IEnumerable<string> Split(string s, char sep)
        {
            while (true)
            {
                int i = IndexAtTop(s, sep);
                if (i < 0) { yield return s; yield break; }
                yield return s.Substring(0, i);
                s = s.Substring(i + 1);
            }
        }
    }

    /// <summary>A property (bindable, CLR, attached or event) of an object being loaded.</summary>
    internal sealed class PropTarget
    {
        public string Name;
        public BindableProperty Bp;
        public PropertyInfo Clr;
        public MethodInfo AttachedSetter, AttachedGetter;
        public EventInfo Event;
        public Type ValueType;

        public MemberInfo ConverterSource => (MemberInfo)Clr ?? AttachedGetter;
        public object TargetProperty => (object)Bp ?? (object)Clr ?? AttachedSetter;
        public bool CanSet => Bp != null || AttachedSetter != null || (Clr != null && Clr.CanWrite && Clr.SetMethod.IsPublic);

        public object Get(object target)
        {
            if (Clr != null && Clr.CanRead) return Clr.GetValue(target);
            if (Bp != null && target is BindableObject b) return b.GetValue(Bp);
            return AttachedGetter?.Invoke(null, new[] { target });
        }

        public void Set(object target, object value)
        {
            if (Bp != null && target is BindableObject b) { b.SetValue(Bp, value); return; }
            if (AttachedSetter != null) { AttachedSetter.Invoke(null, new[] { target, value }); return; }
            if (Clr != null && Clr.CanWrite && Clr.SetMethod.IsPublic) { Clr.SetValue(target, value); return; }
            throw new InvalidOperationException($"Property {Name} is read-only");
        }
    }

    internal sealed class XamlServiceProvider : IServiceProvider, IProvideValueTarget, IRootObjectProvider, IReferenceProvider, IXamlTypeResolver, IResourceFinder
    {
        readonly XamlLoader _loader;
        readonly XElement _context;
        public XamlServiceProvider(XamlLoader loader, object target, object property, XElement context)
        { _loader = loader; TargetObject = target; TargetProperty = property; _context = context; }
        public object TargetObject { get; }
        public object TargetProperty { get; }
        public object RootObject => _loader.Root;
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IXmlLineInfo)) return _context;
            return serviceType.IsInstanceOfType(this) ? this : null;
        }
        public object FindByName(string name) => _loader.Scope.FindByName(name);
        public Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null) => _loader.ResolveTypeName(qualifiedTypeName, _context);
        public bool TryResolve(string qualifiedTypeName, out Type type)
        {
            try { type = Resolve(qualifiedTypeName); return true; } catch (XamlParseException) { type = null; return false; }
        }
        public bool TryFindResource(string key, out object value) => _loader.TryFindResource(key, out value);
    }

    internal sealed class XamlLoader
    {
        public const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        public const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        public const string XNs2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string McNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        const string ToolkitNs = "http://xamarin.com/schemas/2020/toolkit";
        static readonly string[] AlwaysIgnored = { McNs, "http://xamarin.com/schemas/2014/forms/design", "http://schemas.microsoft.com/expression/blend/2008" };
        static readonly string[] ToolkitNamespaces =
        {
            "Xamarin.CommunityToolkit.UI.Views", "Xamarin.CommunityToolkit.Behaviors", "Xamarin.CommunityToolkit.Converters",
            "Xamarin.CommunityToolkit.Effects", "Xamarin.CommunityToolkit.Extensions", "Xamarin.CommunityToolkit.Markup",
            "Xamarin.CommunityToolkit.ObjectModel", "Xamarin.CommunityToolkit.UI",
        };
        static readonly Dictionary<string, Type> Intrinsics = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Object"] = typeof(object), ["Boolean"] = typeof(bool), ["Byte"] = typeof(byte),
            ["Int16"] = typeof(short), ["Int32"] = typeof(int), ["Int64"] = typeof(long), ["Single"] = typeof(float),
            ["Double"] = typeof(double), ["Decimal"] = typeof(decimal), ["Char"] = typeof(char), ["TimeSpan"] = typeof(TimeSpan),
            ["DateTime"] = typeof(DateTime), ["Uri"] = typeof(Uri),
            ["Array"] = typeof(ArrayExtension), ["Type"] = typeof(TypeExtension), ["Null"] = typeof(NullExtension),
            ["Reference"] = typeof(ReferenceExtension), ["Static"] = typeof(StaticExtension),
        };

        readonly Assembly _local;
        readonly List<object> _stack;
        readonly List<Action> _deferred = new List<Action>();
        readonly HashSet<string> _ignorable;

        public object Root { get; }
        public NameScope Scope { get; }

        XamlLoader(object root, Assembly local, NameScope scope, List<object> stack, HashSet<string> ignorable)
        {
            Root = root; _local = local; Scope = scope; _stack = stack; _ignorable = ignorable;
        }

        public static void Load(object root, string xaml, Assembly local)
        {
            if (root == null) throw new ArgumentNullException(nameof(root));
            XDocument doc;
            try { doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo); }
            catch (XmlException ex) { throw new XamlParseException(ex.Message, ex); }
            var el = doc.Root;
            var ignorable = new HashSet<string>(AlwaysIgnored);
            var ign = el.Attribute(XName.Get("Ignorable", McNs))?.Value;
            if (ign != null)
                foreach (var prefix in ign.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var ns = el.GetNamespaceOfPrefix(prefix);
                    if (ns != null) ignorable.Add(ns.NamespaceName);
                }
            var loader = new XamlLoader(root, local, new NameScope(), new List<object>(), ignorable);
            var type = loader.ResolveElementType(el);
            if (!type.IsInstanceOfType(root))
                throw new XamlParseException($"The root element {el.Name.LocalName} does not match the type {root.GetType().FullName}", el);
            if (root is Element e) e.NameScope = loader.Scope;
            loader.Fill(root, el);
            loader.RunDeferred();
        }

        void RunDeferred()
        {
            foreach (var a in _deferred.ToList())
            {
                try { a(); }
                catch (DeferReferenceException ex) { throw new XamlParseException($"Can not find the object referenced by `{ex.Name}`"); }
            }
            _deferred.Clear();
        }

        static XamlParseException Error(string message, XElement el, Exception inner = null) => new XamlParseException(message, el, inner);

        bool IsIgnorable(XNamespace ns) => _ignorable.Contains(ns.NamespaceName);

        // ---------------- building ----------------

        /// <summary>Creates the value of an element (an object, a primitive, an unevaluated markup extension, a DataTemplate).</summary>
        object CreateValue(XElement el)
        {
            if (el.Name.NamespaceName == XNs || el.Name.NamespaceName == XNs2006)
            {
                // An x:Arguments element is not in the table, so it throws here. Xamarin.Forms
                // passes its children to a matching constructor.
                if (!Intrinsics.TryGetValue(el.Name.LocalName, out var xt)) throw Error($"Unknown x:{el.Name.LocalName}", el);
                if (!typeof(IMarkupExtension).IsAssignableFrom(xt))
                {
                    var text = string.Concat(el.Nodes().OfType<XText>().Select(t => t.Value));
                    if (xt == typeof(string)) return text;
                    if (xt == typeof(object)) return new object();
                    return Convert(text.Trim(), xt, null, el);
                }
            }
            var type = ResolveElementType(el);
            if (typeof(DataTemplate).IsAssignableFrom(type) && !typeof(DataTemplateSelector).IsAssignableFrom(type)) return BuildTemplate(el, type);
            // a value written as text: <Color x:Key="Bar">#1C384B</Color>, <Thickness>10,0</Thickness>
            var content = string.Concat(el.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            if (content.Length > 0 && !el.HasElements && (type.IsValueType || type.GetCustomAttributes(typeof(TypeConverterAttribute), true).Length > 0))
                return Convert(content, type, null, el);
            object obj;
            try { obj = Activator.CreateInstance(type); }
            catch (TargetInvocationException ex) { throw Error($"Creating {type.FullName} failed: {ex.InnerException?.Message}", el, ex.InnerException); }
            catch (MissingMethodException ex) { throw Error($"{type.FullName} has no public parameterless constructor", el, ex); }
            Fill(obj, el);
            return obj;
        }

        /// <summary>Sets attributes and children of <paramref name="el"/> on <paramref name="obj"/>.</summary>
        void Fill(object obj, XElement el)
        {
            var name = el.Attribute(XName.Get("Name", XNs))?.Value ?? el.Attribute(XName.Get("Name", XNs2006))?.Value;
            if (name != null)
            {
                try { Scope.RegisterName(name, obj); }
                catch (ArgumentException ex) { throw Error(ex.Message, el); }
                if (obj is Element e && e.StyleId == null) e.StyleId = name;
            }
            _stack.Add(obj);
            try
            {
                if (obj is Setter setter) { FillSetter(setter, el); return; }
                foreach (var a in el.Attributes()) ApplyAttribute(obj, el, a);
                foreach (var node in el.Nodes())
                {
                    if (node is XText text)
                    {
                        if (!string.IsNullOrWhiteSpace(text.Value)) SetContent(obj, el, text.Value.Trim(), el);
                        continue;
                    }
                    if (!(node is XElement child) || IsIgnorable(child.Name.Namespace)) continue;
                    if (child.Name.LocalName.Contains(".")) ApplyPropertyElement(obj, el, child);
                    else SetContent(obj, el, CreateValue(child), child);
                }
            }
            finally { _stack.RemoveAt(_stack.Count - 1); }
        }

        DataTemplate BuildTemplate(XElement el, Type type)
        {
            var template = (DataTemplate)Activator.CreateInstance(type);
            var content = el.Elements().Where(c => !IsIgnorable(c.Name.Namespace) && !c.Name.LocalName.Contains(".")).ToList();
            if (content.Count > 1) throw Error("A DataTemplate can have only one child", el);
            if (content.Count == 0) return template;
            var captured = _stack.ToList();
            var outer = Scope;
            var root = Root; var local = _local; var ignorable = _ignorable;
            var contentEl = content[0];
            template.LoadTemplate = () =>
            {
                var loader = new XamlLoader(root, local, new NameScope { Parent = outer }, captured.ToList(), ignorable);
                var obj = loader.CreateValue(contentEl);
                if (obj is Element e && e.NameScope == null) e.NameScope = loader.Scope;
                loader.RunDeferred();
                return obj;
            };
            return template;
        }

        void ApplyAttribute(object obj, XElement el, XAttribute a)
        {
            if (a.IsNamespaceDeclaration) return;
            var ns = a.Name.Namespace;
            // An x:FactoryMethod attribute is skipped along with every other x: attribute, so the
            // object is still built with its public parameterless constructor. Xamarin.Forms calls
            // the named static method instead.
            if (ns.NamespaceName == XNs || ns.NamespaceName == XNs2006 || IsIgnorable(ns)) return;
            var local = a.Name.LocalName;
            Type owner = null;
            var prop = local;
            int dot = local.LastIndexOf('.');
            if (dot > 0)
            {
                owner = ResolveType(ns == XNamespace.None ? el.GetDefaultNamespace() : ns, local.Substring(0, dot), null, el);
                prop = local.Substring(dot + 1);
            }
            var pt = ResolveProperty(obj.GetType(), owner, prop, el);
            if (pt.Event != null && pt.Bp == null) { HookEvent(obj, pt.Event, a.Value, el); return; }
            object value = MarkupNode.IsMarkup(a.Value) ? MarkupNode.Parse(a.Value) : (object)(a.Value.StartsWith("{}") ? a.Value.Substring(2) : a.Value);
            AssignOrDefer(obj, pt, value, el);
        }

        void AssignOrDefer(object obj, PropTarget pt, object value, XElement el)
        {
            try { Assign(obj, pt, value, el); }
            catch (DeferReferenceException) { _deferred.Add(() => Assign(obj, pt, value, el)); }
        }

        void ApplyPropertyElement(object obj, XElement parentEl, XElement child)
        {
            var local = child.Name.LocalName;
            int dot = local.LastIndexOf('.');
            var owner = ResolveType(child.Name.Namespace, local.Substring(0, dot), null, child);
            var pt = ResolveProperty(obj.GetType(), owner, local.Substring(dot + 1), child);
            var items = child.Elements().Where(c => !IsIgnorable(c.Name.Namespace)).ToList();
            if (items.Count == 0)
            {
                var text = string.Concat(child.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
                AssignOrDefer(obj, pt, text, child);
                return;
            }
            if (items.Count == 1)
            {
                var v = CreateValue(items[0]);
                if (v is IMarkupExtension || v is BindingBase || v is DynamicResource
                    || (v != null && pt.ValueType.IsInstanceOfType(v) && pt.CanSet) || !IsCollection(pt.Get(obj)))
                {
                    AssignOrDefer(obj, pt, v, items[0]);
                    return;
                }
                AddToCollection(pt.Get(obj), v, items[0]);
                return;
            }
            var coll = pt.Get(obj);
            if (coll == null && pt.CanSet && !pt.ValueType.IsAbstract && !pt.ValueType.IsInterface)
            {
                coll = Activator.CreateInstance(pt.ValueType);
                pt.Set(obj, coll);
            }
            if (!IsCollection(coll)) throw Error($"Property {pt.Name} does not take several values", child);
            foreach (var item in items) AddToCollection(coll, CreateValue(item), item);
        }

        static bool IsCollection(object o) => o is IList || o is ResourceDictionary || (o != null && !(o is string) && FindAdd(o.GetType()) != null);

        static MethodInfo FindAdd(Type t)
            => t.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1)
               ?? t.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))
                   .Select(i => i.GetMethod("Add")).FirstOrDefault();

        void AddToCollection(object coll, object value, XElement el)
        {
            if (value is MarkupNode || value is IMarkupExtension) value = Evaluate(value, coll, null, el);
            if (coll is ResourceDictionary rd)
            {
                var key = el.Attribute(XName.Get("Key", XNs))?.Value ?? el.Attribute(XName.Get("Key", XNs2006))?.Value;
                try
                {
                    if (key != null) rd.Add(key, value);
                    else if (value is Style s) rd.Add(s);
                    else if (value is ResourceDictionary md) rd.MergedDictionaries.Add(md);
                    else throw Error("Resources in ResourceDictionary require a x:Key attribute", el);
                }
                catch (ArgumentException ex) { throw Error(ex.Message, el); }
                return;
            }
            try
            {
                if (coll is IList list) { list.Add(value); return; }
                var add = coll == null ? null : FindAdd(coll.GetType());
                if (add == null) throw Error("Not a collection", el);
                var pType = add.GetParameters()[0].ParameterType;
                if (value != null && !pType.IsInstanceOfType(value) && BindingExpression.TryConvert(value, pType, out var c)) value = c;
                add.Invoke(coll, new[] { value });
            }
            catch (Exception ex) when (ex is ArgumentException || ex is TargetInvocationException || ex is InvalidCastException)
            {
                throw Error($"Can not add {value?.GetType().Name ?? "null"} to {coll.GetType().Name}: {(ex.InnerException ?? ex).Message}", el, ex);
            }
        }

        void SetContent(object obj, XElement el, object value, XElement valueEl)
        {
            var cp = ContentPropertyName(obj.GetType());
            if (cp != null)
            {
                var pt = ResolveProperty(obj.GetType(), null, cp, el);
                if (value is MarkupNode || value is IMarkupExtension || value is BindingBase || value is DynamicResource
                    || (value != null && pt.ValueType.IsInstanceOfType(value) && pt.CanSet) || (value is string && !IsCollection(pt.Get(obj))))
                {
                    AssignOrDefer(obj, pt, value, valueEl);
                    return;
                }
                var existing = pt.Get(obj);
                if (IsCollection(existing)) { AddToCollection(existing, value, valueEl); return; }
                AssignOrDefer(obj, pt, value, valueEl);
                return;
            }
            if (IsCollection(obj)) { AddToCollection(obj, value, valueEl); return; }
            throw Error($"Can not set the content of {el.Name.LocalName} as it doesn't have a ContentPropertyAttribute", valueEl);
        }

        static string ContentPropertyName(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                var a = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false).FirstOrDefault() as ContentPropertyAttribute;
                if (a != null) return a.Name;
            }
            return null;
        }

        void FillSetter(Setter setter, XElement el)
        {
            var style = _stack.OfType<Style>().LastOrDefault();
            var propName = el.Attribute("Property")?.Value;
            if (propName == null) throw Error("Setter without Property", el);
            var targetType = style?.TargetType ?? throw Error("A Setter must be in a Style with a TargetType", el);
            Type owner = null;
            int dot = propName.LastIndexOf('.');
            if (dot > 0) { owner = ResolveTypeName(propName.Substring(0, dot), el); propName = propName.Substring(dot + 1); }
            var pt = ResolveProperty(targetType, owner, propName, el);
            setter.Property = pt.Bp;
            if (pt.Bp == null) setter.ClrPropertyName = propName;
            object raw = el.Attribute("Value")?.Value;
            if (raw is string rs && MarkupNode.IsMarkup(rs)) raw = MarkupNode.Parse(rs);
            var valueEl = el.Elements().FirstOrDefault(c => c.Name.LocalName.EndsWith(".Value"));
            if (valueEl != null)
            {
                var inner = valueEl.Elements().FirstOrDefault();
                raw = inner != null ? CreateValue(inner) : valueEl.Value.Trim();
            }
            var value = raw is MarkupNode || raw is IMarkupExtension ? Evaluate(raw, setter, pt.TargetProperty, el) : raw;
            if (value is string s) value = Convert(s, pt.ValueType, pt.ConverterSource, el);
            else if (value != null && !(value is DynamicResource) && !(value is BindingBase) && !pt.ValueType.IsInstanceOfType(value)
                     && BindingExpression.TryConvert(value, pt.ValueType, out var c)) value = c;
            setter.Value = value;
        }

        void HookEvent(object obj, EventInfo evt, string handlerName, XElement el)
        {
            MethodInfo method = null;
            for (var t = Root.GetType(); t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == handlerName && m.GetParameters().Length == 2);
            if (method == null) throw Error($"No method {handlerName} found on type {Root.GetType().FullName} for event {evt.Name}", el);
            var d = Delegate.CreateDelegate(evt.EventHandlerType, Root, method, false);
            if (d == null) throw Error($"No method {handlerName} with correct signature found on type {Root.GetType().FullName}", el);
            evt.AddEventHandler(obj, d);
        }

        // ---------------- values ----------------

        object Evaluate(object raw, object target, object targetProperty, XElement el)
        {
            if (raw is MarkupNode node)
            {
                var extType = ResolveMarkupType(node.TypeName, el);
                object ext;
                try { ext = Activator.CreateInstance(extType); }
                catch (Exception ex) { throw Error($"Can not create markup extension {extType.Name}", el, ex); }
                if (node.Positional.Count > 0)
                {
                    var cp = ContentPropertyName(extType) ?? throw Error($"{extType.Name} takes no positional argument", el);
                    SetExtensionProperty(ext, cp, node.Positional[0], el);
                }
                foreach (var kv in node.Named) SetExtensionProperty(ext, kv.Key, kv.Value, el);
                raw = ext;
            }
            if (raw is IMarkupExtension me)
            {
                try { return me.ProvideValue(new XamlServiceProvider(this, target, targetProperty, el)); }
                catch (Exception ex) when (!(ex is XamlParseException) && !(ex is DeferReferenceException))
                { throw Error($"{me.GetType().Name}: {ex.Message}", el, ex); }
            }
            return raw;
        }

        void SetExtensionProperty(object ext, string name, object raw, XElement el)
        {
            var p = BindingExpression.FindProperty(ext.GetType(), name) ?? throw Error($"{ext.GetType().Name} has no property {name}", el);
            object value = raw is MarkupNode ? Evaluate(raw, ext, p, el) : raw;
            if (value is string s)
            {
                if (p.PropertyType == typeof(Type)) value = ResolveTypeName(s, el);
                else value = Convert(s, p.PropertyType, p, el);
            }
            else if (value != null && !p.PropertyType.IsInstanceOfType(value) && BindingExpression.TryConvert(value, p.PropertyType, out var c)) value = c;
            p.SetValue(ext, value);
        }

        /// <summary>Sets a property from an attribute/element value: evaluates markup, converts strings, binds bindings.</summary>
        void Assign(object target, PropTarget pt, object value, XElement el)
        {
            if (value is MarkupNode || value is IMarkupExtension) value = Evaluate(value, target, pt.TargetProperty, el);
            try
            {
                if (value is DynamicResource dr)
                {
                    if (pt.Bp == null || !(target is BindableObject bo)) throw Error($"DynamicResource needs a bindable property ({pt.Name})", el);
                    bo.SetDynamicResourceKey(pt.Bp, dr.Key, false);
                    return;
                }
                if (value is BindingBase binding)
                {
                    if (pt.Bp != null && target is BindableObject bo) { bo.SetBinding(pt.Bp, binding); return; }
                    if (pt.ValueType == typeof(object) || !pt.ValueType.IsAssignableFrom(typeof(BindingBase)))
                        throw Error($"Cannot assign a binding to {pt.Name}: it is not a bindable property", el);
                }
                if (value is string s && pt.ValueType != typeof(string) && pt.ValueType != typeof(object))
                    value = pt.ValueType == typeof(Type) ? ResolveTypeName(s, el) : Convert(s, pt.ValueType, pt.ConverterSource, el);
                else if (value != null && !pt.ValueType.IsInstanceOfType(value) && BindingExpression.TryConvert(value, pt.ValueType, out var c))
                    value = c;
                if (!pt.CanSet && value is IEnumerable items && IsCollection(pt.Get(target)))
                {
                    var coll = pt.Get(target);
                    foreach (var i in items) AddToCollection(coll, i, el);
                    return;
                }
                pt.Set(target, value);
            }
            catch (XamlParseException) { throw; }
            catch (TargetInvocationException ex) { throw Error($"Setting {pt.Name}: {ex.InnerException?.Message}", el, ex.InnerException); }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is InvalidCastException || ex is FormatException)
            { throw Error($"Setting {pt.Name}: {ex.Message}", el, ex); }
        }

        object Convert(string s, Type type, MemberInfo member, XElement el)
        {
            try
            {
                if (TypeConversion.TryConvertString(s, type, member, out var result)) return result;
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                throw Error($"Cannot convert \"{s}\" into {type.FullName}: {ex.Message}", el, ex);
            }
            throw Error($"Cannot convert \"{s}\" into {type.FullName}", el);
        }

        internal bool TryFindResource(string key, out object value)
        {
            for (int i = _stack.Count - 1; i >= 0; i--)
            {
                var o = _stack[i];
                if (o is ResourceDictionary rd && rd.TryGetValue(key, out value)) return true;
                if (o is IResourcesProvider rp && rp.IsResourcesCreated && rp.Resources.TryGetValue(key, out value)) return true;
            }
            if (_stack.Count > 0 && _stack[0] is BindableObject b && ResourceLookup.TryFind(b, key, out value)) return true;
            if (Root is BindableObject rb && ResourceLookup.TryFind(rb, key, out value)) return true;
            value = null;
            return false;
        }

        // ---------------- properties ----------------

        static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.GetValue(null) is BindableProperty bp) return bp;
            }
            return null;
        }

        PropTarget ResolveProperty(Type type, Type owner, string name, XElement el)
        {
            var pt = new PropTarget { Name = name };
            if (owner != null && !owner.IsAssignableFrom(type))
            {
                pt.Name = owner.Name + "." + name;
                const BindingFlags F = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                pt.Bp = owner.GetField(name + "Property", F)?.GetValue(null) as BindableProperty;
                pt.AttachedSetter = owner.GetMethods(F).FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
                pt.AttachedGetter = owner.GetMethods(F).FirstOrDefault(m => m.Name == "Get" + name && m.GetParameters().Length == 1);
                if (pt.Bp == null && pt.AttachedSetter == null)
                    throw Error($"No property, bindable property, or event found for '{owner.Name}.{name}'", el);
                pt.ValueType = pt.Bp?.ReturnType ?? pt.AttachedSetter.GetParameters()[1].ParameterType;
                return pt;
            }
            pt.Event = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
            pt.Bp = FindBindableProperty(type, name);
            pt.Clr = BindingExpression.FindProperty(type, name);
            if (pt.Event == null && pt.Bp == null && pt.Clr == null)
                throw Error($"No property, bindable property, or event found for '{name}' on {type.Name}", el);
            pt.ValueType = pt.Clr?.PropertyType ?? pt.Bp?.ReturnType ?? typeof(object);
            return pt;
        }

        // ---------------- types ----------------

        static readonly ConcurrentDictionary<string, Type> s_typeCache = new ConcurrentDictionary<string, Type>();
        static readonly object s_asmLock = new object();
        static bool s_referencesLoaded;

        internal Type ResolveElementType(XElement el)
        {
            List<Type> args = null;
            var ta = el.Attribute(XName.Get("TypeArguments", XNs))?.Value ?? el.Attribute(XName.Get("TypeArguments", XNs2006))?.Value;
            if (ta != null) args = ta.Split(',').Select(a => ResolveTypeName(a.Trim(), el)).ToList();
            return ResolveType(el.Name.Namespace, el.Name.LocalName, args, el);
        }

        internal Type ResolveTypeName(string qualified, XElement el)
        {
            qualified = qualified.Trim();
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (ns == null) throw Error($"Undeclared xmlns prefix in {qualified}", el);
            return ResolveType(ns, colon < 0 ? qualified : qualified.Substring(colon + 1), null, el);
        }

        Type ResolveMarkupType(string name, XElement el)
        {
            int colon = name.IndexOf(':');
            XNamespace ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(name.Substring(0, colon));
            if (ns == null) throw Error($"Undeclared xmlns prefix in {name}", el);
            var local = colon < 0 ? name : name.Substring(colon + 1);
            if (ns.NamespaceName == XNs || ns.NamespaceName == XNs2006)
            {
                if (Intrinsics.TryGetValue(local, out var t) && typeof(IMarkupExtension).IsAssignableFrom(t)) return t;
                throw Error($"Unknown markup extension x:{local}", el);
            }
            return ResolveType(ns, local, null, el);
        }

        Type ResolveType(XNamespace ns, string name, IList<Type> typeArgs, XElement el)
        {
            var uri = ns.NamespaceName;
            if (uri == XNs || uri == XNs2006)
            {
                if (Intrinsics.TryGetValue(name, out var xt)) return xt;
                throw Error($"Unknown type x:{name}", el);
            }
            var key = uri + "|" + name + "|" + (typeArgs == null ? "" : string.Join(",", typeArgs.Select(t => t.AssemblyQualifiedName))) + "|" + _local?.FullName;
            if (s_typeCache.TryGetValue(key, out var cached)) return cached;
            var clrName = typeArgs == null ? name : name + "`" + typeArgs.Count;
            var type = FindType(uri, clrName + "Extension") ?? FindType(uri, clrName);
            if (type == null)
            {
                LoadReferences();
                type = FindType(uri, clrName + "Extension") ?? FindType(uri, clrName);
            }
            if (type == null) throw Error($"Type {name} not found in xmlns {uri}", el);
            if (typeArgs != null) type = type.MakeGenericType(typeArgs.ToArray());
            s_typeCache[key] = type;
            return type;
        }

        Type FindType(string uri, string name)
        {
            foreach (var (clrNs, asmName) in MapNamespace(uri))
            {
                if (asmName != null)
                {
                    var asm = AllAssemblies().FirstOrDefault(a => a.GetName().Name == asmName) ?? TryLoad(asmName);
                    var t = asm?.GetType(clrNs + "." + name);
                    if (t != null) return t;
                }
                if (_local != null)
                {
                    var t = _local.GetType(clrNs + "." + name);
                    if (t != null) return t;
                }
                foreach (var a in AllAssemblies())
                {
                    Type t = null;
                    try { t = a.GetType(clrNs + "." + name); } catch (Exception) { }
                    if (t != null) return t;
                }
            }
            return null;
        }

        IEnumerable<(string, string)> MapNamespace(string uri)
        {
            if (uri == FormsNs || uri.Length == 0)
            {
                yield return ("Xamarin.Forms", typeof(Element).Assembly.GetName().Name);
                yield return ("Xamarin.Forms.Xaml", typeof(Element).Assembly.GetName().Name);
                yield break;
            }
            if (uri.StartsWith("clr-namespace:") || uri.StartsWith("using:"))
            {
                var parts = uri.Substring(uri.IndexOf(':') + 1).Split(';');
                string asm = parts.Skip(1).Select(p => p.Trim()).Where(p => p.StartsWith("assembly=")).Select(p => p.Substring(9)).FirstOrDefault();
                yield return (parts[0].Trim(), asm);
                yield break;
            }
            var mapped = new List<(string, string)>();
            foreach (var a in AllAssemblies())
            {
                IEnumerable<XmlnsDefinitionAttribute> defs;
                try { defs = a.GetCustomAttributes<XmlnsDefinitionAttribute>(); } catch (Exception) { continue; }
                foreach (var d in defs)
                    if (d.XmlNamespace == uri) mapped.Add((d.ClrNamespace, d.AssemblyName ?? a.GetName().Name));
            }
            foreach (var m in mapped) yield return m;
            if (uri == ToolkitNs)
                foreach (var n in ToolkitNamespaces) yield return (n, null);
        }

        static Assembly TryLoad(string name)
        {
            try { return Assembly.Load(new AssemblyName(name)); } catch (Exception) { return null; }
        }

        static Assembly[] AllAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        /// <summary>Loads the assemblies the app references (transitively) so their types can be found.</summary>
        void LoadReferences()
        {
            lock (s_asmLock)
            {
                if (s_referencesLoaded) return;
                s_referencesLoaded = true;
                var seen = new HashSet<string>(AllAssemblies().Select(a => a.GetName().Name));
                var queue = new Queue<Assembly>(new[] { _local, Assembly.GetEntryAssembly() }.Where(a => a != null));
                while (queue.Count > 0)
                {
                    var a = queue.Dequeue();
                    foreach (var r in a.GetReferencedAssemblies())
                    {
                        if (!seen.Add(r.Name)) continue;
                        try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
                    }
                }
            }
        }
    }
}
