using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Tracks resource points and per-commander collectors by listening to simulation events. The
    /// reporter itself is created lazily on the first process tick (or the first event handled
    /// before it). A resource point is an entity of a monitored resource type (it carries the type's
    /// tag) that a commander owns (its top entity); a collector is a harvester, its anchor the
    /// resource node it works, which it holds for its commander.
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
            this.mEntityProcess.EventSystem.AddListener<EntityInitializationCompleteEvent<Sim>>(this.EntityLifetimeStageEventHandler);
            this.mEntityProcess.EventSystem.AddListener<CommanderCreatedEvent<Sim>>(this.CommanderJoinedTeamEventHandler);
            this.mEntityProcess.EventSystem.AddListener<HarvesterCurrentNodeUpdatedEvent>(this.HarvesterCurrentNodeUpdatedEventHandler);
            // The listeners can fire before DoProcess has created mResourceReporter, and the
            // handlers read that field.
            this.mEntityProcess.EventSystem.AddListener<CommanderOwnershipChangedEvent<Sim>>(this.SyncAnchorGridComponentEventHandler);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The listeners are removed through the field saved in OnInitialize, so OnInitialize
            // must have run first.
            this.mEntityProcess.EventSystem.RemoveListener<EntityInitializationCompleteEvent<Sim>>(this.EntityLifetimeStageEventHandler);
            this.mEntityProcess.EventSystem.RemoveListener<CommanderCreatedEvent<Sim>>(this.CommanderJoinedTeamEventHandler);
            this.mEntityProcess.EventSystem.RemoveListener<HarvesterCurrentNodeUpdatedEvent>(this.HarvesterCurrentNodeUpdatedEventHandler);
            this.mEntityProcess.EventSystem.RemoveListener<CommanderOwnershipChangedEvent<Sim>>(this.SyncAnchorGridComponentEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SyncAnchorGridComponentEventHandler(CommanderOwnershipChangedEvent<Sim> ev)
        {
            // The handler body starts with ReportValid, which makes the reporter if the first
            // process tick has not.
            this.ReportValid();

            // The count changes only when the top entity actually changed, and only for kinds that
            // are being monitored.
            if (ev.NewCommander != ev.OldCommander &&
                this.mResourceReporter.Resources.TryGetValueByKey(this.GetKind(ev.OwnedEntity), out var resource))
            {
                if (ev.NewCommander != null)
                {
                    // Gaining a top entity adds one, and losing the previous one removes one. A
                    // swap from one non-null top entity to another therefore leaves the net count
                    // unchanged.
                    resource.ResourcePoints.Add(ev.OwnedEntity);
                }

                if (ev.OldCommander != null)
                {
                    resource.ResourcePoints.Remove(ev.OwnedEntity);
                }
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityInitializationCompleteEvent<Sim> ev)
        {
            // Only entities that have just been made (reached the Live stage) are counted, and a
            // null entity is ignored.
            if (ev.Entity == null)
            {
                return;
            }

            this.ReportValid();

            // The entity's top entity is the commander that owns it (None for an entity no
            // commander owns).
            Entity<Sim> topEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(ev.Entity);

            if (topEntity != null &&
                topEntity.TryGetComponent(out Commander<Sim> baseCommanderComponent))
            {
                if (this.mResourceReporter.Resources.TryGetValueByKey(this.GetKind(ev.Entity), out var resource))
                {
                    resource.ResourcePoints.Add(ev.Entity);

                    // The first sighting of a commander creates an empty collection. An existing
                    // entry instead triggers BeginTrackResourcesForCommander, which only adds
                    // missing entries per resource type.
                    if (!resource.ResourcesPerCommander.TryGetValue(topEntity, out var commanderResources))
                    {
                        commanderResources = new Collection<Entity<Sim>>();
                        resource.ResourcesPerCommander.Add(topEntity, commanderResources);
                    }
                    else if(topEntity != null)
                    {
                        this.BeginTrackResourcesForCommander(topEntity);
                    }

                    // This runs on both branches, so the entity is added to the commander's
                    // collection whether it was new or already known.
                    commanderResources.Add(ev.Entity);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderJoinedTeamEventHandler(CommanderCreatedEvent<Sim> ev)
        {
            this.CommanderJoinedTeamEventHandler(ev.CreatedEntityCommander);
        }

        /// <summary>
        /// A harvester that takes up a node (or leaves it for a drop-off) joins as a collector.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HarvesterCurrentNodeUpdatedEventHandler(HarvesterCurrentNodeUpdatedEvent ev)
        {
            this.CommanderJoinedTeamEventHandler(ev.Harvester);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderJoinedTeamEventHandler(Entity<Sim> commanderEntity)
        {
            this.ReportValid();

            if (commanderEntity.TryGetComponent(out Commander<Sim> baseCommanderComponent))
            {
                // BeginTrackResourcesForCommander runs only when the commander is not yet listed
                // among the commanders the report tracks.
                bool addCommander = !this.IsTracked(commanderEntity);

                if (addCommander)
                {
                    this.BeginTrackResourcesForCommander(commanderEntity);
                }
            }
            else if(commanderEntity.TryGetComponent(out HarvesterSimComponent baseCollectorComponent) && baseCollectorComponent.CurrentResourceNode.IsValid)
            {
                // The anchor's current top entity is passed as the previous top entity, so the
                // collector is first removed from that commander and then added to the joining
                // entity's commander.
                this.UpdateResourceCollectorCount(baseCollectorComponent.CurrentResourceNode, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(commanderEntity), CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(baseCollectorComponent.CurrentResourceNode));
            }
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
                Tags = this.ResourcesToMonitor()
            });

            // AddReporter throws if a ResourceReporter is already registered in the service.
            this.mReporterService.AddReporter(this.mResourceReporter);

            foreach (Entity<Sim> entity in this.mEntityProcess.EntitySystem.Query())
            {
                // Entities whose prototype carries the "GiveOrder" tag are skipped entirely.
                if (!HasTag(entity, "GiveOrder"))
                {
                    var entityTopEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);

                    if (entityTopEntity != null)
                    {
                        // For an entity that has a top entity this decrements the point count of
                        // its kind, and does nothing when the kind is not monitored.
                        this.UpdateResourcePointCount(entity);
                    }
                    else
                    {

                        if (entity.TryGetComponent(out HarvesterSimComponent baseCollectorComponent) && baseCollectorComponent.CurrentResourceNode.IsValid)
                        {
                            this.UpdateResourceCollectorCount(baseCollectorComponent.CurrentResourceNode, entity,
                                    CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(baseCollectorComponent.CurrentResourceNode));
                        }
                    }
                }
            }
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
                if (this.mResourceReporter.Resources.TryGetValueByKey(this.GetKind(anchorEntity), out var resource))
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
                if (this.mResourceReporter.Resources.TryGetValueByKey(this.GetKind(anchorEntity), out var resource))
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
                        this.mResourceReporter.Resources.TryGetValueByKey(this.GetKind(anchorEntity), out resource);
                        resource.ResourcesPerCommander[onTopEntity].TryAdd(anchorEntity);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveResourceCollectorForCommander(Entity<Sim> collectorEntity, Entity<Sim> commanderEntity)
        {
            if (this.mResourceReporter.Resources.TryGetValueByKey(this.GetKind(collectorEntity), out var resource) &&
                resource.ResourcesPerCommander.TryGetValue(commanderEntity, out var commanderResources))
            {
                commanderResources.Remove(collectorEntity);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateResourcePointCount(Entity<Sim> entity)
        {
            if (this.mResourceReporter.Resources.TryGetValueByKey(this.GetKind(entity), out var resourceInfo))
            {
                resourceInfo.ResourcePoints.Remove(entity);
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
            
            if (commanderEntity.TryGetComponent(out Commander<Sim> baseCommanderComponent) &&
                baseCommanderComponent.Team != null)
            {
                // Every collector in the team's registry (the harvesters of the team's commanders)
                // is re-added under its anchor's current top entity. With null as the previous
                // holder, nothing is removed.
                foreach (Entity<Sim> entity in this.mEntityProcess.EntitySystem.Query().HasAll<HarvesterSimComponent>())
                {
                    if (entity.TryGetComponent(out HarvesterSimComponent baseCollectorComponent) && baseCollectorComponent.CurrentResourceNode.IsValid &&
                        CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity).GetComponent<Commander<Sim>>()?.Team == baseCommanderComponent.Team)
                    {
                        this.UpdateResourceCollectorCount(baseCollectorComponent.CurrentResourceNode,
                            CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(baseCollectorComponent.CurrentResourceNode),
                            null);
                    }
                }
            }
        }


        /// <summary>
        /// The report is made valid before a handler changes it: the listeners can fire before the
        /// first process tick, so the reporter is created here when it does not exist yet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportValid()
        {
            if (this.mResourceReporter == null)
            {
                this.CreateAndInitializeReporter();
            }
        }

        /// <summary>
        /// The entity's kind: the monitored resource type whose tag it carries (null for none).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Tag GetKind(Entity<Sim> entity)
        {
            if (entity.TryGetComponent(out TagsComponent<Sim> tagsComponent))
            {
                foreach (ResourceReportInfo resource in this.mResourceReporter.Resources.Items)
                {
                    if (tagsComponent.Contains(resource.Resource))
                    {
                        return resource.Resource;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Whether the entity carries a tag of that string value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasTag(Entity<Sim> entity, string tag)
        {
            if (entity.TryGetComponent(out TagsComponent<Sim> tagsComponent) && tagsComponent.Attributes?.Tags != null)
            {
                foreach (Tag entityTag in tagsComponent.Attributes.Tags)
                {
                    if (entityTag.StringValue == tag)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the report tracks the commander (it has an entry for it under a monitored type).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsTracked(Entity<Sim> commanderEntity)
        {
            foreach (ResourceReportInfo resource in this.mResourceReporter.Resources.Items)
            {
                if (resource.ResourcesPerCommander.ContainsKey(commanderEntity))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The resource types to monitor: the tags of the resource report among the report
        /// attributes of the game's AI attributes; none when the game names no such report.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Reference<Tag>[] ResourcesToMonitor()
        {
            Reference<ReportBaseAttributes>[] reports = this.mGameAttributes?.AIAttributes?.Resolved?.ReportAttributesCollection;
            if (reports != null)
            {
                foreach (Reference<ReportBaseAttributes> report in reports)
                {
                    if (report?.Resolved is ResourceReporterAttributes resources && resources.Tags != null)
                    {
                        return resources.Tags;
                    }
                }
            }
            return new Reference<Tag>[0];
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
