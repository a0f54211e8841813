using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public sealed class RepulsorProcessor : SimProcessorBase
    {
        Real mCurrentTime;
        readonly Real mDeltaTime;

        EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        readonly Action<Entity<Sim>, IConsistencyRecord> mProcessRepulsorDelegate;

        #region // Processer Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.GetEventBroadcaster()?.Subscribe<WeaponHitEvent>(WeaponHitEventHandler);
            entityProcess.GetEventBroadcaster()?.Subscribe<AbilityHitEvent>(AbilityHitEventHandler);
            mEntityProcess = entityProcess;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.GetEventBroadcaster()?.Unsubscribe<WeaponHitEvent>(WeaponHitEventHandler);
            entityProcess.GetEventBroadcaster()?.Unsubscribe<AbilityHitEvent>(AbilityHitEventHandler);
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            mCurrentTime = entityProcess.GetSimAttributes().CurrentSimTime;
            entityProcess.ForEach(mProcessRepulsorDelegate);
        }

        #endregion // Processer Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessRepulsor(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            if (!entity.IsAlive || entity.HasComponent<DeactivatedComponent>())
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
            if (!ev.Entity.IsAlive || !ev.Entity.HasComponent<RepulsorComponent>())
            {
                return;
            }

            // Hit handlers stamp the hit with the time of the last processed tick, not with the
            // event's own time.
            OnHit(ev.Weapon.Owner, ev.Entity, mCurrentTime);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AbilityHitEventHandler(AbilityHitEvent ev)
        {
            if (!ev.Entity.IsAlive || !ev.Entity.HasComponent<RepulsorComponent>())
            {
                return;
            }

            OnHit(ev.Ability.Owner, ev.Entity, mCurrentTime);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnHit(Entity<Sim> sourceEntity, Entity<Sim> targetEntity, Real currentTime)
        {
            var repulsorComponent = targetEntity.GetComponentUnchecked<RepulsorComponent>();

            repulsorComponent.LastDamageTime = currentTime;

            AddOrUpdateRepulsorSource(repulsorComponent, new RepulsorSource(sourceEntity.GetWorldPosition().XZ(), currentTime));
            CalculateRepulsorDirection(targetEntity, repulsorComponent, currentTime);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddOrUpdateRepulsorSource(RepulsorComponent repulsor, RepulsorSource source)
        {
            // RepulsorSource equality is used to find an existing entry; a match has its timestamp
            // refreshed instead of being added again.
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
            // Sources are removed once they are REPULSION_TIMEOUT_INTERVAL old or older.
            repulsor.Sources.RemoveAll((source) => currentTime - source.Timestamp >= GameConstants.REPULSION_TIMEOUT_INTERVAL);

            var direction = Vector2.Zero;
            foreach (var sourceOfDamage in repulsor.Sources)
            {
                var targetPos = entity.GetWorldPosition().XZ();
                var sourcePos = sourceOfDamage.Source;
                var difference = targetPos - sourcePos;
                direction += difference;
            }

            // When the sum is near zero, because no sources remain or the pushes cancel out, the
            // previous direction is kept.
            if (direction.SqrMagnitude() > Vector2.Epsilon)
            {
                repulsor.Direction = direction.Normalized;
            }
        }

        #endregion // Helper Functions //
    }
}
