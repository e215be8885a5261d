/*
 * Maps command and icon names to glyph codes of an icon font and builds the FontImageSource
 * objects that draw them. Public string constants hold the codes. HasFontImage first checks a
 * switch of command names, then checks the constant names themselves through a lazily built
 * reflection map. GetFontImage accepts an optional Glyph|Color form and tries the name through
 * HasFontImage. If that fails it falls back to a letter-box constant named Alpha…Box, and it
 * returns null when both lookups miss.
 */
using JALRATO.Helper.Extension;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JALRATO.Helper.Transform;
using Xamarin.Forms;

namespace JALRATO.Helper.Images
{
    public class FontIcons
    {
    //Here we can find the codes of the symbols
    public const string OkCircled = "\uE800";
    public const string AlphaABox = "\uE801";
    public const string Ok = "\uE802";
    public const string Cancel = "\uE803";
    public const string CancelCircled = "\uE804";
    public const string Plus = "\uE805";
    public const string Minus = "\uE806";
    public const string MinusCircled = "\uE807";
    public const string PlusCircled = "\uE808";
    public const string HelpCircled = "\uE809";
    public const string InfoCircled = "\uE80A";
    public const string AlphaBBox = "\uE80B";
    public const string Tags = "\uE80C";
    public const string Heart = "\uE80D";
    public const string AlphaCBox = "\uE80E";
    public const string User = "\uE80F";
    public const string ThLarge = "\uE810";
    public const string Camera = "\uE811";
    public const string AlphaDBox = "\uE812";
    public const string Lock = "\uE813";
    public const string LockOpen = "\uE814";
    public const string Pin = "\uE815";
    public const string Flight = "\uE816";
    public const string Briefcase = "\uE817";
    public const string Attach1 = "\uE818";
    public const string Pencil = "\uE819";
    public const string CloudUploadOutline = "\uE81A";
    public const string Left = "\uE81B";
    public const string Right = "\uE81C";
    public const string AttentionCircled = "\uE81D";
    public const string CreditCard = "\uE81E";
    public const string Hammer = "\uE81F";
    public const string AlphaEBox = "\uE820";
    public const string Users = "\uE821";
    public const string Mail1 = "\uE822";
    public const string Share = "\uE823";
    public const string Camera1 = "\uE824";
    public const string FolderOpen = "\uE825";
    public const string Folder = "\uE826";
    public const string Doc = "\uE827";
    public const string Basket = "\uE828";
    public const string Calendar = "\uE829";
    public const string RightOpen = "\uE82A";
    public const string LeftOpen = "\uE82B";
    public const string DownOpen = "\uE82C";
    public const string UpOpen = "\uE82D";
    public const string RightBig = "\uE82E";
    public const string LeftBig = "\uE82F";
    public const string DownBig = "\uE830";
    public const string UpBig = "\uE831";
    public const string LeftDir = "\uE832";
    public const string RightDir = "\uE833";
    public const string DownDir = "\uE834";
    public const string UpDir = "\uE835";
    public const string ArrowsCw = "\uE836";
    public const string Cw = "\uE837";
    public const string Ccw = "\uE838";
    public const string Home = "\uE839";
    public const string AlphaFBox = "\uE83A";
    public const string HeartEmpty = "\uE83B";
    public const string Star = "\uE83C";
    public const string StarEmpty = "\uE83D";
    public const string AlphaGBox = "\uE83E";
    public const string AlphaHBox = "\uE83F";
    public const string AlphaIBox = "\uE840";
    public const string AlphaJBox = "\uE841";
    public const string AlphaKBox = "\uE842";
    public const string AlphaLBox = "\uE843";
    public const string AlphaMBox = "\uE844";
    public const string AlphaNBox = "\uE845";
    public const string Ok2 = "\uE846";
    public const string Cancel2 = "\uE847";
    public const string OkCircle = "\uE848";
    public const string CancelCircle = "\uE849";
    public const string ReplyAll = "\uE84A";
    public const string Reply = "\uE84B";
    public const string AlphaOBox = "\uE84C";
    public const string AlphaPBox = "\uE84D";
    public const string AlphaQBox = "\uE84E";
    public const string AlphaRBox = "\uE84F";
    public const string AlphaSBox = "\uE850";
    public const string AlphaTBox = "\uE851";
    public const string AlphaUBox = "\uE852";
    public const string AlphaVBox = "\uE853";
    public const string AlphaWBox = "\uE854";
    public const string AlphaXBox = "\uE855";
    public const string AlphaYBox = "\uE856";
    public const string AlphaZBox = "\uE857";
    public const string AlphaACircle = "\uE858";
    public const string AlphaBCircle = "\uE859";
    public const string AlphaCCircle = "\uE85A";
    public const string AlphaDCircle = "\uE85B";
    public const string AlphaECircle = "\uE85C";
    public const string AlphaFCircle = "\uE85D";
    public const string AlphaGCircle = "\uE85E";
    public const string AlphaHCircle = "\uE85F";
    public const string AlphaICircle = "\uE860";
    public const string AlphaJCircle = "\uE861";
    public const string AlphaKCircle = "\uE862";
    public const string AlphaLCircle = "\uE863";
    public const string AlphaMCircle = "\uE864";
    public const string AlphaNCircle = "\uE865";
    public const string AlphaOCircle = "\uE866";
    public const string AlphaPCircle = "\uE867";
    public const string AlphaQCircle = "\uE868";
    public const string AlphaSCircle = "\uE869";
    public const string AlphaTCircle = "\uE86A";
    public const string AlphaUCircle = "\uE86B";
    public const string AlphaVCircle = "\uE86C";
    public const string AlphaWCircle = "\uE86D";
    public const string AlphaXCircle = "\uE86E";
    public const string AlphaYCircle = "\uE86F";
    public const string Floppy = "\uE870";
    public const string TrashEmpty = "\uE871";
    public const string Phone1 = "\uE872";
    public const string CloudDownloadOutline = "\uE873";
    public const string DownloadOutline = "\uE874";
    public const string UploadOutline = "\uE875";
    public const string Export = "\uE876";
    public const string TransferLeft = "\uE877";
    public const string Cog = "\uE878";
    public const string Wrench = "\uE879";
    public const string Create = "\uE87A";
    public const string Delete = "\uE87B";
    public const string Release = "\uE87C";
    public const string Amend = "\uE87D";
    public const string View = "\uE87E";
    public const string Reject = "\uE87F";
    public const string Search = "\uE880";
    public const string Copy = "\uE881";
    public const string BarcodeScan = "\uF072";
    public const string Tasks = "\uF0AE";
    public const string Filter = "\uF0B0";
    public const string Docs = "\uF0C5";
    public const string Money = "\uF0D6";
    public const string MailAlt = "\uF0E0";
    public const string Sitemap = "\uF0E8";
    public const string Paste = "\uF0EA";
    public const string DocText = "\uF0F6";
    public const string Building = "\uF0F7";
    public const string Hospital = "\uF0F8";
    public const string FolderEmpty = "\uF114";
    public const string FolderOpenEmpty = "\uF115";
    public const string Direction = "\uF124";
    public const string Help = "\uF128";
    public const string CalendarEmpty = "\uF133";
    public const string Rocket = "\uF135";
    public const string DocInv = "\uF15B";
    public const string DocTextInv = "\uF15C";
    public const string SortNameUp = "\uF15D";
    public const string SortNameDown = "\uF15E";
    public const string SortNumberUp = "\uF162";
    public const string SortNumberDown = "\uF163";
    public const string Male = "\uF183";
    public const string Box = "\uF187";
    public const string Bank = "\uF19C";
    public const string GraduationCap = "\uF19D";
    public const string Cubes = "\uF1B3";
    public const string Recycle = "\uF1B8";
    public const string Cab = "\uF1B9";
    public const string Tree = "\uF1BB";
    public const string Database = "\uF1C0";
    public const string FilePdf = "\uF1C1";
    public const string FileWord = "\uF1C2";
    public const string FileExcel = "\uF1C3";
    public const string FilePowerpoint = "\uF1C4";
    public const string FileImage = "\uF1C5";
    public const string FileArchive = "\uF1C6";
    public const string Wechat = "\uF1D7";
    public const string PaperPlane = "\uF1D8";
    public const string Download = "\uF1DA";
    public const string Binoculars = "\uF1E5";
    public const string Plug = "\uF1E6";
    public const string Trash = "\uF1F8";
    public const string Server = "\uF233";
    public const string UserPlus = "\uF234";
    public const string Train = "\uF238";
    public const string CalendarPlusO = "\uF271";
    public const string CalendarMinusO = "\uF272";
    public const string CalendarTimesO = "\uF273";
    public const string CalendarCheckO = "\uF274";
    public const string AddressBookO = "\uF2BA";
    public const string QrcodeScan = "\uF433";
    public const string TransferRight = "\uF530";
    public const string Upload = "\uF552";
    public const string AirplaneLanding = "\uF5D4";
    public const string AirplaneTakeoff = "\uF5D5";




