using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class TargetFromCollectionTargetingState : PooledTargetingStateBase<TargetFromCollectionTargetingState>
    {
        #region Fields
        
        private const int kExpectedMaxTargets = 1;
        private readonly Collection<Target<Sim>> mTargetCollection = new Collection<Target<Sim>>(kExpectedMaxTargets);
        private StickyTargetingPolicy mStickyTargetingPolicy;
        private const bool kIncludeTemporaryWeapons = true;

        /// <summary>
        /// The targets are asked for by name (an attack order), so the alliance between the
        /// commanders does not keep them from being attacked; the rest of the filter does.
        /// </summary>
        private const TargetRequirements kRequestedTargetRequirements = TargetRequirements.All & ~TargetRequirements.Alliance;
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
            return ReflectionTypeHelpers.GetType<TargetFromCollectionTargetingState>.kFullNameHashCode + ((ushort) mStickyTargetingPolicy << 16);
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

            TargetFilterAttributes targetFilterAttributes = payload.TargetingSM.Attributes?.TargetFilters;
            Target<Sim> attackTarget = Target<Sim>.None;
            Real minDistance = Real.MaxValue;

            byte minTargetPriority = byte.MaxValue; // Note: priority 0 is highest
            for (int index = 0; index < mTargetCollection.Count; index++)
            {
                Target<Sim> target = mTargetCollection[index];
                
                // Positions stay as move targets; an entity that is gone is dropped.
                if (!target.UseTargetEntity)
                {
                    continue;
                }

                Entity<Sim> targetEntity = target.TargetEntity;
                if (!targetEntity.IsAlive)
                {
                    LogChannel.Logger.Warn(
                        "{0}'s target at {1} was already released! Removing from saved targets!",
                        targetingEntity, index);
                    mTargetCollection.RemoveAt(index);
                    --index;
                    continue;
                }
                
                TargetHelper<Sim>.ConstructTargetFilterContext(targetingEntity, targetEntity,
                    targetFilterAttributes, kRequestedTargetRequirements, 
                    out bool targetIsAttackable, out bool alternateTargetInRange, 
                    out Real targetDistanceSq);
                
                if (targetIsAttackable && alternateTargetInRange && targetDistanceSq <= minDistance)
                {
                    minDistance = targetDistanceSq;
                    attackTarget = target;
                }
            }

            Target<Sim> moveTarget = Target<Sim>.None;
            // We have a valid attack target, let's keep it!
            if (attackTarget.TargetIsValid)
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
				
                // A sticky target held only while in range is dropped once it leaves range.
                if (validAttackTarget && (inRange || mStickyTargetingPolicy == StickyTargetingPolicy.AtAnyRange))
                {
                    return new TargetCandidates(moveTarget, inRange, moveTarget);
                }
                else
                {
                    if (mStickyTargetingPolicy == StickyTargetingPolicy.OnlyIfInRange && validAttackTarget)
                    {
                        mTargetCollection.RemoveAt(mTargetCollection.Count - 1);
                    }
					
                    Target<Sim> validTarget = this.GetNextBestTargetFromCollection(targetingEntity,
                        targetFilterAttributes, minTargetPriority, profiler);
					
                    if (validTarget.TargetIsValid)
                    {
                        return new TargetCandidates(validTarget, true, moveTarget);
                    }

                    // A position to move to is still a move target.
                    if (!moveTarget.UseTargetEntity)
                    {
                        return new TargetCandidates(Target<Sim>.None, false, moveTarget);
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
				
                if (validTarget.TargetIsValid)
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
            
            if (!attackTarget.TargetIsValid || !attackTarget.UseTargetEntity || !attackTarget.TargetEntity.IsAlive)
            {
                return false;
            }

            Entity<Sim> targetEntity = attackTarget.TargetEntity;
            
    #if CARBON_PROFILER
            profiler.Start(SimProfilerCategory.TargetingSM_ValidateCurrentAttackTarget__ConstructTargetFilterContext);
    #endif
            
            TargetHelper<Sim>.ConstructTargetFilterContext(targetingEntity, targetEntity,
                targetFilterAttributes, kRequestedTargetRequirements, out bool targetIsAttackable, out bool alternateTargetInRange,
                out _);
            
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
            Target<Sim> validTarget = Target<Sim>.None;
            for (int index = 0; index < mTargetCollection.Count; ++index)
            {
                Target<Sim> target = mTargetCollection[index];
                if (!target.UseTargetEntity || !target.TargetEntity.IsAlive)
                {
                    continue;
                }
                
                // Early exit check (matters because this is a hot function)
                // A weapon that cannot fire has no target to pick.
                Weapon weapon = targetingEntity.GetComponent<Weapon>();
                if(weapon != null && !weapon.IsEnabled()) {
                    return validTarget;
                }
                
    #if CARBON_PROFILER
                profiler.Start(SimProfilerCategory.TargetingSM__ConstructTargetFilterContext);
    #endif
                TargetHelper<Sim>.ConstructTargetFilterContext(targetingEntity, target.TargetEntity,
                    targetFilterAttributes, kRequestedTargetRequirements, out bool targetIsAttackable, out bool targetInRange, out _);

    #if CARBON_PROFILER
                profiler.Stop(SimProfilerCategory.TargetingSM__ConstructTargetFilterContext);
    #endif

                if (targetIsAttackable && targetInRange)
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
