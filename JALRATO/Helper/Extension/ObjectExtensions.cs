/*
 * Serializes an object with the binary formatter into memory and gives the bytes as Base64 text.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace JALRATO.Helper.Extension
{
    public static class ObjectExtensions
    {
        /// <summary>The object serialized (binary) into Base64 text.</summary>
        public static string Base64Serializer(this object pValue)
        {
            // A null object gives the empty string, not Base64 of anything.
            if (pValue == null) return string.Empty;
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, pValue);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
