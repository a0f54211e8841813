// Stands in for the absent engine: marks a property that names asset packages to stream in.
using System;

namespace Carbon.Modding
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class StreamableAssetPackageAttribute : Attribute
    {
    }
}
