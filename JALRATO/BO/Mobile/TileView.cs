using System;
using System.Threading.Tasks;
using JALRATO.Database;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.Mobile
{
    /// <summary>
    /// A tile dashboard by code: its name and tile layout, an XML text of tile groups (&lt;TileGroup name="G"&gt;Caption&lt;/TileGroup&gt;)
    /// and tiles (&lt;TileItem&gt; with Name, Group, ItemSize, &lt;tile&gt; holding the Command URL, AppearanceNormal, TileItemElement
    /// with Text and Image). Kept as pbs_RFMSC rows of the current entity of kind (PBS_TB) "TLV": KEY_FIELDS the code, LOOKUP
    /// the name, PSM_DATA the layout (compressed or not).
    /// </summary>
    [Serializable]
    public class TileView
    {
        public const string RFMSCKind = "TLV";

        private TileView(string pCode, string pName, string pTileLayout)
        {
            Code = pCode;
            Name = pName;
            TileLayout = pTileLayout;
        }

        public string Code { get; }
        public string Name { get; }
        public string TileLayout { get; }

        /// <summary>The dashboard of the code; an error when there is none.</summary>
        public static Task<TileView> GetTileViewAsync(string pCode)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_RFMSCFetchCommand(Ctx.EntityInfo.CurrentBECode, RFMSCKind, pCode))
            using (var dr = cm.ExecuteReader())
            {
                if (!dr.Read()) ExceptionThower.BusinessRuleStop("Tile view {0} does not exist", pCode);
                return Task.FromResult(new TileView(pCode, dr["LOOKUP"].DNz("").Nz(pCode), dr["PSM_DATA"].DNz("").Decompress()));
            }
        }
    }
}
