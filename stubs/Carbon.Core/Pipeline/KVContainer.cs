// Stands in for the absent engine: a key-value container of named values (what a tech production
// hands the host about itself).
using System.Collections.Generic;

namespace Carbon.Core.Pipeline
{
    public interface IKVContainer
    {
        object this[string key] { get; set; }

        bool TryGetValue(string key, out object value);
    }

    public sealed class KVContainer : IKVContainer
    {
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        public object this[string key]
        {
            get => mValues.TryGetValue(key, out object value) ? value : null;
            set => mValues[key] = value;
        }

        public bool TryGetValue(string key, out object value) => mValues.TryGetValue(key, out value);
    }
}
