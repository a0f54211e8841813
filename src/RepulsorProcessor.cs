/*
 * Works out, for each entity with a RepulsorComponent, a unit direction that points away from the
 * recent sources of hits on it. Weapon and ability hit events stamp the hit time, record the
 * attacker's ground position and recompute the direction at once. DoProcess updates the simulation
 * time each frame and recomputes every live, unsuspended repulsor, so that expired sources drop
 * out. The hit handlers use the time stored by the latest DoProcess.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public sealed class RepulsorProcessor : SimProcessorBase
    {
        /// <summary>
        /// Simulation time in seconds. It is set at the start of each DoProcess and read by
        /// ProcessRepulsor and both hit handlers.
        /// </summary>
        Real mCurrentTime;
        readonly Real mDeltaTime;

        EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// Bound once in the constructor, so the loop does not build a new delegate from the method
        /// group for every entity.
        /// </summary>
        readonly Action<Entity<Sim>, IConsistencyRecord> mProcessRepulsorDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RepulsorProcessor()
        {
            mProcessRepulsorDelegate = ProcessRepulsor;
        }

        #region // Processer Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.AddHandler<WeaponHitEvent>(WeaponHitEventHandler);
            entityProcess.AddHandler<AbilityHitEvent>(AbilityHitEventHandler);
            mEntityProcess = entityProcess;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<WeaponHitEvent>(WeaponHitEventHandler);
            entityProcess.RemoveHandler<AbilityHitEvent>(AbilityHitEventHandler);
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The simulation's time in seconds: the frame being run (its head) over the tick rate.
            var simulation = (Sim.Simulation)entityProcess;
            // Example: at absolute tick 300 with 30 ticks per second, the time is 10.
            mCurrentTime = (Real)simulation.SimHead.Absolute / simulation.TicksPerSecond;
            foreach (var entity in entityProcess.EntitySystem.Query().HasAll<RepulsorComponent>())
            {
                mProcessRepulsorDelegate(entity, consistencyRecord);
            }
        }

        #endregion // Processer Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessRepulsor(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // Dead or suspended entities are skipped, keeping their stored direction and any
            // expired sources until a later pass handles them.
            if (!entity.IsAlive || entity.HasComponent<SuspendedFlag>())
            {
                return;
            }

            var repulsor = entity.GetComponentUnchecked<RepulsorComponent>();
            CalculateRepulsorDirection(entity, repulsor, mCurrentTime);
        }

        #region // Helper Functions //

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WeaponHitEventHandler(WeaponHitEvent ev)
        {
            // Hits on targets that are dead or have no RepulsorComponent are ignored; OnHit relies
            // on this check before its unchecked component read.
            var target = ev.Record.Target.TargetEntity;
            if (!target.IsAlive || !target.HasComponent<RepulsorComponent>())
            {
                return;
            }

            OnHit(ev.Record.SourceEntity, target, mCurrentTime);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AbilityHitEventHandler(AbilityHitEvent ev)
        {
            if (!ev.Payload.Target.IsAlive || !ev.Payload.Target.HasComponent<RepulsorComponent>())
            {
                return;
            }

            // The ability payload's Source is treated as the attacker in the same way as a weapon
            // hit's SourceEntity.
            OnHit(ev.Payload.Source, ev.Payload.Target, mCurrentTime);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnHit(Entity<Sim> sourceEntity, Entity<Sim> targetEntity, Real currentTime)
        {
            var repulsorComponent = targetEntity.GetComponentUnchecked<RepulsorComponent>();

            // Stamps the hit time; the source added next carries the same stamp.
            repulsorComponent.LastDamageTime = currentTime;

            // The source is built from the attacker's XZ position at the moment of the hit and
            // stamped with the current time.
            AddOrUpdateRepulsorSource(repulsorComponent, new RepulsorSource { Source = Target<Sim>.Create(PositionComponent.GetPosition3(sourceEntity).XZ), Timestamp = currentTime });
            CalculateRepulsorDirection(targetEntity, repulsorComponent, currentTime);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddOrUpdateRepulsorSource(RepulsorComponent repulsor, RepulsorSource source)
        {
            // A source equal to an existing one, by RepulsorSource's own equality, replaces it in
            // place; any other source is appended.
            var index = repulsor.Sources.IndexOf(source);

            if (index == -1)
            {
                repulsor.Sources.Add(source);
            }
            else
            {
                repulsor.Sources[index] = source;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CalculateRepulsorDirection(Entity<Sim> entity, RepulsorComponent repulsor, Real currentTime)
        {
            // Sources at least REPULSION_TIMEOUT_INTERVAL old are removed first. Example: with an
            // interval of 2, a source stamped 7.5 is dropped at time 9.5 but kept at 9.4.
            repulsor.Sources.RemoveAll((source) => currentTime - source.Timestamp >= GameConstants.REPULSION_TIMEOUT_INTERVAL);

            var direction = Vector2.Zero;
            foreach (var sourceOfDamage in repulsor.Sources)
            {
                // Each term points from a source to the entity, so the sum points away from the
                // sources; a nearer source gives a shorter vector and so weighs less. Example:
                // with the entity at (0, 0) and sources at (3, 0) and (0, -4), the terms (-3, 0)
                // and (0, 4) sum to (-3, 4), which normalizes to (-0.6, 0.8).
                var targetPos = PositionComponent.GetPosition3(entity).XZ;
                var sourcePos = sourceOfDamage.Source.TargetPosition.XZ;
                var difference = targetPos - sourcePos;
                direction += difference;
            }

            // When the sum is zero, because no sources remain or the pushes cancel out, the
            // previous direction is kept.
            if (direction.LongEnough())
            {
                // Normalizing stores a direction of unit length, whatever the size of the sum.
                repulsor.Direction = direction.Normalized;
            }
        }

        #endregion // Helper Functions //
    }
}
