using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Names one entity registry: a commander's registries are looked up by this key, and actions
    /// and requirements refer to a registry through it.
    /// </summary>
    [AttributeType]
    public sealed class EntityRegistryKeyAttributes : ObjectBase
    {
    }
}
