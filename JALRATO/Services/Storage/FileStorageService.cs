using System;
using System.Threading.Tasks;

namespace JALRATO.Services.Storage
{
    /// <summary>Where document files are kept: a file is stored under an id, and that id gives back a local file.</summary>
    public interface IFileStorageService
    {
        string GetServiceName();

        /// <summary>Keeps a local file; gives the id (or URL) it is kept under.</summary>
        Task<string> StoreFileAsync(string pFileName, string pKeyWords);

        /// <summary>A local file with the content kept under an id.</summary>
        Task<string> GetFileAsync(string pStorageFileId, string entity);
    }

    /// <summary>
    /// Facade over the registered <see cref="IFileStorageService"/>. With none registered, files stay where they are:
    /// a file's id is its path.
    /// </summary>
    public static class FileStorageService
    {
        private static IFileStorageService Service => ServicesContainer.Get<IFileStorageService>();

        public static Task<string> StoreFileAsync(string pFileName, string pKeyWords = "")
            => Service?.StoreFileAsync(pFileName, pKeyWords) ?? Task.FromResult(pFileName);

        public static Task<string> GetFileAsync(string pStorageFileId, string pEntity)
            => Service?.GetFileAsync(pStorageFileId, pEntity) ?? Task.FromResult(pStorageFileId);
    }

    /// <summary>
    /// Files kept inside the database as file streams (a document whose URL is a GUID). This program's database keeps no file
    /// streams: its documents are files whose path (or storage id) is the document's URL, so these calls say so.
    /// </summary>
    public static class SQLFileStreamService
    {
        /// <summary>A local file with the content of the stream <paramref name="pStreamId"/>.</summary>
        public static Task<string> DownloadToLocalFileAsync(string pStreamId, string pEntity)
        {
            throw new NotSupportedException("The database keeps no file streams: document " + pStreamId + " can not be read from it.");
        }

        /// <summary>Copies the stream kept in the local database to the program's database; gives its URL there.</summary>
        public static Task<string> CopyFromLocalStorageToDBAsync(string pStreamId, string pEntity)
        {
            throw new NotSupportedException("The database keeps no file streams: document " + pStreamId + " can not be copied to it.");
        }
    }
}
