// Stands in for the absent engine: marks a property whose value the editor looks up in a model's transforms.
using System;

namespace Carbon.Core.Data
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssetTransformLookupAttribute : Attribute
    {
    }
}
