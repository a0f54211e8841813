// Stands in for the absent engine: marks a field that a saved game stores, under a key and in a format;
// the stand-in saves nothing.
using System;

namespace Carbon.Core.Data
{
    public enum ConverterType
    {
        Json
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SaveDataAttribute : Attribute
    {
        public SaveDataAttribute(string key, ConverterType converter)
        {
        }
    }
}
