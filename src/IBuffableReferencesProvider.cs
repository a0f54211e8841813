/*
 * Fills a caller-supplied set with the objects a provider exposes to buffs.
 */
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    public interface IBuffableReferencesProvider
    {
        void GetBuffableReferences(BBIHashSet<Carbon.Attributes.ObjectBase> scratchpad);
    }
}
