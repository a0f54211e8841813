using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed partial class Sim
    {
        /// <summary>
        /// The beginning of a game: the teams, one commander per player slot, the starting entities
        /// of the slots' start locations and the level's placed entities, created in that order
        /// before the first frame.
        /// </summary>
        public sealed partial class Simulation
        {
            /// <summary>
            /// What a player slot brings to the start: its commander, its team and the start
            /// location whose loadout it spawns (null for none).
            /// </summary>
            private struct SlotStart
            {
                public PlayerLoadoutSlot Loadout;
                public SlotAttributesEntry LevelSlot;
                public TeamAttributes Team;
                public LevelAttributes.LoadoutLocation StartLocation;
                public Entity<Sim> Commander;
            }

            /// <summary>
            /// The pooled components that the start reserves, directly or through the registered
            /// initializers, get their component IDs and pools before the first entity is made.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void InitializeStartComponentPools()
            {
                Commander<Sim>.InitializePooledComponentID(EntitySystem, ComponentPools);
                CommanderOwnership<Sim>.InitializePooledComponentID(EntitySystem, ComponentPools);
                AggroComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
                AggroReactionComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
                AdjacencyComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
                EntityModeComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
                VerticalParabolicComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
                CamouflageProviderComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
                ArmorComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
                PositionComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
                OrientationComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
                SightComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
                FogOfWarComponent.InitializePooledComponentID(EntitySystem, ComponentPools);
            }

            /// <summary>
            /// Pairs each player slot with the level's slot of the same index and, unless it is an
            /// observer or its level slot consumes no start location, with the next start location,
            /// whose team it joins; a slot without a start location takes the first team its level
            /// slot offers.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static SlotStart[] GetSlotStarts(PlayerLoadoutSlot[] loadouts, LevelAttributes level)
            {
                var starts = new SlotStart[loadouts?.Length ?? 0];
                int nextStartLocation = 0;
                for (int i = 0; i < starts.Length; ++i)
                {
                    ref SlotStart start = ref starts[i];
                    start.Loadout = loadouts[i];
                    int slotID = start.Loadout.SlotID;
                    if (level?.CommanderSlots != null && slotID >= 0 && slotID < level.CommanderSlots.Length)
                    {
                        start.LevelSlot = level.CommanderSlots[slotID];
                    }

                    SlotAttributes slotAttributes = start.LevelSlot?.SlotAttributes?.Resolved;
                    bool consumesStartLocation = start.Loadout.PlayerType != PlayerType.Observer && (slotAttributes == null || slotAttributes.ConsumesStartLocation);
                    if (consumesStartLocation && level?.StartLocations != null && nextStartLocation < level.StartLocations.Length)
                    {
                        start.StartLocation = level.StartLocations[nextStartLocation++];
                        start.Team = start.StartLocation.Team?.Resolved;
                    }

                    if (start.Team == null && slotAttributes?.AvailableTeams != null && slotAttributes.AvailableTeams.Length > 0)
                    {
                        start.Team = slotAttributes.AvailableTeams[0]?.Resolved;
                    }
                }
                return starts;
            }

            /// <summary>
            /// One team entity per team, in the order the slots name them, entered in the team map
            /// and announced.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void CreateTeams(SlotStart[] starts, TeamMap teamMap)
            {
                for (int i = 0; i < starts.Length; ++i)
                {
                    TeamAttributes teamAttributes = starts[i].Team;
                    if (teamAttributes == null || teamMap.ContainsKey(teamAttributes))
                    {
                        continue;
                    }

                    Entity<Sim> team = MakeEntity(teamAttributes.Name ?? teamAttributes.TeamName);
                    team.AddComponent(Team<Sim>.Reserve(teamAttributes));
                    teamMap.Add(teamAttributes, team);
                    Post(TeamCreatedEvent<Sim>.GetEvent(team, teamAttributes));
                }
            }

            /// <summary>
            /// The slot's commander is made from the blueprint of its roster's commander and
            /// carries the slot's player data; it joins its team and is announced. A roster that
            /// names no commander blueprint leaves the slot without a commander.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private Entity<Sim> CreateCommander(SlotStart start, TeamMap teamMap)
            {
                PlayerLoadoutRosterItem rosterCommander = start.Loadout.Roster.Commander;
                EntityBlueprint blueprint = rosterCommander.BlueprintItem ?? AttributeDB.GetObject<EntityBlueprint>(rosterCommander.ItemID);
                if (blueprint == null)
                {
                    return Entity<Sim>.None;
                }

                Entity<Sim> commanderEntity = MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
                {
                    Label = blueprint.Name,
                    Blueprint = blueprint,
                    LifetimeStage = EntityLifetimeStage.Completed,
                });

                CommanderAttributes commanderAttributes = blueprint.FindElement<CommanderAttributes>();
                Commander<Sim> commander = commanderEntity.AddComponent(Commander<Sim>.Reserve(commanderAttributes));
                commander.Team = start.Team;
                commander.EntityID = commanderEntity.Id;
                commander.SlotID = start.Loadout.SlotID;
                commander.NetworkID = start.Loadout.NetworkPlayerID;
                commander.PlayerName = start.Loadout.Name;
                commander.PlayerType = start.Loadout.PlayerType;
                commander.EliminationIndependent = start.LevelSlot != null && start.LevelSlot.EliminationIndependent;

                if (start.Team != null)
                {
                    teamMap[start.Team].GetComponent<Team<Sim>>().AddCommander(commanderEntity);
                    commanderEntity.SetParent(teamMap[start.Team]);
                }

                Post(CommanderCreatedEvent<Sim>.GetEvent(commanderEntity, commanderAttributes));
                return commanderEntity;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static CommanderInitializationInfo GetInitializationInfo(SlotStart start)
            {
                return new CommanderInitializationInfo
                {
                    ControllingPlayerID = start.Loadout.NetworkPlayerID,
                    SlotIndex = start.Loadout.SlotID,
                    SlotFilled = start.Commander.IsValid,
                    TeamAttributes = start.Team,
                    SlotAttributes = start.LevelSlot?.SlotAttributes?.Resolved,
                    MetagameSerializedData = start.Loadout.MetagameSerializedData,
                    CommanderEntity = start.Commander,
                    AlliedSlots = start.Loadout.AlliedPlayerIndices,
                    HostileSlots = start.Loadout.HostilePlayerIndices,
                };
            }

            /// <summary>
            /// The start location's loadout: each starting entity is placed at its offset from the
            /// spawn point, owned by and parented to the slot's commander.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void SpawnStartLoadout(SlotStart start)
            {
                PlayerSpawnLoadout loadout = start.StartLocation?.Loadout?.Resolved;
                if (loadout?.StartingEntities == null || !start.Commander.IsValid)
                {
                    return;
                }

                foreach (PlayerSpawnLoadout.PlaceableEntityLocation startingEntity in loadout.StartingEntities)
                {
                    Vector2 location = start.StartLocation.MapLocation + startingEntity.OffsetFromSpawn;
                    SpawnStartEntity(startingEntity.EntityBlueprint.Resolved, start.Commander, location, start.StartLocation.Orientation);
                }
            }

            /// <summary>
            /// The level's placed entities, each owned by the commander of its player slot when
            /// that slot has one, at the centre of its cell; those with a script variable name are
            /// registered with the scripts under it.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void SpawnPlacedEntities(LevelAttributes level, SlotStart[] starts)
            {
                LevelAttributes.PlaceableEntityLayer layer = level?.PlacedEntitiesLayer?.Resolved;
                if (layer?.PlacedEntities == null)
                {
                    return;
                }

                foreach (LevelAttributes.PlaceableEntityDescriptor placed in layer.PlacedEntities)
                {
                    Entity<Sim> commander = Entity<Sim>.None;
                    for (int i = 0; i < starts.Length; ++i)
                    {
                        if (starts[i].Loadout.SlotID == placed.PlayerSlot)
                        {
                            commander = starts[i].Commander;
                        }
                    }

                    var cellCentre = new Vector2(placed.CellX, placed.CellY) + new Vector2(Real.Half, Real.Half);
                    Entity<Sim> entity = SpawnStartEntity(placed.EntityBlueprint.Resolved, commander, cellCentre, placed.Orientation);
                    if (!string.IsNullOrEmpty(placed.ScriptVariableName))
                    {
                        Post(RegisterScriptEntityEvent.GetEvent(placed.ScriptVariableName, entity));
                    }
                }
            }

            /// <summary>
            /// The entity stands at the map location (on the ground) and faces its grid direction:
            /// the directions run clockwise from North (+Y) in eighths of a turn, headings
            /// counter-clockwise from East (+X).
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private Entity<Sim> SpawnStartEntity(EntityBlueprint blueprint, Entity<Sim> commander, Vector2 location, GridCellNeighbour facing)
            {
                return MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
                {
                    Label = blueprint.Name,
                    Blueprint = blueprint,
                    LifetimeStage = EntityLifetimeStage.Completed,
                    CreationPayload = new SimCreationPayload
                    {
                        CommanderEntity = commander,
                        ParentEntity = commander,
                        HasPosition = true,
                        Position = new Vector3(location, 0),
                        HasOrientation = true,
                        Orientation = new Orientation2(new Degree(90 - 45 * (int)facing)),
                    },
                });
            }
        }
    }
}
