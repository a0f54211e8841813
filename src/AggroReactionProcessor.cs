namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Events.EventPool;
    using Carbon.Core.Numerics;
    using Carbon.Core.Numerics.Q64;
    using Q64 = Carbon.Core.Numerics.Q64;
    using Carbon.Core.Processes;
    using Carbon.Simulation.Data;
    using Carbon.Core.Services;
    using Carbon.Core.Profiling;
    using static Carbon.Core.Diagnostics.Profiling;
    using System;

    public sealed partial class AggroReactionProcessor : SimProcessorBase
    {
        /// <summary>
        /// Hits are collected through OnHitEvent, and DoProcess then lets units react to what was
        /// collected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            D.Assert(null != entityProcess);

            entityProcess.Broadcaster.AddHandler(new EventHandlerDescriptor<HitEvent>(this.OnHitEvent));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            D.Assert(null != entityProcess);

            entityProcess.Broadcaster.RemoveHandler(new EventHandlerDescriptor<HitEvent>(this.OnHitEvent));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            D.Assert(entityProcess.IsMultiThreaded);

            var entityTraverser = entityProcess.CreateEntityTraverser(consistencyRecord);

            entityTraverser.ForEachRelevantEntity
            (
                AggroReactionComponent.ComponentID,
                entityTraverser.ParallelForEachHelper(mProcessAggroReactionDelegate)
            );
        }

        /// <summary>
        /// Checks the collected reports against one reactor in sight tests. It raises aggro for the
        /// first aggressor that passes and then stops.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAggroReaction(Entity<Sim> reactorToAggro)
        {
            // Nothing in this file sets mAggroMapDirty back to false, so once a hit arrives the
            // map is scanned on every later tick.
            if(false == mAggroMapDirty)
            {
                return;
            }
            
            var aggroReactionComponent = reactorToAggro.GetComponent(AggroReactionComponent.ComponentID) as AggroReactionComponent;

            D.Assert(null != aggroReactionComponent);

            var aggroControlMultipliers = reactorToAggro.GetComponent(AggroControlMultipliersComponent.ComponentID) as AggroControlMultipliersComponent;
            var fieldOfView = reactorToAggro.GetComponent(FieldOfViewComponent.ComponentID) as FieldOfViewComponent;
            
            D.Assert(null != aggroControlMultipliers);
            D.Assert(null != fieldOfView);

            foreach(var aggroReport in mAggroMap)
            {
                var aggressor = aggroReport.Aggressor;

                // A unit never aggroes on itself.
                if(aggressor == reactorToAggro)
                {
                    continue;
                }

                // Aggressors that are not consistent for this reactor's scope are skipped to keep
                // parallel results deterministic.
                if(false == reactorToAggro.ScopedConsistencyRecord.IsEntityConsistent(aggressor.EntityID))
                {
                    continue;
                }

                if(false == aggroReport.AggressorCircle.Overlaps(aggroReport.ReportArea))
                {
                    continue;
                }

                // With the alignment propensity off, only aggressors that pass the relationship
                // test are considered.
                if(false == aggroReactionComponent.Attributes.AttackAlignmentPropensity)
                {
                    if(false == relationDescription.RelationshipIs(reactorToAggro, aggressor))
                    {
                        continue;
                    }
                }

                // With the same-type propensity off, an aggressor carrying a tag the reactor also
                // has is ignored.
                if(false == aggroReactionComponent.Attributes.AttackSameTypePropensity)
                {
                    if(reactorToAggro.SimContext.HasTag(aggressor.SimContext.Interface.Tag))
                    {
                        continue;
                    }
                }

                var distanceSquaredToAggressor = aggressor.Components.Transform2D.Position2D.DistanceSquared(reactorToAggro.Components.Transform2D.Position2D);
                
                // The range is the base reaction range times a real built from the multiplier
                // name's hash code.
                var controlMultNormalizedSightDistance =   aggroControlMultipliers.Attributes.AggroReactionRange
                                                         * Convert.ToReal(aggroReactionComponent.Attributes.AggroReactionRangeControlMultiplierIDName.GetHashCode());
                var controlMultNormalizedSightDistanceSquared = controlMultNormalizedSightDistance * controlMultNormalizedSightDistance;
                
                // The comparison uses squared distances to avoid a square root. For example, a
                // range of 10 gives a limit of 100, so a distance of 9 (81) passes.
                if(distanceSquaredToAggressor >= controlMultNormalizedSightDistanceSquared)
                {
                    continue;
                }

                // Alpha runs from 1 at the reactor down to 0 at the range edge. With a limit of
                // 100 and a squared distance of 81, it is 0.19.
                var inverseDistanceAlpha = (controlMultNormalizedSightDistanceSquared - distanceSquaredToAggressor) / controlMultNormalizedSightDistanceSquared;
                
                if(inverseDistanceAlpha < aggroReactionComponent.Attributes.AggroReactionFoVInverseDistanceAlphaThreshold)
                {
                    continue;
                }

                var aggroReactionDirection = (aggressor.Components.Transform2D.Position2D - reactorToAggro.Components.Transform2D.Position2D).GetNormalized();
                var dot = Q64.Vector2.DotProduct(fieldOfView.FieldOfViewDirection, aggroReactionDirection);

                // Y distance is measured from 0.5. For direction Y of 0.2, ySightDistance is 0.3
                // and the inverse is 0.4. For Y of 0.5 or more, the distance is Y minus 0.5.
                var YConfinementForSight = Q64.Real.Half;
                var ySightDistance = aggroReactionDirection.Y > YConfinementForSight ? ((aggroReactionDirection.Y - YConfinementForSight).Max(Q64.Real.Zero)) : YConfinementForSight - aggroReactionDirection.Y;
                var inverseYSightDistance = (YConfinementForSight - ySightDistance) / YConfinementForSight;
                
                var controlMultBaseFoVAngle = Convert.ToReal(fieldOfView.Attributes.BaseFOVAngleNameIDName.GetHashCode());
                // The angle range is the larger of the base angle and pi minus the base angle, so
                // it is never under pi/2.
                var controlMultFOVAngleRange = (Constants.kPi - controlMultBaseFoVAngle).Max(controlMultBaseFoVAngle);
                var controlMultAngularFOVClamp = RealMath.ACos(Real.One - (controlMultFOVAngleRange * inverseDistanceAlpha * inverseYSightDistance));
                
                if(dot < Constants.kUnitCosine * controlMultAngularFOVClamp)
                {
                    continue;
                }

                AggroHelpers.AggressorAggroedReactorBroadcastHandler(reactorToAggro, aggressor, reactorToAggro.Broadcaster);

                // Only the first qualifying aggressor is acted on per reactor per tick.
                break;
            }
        }

        /// <summary>
        /// On a hit, records the attacker and collects a hearing report for each idle unit near the
        /// target that can hear it. The reports then feed ProcessAggroReaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHitEvent(HitEvent ev)
        {
            // Self-hits are ignored, since they would only make a unit aggro on itself.
            if(ev.Source == ev.Target)
            {
                return;
            }

            // The dirty flag is set before the bounding-circle check, so the map is scanned even
            // when this hit adds no report.
            mAggroMapDirty = true;

            // Only this hit's reports are gathered here. The spatial map keeps entries from
            // earlier hits.
            mAggroReportAccumulator.Clear();

            ev.Source.Components.Transform2D.UpdateBoundingCircle();
            var sourcePosition2D = ev.Source.Components.Transform2D.Position2D;

            var aggroReactorSourceBoundingCircle = ev.Source.SimContext.TryGetBoundingCircle();
            var aggroReactorTargetBoundingCircle = ev.Target.SimContext.TryGetBoundingCircle();

            if(false == aggroReactorSourceBoundingCircle.HasValue || false == aggroReactorTargetBoundingCircle.HasValue)
            {
                return;
            }

            const int AggroReactionOrigin = 0;

            // The first report covers the source's own circle. The loop at the end inserts it
            // along with any heard reports.
            mAggroReportAccumulator.Add(new AggroReactionReport(ev.Source, aggroReactorSourceBoundingCircle.Value, aggroReactorSourceBoundingCircle.Value));

            mAggroMap.InsertCircleOnX(sourcePosition2D.X, sourcePosition2D.Y, AggroReactionOrigin);
            mAggroMap.InsertCircleOnY(sourcePosition2D.Y, sourcePosition2D.X, AggroReactionOrigin);

            var entityProcess = EntityProcess.Current as EntityProcess<Sim, SimCreationPayload>;

            var podType = ev.Source.SimContext.Interface.PropFinderAttributes.PodType;

            var overlappingCandidates = entityProcess.SpatialGrid.GridQueryPool.Reserve();

            entityProcess.SpatialGrid.CullForOverlappingPoints
            (
                podType,
                aggroReactorTargetBoundingCircle.Value.Center,
                ev.Source,
                overlappingCandidates
            );

            // When nothing is nearby, the query list is released here, because the end-of-method
            // release is not reached.
            if(overlappingCandidates.Count <= 0)
            {
                entityProcess.SpatialGrid.GridQueryPool.Release(ref overlappingCandidates);
                return;
            }

            var gridIntersector = entityProcess.SpatialGrid.GridIntersectorPool.Reserve();

            // The filter keeps only units with an AggroComponent still in NotInAggro. Units already
            // aggroed or without aggro hear nothing.
            gridIntersector.ForPod
                (
                podType,
                (entityToAggroReact) =>
                {
                    D.Assert(null != entityToAggroReact);

                    var aggroComponent = entityToAggroReact.GetComponent(AggroComponent.ComponentID) as AggroComponent;

                    if(null == aggroComponent)
                    {
                        return false;
                    }

                    if(AggroState.NotInAggro != aggroComponent.CurrentAggroState)
                    {
                        return false;
                    }

                    return true;
                },
                aggroReactorTargetBoundingCircle.Value,
                overlappingCandidates,
                entityProcess.Entities,
                (reactorToAggro) =>
            {
                D.Assert(null != reactorToAggro);

                var aggroReactionComponent = reactorToAggro.GetComponent(AggroReactionComponent.ComponentID) as AggroReactionComponent;
                var aggroControlMultipliers = reactorToAggro.GetComponent(AggroControlMultipliersComponent.ComponentID) as AggroControlMultipliersComponent;

                D.Assert(null != aggroReactionComponent);
                D.Assert(null != aggroControlMultipliers);

                if(false == aggroReactionComponent.Attributes.HeardReportsFromAttackAlignmentPropensity)
                {
                    if(false == relationDescription.RelationshipIs(reactorToAggro, ev.Source))
                    {
                        D.Trace("Is not relationship");
                        return;
                    }
                    else
                    {
                        D.Trace("Is a relationship");
                    }
                }

                if(false == aggroReactionComponent.Attributes.HeardReportsFromAttackSameTypePropensity)
                {
                    if(reactorToAggro.SimContext.HasTag(ev.Source.SimContext.Interface.Tag))
                    {
                        D.Trace("Is same type");
                        return;
                    }
                    else
                    {
                        D.Trace("Is not same type");
                    }
                }
                
                // As with sight range, hearing range is the base range times a real built from the
                // multiplier name's hash code.
                var controlMultNormalizedHearingDistance =   aggroReactionComponent.Attributes.HearingAggroReactionRange
                                                           * Convert.ToReal(aggroReactionComponent.Attributes.HeardReportsAggroReactionRangeControlMultiplierIDName.GetHashCode());
                var controlMultNormalizedHearingDistanceSquared = controlMultNormalizedHearingDistance * controlMultNormalizedHearingDistance;
                
                var distanceSquaredToAggressor = ev.Source.Components.Transform2D.Position2D.DistanceSquared(reactorToAggro.Components.Transform2D.Position2D);

                if(distanceSquaredToAggressor >= controlMultNormalizedHearingDistanceSquared)
                {
                    D.Trace("Not close enough to hear: " + distanceSquaredToAggressor + " before " + controlMultNormalizedHearingDistanceSquared);
                    return;
                }
                else
                {
                    D.Trace("Close enough to hear: " + distanceSquaredToAggressor + " before " + controlMultNormalizedHearingDistanceSquared);
                }

                mAggroMapDirty = true;

                // The report area is a circle of hearing radius around the listener.
                // ProcessAggroReaction requires the aggressor circle to overlap it.
                mAggroReportAccumulator.Add(new AggroReactionReport(ev.Source, aggroReactorSourceBoundingCircle.Value, new Circle(reactorToAggro.Components.Transform2D.Position2D, controlMultNormalizedHearingDistance, controlMultNormalizedHearingDistance)));
            }
            );

            entityProcess.SpatialGrid.GridIntersectorPool.Release(ref gridIntersector);
            entityProcess.SpatialGrid.GridQueryPool.Release(ref overlappingCandidates);

            foreach(var aggroReport in mAggroReportAccumulator)
            {
                var aggressorPosition2D = aggroReport.Aggressor.Components.Transform2D.Position2D;

                // Insertion uses the aggressor's X and the source's Y. Every report from this hit
                // has the source as its aggressor, so this is the source position.
                var yForInsertion = sourcePosition2D.Y;

                D.Trace("Inserting now- {0}, over {1}", aggroReport.Aggressor, aggroReport.ReportArea);

                mAggroMap.InsertOnX(aggressorPosition2D.X, yForInsertion, aggroReport);
            }
        }

        /// <summary>
        /// One heard or seen attack: the aggressor, its bounding circle, and the area in which the
        /// report applies. Equality and hashing cover all three fields.
        /// </summary>
        private struct AggroReactionReport : IEquatable<AggroReactionReport>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public AggroReactionReport(Entity<Sim> aggressor, Circle aggressorCircle, Circle reportArea)
            {
                Aggressor = aggressor;
                AggressorCircle = aggressorCircle;
                ReportArea = reportArea;
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Equals(AggroReactionReport other)
            {
                return Aggressor == other.Aggressor
                && AggressorCircle == other.AggressorCircle
                && ReportArea == other.ReportArea;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Equals(object obj)
            {
                if(ReferenceEquals(null, obj))
                {
                    return false;
                }

                return obj is AggroReactionReport && Equals((AggroReactionReport)obj);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = Aggressor.GetHashCode();
                    // 397 is an odd prime multiplier. The unchecked block lets the hash wrap on
                    // overflow instead of throwing.
                    hashCode = (hashCode * 397) ^ AggressorCircle.GetHashCode();
                    hashCode = (hashCode * 397) ^ ReportArea.GetHashCode();
                    return hashCode;
                }
            }

            public readonly Entity<Sim> Aggressor;

            public readonly Circle AggressorCircle;

            public readonly Circle ReportArea;
        }

        private const int kExpectedLocalAggroReports = 40;
        private static readonly Real kSpatialGridCellRatio = Constants.kDefaultSpatialGridCellRatio;

        private bool mAggroMapDirty = false;
        private readonly Collection<AggroReactionReport> mAggroReportAccumulator = new Collection<AggroReactionReport>(kExpectedLocalAggroReports);
        private readonly SpatialGrid<AggroReactionReport> mAggroMap = new SpatialGrid<AggroReactionReport>(kSpatialGridCellRatio);

        private readonly Action<Entity<Sim>> mProcessAggroReactionDelegate;
    }
}
