/*
 * Builds a Xamarin.Forms tile from a tile model by filling in its command URL, caption, image,
 * label colour, background colour and width. Short image data is kept as an image code, and longer
 * data is decoded from base64 straight into the tile's image. The caption, command, image code and
 * background colour are two-way bindable properties, so XAML can bind to them.
 */
using JALRATO.Helper.Extension;
using JALRATO.UI.Themes;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALRATO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tile : Frame
    {
        /// <summary>
        /// Used when the tile is created from XAML, so every bindable property keeps its default
        /// value.
        /// </summary>
        public Tile()
        {
            InitializeComponent();
        }
        public Tile(ViewModel.TileModel.Tile pTile)
        {
            InitializeComponent();
            // An empty or null command leaves CommandUrl at its registered default of an empty
            // string.
            if (!string.IsNullOrEmpty(pTile.Command))
            {
                this.CommandUrl = pTile.Command;
            }
            this.Caption = pTile.Text;
            if (!string.IsNullOrEmpty(pTile.ImageData))
            {
                // Length alone picks the path: a 10-character value is stored as ImageCode, while
                // a 500-character value is decoded as base64.
                if (pTile.ImageData.Length < 35)
                {
                    this.ImageCode = pTile.ImageData;
                }
                else
                {
                    // Input that is not valid base64 makes FromBase64String throw a
                    // FormatException, which ends construction.
                    Byte[] Base64Stream = Convert.FromBase64String(pTile.ImageData);
                    // Each time the source is read, the lambda opens a fresh MemoryStream over the
                    // same decoded bytes.
                    this.TileImage.Source = ImageSource.FromStream(() => new MemoryStream(Base64Stream));
                }
            }
            if (!string.IsNullOrEmpty(pTile.ForeColor))
            {
                // The invariant-culture converter parses the colour string, and a string it cannot
                // parse throws.
                this.TileLabel.TextColor = (Color)(new ColorTypeConverter().ConvertFromInvariantString(pTile.ForeColor));
            }
            if (!string.IsNullOrEmpty(pTile.BackColor))
            {
                // The background colour is looked up through the theme instead of being parsed
                // like the label colour.
                this.TileBackgroundColor = Theme.GetColor(pTile.BackColor);
            }
            // The match is exact and case-sensitive, so any other value, including null, gives the
            // 100-unit width.
            if (pTile.ItemSize == "Large")
            {
                this.WidthRequest = 200;
            }
            else
            {
                this.WidthRequest = 100;
            }
        }
        public static readonly BindableProperty CommandUrlProperty = BindableProperty.Create("CommandUrl"
                                                                                    , typeof(string)
                                                                                    , typeof(Tile)
                                                                                    , string.Empty
                                                                                    , BindingMode.TwoWay);
        public string CommandUrl
        {
            get { return (string)GetValue(CommandUrlProperty); }
            set { SetValue(CommandUrlProperty, value.Nz("")); }
        }
        /// <summary>
        /// The label shows the default "Caption" until a value is set.
        /// </summary>
        public static readonly BindableProperty CaptionProperty = BindableProperty.Create("Caption"
                                                                                    , typeof(string)
                                                                                    , typeof(Tile)
                                                                                    , "Caption"
                                                                                    , BindingMode.TwoWay);
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value.Nz("")); }
        }
        /// <summary>
        /// Without short image data, the tile keeps the default image code "References".
        /// </summary>
        public static readonly BindableProperty ImageCodeProperty = BindableProperty.Create("ImageCode"
                                                                            , typeof(string)
                                                                            , typeof(Tile)
                                                                            , "References"
                                                                            , BindingMode.TwoWay);
        public string ImageCode
        {
            get { return (string)GetValue(ImageCodeProperty); }
            set { SetValue(ImageCodeProperty, value.Nz("")); }
        }

        public static readonly BindableProperty TileBackgroundColorProperty = BindableProperty.Create("TileBackgroundColor"
                                                                                    , typeof(Color)
                                                                                    , typeof(Tile)
                                                                                    , null
                                                                                    , BindingMode.TwoWay);
        public Color TileBackgroundColor
        {
            get { return (Color)GetValue(TileBackgroundColorProperty); }
            set { SetValue(TileBackgroundColorProperty, value); }
        }

    }
}
