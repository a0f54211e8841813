using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Pathfinding;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Trigger volumes, power-ups, notifications, grid modifiers, adjacency and power grid providers
    // in sessions of the example host over the shipped data. No built code moves units yet, so the
    // steps place them the way built code reads positions: through their PositionComponent.
    [Collection(ExampleHostCollection.Name)]
    public class TriggersTests
    {
        // The entity made from the named blueprint for the local commander, standing at (x, y).
        internal static Entity<Sim> Spawn(Sim.Simulation sim, string blueprintName, int x, int y)
        {
            EntityBlueprint blueprint = (EntityBlueprint)sim.AttributeDB.FindObjectByName(blueprintName);
            Entity<Sim> entity = sim.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
            {
                Label = blueprintName,
                Blueprint = blueprint,
                LifetimeStage = EntityLifetimeStage.Completed,
                CreationPayload = new SimCreationPayload
                {
                    CommanderEntity = sim.LocalCommander,
                    ParentEntity = sim.LocalCommander,
                    HasPosition = true,
                    Position = new Vector3(x, 0, y),
                    HasOrientation = true,
                },
            });
            Place(entity, x, y);
            return entity;
        }

        internal static void Place(Entity<Sim> entity, int x, int y)
        {
            PositionComponent position = entity.GetComponent<PositionComponent>() ?? entity.AddComponent(new PositionComponent());
            position.PreviousPosition3 = position.Position3;
            position.Position3 = new Vector3(x, 0, y);
        }

        internal static Entity<Sim> Scout(Sim.Simulation sim)
        {
            foreach (Entity<Sim> entity in sim.EntitySystem.Query().HasAll<EntityInitializationComponent<Sim>>())
            {
                if (entity.GetComponent<EntityInitializationComponent<Sim>>().Blueprint.Name == "Scout")
                {
                    return entity;
                }
            }
            return Entity<Sim>.None;
        }

        private static string Name(ActionBase action) => action.ActionProvider.Name;

        // The scout walks into the beacon's volume, stays a frame and walks out: the enter action
        // runs once on the scout, the exit action once, and both changes are told.
        [Fact]
        public void AUnitEnteringAVolumeRunsItsEnterActionOnceAndLeavingRunsItsExitAction()
        {
            var actions = new ConcurrentQueue<string>();
            var changes = new ConcurrentQueue<string>();
            Entity<Sim> scout = Entity<Sim>.None;
            Entity<Sim> beacon = Entity<Sim>.None;
            SessionSteps.RunSteps(1,
                sim =>
                {
                    scout = Scout(sim);
                    sim.AddHandler<EnqueueActionEvent>(e => actions.Enqueue(Name(e.Action) + (e.Principal == scout ? " by scout" : " by other")));
                    sim.AddHandler<TriggerVolumeContentsModifiedEvent>(e => changes.Enqueue(e.TriggeringChange + " " + e.TriggerVolumeName + (e.TriggerVolumeEntity == beacon ? "" : " of other")));
                    beacon = Spawn(sim, "Beacon", 20, 20);
                    Place(scout, 30, 30);
                },
                sim => Place(scout, 21, 20),
                sim => Place(scout, 20, 21),
                sim => Place(scout, 30, 30),
                sim => { });

            Assert.Equal(new[] { "Beacon entered by scout", "Beacon left by scout" }, actions.ToArray());
            Assert.Equal(new[] { "Entering Beacon", "Exiting Beacon" }, changes.ToArray());
        }

        // The wall's footprint comes from its texture through the asset pipeline, which the
        // example host does not run; the JSON reader leaves it empty, so the steps give it here.
        internal static void GiveWallItsFootprint(Sim.Simulation sim)
        {
            ((GridConnectivityModifierAttributes)sim.AttributeDB.FindObjectByName("Wall footprint")).Foundation = new Grid2(2);
        }

        internal static PathfindingGridLayer Walkers(ExampleHost host) => host.Map.GroundPathfindingGridLayer;

        // A wall blocks the two by two cells it stands on for walkers, so no path leads into
        // them, and frees them when it is despawned.
        [Fact]
        public void AGridModifierBlocksItsCellsForPathfindingAndFreesThemWhenRemoved()
        {
            var blocked = new List<string>();
            Entity<Sim> wall = Entity<Sim>.None;
            SessionSteps.InSession(host =>
            {
                SessionSteps.Run(host, sim =>
                {
                    GiveWallItsFootprint(sim);
                    wall = Spawn(sim, "Wall", 10, 10);
                }, untilNextFrame: true);
                SessionSteps.Run(host, sim =>
                {
                    blocked.Add(Blocked(host));
                    blocked.Add(Walkers(host).FindPath(new GridCellID(5, 10), new GridCellID(11, 11), new Collection<PathNode>()).Found ? "reached" : "unreachable");
                    sim.Post(TriggerEntityDespawnEvent.GetEvent(wall));
                }, untilNextFrame: true);
                SessionSteps.Run(host, sim =>
                {
                    blocked.Add(Blocked(host));
                    blocked.Add(Walkers(host).FindPath(new GridCellID(5, 10), new GridCellID(11, 11), new Collection<PathNode>()).Found ? "reached" : "unreachable");
                });
            });

            Assert.Equal(new[] { "(10, 10) (10, 11) (11, 10) (11, 11)", "unreachable", "", "reached" }, blocked);
        }

        // The blocked cells of the map, in column order, but for those the level's pathfinding
        // texture blocks.
        private static string Blocked(ExampleHost host)
        {
            PathfindingGridLayer layer = Walkers(host);
            var cells = new List<string>();
            for (int x = 0; x < layer.GridRect.Columns; ++x)
            {
                for (int y = 0; y < layer.GridRect.Rows; ++y)
                {
                    if (layer.IsBlocked(new GridCellID(x, y)) && !host.LevelBlockedCells.Contains(new GridCellID(x, y)))
                    {
                        cells.Add(new GridCellID(x, y).ToString());
                    }
                }
            }
            return string.Join(" ", cells);
        }

        // Two walls side by side are adjacent to each other and each runs its adjacency action
        // once on the other; a wall standing apart has no neighbours.
        [Fact]
        public void AdjacentBuildingsAreReportedAdjacent()
        {
            var actions = new ConcurrentQueue<string>();
            var neighbours = new List<string>();
            Entity<Sim> a = Entity<Sim>.None, b = Entity<Sim>.None, c = Entity<Sim>.None;
            string NameOf(Entity<Sim> e) => e == a ? "a" : e == b ? "b" : e == c ? "c" : "other";
            string Neighbours(Entity<Sim> e) => NameOf(e) + ":" + string.Join(",", e.GetComponent<AdjacencyComponent>().AdjacencyEntityHashSet.Select(NameOf));
            SessionSteps.RunSteps(1,
                sim =>
                {
                    GiveWallItsFootprint(sim);
                    sim.AddHandler<EnqueueActionEvent>(e => actions.Enqueue(Name(e.Action) + " " + NameOf(e.Principal) + " with " + NameOf(e.Accessory.TargetEntity)));
                    a = Spawn(sim, "Wall", 10, 10);
                    b = Spawn(sim, "Wall", 12, 10);
                    c = Spawn(sim, "Wall", 20, 20);
                },
                sim => { },
                sim => neighbours.AddRange(new[] { Neighbours(a), Neighbours(b), Neighbours(c) }));

            Assert.Equal(new[] { "a:b", "b:a", "c:" }, neighbours);
            Assert.Equal(new[] { "Wall joined a with b", "Wall joined b with a" }, actions.ToArray());
        }

        // Whether the cell under the entity is powered on its commander's grid.
        private static string Powered(Sim.Simulation sim, Entity<Sim> entity)
        {
            PowerGridComponent grid = sim.LocalCommander.GetComponent<PowerGridComponent>();
            GridCellID cell = new GridCellID((int)entity.GetComponent<PositionComponent>().Position2.X, (int)entity.GetComponent<PositionComponent>().Position2.Y);
            return grid != null && grid.PoweredCells.GetValue(cell) > 0 ? "powered" : "unpowered";
        }

        // A pylon of radius 3 powers the wall two cells away and not the one ten cells away; its
        // power goes with it when it is despawned.
        [Fact]
        public void APowerGridProviderPowersTheBuildingsInItsRadius()
        {
            var seen = new List<string>();
            Entity<Sim> pylon = Entity<Sim>.None, near = Entity<Sim>.None, far = Entity<Sim>.None;
            SessionSteps.RunSteps(1,
                sim =>
                {
                    GiveWallItsFootprint(sim);
                    near = Spawn(sim, "Wall", 32, 30);
                    far = Spawn(sim, "Wall", 40, 30);
                    pylon = Spawn(sim, "Pylon", 30, 30);
                },
                sim =>
                {
                    seen.Add(Powered(sim, near) + " " + Powered(sim, far));
                    sim.Post(TriggerEntityDespawnEvent.GetEvent(pylon));
                },
                sim => seen.Add(Powered(sim, near) + " " + Powered(sim, far)));

            Assert.Equal(new[] { "powered unpowered", "unpowered unpowered" }, seen);
        }

        // A wall of the player finishes its construction: the commander's dispatcher tells the
        // presentation its construction notification for that wall; an entity of no commander
        // has no dispatcher and tells nothing.
        [Fact]
        public void ANotificationDispatcherTellsItsEventWhenItsTriggerFires()
        {
            var told = new ConcurrentQueue<string>();
            Entity<Sim> wall = Entity<Sim>.None;
            SessionSteps.InSession(host =>
            {
                SessionSteps.Run(host, sim =>
                {
                    sim.AddHandler<NotificationRequestEvent>(e => told.Enqueue(e.Notification.Name + (e.TriggeringEntity == wall ? " for the wall" : " for another")));
                    GiveWallItsFootprint(sim);
                    wall = Spawn(sim, "Wall", 10, 10);
                    sim.Post(ConstructionFinishedEvent.GetEvent(wall));
                    sim.Post(ConstructionFinishedEvent.GetEvent(sim.MakeEntity("ownerless")));
                }, untilNextFrame: true);
                Assert.True(host.WaitUntil(() => host.EventsSeen.Contains(nameof(NotificationRequestEvent)), SessionSteps.Timeout));
            });

            Assert.Equal(new[] { "Construction complete for the wall" }, told.ToArray());
        }

        // The shipped data with the power-ups' maximum activation time.
        private static string WritePowerUpLevel(double maximumActivationTime) => SessionSteps.WriteData(data =>
        {
            foreach (System.Text.Json.Nodes.JsonNode entry in data)
            {
                if ((string)entry["type"] == "PowerUpManagerAttributes")
                {
                    entry["MaximumActivationTime"] = maximumActivationTime;
                }
            }
        });

        private static Entity<Sim> Crate(Sim.Simulation sim)
        {
            foreach (Entity<Sim> entity in sim.EntitySystem.Query().HasAll<EntityInitializationComponent<Sim>>())
            {
                if (entity.GetComponent<EntityInitializationComponent<Sim>>().Blueprint.Name == "Crate")
                {
                    return entity;
                }
            }
            return Entity<Sim>.None;
        }

        // The level's power-up group idles for a second, counts down half a second and opens its
        // mandatory crate at its location (the shipped level's power-up layer); the scout, ordered
        // to move onto it, gets the crate's action and the pick-up is told, and the crate is gone.
        [Fact]
        public void APowerUpGroupSpawnsItsPowerUpAfterItsIdleTimeAndAUnitReachingItGetsItsAction()
        {
            var actions = new ConcurrentQueue<string>();
            var pickups = new ConcurrentQueue<string>();
            uint spawnFrame = 0;
            Entity<Sim> scout = Entity<Sim>.None, crate = Entity<Sim>.None;
            SessionSteps.InSession(SessionSteps.StartSession(null, 0), host =>
            {
                SessionSteps.Run(host, sim =>
                {
                    scout = Scout(sim);
                    Place(scout, 36, 40);
                    sim.AddHandler<EnqueueActionEvent>(e => actions.Enqueue(Name(e.Action) + (e.Principal == scout ? " for scout" : " for other")));
                    sim.AddHandler<PowerUpPickedUpEvent>(e => pickups.Enqueue(e.PowerUpAttributes.Name + " at " + e.LocationName + (e.CollectingEntity == scout ? " by scout" : " by other")));
                }, untilNextFrame: true);
                for (int i = 0; i < 40 && !crate.IsValid; ++i)
                {
                    SessionSteps.Run(host, sim =>
                    {
                        crate = Crate(sim);
                        spawnFrame = sim.SimHead.Absolute;
                    }, untilNextFrame: true);
                }
                Assert.True(crate.IsValid);
                SessionSteps.Cast(host, "Move", scout, Target<Sim>.Create(new Vector3(new Vector2(40, 40), Real.Zero)));
                Assert.True(SessionSteps.StepUntil(host, () => !crate.IsValid, 20));
            });

            // Ten idle frames and five of countdown at ten frames a second.
            Assert.InRange(spawnFrame, 15u, 20u);
            Assert.Equal(new[] { "Speed boost for scout" }, actions.ToArray());
            Assert.Equal(new[] { "Speed crate at north by scout" }, pickups.ToArray());
            Assert.False(crate.IsValid);
        }

        // A shrine whose activation requirement holds activates on its first frame and runs its
        // activation action once, though it stays for several frames.
        [Fact]
        public void AnEntityActivatesOnceItsRequirementHoldsAndRunsItsActivationAction()
        {
            var actions = new ConcurrentQueue<string>();
            Entity<Sim> shrine = Entity<Sim>.None;
            int count = -1;
            SessionSteps.RunSteps(1,
                sim =>
                {
                    sim.AddHandler<EnqueueActionEvent>(e => actions.Enqueue(Name(e.Action) + (e.Principal == shrine ? " by shrine" : " by other")));
                    shrine = Spawn(sim, "Shrine", 15, 15);
                },
                sim => { },
                sim => { },
                sim => count = shrine.GetComponent<EntityActivationComponent>().ActivationCount);

            Assert.Equal(new[] { "Shrine awakened by shrine" }, actions.ToArray());
            Assert.Equal(1, count);
        }

        // The shrine's interaction element announces it as targetable to the simulation and as
        // player controllable to the presentation; the scout has no interaction element.
        [Fact]
        public void AnInteractionElementAnnouncesItsEntityAsTargetableAndControllable()
        {
            var targetable = new ConcurrentQueue<Entity<Sim>>();
            Entity<Sim> shrine = Entity<Sim>.None;
            var checks = new List<bool>();
            SessionSteps.InSession(host =>
            {
                SessionSteps.Run(host, sim =>
                {
                    sim.AddHandler<TargetableCreatedEvent>(e => targetable.Enqueue(e.Entity));
                    shrine = Spawn(sim, "Shrine", 15, 15);
                    checks.Add(InteractionHelper.IsTargetable(shrine));
                    checks.Add(InteractionHelper.IsPlayerControllable(shrine));
                    checks.Add(InteractionHelper.IsTargetable(Scout(sim)));
                }, untilNextFrame: true);
                Assert.True(host.WaitUntil(() => host.EventsSeen.Contains(nameof(PlayerControllableEntityCreatedEvent)), SessionSteps.Timeout));
            });

            Assert.Equal(new[] { true, true, false }, checks);
            Assert.Equal(new[] { shrine }, targetable.ToArray());
        }

        // The scout stands in the flag's capture volume for its capture time and captures it.
        [Fact]
        public void AUnitInACapturablesVolumeCapturesIt()
        {
            Entity<Sim> flag = Entity<Sim>.None, scout = Entity<Sim>.None;
            var states = new List<int>();
            var steps = new List<Action<Sim.Simulation>>
            {
                sim =>
                {
                    scout = Scout(sim);
                    Place(scout, 30, 30);
                    flag = Spawn(sim, "Flag", 20, 20);
                },
                sim =>
                {
                    states.Add(flag.GetComponent<CapturableComponent>().CurrentState);
                    Place(scout, 20, 21);
                },
            };
            for (int i = 0; i < 14; ++i)
            {
                steps.Add(sim => { });
            }
            steps.Add(sim => states.Add(flag.GetComponent<CapturableComponent>().CurrentState));
            SessionSteps.RunSteps(1, steps.ToArray());

            Assert.Equal(new[] { CaptureState.Idle, CaptureState.Captured }, states);
        }

        // Notes the entities a volume's callback ran for.
        private sealed class Noted : Carbon.Core.Delegates.IParameterizedActionDelegate<Entity<Sim>>, Carbon.Core.Delegates.IParameterizedPredicateDelegate<Entity<Sim>>
        {
            public readonly ConcurrentQueue<Entity<Sim>> Entities = new ConcurrentQueue<Entity<Sim>>();
            public Entity<Sim> Rejected;

            public void Execute(Entity<Sim> argument) => Entities.Enqueue(argument);

            bool Carbon.Core.Delegates.IParameterizedPredicateDelegate<Entity<Sim>>.Execute(Entity<Sim> argument) => argument != Rejected;
        }

        // Volumes added and removed through the events the add-volume action and its undo post:
        // a volume that triggers once runs for the first entity in and is gone; a filtered entity
        // never enters; a removed volume triggers no more.
        [Fact]
        public void VolumesTriggerOnceFilterAndGoWhenRemoved()
        {
            var once = new Noted();
            var filtered = new Noted();
            var removed = new Noted();
            Entity<Sim> scout = Entity<Sim>.None, other = Entity<Sim>.None, owner = Entity<Sim>.None;
            bool onceLeft = true;
            SessionSteps.RunSteps(1,
                sim =>
                {
                    scout = Scout(sim);
                    Place(scout, 30, 30);
                    other = Spawn(sim, "Shrine", 31, 31);
                    owner = Spawn(sim, "Shrine", 5, 5);
                    filtered.Rejected = scout;
                    sim.Post(AddTriggerVolumeEvent.GetEvent(owner, "once", 3, HeightConstraint.AnyHeight, null, once, null, true));
                    sim.Post(AddTriggerVolumeEvent.GetEvent(owner, "filtered", 3, HeightConstraint.AnyHeight, filtered, filtered, null, false));
                    sim.Post(AddTriggerVolumeEvent.GetEvent(owner, "removed", 3, HeightConstraint.AnyHeight, null, removed, null, false));
                },
                sim =>
                {
                    Place(scout, 5, 6);
                    sim.Post(RemoveTriggerVolumeEvent.GetEvent(owner, "removed"));
                },
                sim => Place(other, 6, 5),
                sim => onceLeft = owner.GetComponent<TriggerVolumeComponent>().ActiveTriggerVolumes.Contains("once"));

            Assert.Equal(new[] { scout }, once.Entities.ToArray());
            Assert.False(onceLeft);
            Assert.Equal(new[] { other }, filtered.Entities.ToArray());
            Assert.Empty(removed.Entities);
        }

        // Overlapping walls share cells: the first one removed frees only its own cells, and a
        // cell blocked before a wall stood on it stays blocked after the wall goes.
        [Fact]
        public void GridModifiersFreeOnlyTheCellsNoOtherModifierBlocks()
        {
            var blocked = new List<string>();
            Entity<Sim> a = Entity<Sim>.None, b = Entity<Sim>.None;
            SessionSteps.InSession(host =>
            {
                SessionSteps.Run(host, sim =>
                {
                    GiveWallItsFootprint(sim);
                    Walkers(host).SetBlocked(new GridCellID(12, 11), true);
                    a = Spawn(sim, "Wall", 10, 10);
                    b = Spawn(sim, "Wall", 11, 10);
                }, untilNextFrame: true);
                SessionSteps.Run(host, sim =>
                {
                    blocked.Add(Blocked(host));
                    sim.Post(TriggerEntityDespawnEvent.GetEvent(a));
                }, untilNextFrame: true);
                SessionSteps.Run(host, sim =>
                {
                    blocked.Add(Blocked(host));
                    sim.Post(TriggerEntityDespawnEvent.GetEvent(b));
                }, untilNextFrame: true);
                SessionSteps.Run(host, sim => blocked.Add(Blocked(host)));
            });

            Assert.Equal(new[]
            {
                "(10, 10) (10, 11) (11, 10) (11, 11) (12, 10) (12, 11)",
                "(11, 10) (11, 11) (12, 10) (12, 11)",
                "(12, 11)",
            }, blocked);
        }

        // Two pylons power the cells between them twice: removing one leaves those powered and
        // unpowers only the cells it alone reached.
        [Fact]
        public void ACellStaysPoweredWhileAnyProviderReachesIt()
        {
            var seen = new List<string>();
            Entity<Sim> west = Entity<Sim>.None, east = Entity<Sim>.None, between = Entity<Sim>.None, westOnly = Entity<Sim>.None;
            SessionSteps.RunSteps(1,
                sim =>
                {
                    west = Spawn(sim, "Pylon", 30, 30);
                    east = Spawn(sim, "Pylon", 34, 30);
                    between = Spawn(sim, "Shrine", 32, 30);
                    westOnly = Spawn(sim, "Shrine", 28, 30);
                },
                sim =>
                {
                    seen.Add(Powered(sim, between) + " " + Powered(sim, westOnly));
                    sim.Post(TriggerEntityDespawnEvent.GetEvent(west));
                },
                sim => seen.Add(Powered(sim, between) + " " + Powered(sim, westOnly)));

            Assert.Equal(new[] { "powered powered", "powered unpowered" }, seen);
        }

        // A construction notification whose requirement the wall does not meet is not told.
        [Fact]
        public void ANotificationWhoseRequirementFailsIsNotTold()
        {
            var told = new ConcurrentQueue<string>();
            SessionSteps.InSession(host =>
            {
                SessionSteps.Run(host, sim =>
                {
                    var dispatcher = (NotificationDispatcherAttributes)sim.AttributeDB.FindObjectByName("Commander notifications");
                    dispatcher.BasicNotifications.Items[0].Requirement = ((RequirementBase)sim.AttributeDB.FindObjectByName("Is a shrine")).CreateEntityReference();
                    sim.AddHandler<NotificationRequestEvent>(e => told.Enqueue(e.Notification.Name));
                    GiveWallItsFootprint(sim);
                    sim.Post(ConstructionFinishedEvent.GetEvent(Spawn(sim, "Wall", 10, 10)));
                    sim.Post(ConstructionFinishedEvent.GetEvent(Spawn(sim, "Shrine", 20, 20)));
                }, untilNextFrame: true);
            });

            Assert.Equal(new[] { "Construction complete" }, told.ToArray());
        }

        // Nobody reaches the crate: it closes when the maximum activation time is up, and the
        // group idles and counts down again before its next crate.
        [Fact]
        public void AnUntakenPowerUpClosesAfterItsActivationTimeAndTheGroupSpawnsAgain()
        {
            string dataFolder = WritePowerUpLevel(maximumActivationTime: 1);
            var frames = new ConcurrentQueue<string>();
            var actions = new ConcurrentQueue<string>();
            SessionSteps.InSession(SessionSteps.StartSession(dataFolder, 0), host =>
            {
                System.IO.Directory.Delete(dataFolder, true);
                SessionSteps.Run(host, sim =>
                {
                    sim.AddHandler<EnqueueActionEvent>(e => actions.Enqueue(Name(e.Action)));
                    sim.AddHandler<AddTriggerVolumeEvent>(e => frames.Enqueue("opened at " + sim.SimHead.Absolute));
                    sim.AddHandler<TriggerEntityDespawnEvent>(e => frames.Enqueue("closed at " + sim.SimHead.Absolute));
                });
                Assert.True(host.WaitUntil(() => frames.Count >= 3, SessionSteps.Timeout));
            });

            // Open after ten idle frames and five of countdown, closed a second later; the next
            // crate after a frame of closing, another ten idle and five countdown frames.
            Assert.Equal(new[] { "opened at 17", "closed at 27", "opened at 45" }, frames.Take(3));
            Assert.Empty(actions);
        }
    }
}
