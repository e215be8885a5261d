/*
 * Resolves the path of the local SQLite database in the file cache folder and keeps it in a field,
 * so later calls without a name reuse it. When the resolved file is missing, it falls back to
 * lava_EHO.db, extracting it from the embedded lava_EHO zip if needed, and records the chosen file
 * name in the device repository.
 */
using System;
using System.Threading.Tasks;
using JALRATO.Database;
using JALRATO.Services;
using JALRATO.Services.Storage;
using JALRATO.Services.UI;
using JALRATO.Helper.Extension;

namespace JALRATO.Services.Database
{
    class LocalDBService_Imp : ILocalDB
    {
        public LocalDBService_Imp() : base() { }
        string ILocalDB.CopySampleDBToDeviceIfNotExists(string pLocalSQLiteFileName)
        {
            if (!string.IsNullOrEmpty(pLocalSQLiteFileName))
            {
                // Appends .db unless the name already ends with it in any letter case, so both
                // mydata and mydata.DB are accepted.
                if (!pLocalSQLiteFileName.EndsWith(".db", StringComparison.OrdinalIgnoreCase)) LavaDBFile = pLocalSQLiteFileName + ".db";
                else LavaDBFile = pLocalSQLiteFileName;
                LavaDBFile = FileRepository.GetFullFileName(LavaDBFile, FileRepository.FolderType.FileCache);
            }
            else if (String.IsNullOrEmpty(LavaDBFile))
            {
                // Blocks on the async repository read so that this method stays synchronous. The
                // stored name is passed through Nz with lava_EHO.db before it is resolved.
                string _filename = Task.Run(async () => await JALRATO.Services.Storage.DeviceRepositoryService.LoadFromRepositoryAsync("SQliteFile")).Result;
                LavaDBFile = FileRepository.GetFullFileName(_filename.Nz("lava_EHO.db"), FileRepository.FolderType.FileCache);
            }

            if (String.IsNullOrEmpty(LavaDBFile) || !System.IO.File.Exists(LavaDBFile))
            {
                string LavaDBFileFull = FileRepository.GetFullFileName("lava_EHO.db", FileRepository.FolderType.FileCache);
                // A zero-length lava_EHO.db counts as absent, so an empty file leads to a fresh
                // extraction.
                if (System.IO.File.Exists(LavaDBFileFull) && (new System.IO.FileInfo(LavaDBFileFull).Length > 0))
                {
                    LavaDBFile = LavaDBFileFull;
                }
                else
                {
                    // CopyResourceBinary replaces lava_EHO.zip in the file cache and returns its
                    // path, and the zip is unzipped beside it. A requested file name that does not
                    // exist is replaced by lava_EHO.db here.
                    FileCompressor.UnZipAllToTheSameFolder(JALRATO.Helper.EmbededFilesLanletec.CopyResourceBinary("lava_EHO"));
                    LavaDBFile = LavaDBFileFull;
                    // save the last sqliteFile into the Device UserRegistry
                    DeviceRepositoryService.SaveToRepositoryAsync("SQliteFile", LavaDBFile.FileName()).TaskFireAndForget();
                }
                return LavaDBFile;

            }
            else if (!string.IsNullOrEmpty(pLocalSQLiteFileName))
            {
                // save the last sqliteFile into the Device UserRegistry
                DeviceRepositoryService.SaveToRepositoryAsync("SQliteFile", LavaDBFile.FileName()).TaskFireAndForget();
            }
            return LavaDBFile;
        }

        string LavaDBFile = "";
    }
}
