// Stands in for the absent engine: writes whole objects. A stream-serializable object goes as its type
// name and its own bytes, an array as a count and its elements, anything else as a JSON string of its
// public instance fields and properties (not its static ones, which may hold an instance of the same type).
using System;
using System.Text.Json;

namespace Carbon.Core.IO.Streams
{
    internal static class BinaryObjectSerializer
    {
        private static readonly JsonSerializerOptions sJsonOptions = new JsonSerializerOptions { IncludeFields = true };

        public static void Write(BinaryStreamWriter writer, object value)
        {
            if (value is IBinaryStreamSerializable serializable)
            {
                Type type = value.GetType();
                writer.WriteString(type.FullName + ", " + type.Assembly.GetName().Name);
                serializable.Write(writer);
            }
            else if (value is Array array)
            {
                writer.WriteInt32(array.Length);
                foreach (object element in array)
                {
                    Write(writer, element);
                }
            }
            else
            {
                writer.WriteString(JsonSerializer.Serialize(value, value.GetType(), sJsonOptions));
            }
        }

        public static object Read(BinaryStreamReader reader, Type type)
        {
            if (typeof(IBinaryStreamSerializable).IsAssignableFrom(type))
            {
                string typeName = reader.ReadString();
                Type actual = Type.GetType(typeName, true);
                if (!type.IsAssignableFrom(actual))
                {
                    throw new InvalidOperationException($"{actual} is not a {type}.");
                }
                var value = (IBinaryStreamSerializable)Activator.CreateInstance(actual, true);
                value.Read(reader);
                return value;
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                int count = reader.ReadInt32();
                if (count < 0 || count > reader.Length - reader.Position)
                {
                    throw new System.IO.InvalidDataException($"Invalid array length {count}.");
                }
                Array array = Array.CreateInstance(elementType, count);
                for (int i = 0; i < count; ++i)
                {
                    array.SetValue(Read(reader, elementType), i);
                }
                return array;
            }
            return JsonSerializer.Deserialize(reader.ReadString(), type, sJsonOptions);
        }
    }
}
