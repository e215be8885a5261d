using System;
using System.Text;

namespace JALRATO.Helper.Extension
{
    /// <summary>Short codes made from texts (checksums and hashes in base 36) and texts fitted to a length.</summary>
    public static class CodeTextExtensions
    {
        private const string Digits36 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private static string ToBase36(ulong pValue)
        {
            if (pValue == 0) return "0";
            var sb = new StringBuilder();
            while (pValue > 0)
            {
                sb.Insert(0, Digits36[(int)(pValue % 36)]);
                pValue /= 36;
            }
            return sb.ToString();
        }

        /// <summary>The CRC-32 of the text in base 36 (at most 7 characters): a short code that checks the text.</summary>
        public static string CRCToBase36(this string pText)
        {
            return ToBase36(CRC32.ComputeChecksum(pText ?? string.Empty));
        }

        /// <summary>The first 8 bytes of the text's hash (<see cref="JALRATOHash"/>) in base 36: a short code naming the text.</summary>
        public static string HashTextToBase36(this string pText)
        {
            return ToBase36(BitConverter.ToUInt64(JALRATOHash.Hash(pText ?? string.Empty), 0));
        }

        /// <summary>The text fitted to <paramref name="pLength"/> characters from the right: cut to its last characters, or padded on the left with <paramref name="pPad"/>.</summary>
        public static string FitLeft(this string pText, int pLength, char pPad = ' ')
        {
            pText ??= string.Empty;
            if (pLength <= 0) return string.Empty;
            return pText.Length >= pLength ? pText.Substring(pText.Length - pLength) : pText.PadLeft(pLength, pPad);
        }

        /// <summary>The text fitted to <paramref name="pLength"/> characters from the left: cut to its first characters, or padded on the right with <paramref name="pPad"/>.</summary>
        public static string FitRight(this string pText, int pLength, char pPad = ' ')
        {
            pText ??= string.Empty;
            if (pLength <= 0) return string.Empty;
            return pText.Length >= pLength ? pText.Substring(0, pLength) : pText.PadRight(pLength, pPad);
        }
    }
}
