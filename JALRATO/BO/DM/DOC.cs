/*
 * Loads, creates and saves single documents in pbs_DOC, either through the server database or
 * through the device's local SQLite copy. ExecuteFetch holds the one SELECT that both the server
 * fetch and the local fetch use. SubmitOneLocalFileAsync first stores the file, then inserts the
 * document to get its id, and only then links it. The local-storage copy deletes any row with the
 * same id before inserting, so repeated copies replace the row instead of adding duplicates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.Storage;

namespace JALRATO.BO.DM
{
    /// <summary>
    /// A document (table pbs_DOC, shared by the entities: ID, DTB, URL, DESCRIPTN): a file whose path or storage id is its URL.
    /// Documents are linked to business objects by <see cref="DOL"/>.
    /// </summary>
    [Serializable]
    public class DOC : EBO<DOC>, ISupportLocalStorage
    {
        /// <summary>
        /// The id is stored as an integer but exposed as a string. The private setter converts back
        /// with ToInteger.
        /// </summary>
        public static readonly PropertyInfo<int> IdProperty = RegisterProperty<int>(c => c.Id);
        public string Id
        {
            get => GetProperty(IdProperty).ToString();
            private set => LoadProperty(IdProperty, value.ToInteger());
        }

        public static readonly PropertyInfo<string> UrlProperty = RegisterProperty<string>(c => c.Url, "", "");
        public string Url
        {
            get => GetProperty(UrlProperty);
            // A null value is stored as the empty string.
            set => SetProperty(UrlProperty, value ?? string.Empty);
        }

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn, "", "");
        public string Descriptn
        {
            get => GetProperty(DescriptnProperty);
            set => SetProperty(DescriptnProperty, value ?? string.Empty);
        }

        public override string ToString() => Id;

        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(c => c.Id);
            /// <summary>
            /// The id is carried as a string and converted to an integer only when the query runs.
            /// </summary>
            public string Id { get => ReadProperty(IdProperty); set => LoadProperty(IdProperty, value); }
        }

        #region Factory

        public static Task<DOC> GetDOCAsync(string pId)
        {
            return DataPortal.FetchAsync<DOC>(new Criteria { DB = GetDTB(), Id = pId });
        }

        /// <summary>The document from the device's local database.</summary>
        public static async Task<DOC> GetDOCFromLocalStorageAsync(string pId)
        {
            // A blank document is created only to reach the interface method, which builds its own
            // document and fills it from SQLite.
            return (DOC)await ((ISupportLocalStorage)DataPortal.Create<DOC>(new Criteria { DB = GetDTB() })).FetchFromLocalStorageAsync(pId);
        }

        /// <summary>A new document with this one's content; <paramref name="pId"/> empty: it takes a new id when saved.</summary>
        public DOC CopyBO(string pId)
        {
            // The clone keeps the content and entity. MarkNew makes its next save an insert, so
            // the original row is never overwritten.
            var copy = Clone();
            copy.Id = pId;
            copy.MarkNew();
            return copy;
        }

        /// <summary>
        /// Keeps a local file as a new document linked as <paramref name="pLinkInfo"/> says ("transtype", "reference").
        /// With <paramref name="pStoreFile"/> the file goes to the file storage service and the id it gives is the URL
        /// (with <paramref name="pDeleteLocalFile"/> the local file is then removed); else the path itself is the URL.
        /// </summary>
        public static async Task<DOC> SubmitOneLocalFileAsync(Dictionary<string, string> pLinkInfo, string pLocalFile, bool pStoreFile, bool pDeleteLocalFile)
        {
            // A missing or empty path is rejected before anything is stored or saved.
            if (string.IsNullOrEmpty(pLocalFile) || !File.Exists(pLocalFile)) throw new FileNotFoundException("The file to keep as a document is not there", pLocalFile);
            // Without pStoreFile the local path itself becomes the URL.
            var url = pStoreFile ? await FileStorageService.StoreFileAsync(pLocalFile, pLinkInfo.GetValueByKey("reference", "")) : pLocalFile;

            var doc = DataPortal.Create<DOC>(new Criteria { DB = GetDTB() });
            doc.Url = url;
            doc.Descriptn = Path.GetFileName(pLocalFile);
            // The save comes before the link, because DataPortal_Insert sets the id that
            // CreateLinkAsync receives with the document.
            doc = await doc.SaveAsync();
            await DOL.CreateLinkAsync(doc, pLinkInfo);

            // The local file is removed only when it was stored and the URL differs from the path,
            // so a document never points at a deleted file.
            if (pStoreFile && pDeleteLocalFile && url != pLocalFile) File.Delete(pLocalFile);
            return doc;
        }

        #endregion

        #region Data access

        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Runs locally with no database access. Rules are checked at once, so the new document
            // reports any broken rules before it is edited.
            SetDefaultValues();
            SetEntity(criteria.DB);
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            // The criteria's entity is set first, and ExecuteFetch then replaces it with the row's
            // DTB.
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
                cm.CommandText = "SELECT * FROM pbs_DOC WHERE ID = @ID";
                // The string id is converted to an integer to match the integer ID column.
                cm.Parameters.AddWithValue("@ID", pId.ToInteger());
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // A missing row throws a DataException instead of returning an empty document.
                    if (!dr.Read()) throw new DataException("Document " + pId + " does not exist");
                    LoadProperty(IdProperty, dr.GetInt32("ID"));
                    SetEntity(dr.GetString("DTB"));
                    LoadProperty(UrlProperty, dr.GetString("URL"));
                    LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN"));
                }
            }
        }

        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.StoredProcedure))
            {
                cm.CommandText = "pbs_DOC_Insert";
                // @ID is an output parameter. The stored procedure assigns the new id, which is
                // read back into IdProperty after the call.
                cm.Parameters.AddWithValue("@ID", 0, ParameterDirection.Output);
                cm.Parameters.AddWithValue("@DTB", EntityCode);
                cm.Parameters.AddWithValue("@URL", ReadProperty(UrlProperty));
                cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
                cm.ExecuteNonQuery();
                LoadProperty(IdProperty, cm.GetReturnIdAsInteger("@ID"));
            }
        }

        #endregion

        #region ISupportLocalStorage

        async Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            // Any existing local row with this id is deleted first, so the insert does not
            // duplicate it.
            await ((ISupportLocalStorage)this).DeleteInLocalStorageAsync(Id);
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = "INSERT INTO pbs_DOC (ID, DTB, URL, DESCRIPTN) VALUES (@ID, @DTB, @URL, @DESCRIPTN)";
                // The local row keeps the server's id, so FetchFromLocalStorageAsync finds it by
                // the same id.
                cm.Parameters.AddWithValue("@ID", ReadProperty(IdProperty));
                cm.Parameters.AddWithValue("@DTB", EntityCode);
                cm.Parameters.AddWithValue("@URL", ReadProperty(UrlProperty));
                cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
                cm.ExecuteNonQuery();
            }
        }

        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = "DELETE FROM pbs_DOC WHERE ID = @ID";
                cm.Parameters.AddWithValue("@ID", pObjectId.ToInteger());
                cm.ExecuteNonQuery();
            }
            return Task.CompletedTask;
        }

        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            // The new document uses this document's entity. ExecuteFetch then loads the row from
            // the SQLite connection using the same SQL as the server fetch.
            var doc = DataPortal.Create<DOC>(new Criteria { DB = EntityCode });
            using (var cn = SqliteProvider.GetConnection())
            {
                doc.ExecuteFetch(cn, pObjectId);
            }
            return Task.FromResult<ISupportLocalStorage>(doc);
        }

        #endregion
    }
}
