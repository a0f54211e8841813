/*
 * Drives a constructor entity through one build job. Enter gives it a movement ability toward its
 * current construction site. Tick walks it there, then raises the site's
 * UnderConstructionComponent.BuiltPercentage each fixed step until a finished entity is created.
 * ExitSubGoal ends the current job and either promotes the next queued site or exits when the
 * queue is empty. The shared state is the ConstructorComponent's current target and queue, the
 * target's UnderConstructionComponent, and whether the component at
 * Graph.Constructor.MovementAbilityComponentIndex is present; its presence means the constructor
 * is still travelling. Paths that cannot continue call Exit, and OnExit strips the constructor and
 * movement components and resets the entity's abilities.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Profiling;
using Carbon.Core.Tweening;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class ConstructionGoal : SingletonGoalBase<ConstructionGoal>
    {
        /// <summary>
        /// Needs a ConstructorComponent on the entity, and a current target must carry an
        /// UnderConstructionComponent. Both branches below add the same movement ability, built
        /// from the target and its ConstructionMovementAttributesReference, so a fresh site
        /// (BuiltPercentage 0) and a partly built one are both approached first. With no current
        /// target, control leaves the profiler block and reaches Exit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            using (Profiler.Marker("ConstructionEnter"))
            {
                ConstructorComponent constructorComponent = entity.Get<ConstructorComponent>();
                // Stays null when there is no target; both branches below test
                // CurrentEntityToConstruct before using it.
                UnderConstructionComponent underConstructionComponent = constructorComponent.CurrentEntityToConstruct != null ? constructorComponent.CurrentEntityToConstruct.Get<UnderConstructionComponent>() : null;

                if (constructorComponent.CurrentEntityToConstruct != null && underConstructionComponent.BuiltPercentage <= 0)
                {
                    // Tick reads the presence of the component at this index as travelling: while
                    // it is there, Tick navigates instead of building.
                    entity.AddOrReplace(new MovementAbilityComponent.Builder(constructorComponent.CurrentEntityToConstruct, underConstructionComponent.ConstructionAttributes.ConstructionMovementAttributesReference.Target).Build(), Graph.Constructor.MovementAbilityComponentIndex);
                    return;
                }
                else
                {
                    if (constructorComponent.CurrentEntityToConstruct != null)
                    {
                        entity.AddOrReplace(new MovementAbilityComponent.Builder(constructorComponent.CurrentEntityToConstruct, underConstructionComponent.ConstructionAttributes.ConstructionMovementAttributesReference.Target).Build(), Graph.Constructor.MovementAbilityComponentIndex);
                        return;
                    }
                }
            }

            // Reached only when there is no current target to build.
            Exit(entity, entityProcess);
        }

        /// <summary>
        /// Removing the ConstructorComponent drops the current target and queue with it, so a later
        /// ExitSubGoal finds no component and exits at once. The state-change call passes
        /// kPreviousStatesNone as the old flags, so the change is reported as going from no states
        /// to the entity's current ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            using (Profiler.Marker("ConstructionOnExit"))
            {
                entity.Remove(Graph.Constructor.ConstructorComponentIndex);
                entity.Remove(Graph.Constructor.MovementAbilityComponentIndex);
                EntityAbilityBehaviors.ResetAbilitiesBasedOnCurrentStates(entity);
                OnEntityStatesChanged(entity, PreviousStatesFlag.kPreviousStatesNone, entity.StatesFlags);
            }
        }

        /// <summary>
        /// Ends the current build job: clears the target and the movement ability, then exits if
        /// nothing is queued or promotes the queue head. AssertStartConstruction adds no movement
        /// ability component, so unless one is added elsewhere the next Tick goes straight to the
        /// building branch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ExitSubGoal(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            using (Profiler.Marker("ConstructionExitSubgoal"))
            {
                // Also covers calls made after OnExit, which removed this component.
                if (entity.DoesNotHave(Graph.Constructor.ConstructorComponentIndex))
                {
                    Exit(entity, entityProcess);
                    return;
                }

                ConstructorComponent constructorComponent = entity.Get<ConstructorComponent>();

                // Cleared first so that both outcomes below start with no current target;
                // AssertStartConstruction then sets the new one.
                constructorComponent.CurrentEntityToConstruct = null;
                entity.Remove(Graph.Constructor.MovementAbilityComponentIndex);

                // After current construction was set to null, check queued.
                if (constructorComponent.EntityToConstructQueue.IsEmpty)
                {
                    Exit(entity, entityProcess);
                    return;
                }

                // Promotes the next queued entity to current.
                AssertStartConstruction(entity);
            }
        }

        /// <summary>
        /// Runs each simulation step while the goal is active. With the movement ability present,
        /// it checks that the site is alive and reachable. On arrival it faces the site, uses the
        /// site's movement ability and removes the movement ability component. Without that
        /// component, it advances BuiltPercentage and finishes the build once the value reaches 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            using (Profiler.Marker("ConstructionTick"))
            {
                // If the state has changed, bail. We do this to avoid changing goals series, retained from destruction.
                if (entity.StatesFlags != entityProcess.StatesFlags)
                {
                    Exit(entity, entityProcess);
                    return;
                }

                // Removing this component on arrival is what switches later ticks into the
                // building branch below.
                bool isRegenerating = entity.Has(Graph.Constructor.MovementAbilityComponentIndex);

                ConstructorComponent constructor = entity.Get<ConstructorComponent>();

                // Requires a ConstructorComponent; a null target ends the goal.
                if (constructor.CurrentEntityToConstruct == null)
                {
                    Exit(entity, entityProcess);
                    return;
                }

                if (isRegenerating)
                {
                    if (constructor.CurrentEntityToConstruct.IsReleased)
                    {
                        // Current construction target was destroyed before construction was given a target. Exit.
                        Exit(entity, entityProcess);
                        return;
                    }

                    // Verify that the entity can reach target
                    CachedNavigationNavFieldResult navResult = Navigation.QueryNavigationCache(constructor.CurrentEntityToConstruct, entity.Get<MovementComponent<Sim>>().NavigationFieldID, EntityCoordinateFrame.Self, true, true, false);
                    // Any result other than Complete ends the goal at once instead of waiting for
                    // a later tick.
                    if (navResult.Cached != CachedNavigationResult.Complete)
                    {
                        Exit(entity, entityProcess);
                        return;
                    }

                    if (navResult.NavFlowDirectionDecomposed.IsZero)
                    {
                        // Arrived
                        // Face the entity under construction.
                        TransformComponent<Sim> transformComponent = entity.Get<TransformComponent<Sim>>();
                        // Only the XY plane is used, so height differences between constructor and
                        // site do not affect facing. FacingAngle is then taken from the new
                        // direction so the two stay consistent.
                        transformComponent.WorldSpaceTransform.FacingDirection = Vector2R.SafeNormalizeRough(constructor.CurrentEntityToConstruct.Get<TransformComponent<Sim>>().WorldPosition.XY - transformComponent.WorldPosition.XY);
                        transformComponent.WorldSpaceTransform.FacingAngle = transformComponent.WorldSpaceTransform.FacingDirection.Angle;

                        // Invalidate the navigation ID, because we will use a movement ability
                        MovementComponent<Sim> movementComponent = entity.Get<MovementComponent<Sim>>();

                        // Use a movement ability if there is a Movement Component to command the entity to stay in place.
                        PooledList<RequirementBase> abilityRequirementsChecked = null;

                        using (Profiler.Marker("ConstructorTickNavi1"))
                        {
                            EntityAbilityBehaviors.UseMovementAbility(constructor.CurrentEntityToConstruct.TemplatePrefabGUID, constructor.CurrentEntityToConstruct, entity, constructor.CurrentEntityToConstruct.Get<EntityTypeComponent<Sim>>().UserRequirementContextPayload, out abilityRequirementsChecked, movementComponent.NavigationFieldID);
                        }

                        // Finally invalidate the navigation ID, because we used a movement ability
                        movementComponent.InvalidateNavigationFieldID();

                        // The out list may come back null; when it does not, it goes back to the
                        // pool here.
                        if (abilityRequirementsChecked != null)
                            Pool.Release(abilityRequirementsChecked);

                        // Remove the navigation field component. We are now at the construction target, there is no need to compute the nav field.
                        entity.Remove(Graph.Constructor.MovementAbilityComponentIndex);
                        // Runs after the component removal, in the same order as in OnExit.
                        EntityAbilityBehaviors.ResetAbilitiesBasedOnCurrentStates(entity);

                        // Uses Get rather than an add, so the constructor is expected to already
                        // carry DebugTextRenderData.
                        DebugTextRenderData textRenderData = entity.Get<DebugTextRenderData>();
                        textRenderData.BackgroundColor = new ColorABGR((byte)255, (byte)255, (byte)255, (byte)128);
                        textRenderData.TextColor = ColorABGR.ColorWhiteSolid;
                        textRenderData.FontSize = Real.FromFloatInstrincs(0.5f);
                        textRenderData.Text = $"Status:Start Constructing\n";
                        textRenderData.TextRightVerticalAlignment = TextRenderData.RightJustificationVerticalAlign.LeftTop;
                        textRenderData.IsEnabled = true;
                    }
                }
                else
                {
                    // Both contexts are taken from the pool on each building tick and passed to
                    // the creation checks below.
                    EntityFactoryContext<Sim, SimCreationPayload> buildingEntityFactoryContext = Pool.Reserve<EntityFactoryContext<Sim, SimCreationPayload>>().PrepareContext();
                    EntityAbilityBehaviors.EntityAbilityBehaviorContext behaviorContext = Pool.Reserve<EntityAbilityBehaviors.EntityAbilityBehaviorContext>().Prepare(constructor.CurrentEntityToConstruct, entity, constructor.CurrentEntityToConstruct.Get<EntityTypeComponent<Sim>>().UserRequirementContextPayload, entityFactoryContext: buildingEntityFactoryContext);

                    UnderConstructionComponent underConstructionComponent = constructor.CurrentEntityToConstruct.Get<UnderConstructionComponent>();
                    Real gameDt = Engine.FixedDeltaTime;
                    // Turns ConstructionTimeBase into seconds by dividing by 100, then into a
                    // fraction of the build per tick. A base of 500 gives 5 s, so 1/5 = 0.2 per
                    // second; with a fixed step of 0.1 s that is 0.02 per tick, and 50 ticks reach
                    // 1. A base of 0 gives a duration of zero, which the guard below turns into 1
                    // per second.
                    Real creationDuration = underConstructionComponent.ConstructionAttributes.ConstructionTimeBase == 0 ? Real.Zero : underConstructionComponent.ConstructionAttributes.ConstructionTimeBase / Real.FromIntVal(100);
                    // The guard keeps a zero duration from being used as a divisor.
                    Real rateBonusPerSec = Real.FromIntVal(1) / (creationDuration == 0 ? Real.One : creationDuration);
                    Real rateBonusPerTick = rateBonusPerSec * (gameDt / Real.One);

                    // Kept so the stats bar is only updated when the value actually moved.
                    Real lastBuildPercentage = underConstructionComponent.BuiltPercentage;
                    underConstructionComponent.BuiltPercentage += rateBonusPerTick;

                    // Reaching 1 means fully built; creation is attempted on that same tick.
                    if (underConstructionComponent.BuiltPercentage >= Real.One)
                    {
                        // User wants the entity to be created
                        if (buildingEntityFactoryContext.CanCreateEntities && EntityCreation.CanCreateSimEntity(underConstructionComponent.OriginalInvoices, behaviorContext))
                        {
                            // Finish construction
                            EntityAbilityBehaviors.EvadeMaterialConsumption = true;
                            // EvadeMaterialConsumption is set only for the duration of this call
                            // and lowered right after it.
                            Entity<Sim> finishedEntity = EntityCreation.CreateSimEntity(underConstructionComponent.OriginalInvoices, behaviorContext);
                            EntityAbilityBehaviors.EvadeMaterialConsumption = false;

                            // Each original invoice is released once the finished entity exists;
                            // UnderConstructionComponent's pool reset only clears the list.
                            for (int i = 0; i < underConstructionComponent.OriginalInvoices.Count; ++i)
                                underConstructionComponent.OriginalInvoices[i].Release();

                            // Clear out the entity creation context
                            buildingEntityFactoryContext.ClearContext();

                            // @if DEBUG
                            Log.Debug("ConstructionGoalTickFinishConstruction", "Entity with guid {0} finished construction.", constructor.CurrentEntityToConstruct.GlobalId);
                            // @endif

                            if (underConstructionComponent.ConstructionAttributes.KillOriginalEntityToConstruct && !constructor.CurrentEntityToConstruct.IsReleased)
                                constructor.CurrentEntityToConstruct.Release(); // Construction finished, original entity has been replaced by the new construction

                            // Exits whether or not the original site was released above.
                            Exit(entity, entityProcess);
                            return;
                        }
                        else
                        {
                            // Not enough resources to build, keep in queue
                            Log.Debug("ConstructionGoal.Tick", "Not enough resources for {0} to construct {1}.", entity.GlobalId, constructor.CurrentEntityToConstruct);
                            // Capping holds the value at 1, so each later tick pushes it past 1
                            // again and retries the creation check.
                            underConstructionComponent.BuiltPercentage = Real.One; // Cap built percentage to 1
                            return; // Exit prematurely, so stats bar doesn't update, so it doesn't disappear thinking the building is finished
                        }
                    }

                    // Build percentage has changed, update the stats bar
                    if (lastBuildPercentage != underConstructionComponent.BuiltPercentage)
                    {
                        // Update stats bar
                        StatsBarServices.UpdateStatsBarDataValue(constructor.CurrentEntityToConstruct, StatsBarServices.CreationPercentage, underConstructionComponent.BuiltPercentage * Real.FromIntVal(100));
                    }
                }
            }
        }

        /// <summary>
        /// Promotes the head of the queue to the current target. The asserts require the
        /// Graph.ConstructorTag, a non-empty queue and a head that is not released. The id is read
        /// before removal so the dictionary entry keyed by GlobalId can be dropped too, keeping
        /// queue and dictionary in step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssertStartConstruction(Entity<Sim> constructor)
        {
            ConstructorComponent constructorComponent = constructor.Get<ConstructorComponent>();

            DebugUtil.HasTag(Graph.ConstructorTag, constructor);

            MinAssert.IndexWithinRange(constructorComponent.EntityToConstructQueue, 0);

            Entity<Sim> construction = constructorComponent.EntityToConstructQueue[0];
            uint constructionId = construction.GlobalId;

            MinAssert.IsTrue(construction.IsNotReleased);

            // Remove from queue and dictionary
            constructorComponent.ConstructionIDToQueuedEntity.Remove(constructionId);
            // RemoveAt(0) shifts the remaining items, so the next queued site becomes index 0.
            constructorComponent.EntityToConstructQueue.RemoveAt(0);

            // Update current
            constructorComponent.CurrentEntityToConstruct = construction;
        }
    }
}
