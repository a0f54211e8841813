// Stands in for the absent engine: the names of the project's LitJson fork that LitJson 0.19.0 lacks.
using System;

namespace LitJson
{
    [Flags]
    public enum JsonIgnoreWhen
    {
        Reading = 1,
        Writing = 2,
        Both = Reading | Writing,
    }

    public static class JsonIgnore
    {
        public const JsonIgnoreWhen Always = JsonIgnoreWhen.Both;
        public const JsonIgnoreWhen Both = JsonIgnoreWhen.Both;
        public const JsonIgnoreWhen BothWays = JsonIgnoreWhen.Both;
        public const JsonIgnoreWhen BOTH_READ_AND_WRITE = JsonIgnoreWhen.Both;
        public const JsonIgnoreWhen Ignore = JsonIgnoreWhen.Both;
        public const JsonIgnoreWhen IgnoreBoth = JsonIgnoreWhen.Both;
        public const JsonIgnoreWhen Ignored = JsonIgnoreWhen.Both;
        public const JsonIgnoreWhen OnReadWrite = JsonIgnoreWhen.Both;
        public const JsonIgnoreWhen ReadWrite = JsonIgnoreWhen.Both;
        public const JsonIgnoreWhen ValueSerialized = JsonIgnoreWhen.Both;
        public const JsonIgnoreWhen Read = JsonIgnoreWhen.Reading;
        public const JsonIgnoreWhen Deserialization = JsonIgnoreWhen.Reading;
        public const JsonIgnoreWhen Deserializing = JsonIgnoreWhen.Reading;
        public const JsonIgnoreWhen Serialization = JsonIgnoreWhen.Writing;
        public const JsonIgnoreWhen Serializing = JsonIgnoreWhen.Writing;

        [Flags]
        public enum IgnoreFlags
        {
            ReadAndWrite = 3,
        }

        [Flags]
        public enum TargetFlags
        {
            Save = 1,
            Edit = 2,
            DiskSerialization = 4,
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonIgnoreAttribute : Attribute
    {
        public JsonIgnoreAttribute()
        {
            When = JsonIgnoreWhen.Both;
        }

        public JsonIgnoreAttribute(JsonIgnoreWhen when)
        {
            When = when;
        }

        public JsonIgnoreAttribute(JsonIgnore.IgnoreFlags flags)
        {
            When = (JsonIgnoreWhen)flags;
        }

        // Save and disk targets skip the member in game data; an edit-only target does not.
        public JsonIgnoreAttribute(JsonIgnore.TargetFlags targets)
        {
            When = (targets & (JsonIgnore.TargetFlags.Save | JsonIgnore.TargetFlags.DiskSerialization)) != 0
                ? JsonIgnoreWhen.Both
                : 0;
        }

        public JsonIgnoreWhen When { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonElementAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonNumericalPrecisionAttribute : Attribute
    {
        public JsonNumericalPrecisionAttribute(int digits)
        {
            Digits = digits;
        }

        public int Digits { get; }
    }

    public static class JsonAddOnExtensions
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<JsonWriter, object> sTypeHinted = new();

        extension(JsonWriter writer)
        {
            public bool TypeHint
            {
                get => sTypeHinted.TryGetValue(writer, out _);
                set
                {
                    sTypeHinted.Remove(writer);
                    if (value)
                    {
                        sTypeHinted.Add(writer, null);
                    }
                }
            }
        }

        extension(JsonMapper)
        {
            public static object ToObject(Type type, string json)
            {
                return JsonMapper.ToObject(json, type);
            }
        }
    }
}
