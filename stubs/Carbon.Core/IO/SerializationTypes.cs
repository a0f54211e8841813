// Stands in for the absent engine: the registry of types a serializer writes. Objects written through
// BinaryStreamWriter carry their own type names, so the registry has nothing to record.
namespace Carbon.Core.IO
{
    public sealed class SerializationTypes<TWriter>
    {
        public static SerializationTypes<TWriter> Instance { get; } = new SerializationTypes<TWriter>();

        public void ReflectType(ref TWriter writer)
        {
        }

        public void BeginWrite(ref TWriter writer)
        {
        }

        public void EndWrite(ref TWriter writer)
        {
        }
    }
}
