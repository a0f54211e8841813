// Stands in for the absent engine: pooling markers.
namespace Carbon.Core.Pooling
{
    using System;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class PooledTypeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class AllocationFreeTypeAttribute : Attribute
    {
    }
}
