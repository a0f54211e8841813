using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Utility.Profiler;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps moving entities at the right height over the terrain each tick; entities of every
    /// height type are first reset on request, then only moving ones are stepped.
    /// </summary>
    public sealed class RTSHeightProcessor : SimProcessorBase
    {
        // MinHeight is used always as an offset, not direct value (over 0)
        private static readonly Name sMinHeightLabel = new Name(nameof(sMinHeightLabel));
        private static readonly Name sNextHeightLabel = new Name(nameof(sNextHeightLabel));
        private static readonly Name sVerticalSpeedLabel = new Name(nameof(sVerticalSpeedLabel));

        private GridRect mGridRect;

        private HeightGridLayer mHeightGridLayer;
        private readonly Real mDeltaTime;

        private IEventBroadcaster mEventBroadcaster;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mSet2DMoverGroundHeightDelegate;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mSet2DMoverOffsetHeightDelegate;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mSet3DMoverGroundClearanceHeightDelegate;

        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventBroadcaster = entityProcess.SimRoot.Broadcaster;
            // Subscribed here and removed in OnShutdown; both subscriptions must stay paired so a
            // restarted process does not receive events twice.
            mEventBroadcaster.Subscribe<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEventBroadcaster.Subscribe<SetHeightRequestEvent>(SetHeightRequestEventHandler);

            HeightMap rtsHeightMap = entityProcess.SimRoot.GameMapHub.ActiveGameMapScope.HeightMap;
            mGridRect = rtsHeightMap.GridRect;
            // The grid bounds and height layer are taken once from the map that is active at
            // start, so later map changes are not seen by this processor.
            mHeightGridLayer = new HeightGridLayer(rtsHeightMap);
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventBroadcaster.Unsubscribe<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEventBroadcaster.Unsubscribe<SetHeightRequestEvent>(SetHeightRequestEventHandler);
        }

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            Real minHeight = mHeightGridLayer.GetMinimumHeight();
            Entity<Sim>[] matchingEntities = Architype.TransformComponent.MatchingEntitiesAsSpan;

            for (int i = 0, iMax = matchingEntities.Length; i < iMax; i++)
            {
                Entity<Sim> entity = matchingEntities[i];

                HeightComponent hc = entity.Require<HeightComponent>();
                TransformComponent tc = entity.Require<TransformComponent>();

                // A pending reset is handled instead of the per-type step for this tick; the flag
                // is cleared first so the request is only raised once.
                if (hc.ShouldResetHeight.Value)
                {
                    hc.ShouldResetHeight.Value = false;

                    entity.Update(new SetHeightRequestEvent() 
                    { 
                        AppliesToSelfOnly = hc.ResetHeightSelfOnly.Value 
                    });

                    continue;
                }

                // Entities that are not moving keep their height, which saves the per-type work
                // below.
                if (!hc.Moving)
                {
                    continue;
                }

                ProfileStep(SimProfilerCategory.RTSHeightProcess, "RTSHeightProcess", () =>
                {
                    switch (hc.Type.Value)
                    {
                        case HeightType._2DMoverGroundHeight:
                            Set2DMoverGroundHeight(entity, consistencyRecord);
                            break;
                        case HeightType._2DMoverOffsetHeight:
                            Set2DMoverOffsetHeight(entity, consistencyRecord);
                            break;
                        case HeightType._3DMoverGroundClearanceHeight:
                            Set3DMoverGroundClearanceHeight(entity, consistencyRecord);
                            break;
                        default:
                            // Any new HeightType value must get a case here, or processing throws
                            // for every entity of that type.
                            throw new InvalidOperationException($"invalid type {hc.Type.Value}");
                    }
                },
                entity);

                // Writes the transform back after the per-type step so the change is kept for this
                // tick.
                entity.Set(tc);
            }

            // Each delegate records its own height type over all matching entities, after every
            // entity has been stepped.
            ChecksumToEntities(matchingEntities, mSet2DMoverGroundHeightDelegate, consistencyRecord);
            ChecksumToEntities(matchingEntities, mSet2DMoverOffsetHeightDelegate, consistencyRecord);
            ChecksumToEntities(matchingEntities, mSet3DMoverGroundClearanceHeightDelegate, consistencyRecord);
        }

        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Only the entry into the Complete stage counts, so an entity is set once when it is
            // fully created and not again on exit.
            if (ev.TransitionType == EntityLifetimeStageEvent<Sim>.Transition.Enter &&
                ev.LifetimeStage == LifetimeStage.Complete)
            {
                Entity<Sim> entity = ev.TargetEntity;

                if (entity.TypeInfo != Architype.TransformComponent)
                {
                    return;
                }

                // resolve entities spawned on the top of a non-ground
                // e.g. another building (barracks), pallisade, or a rock
                SetHeight(entity);
            }
        }

        private void SetHeightRequestEventHandler(SetHeightRequestEvent ev)
        {
            SetHeight(ev.TargetEntity);
        }

        private void SetHeight(Entity<Sim> entity)
        {
            HeightComponent heightComponent = entity.GetOrAdd<HeightComponent>();
            TransformComponent transformComponent = entity.Require<TransformComponent>();

            // Positions outside the height grid get a zero Y orientation and no height-changed
            // event.
            if (!mGridRect.Contains(transformComponent.Position))
            {
                transformComponent.Orientation.Y = 0;
                return;
            }

            entity.Set(transformComponent);

            mEventBroadcaster.Broadcast(new HeightChangedEvent<Sim>(entity));
        }

        private void Set2DMoverGroundHeight(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // Tick zero is skipped so nothing is set from the spawn position before the first real
            // movement.
            bool isMoving = entity.Has<TargetPoints>() && 
                            consistencyRecord.TickNumber != 0;

            if (!isMoving)
            {
                return;
            }

            SetHeight(entity);
        }

        /// <summary>
        /// Moves an offset-height entity towards its desired height at VerticalSpeed per tick, and
        /// stops it once it reaches or passes that height.
        /// </summary>
        private void Set2DMoverOffsetHeight(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            HeightComponent heightComponent = entity.Require<HeightComponent>();
            Real verticalSpeed = heightComponent.VerticalSpeed.Value;
            Real previousHeight = heightComponent.MinHeight.Value;

            Vector2 currentPos = entity.TryGetNow(out PathfindingMoverComponent pm) ? 
                                 pm.Position : 
                                 Vector2.zero;

            Real desiredHeight = GetDesiredHeightForOffsetHeightEntity(entity, currentPos, heightComponent);

            // A speed of zero counts as going up, so a stopped entity only keeps stepping while
            // the target is above it.
            bool isGoingUp = verticalSpeed >= 0;
            Real difference = desiredHeight - previousHeight;
            // Height differences are compared bit for bit; any nonzero fixed-point difference
            // counts as outside the threshold.
            bool outsideThreshold = !Real.BitwiseEquals(difference, Real.Zero);

            // check if moving away from axis which means we need to stop moving
            // also, if we've reached the end, so we don't send too many events
            if (!heightComponent.Moving ||
                (isGoingUp && difference <= Real.Zero) ||
                (!isGoingUp && difference >= Real.Zero) ||
                !outsideThreshold)
            {
                // This check runs only while unscaled time is advancing, so a paused game never
                // throws here.
                if (Real.UnscaledDeltaTime > Real.Zero)
                {
                    RealEqualityComparer comparer = Real.CreateRealEqualityComparer(Fixed32.FromInt(1000));

                    // The comparer is built with tolerance 1000 from Fixed32, which the message
                    // calls about 0.001.
                    if (outsideThreshold && comparer.Equals(heightComponent.MinHeight.Evaluate(), desiredHeight))
                    {
                        throw new Exception($"{entity.Construct?.Name} is within the ~0.001 fixed difference threshold " +
                                            $"but received through input instead of being calculated in post ticks\n" +
                                            $"Previous Height: {previousHeight}\n" +
                                            $"Desired Height: {desiredHeight}\n" +
                                            $"Check that height change events are not an input into the simulation");
                    }
                }

                if (outsideThreshold)
                {
                    heightComponent.MinHeight.Value = desiredHeight;
                }

                // The stop event is sent only when speed was nonzero, so a resting entity does not
                // send it again every tick.
                if (verticalSpeed != Real.Zero)
                {
                    heightComponent.VerticalSpeed.Value = Real.Zero;

                    entity.Update(new OffsetHeightMovedEvent()
                    {
                        IsMoving = false,
                        AddedHeight = Real.Zero
                    });
                }

                entity.Set(heightComponent);

                SetHeight(entity);

                return;
            }
            
            // Example: previous 2, speed 1, DeltaTime 0.5 gives a step to 2.5; a desired height of
            // 3 is not below 2.5, so hasNewHeight is false.
            bool hasNewHeight = desiredHeight < previousHeight + verticalSpeed * Real.DeltaTime;

            if (hasNewHeight && isGoingUp || !hasNewHeight && !isGoingUp)
            {
                if (Real.UnscaledDeltaTime > Real.Zero)
                {
                    // this means that the offset height object would not have moved closer or further from 
                    // its ideal height which can cause the unit to vibrate when testing collidables
                    throw new Exception($"{entity.Construct?.Name} is being rewarded by the while loop constantly, " +
                                        $"thus Height Process is returning an inappropriate value\n" +
                                        $"Previous Height: {previousHeight}\n" +
                                        $"Desired Height: {desiredHeight}\n" +
                                        $"Upward Motion? {isGoingUp}");
                }


                return;
            }

            if (!outsideThreshold)
            {
                return;
            }

            // The new height is the unclamped step, so AddedHeight is always verticalSpeed times
            // DeltaTime.
            Real newHeight = previousHeight + verticalSpeed * Real.DeltaTime;
            Real addedHeight = newHeight - previousHeight;

            heightComponent.MinHeight.Value = newHeight;

            entity.Set(heightComponent);
            entity.Update(new OffsetHeightMovedEvent()
            {
                IsMoving = true,
                AddedHeight = addedHeight
            });

            // SetHeight runs only when the desired height lies below the stepped height.
            if (!hasNewHeight)
            {
                return;
            }

            SetHeight(entity);
        }

        private void Set3DMoverGroundClearanceHeight(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {

        }

        private Real GetDesiredHeightForOffsetHeightEntity(Entity<Sim> entity, Vector2 currentPosition, HeightComponent heightComponent)
        {
            Real ret;

            // A grounded entity with a falling state always wants height zero, ahead of the
            // terrain lookup.
            if (entity.TryGetNow(out GroundedComponent gc) && 
                gc.IsFalling.HasValue)
            {
                ret = Real.Zero;

                if (gc.IsFalling.Value)
                {
                    entity.Set(gc);
                }

                return ret;
            }

            // Otherwise the target is the highest terrain overlapping the current position,
            // sampled with size one.
            ret = mHeightGridLayer.GetMaximumOverlappingHeight(currentPosition, Real.One);
            return ret;
        }
    }
}
