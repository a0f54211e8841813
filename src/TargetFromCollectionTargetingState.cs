using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Service;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class TargetFromCollectionTargetingState : PooledTargetingStateBase<TargetFromCollectionTargetingState>
    {
        #region Fields
        
        private const int kExpectedMaxTargets = 1;
        private readonly Collection<Target<Sim>> mTargetCollection;
        private StickyTargetingPolicy mStickyTargetingPolicy;
        private const bool kIncludeTemporaryWeapons = true;
        #endregion Fields

        #region State Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Target<Sim> target, StickyTargetingPolicy stickyTargetingPolicy)
        {
            mTargetCollection.Clear();
            mTargetCollection.Add(target);
			
            mStickyTargetingPolicy = stickyTargetingPolicy;
        }
		
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Collection<Target<Sim>> targets, StickyTargetingPolicy stickyTargetingPolicy)
        {
            mTargetCollection.Clear();
            mTargetCollection.AddRange(targets);
			
            mStickyTargetingPolicy = stickyTargetingPolicy;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            mTargetCollection.Clear();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetType()
        {
            return typeof(TargetFromCollectionTargetingState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum()
        {
            return GetType().GetHashCode() + ((ushort) mStickyTargetingPolicy << 16);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TargetCandidates Enter(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            LogChannel.Logger.Info("Entering {0}", nameof(TargetFromCollectionTargetingState));
            
            TargetCandidates targetCandidates = ValidateAndUpdateTargets(entity, payload);
            
            return targetCandidates;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TargetCandidates Exit(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            LogChannel.Logger.Info("Exiting {0}", nameof(TargetFromCollectionTargetingState));
            return TargetCandidates.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TargetCandidates Tick(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
    #if CARBON_PROFILER
            ScopeBasedProfiler<SimProfilerCategory> profiler = payload.Profiler;
            profiler.Start(SimProfilerCategory.TargetingSM_ValidateAndUpdateTargets);
    #endif

            TargetCandidates targetCandidates = ValidateAndUpdateTargets(entity, payload);
            
    #if CARBON_PROFILER
            profiler.Stop(SimProfilerCategory.TargetingSM_ValidateAndUpdateTargets);
    #endif
            
            return targetCandidates;
        }

        #endregion

        #region Helper Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private TargetCandidates ValidateAndUpdateTargets(Entity<Sim> targetingEntity, TargetingStateMachinePayload payload)
        {
            ScopeBasedProfiler<SimProfilerCategory> profiler = payload.Profiler;

            ProtectedEntityLookup protectedEntityLookup = this.SimGame.SimContext.Manager.EntityContext.ProtectedEntityLookup;
            TargetFilterAttributes targetFilterAttributes = targetingEntity.GetComponent<TargetingAttributeComponent>().TargetFilterAttributes;
            Target<Sim> attackTarget = Target<Sim>.None;
            Fixed64 minDistance = Fixed64.MaxValue;

            byte minTargetPriority = byte.MaxValue; // Note: priority 0 is highest
            for (int index = 0; index < mTargetCollection.Count; index++)
            {
                Target<Sim> target = mTargetCollection[index];
                
                Entity<Sim> targetEntity = target.GetEntity(protectedEntityLookup);
                if (targetEntity.IsEmpty())
                {
                    LogChannel.Logger.Warn(
                        "{0}'s target at {1} was already released! Removing from saved targets!",
                        targetingEntity, index);
                    mTargetCollection.RemoveAt(index);
                    --index;
                    continue;
                }
                
                TargetingUtils.ConstructTargetFilterContext(targetingEntity, targetEntity, attackTarget,
                    targetFilterAttributes, false, out GridCell<Sim> targetingEntityGridCell, out _, 
                    out bool targetIsAttackable, out bool alternateTargetInRange, out _, 
                    out Fixed64 targetDistanceSq);
                
                if (targetIsAttackable && alternateTargetInRange && targetDistanceSq <= minDistance)
                {
                    minDistance = targetDistanceSq;
                    attackTarget = target;
    #if DEBUG
                    LogChannel.Logger.Assert(targetEntity.HasComponent<HealthComponent>() || targetEntity.HasComponent<ShieldComponent>(), 
                        "Attackable entity needs HealthComponent or ShieldComponent! Target: {0}, target {1}", targetEntity, index);
    #endif
                }
                
                if (mStickyTargetingPolicy == StickyTargetingPolicy.IterateUntilValid)
                {
                    mTargetCollection.RemoveAt(index);
                    --index;
                }
            }

            Target<Sim> moveTarget = Target<Sim>.None;
            // We have a valid attack target, let's keep it!
            if (!attackTarget.IsEmpty())
            {
                return new TargetCandidates(attackTarget, true, attackTarget);
            } 
            // No attack target! But wait, we do have move targets! Let's use the last one in the collection and find
            // an attack target with it!
            else if (mTargetCollection.Count > 0)
            {
                moveTarget = mTargetCollection[mTargetCollection.Count - 1];
				
    #if CARBON_PROFILER
                profiler.Start(SimProfilerCategory.TargetingSM_ValidateAndUpdateTargets__ValidateCurrentAttackTarget);
    #endif
				
                bool validAttackTarget = this.ValidateCurrentAttackTarget(targetingEntity, moveTarget,
                    targetFilterAttributes, profiler,
                    out bool inRange);
				
    #if CARBON_PROFILER
                profiler.Stop(SimProfilerCategory.TargetingSM_ValidateAndUpdateTargets__ValidateCurrentAttackTarget);
    #endif
				
                if (validAttackTarget)
                {
                    return new TargetCandidates(moveTarget, inRange, moveTarget);
                }
                else
                {
                    if (mStickyTargetingPolicy == StickyTargetingPolicy.IterateUntilValid)
                    {
                        mTargetCollection.RemoveAt(mTargetCollection.Count - 1);
                    }
					
                    Target<Sim> validTarget = this.GetNextBestTargetFromCollection(targetingEntity,
                        targetFilterAttributes, minTargetPriority, profiler);
					
                    if (!validTarget.IsEmpty())
                    {
                        return new TargetCandidates(validTarget, true, moveTarget);
                    }
                }
            }
            // No move targets and no attack target! We need to find one
            else
            {
    #if CARBON_PROFILER
                profiler.Start(
                    SimProfilerCategory.TargetingSM_ValidateAndUpdateTargets__GetNextBestTargetFromCollection);
    #endif
				
                Target<Sim> validTarget = this.GetNextBestTargetFromCollection(targetingEntity, targetFilterAttributes,
                    minTargetPriority, profiler);
				
    #if CARBON_PROFILER
                profiler.Stop(
                    SimProfilerCategory.TargetingSM_ValidateAndUpdateTargets__GetNextBestTargetFromCollection);
    #endif
				
                if (!validTarget.IsEmpty())
                {
                    return new TargetCandidates(validTarget, true, validTarget);
                }
            }

            // Neither a move target or an attack target could be found... Let the SM know!
            return new TargetCandidates(Target<Sim>.None, false, Target<Sim>.None);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateCurrentAttackTarget(
            Entity<Sim> targetingEntity,
            Target<Sim> attackTarget,
            TargetFilterAttributes targetFilterAttributes,
            ScopeBasedProfiler<SimProfilerCategory> profiler, 
	        // Out value that is only valid if return value is true
            out bool inRange)
        {
            inRange = false;
            
            ProtectedEntityLookup protectedEntityLookup = this.SimGame.SimContext.Manager.EntityContext.ProtectedEntityLookup;
            
            Entity<Sim> targetEntity = attackTarget.GetEntity(protectedEntityLookup);
            if (targetEntity.IsEmpty())
            {
                return false;
            }
            
    #if CARBON_PROFILER
            profiler.Start(SimProfilerCategory.TargetingSM_ValidateCurrentAttackTarget__ConstructTargetFilterContext);
    #endif
            
            TargetingUtils.ConstructTargetFilterContext(targetingEntity, targetEntity, attackTarget,
                targetFilterAttributes, kIncludeTemporaryWeapons, out GridCell<Sim> targetingEntityGridCell,
                out GridCell<Sim> targetGridCell, out bool targetIsAttackable, out bool alternateTargetInRange,
                out _, out _);
            
    #if CARBON_PROFILER
            profiler.Stop(SimProfilerCategory.TargetingSM_ValidateCurrentAttackTarget__ConstructTargetFilterContext);
    #endif

            inRange = alternateTargetInRange;
            
            return targetIsAttackable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Target<Sim> GetNextBestTargetFromCollection(
            Entity<Sim> targetingEntity,
            TargetFilterAttributes targetFilterAttributes,
            byte minTargetPriority,
            ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            ProtectedEntityLookup protectedEntityLookup = this.SimGame.SimContext.Manager.EntityContext.ProtectedEntityLookup;
            Target<Sim> validTarget = Target<Sim>.None;
            for (int index = 0; index < mTargetCollection.Count; ++index)
            {
                Target<Sim> target = mTargetCollection[index];
                Entity<Sim> targetEntity = target.GetEntity(protectedEntityLookup);
                if (targetEntity.IsEmpty())
                {
                    continue;
                }
                
                // Early exit check (matters because this is a hot function)
                // Casting the target's Entity type to the attacking entity's Entity type, so that we can use
                //  AttackerComponent to do a sanity check and an early out if there's no active weapon to filter with.
                Entity<Sim> autoTargettingEntity = targetingEntity.ChangeSet.EntityManager.EntityContext.On(targetingEntity.Type);
                AttackerComponent attackerComponent = autoTargettingEntity.GetComponent<AttackerComponent>();
                if(attackerComponent == null || !attackerComponent.HasActiveWeapon()) {
                    return validTarget;
                }
                
    #if CARBON_PROFILER
                profiler.Start(SimProfilerCategory.TargetingSM__ConstructTargetFilterContext);
    #endif
                target = mTargetCollection[index];
                TargetingUtils.ConstructTargetFilterContext(targetingEntity, targetEntity, validTarget,
                    targetFilterAttributes, kIncludeTemporaryWeapons, out GridCell<Sim> targetingEntityGridCell,
                    out _, out bool targetIsAttackable, out _, out _, out _);

    #if CARBON_PROFILER
                profiler.Stop(SimProfilerCategory.TargetingSM__ConstructTargetFilterContext);
    #endif

                if (targetIsAttackable)
                {
                    validTarget = target;
                    return validTarget;
                }
            }
            return validTarget;
        }

        #endregion
    }
}
