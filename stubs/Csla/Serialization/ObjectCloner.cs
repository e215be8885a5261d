// Stand-in for CSLA .NET 5, written from its callers in 003/004 (Clone() in the Copy...Async methods;
// some files import Csla.Serialization): deep copy of a business object.
using System.IO;
using Csla.Serialization.Mobile;

namespace Csla.Serialization
{
    public static class ObjectCloner
    {
        /// <summary>A deep copy made by serializing and deserializing the object graph.</summary>
        public static object Clone(object obj)
        {
            if (obj == null) return null;
            var formatter = new MobileFormatter();
            using (var buffer = new MemoryStream())
            {
                formatter.Serialize(buffer, obj);
                buffer.Position = 0;
                return formatter.Deserialize(buffer);
            }
        }
    }
}
