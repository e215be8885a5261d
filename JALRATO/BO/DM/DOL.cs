/*
 * Stores links between a document and the business object it belongs to, as Csla objects kept in
 * pbs_DOCLINK on the connected database and copied into the device's SQLite database. Creating a
 * link runs locally to set defaults and the entity; saving it then inserts through a stored
 * procedure that returns the generated ID. ExecuteFetch and AddParameters are shared by the server
 * path and the local path, so both stores read and write the same columns. Ids are held as
 * integers but exposed as strings, and are converted on every get and set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;

namespace JALRATO.BO.DM
{
    /// <summary>
    /// A document link (table pbs_DOCLINK: ID, DTB, DOC_ID, TRANS_TYPE, REFERENCE): document <see cref="DocId"/> belongs to the
    /// business object whose <see cref="IDocLink"/> gives the type and reference ("WOR", "WOR#R001").
    /// </summary>
    [Serializable]
    public class DOL : EBO<DOL>, ISupportLocalStorage
    {
        /// <summary>
        /// The key is stored as an int and returned as text; the private setter converts a string
        /// with ToInteger, so only this class can assign it.
        /// </summary>
        public static readonly PropertyInfo<int> IdProperty = RegisterProperty<int>(c => c.Id);
        public string Id
        {
            get => GetProperty(IdProperty).ToString();
            private set => LoadProperty(IdProperty, value.ToInteger());
        }

        /// <summary>
        /// Holds the linked document's key; as with Id, the text given is converted with ToInteger
        /// before it is stored as an int.
        /// </summary>
        public static readonly PropertyInfo<int> DocIdProperty = RegisterProperty<int>(c => c.DocId);
        public string DocId
        {
            get => GetProperty(DocIdProperty).ToString();
            set => SetProperty(DocIdProperty, value.ToInteger());
        }

        /// <summary>
        /// Both text properties default to empty and their setters turn null into empty, so an
        /// insert never sends a null type or reference.
        /// </summary>
        public static readonly PropertyInfo<string> TransTypeProperty = RegisterProperty<string>(c => c.TransType, "", "");
        public string TransType
        {
            get => GetProperty(TransTypeProperty);
            set => SetProperty(TransTypeProperty, value ?? string.Empty);
        }

        public static readonly PropertyInfo<string> ReferenceProperty = RegisterProperty<string>(c => c.Reference, "", "");
        public string Reference
        {
            get => GetProperty(ReferenceProperty);
            set => SetProperty(ReferenceProperty, value ?? string.Empty);
        }

        public override string ToString() => Id;

        /// <summary>
        /// Carries the entity in DB, from the CRB base, and, for fetches, the Id of the link.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(c => c.Id);
            public string Id { get => ReadProperty(IdProperty); set => LoadProperty(IdProperty, value); }
        }

        #region Factory

        /// <summary>Links a document to the object <paramref name="pLinkInfo"/> names ("transtype", "reference").</summary>
        public static async Task<DOL> CreateLinkAsync(DOC pDoc, Dictionary<string, string> pLinkInfo)
        {
            // Create runs DataPortal_Create locally with the document's entity code rather than
            // GetDTB(), so the link belongs to the same entity as its document.
            var link = DataPortal.Create<DOL>(new Criteria { DB = pDoc.EntityCode });
            link.DocId = pDoc.Id;
            link.TransType = pLinkInfo.GetValueByKey("transtype", "");
            link.Reference = pLinkInfo.GetValueByKey("reference", "");
            // The object is new, so the save goes to DataPortal_Insert; the result is the saved
            // copy, which carries the generated Id.
            return await link.SaveAsync();
        }

        public static Task<DOL> GetDOLAsync(string pId)
        {
            return DataPortal.FetchAsync<DOL>(new Criteria { DB = GetDTB(), Id = pId });
        }

        /// <summary>The link from the device's local database.</summary>
        public static async Task<DOL> GetDOLFromLocalStorageAsync(string pId)
        {
            // A blank DOL is created only to reach the explicitly implemented interface method,
            // and that method builds and returns a second DOL filled from SQLite.
            return (DOL)await ((ISupportLocalStorage)DataPortal.Create<DOL>(new Criteria { DB = GetDTB() })).FetchFromLocalStorageAsync(pId);
        }

        #endregion

        #region Data access

        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            SetDefaultValues();
            SetEntity(criteria.DB);
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            SetEntity(criteria.DB);
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria.Id);
            }
        }

        private void ExecuteFetch(IDbConnection cn, string pId)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = "SELECT * FROM pbs_DOCLINK WHERE ID = @ID";
                cm.Parameters.AddWithValue("@ID", pId.ToInteger());
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // A missing row throws a DataException instead of returning an empty link; the
                    // local fetch shares this code, so a link absent from SQLite throws as well.
                    if (!dr.Read()) throw new DataException("Document link " + pId + " does not exist");
                    LoadProperty(IdProperty, dr.GetInt32("ID"));
                    // The entity comes from the row's DTB column and replaces the one that was set
                    // from the criteria.
                    SetEntity(dr.GetString("DTB"));
                    LoadProperty(DocIdProperty, dr.GetInt32("DOC_ID"));
                    LoadProperty(TransTypeProperty, dr.GetString("TRANS_TYPE"));
                    LoadProperty(ReferenceProperty, dr.GetString("REFERENCE"));
                }
            }
        }

        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.StoredProcedure))
            {
                cm.CommandText = "pbs_DOCLINK_Insert";
                // The output @ID is added first and read back after execution, so the object picks
                // up the key the procedure generated.
                cm.Parameters.AddWithValue("@ID", 0, ParameterDirection.Output);
                AddParameters(cm);
                cm.ExecuteNonQuery();
                LoadProperty(IdProperty, cm.GetReturnIdAsInteger("@ID"));
            }
        }

        /// <summary>
        /// Shared by the stored-procedure insert and the SQLite insert; the entity is sent as DTB
        /// along with the document, type and reference.
        /// </summary>
        private void AddParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@DTB", EntityCode);
            cm.Parameters.AddWithValue("@DOC_ID", ReadProperty(DocIdProperty));
            cm.Parameters.AddWithValue("@TRANS_TYPE", ReadProperty(TransTypeProperty));
            cm.Parameters.AddWithValue("@REFERENCE", ReadProperty(ReferenceProperty));
        }

        #endregion

        #region ISupportLocalStorage

        async Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            // Removing any local row with the same Id first lets the insert below act as an upsert
            // when a link is copied again.
            await ((ISupportLocalStorage)this).DeleteInLocalStorageAsync(Id);
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = "INSERT INTO pbs_DOCLINK (ID, DTB, DOC_ID, TRANS_TYPE, REFERENCE) VALUES (@ID, @DTB, @DOC_ID, @TRANS_TYPE, @REFERENCE)";
                // The server Id is written explicitly, so the local copy keeps the key that
                // GetDOLFromLocalStorageAsync looks up.
                cm.Parameters.AddWithValue("@ID", ReadProperty(IdProperty));
                AddParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs synchronously and returns a finished task; an Id with no local row simply deletes
        /// nothing.
        /// </summary>
        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = "DELETE FROM pbs_DOCLINK WHERE ID = @ID";
                cm.Parameters.AddWithValue("@ID", pObjectId.ToInteger());
                cm.ExecuteNonQuery();
            }
            return Task.CompletedTask;
        }

        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            // Returns a new DOL in this object's entity, so the caller gets a new instance and
            // this one is left as it was.
            var link = DataPortal.Create<DOL>(new Criteria { DB = EntityCode });
            using (var cn = SqliteProvider.GetConnection())
            {
                link.ExecuteFetch(cn, pObjectId);
            }
            return Task.FromResult<ISupportLocalStorage>(link);
        }

        #endregion
    }
}
