/*
 * An event that carries one ability in a public field.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The AI cannot afford the ability that produces its units.
    /// </summary>
    public sealed class AITechProductionAbilityIncapableEvent : SynchronousEvent<AITechProductionAbilityIncapableEvent>
    {
        public AbilityAttributes Ability;

        public AITechProductionAbilityIncapableEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AITechProductionAbilityIncapableEvent(AbilityAttributes ability)
        {
            Ability = ability;
        }
    }
}
