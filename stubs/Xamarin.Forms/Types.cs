// Stand-in for the Xamarin.Forms value types and enums the Handover app uses (Color, Thickness, LayoutOptions,
// GridLength, CornerRadius, NamedSize, Keyboard, ImageSource ...) and the type converters that turn XAML
// strings into them ("#1C384B", "Transparent", "10,0,10,0", "2*", "Auto", "CenterAndExpand", "Large", "Numeric",
// "Top,2", "F:Pin|White", "https://...").
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color : IEquatable<Color>
    {
        readonly bool _isSet;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); _isSet = true;
        }

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        /// <summary>"No colour given" (the platform default).</summary>
        public static Color Default => default;
        /// <summary>
        /// Default is the zero-filled struct, so its R, G, B and A all read 0 in this stub, while
        /// in Xamarin.Forms Color.Default reports -1 for each component; only IsDefault tells it
        /// apart from a transparent black.
        /// </summary>
        public bool IsDefault => !_isSet;
        public static Color Accent { get; set; } = FromUint(0xFF3498DBu);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromUint(uint argb)
            => FromRgba((int)((argb >> 16) & 0xff), (int)((argb >> 8) & 0xff), (int)(argb & 0xff), (int)(argb >> 24));

        public static Color FromHex(string hex)
        {
            if (hex == null || hex.Length < 3) return Default;
            hex = hex.Trim().TrimStart('#');
            int P(string s) => int.Parse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            switch (hex.Length)
            {
                case 3: return FromRgb(P(new string(hex[0], 2)), P(new string(hex[1], 2)), P(new string(hex[2], 2)));
                case 4: return FromRgba(P(new string(hex[1], 2)), P(new string(hex[2], 2)), P(new string(hex[3], 2)), P(new string(hex[0], 2)));
                case 6: return FromRgb(P(hex.Substring(0, 2)), P(hex.Substring(2, 2)), P(hex.Substring(4, 2)));
                case 8: return FromRgba(P(hex.Substring(2, 2)), P(hex.Substring(4, 2)), P(hex.Substring(6, 2)), P(hex.Substring(0, 2)));
                default: return Default;
            }
        }

        public bool Equals(Color other) => _isSet == other._isSet && R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(_isSet, R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        /// <summary>
        /// Xamarin.Forms also appends Hue, Saturation and Luminosity to this string; this stub
        /// prints only A, R, G and B, or a fixed text for Default.
        /// </summary>
        public override string ToString() => IsDefault ? "[Color: Default]" : $"[Color: A={A}, R={R}, G={G}, B={B}]";

        /// <summary>
        /// Only the named colours declared as fields in this stub, plus Default and Accent, resolve
        /// here, so a name such as "Purple", "Yellow" or "Pink" returns false and the converter
        /// throws, where Xamarin.Forms knows the full named-colour set.
        /// </summary>
        internal static bool TryFromName(string name, out Color color)
        {
            var f = typeof(Color).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null && f.FieldType == typeof(Color)) { color = (Color)f.GetValue(null); return true; }
            if (string.Equals(name, "Default", StringComparison.OrdinalIgnoreCase)) { color = Default; return true; }
            if (string.Equals(name, "Accent", StringComparison.OrdinalIgnoreCase)) { color = Accent; return true; }
            color = Default;
            return false;
        }

        // Named colours (those the XAML, themes and code name).
        public static readonly Color Black = FromUint(0xFF000000u);
        public static readonly Color Blue = FromUint(0xFF0000FFu);
        public static readonly Color DarkCyan = FromUint(0xFF008B8Bu);
        public static readonly Color DarkGray = FromUint(0xFFA9A9A9u);
        public static readonly Color DarkGreen = FromUint(0xFF006400u);
        public static readonly Color DarkOrange = FromUint(0xFFFF8C00u);
        public static readonly Color Gray = FromUint(0xFF808080u);
        public static readonly Color Green = FromUint(0xFF008000u);
        public static readonly Color LightGray = FromUint(0xFFD3D3D3u);
        public static readonly Color Orange = FromUint(0xFFFFA500u);
        public static readonly Color Red = FromUint(0xFFFF0000u);
        public static readonly Color SeaGreen = FromUint(0xFF2E8B57u);
        public static readonly Color White = FromUint(0xFFFFFFFFu);
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness : IEquatable<Thickness>
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public bool IsEmpty => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
    }

    [TypeConverter(typeof(CornerRadiusTypeConverter))]
    public struct CornerRadius : IEquatable<CornerRadius>
    {
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
        { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
        public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);
        public bool Equals(CornerRadius o) => TopLeft == o.TopLeft && TopRight == o.TopRight && BottomLeft == o.BottomLeft && BottomRight == o.BottomRight;
        public override bool Equals(object obj) => obj is CornerRadius c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(TopLeft, TopRight, BottomLeft, BottomRight);
        public static bool operator ==(CornerRadius a, CornerRadius b) => a.Equals(b);
        public static bool operator !=(CornerRadius a, CornerRadius b) => !a.Equals(b);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
        public static bool operator ==(LayoutOptions a, LayoutOptions b) => a.Equals(b);
        public static bool operator !=(LayoutOptions a, LayoutOptions b) => !a.Equals(b);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value)) throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            Value = value; GridUnitType = type;
        }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public static bool operator ==(GridLength a, GridLength b) => a.Equals(b);
        public static bool operator !=(GridLength a, GridLength b) => !a.Equals(b);
        public override string ToString() => IsAuto ? "Auto" : IsStar ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        readonly string _name;
        Keyboard(string name) { _name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        /// <summary>
        /// Only Default, Email, Numeric and Telephone exist in this stub, so the converter below
        /// throws for "Chat", "Plain", "Text" or "Url", which Xamarin.Forms provides as keyboards.
        /// </summary>
        public override string ToString() => _name;
    }

    // ---- image sources ----
    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        public virtual bool IsEmpty => false;
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri)
        {
            if (uri == null) return null;
            if (!uri.IsAbsoluteUri) throw new ArgumentException("uri is relative");
            return new UriImageSource { Uri = uri };
        }
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
        public static ImageSource FromStream(Func<CancellationToken, Task<Stream>> stream) => new StreamImageSource { Stream = stream };
        public static ImageSource FromResource(string resource, Assembly sourceAssembly = null)
        {
            sourceAssembly = sourceAssembly ?? Assembly.GetCallingAssembly();
            return new StreamImageSource { Stream = _ => Task.FromResult(sourceAssembly.GetManifestResourceStream(resource)), ResourceName = resource };
        }
        public static ImageSource FromResource(string resource, Type resolvingType) => FromResource(resource, resolvingType.Assembly);
        public static implicit operator ImageSource(string source)
            => Uri.TryCreate(source, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https") ? FromUri(uri) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => FromUri(uri);
    }

    [TypeConverter(typeof(FileImageSourceConverter))]
    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => File;
    }

    /// <summary>
    /// The stub holds only the Uri, with no download or caching settings, whereas the Xamarin.Forms
    /// UriImageSource fetches the image itself and caches it by default.
    /// </summary>
    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public override bool IsEmpty => Uri == null;
        public override string ToString() => Uri?.ToString();
    }

    public class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
        internal string ResourceName { get; set; }
        public override bool IsEmpty => Stream == null;
        public override string ToString() => ResourceName ?? "stream";
    }

    public class FontImageSource : ImageSource
    {
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(FontImageSource), null);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(FontImageSource), null);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(FontImageSource), Color.Default);
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(FontImageSource), 30d);
        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(Glyph);
        public override string ToString() => "glyph " + Glyph;
    }

    // ---- type converters (XAML strings) ----
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Interface)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type) { ConverterTypeName = type.AssemblyQualifiedName; ConverterType = type; }
        public string ConverterTypeName { get; }
        internal Type ConverterType { get; }
    }

    public abstract class TypeConverter
    {
        public abstract object ConvertFromInvariantString(string value);

        internal static double ParseDouble(string s) => double.Parse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);
        internal static double[] ParseList(string value) => value.Split(',').Select(ParseDouble).ToArray();
    }

    public class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null) throw new InvalidOperationException("Cannot convert null into Xamarin.Forms.Color");
            value = value.Trim();
            if (value.StartsWith("#")) return Color.FromHex(value);
            var name = value.StartsWith("Color.", StringComparison.OrdinalIgnoreCase) ? value.Substring(6) : value;
            if (Color.TryFromName(name, out var c)) return c;
            if (value.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                int open = value.IndexOf('('), close = value.IndexOf(')');
                var parts = value.Substring(open + 1, close - open - 1).Split(',').Select(p => p.Trim()).ToArray();
                double P(string p) => p.EndsWith("%") ? ParseDouble(p.TrimEnd('%')) / 100 : ParseDouble(p) / 255;
                double a = parts.Length > 3 ? ParseDouble(parts[3]) : 1;
                return new Color(P(parts[0]), P(parts[1]), P(parts[2]), a);
            }
            // Only hex, named and rgb/rgba forms are parsed in this stub, so an "hsl(...)" or
            // "hsla(...)" string ends here with an exception, whereas the Xamarin.Forms converter
            // also accepts those.
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Xamarin.Forms.Color");
        }
    }

    public class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value != null)
            {
                var p = ParseList(value);
                switch (p.Length)
                {
                    case 1: return new Thickness(p[0]);
                    case 2: return new Thickness(p[0], p[1]);
                    case 4: return new Thickness(p[0], p[1], p[2], p[3]);
                }
            }
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Xamarin.Forms.Thickness");
        }
    }

    public class CornerRadiusTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value != null)
            {
                var p = ParseList(value);
                if (p.Length == 1) return new CornerRadius(p[0]);
                if (p.Length == 4) return new CornerRadius(p[0], p[1], p[2], p[3]);
            }
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Xamarin.Forms.CornerRadius");
        }
    }

    public class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value?.Trim() ?? "";
            if (v.StartsWith("LayoutOptions.")) v = v.Substring(14);
            var f = typeof(LayoutOptions).GetField(v, BindingFlags.Public | BindingFlags.Static);
            if (f != null) return f.GetValue(null);
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Xamarin.Forms.LayoutOptions");
        }
    }

    public class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value?.Trim() ?? "";
            if (v.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (v == "*") return new GridLength(1, GridUnitType.Star);
            if (v.EndsWith("*")) return new GridLength(ParseDouble(v.TrimEnd('*')), GridUnitType.Star);
            return new GridLength(ParseDouble(v));
        }
    }

    public class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value?.Trim() ?? "";
            if (double.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out var d)) return d;
            if (v.StartsWith("NamedSize.")) v = v.Substring(10);
            // Named sizes are always resolved as for a Label in this stub; Xamarin.Forms uses the
            // type of the element the XAML attribute is set on when the parser supplies it, and
            // falls back to Label only otherwise.
            if (Enum.TryParse<NamedSize>(v, true, out var ns)) return Device.GetNamedSize(ns, typeof(Label));
            throw new InvalidOperationException($"Cannot convert \"{value}\" into a font size");
        }
    }

    public class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value?.Trim() ?? "";
            if (v.StartsWith("Keyboard.")) v = v.Substring(9);
            var p = typeof(Keyboard).GetProperty(v, BindingFlags.Public | BindingFlags.Static);
            if (p != null) return p.GetValue(null);
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Xamarin.Forms.Keyboard");
        }
    }

    public sealed class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value == null ? null : (ImageSource)value;
    }

    public sealed class FileImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value == null ? null : (FileImageSource)ImageSource.FromFile(value);
    }
}
