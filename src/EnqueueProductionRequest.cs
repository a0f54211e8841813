/*
 * Mutable holder for one production order: who pays, which blueprint, how many, the candidate
 * producers and an optional action table.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class EnqueueProductionRequest
    {
        public Entity<Sim> PayerEntity;
        public readonly Collection<Entity<Sim>> ProducerCandidates;
        public EntityBlueprint BlueprintToProduce;
        public int AmountToProduce;
        public EventTriggerCollection<ProductionLoadoutAttributes.ProductionEventID, ProductionLoadoutAttributes.ProductionSimEventTrigger> ActionTable;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EnqueueProductionRequest()
        {
            ProducerCandidates = new Collection<Entity<Sim>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            // Only the candidate list is cleared; payer, blueprint, amount and action table keep
            // their values until the next caller overwrites them.
            ProducerCandidates.Clear();
        }
    }
}
