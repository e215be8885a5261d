using System.Threading.Tasks;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.PS
{
    /// <summary>
    /// The layouts (XAML of views and list cells) kept in the database by code: pbs_RFMSC rows of kind (PBS_TB) "LAY" of the
    /// current entity, KEY_FIELDS the layout code, PSM_DATA the layout (compressed). The program has no layout server, so
    /// there is nothing to download: a layout not kept in the database comes from the app's embedded files.
    /// </summary>
    public class LayoutManager
    {
        public const string RFMSCKind = "LAY";

        /// <summary>The code of the layout read and written.</summary>
        public string _layoutCode;

        /// <summary>Whether the layout server is asked first.</summary>
        public bool _searchCloud;

        public LayoutManager(string pLayoutCode)
        {
            _layoutCode = pLayoutCode ?? string.Empty;
        }

        /// <summary>The layout from the layout server: empty, as there is none.</summary>
        public Task<string> LoadLayoutFromCloudAsync()
        {
            return Task.FromResult(string.Empty);
        }

        /// <summary>The layout (decompressed): from the layout server when it is asked and has it, else the one kept in the database; empty when neither has it.</summary>
        public async Task<string> LoadLayoutAsync()
        {
            if (_searchCloud)
            {
                var fromCloud = await LoadLayoutFromCloudAsync();
                if (!string.IsNullOrEmpty(fromCloud)) return fromCloud.Decompress();
            }
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_RFMSCFetchCommand(Ctx.EntityInfo.CurrentBECode, RFMSCKind, _layoutCode))
            using (var dr = cm.ExecuteReader())
            {
                return dr.Read() ? dr["PSM_DATA"].DNz("").Decompress() : string.Empty;
            }
        }

        /// <summary>Keeps the layout in the database under the code (compressed), replacing the one kept.</summary>
        public async Task SaveLayoutToDBAsync(string pLayout)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                cm.AddRFMSCParameters(Ctx.EntityInfo.CurrentBECode, RFMSCKind, _layoutCode, (pLayout ?? string.Empty).Compress(), _layoutCode);
                await Task.Run(() => cm.ExecuteNonQuery());
            }
        }
    }
}