    /// <summary>
    /// Stays null until a HasFontImage call first reaches the switch's default branch; from then on
    /// it holds every public constant's name and code.
    /// </summary>
    private static Dictionary<string, string> _list;
    /// <summary>
    /// Local in memory cache of the icon codes defined as public constants, keyed by constant name.
    /// </summary>
    private static Dictionary<string, string> GetSystemCategorieCodes()
    {
        if (_list == null)
        {
            // GetFields() with no flags returns the public fields, and IsLiteral keeps only the
            // const ones.
            var fields = typeof(FontIcons).GetFields().Where(finfo => finfo.IsLiteral && finfo.IsPublic);
            // Uses the default ordinal comparer, so constant-name lookups are case-sensitive: Home
            // matches, home does not.
            _list = new Dictionary<string, string>();
            // Const fields are read without an instance, so this object has no effect on the
            // values GetValue returns.
            var v = new FontIcons();
            foreach (var fi in fields)
            {
                // Field names in one class are unique, so Add does not meet a repeated key; equal
                // codes under different names are kept as separate entries.
                _list.Add(fi.Name, fi.GetValue(v).ToString());
            }
        }

        return _list;
    }

    /// <summary>
    /// Returns true with the glyph code for a known name. Switch cases are checked before constant
    /// names, so a name found in both uses the case's code. Delete therefore returns the Trash
    /// constant's value rather than the Delete constant's, and Search returns the Binoculars value
    /// rather than Search's.
    /// </summary>
    public static bool HasFontImage(string pGlyph, out string pFontCode)
    {
        var fontCode = string.Empty;

        // Every code assigned below equals the value of one of the public constants above.
        // Matching is exact and case-sensitive, so OK and ok are different keys.
        switch (pGlyph)
        {
            case "Root":
                // The trailing comments in this switch name the constant that holds the same code.
                fontCode = "\uE839"; //Home
                break;
            case "eBanking":
                fontCode = "\uF19C";
                break;
            case "TaskHistory":
                fontCode = "\uF1D7"; //Wechat
                break;
            case "PersonInCharge":
            // Several names can share one case and therefore one code.
            case "Employees":
            case "People":
                fontCode = "\uE821";
                break;
            case "SetAsDefault":
                fontCode = "\uE81F"; //Hammer
                break;
            // cmnResetLayout, Layout and Command all get the ThLarge code.
            case "cmnResetLayout":
            case "Layout":
                fontCode = "\uE810";
                break;
            case "PostReversal":
                fontCode = "\uE838"; //Ccw
                break;
            case "GoogleMaps":
                fontCode = "\uF124"; //Direction
                break;
            case "Report":
                fontCode = "\uF1C3"; //File Excel
                break;
            case "Refresh":
                fontCode = "\uE836"; //arrows-cw
                break;
            case "Create":
                fontCode = "\uE87A";
                break;
            case "Delete":
                fontCode = "\uF1F8";
                break;
            case "Amend":
                fontCode = "\uE87D";
                break;
            case "Attach":
                fontCode = "\uE818";
                break;
            case "Run":
                fontCode = "\uF135";
                break;
            case "Copy":
                fontCode = "\uE881";
                break;
            case "Document":
                fontCode = "\uF15B";
                break;
            case "Submit":
                fontCode = "\uF1D8";
                break;
            case "Find":
            case "Search":
                fontCode = "\uF1E5";
                break;
            case "GeneratePayment":
                fontCode = "\uF0D6";
                break;
            case "FilterSelection":
                fontCode = "\uF0B0";
                break;
            case "View":
                fontCode = "\uE87E";
                break;
            case "Select":
                fontCode = "\uE815";
                break;
            case "Next":
                fontCode = "\uE833";
                break;
            case "Previous":
                fontCode = "\uE832";
                break;
            case "Send":
                fontCode = "\uE822";
                break;
            case "SaveForm":
                fontCode = "\uE870";
                break;
            case "OK":
            case "Approve":
                fontCode = "\uE802";
                break;
            case "Cancel":
                fontCode = "\uE803";
                break;
            case "Clear":
                fontCode = "\uF1B8";
                break;
            case "Command":
                fontCode = "\uE810";  //Layout
                break;
            case "Template":
                fontCode = "\uE851";
                break;
            case "Test":
                fontCode = "\uE816";
                break;
            case "Tags":
                fontCode = "\uE80C";
                break;
            case "Lock":
                fontCode = "\uE813";
                break;
            case "UnLock":
                fontCode = "\uE814";
                break;
            case "Help":
                fontCode = "\uF128";
                break;
            case "ToPdf":
                fontCode = "\uF1C1";
                break;
            case "Upload":
                fontCode = "\uF552";
                break;
            case "Download":
                fontCode = "\uF1DA";
                break;
            case "Scan":
                fontCode = "\uF433";
                break;
            case "Word":
                fontCode = "\uF1C2";
                break;
            case "Excel":
                fontCode = "\uF1C3";
                break;
            case "cmnDrillDown":
                fontCode = "\uF0E8";
                break;
            default:
                // Names not in the switch are looked up among the constant names. On a miss,
                // TryGetValue sets pFontCode to null, and the assignment below then replaces it
                // with an empty string.
                if (GetSystemCategorieCodes().TryGetValue(pGlyph, out pFontCode))
                    return true;
                else
                    break;

        }

        pFontCode = fontCode;
        // Every switch case sets a non-empty code, so a switch hit always returns true; only the
        // default branch's miss returns false.
        return !string.IsNullOrEmpty(fontCode);
    }

