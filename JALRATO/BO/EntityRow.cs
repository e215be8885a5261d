using System;
using System.Data;
using System.Threading.Tasks;
using System.Xml.Linq;
using Csla.Data;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO
{
    /// <summary>
    /// An entity-wide settings row of pbs_RFMSC (PBS_DB and KEY_FIELDS the entity code, PBS_TB the kind): read from the
    /// connected database (the local copy when offline) and copied, as it is kept, into the device's local database.
    /// </summary>
    [Serializable]
    public abstract class EntityRow
    {
        protected abstract string PBS_TB { get; }

        /// <summary>The entity the row belongs to.</summary>
        public string EntityCode { get; private set; }

        /// <summary>Whether the entity has no such row.</summary>
        public bool IsNew { get; private set; } = true;

        private string _lookup = string.Empty;
        private string _psmData = string.Empty;
        private int _updated;

        /// <summary>The row's data (empty when there is none).</summary>
        protected XElement Data { get; private set; } = new XElement("d");

        protected static T Get<T>() where T : EntityRow, new()
        {
            var row = new T { EntityCode = Ctx.EntityInfo.CurrentBECode };
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_RFMSCFetchCommand(row.EntityCode, row.PBS_TB, row.EntityCode))
            using (var dr = new SafeDataReader(cm.ExecuteReader()))
            {
                if (!dr.Read()) return row;
                row.IsNew = false;
                row._lookup = dr.GetString("LOOKUP");
                row._updated = dr.GetInt32("UPDATED");
                row._psmData = dr.GetString("PSM_DATA");
                if (!string.IsNullOrWhiteSpace(row._psmData)) row.Data = XElement.Parse(row._psmData.Decompress());
            }
            return row;
        }

        /// <summary>Copies the row, as it is kept, into the device's local database (an entity without one: nothing).</summary>
        public Task CopyToLocalStorageAsync()
        {
            if (IsNew) return Task.CompletedTask;
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                cm.AddRFMSCParameters(EntityCode, PBS_TB, EntityCode, _psmData, _lookup);
                ((IDataParameter)cm.Parameters["@UPDATED"]).Value = _updated;
                cm.ExecuteNonQuery();
            }
            return Task.CompletedTask;
        }
    }
}
