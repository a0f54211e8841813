using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Tracks resource points and per-commander collectors by listening to simulation events. The
    /// reporter itself is created lazily on the first process tick.
    /// </summary>
    public sealed class ResourceReporterProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<ReporterService>
    {
        /// <summary>
        ///     The entity process this game processor instance was initialized with.
        /// </summary>
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        ///     The game attributes service instance.
        /// </summary>
        private GameAttributes mGameAttributes;

        private ResourceReporter mResourceReporter;

        private ReporterService mReporterService;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            this.mEntityProcess = entityProcess;
            this.mEntityProcess.EventSystem.AddListener<EntityLifetimeStageEvent<Sim>>(this.EntityLifetimeStageEventHandler);
            this.mEntityProcess.EventSystem.AddListener<CommanderJoinedTeamEvent<Sim>>(this.CommanderJoinedTeamEventHandler);
            // The listeners can fire before DoProcess has created mResourceReporter, and the
            // handlers read that field.
            this.mEntityProcess.EventSystem.AddListener<SyncAnchorGridComponentEvent>(this.SyncAnchorGridComponentEventHandler);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The listeners are removed through the field saved in OnInitialize, so OnInitialize
            // must have run first.
            this.mEntityProcess.EventSystem.RemoveListener<EntityLifetimeStageEvent<Sim>>(this.EntityLifetimeStageEventHandler);
            this.mEntityProcess.EventSystem.RemoveListener<CommanderJoinedTeamEvent<Sim>>(this.CommanderJoinedTeamEventHandler);
            this.mEntityProcess.EventSystem.RemoveListener<SyncAnchorGridComponentEvent>(this.SyncAnchorGridComponentEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SyncAnchorGridComponentEventHandler(SyncAnchorGridComponentEvent ev)
        {
            // The handler body is bracketed by ReportValid and ReportInvalid, and every path
            // reaches the closing call.
            this.ReportValid();

            // The count changes only when the top entity actually changed, and only for kinds that
            // are being monitored.
            if (ev.Entity.TryGetComponent(out TopEntityEntryComponent topEntityEntryComponent) &&
                topEntityEntryComponent.TopEntity != topEntityEntryComponent.PreviousTopEntity &&
                this.mResourceReporter.Resources.TryGetValueByKey(ev.Entity.Kind, out var resource))
            {
                if (topEntityEntryComponent.TopEntity != null)
                {
                    // Gaining a top entity adds one, and losing the previous one removes one. A
                    // swap from one non-null top entity to another therefore leaves the net count
                    // unchanged.
                    ++resource.ResourcePoints.Count;
                }

                if (topEntityEntryComponent.PreviousTopEntity != null)
                {
                    --resource.ResourcePoints.Count;
                }
            }

            this.ReportInvalid();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Only entities that have just reached the Live stage are counted, and other stages or
            // a null entity are ignored.
            if (ev.Entity == null || ev.CurrentLifetimeStage != Lifetime.LoadStage.Live)
            {
                return;
            }

            this.ReportValid();

            // GetComponent is used without a Try, so live entities are assumed to carry a
            // TopEntityEntryComponent.
            TopEntityEntryComponent topEntityEntryComponent = ev.Entity.GetComponent<TopEntityEntryComponent>();

            if (topEntityEntryComponent.TopEntity != null &&
                topEntityEntryComponent.TopEntity.TryGetComponent(out BaseCommanderComponent baseCommanderComponent))
            {
                if (this.mResourceReporter.Resources.TryGetValueByKey(ev.Entity.Kind, out var resource))
                {
                    resource.ResourcePoints.Add(ev.Entity);

                    // The first sighting of a commander creates an empty collection. An existing
                    // entry instead triggers BeginTrackResourcesForCommander, which only adds
                    // missing entries per resource type.
                    if (!resource.ResourcesPerCommander.TryGetValue(topEntityEntryComponent.TopEntity, out var commanderResources))
                    {
                        commanderResources = new Collection<Entity<Sim>>();
                        resource.ResourcesPerCommander.Add(topEntityEntryComponent.TopEntity, commanderResources);
                    }
                    else if(topEntityEntryComponent.TopEntity != null)
                    {
                        this.BeginTrackResourcesForCommander(topEntityEntryComponent.TopEntity);
                    }

                    // This runs on both branches, so the entity is added to the commander's
                    // collection whether it was new or already known.
                    commanderResources.Add(ev.Entity);
                }
            }

            this.ReportInvalid();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderJoinedTeamEventHandler(CommanderJoinedTeamEvent<Sim> ev)
        {
            this.ReportValid();

            if (ev.CommanderEntity.TryGetComponent(out BaseCommanderComponent baseCommanderComponent))
            {
                // BeginTrackResourcesForCommander runs only when the commander is not yet listed
                // among its team's commanders.
                bool addCommander = !baseCommanderComponent.Team.Commanders.Contains(ev.CommanderEntity);

                if (addCommander)
                {
                    this.BeginTrackResourcesForCommander(ev.CommanderEntity);
                }
            }
            else if(ev.CommanderEntity.TryGetComponent(out BaseCollectorComponent baseCollectorComponent))
            {
                // The anchor's current top entity is passed as the previous top entity, so the
                // collector is first removed from that commander and then added to the joining
                // entity.
                this.UpdateResourceCollectorCount(baseCollectorComponent.Anchor, ev.CommanderEntity, baseCollectorComponent.Anchor.GetComponent<TopEntityEntryComponent>().TopEntity);
            }
            this.ReportInvalid();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The reporter is built on the first process tick rather than in OnInitialize, because
            // the bound services and the entity set are needed to build it.
            if (this.mResourceReporter == null)
            {
                this.CreateAndInitializeReporter();
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateAndInitializeReporter()
        {
            this.mResourceReporter = ResourceReporter.Create(new ResourceReporterAttributes
            {
                ResourcesToMonitor = this.mGameAttributes.SimRules.ResourcesToMonitor
            });

            // AddReporter throws if a ResourceReporter is already registered in the service.
            this.mReporterService.AddReporter(this.mResourceReporter);

            this.mEntityProcess.Entities.ForEach(entity =>
            {
                // Entities whose prototype carries the "GiveOrder" tag are skipped entirely.
                if (!entity.Prototype.Tags.Contains("GiveOrder"))
                {
                    var entityTopEntity = entity.GetComponent<TopEntityEntryComponent>().TopEntity;

                    if (entityTopEntity != null)
                    {
                        // For an entity that has a top entity this decrements the point count of
                        // its kind, and does nothing when the kind is not monitored.
                        this.UpdateResourcePointCount(entity);
                    }
                    else
                    {

                        if (entity.TryGetComponent(out BaseCollectorComponent baseCollectorComponent))
                        {
                            this.UpdateResourceCollectorCount(baseCollectorComponent.Anchor, entity,
                                    baseCollectorComponent.Anchor.GetComponent<TopEntityEntryComponent>().TopEntity);
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Moves a collector's anchor from the previous holder to the new holder. A null on either
        /// side skips that half.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateResourceCollectorCount(Entity<Sim> anchorEntity, Entity<Sim> onTopEntity, Entity<Sim> previousOnTopEntity)
        {
            if (previousOnTopEntity != null)
            {
                if (this.mResourceReporter.Resources.TryGetValueByKey(anchorEntity.Kind, out var resource))
                {
                    // When the previous holder has no entry yet, it is registered instead of
                    // having the anchor removed.
                    if (resource.ResourcesPerCommander.TryGetValue(previousOnTopEntity, out var commander))
                    {
                        commander.Remove(anchorEntity);
                        
                    }
                    else
                    {
                        this.BeginTrackResourcesForCommander(previousOnTopEntity);
                    }
                }
                else
                {
                    // This runs only when the anchor kind is unmonitored, and in that case the
                    // same lookup inside finds nothing and does nothing.
                    this.RemoveResourceCollectorForCommander(anchorEntity, previousOnTopEntity);
                }
            }

            if (onTopEntity != null)
            {
                if (this.mResourceReporter.Resources.TryGetValueByKey(anchorEntity.Kind, out var resource))
                {
                    if (resource.ResourcesPerCommander.TryGetValue(onTopEntity, out var commander))
                    {
                        // TryAdd keeps the anchor from being listed twice for the same commander.
                        commander.TryAdd(anchorEntity);
                        
                    }
                    else
                    {
                        // Tracking the commander creates its entry for every monitored type, so
                        // the indexer that follows cannot miss.
                        this.BeginTrackResourcesForCommander(onTopEntity);
                        this.mResourceReporter.Resources.TryGetValueByKey(anchorEntity.Kind, out resource);
                        resource.ResourcesPerCommander[onTopEntity].TryAdd(anchorEntity);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveResourceCollectorForCommander(Entity<Sim> collectorEntity, Entity<Sim> commanderEntity)
        {
            if (this.mResourceReporter.Resources.TryGetValueByKey(collectorEntity.Kind, out var resource) &&
                resource.ResourcesPerCommander.TryGetValue(commanderEntity, out var commanderResources))
            {
                commanderResources.Remove(collectorEntity);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateResourcePointCount(Entity<Sim> entity)
        {
            if (this.mResourceReporter.Resources.TryGetValueByKey(entity.Kind, out var resourceInfo))
            {
                --resourceInfo.ResourcePoints.Count;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginTrackResourcesForCommander(Entity<Sim> commanderEntity)
        {
            this.ReportValid();

            // Adding the commander is idempotent per resource type, so repeated calls never
            // replace an existing collection.
            foreach (var resource in this.mResourceReporter.Resources.Items)
            {
                if (!resource.ResourcesPerCommander.ContainsKey(commanderEntity))
                    resource.ResourcesPerCommander.Add(commanderEntity, new Collection<Entity<Sim>>());
            }
            
            if (commanderEntity.TryGetComponent(out BaseCommanderComponent baseCommanderComponent) &&
                baseCommanderComponent.Team != null)
            {
                // Every collector in the team's registry is re-added under its anchor's current
                // top entity. With null as the previous holder, nothing is removed.
                baseCommanderComponent.Team.Registry.ForEach(entity =>
                {
                    if (entity.TryGetComponent(out BaseCollectorComponent baseCollectorComponent))
                    {
                        this.UpdateResourceCollectorCount(baseCollectorComponent.Anchor,
                            baseCollectorComponent.Anchor.GetComponent<TopEntityEntryComponent>().TopEntity,
                            null);
                    }
                });
            }
            
            this.ReportInvalid();
        }


        #region Service Binding

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            this.mGameAttributes = service;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            this.mGameAttributes = null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Bind(ReporterService service)
        {
            this.mReporterService = service;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Unbind(ReporterService service)
        {
            this.mReporterService = null;
        }

        #endregion
    }
}
