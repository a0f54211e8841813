// Stands in for the absent engine: markers read by the engine's code generators for exported and replicated state.
using System;

namespace Carbon.Core.Header
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public Type[] Dependecies { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ReplicateAttribute : Attribute
    {
    }
}
