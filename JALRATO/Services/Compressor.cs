using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace JALRATO.Services
{
    /// <summary>
    /// Compresses the long texts the business objects keep (settings-like rows, time slots, news bodies):
    /// gzip, then Base64. <see cref="Decompress"/> gives back a text that was kept uncompressed as it is.
    /// </summary>
    public static class Compressor
    {
        public static string Compress(string pText)
        {
            // Null and empty both give empty, and Decompress maps empty back to empty, so ""
            // survives the round trip (null comes back as "").
            if (string.IsNullOrEmpty(pText)) return string.Empty;
            using (var output = new MemoryStream())
            {
                // leaveOpen is true so output can still be read once the gzip stream is disposed.
                // That dispose writes the gzip footer, so ToArray must come after this block.
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
                {
                    var bytes = Encoding.UTF8.GetBytes(pText);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decompress(string pText)
        {
            if (string.IsNullOrEmpty(pText)) return string.Empty;
            var text = pText.Trim();
            // Base64 never holds "<", so text starting with it (kept uncompressed, such as XML) is
            // given back untouched and untrimmed.
            if (text.StartsWith("<")) return pText;
            // Text that is not Base64, or not gzip, is taken as kept uncompressed and given back
            // as it is.
            try
            {
                using (var input = new MemoryStream(Convert.FromBase64String(text)))
                using (var gzip = new GZipStream(input, CompressionMode.Decompress))
                using (var reader = new StreamReader(gzip, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (FormatException) { return pText; }
            catch (InvalidDataException) { return pText; }
        }
    }
}

namespace JALRATO.Services
{
    /// <summary>Zip files.</summary>
    public static class FileCompressor
    {
        /// <summary>
        /// Unzips every entry of the zip into the zip's own folder (files there are replaced); the files written. A zip that
        /// is not there writes none (the app ships no binary sample database: the local database is made from its scripts
        /// when it is first opened, see JALRATO.Database.SqliteProvider).
        /// </summary>
        public static System.Collections.Generic.List<string> UnZipAllToTheSameFolder(string pZipFile)
        {
            var written = new System.Collections.Generic.List<string>();
            if (string.IsNullOrEmpty(pZipFile) || !File.Exists(pZipFile)) return written;
            // A full path, so the StartsWith check below compares like with like.
            var folder = Path.GetDirectoryName(Path.GetFullPath(pZipFile));
            using (var zip = ZipFile.OpenRead(pZipFile))
            {
                foreach (var entry in zip.Entries)
                {
                    // An entry with no file name is a folder; folders are made as their files are
                    // written.
                    if (string.IsNullOrEmpty(entry.Name)) continue;
                    var target = Path.GetFullPath(Path.Combine(folder, entry.FullName));
                    // An entry whose path leads out of the zip's folder (through "..") is skipped.
                    if (!target.StartsWith(folder + Path.DirectorySeparatorChar)) continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                    written.Add(target);
                }
            }
            return written;
        }
    }
}
