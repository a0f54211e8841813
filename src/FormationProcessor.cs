using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class FormationProcessor : SimProcessorBase
    {
        static readonly Name sActivationGroupsToArrangeLabel = new Name(typeof(FormationProcessor), nameof(mActivationGroupsToArrange));

        readonly Collection<Circle> mCircleScratchpad = new Collection<Circle>();
        readonly Collection<Entity<Sim>> mEntityScratchpad = new Collection<Entity<Sim>>();
        readonly Collection<OffsetFromDestination> mOffsetScratchpad = new Collection<OffsetFromDestination>();
    
        readonly BBIHashSet<ID<IAbilityOrderID>> mFormationAbilityOrderIDs = new BBIHashSet<ID<IAbilityOrderID>>();

        Dictionary<Entity<Sim>, Target<Sim>> mActivationGroupsToArrange;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // These need to be the same size to be able to pair checksums
            mOffsetScratchpad.EnsureCapacity(UnitConstants.OffsetLimit);
            mCircleScratchpad.EnsureCapacity(UnitConstants.OffsetLimit);

            Sim.Instance.EventManager
                .OnAnyEvent<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler)
                .OnAnyEvent<AbilityOrderReleasedEvent>(AbilityOrderReleasedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mActivationGroupsToArrange = null;

            mOffsetScratchpad.Clear();
            mCircleScratchpad.Clear();

            Sim.Instance.EventManager
                .ClearOnAnyEvent<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler)
                .ClearOnAnyEvent<AbilityOrderReleasedEvent>(AbilityOrderReleasedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            if (mActivationGroupsToArrange == null)
                return;

            foreach (var keyValuePair in mActivationGroupsToArrange)
            {
                var squadEntity = keyValuePair.Key;
                var squadTarget = keyValuePair.Value;

                squadEntity.Query(DebugLevel.Normal);

                // Guard against dead entities
                if (squadEntity.IsAlive == false)
                    continue;
                

                DebugFlow.Ensure(squadEntity.Type == EntityType.Squad && squadEntity.HasComponent

                <NavData.Squad>() && squadEntity.HasComponent<NavConfig>());


                const bool fillBeyondMaxCapacity = false;

                QuasiFormationGenerator.GetOffsetsAndCircles(squadEntity, mOffsetScratchpad, mCircleScratchpad, fillBeyondMaxCapacity);

                NavigationGoal squadNavGoal = squadEntity.GetComponent<Mover>().Goal;

                ref readonly NavConfig squadNavConfig = ref squadEntity.GetComponent

                <NavConfig>();

                foreach (var attachedEntity in squadEntity.EnumerateRelations<NavData.Squad>())
                {
                    attachedEntity.Query(DebugLevel.Normal);

                    var abilityOrderEntry = attachedEntity.EnumerateComponents<AbilityOrderEntry>().Where(x => mFormationAbilityOrderIDs.Contains(x.OrderID.As<IAbilityOrderID>())).FirstOrDefault();

                    if (abilityOrderEntry.OrderID.Value.IsNonZero())
                    {
                        var attachedUnit = abilityOrderEntry.Executor;

                        ref var attachedUnitMover = ref attachedUnit.GetComponent<Mover>();

                        ref readonly NavConfig unitNavConfig = ref attachedUnit.GetComponent<NavConfig>();


                        // NOTE: if we don't remove, the offset from last time will still fix us where we are if we try to move again in range, rather than trip a process
                        squadEntity.DetachComponentAsync<NavData.Squad>(attachedUnit);

                        if (mOffsetScratchpad.Count == 0) // Ignore this guy if we have no empty spaces
                            continue;

                        // Find the first empty slot that this guy can make it too, and remove it from the empty slot lists.
                        var assignedOffset = OffsetFinderGenerator.FindBestOffset(mOffsetScratchpad, mCircleScratchpad, unitNavConfig.UnitSize, unitNavConfig.IsAirborne);

                        var offsetPosition = TargetHelpers.GetOffsetPositionInTargetFacing(squadTarget, assignedOffset);


                        attachedUnitMover.BeginJump(new Target<Sim>(offsetPosition), out bool deferredMove);

                        if (deferredMove == false)
                        {
                            var itemAssigned = QuasiFormationGenerator.CreateNewAssignedFormationOrder(squadEntity, attachedUnit, squadTarget.TargetingPosition, offsetPosition, (Target<Sim>?)null, squadNavGoal.Type, squadNavGoal.Tags, squadNavConfig.DestinationReachDistance, squadNavConfig.IsSpreading, squadNavConfig.IsStrafing, squadNavConfig.TopSpeed);
                            itemAssigned.AsDynamic().FormationGroup.Value = squadEntity.Id;

                            attachedUnit.AttachRelationComponent(itemAssigned, squadEntity);

                            #if DEBUG
                            var overlapCount = 0;
                            var formationOffsetsFromTargetFacing = QuasiFormationGenerator.GetOffsets(squadEntity, unitNavConfig.UnitSize);
                            foreach (var relationEntity in squadEntity.EnumerateRelations<NavData.Squad>())
                            {
                                relationEntity.Query(DebugLevel.Normal);

                                if (relationEntity.HasComponent<IFormationOrder>() == false)
                                    continue;

                                var attachedOrder = relationEntity.EnumerateComponents<IFormationOrder>().FirstOrDefault();

                                var attachedFormationPosition = TargetHelpers.GetOffsetPositionInTargetFacing(squadTarget, attachedOrder.OffsetFromTargetFacing);

                                if (attachedFormationPosition.IsApproximately(offsetPosition, 0.0125))
                                {
                                    ++overlapCount;       
                                }

                            }
                            DebugFlow.Ensure
                            (
                                overlapCount <= 1,
                                errorOrAssertText: Exceptions.NotNonExistentNorSpawning
                            );
                            #endif
                        }

                    }
                    else if(attachedEntity.IsAlive == false)
                    {
                        DebugFlow.Ensure
                        (
                            attachedEntity.HasComponent<NavData.Squad>() == false,
                            DebugLevel.High, 
                            errorOrAssertText: Exceptions.PotentialDataIntegrityViolation
                        );
                    }
                }
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        void AbilityOrderTransitionEventHandler(AbilityOrderTransitionEvent ev)
        {
            if (mFormationAbilityOrderIDs.Contains(ev.EntityID.As<IAbilityOrderID>()))
            {
                var abilityOrderEntry = ev.Entity;

                var target = abilityOrderEntry.DataRead.AbilityOrderData.Target;
                
                var squadEntity = abilityOrderEntry.GetAttachedEntity<IFormationOrder>(NavData.Squad.Singleton);

                var assignedFormationOrder = squadEntity.FindEntityAttachable<IFormationOrder, NavData.Squad>(abilityOrderEntry.Executor);

                var abilityOrder = abilityOrderEntry.Order;


                Throw.If(

                    abilityOrder is JumpAbilityOrder == false,
                    DebugLevel.Mandatory, 
                    errorOrAssertText: Exceptions.NotNonExistentNorSpawning
                );


                ref var abilityOrderEntryComponent = ref ev.Entity.GetComponent<AbilityOrderEntry>();

                switch (ev.TransitionProgressionType)
                {
                    case AbilityOrderProgressionStateType.Active:
                        #if DEBUG
                        var squadEntityTarget = squadEntity.GetComponent

                        <NavData.Squad.Arranging>().Target;
                        DebugFlow.Ensure(

                            target.TargetingPosition.Position == squadEntityTarget.TargetingPosition.Position
                        );
                        #endif

                        var offsetPosition = TargetHelpers.GetOffsetPositionInTargetFacing(target, assignedFormationOrder.OffsetFromTargetFacing);
                        abilityOrderEntryComponent.DataWrite.AbilityOrderData.AssignTarget(new Target<Sim>(offsetPosition));

                        abilityOrderEntryComponent.Order.AttachCloneRelationAsync(abilityOrderEntry);
                        break;

                    case AbilityOrderProgressionStateType.Completed:
                    case AbilityOrderProgressionStateType.Failed:
                        {
                            if (mActivationGroupsToArrange == null)
                                mActivationGroupsToArrange = SimPools.Reserve<Dictionary<Entity<Sim>, Target<Sim>>>(sActivationGroupsToArrangeLabel);
                            mActivationGroupsToArrange[squadEntity] = target;
                        }
                        break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AbilityOrderReleasedEventHandler(AbilityOrderReleasedEvent ev)
        {
            if (mFormationAbilityOrderIDs.Contains(ev.EntityID.As<IAbilityOrderID>()))
            {
                if (ev.IsChangingStates)
                {
                    #if DEBUG
                    var primaryMode = ev.PrimaryMode;
                    var abilityOrderEntry = ev.Entity;
                    Throw.If(
                        primaryMode == AbilityOrderProgressionStateType.Completed ||
                        primaryMode == AbilityOrderProgressionStateType.Failed,
                        DebugLevel.Mandatory, 
                        errorOrAssertText: Exceptions.NotNonExistentNorSpawning
                    );


                    var squadEntity = abilityOrderEntry.GetAttachedEntity<IFormationOrder>(NavData.Squad.Singleton);

                    DebugFlow.Ensure(

                        squadEntity.HasComponent<NavData.Squad.Arranging>() && squadEntity.HasComponent

                        <NavConfig>()
                    );


                    var formationOrder = abilityOrderEntry.FindAttachedRelation<IFormationOrder>(NavData.Squad.Singleton);
                    #endif
                }
                else
                {
                    switch (ev.Phase)
                    {
                        case LifecyclePhase.Released:
                            {
                                var abilityOrderEntry = ev.Entity;
                                
                                abilityOrderEntry.AsPreReleasing();

                                var squadEntity = abilityOrderEntry.GetAttachedEntity<IFormationOrder>(NavData.Squad.Singleton);

                                ref var abilityOrderEntryComponent = ref ev.Entity.GetComponent<AbilityOrderEntry>();

                                if (mActivationGroupsToArrange == null)
                                    mActivationGroupsToArrange = SimPools.Reserve<Dictionary<Entity<Sim>, Target<Sim>>>(sActivationGroupsToArrangeLabel);
                                mActivationGroupsToArrange.Remove(squadEntity);

                                abilityOrderEntryComponent.Order.ReleaseCloneRelationAsync(abilityOrderEntry);
                            }
                            break;

                        case LifecyclePhase.Releasing:
                            {
                                var abilityOrderEntry = ev.Entity;

                                var squadEntity = abilityOrderEntry.GetAttachedEntity<IFormationOrder>(NavData.Squad.Singleton);

                                ref var abilityOrderEntryComponent = ref ev.Entity.GetComponent<AbilityOrderEntry>();

                                if (mActivationGroupsToArrange == null)
                                    mActivationGroupsToArrange = SimPools.Reserve<Dictionary<Entity<Sim>, Target<Sim>>>(sActivationGroupsToArrangeLabel);
                                mActivationGroupsToArrange.Remove(squadEntity);

                                abilityOrderEntryComponent.Order.ReleaseCloneRelationAsync(abilityOrderEntry);
                            }
                            break;
                    }
                }
            }
        }
    }
}
