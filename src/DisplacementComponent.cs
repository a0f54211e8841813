/*
 * Pooled state of one push in progress: its duration limit, elapsed time, per-tick step, triggers,
 * creator and the entities already hit. Reserve sets everything except Creator and HitEntities.
 * StartDisplacementForEntity sets Creator right after Reserve, and HitEntities is emptied on
 * release so a reused component starts with no hits.
 */
namespace Carbon.Simulation
{
    using Carbon.Simulation.Data;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Numerics;
    using Carbon.Core.Numerics.Q64;
    using System.Runtime.CompilerServices;

    public class DisplacementComponent : PooledComponentBase<Sim, DisplacementComponent>
    {
        /// <summary>
        /// Starting capacity of HitEntities.
        /// </summary>
        private const int kExpectedMaxEntitesHit = 15;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            MaxDuration = Real.Zero;
            ElapsedTime = Real.Zero;
            DisplacementPerTick = Vector2.Zero;
            EventTriggers = null;
            HitEntities.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public static DisplacementComponent Reserve(Vector2 displacementPerTick, Real maxDuration, EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> eventTriggers, ActionStateContainer displacementStatusActionState)
        {
            var displacement = Reserve();
            displacement.ElapsedTime = Real.Zero;
            displacement.MaxDuration = maxDuration;
            displacement.DisplacementPerTick = displacementPerTick;
            displacement.EventTriggers = eventTriggers;
            displacement.DisplacementStatusActionState = displacementStatusActionState;

            return displacement;
        }

        /// <summary>
        /// Seconds the push may run; DisplacementMovementProcessor stops it once ElapsedTime
        /// reaches this value.
        /// </summary>
        public Real MaxDuration;

        public Real ElapsedTime;

        /// <summary>
        /// Added to the entity's 2D position once per tick while the push runs.
        /// </summary>
        public Vector2 DisplacementPerTick;
        
        public EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> EventTriggers;

        public ActionStateContainer DisplacementStatusActionState;

        /// <summary>
        /// Passed as the executing commander of every trigger the push fires.
        /// </summary>
        public Entity<Sim> Creator;

        public readonly Collection<Entity<Sim>> HitEntities = new Collection<Entity<Sim>>(kExpectedMaxEntitesHit);
    }
}
