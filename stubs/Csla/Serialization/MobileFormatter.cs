// Stand-in for CSLA .NET 5, written from its callers in 004 (some files import Csla.Serialization.Mobile):
// the formatter the cloner uses, here .NET's BinaryFormatter over the [Serializable] business objects.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Csla.Serialization.Mobile
{
    public sealed class MobileFormatter
    {
        public void Serialize(Stream serializationStream, object graph)
        {
            new BinaryFormatter().Serialize(serializationStream, graph);
        }

        public object Deserialize(Stream serializationStream)
        {
            return new BinaryFormatter().Deserialize(serializationStream);
        }
    }
}
