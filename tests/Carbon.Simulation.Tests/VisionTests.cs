/*
 * Exercises vision, fog of war, snapshots and camouflage in a two-slot session of the example
 * host. Each test starts a fresh session and runs its checks on the simulation: either through
 * RunSteps, one frame per step, or through InSession with SessionSteps.Run, which also lets it
 * watch the host's event log and register simulation event handlers. The private helpers locate
 * the fixture's entities: the scout, slot 1's units by label, their commanders, their spot state
 * and the shared sight checker. Spot state follows from frame processing, so a change made in one
 * step is asserted on in a later step.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Scripting.Lua;
using Carbon.Simulation;
using Carbon.Simulation.ScriptModules;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Vision and fog of war in a session of the example host over the shipped data with a second
    // player slot: the scout of slot 0 sees 6 cells (stealth 3) from (10, 8); slot 1 starts at
    // (20, 8) with the data's enemy loadout: units at (14, 8) inside the scout's sight, at (30, 8)
    // outside it, a camouflaged one (in stealth mode) at (15, 10), inside its sight but beyond its
    // stealth detection, and a camouflage net at (20, 8).
    [Collection(ExampleHostCollection.Name)]
    public class VisionTests
    {
        /// <summary>
        /// The data change adds slot 1 as "Enemy" starting at (20, 8), the spawn point the class
        /// comment relies on; the remaining arguments are passed as they stand.
        /// </summary>
        private static ExampleHost StartSession() => SessionSteps.StartChangedSession(data => SessionSteps.AddSecondSlot(data, "Enemy", "Human", 20, 8, 5620), 2);

        // Runs each step as a command on its own frame, each after the previous step's frame is
        // fully processed.
        private static void RunSteps(params Action<Sim.Simulation>[] steps) => SessionSteps.RunSteps(StartSession(), steps);

        /// <summary>
        /// Single throws unless exactly one entity carries a SightComponent, so the fixture's only
        /// sight provider must be the scout.
        /// </summary>
        private static Entity<Sim> Scout(Sim.Simulation sim)
        {
            return SessionSteps.With<SightComponent>(sim).Single();
        }

        // Slot 1's units of the blueprint, nearest to the scout first.
        private static Entity<Sim>[] Units(Sim.Simulation sim, string blueprint)
        {
            // Only entities with a FogOfWarComponent can be spotted, which picks out slot 1's
            // units. Sorting by X puts the nearest first only because every such unit stands east
            // of the scout at x = 10. For "Enemy" this gives [(14, 8), (30, 8)]: index 0 is inside
            // the sight range and index 1 is outside it.
            return SessionSteps.With<FogOfWarComponent>(sim)
                .Where(entity => entity.DebugLabel == blueprint)
                .OrderBy(entity => entity.GetComponent<PositionComponent>().Position2.X)
                .ToArray();
        }

        /// <summary>
        /// For a slot 1 unit this is the enemy commander, which differs from the local commander
        /// that owns the scout.
        /// </summary>
        private static Entity<Sim> EnemyCommander(Sim.Simulation sim, Entity<Sim> unit)
        {
            return unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity;
        }

        private static SpotState StateOf(Entity<Sim> unit, Entity<Sim> commander)
        {
            // Reads the state the fog-of-war component holds for that commander on the current
            // frame, so it lags a move made within the same step.
            return unit.GetComponent<FogOfWarComponent>().GetCurrentSpotStateForCommander(commander);
        }

        // The sight checker the simulation's sight, fog-of-war and snapshot processors share.
        private static SightChecker SightCheckerOf(Sim.Simulation sim)
        {
            // Reads the simulation's private field "mContext" by reflection. If that field is
            // renamed, GetField returns null and the following GetValue call throws a
            // NullReferenceException.
            var context = (ServiceContext)typeof(Sim.Simulation).GetField("mContext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sim);
            return context.Get<SightChecker>();
        }

        [Fact]
        public void TheScoutsCommanderSpotsTheEnemyUnitInsideItsSightRangeAndNotTheOneOutside()
        {
            RunSteps(sim =>
            {
                Entity<Sim> commander = sim.LocalCommander;
                Entity<Sim>[] enemies = Units(sim, "Enemy");
                // Checks the fixture first, so that a wrong owner fails here instead of being
                // reported as a vision fault.
                Assert.Equal(commander, Scout(sim).GetComponent<CommanderOwnership<Sim>>().CommanderEntity);
                Assert.NotEqual(commander, EnemyCommander(sim, enemies[0]));

                // (14, 8) lies 4 cells from the scout at (10, 8), within its 6-cell sight.
                Assert.Equal(SpotState.Spotted, StateOf(enemies[0], commander));
                Assert.True(enemies[0].GetComponent<FogOfWarComponent>().IsSeenByCommander(commander));
                // (30, 8) lies 20 cells away, far beyond the sight range.
                Assert.Equal(SpotState.Hidden, StateOf(enemies[1], commander));
                Assert.False(enemies[1].GetComponent<FogOfWarComponent>().IsSeenByCommander(commander));
                // The enemy's commander has no observer, so it sees neither of its own units.
                Assert.Equal(SpotState.Hidden, StateOf(enemies[0], EnemyCommander(sim, enemies[0])));
            });
        }

        [Fact]
        public void AnEnemyMovedOutOfSightIsHiddenOnTheNextFrameAndTheSpotStateEventReachesThePresentation() => SessionSteps.InSession(StartSession(), host =>
        {
            // The queue is filled by the handler and read by the test after the runs finish, which
            // is why a ConcurrentQueue is used.
            var events = new ConcurrentQueue<(Entity<Sim> Unit, SpotState Now, SpotState Before)>();
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            Entity<Sim> enemy = Entity<Sim>.None;
            int seenBefore = 0;
            SessionSteps.Run(host, sim =>
            {
                enemy = Units(sim, "Enemy")[0];
                Assert.Equal(SpotState.Spotted, StateOf(enemy, commander));
                // Registered before the move so that the Spotted-to-Hidden transition is captured.
                // The tuple records the local commander's state after and before the change.
                host.Controller.SimEventSystem.AddHandler<SpotStateEvent>(e => events.Enqueue((e.Entity, e.CommanderSpotMap[commander], e.PreviousCommanderSpotMap[commander])));
                // Baseline count of the spot state events the host has seen so far, so the final
                // check measures only the event this move produces.
                seenBefore = host.EventsSeen.Count(name => name == nameof(SpotStateEvent));

                // Moved beyond the 6 cells of the scout's sight (and the unit's half cell).
                enemy.GetComponent<PositionComponent>().Position2 = new Vector2(17, 8);
                // Still Spotted immediately after the move, because spot state is recomputed only
                // when the frame is processed.
                Assert.Equal(SpotState.Spotted, StateOf(enemy, commander));
            }, untilNextFrame: true);

            SessionSteps.Run(host, sim =>
            {
                Assert.Equal(SpotState.Hidden, StateOf(enemy, commander));
            });
            // The handler records every entity's spot state event, so this asserts that the move
            // produced exactly one transition and no others.
            Assert.Equal(new[] { (enemy, SpotState.Hidden, SpotState.Spotted) }, events.ToArray());
            // Exactly one more SpotStateEvent reached the host's presentation side, matching the
            // single simulation event.
            Assert.Equal(seenBefore + 1, host.EventsSeen.Count(name => name == nameof(SpotStateEvent)));
        });

        // A unit's first spot state event, before the script's context holds any spot state,
        // reaches the script's visibility callback.
        [Fact]
        public void TheFirstSpotStateEventOfAUnitSeenReachesTheScriptsVisibilityCallback()
        {
            RunSteps(sim =>
            {
                bool ran = false;
                object storedState = null;
                var luaEvent = new Carbon.Simulation.ScriptEvents.VisibilityChangedEvent();
                // Builds the script event by hand. The lookup reports success with an empty
                // callback collection, and the dispatch delegate records that it ran along with
                // the value stored under kSpotStateCommander.
                luaEvent.Initialize(LuaEnv.Create(), null,
                    (ScriptEventTypes type, out Carbon.Core.Collections.Collection<LuaClosure> callbacks) =>
                    {
                        callbacks = new Carbon.Core.Collections.Collection<LuaClosure>();
                        return true;
                    },
                    (callbacks, data) => { ran = true; storedState = data[Carbon.Simulation.ScriptEvents.VisibilityChangedEvent.kSpotStateCommander]; });
                // The maps give the local commander Spotted now and Hidden before, so this is the
                // unit's first transition into view.
                var spotMap = new Dictionary<Entity<Sim>, SpotState> { [sim.LocalCommander] = SpotState.Spotted };
                var previousSpotMap = new Dictionary<Entity<Sim>, SpotState> { [sim.LocalCommander] = SpotState.Hidden };

                luaEvent.OnBaseEvent(SpotStateEvent.GetEvent(Units(sim, "Enemy")[0], spotMap, previousSpotMap, false));
                Assert.True(ran);
                // The stored value is converted with Convert.ToInt32 so that any numeric boxing
                // compares equal to the enum's integer value.
                Assert.Equal((int)SpotState.Spotted, System.Convert.ToInt32(storedState));
            });
        }

        [Fact]
        public void TheFogOfWarOfTheScoutsCommanderRevealsTheCellsInItsSightRangeAndNoOthers()
        {
            RunSteps(sim =>
            {
                SightChecker sightChecker = SightCheckerOf(sim);
                Entity<Sim> commander = sim.LocalCommander;
                Entity<Sim> enemyCommander = EnemyCommander(sim, Units(sim, "Enemy")[0]);
                var scout = new Vector2(10, 8);
                int revealed = 0;
                // Scans cells 0 to 63 on both axes and checks visibility at each cell's centre.
                for (int x = 0; x < 64; ++x)
                {
                    for (int y = 0; y < 64; ++y)
                    {
                        // Cell centres are offset by half a cell. For example, cell (15, 8) has
                        // its centre at (15.5, 8.5), giving 5.5² + 0.5² = 30.5 ≤ 36, so it is
                        // visible. Cell (16, 8) has its centre at (16.5, 8.5), giving 42.5 > 36,
                        // so it is not.
                        var centre = new Vector2(x, y) + new Vector2(Real.Half, Real.Half);
                        // 36 is the square of the 6-cell sight, which lets the comparison avoid a
                        // square root.
                        bool inRange = (centre - scout).SqrMagnitude <= 36;
                        Assert.Equal(inRange, sightChecker.CommanderOrVisionProvidersCanSeePosition(commander, centre));
                        // The enemy commander has no sight provider, so no cell at all may be
                        // revealed to it.
                        Assert.False(sightChecker.CommanderOrVisionProvidersCanSeePosition(enemyCommander, centre));
                        revealed += inRange ? 1 : 0;
                    }
                }
                // Keeps the test from passing vacuously. A radius-6 circle covers roughly π·36 ≈
                // 113 cell centres.
                Assert.True(revealed > 100);
            });
        }

        [Fact]
        public void ACamouflagedUnitIsNotSeenUntilItIsWithinTheScoutsStealthDetectionRange()
        {
            Entity<Sim> camouflaged = Entity<Sim>.None;
            RunSteps(
                sim =>
                {
                    camouflaged = Units(sim, "Camouflaged enemy").Single();
                    Assert.True(camouflaged.GetComponent<FogOfWarComponent>().EntityIsInStealthMode);
                    // Within the scout's sight, beyond its stealth detection.
                    Assert.Equal(SpotState.Hidden, StateOf(camouflaged, sim.LocalCommander));

                    // (12, 9) is √(2² + 1²) ≈ 2.24 cells from the scout, within its stealth
                    // detection of 3.
                    camouflaged.GetComponent<PositionComponent>().Position2 = new Vector2(12, 9);
                },
                sim =>
                {
                    // The new position takes effect once that frame is processed, so the
                    // camouflaged unit is now Spotted.
                    Assert.Equal(SpotState.Spotted, StateOf(camouflaged, sim.LocalCommander));
                });
        }

        [Fact]
        public void AMemorableUnitLeavesASnapshotWithTheCommanderWhileSeenAndTakesItAwayWhenHidden() => SessionSteps.InSession(StartSession(), host =>
        {
            Entity<Sim> enemy = Entity<Sim>.None;
            SessionSteps.Run(host, sim =>
            {
                Entity<Sim>[] enemies = Units(sim, "Enemy");
                enemy = enemies[0];
                // Single demands exactly one snapshot: the one for the visible enemy.
                Snapshot snapshot = sim.LocalCommander.GetComponent<SnapshotCollectionComponent>().Snapshots.ToArray().Single();
                Assert.Equal(enemy, snapshot.Entity);
                // The snapshot's circle is centred on the unit's position at the time it was seen.
                Assert.Equal(new Vector2(14, 8), snapshot.Circle.Center);
                // The one outside is hidden, the camouflaged one is not memorable, and the
                // enemy's commander sees nothing.
                Assert.Empty(EnemyCommander(sim, enemy).GetComponent<SnapshotCollectionComponent>().Snapshots.ToArray());

                // (40, 8) is 30 cells from the scout, so the unit leaves sight on the next frame.
                enemy.GetComponent<PositionComponent>().Position2 = new Vector2(40, 8);
            }, untilNextFrame: true);

            SessionSteps.Run(host, sim =>
            {
                Assert.Empty(sim.LocalCommander.GetComponent<SnapshotCollectionComponent>().Snapshots.ToArray());
            });
            // Across the whole session, exactly one snapshot is added and exactly one is removed.
            Assert.Equal(1, host.EventsSeen.Count(name => name == nameof(SnapshotAddedEvent)));
            Assert.Equal(1, host.EventsSeen.Count(name => name == nameof(SnapshotRemovedEvent)));
        });

        [Fact]
        public void AnAttackerIsRevealedToTheVictimsCommanderForItsRevealDurationOnly() => SessionSteps.InSession(StartSession(), host =>
        {
            var events = new ConcurrentQueue<(uint Frame, SpotState State)>();
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            uint hitFrame = 0;
            SessionSteps.Run(host, sim =>
            {
                // Index 1 is the unit at (30, 8), outside the scout's sight, so any spotting of it
                // must come from the reveal.
                Entity<Sim> attacker = Units(sim, "Enemy")[1];
                Assert.Equal(SpotState.Hidden, StateOf(attacker, commander));
                host.Controller.SimEventSystem.AddHandler<SpotStateEvent>(e =>
                {
                    if (e.Entity == attacker)
                    {
                        // Stamps each event with the frame head current when the handler runs.
                        events.Enqueue((sim.SimHead.Absolute, e.CommanderSpotMap[commander]));
                    }
                });

                // Records the frame on which the hit is posted, the baseline for the expected
                // reveal frames.
                hitFrame = sim.SimHead.Absolute;
                var payloads = new Carbon.Core.Collections.Collection<HitEvent.EventPayload>();
                // The scout is the victim, so the reveal goes to the scout's commander, the local
                // one.
                payloads.Add(new HitEvent.EventPayload(attacker, Scout(sim), HitEvent.HitType.Damage, new Vector3(-1, 0, 0)));
                sim.Post(HitEvent.GetEvent(payloads));
            });
            // Waits until five frames past the hit have been processed, well after the hiding
            // frame, so that any stray later event would show up. Countdown trace: 0.25 − 0.1 =
            // 0.15 on the hit frame and 0.05 on the next, both still revealed; −0.05 on the third
            // frame, hidden.
            Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= hitFrame + 5, SessionSteps.Timeout));

            // 0.25 seconds, counted down by 0.1 a frame before the attackers are revealed:
            // revealed (and announced) on the frame of the hit and the next, hidden from the
            // third frame on.
            Assert.Equal(new[] { (hitFrame, SpotState.Revealed), (hitFrame + 1, SpotState.Revealed), (hitFrame + 2, SpotState.Hidden) }, events.ToArray());
        });

        [Fact]
        public void ASuspendedScoutGivesNoSightUntilItWakes()
        {
            Entity<Sim> enemy = Entity<Sim>.None;
            RunSteps(
                sim =>
                {
                    enemy = Units(sim, "Enemy")[0];
                    Assert.Equal(SpotState.Spotted, StateOf(enemy, sim.LocalCommander));
                    // Suspending the scout takes effect by the next step, which expects the enemy
                    // to be Hidden.
                    sim.Post(ModifyEntitySuspensionStateEvent.GetEvent(Scout(sim), SuspensionStateChange.Suspend));
                },
                sim =>
                {
                    Assert.Equal(SpotState.Hidden, StateOf(enemy, sim.LocalCommander));
                    // Unsuspending the same entity restores its sight without a respawn.
                    sim.Post(ModifyEntitySuspensionStateEvent.GetEvent(Scout(sim), SuspensionStateChange.Unsuspend));
                },
                sim =>
                {
                    Assert.Equal(SpotState.Spotted, StateOf(enemy, sim.LocalCommander));
                });
        }

        [Fact]
        public void ADespawnedScoutGivesNoMoreSight()
        {
            Entity<Sim> enemy = Entity<Sim>.None;
            RunSteps(
                sim =>
                {
                    enemy = Units(sim, "Enemy")[0];
                    // The despawn is posted here; the following step checks that the scout's sight
                    // is gone.
                    sim.Post(TriggerEntityDespawnEvent.GetEvent(Scout(sim)));
                },
                sim =>
                {
                    // No sight provider remains once the scout has despawned.
                    Assert.Empty(SessionSteps.With<SightComponent>(sim));
                    Assert.Equal(SpotState.Hidden, StateOf(enemy, sim.LocalCommander));
                    // Even the cell the scout stood on is no longer visible to its commander.
                    Assert.False(SightCheckerOf(sim).CommanderOrVisionProvidersCanSeePosition(sim.LocalCommander, new Vector2(10, 8)));
                });
        }

        [Fact]
        public void AUnitEnteringACamouflageNetHidesThereWhenItMeetsTheHideRequirementUntilItLeaves()
        {
            RunSteps(
                sim =>
                {
                    // Single assumes the fixture's net is the only camouflage provider.
                    Entity<Sim> net = SessionSteps.With<CamouflageProviderComponent>(sim).Single();
                    Entity<Sim> enemy = Units(sim, "Enemy")[0];
                    Entity<Sim> camouflaged = Units(sim, "Camouflaged enemy").Single();
                    foreach (Entity<Sim> unit in new[] { enemy, camouflaged })
                    {
                        // The net's label is passed as the volume name. The component is asserted
                        // on straight after posting, within the same step.
                        sim.Post(TriggerVolumeContentsModifiedEvent.GetEvent(net, "Camouflage net", unit, TriggerVolumeContentsModifiedEvent.TriggerVolumeChangeType.Entering));
                        Assert.Equal(net, unit.GetComponent<InsideCamouflageComponent>().CamouflageProviderEntity);
                    }

                    // The net hides only what its requirement names (the enemy blueprint).
                    Assert.True(enemy.GetComponent<InsideCamouflageComponent>().IsHidden);
                    Assert.False(camouflaged.GetComponent<InsideCamouflageComponent>().IsHidden);

                    // Leaving removes the InsideCamouflageComponent entirely instead of clearing
                    // IsHidden.
                    sim.Post(TriggerVolumeContentsModifiedEvent.GetEvent(net, "Camouflage net", enemy, TriggerVolumeContentsModifiedEvent.TriggerVolumeChangeType.Exiting));
                    Assert.False(enemy.HasComponent<InsideCamouflageComponent>());
                },
                sim =>
                {
                    // A net without upkeep leaves the hidden state as it was set on entering.
                    Assert.False(Units(sim, "Camouflaged enemy").Single().GetComponent<InsideCamouflageComponent>().IsHidden);
                });
        }

        [Fact]
        public void AUnitHiddenInACamouflageNetIsNotSeenByTheScoutsCommanderUntilItLeavesTheNet()
        {
            Entity<Sim> net = Entity<Sim>.None;
            Entity<Sim> enemy = Entity<Sim>.None;
            RunSteps(
                sim =>
                {
                    net = SessionSteps.With<CamouflageProviderComponent>(sim).Single();
                    enemy = Units(sim, "Enemy")[0];
                    // The enemy must start out spotted for the hiding that follows to be
                    // meaningful.
                    Assert.Equal(SpotState.Spotted, StateOf(enemy, sim.LocalCommander));

                    // The net takes the enemy in where it stands, within the scout's sight.
                    sim.Post(TriggerVolumeContentsModifiedEvent.GetEvent(net, "Camouflage net", enemy, TriggerVolumeContentsModifiedEvent.TriggerVolumeChangeType.Entering));
                },
                sim =>
                {
                    // Hidden inside the net while still standing at (14, 8), within the scout's
                    // sight.
                    Assert.True(enemy.GetComponent<InsideCamouflageComponent>().IsHidden);
                    Assert.Equal(SpotState.Hidden, StateOf(enemy, sim.LocalCommander));

                    sim.Post(TriggerVolumeContentsModifiedEvent.GetEvent(net, "Camouflage net", enemy, TriggerVolumeContentsModifiedEvent.TriggerVolumeChangeType.Exiting));
                },
                sim =>
                {
                    // After the unit leaves the net, ordinary sight spots it again.
                    Assert.Equal(SpotState.Spotted, StateOf(enemy, sim.LocalCommander));
                });
        }

        [Fact]
        public void AScoutInsideTheSameCamouflageNetSeesTheUnitHiddenThere()
        {
            RunSteps(
                sim =>
                {
                    Entity<Sim> net = SessionSteps.With<CamouflageProviderComponent>(sim).Single();
                    // The enemy and the scout enter the same net within one step.
                    foreach (Entity<Sim> unit in new[] { Units(sim, "Enemy")[0], Scout(sim) })
                    {
                        sim.Post(TriggerVolumeContentsModifiedEvent.GetEvent(net, "Camouflage net", unit, TriggerVolumeContentsModifiedEvent.TriggerVolumeChangeType.Entering));
                    }
                },
                sim =>
                {
                    // The enemy is looked up again in this step rather than captured from the
                    // previous one.
                    Entity<Sim> enemy = Units(sim, "Enemy")[0];
                    Assert.True(enemy.GetComponent<InsideCamouflageComponent>().IsHidden);
                    // Spotted despite IsHidden, because the observer shares the net with the
                    // hidden unit.
                    Assert.Equal(SpotState.Spotted, StateOf(enemy, sim.LocalCommander));
                });
        }
    }
}
