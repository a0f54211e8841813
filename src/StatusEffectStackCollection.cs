using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    /// <summary>
    /// The status effect stacks of an entity's StatusEffectComponent; its checksum is the
    /// collection's.
    /// </summary>
    public sealed class StatusEffectStackCollection : Collection<StatusEffectStack>
    {
    }
}
