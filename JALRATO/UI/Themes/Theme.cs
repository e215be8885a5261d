using Xamarin.Forms;

namespace JALRATO.UI.Themes
{
    /// <summary>A colour theme of the app: a resource dictionary with the keys the pages ask for.</summary>
    public interface IUITheme
    {
    }

    /// <summary>The theme in use; setting one tells the app ("SetTheme"), which merges it into its resources.</summary>
    public static class Theme
    {
        private static IUITheme _current = new LightTheme();

        public static void SetTheme(IUITheme pTheme)
        {
            _current = pTheme;
            MessagingCenter.Send(pTheme, "SetTheme");
        }

        /// <summary>A colour of the theme in use by key; a key the theme lacks is read as a colour (hex or name).</summary>
        public static Color GetColor(string pKey)
        {
            if (_current is ResourceDictionary theme && pKey != null && theme.TryGetValue(pKey, out var value) && value is Color color) return color;
            return (Color)new ColorTypeConverter().ConvertFromInvariantString(pKey ?? "Default");
        }
    }

    /// <summary>The theme of the online app.</summary>
    public class LightTheme : ResourceDictionary, IUITheme
    {
        public LightTheme()
        {
            Add("BarBackGroundColor", Color.FromHex("#1C384B"));
            Add("BarTextColor", Color.White);
            Add("SButton", Color.FromHex("#3DA4AB"));
            Add("ButtonBorderColor", Color.FromHex("#00AFBC"));
            Add("White", Color.White);
            Add("EditorBackColor", Color.White);
            Add("EditorTextColor", Color.FromHex("#1C384B"));
            Add("EditorDisableTextColor", Color.FromHex("#969FAA"));
            Add("Logo2Url", "Logo2");
        }
    }

    /// <summary>The theme of the offline app (working on the local copy).</summary>
    public class OfflineTheme : ResourceDictionary, IUITheme
    {
        public OfflineTheme()
        {
            Add("BarBackGroundColor", Color.FromHex("#6B4F1D"));
            Add("BarTextColor", Color.White);
            Add("SButton", Color.FromHex("#C98B2B"));
            Add("ButtonBorderColor", Color.FromHex("#E0A040"));
            Add("White", Color.White);
            Add("EditorBackColor", Color.FromHex("#FFF8E7"));
            Add("EditorTextColor", Color.FromHex("#3B2A0E"));
            Add("EditorDisableTextColor", Color.FromHex("#A89A80"));
            Add("Logo2Url", "Logo2");
        }
    }
}
