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
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        /// <summary>"No colour given" (the platform default).</summary>
        public static Color Default => default;
        public bool IsDefault => !_isSet;
        public static Color Accent { get; set; } = FromUint(0xFF3498DBu);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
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

        public Color WithAlpha(double alpha) => new Color(R, G, B, alpha);
        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);

        public string ToHex()
        {
            int C(double v) => (int)Math.Round(v * 255);
            return $"#{C(A):X2}{C(R):X2}{C(G):X2}{C(B):X2}";
        }

        public bool Equals(Color other) => _isSet == other._isSet && R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(_isSet, R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => IsDefault ? "[Color: Default]" : $"[Color: A={A}, R={R}, G={G}, B={B}]";

        internal static bool TryFromName(string name, out Color color)
        {
            var f = typeof(Color).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null && f.FieldType == typeof(Color)) { color = (Color)f.GetValue(null); return true; }
            if (string.Equals(name, "Default", StringComparison.OrdinalIgnoreCase)) { color = Default; return true; }
            if (string.Equals(name, "Accent", StringComparison.OrdinalIgnoreCase)) { color = Accent; return true; }
            color = Default;
            return false;
        }

        // Named colours (the CSS set, as in Xamarin.Forms).
        public static readonly Color AliceBlue = FromUint(0xFFF0F8FFu);
        public static readonly Color AntiqueWhite = FromUint(0xFFFAEBD7u);
        public static readonly Color Aqua = FromUint(0xFF00FFFFu);
        public static readonly Color Aquamarine = FromUint(0xFF7FFFD4u);
        public static readonly Color Azure = FromUint(0xFFF0FFFFu);
        public static readonly Color Beige = FromUint(0xFFF5F5DCu);
        public static readonly Color Bisque = FromUint(0xFFFFE4C4u);
        public static readonly Color Black = FromUint(0xFF000000u);
        public static readonly Color BlanchedAlmond = FromUint(0xFFFFEBCDu);
        public static readonly Color Blue = FromUint(0xFF0000FFu);
        public static readonly Color BlueViolet = FromUint(0xFF8A2BE2u);
        public static readonly Color Brown = FromUint(0xFFA52A2Au);
        public static readonly Color BurlyWood = FromUint(0xFFDEB887u);
        public static readonly Color CadetBlue = FromUint(0xFF5F9EA0u);
        public static readonly Color Chartreuse = FromUint(0xFF7FFF00u);
        public static readonly Color Chocolate = FromUint(0xFFD2691Eu);
        public static readonly Color Coral = FromUint(0xFFFF7F50u);
        public static readonly Color CornflowerBlue = FromUint(0xFF6495EDu);
        public static readonly Color Cornsilk = FromUint(0xFFFFF8DCu);
        public static readonly Color Crimson = FromUint(0xFFDC143Cu);
        public static readonly Color Cyan = FromUint(0xFF00FFFFu);
        public static readonly Color DarkBlue = FromUint(0xFF00008Bu);
        public static readonly Color DarkCyan = FromUint(0xFF008B8Bu);
        public static readonly Color DarkGoldenrod = FromUint(0xFFB8860Bu);
        public static readonly Color DarkGray = FromUint(0xFFA9A9A9u);
        public static readonly Color DarkGreen = FromUint(0xFF006400u);
        public static readonly Color DarkKhaki = FromUint(0xFFBDB76Bu);
        public static readonly Color DarkMagenta = FromUint(0xFF8B008Bu);
        public static readonly Color DarkOliveGreen = FromUint(0xFF556B2Fu);
        public static readonly Color DarkOrange = FromUint(0xFFFF8C00u);
        public static readonly Color DarkOrchid = FromUint(0xFF9932CCu);
        public static readonly Color DarkRed = FromUint(0xFF8B0000u);
        public static readonly Color DarkSalmon = FromUint(0xFFE9967Au);
        public static readonly Color DarkSeaGreen = FromUint(0xFF8FBC8Fu);
        public static readonly Color DarkSlateBlue = FromUint(0xFF483D8Bu);
        public static readonly Color DarkSlateGray = FromUint(0xFF2F4F4Fu);
        public static readonly Color DarkTurquoise = FromUint(0xFF00CED1u);
        public static readonly Color DarkViolet = FromUint(0xFF9400D3u);
        public static readonly Color DeepPink = FromUint(0xFFFF1493u);
        public static readonly Color DeepSkyBlue = FromUint(0xFF00BFFFu);
        public static readonly Color DimGray = FromUint(0xFF696969u);
        public static readonly Color DodgerBlue = FromUint(0xFF1E90FFu);
        public static readonly Color Firebrick = FromUint(0xFFB22222u);
        public static readonly Color FloralWhite = FromUint(0xFFFFFAF0u);
        public static readonly Color ForestGreen = FromUint(0xFF228B22u);
        public static readonly Color Fuchsia = FromUint(0xFFFF00FFu);
        public static readonly Color Gainsboro = FromUint(0xFFDCDCDCu);
        public static readonly Color GhostWhite = FromUint(0xFFF8F8FFu);
        public static readonly Color Gold = FromUint(0xFFFFD700u);
        public static readonly Color Goldenrod = FromUint(0xFFDAA520u);
        public static readonly Color Gray = FromUint(0xFF808080u);
        public static readonly Color Green = FromUint(0xFF008000u);
        public static readonly Color GreenYellow = FromUint(0xFFADFF2Fu);
        public static readonly Color Honeydew = FromUint(0xFFF0FFF0u);
        public static readonly Color HotPink = FromUint(0xFFFF69B4u);
        public static readonly Color IndianRed = FromUint(0xFFCD5C5Cu);
        public static readonly Color Indigo = FromUint(0xFF4B0082u);
        public static readonly Color Ivory = FromUint(0xFFFFFFF0u);
        public static readonly Color Khaki = FromUint(0xFFF0E68Cu);
        public static readonly Color Lavender = FromUint(0xFFE6E6FAu);
        public static readonly Color LavenderBlush = FromUint(0xFFFFF0F5u);
        public static readonly Color LawnGreen = FromUint(0xFF7CFC00u);
        public static readonly Color LemonChiffon = FromUint(0xFFFFFACDu);
        public static readonly Color LightBlue = FromUint(0xFFADD8E6u);
        public static readonly Color LightCoral = FromUint(0xFFF08080u);
        public static readonly Color LightCyan = FromUint(0xFFE0FFFFu);
        public static readonly Color LightGoldenrodYellow = FromUint(0xFFFAFAD2u);
        public static readonly Color LightGray = FromUint(0xFFD3D3D3u);
        public static readonly Color LightGreen = FromUint(0xFF90EE90u);
        public static readonly Color LightPink = FromUint(0xFFFFB6C1u);
        public static readonly Color LightSalmon = FromUint(0xFFFFA07Au);
        public static readonly Color LightSeaGreen = FromUint(0xFF20B2AAu);
        public static readonly Color LightSkyBlue = FromUint(0xFF87CEFAu);
        public static readonly Color LightSlateGray = FromUint(0xFF778899u);
        public static readonly Color LightSteelBlue = FromUint(0xFFB0C4DEu);
        public static readonly Color LightYellow = FromUint(0xFFFFFFE0u);
        public static readonly Color Lime = FromUint(0xFF00FF00u);
        public static readonly Color LimeGreen = FromUint(0xFF32CD32u);
        public static readonly Color Linen = FromUint(0xFFFAF0E6u);
        public static readonly Color Magenta = FromUint(0xFFFF00FFu);
        public static readonly Color Maroon = FromUint(0xFF800000u);
        public static readonly Color MediumAquamarine = FromUint(0xFF66CDAAu);
        public static readonly Color MediumBlue = FromUint(0xFF0000CDu);
        public static readonly Color MediumOrchid = FromUint(0xFFBA55D3u);
        public static readonly Color MediumPurple = FromUint(0xFF9370DBu);
        public static readonly Color MediumSeaGreen = FromUint(0xFF3CB371u);
        public static readonly Color MediumSlateBlue = FromUint(0xFF7B68EEu);
        public static readonly Color MediumSpringGreen = FromUint(0xFF00FA9Au);
        public static readonly Color MediumTurquoise = FromUint(0xFF48D1CCu);
        public static readonly Color MediumVioletRed = FromUint(0xFFC71585u);
        public static readonly Color MidnightBlue = FromUint(0xFF191970u);
        public static readonly Color MintCream = FromUint(0xFFF5FFFAu);
        public static readonly Color MistyRose = FromUint(0xFFFFE4E1u);
        public static readonly Color Moccasin = FromUint(0xFFFFE4B5u);
        public static readonly Color NavajoWhite = FromUint(0xFFFFDEADu);
        public static readonly Color Navy = FromUint(0xFF000080u);
        public static readonly Color OldLace = FromUint(0xFFFDF5E6u);
        public static readonly Color Olive = FromUint(0xFF808000u);
        public static readonly Color OliveDrab = FromUint(0xFF6B8E23u);
        public static readonly Color Orange = FromUint(0xFFFFA500u);
        public static readonly Color OrangeRed = FromUint(0xFFFF4500u);
        public static readonly Color Orchid = FromUint(0xFFDA70D6u);
        public static readonly Color PaleGoldenrod = FromUint(0xFFEEE8AAu);
        public static readonly Color PaleGreen = FromUint(0xFF98FB98u);
        public static readonly Color PaleTurquoise = FromUint(0xFFAFEEEEu);
        public static readonly Color PaleVioletRed = FromUint(0xFFDB7093u);
        public static readonly Color PapayaWhip = FromUint(0xFFFFEFD5u);
        public static readonly Color PeachPuff = FromUint(0xFFFFDAB9u);
        public static readonly Color Peru = FromUint(0xFFCD853Fu);
        public static readonly Color Pink = FromUint(0xFFFFC0CBu);
        public static readonly Color Plum = FromUint(0xFFDDA0DDu);
        public static readonly Color PowderBlue = FromUint(0xFFB0E0E6u);
        public static readonly Color Purple = FromUint(0xFF800080u);
        public static readonly Color Red = FromUint(0xFFFF0000u);
        public static readonly Color RosyBrown = FromUint(0xFFBC8F8Fu);
        public static readonly Color RoyalBlue = FromUint(0xFF4169E1u);
        public static readonly Color SaddleBrown = FromUint(0xFF8B4513u);
        public static readonly Color Salmon = FromUint(0xFFFA8072u);
        public static readonly Color SandyBrown = FromUint(0xFFF4A460u);
        public static readonly Color SeaGreen = FromUint(0xFF2E8B57u);
        public static readonly Color SeaShell = FromUint(0xFFFFF5EEu);
        public static readonly Color Sienna = FromUint(0xFFA0522Du);
        public static readonly Color Silver = FromUint(0xFFC0C0C0u);
        public static readonly Color SkyBlue = FromUint(0xFF87CEEBu);
        public static readonly Color SlateBlue = FromUint(0xFF6A5ACDu);
        public static readonly Color SlateGray = FromUint(0xFF708090u);
        public static readonly Color Snow = FromUint(0xFFFFFAFAu);
        public static readonly Color SpringGreen = FromUint(0xFF00FF7Fu);
        public static readonly Color SteelBlue = FromUint(0xFF4682B4u);
        public static readonly Color Tan = FromUint(0xFFD2B48Cu);
        public static readonly Color Teal = FromUint(0xFF008080u);
        public static readonly Color Thistle = FromUint(0xFFD8BFD8u);
        public static readonly Color Tomato = FromUint(0xFFFF6347u);
        public static readonly Color Turquoise = FromUint(0xFF40E0D0u);
        public static readonly Color Violet = FromUint(0xFFEE82EEu);
        public static readonly Color Wheat = FromUint(0xFFF5DEB3u);
        public static readonly Color White = FromUint(0xFFFFFFFFu);
        public static readonly Color WhiteSmoke = FromUint(0xFFF5F5F5u);
        public static readonly Color Yellow = FromUint(0xFFFFFF00u);
        public static readonly Color YellowGreen = FromUint(0xFF9ACD32u);
        public static readonly Color RebeccaPurple = FromUint(0xFF663399u);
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
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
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
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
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
    public enum TextTransform { None, Default, Lowercase, Uppercase }
    public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }

    [Flags] public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, Spellcheck = 2, Suggestions = 4, CapitalizeWord = 8, CapitalizeCharacter = 16, CapitalizeNone = 32, All = -1 }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        readonly string _name;
        Keyboard(string name) { _name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public static Keyboard Create(KeyboardFlags flags) => new Keyboard("Custom:" + flags);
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

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public bool CachingEnabled { get; set; } = true;
        public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);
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
        public TypeConverterAttribute(string typeName) { ConverterTypeName = typeName; }
        public string ConverterTypeName { get; }
        internal Type ConverterType { get; }
    }

    public abstract class TypeConverter
    {
        public virtual bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);
        public virtual object ConvertFrom(object o) => ConvertFromInvariantString(o?.ToString());
        public virtual object ConvertFrom(CultureInfo culture, object o) => ConvertFromInvariantString(o?.ToString());
        public abstract object ConvertFromInvariantString(string value);
        public virtual string ConvertToInvariantString(object value) => value?.ToString();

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

    public class UriTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => string.IsNullOrWhiteSpace(value) ? null : new Uri(value, UriKind.RelativeOrAbsolute);
    }
}
