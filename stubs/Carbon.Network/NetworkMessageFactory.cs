// Stands in for the absent engine: turns messages into bytes (type, then fields) and bytes back into messages.
using System.Collections.Generic;
using System.IO;
using Carbon.Core.IO.Streams;

namespace Carbon.Network
{
    public sealed class NetworkMessageFactory
    {
        private readonly Dictionary<MessageType, MessageConstructor> mByType = new Dictionary<MessageType, MessageConstructor>();

        // The constructor is run once over zero bytes to learn which type it makes.
        public void RegisterMessageType(MessageConstructor constructor)
        {
            var blank = new BinaryStreamReader(new MemoryStream(new byte[256]));
            mByType[constructor(blank).UniqueType] = constructor;
        }

        public void RemoveMessageType(MessageConstructor constructor)
        {
            foreach (var pair in new List<KeyValuePair<MessageType, MessageConstructor>>(mByType))
            {
                if (pair.Value.Equals(constructor))
                {
                    mByType.Remove(pair.Key);
                }
            }
        }

        public static byte[] Serialize(Message message)
        {
            using var stream = new MemoryStream();
            var writer = new BinaryStreamWriter(stream);
            writer.WriteValue(message.UniqueType.Value);
            message.Write(writer);
            return stream.ToArray();
        }

        // A constructor that reads nothing leaves the fields to the message's Read.
        public Message Deserialize(byte[] data)
        {
            var reader = new BinaryStreamReader(new MemoryStream(data, false));
            var type = new MessageType(reader.ReadValue<ushort>());
            if (!mByType.TryGetValue(type, out MessageConstructor constructor))
            {
                throw new InvalidDataException($"No constructor registered for {type}.");
            }
            long start = reader.Position;
            Message message = constructor(reader);
            if (reader.Position == start)
            {
                message.Read(reader);
            }
            return message;
        }
    }
}
