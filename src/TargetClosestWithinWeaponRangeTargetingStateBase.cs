using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Targeting that picks, among the entities its targeting entity's filter lets it attack, the
    /// closest one within the targeting weapon's range, and keeps it while it stays attackable and
    /// in range. Each state holds the target it picked for its own entity, so every entity gets a
    /// state of its own (from its targeting state provider). The derived states decide what they
    /// propose: the target to attack (CurrentTarget), or the same target to attack and move to
    /// (MoveTarget).
    /// </summary>
    public abstract class TargetClosestWithinWeaponRangeTargetingStateBase<TTargetingState> : TargetingStateBase
        where TTargetingState : TargetClosestWithinWeaponRangeTargetingStateBase<TTargetingState>
    {
        /// <summary>
        /// The closest target in range, to attack; None when there is none.
        /// </summary>
        protected TargetCandidates CurrentTarget = TargetCandidates.None;

        /// <summary>
        /// The same target, to attack and to move to.
        /// </summary>
        protected TargetCandidates MoveTarget = TargetCandidates.None;

        [Invasive]
        public sealed override Type GetType()
        {
            return typeof(TTargetingState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override int GetChecksum()
        {
            return CurrentTarget.AttackTarget.GetChecksum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
#pragma warning disable 618
        public sealed override TargetCandidates Enter(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            return OnEnter(entity, payload);
        }

        /// <summary>
        /// Every tick the search is entered again, so the target follows the entities as they
        /// move, come and go.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override TargetCandidates Tick(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            return OnEnter(entity, payload);
        }
#pragma warning restore 618

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override TargetCandidates Exit(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            CurrentTarget = TargetCandidates.None;
            MoveTarget = TargetCandidates.None;
            return TargetCandidates.None;
        }

        /// <summary>
        /// Finds the target: the one held is kept while it stays attackable and in range, else the
        /// closest attackable entity in range (the first found of equally close ones).
        /// </summary>
        [Invasive]
        [Obsolete("This method should only be called internally.")]
        protected virtual TargetCandidates OnEnter(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            TargetFilterAttributes targetFilterAttributes = payload.TargetingSM.Attributes?.TargetFilters;

            Target<Sim> heldTarget = CurrentTarget.AttackTarget;
            if (heldTarget.TargetIsValid && heldTarget.UseTargetEntity)
            {
                TargetHelper<Sim>.ConstructTargetFilterContext(entity, heldTarget.TargetEntity, targetFilterAttributes, TargetRequirements.All,
                    out bool heldIsAttackable, out bool heldInRange, out _);
                if (heldIsAttackable && heldInRange)
                {
                    return CurrentTarget;
                }
            }

            Target<Sim> closestTarget = Target<Sim>.None;
            Real closestDistanceSq = Real.MaxValue;
            if (payload.Entities != null)
            {
                foreach (Entity<Sim> candidate in payload.Entities.Query().HasAll<PositionComponent>())
                {
                    if (candidate == entity)
                    {
                        continue;
                    }

                    TargetHelper<Sim>.ConstructTargetFilterContext(entity, candidate, targetFilterAttributes, TargetRequirements.All,
                        out bool targetIsAttackable, out bool targetInRange, out Real targetDistanceSq);
                    if (targetIsAttackable && targetInRange && targetDistanceSq < closestDistanceSq)
                    {
                        closestDistanceSq = targetDistanceSq;
                        closestTarget = Target<Sim>.Create(candidate);
                    }
                }
            }

            CurrentTarget = closestTarget.TargetIsValid ? new TargetCandidates(closestTarget, true, Target<Sim>.None) : TargetCandidates.None;
            MoveTarget = TargetCandidates.From(closestTarget);
            return CurrentTarget;
        }
    }
}
