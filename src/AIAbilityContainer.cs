/*
 * Holds an AI entity's pending abilities to activate and its currently active ability; Reset
 * empties the list and clears the active ability so the container can be reused.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class AIAbilityContainer
    {
        private const int kExpectedAbilitiesPerEntity = 5;
        public readonly Collection<AIManagedAbility> AbilitiesToActivate = new Collection<AIManagedAbility>(kExpectedAbilitiesPerEntity);

        public AbilityAttributes ActiveAbility;

        public void Reset()
        {
            AbilitiesToActivate.Clear();
            ActiveAbility = null;
        }
    }
}
