// Stands in for the absent engine: marks a list of asset bundles to preload (host only).
using System;

namespace Carbon.Modding
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class StreamableAssetPackageAttribute : Attribute
    {
    }
}
