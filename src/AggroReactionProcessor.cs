namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Numerics.Q64;
    using Q64 = Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;
    using System;

    /// <summary>
    /// A unit that is hit alerts the units of its side within its aggro report range; each of
    /// them that is not in aggro and does not ignore the reaction aggroes on the aggressor: its
    /// weapons target it and its aggro begins.
    /// </summary>
    public sealed partial class AggroReactionProcessor : SimProcessorBase
    {
        /// <summary>
        /// Hits are collected through OnHitEvent, and DoProcess then lets units react to what was
        /// collected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            System.Diagnostics.Debug.Assert(null != entityProcess);

            mEntityProcess = entityProcess;
            entityProcess.AddHandler<HitEvent>(this.OnHitEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            System.Diagnostics.Debug.Assert(null != entityProcess);

            entityProcess.RemoveHandler<HitEvent>(this.OnHitEvent);
            mAggroMap.Clear();
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Nothing in this file sets mAggroMapDirty back to false, so once a hit arrives the
            // map is scanned on every later tick.
            if(false == mAggroMapDirty)
            {
                return;
            }

            var reactors = new Collection<Entity<Sim>>();
            foreach (Entity<Sim> entity in entityProcess.EntitySystem.Query().HasAll<AggroReactionComponent>())
            {
                reactors.Add(entity);
            }

            foreach (var reactorToAggro in reactors)
            {
                mProcessAggroReactionDelegate(reactorToAggro);
            }
        }

        /// <summary>
        /// Checks the collected reports against one reactor. It raises aggro for the first
        /// aggressor whose report reaches it and then stops.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAggroReaction(Entity<Sim> reactorToAggro)
        {
            var aggroReactionComponent = reactorToAggro.GetComponent<AggroReactionComponent>();
            var aggroComponent = reactorToAggro.GetComponent<AggroComponent>();

            // Units already aggroed, or without aggro, hear nothing; so does a unit that ignores
            // the reaction.
            if(null == aggroReactionComponent || null == aggroComponent || AggroState.NotInAggro != aggroComponent.CurrentAggroState ||
               aggroReactionComponent.Attributes.IgnoreReaction || !reactorToAggro.HasComponent<PositionComponent>() || VitalsProcessor.IsFlaggedForDeletion(reactorToAggro))
            {
                return;
            }

            var reactorPosition2D = PositionComponent.GetPosition2(reactorToAggro);

            foreach(var aggroReport in mAggroMap)
            {
                var aggressor = aggroReport.Aggressor;

                // A unit never aggroes on itself.
                if(aggressor == reactorToAggro)
                {
                    continue;
                }

                // Aggressors that are gone are skipped.
                if(false == aggressor.IsAlive || VitalsProcessor.IsFlaggedForDeletion(aggressor))
                {
                    continue;
                }

                // Only reports of the reactor's own side reach it: the hit unit is its own or a
                // friend's.
                if(false == IsOfReactorSide(reactorToAggro, aggroReport.Victim))
                {
                    continue;
                }

                // An aggressor of the reactor's own side is not answered.
                if(IsOfReactorSide(reactorToAggro, aggressor))
                {
                    continue;
                }

                if(false == aggroReport.ReportArea.Contains(reactorPosition2D))
                {
                    continue;
                }

                AggressorAggroedReactorBroadcastHandler(reactorToAggro, aggressor, mEntityProcess);

                // Only the first qualifying aggressor is acted on per reactor per tick.
                break;
            }
        }

        /// <summary>
        /// The reactor's weapons target the aggressor at any range, and its aggro on it begins.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AggressorAggroedReactorBroadcastHandler(Entity<Sim> reactorToAggro, Entity<Sim> aggressor, IEventBroadcaster eventBroadcaster)
        {
            var aggressorTarget = new Collection<Target<Sim>>(1);
            aggressorTarget.Add(Target<Sim>.Create(aggressor));
            WeaponTargetingRequestHelper.RequestTargetFromCollectionTargetingState(reactorToAggro, aggressorTarget, StickyTargetingPolicy.AtAnyRange, eventBroadcaster);

            AggroHelper.BeginAggro(reactorToAggro, Target<Sim>.Create(aggressor), eventBroadcaster);
        }

        /// <summary>
        /// Whether the entity is the reactor's own or a friend's (its commander is the reactor's or
        /// friendly to it).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsOfReactorSide(Entity<Sim> reactorToAggro, Entity<Sim> entity)
        {
            var diplomacyState = CommanderRelationHelper.GetDiplomacyState(reactorToAggro, entity);
            return (diplomacyState & (DiplomacyState.Self | DiplomacyState.Friendly)) != 0;
        }

        /// <summary>
        /// On a hit, records the attacker with the area in which the hit unit alerts its side:
        /// its aggro report range around it. The reports then feed ProcessAggroReaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHitEvent(HitEvent ev)
        {
            foreach (var payload in ev.Payloads)
            {
                // Self-hits are ignored, since they would only make a unit aggro on itself.
                if(payload.Source == payload.Target)
                {
                    continue;
                }

                // A hit unit without a report range alerts nobody.
                if(false == payload.Target.TryGetComponent(out AggroReactionComponent aggroReactionComponent) ||
                   aggroReactionComponent.Attributes.AggroReportRange <= Q64.Real.Zero ||
                   false == payload.Target.HasComponent<PositionComponent>() ||
                   false == payload.Source.HasComponent<PositionComponent>())
                {
                    continue;
                }

                // The dirty flag is set once a hit adds a report.
                mAggroMapDirty = true;

                var sourcePosition2D = PositionComponent.GetPosition2(payload.Source);
                var targetPosition2D = PositionComponent.GetPosition2(payload.Target);

                // The report area is a circle of the report range around the hit unit.
                // ProcessAggroReaction requires the reactor to stand in it.
                var aggroReport = new AggroReactionReport(payload.Source, payload.Target, new Circle(sourcePosition2D, Q64.Real.Zero), new Circle(targetPosition2D, aggroReactionComponent.Attributes.AggroReportRange));

                // A report of the same aggressor and area is kept once.
                if(false == mAggroMap.Contains(aggroReport))
                {
                    mAggroMap.Add(aggroReport);
                }
            }
        }

        /// <summary>
        /// One hit report: the aggressor, the unit it hit, its bounding circle, and the area in
        /// which the report applies. Equality and hashing cover all four fields.
        /// </summary>
        private struct AggroReactionReport : IEquatable<AggroReactionReport>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public AggroReactionReport(Entity<Sim> aggressor, Entity<Sim> victim, Circle aggressorCircle, Circle reportArea)
            {
                Aggressor = aggressor;
                Victim = victim;
                AggressorCircle = aggressorCircle;
                ReportArea = reportArea;
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Equals(AggroReactionReport other)
            {
                return Aggressor == other.Aggressor
                && Victim == other.Victim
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
                    hashCode = (hashCode * 397) ^ Victim.GetHashCode();
                    hashCode = (hashCode * 397) ^ AggressorCircle.GetHashCode();
                    hashCode = (hashCode * 397) ^ ReportArea.GetHashCode();
                    return hashCode;
                }
            }

            public readonly Entity<Sim> Aggressor;

            public readonly Entity<Sim> Victim;

            public readonly Circle AggressorCircle;

            public readonly Circle ReportArea;
        }

        private const int kExpectedLocalAggroReports = 40;

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private bool mAggroMapDirty = false;
        private readonly Collection<AggroReactionReport> mAggroMap = new Collection<AggroReactionReport>(kExpectedLocalAggroReports);

        private readonly Action<Entity<Sim>> mProcessAggroReactionDelegate;

        public AggroReactionProcessor()
        {
            mProcessAggroReactionDelegate = ProcessAggroReaction;
        }
    }
}
