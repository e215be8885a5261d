/*
 * Two text digests: SHA-256 and a table-driven CRC-32, each over the UTF-8 bytes, with null text
 * taken as empty.
 */
using System.Security.Cryptography;
using System.Text;

namespace JALRATO.Helper
{
    /// <summary>The program's text hash: SHA-256 of the text's UTF-8 bytes.</summary>
    public static class JALRATOHash
    {
        public static byte[] Hash(string pText)
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(pText ?? string.Empty));
        }
    }

    /// <summary>The CRC-32 checksum (IEEE 802.3, reflected polynomial 0xEDB88320).</summary>
    public static class CRC32
    {
        /// <summary>
        /// Built once on first use and shared by every checksum call.
        /// </summary>
        private static readonly uint[] _table = MakeTable();

        private static uint[] MakeTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var c = i;
                // Eight shift steps per entry, XORing in the polynomial when the low bit was set.
                for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        public static uint ComputeChecksum(byte[] pBytes)
        {
            var crc = 0xFFFFFFFFu;
            // Starts at all ones, and each byte indexes the table by its XOR with the register's
            // low byte.
            foreach (var b in pBytes ?? new byte[0]) crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }

        public static uint ComputeChecksum(string pText) => ComputeChecksum(Encoding.UTF8.GetBytes(pText ?? string.Empty));
    }
}
