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
    /// Pooled goal that attacks one target and picks an attack behaviour from the strategies each
    /// tick.
    /// </summary>
    public sealed class AttackGoal : PooledGoalBase<AttackGoal>
    {
        /// <summary>
        /// Tick asserts that the goal never holds more than this many targets; the code reads only
        /// mTargets[0].
        /// </summary>
        const int   kExpectedMaxTargets = 1;

        readonly Collection<Target<Sim>>    mTargets;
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
            // The base release runs first, then the policy and targets are reset. Never is the
            // default sticky targeting policy.
            base.OnPoolObjectReleased();

            mStickyTargetingPolicy =   StickyTargetingPolicy.Never;
            mTargets.Clear();
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public override int GetChecksum()
        {
            return base.GetChecksum() ^
                mTargets.GetChecksum() ^
                mStickyTargetingPolicy.GetHashCode();
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void Enter( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            // Each target entity is acquired on entering the goal so it stays valid while
            // targeted; ExitSubGoal releases it, and the two must stay paired.
            foreach( Target<Sim> target in mTargets )
            {
                Entity<Sim> targetEntity =   target.Entity;

                if( targetEntity != null )
                {
                    targetEntity.Acquire();
                }
            }

            base.Enter( entity, entityProcess );
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void ExitSubGoal( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            // The targets are released only after the base exit, so the target entities stay valid
            // during the base exit logic.
            base.ExitSubGoal( entity, entityProcess );

            foreach( Target<Sim> target in mTargets )
            {
                Entity<Sim> targetEntity =   target.Entity;

                if( targetEntity != null )
                {
                    targetEntity.Release();
                }
            }
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void Tick( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            // The targeting state must be set before base.Tick and ChooseBehaviour, which reads it
            // back through TargetingStateKey.
            SetTargetingState( entity, entityProcess );

            base.Tick( entity, entityProcess );

            // Too many targets per goal leads to unreadable, overly complex logic. Issue goals one at a time to avoid it. 
            Carbon.Core.Contract.Assert( mTargets.Count <= kExpectedMaxTargets );

            ChooseBehaviour( entity, entityProcess );
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        void SetTargetingState( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            // Only way to currently overwrite focus target
            TargetingOverwriteStateKey.Instance.SetGoalState( this, ControlGroupGoalTargetingState.Idle );

            ControlGroupGoalTargetingState   targetingState;
            
            // Assumes one target exists; an empty target list throws here. An unknown target type
            // throws rather than leaving the state unset.
            switch( mTargets[ 0 ]._Type )
            {
                case TargetType.ControlGroupGoal:
                    targetingState =   ControlGroupGoalTargetingState.StickyTargeted;
                    break;

                case TargetType.FocusedEntity:
                    targetingState =   ControlGroupGoalTargetingState.FocusTargeted;
                    break;

                case TargetType.OpportunityEntity:
                    targetingState =   ControlGroupGoalTargetingState.OpportunityTargeted;
                    break;

                case TargetType.EntitySearch:
                case TargetType.FailedAcquire:
                    targetingState =   ControlGroupGoalTargetingState.Untargeted;
                    break;

                case TargetType.NexusEntity:
                    targetingState =   ControlGroupGoalTargetingState.StickyTargetStale;
                    break;

                default:
                    throw new EnumValueFallThroughException<TargetType>( mTargets[ 0 ]._Type );
            }

            TargetingStateKey.Instance.SetGoalState( this, targetingState );
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        void ChooseBehaviour( Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess )
        {
            Behaviour       bestBehaviour;
            // The last strategy that returns a behaviour wins, so the order of mAttackStrategies
            // decides the priority.
            AttackBehaviour bestBehaviourUnwrapped =   null;

            SupportingData  supportingData;
            // No entity collection or position is supplied; the strategies get the targeting
            // state, the time spent in it and the factories.
            supportingData.EntityCollection =       null;
            supportingData.Position =               Vector3.Zero;
            supportingData.TargetingState =         TargetingStateKey.Instance.GetGoalState( this );
            supportingData.TimeInTargetingState =   TimeInTargetingStateTrackingKey.Instance.GetGoalState( this );
            supportingData.GetGoal =                _GetMoveGoalFactory( entityProcess );
            supportingData.GetBehaviour =           _GetAttackBehaviourFactory( entityProcess );

            foreach( IAttackBehaviourStrategy   strategy in mAttackStrategies )
            {
                strategy.Goal =        this;
                strategy.SupportingFields =     supportingData;

                var result = ((AttackBehaviourStrategy)strategy).SelectAndApplyBestTargetingBehaviour( mTargets[ 0 ] );
                if( result!= null )
                {
                    bestBehaviourUnwrapped =    result;
                }
            }

            var runningBehaviour =          RunningBehaviourKey.Instance.GetGoalState( this );
            // Reference comparison: the same behaviour instance means nothing changed, so nothing
            // is rewrapped or reassigned.
            if( runningBehaviour == bestBehaviourUnwrapped )
            {
                return;
            }

            // When no strategy produced a behaviour, the running behaviour is left in place.
            if( bestBehaviourUnwrapped != null )
            {
                bestBehaviour =         bestBehaviourUnwrapped.Wrap();

                if( runningBehaviour is AttackBehaviour runningAttackBehaviour )
                {
                    // A target change is reported when the call type differs or the cached target
                    // position moved beyond epsilon. The event names the old target.
                    if( runningAttackBehaviour.IssuedCallType != bestBehaviourUnwrapped.IssuedCallType ||
                        !ValueWithEpsilon.Equals
                        (   runningAttackBehaviour.CachedTargetPositionInfo.LastTargetTransform.Translation,
                            bestBehaviourUnwrapped.CachedTargetPositionInfo.LastTargetTransform.Translation
                        )
                      )
                    {
                        var evnt =      AttackTargetChangedEvent<Sim>.GetEvent();
                        evnt.Goal =     this;
                        evnt.Source =   entity;
                        evnt.Target =   runningAttackBehaviour.TargetEntity;

                        entityProcess.QueueSimToSimEvent( evnt );
                    }
                }

                // Creates the running behaviour component on demand, so the first behaviour is
                // stored even for an entity that never had one.
                if( !entity.TryGetComponent( out RunningBehaviourKey.RunningBehaviourData runningBehaviourData ) )
                {
                    runningBehaviourData =  entity.Add< RunningBehaviourKey, RunningBehaviourKey.RunningBehaviourData >();
                }

                runningBehaviourData.Behaviour =   bestBehaviour;
            }
        }
    }
}
