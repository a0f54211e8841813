#region Using Directives

using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

#endregion // Using Directives

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled goal that attacks one target: the weapons of the entity target it for as long as the
    /// goal lasts, the entity gets in range of it when no weapon reaches it, and the goal is over
    /// once the target is dead or gone.
    /// </summary>
    public sealed class AttackGoal : PooledGoalBase<AttackGoal>
    {
        /// <summary>
        /// Tick asserts that the goal never holds more than this many targets; the code reads only
        /// mTargets[0].
        /// </summary>
        const int   kExpectedMaxTargets = 1;

        readonly Collection<Target<Sim>>    mTargets = new Collection<Target<Sim>>( kExpectedMaxTargets );
        StickyTargetingPolicy               mStickyTargetingPolicy;


        [MethodImpl( MethodImplOptions.NoInlining )]
        public static AttackGoal Reserve(
            Target<Sim>             target,
            StickyTargetingPolicy   stickyTargetingPolicy,
            Action<Entity<Sim>, GoalResult> onExitingCallback = null )
        {
            AttackGoal attackGoal =     Reserve( onExitingCallback );

            attackGoal.mTargets.Add( target );
            attackGoal.mStickyTargetingPolicy =   stickyTargetingPolicy;
            return attackGoal;
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnPoolObjectReleased()
        {
            // The base release runs first, then the policy and targets are reset. OnlyIfInRange is
            // the default sticky targeting policy.
            base.OnPoolObjectReleased();

            mStickyTargetingPolicy =   StickyTargetingPolicy.OnlyIfInRange;
            mTargets.Clear();
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public override int GetChecksum()
        {
            return mTargets.GetChecksum() ^
                mStickyTargetingPolicy.GetHashCode();
        }


        /// <summary>
        /// Whether the entity is done with an attack on the target: it has no attack goal on it,
        /// active or queued.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool DidEntityCompleteAttackGoal( Entity<Sim> entity, Target<Sim> target )
        {
            GoalsComponent  goalsComponent =    entity.IsAlive ? entity.GetComponent<GoalsComponent>() : null;
            if( goalsComponent == null )
            {
                return true;
            }

            foreach( GoalBase goal in goalsComponent.ActiveGoalStack )
            {
                if( goal is AttackGoal attackGoal && attackGoal.mTargets.Contains( target ) )
                {
                    return false;
                }
            }

            foreach( GoalBase goal in goalsComponent.PendingGoalQueue )
            {
                if( goal is AttackGoal attackGoal && attackGoal.mTargets.Contains( target ) )
                {
                    return false;
                }
            }

            return true;
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void Enter( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            // The entity's weapons target the goal's targets while the goal lasts; OnExit gives
            // them back their default targeting, and the two must stay paired.
            WeaponTargetingRequestHelper.RequestTargetFromCollectionTargetingState( entity, mTargets, mStickyTargetingPolicy, entityProcess );
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnExit( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            // The weapons go back to their idle targeting once the attack is over.
            if( entity.IsAlive )
            {
                WeaponTargetingRequestHelper.RequestDefaultTargetingState( entity, TargetingRequestType.Idle, entityProcess );
            }
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void ExitSubGoal( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            // The entity is back from getting in range; the attack goes on from the next tick.
            base.ExitSubGoal( entity, entityProcess );
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void Tick( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            // The targeting state must be in place before ChooseBehaviour, which reads what the
            // weapons target.
            SetTargetingState( entity, entityProcess );

            // Too many targets per goal leads to unreadable, overly complex logic. Issue goals one at a time to avoid it. 
            System.Diagnostics.Debug.Assert( mTargets.Count <= kExpectedMaxTargets );

            ChooseBehaviour( entity, entityProcess );
        }


        /// <summary>
        /// A weapon of the entity whose targeting was changed since (by another request) targets
        /// the goal's targets again.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        void SetTargetingState( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            WeaponEntityArray<Sim>  weaponEntityArray =     entity.GetComponent<WeaponEntityArray<Sim>>();
            if( weaponEntityArray == null )
            {
                return;
            }

            foreach( WeaponEntityArrayItem<Sim> item in weaponEntityArray.AllWeapons )
            {
                TargetingStateMachine   targetingStateMachine =     item.WeaponEntity.GetComponent<TargetingStateMachine>();
                if( targetingStateMachine != null && !( targetingStateMachine.CurrentState is TargetFromCollectionTargetingState ) )
                {
                    WeaponTargetingRequestHelper.RequestTargetFromCollectionTargetingState( item.WeaponEntity, mTargets, mStickyTargetingPolicy, entityProcess );
                }
            }
        }


        /// <summary>
        /// The attack behaviour: done once the target is dead or gone; getting in range while no
        /// weapon reaches the target; firing (the weapons do that) while one does.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        void ChooseBehaviour( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            // Assumes one target exists; an empty target list ends the goal.
            Target<Sim>     target =    mTargets.Count > 0 ? mTargets[ 0 ] : Target<Sim>.None;
            if( !target.TargetIsValid || ( target.UseTargetEntity && ( !target.TargetEntity.IsAlive || VitalsProcessor.IsFlaggedForDeletion( target.TargetEntity ) ) ) )
            {
                GoalsProcessor.SignalCurrentGoalToExit( entity );
                return;
            }

            // An entity without an enabled weapon cannot attack; the goal ends.
            WeaponIsEnabledPredicate    weaponPredicate =   new WeaponIsEnabledPredicate();
            if( !HasEnabledWeapon( entity ) )
            {
                GoalsProcessor.SignalCurrentGoalToExit( entity );
                return;
            }

            if( AttackHelper.TargetInRangeOfWeapons( entity, target, weaponPredicate ) )
            {
                return;
            }

            // No weapon reaches the target: the entity gets in range of it first, between the
            // ranges of its weapons; the attack goes on once the subgoal is over.
            Real    minRange =  AttackHelper.GetMinWeaponRange( entity, weaponPredicate );
            Real    maxRange =  AttackHelper.GetMaxWeaponRange( entity, weaponPredicate );
            PushSubGoal( entity, GetInRangeGoal.ReserveWithRange( target, minRange, maxRange ) );
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        static bool HasEnabledWeapon( Entity<Sim> entity )
        {
            WeaponEntityArray<Sim>  weaponEntityArray =     entity.GetComponent<WeaponEntityArray<Sim>>();
            if( weaponEntityArray == null )
            {
                return false;
            }

            WeaponIsEnabledPredicate    weaponPredicate =   new WeaponIsEnabledPredicate();
            foreach( WeaponEntityArrayItem<Sim> item in weaponEntityArray.PermanentWeapons )
            {
                if( weaponPredicate.Invoke( item.WeaponEntity ) )
                {
                    return true;
                }
            }

            return false;
        }
    }
}
