/*
 * Holds one ability command: the issuing commander, the ability, its casters and targets, how it
 * is queued, and callbacks for when the order is initialised and fulfilled.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class AbilityCommandRecord
    {
        public Entity<Sim> IssuingCommander;
        public AbilityAttributes Ability;
        /// <summary>
        /// Both lists are readonly and made once in the constructor, so callers change their
        /// contents, never the lists themselves.
        /// </summary>
        public readonly Collection<Entity<Sim>> CasterEntities;
        public readonly Collection<Target<Sim>> Targets;
        public OrderQueueOption QueueOption;
        public AbilityOrderInitialisedDelegate OnAbilityOrderInitialised;
        public AbilityOrderFulfilledDelegate OnAbilityOrderFulfilled;

        public AbilityCommandRecord()
        {
            CasterEntities = new Collection<Entity<Sim>>();
            Targets = new Collection<Target<Sim>>(AbilityOrderBase.kMaxTargetsPerAbilityOrder);
        }
    }
}
