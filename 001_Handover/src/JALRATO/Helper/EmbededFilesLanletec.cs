using System;
using System.IO;
using System.Collections.Generic;
using JALRATO.Helper.Extension;
using JALRATO.Services;

namespace JALRATO.Helper
{
    /// <summary>
    /// embedded files management
    /// </summary>
    static class EmbededFilesLanletec
    {
        /// <summary>
        /// the dictionary containing the resourse file
        /// </summary>
        private static Dictionary<string, string> _resourceFiles;

        /// <summary>
        /// retrieves the contained resources files
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, string> GetResourcesFiles()
        {
            // The map is built on the first call and reused for the rest of the process.
            if (_resourceFiles == null)
            {
                // Lookups ignore case, so any casing of a short name finds the same resource.
                _resourceFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var _resourseNames = typeof(EmbededFilesLanletec).Assembly.GetManifestResourceNames();
                foreach (var _name in _resourseNames)
                {
                    // The key is the short name without extension. When two resources share it,
                    // the first one listed is kept and later ones are skipped.
                    string shortname = _name.GetFileWithouExtension().Leaf();
                    if (!_resourceFiles.ContainsKey(shortname)) _resourceFiles.Add(shortname, _name);
                }
            }
            return _resourceFiles;
        }

        /// <summary>
        /// returns the file content as string
        /// </summary>
        /// <param name="pFileName"></param>
        /// <returns></returns>
        internal static string GetResourceString(string pFileName)
        {
            if (GetResourcesFiles().TryGetValue(pFileName, out string RessoureName))
            {
                using (Stream stream = typeof(EmbededFilesLanletec).Assembly.GetManifestResourceStream(RessoureName))
                using (StreamReader reader = new StreamReader(stream)) return reader.ReadToEnd();
            }
            // An unknown name gives an empty string rather than an exception.
            return string.Empty;
        }
        /// <summary>
        /// copies the embedeed resource file into the file cache folder<br />
        /// returns the the full path of the file copied<br />
        /// </summary>
        /// <param name="ResourceCode"></param>
        /// <returns></returns>
        internal static string CopyResourceBinary(string ResourceCode)
        {
            // recreate it in the applications folder
            string CopyFilePath = FileRepository.GetFullFileName("lava_EHO.zip", FileRepository.FolderType.FileCache);
            // The old copy is removed first, because FileMode.CreateNew below throws if the file
            // already exists.
            if (System.IO.File.Exists(CopyFilePath)) System.IO.File.Delete(CopyFilePath);
            if (GetResourcesFiles().TryGetValue(ResourceCode, out string RessoureName))
            {
                using (Stream stream = typeof(EmbededFilesLanletec).Assembly.GetManifestResourceStream(RessoureName))
                {
                    using (FileStream fileStream = new FileStream(CopyFilePath, FileMode.CreateNew, System.IO.FileAccess.Write))
                    {
                        CopyStream(stream, fileStream);
                    }
                    stream.Flush();
                }
            }
            // The path is returned even when no resource matched, so the file may not exist there.
            return CopyFilePath;
        }

        private static void CopyStream(Stream input, Stream output)
        {
            // Copies in 8 KB chunks and stops when Read returns 0 at end of stream.
            byte[] buffer = new byte[8192];

            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
    }
}
