/*
 * Applies a child action to every valid target inside an area shape. OnExecute resolves the impact
 * point from the action thread and context, then picks a direction from the trigger context. It
 * hands these, with the provider's area attributes, child action and dependencies, to the static
 * Execute. Execute fills a shared static scratchpad through the target finder and posts an
 * enqueue-action event and a hit event for each valid target, up to the target limit. Each child
 * event carries its own efficiency scalar: distance falloff times incoming efficiency, times the
 * friendly scaler for friendly damage. The debug drawing methods exist only in builds that define
 * FEATURE_DEBUG_SHAPE_GUI.
 */
using Carbon;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Entities;
using System.Diagnostics;
using Carbon.Activities;
using Carbon.Core;
using Carbon.Core.Orders;
using Carbon.Core.Map;
using Carbon.Core.Numerics;
using Carbon.Core.Events;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Carbon.Core.Collections;
using Carbon.Simulation.RTS;

namespace Carbon.Simulation
{
    /// <remarks>
    /// AOEs always start out with an execution context having no DamageEfficiencyScalar, therefore
    /// the child actions executed don't know their efficiency values. The AOEAction will need to 
    /// calculate the DamageEfficiencyScalar for each child action and pass it when posting the child
    /// action event.
    /// </remarks>
    public sealed class AreaOfEffectAction : AccessoryActionBase<AreaOfEffectActionProvider>
                                           , IHitEventTrigger
    {
        /// <summary>
        /// Shared by every Execute call. The target finder appends to it, and Execute clears it
        /// after the loop so the next call starts from an empty list.
        /// </summary>
        private static readonly Collection<Target<Sim>> sTargetScratchpad = new Collection<Target<Sim>>(160);

        private static readonly Real kDebugDrawLineWidth = Real.FromRational(1, 8);
        /// <summary>
        /// One packed color used for every debug shape outline.
        /// </summary>
        private const uint kDebugDrawColor = 0x00FF00FF;

        public AreaOfEffectAction(AreaOfEffectActionProvider actionProvider)
            : base(actionProvider, false)
        {
            // empty.
        }

        /// <inheritdoc cref="AccessoryActionBase{AreaOfEffectActionProvider}.OnExecute(Entity{Sim}, Target{Sim}, ref ActionContext, ActionDependencies, Carbon.ActionThread)"/>
        protected override ActionResult OnExecute(Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The action collection owner is both the reference for impact-point selection and the
            // source entity of every child event.
            Entity<Sim> actionCollectionOwner = thread.ActionCollectionOwner;
            // If no impact position can be resolved, nothing is searched or posted and the action
            // fails.
            if (!ActionTargetSelectionHelper.TryGetPositionBasedOnActionPositionSelection(mActionProvider.ImpactLocation, context, actionCollectionOwner, out Vector2 impactPosition))
            {
                return ActionResult.Failure;
            }

            // The direction goes into the target finder context with the impact point, and the
            // rect and cone debug shapes are drawn along it.
            Orientation2 aoeDirection = GetAOEDirection(impactPosition, thread.ActionTriggerContext);

            // The area-of-effect attributes are cast from the provider's reference. The incoming
            // efficiency scalar comes from the context and is later multiplied into each target's
            // scalar.
            return Execute(thread.ExecutingCommander,
                           actionCollectionOwner,
                           impactPosition,
                           aoeDirection,
                           context.EfficiencyScalar,
                           (AreaOfEffectAttributes)mActionProvider.AreaOfEffect,
                           mActionProvider.ActionToExecute,
                           dependencies.EntityProcess,
                           dependencies.Profiler,
                           dependencies.DebugDraw,
                           dependencies.GameMap);
        }

        /// <summary>
        /// Returns Success on every path, including when the limit is zero or no target is found.
        /// Only OnExecute reports Failure.
        /// </summary>
        public static ActionResult Execute(Entity<Sim> executingCommander,
                                           Entity<Sim> sourceEntity,
                                           Vector2 impactPosition,
                                           Orientation2 aoeDirection,
                                           Real efficiencyScalar,
                                           AreaOfEffectAttributes aoeAttributes,
                                           ActionProviderBase actionExecutedByAOE,
                                           EntityProcess<Sim, SimCreationPayload> entityProcess,
                                           ScopeBasedProfiler<SimProfilerCategory> profiler,
                                           DebugDraw debugDraw,
                                           RTSGameMap rtsGameMap)
        {
            // The profiler sample scope wraps the early returns too, so each call is measured.
            using (profiler.StartSample(SimProfilerCategory.Actions, nameof(AreaOfEffectAction) + " Execute"))
            {
                // nothing to do.
                if (!aoeAttributes.UnlimitedTargetCount &&
                    (aoeAttributes.MaxTargetCount == 0))
                {
                    // A limited area with a max of zero can hit nothing, so the target search is
                    // skipped entirely.
                    return ActionResult.Success;
                }

                RTSAreaOfEffectTargetFinder.Find(aoeAttributes, new TargetFinderContext(sourceEntity, impactPosition, aoeDirection), entityProcess.EntitySystem, sTargetScratchpad);
                // The scratchpad is already empty here, so returning without clearing it keeps it
                // ready for the next call.
                if (sTargetScratchpad.Count == 0)
                {
                    return ActionResult.Success;
                }

                // Computed once from the child action and used for every target's friendly check
                // and hit event.
                var hitType = GetHitTypeForAOE(actionExecutedByAOE);
                // Every child event gets the impact point as its accessory target, not the
                // individual target's position.
                Target<Sim> aoeTarget = Target<Sim>.Create(impactPosition);

                int targetCount = 0;
                foreach (Target<Sim> target in sTargetScratchpad)
                {
                    // Invalid targets are skipped and do not count toward the max target count.
                    if (target.TargetIsValid)
                    {
                        // We don't know a-priori if the executed action is self targeted or not, so we always
                        // Override even if it's not needed.
                        Entity<Sim> targetEntity = target.TargetEntity;
                        // Uses the RemoveComponent completion type for each enqueued child action.
                        EnqueueActionEvent aoeEvent = EnqueueActionEvent.GetEvent(
                            actionExecutedByAOE.Action,
                            sourceEntity,
                            executingCommander,
                            targetEntity,
                            ActionCollectionCompletionEventType.RemoveComponent,
                            accessory: aoeTarget);

                        Vector2 targetPosition = target.GetValidatedTargetPosition2();
                        // Example: falloff 0.5 times efficiency 0.8 gives 0.4. If the hit is
                        // damage and the target is friendly, a FriendlyDamageScaler of 0.5 lowers
                        // it to 0.2.
                        Real falloffScalar = GetFalloffScalar(targetPosition, aoeAttributes, impactPosition);
                        falloffScalar *= efficiencyScalar;
                        // Only damage hits are scaled for friendly or own targets; heals and other
                        // hit types keep the full scalar.
                        if((hitType == HitEvent.HitType.Damage) &&
                            executingCommander.IsFriendlyOrSelf(targetEntity))
                        {
                            // Scale the damage for friendly targets.
                            falloffScalar *= aoeAttributes.FriendlyDamageScaler;
                        }
                        // Because the AOE's own context carries no damage efficiency, this
                        // per-target value is what the child action receives as its efficiency.
                        aoeEvent.SetEfficiencyScalar(falloffScalar);

                        // The child action event is posted before the hit event for the same
                        // target.
                        entityProcess.Post(aoeEvent);

                        // This HitEvent is sent to the primary target
                        Vector3 hitDirection = GetHitDirection(impactPosition, targetPosition, sourceEntity);
                        // The hit event carries the same hit type for every target, plus a
                        // direction from the impact point toward this target.
                        entityProcess.Post(AbilityHitEvent.GetEvent(new HitEvent.EventPayload(sourceEntity, targetEntity, hitType, hitDirection)));

                        // Example: a max of 3 with five valid targets posts events only for the
                        // first three in the finder's order.
                        ++targetCount;
                        if (!aoeAttributes.UnlimitedTargetCount &&
                            (targetCount >= aoeAttributes.MaxTargetCount))
                        {
                            break;
                        }
                    }
                }
                // Also reached after the break, so targets left unvisited are dropped, not carried
                // into the next call.
                sTargetScratchpad.Clear();

                return ActionResult.Success;
            }
        }

        /// <summary>
        /// Priority order: toward a valid secondary accessory position of a dual-target context,
        /// then an orientation context's own orientation, then LocalForward.
        /// </summary>
        private static Orientation2 GetAOEDirection(Vector2 impactPosition, IActionTriggerContext actionTriggerContext)
        {
            if (actionTriggerContext is IDualTargetActionContext dualTargetActionContext &&
                dualTargetActionContext.SecondaryAccessory.TryGetValidTargetPosition2(out Vector2 secondaryActionContextPosition))
            {
                // The direction runs from the impact point toward the secondary position, with
                // LocalForward passed as the fallback.
                return Orientation2.FromDirectionOrDefault(secondaryActionContextPosition - impactPosition, Orientation2.LocalForward);
            }

            if (actionTriggerContext is IOrientationActionContext orientationActionContext)
            {
                return orientationActionContext.Orientation;
            }

            return Orientation2.LocalForward;
        }

        /// <summary>
        /// Picks the falloff entry with the smallest range that still covers the distance, or else
        /// the entry with the largest range. Example: ranges 2 (1.0), 5 (0.6) and 8 (0.3) at
        /// distance 4 give 0.6; at distance 10 none covers it, so the range 8 entry gives 0.3.
        /// </summary>
        private static Real GetFalloffScalar(Vector2 targetPosition, AreaOfEffectAttributes areaOfEffectAttributes, Vector2 falloffOrigin)
        {
            // Used when there is no falloff attributes object or its entry list is null or empty.
            Real falloffScalar = VitalsProcessor.kDefaultFalloffScalar;

            var falloffAttributes = (FalloffAttributes)areaOfEffectAttributes.Falloff;
            if ((falloffAttributes != null) &&
                !falloffAttributes.FalloffEntries.IsNullOrEmpty())
            {
                // The distance is measured in 2D from the impact point.
                Real distanceFromAOEOrigin = (targetPosition - falloffOrigin).Length;

                // Prime the min (cloest under to target) and max (furthest from target).
                FalloffDamageEntry mindamageEntry = falloffAttributes.FalloffEntries[0];
                // Stays null until some entry's range reaches the distance. Null selects the
                // largest-range fallback.
                FalloffDamageEntry maxDamageEntry = null;
                FalloffDamageEntry closestOverFalloffEntry = mindamageEntry;
                // The loop starts at 0, so entry 0 both seeds the farthest-range fallback and is
                // tested against the distance.
                for (int i = 0; i < falloffAttributes.FalloffEntries.Count; ++i)
                {
                    FalloffDamageEntry currentEntry = falloffAttributes.FalloffEntries[i];
                    Real iRangeOfEntry = Real.FromInt(currentEntry.Range);
                    if(distanceFromAOEOrigin <= iRangeOfEntry)
                    {
                        // The comparison is strict, so among covering entries with equal ranges,
                        // the first in the list wins.
                        if(maxDamageEntry == null ||
                            currentEntry.Range < maxDamageEntry.Range)
                        {
                            maxDamageEntry = currentEntry;
                        }
                    }

                    // Track the entry with the largest range
                    if (currentEntry.Range > closestOverFalloffEntry.Range)
                        closestOverFalloffEntry = currentEntry;
                }

                // With several equal largest ranges, the first one wins the fallback, because its
                // comparison is also strict.
                falloffScalar = (maxDamageEntry ?? closestOverFalloffEntry).Scalar;
            }

            return falloffScalar;
        }

        /// <summary>
        /// Calculates a normalized direction that points from the AOE position straight to the target position.
        /// If a valid direction cannot be calculated, falls back to the source entity's forward vector.
        /// If that is also not possible, Vector3.Forward is returned.
        /// </summary>
        private static Vector3 GetHitDirection(Vector2 aoePosition, Vector2 targetPosition, Entity<Sim> sourceEntity)
        {
            Vector2 vector = (targetPosition - aoePosition);
            // A target at or very near the impact point gives no usable direction, so the
            // fallbacks below are used.
            if (vector.LongEnough())
            {
                vector.Normalize();
                return vector.SimVector2ToSimVector3();
            }

            // If AoE and target are at the same spot, default to the source entity's forward direction
            var positionComponent = sourceEntity.GetComponent<PositionComponent>(PositionComponent.ComponentID);
            // The source entity may lack a position component, in which case its forward vector
            // cannot be used.
            if (positionComponent != null)
            {
                if (positionComponent.Forward3.LongEnough())
                {
                    return positionComponent.Forward3.Normalized;
                }
            }

            // if there is no direction available, default to Forward3
            return Vector3.Forward;
        }

        #region HitEvents
        /// <summary>
        /// The AOE reports whatever hit type its child action reports.
        /// </summary>
        HitEvent.HitType IHitEventTrigger.GetHitType() => GetHitTypeForAOE(mActionProvider.ActionToExecute);

        private static HitEvent.HitType GetHitTypeForAOE(ActionProviderBase actionExecutedByAOE)
        {
            HitEvent.HitType hitType = HitEvent.HitType.None;
            // A child action that does not implement IHitEventTrigger gives HitType.None, so its
            // hits are never scaled as friendly damage.
            if (actionExecutedByAOE.Action is IHitEventTrigger hitEventTrigger)
            {
                hitType = hitEventTrigger.GetHitType();
            }
            return hitType;
        }
        #endregion HitEvents

        #region DebugCode
        /// <summary>
        /// Calls to this method are removed at compile time unless FEATURE_DEBUG_SHAPE_GUI is
        /// defined. It draws the area shape at the impact point, lifted to the terrain height.
        /// </summary>
        [Conditional("FEATURE_DEBUG_SHAPE_GUI")]
        private static void DrawDebugAOE(DebugDraw debugDraw,
            RTSGameMap rtsGameMap,
            Vector2 impactPosition,
            Orientation2 aoeDirection,
            AreaOfEffectAttributes aoeAttributes)
        {
            var heightLayer = rtsGameMap.GetLayer<HeightGridLayer>();
            // Without a height layer the shape is drawn at height zero.
            Real height = heightLayer?.GetHeight(rtsGameMap.GridRect, impactPosition) ?? Real.Zero;
            Vector3 centerPointFixed = impactPosition.SimVector2ToSimVector3(height);

            var areaShapeAttributes = (AreaBase)aoeAttributes.Shape;
            // Only circle, ring, rect and cone shapes are drawn; any other shape draws nothing.
            if (areaShapeAttributes is AreaCircleAttributes areaCircleAttributes)
            {
                DrawAOECircle(debugDraw, centerPointFixed, areaCircleAttributes);
            }
            else if (areaShapeAttributes is AreaRingAttributes areaRingAttributes)
            {
                DrawAOERing(debugDraw, centerPointFixed, areaRingAttributes);
            }
            else if (areaShapeAttributes is AreaRectAttributes areaRectAttributes)
            {
                DrawAOERect(debugDraw, centerPointFixed, aoeDirection, areaRectAttributes);
            }
            else if (areaShapeAttributes is AreaConeAttributes areaConeAttributes)
            {
                DrawAOECone(debugDraw, centerPointFixed, aoeDirection, areaConeAttributes);
            }
        }

        [Conditional("FEATURE_DEBUG_SHAPE_GUI")]
        private static void DrawAOECircle(DebugDraw debugDraw, Vector3 impactPosition, AreaCircleAttributes areaCircleAttributes)
        {
            // The using block disposes the scoped draw context after drawing.
            using (DebugDrawContext context = debugDraw.CreateScopedDrawContext())
            {
                context.DrawCircle(impactPosition, areaCircleAttributes.Radius, kDebugDrawLineWidth, kDebugDrawColor);
            }
        }

        [Conditional("FEATURE_DEBUG_SHAPE_GUI")]
        private static void DrawAOERing(DebugDraw debugDraw, Vector3 impactPosition, AreaRingAttributes areaRingAttributes)
        {
            using (DebugDrawContext context = debugDraw.CreateScopedDrawContext())
            {
                // A ring is drawn as two circles at its inner and outer radius.
                context.DrawCircle(impactPosition, areaRingAttributes.InnerRadius, kDebugDrawLineWidth, kDebugDrawColor);
                context.DrawCircle(impactPosition, areaRingAttributes.OuterRadius, kDebugDrawLineWidth, kDebugDrawColor);
            }
        }

        [Conditional("FEATURE_DEBUG_SHAPE_GUI")]
        private static void DrawAOERect(DebugDraw debugDraw, Vector3 impactPosition, Orientation2 aoeDirection, AreaRectAttributes areaRectAttributes)
        {
            using (DebugDrawContext context = debugDraw.CreateScopedDrawContext())
            {
                // Rects and cones are drawn along the AOE direction; circles and rings ignore it.
                context.DrawRect(impactPosition, aoeDirection, areaRectAttributes.Length, areaRectAttributes.Width, kDebugDrawLineWidth, kDebugDrawColor);
            }
        }

        [Conditional("FEATURE_DEBUG_SHAPE_GUI")]
        private static void DrawAOECone(DebugDraw debugDraw, Vector3 impactPosition, Orientation2 aoeDirection, AreaConeAttributes areaConeAttributes)
        {
            using (DebugDrawContext context = debugDraw.CreateScopedDrawContext())
            {
                context.DrawCone(impactPosition, aoeDirection, areaConeAttributes.Length, areaConeAttributes.AngleInRadians, kDebugDrawLineWidth, kDebugDrawColor);
            }
        }
        #endregion
    }
}
