/*
 * Builds commander entities from blueprint data and sets up AI commanders. Create returns an
 * initializer delegate that closes over the event broadcaster. That delegate runs the common
 * commander setup, then adds one component for each attribute key the element carries and skips
 * absent keys. InitializeAICommander is a separate entry point: it adds the AI components, joins
 * the commander into a team-wide AI commander list and places it at its team's start location. The
 * first time a team reaches the tactics step with wave data, it also builds the team's tactics and
 * attack group from level or game AI attributes.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using TagAttributes = Carbon.Simulation.Data.TagsAttributes;
using TagsComponent = Carbon.Simulation.TagsComponent<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    public static class CommanderInitializer<TEntity> where TEntity : EntityType
    {
        #region Initialization
        /// <summary>
        /// Order matters here. The faction component is added before the faction experience step,
        /// which reads it back to pick the tracker. The replay tag is added last, to every
        /// commander whatever its attributes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void Initializer(Entity<TEntity> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            entity.SimBaseInitializer(EntityKind.Commander, attributes, entityBlueprint);
            //Multiple initializers may be good here
            if (attributes.Attributes.HasAttribute(FactionAttributes.Key))
            {
                entity.AddComponent(FactionComponent.Reserve(attributes.Attributes.GrabAttribute<FactionAttributes>(FactionAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(EntityColorAttributes.Key))
            {
                entity.AddComponent(EntityColorComponent.Reserve(attributes.Attributes.GrabAttribute<EntityColorAttributes>(EntityColorAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(TagAttributes.Key))
            {
                entity.AddComponent(TagsComponent.Reserve(attributes.Attributes.GrabAttribute<TagAttributes>(TagAttributes.Key), entity));
            }
            if (attributes.Attributes.HasAttribute(AnimationAttributes.Key))
            {
                AnimationAttributes animationAttributes = attributes.Attributes.GrabAttribute<AnimationAttributes>(AnimationAttributes.Key);
                entity.AddComponent(AnimationComponent.Reserve(animationAttributes));
            }
            if (attributes.Attributes.HasAttribute(ShakeAttributes.Key))
            {
                ShakeAttributes shakeAttributes = attributes.Attributes.GrabAttribute<ShakeAttributes>(ShakeAttributes.Key);
                entity.AddComponent(ShakeComponent.Reserve(shakeAttributes));
            }
            if (attributes.Attributes.HasAttribute(CommandingLineOfSightAttributes.Key))
            {
                // Experience and faction experience are only looked at for commanders with
                // commanding line of sight. Without it, both keys are ignored even when present.
                entity.AddComponent(CommandingLineOfSightComponent.Reserve(attributes.Attributes.GrabAttribute<CommandingLineOfSightAttributes>(CommandingLineOfSightAttributes.Key)));

                if (attributes.Attributes.HasAttribute(ExperienceAttributes.Key))
                {
                    entity.AddComponent(ExperienceComponent.Reserve(attributes.Attributes.GrabAttribute<ExperienceAttributes>(ExperienceAttributes.Key)));
                }

                if (attributes.Attributes.HasAttribute(FactionExperienceAttributes.Key))
                {
                    FactionComponent factionComponent = entity.GetComponent<FactionComponent>();
                    // Without a faction component the reactors are not registered, and nothing
                    // reports it.
                    if (factionComponent != null)
                    {
                        // The tracker comes from the simulation that owns the entity, indexed by
                        // the commander's faction. The cast requires the owner's entity type to be
                        // Sim.
                        FactionExperienceTracker experienceTracker = ((Sim)entity.Owner.EntityType).FactionExperienceManager[factionComponent.Faction];
                        FactionExperienceAttributes factionAttributes = attributes.Attributes.GrabAttribute<FactionExperienceAttributes>(FactionExperienceAttributes.Key);

                        // Each entry maps an experience type to a value and becomes one
                        // registration with this commander as reactor entity. E.g. two entries
                        // give two calls on the same tracker.
                        foreach (var kvp in factionAttributes.FactionExperienceReactors)
                        {
                            experienceTracker.AddReactorToFactionExperienceTracker(new AddFactionExperienceReactorAction()
                            {
                                AddReactorMode = AddFactionExperienceReactorMode.Entity,
                                ExperienceType = kvp.Key,
                                ExperienceValue = kvp.Value,
                                ReactorEntity = entity
                            });
                        }
                    }
                }
            }
            if (attributes.Attributes.HasAttribute(VelocityAttributes.Key))
            {
                entity.AddComponent(VelocityComponent.Reserve(attributes.Attributes.GrabAttribute<VelocityAttributes>(VelocityAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(ArmorAttributes.Key))
            {
                entity.AddComponent(ArmorComponent.Reserve(attributes.Attributes.GrabAttribute<ArmorAttributes>(ArmorAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(EntityNameAttributes.Key))
            {
                entity.AddComponent(EntityNameComponent.Reserve(attributes.Attributes.GrabAttribute<EntityNameAttributes>(EntityNameAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(PathingAttributes.Key))
            {
                entity.AddComponent(PathingComponent.Reserve(attributes.Attributes.GrabAttribute<PathingAttributes>(PathingAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(ExamineStatsAttributes.Key))
            {
                entity.AddComponent(ExamineStatsComponent.Reserve(attributes.Attributes.GrabAttribute<ExamineStatsAttributes>(ExamineStatsAttributes.Key), false));
            }
            if (attributes.Attributes.HasAttribute(InteractionAttributes.Key))
            {
                // Interaction attributes group several optional parts. Each non-null part gets its
                // own component and null parts are skipped, so a key whose parts are all null adds
                // nothing.
                InteractionAttributes aggregateAttributes = attributes.Attributes.GrabAttribute<InteractionAttributes>(InteractionAttributes.Key);
                if (aggregateAttributes.CommonInteractionAttributes != null)
                {
                    entity.AddComponent(CommonInteractionComponent.Reserve(entity, aggregateAttributes.CommonInteractionAttributes));
                }

                if (aggregateAttributes.ActionAttributes != null)
                {
                    entity.AddComponent(ActionComponent.Reserve(entity, aggregateAttributes.ActionAttributes));
                }

                if (aggregateAttributes.BindAttributes != null)
                {
                    entity.AddComponent(BindComponent.Reserve(aggregateAttributes.BindAttributes));
                }

                if (aggregateAttributes.EquipAttributes != null)
                {
                    entity.AddComponent(EquipComponent.Reserve(aggregateAttributes.EquipAttributes, entity));
                }

                if (aggregateAttributes.BuildAttributes != null)
                {

                    entity.AddComponent(BuildComponent.Reserve(aggregateAttributes.BuildAttributes, entity));
                }
            }
            if (attributes.Attributes.HasAttribute(ActiveCommandingAttributes.Key))
            {
                entity.AddComponent(ActiveCommandingComponent.Reserve(attributes.Attributes.GrabAttribute<ActiveCommandingAttributes>(ActiveCommandingAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(GameOverCommandingInformationAttributes.Key))
            {
                // The key's presence is the only switch: the component is built from the
                // broadcaster alone, and the attribute's contents are not read.
                entity.AddComponent(GameOverCommandingInformationComponent.Reserve(eventBroadcaster));
            }
            if (attributes.Attributes.HasAttribute(ManaStorageAttributes.Key))
            {
                entity.AddComponent(ManaStorageComponent.Reserve(attributes.Attributes.GrabAttribute<ManaStorageAttributes>(ManaStorageAttributes.Key), eventBroadcaster));
            }
            if (attributes.Attributes.HasAttribute(DisplayModelAttributes.Key))
            {
                entity.AddComponent(DisplayModelComponent.Reserve(attributes.Attributes.GrabAttribute<DisplayModelAttributes>(DisplayModelAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(CommanderBuffAttributes.Key))
            {
                entity.AddComponent(CommanderBuffComponent.Reserve(attributes.Attributes.GrabAttribute<CommanderBuffAttributes>(CommanderBuffAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(CommanderAbilitiesAttributes.Key))
            {
                CommanderAbilitiesComponent commanderAbilitiesComponent = CommanderAbilitiesComponent.Reserve(attributes.Attributes.GrabAttribute<CommanderAbilitiesAttributes>(CommanderAbilitiesAttributes.Key));
                entity.AddComponent(commanderAbilitiesComponent);
                // Set after adding, on the same instance the entity now holds.
                commanderAbilitiesComponent.OwnerReference = entity;
            }
            if (attributes.Attributes.HasAttribute(CommanderAbilityResourceAttributes.Key))
            {
                entity.AddComponent(CommanderAbilityResourceComponent.Reserve(attributes.Attributes.GrabAttribute<CommanderAbilityResourceAttributes>(CommanderAbilityResourceAttributes.Key), eventBroadcaster));
            }
            if (attributes.Attributes.HasAttribute(InputCommandableAttributes.Key))
            {
                entity.AddComponent(InputCommandableComponent.Reserve(attributes.Attributes.GrabAttribute<InputCommandableAttributes>(InputCommandableAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(AggregateActionsAttributes.Key))
            {
                entity.AddComponent(AggregateActionsComponent.Reserve(attributes.Attributes.GrabAttribute<AggregateActionsAttributes>(AggregateActionsAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(AggregateAttemptActionsAttributes.Key))
            {
                entity.AddComponent(AggregateAttemptActionsComponent.Reserve(attributes.Attributes.GrabAttribute<AggregateAttemptActionsAttributes>(AggregateAttemptActionsAttributes.Key)));
            }
            if (attributes.Attributes.HasAttribute(DamageRecordAttributes.Key))
            {
                entity.AddComponent(DamageRecordComponent.Reserve(attributes.Attributes.GrabAttribute<DamageRecordAttributes>(DamageRecordAttributes.Key)));
            }

            // Mark the entity as saveable for replays
            entity.AddTag(Tag.IsSavedInReplays);
        }

        /// <summary>
        /// Gives an AI slot's commander its AI: it keeps its groups and its units that link to
        /// them (its army group is made when its first units join), it is its own commander and
        /// owner, it runs, and it stands at its start location (where its base is). Its team gets the AI's tactics: the attack wave of the
        /// AI's tactical data (as many waves as the data lists), its target priorities and its
        /// waves' group.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeAICommander(Entity<Sim> commander, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The CommanderComponent added below marks the commander as set up, so a second call
            // on one commander changes nothing.
            if (commander.HasComponent<CommanderComponent<Sim>>())
            {
                return;
            }

            commander.AddComponent(new AIGroupMemberComponent<Sim> { Self = commander });
            commander.AddComponent(new AIGroupCollectionComponent());
            commander.AddComponent(new CommanderComponent<Sim> { Value = commander });
            commander.AddComponent(new SimStateComponent());
            commander.AddComponent(new OwnedComponent { OwnerType = OwnerType.AI });
            commander.AddComponent(new CommanderAIGroupComponent());

            // The team's AI commanders (the first leads as captain), shared by the team and its
            // commanders; the commander's harvesting and infrastructure; the team's plan.
            Entity<Sim> aiTeam = commander.Parent;
            // A team that already has the shared list reuses it. Otherwise a new list is made and,
            // only when the parent is valid, attached to the team along with a new behavior plan.
            // A commander without a valid parent keeps a list of its own, and the team steps below
            // are skipped.
            AICommanderComponent aiCommanders = aiTeam.IsValid ? aiTeam.GetComponent<AICommanderComponent>() : null;
            if (aiCommanders == null)
            {
                aiCommanders = new AICommanderComponent();
                if (aiTeam.IsValid)
                {
                    aiTeam.AddComponent(aiCommanders);
                    aiTeam.AddComponent(new AIBehaviorPlanComponent());
                }
            }
            aiCommanders.Commanders.Add(commander);
            // The first commander added while the captain list is empty becomes captain, and every
            // later one becomes a lieutenant. E.g. commanders A then B on one team give A captain,
            // B lieutenant.
            aiCommanders.AICommanders[aiCommanders.AICommanders[AICommanderComponent.CommanderType.Captain].Count == 0 ? AICommanderComponent.CommanderType.Captain : AICommanderComponent.CommanderType.Lieutenant].Add(commander);
            // The same list instance goes on the commander, so the team and all its commanders
            // share one list.
            commander.AddComponent(aiCommanders);
            // Neither component inside the extra is added to the entity here. Harvesting is added
            // later, and only when the AI has a harvesting ability.
            commander.AddComponent(new AICommanderExtraComponent
            {
                AIHarvestingComponent = new AIHarvestingComponent(),
                AIInfrastructureComponent = new AIInfrastructureComponent(),
            });

            // May be null; the position step checks it before reading the team.
            Commander<Sim> commanderComponent = commander.GetComponent<Commander<Sim>>();
            // Only a SimulationBase gives access to the attribute database and settings. Otherwise
            // level stays null and the method ends before the tactics step.
            var simulation = entityProcess as SimulationBase;
            LevelAttributes level = null;
            if (simulation != null)
            {
                // Every level is scanned with no break, so if two share the settings' level name,
                // the last one wins.
                foreach (LevelAttributes candidate in simulation.AttributeDB.GetAll<LevelAttributes>())
                {
                    if (candidate.Name == simulation.Settings.LevelName)
                    {
                        level = candidate;
                    }
                }
            }

            // The commander stands at the start location of its team.
            if (level?.StartLocations != null && commanderComponent?.Team != null && !commander.HasComponent<PositionComponent>())
            {
                foreach (LevelAttributes.LoadoutLocation startLocation in level.StartLocations)
                {
                    // The first start location whose team reference resolves to this commander's
                    // team is used. Its map location becomes the position, with 0 as the added
                    // coordinate.
                    if (startLocation.Team?.Resolved == commanderComponent.Team)
                    {
                        commander.AddComponent(PositionComponent.Reserve(new Carbon.Core.Numerics.Q64.Vector3(startLocation.MapLocation, 0)));
                        break;
                    }
                }
            }

            // The team's tactics, from the AI's tactical data.
            Entity<Sim> teamEntity = commander.Parent;
            // Tactics are made once per team. An invalid parent, a team that already has tactics,
            // or no level ends here. Level is only set when the simulation cast succeeded, so
            // simulation is non-null past this check.
            if (!teamEntity.IsValid || teamEntity.HasComponent<AITacticalComponent>() || level == null)
            {
                return;
            }
            // The last GameAttributes in the database wins; null when there are none.
            GameAttributes gameAttributes = null;
            foreach (GameAttributes candidate in simulation.AttributeDB.GetAll<GameAttributes>())
            {
                gameAttributes = candidate;
            }
            // The level's AI attributes win when present and not empty; otherwise the game's are
            // used, which may be null.
            DolphinAIAttributes aiAttributes = level.AIAttributes != null && !level.AIAttributes.IsEmpty()
                ? (DolphinAIAttributes)level.AIAttributes
                : gameAttributes?.AIAttributes;

            AITacticalAttributes tacticalAttributes = aiAttributes?.AITacticalAttributes;
            // Without wave data the team gets no tactics, targets or attack group, and the
            // harvesting step is not reached either.
            if (tacticalAttributes?.TacticalWaveAttributesCollection == null || tacticalAttributes.TacticalWaveAttributesCollection.Length == 0)
            {
                return;
            }

            var tactical = new AITacticalComponent();
            tactical.Attributes = tacticalAttributes;
            // E.g. three wave entries give MaxAttackWaves 3. The current wave is initialized from
            // entry 0 at index 0, and the default size is copied from its launch population
            // threshold.
            tactical.MaxAttackWaves = tacticalAttributes.TacticalWaveAttributesCollection.Length;
            tactical.Wave = new AttackWave();
            tactical.Wave.Initialize(tacticalAttributes.TacticalWaveAttributesCollection[0], 0);
            tactical.DefaultWaveSize = tactical.Wave.LaunchWavePopulationThreshold;
            teamEntity.AddComponent(tactical);

            teamEntity.AddComponent(new AITeamTargetsComponent { TargetPriorityOrder = new System.Collections.Generic.Dictionary<Entity<Sim>, Carbon.Core.Collections.Collection<Entity<Sim>>>() });

            // The attack group is led by the commander that built the tactics. It holds the same
            // wave object as the tactical component, so changes made through either are seen by
            // both.
            var waves = new AIGroupComponent<Sim>();
            waves.Type = AIGroupType.Attack;
            waves.Commander = commander;
            waves.AttackWaves.Add(tactical.Wave);
            teamEntity.AddComponent(waves);

            // An AI that harvests (its workers join the captain's requested group, so it needs the
            // team's waves): its commander's harvesting runs (its nodes, its workers), and the
            // team's plan selects as its worker template the ability its workers harvest with.
            AIHarvestingAttributes harvestingAttributes = aiAttributes?.HarvestingAttributes;
            if (harvestingAttributes?.HarvestingAbility?.Target != null)
            {
                // The harvesting component already kept in the extra is the one added, so both
                // refer to one instance.
                commander.AddComponent(commander.GetComponent<AICommanderExtraComponent>().AIHarvestingComponent);
                // Reads the plan component the team received together with a newly made shared
                // commander list.
                teamEntity.GetComponent<AIBehaviorPlanComponent>().WorkerTemplateSelector.SelectedTemplate.Ability = harvestingAttributes.HarvestingAbility.Target;
            }
        }

        /// <summary>
        /// Responsible for creating the EntityInitializer delegate to assign initialization to this particular entity type.
        /// </summary>
        /// <returns>A delegate for the initialization function to be assigned.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static EntityInitializer<TEntity> Create(IEventBroadcaster eventBroadcaster)
        {
            // The lambda captures the broadcaster, so every entity built through this delegate
            // uses the one passed here.
            return (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, eventBroadcaster);
        }
        #endregion
    }
}
