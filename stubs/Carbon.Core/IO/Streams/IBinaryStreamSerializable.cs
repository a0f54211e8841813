// Stands in for the absent engine: an object that writes itself to a binary stream and reads itself back.
namespace Carbon.Core.IO.Streams
{
    public interface IBinaryStreamSerializable
    {
        void Write(BinaryStreamWriter writer);
        void Read(BinaryStreamReader reader);
    }

    public enum Endianness
    {
        Little
    }
}
