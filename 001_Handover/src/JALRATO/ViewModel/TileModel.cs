/*
 * Builds a tile layout from XML text. TileGroup elements become named groups with captions. Each
 * TileItem element then becomes a Tile placed in the group named by its Group child. Groups are
 * looked up by trimmed name and created on demand, so an item may name a group that was never
 * declared. Any parse failure is logged and yields an empty model whose TileGroups is null, which
 * discards any groups already read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using JALRATO.Helper.Extension;
using JALRATO.Services;
using JALRATO.UI;

namespace JALRATO.ViewModel
{
    [Serializable]
    public class TileModel
    {
        public static TileModel GetTileModel(string pXMLText)
        {
            TileModel theModel = new TileModel();
            try
            {
                XElement theXE = XElement.Parse(pXMLText);
                foreach (var item in theXE.Descendants("TileGroup"))
                {
                    // A group's caption is the element's whole text value, including the text of
                    // any nested elements.
                    var theGroup = theModel.AddGroup(item.GetStringAttribute("name"));
                    theGroup.Caption = item.Value;
                }
                foreach (var item in theXE.Descendants("TileItem"))
                {
                    // A TileItem without a Group child throws here, which ends the whole parse
                    // through the catch below.
                    string theGroupName = item.Element("Group").Value;
                    var theGroup = theModel.GetGroup(theGroupName);
                    var theTile = new Tile(item);
                    theGroup.AddTile(theTile);
                }
                return theModel;
            }
            catch (Exception e)
            {
                TextLogger.Log(e);
            }
            return new TileModel();
        }

        public List<TileGroup> TileGroups { get; set; }

        /// <summary>
        /// Adds without checking for an existing name. Duplicate TileGroup names give two groups,
        /// and GetGroup then returns the first of them.
        /// </summary>
        private TileGroup AddGroup(string pGroupName)
        {
            pGroupName = pGroupName.Trim();
            if (TileGroups == null) TileGroups = new List<TileGroup>();
            var theGroup = new TileGroup() { GroupName = pGroupName };
            TileGroups.Add(theGroup);
            return theGroup;
        }

        /// <summary>
        /// Trims before comparing, so " Sales " matches a group added as "Sales". The comparison is
        /// otherwise exact and case-sensitive.
        /// </summary>
        private TileGroup GetGroup(string pGroupName)
        {
            pGroupName = pGroupName.Trim();
            if (TileGroups == null) TileGroups = new List<TileGroup>();
            foreach (var item in TileGroups)
            {
                if (item.GroupName == pGroupName)
                {
                    return item;
                }
            }
            return AddGroup(pGroupName);
        }

        [Serializable]
        public class TileGroup
        {
            public string GroupName { get; set; } = "";
            public string Caption { get; set; }
            public List<Tile> Tiles { get; set; }

            /// <summary>
            /// Builds a tile whose name is a fresh GUID and whose text is the caption.
            /// </summary>
            public Tile AddTile(string Caption)
            {
                if (Tiles == null) Tiles = new List<Tile>();
                var theTile = new Tile() { Name = Guid.NewGuid().ToString(), Text = Caption };
                Tiles.Add(theTile);
                return theTile;
            }

            public void AddTile(Tile pTile)
            {
                if (Tiles == null) Tiles = new List<Tile>();
                Tiles.Add(pTile);
            }
        }

        [Serializable]
        public class Tile
        {
            public Tile()
            {

            }

            /// <summary>
            /// Reads the tile's fields from a TileItem element. A null element gives an empty tile.
            /// If any read throws, for example when the tile child is missing, the error is logged
            /// and the fields set so far are kept.
            /// </summary>
            public Tile(XElement pTileLayout)
            {
                if (pTileLayout == null) return;
                try
                {
                    Name = pTileLayout.GetString("Name");
                    ItemSize = pTileLayout.GetString("ItemSize");
                    DataAccessGroup = pTileLayout.Element("tile").GetStringAttribute("DataAccessGroup");
                    ActiveTime = pTileLayout.Element("tile").GetStringAttribute("ActiveTime");
                    BadgeQuery = pTileLayout.Element("tile").GetStringAttribute("BadgeQuery");
                    Command = pTileLayout.Element("tile").GetString("Command");

                    // AppearanceNormal holds XML stored as text, so its value is parsed again as a
                    // separate element. Blank text means no appearance, and BackColor stays null.
                    var theAppearanceNormal= string.IsNullOrWhiteSpace(pTileLayout.GetString("AppearanceNormal")) ? null : XElement.Parse(pTileLayout.GetString("AppearanceNormal"));
                    if (theAppearanceNormal != null)
                    {
                        BackColor = theAppearanceNormal.GetString("BackColor");
                    }
                    // Only the first TileItemElement is read. Its text and image are taken, and
                    // ForeColor is read only when that element has a non-blank nested appearance;
                    // either way the loop then stops.
                    foreach (var item in pTileLayout.Descendants("TileItemElement"))
                    {
                        Text = item.GetString("Text");
                        ImageData = item.GetString("Image");
                        var ae = string.IsNullOrWhiteSpace(item.Element("AppearanceNormal")?.Value) ? null : XElement.Parse(item.Element("AppearanceNormal").Value);
                        if (ae == null) break;
                        ForeColor = ae.GetString("ForeColor");
                        break;
                    }

                }
                catch (Exception e)
                {
                    TextLogger.Log(e);
                }
            }
            public string Name { get; set; }

            public string BackColor { get; set; }
            public string ForeColor { get; set; }
            public string ImageData { get; set; }
            public string ItemSize { get; set; }
            public string Text { get; set; }
            public string Command { get; set; }
            public string DataAccessGroup { get; set; }
            public string ActiveTime { get; set; }
            public string BadgeQuery { get; set; }
            public bool IsVisible { get; }
            public bool IsDisable { get; }
        }
    }
}
