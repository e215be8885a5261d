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
            if (string.IsNullOrEmpty(pText)) return string.Empty;
            using (var output = new MemoryStream())
            {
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
            if (text.StartsWith("<")) return pText;
            using (var input = new MemoryStream(Convert.FromBase64String(text)))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