    /// <summary>
    /// Returns null when neither the name nor its letter-box fallback resolves. pGlyph must not be
    /// null, because Contains is called on it first.
    /// </summary>
    public static FontImageSource GetFontImage(string pGlyph, string pForeColor = "")
    {

        // A bar in the name overrides pForeColor: Home|Red becomes glyph Home and colour Red.
        if (pGlyph.Contains("|"))
        {
            //The value may come as a Glyph|ForeColor
            var t = pGlyph;
            // The glyph runs from the start up to the first bar and the colour from the last bar
            // to the end, so for A|B|C the colour is C.
            pGlyph = t.GetTextByRegExp(@"^[^|]+");
            pForeColor = t.GetTextByRegExp(@"[^|]+$");
        }

        //Test it as a symbol/icon defined as font
        if (HasFontImage(pGlyph, out var iconCode))
        {
            // FontFamily names the icon font, and the glyph code is drawn from that font.
            var fi = new FontImageSource
            {
                Glyph = iconCode,
                FontFamily = "spcicons"
            };

            // With no colour given, Color is left at the FontImageSource default.
            if (!string.IsNullOrEmpty(pForeColor))
            {
                var color = pForeColor.String2Color();
                fi.Color = color;
            }
            return fi;
        }

        //Search the Icons for a similar name + "Box"
        var searchCode = pGlyph.FitRight(1, ' ').Trim().ToUpper();
        // This call still passes through the switch, but no case there starts with Alpha, so it
        // always ends in the constant-name lookup.
        if (HasFontImage("Alpha" + searchCode + "Box", out iconCode))
        {
            // Unlike the direct match, the letter-box icon gets an explicit size from
            // Device.GetNamedSize for Title text on a Label.
            var fi = new FontImageSource
            {
                Glyph = iconCode,
                FontFamily = "spcicons",
                Size = Device.GetNamedSize(NamedSize.Title, typeof(Label))
            };
            if (!string.IsNullOrEmpty(pForeColor))
            {
                var color2 = pForeColor.String2Color();
                fi.Color = color2;
            }
            return fi;
        }

        //Not Found
        return null;

    }

    }
}
