using System;
using System.IO;

namespace JALRATO.Services
{
    /// <summary>
    /// The app's own files: the data folder (HANDOVER_DATA, else the user's local application data) with a subfolder
    /// per kind of file; an instance keeps texts by key in the folder of its kind.
    /// </summary>
    public class FileRepository
    {
        public enum FolderType
        {
            FileCache,
            Layout
        }

        private readonly FolderType _folder;

        public FileRepository(FolderType pFolder)
        {
            _folder = pFolder;
        }

        public static string GetAppFolder()
        {
            var folder = Environment.GetEnvironmentVariable("HANDOVER_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Handover");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The full path of a file of the given kind (its folder is made when missing).</summary>
        public static string GetFullFileName(string pFileName, FolderType pFolder)
        {
            var folder = Directory.CreateDirectory(Path.Combine(GetAppFolder(), pFolder.ToString())).FullName;
            return Path.Combine(folder, pFileName);
        }

        /// <summary>The text kept under a key, or "" when there is none.</summary>
        public string LoadFromRepository(string pKey, bool pDecrypt)
        {
            var file = GetFullFileName(pKey, _folder);
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        public void SaveToRepository(string pKey, string pValue, bool pEncrypt)
        {
            File.WriteAllText(GetFullFileName(pKey, _folder), pValue ?? string.Empty);
        }
    }
}
