/*
 * Keyed collection that indexes abilities by the AbilityAttributes they hold, so an ability can be
 * looked up by its attributes.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class AbilityCollection<TAbility> : KeyedCollection<AbilityAttributes, TAbility> where TAbility : IKeyedAbility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override AbilityAttributes GetKeyForItem(TAbility item)
        {
            return item.Attributes;
        }
    }
}
