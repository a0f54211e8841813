using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Sessions of the example host with the shipped data and a second player, the raiders (slot
    // 1), whose raider (8 health, light armor, a reward of 5 supplies to its killer's commander and
    // a death action) starts at (16, 8). The scout at (10, 8) holds the "Scout gun" (3 damage, 1
    // more against light armor, range 3, a shot a second) and its "Attack" ability. Most tests
    // place the units by hand; the approach test lets the scout walk.
    [Collection(ExampleHostCollection.Name)]
    public class CombatSessionTests
    {
        private sealed class Scene : SessionScene
        {
            public Entity<Sim> Commander;
            public Entity<Sim> Scout;
            public Entity<Sim> Raider;
            public InventoryAttributes Health;
            public InventoryAttributes Supplies;
        }

        private static Scene Start()
        {
            var scene = new Scene { Host = SessionSteps.StartChangedSession(data => SessionSteps.AddSecondSlot(data, "Raiders", "AI", 16, 8, 5940)), MaxFrames = 80 };
            scene.Commander = scene.Host.Controller.LocalSimCommander;
            scene.Health = scene.Host.Database.GetObject<InventoryAttributes>("Health");
            scene.Supplies = scene.Host.Database.GetObject<InventoryAttributes>("Supplies");
            foreach (Entity<Sim> entity in scene.Host.Controller.EntitySystem.Query().HasAll<EntityInitializationComponent<Sim>>())
            {
                string blueprint = entity.GetComponent<EntityInitializationComponent<Sim>>().Blueprint?.Name;
                if (blueprint == "Scout")
                {
                    scene.Scout = entity;
                }
                else if (blueprint == "Raider")
                {
                    scene.Raider = entity;
                }
            }
            Assert.True(scene.Scout.IsValid && scene.Raider.IsValid);
            return scene;
        }

        private static void Place(Scene scene, Entity<Sim> entity, int x, int y)
        {
            SessionSteps.Run(scene.Host, sim => entity.GetComponent<PositionComponent>().Position3 = new Vector3(x, 0, y), untilNextFrame: true);
        }

        private static Entity<Sim> Spawn(Scene scene, string blueprint, Entity<Sim> commander, int x, int y)
        {
            Entity<Sim> entity = Entity<Sim>.None;
            SessionSteps.Run(scene.Host, sim => entity = SessionSteps.Make(sim, commander, blueprint, new Vector2(x, y)), untilNextFrame: true);
            return entity;
        }

        private static void Command(Scene scene, string ability, Entity<Sim> target) => Command(scene, ability, Target<Sim>.Create(target));

        private static void Command(Scene scene, string ability, Vector2 point) => Command(scene, ability, Target<Sim>.Create(new Vector3(point, Real.Zero)));

        private static void Command(Scene scene, string ability, Target<Sim> target) => SessionSteps.Cast(scene.Host, ability, scene.Scout, target);

        private static Real Amount(Entity<Sim> entity, InventoryAttributes inventory) => StoreHelper<Sim>.GetInventoryForEntity(entity, inventory).CurrentAmount;

        private static Target<Sim> WeaponTarget(Entity<Sim> holder)
        {
            Entity<Sim> weaponEntity = holder.GetComponent<WeaponEntityArray<Sim>>().PrimaryWeapon;
            return weaponEntity.GetComponent<Weapon>().Target;
        }

        private static int Orders(Scene scene) => SessionSteps.Orders(scene.Scout);

        // The frames at which the entity lost health, and how much.
        private static ConcurrentQueue<(uint Frame, Real Amount)> WatchDamage(Scene scene, Entity<Sim> entity)
        {
            var damage = new ConcurrentQueue<(uint, Real)>();
            scene.Host.Controller.SimEventSystem.AddHandler<VitalTransactionCreatedEvent<Sim>>(e =>
            {
                if (e.VitalOwner == entity && e.VitalTransaction.Operator == TransactionOperator.Remove)
                {
                    damage.Enqueue((scene.Host.Frames.LastProcessedSimFrame.Absolute, e.VitalTransaction.Amount));
                }
            });
            return damage;
        }

        [Fact]
        public void AnAttackOrderFiresAtTheWeaponsRateEachHitTakesTheDamageAfterTheArmorModifierAndTheRaiderDiesAndDespawnsAtZero() => SessionSteps.InSession(Start(), scene =>
        {
            var damage = WatchDamage(scene, scene.Raider);
            var killed = new ConcurrentQueue<KillEntityPayload>();
            scene.Host.Controller.SimEventSystem.AddHandler<EntitiesKilledEvent>(e =>
            {
                foreach (var pair in e.KilledEntities)
                {
                    killed.Enqueue(pair.Value);
                }
            });

            // The raider comes within the gun's range (2 away) and the scout is ordered to
            // attack it.
            SessionSteps.Run(scene.Host, sim => scene.Raider.GetComponent<PositionComponent>().Position3 = new Vector3(12, 0, 8));
            Command(scene, "Attack", scene.Raider);

            Assert.True(scene.StepUntil(() => !scene.Raider.IsValid && Orders(scene) == 0));

            // Two hits of 3 + 1 (light armor) a second apart empty the raider's 8 health.
            (uint Frame, Real Amount)[] hits = damage.ToArray();
            Assert.Equal(2, hits.Length);
            Assert.Equal((Real)4, hits[0].Amount);
            Assert.Equal((Real)4, hits[1].Amount);
            Assert.Equal(10u, hits[1].Frame - hits[0].Frame);

            // It died once, killed by the scout for the local commander, and is despawned.
            KillEntityPayload kill = Assert.Single(killed);
            Assert.Equal(scene.Scout, kill.KillingEntity);
            Assert.Equal(scene.Commander, kill.KillingEntityCommander);
            Assert.Null(scene.Read(() => WeaponTarget(scene.Scout).TargetIsValid ? "target" : null));
        });

        [Fact]
        public void AnAttackOrderOnARaiderOutOfRangeGetsTheScoutInRangeFirst() => SessionSteps.InSession(Start(), scene =>
        {
            var damage = WatchDamage(scene, scene.Raider);
            Command(scene, "Attack", scene.Raider);

            Assert.True(scene.StepUntil(() => !damage.IsEmpty));
            Vector2 scout = PositionComponent.GetPosition2(scene.Scout);
            Assert.True(Vector2.Distance(scout, new Vector2(16, 8)) <= (Real)3);
        });

        [Fact]
        public void AnAttackMoveStopsToFightTheRaiderMetOnTheWayAndThenGoesOnToThePoint() => SessionSteps.InSession(Start(), scene =>
        {
            // The raider stands beside the way from (10, 8) to (14, 1).
            Place(scene, scene.Raider, 13, 5);
            var damage = WatchDamage(scene, scene.Raider);
            // Where the scout stands at each hit on the raider.
            var scoutAtHits = new ConcurrentQueue<Vector2>();
            scene.Host.Controller.SimEventSystem.AddHandler<VitalTransactionCreatedEvent<Sim>>(e =>
            {
                if (e.VitalOwner == scene.Raider && e.VitalTransaction.Operator == TransactionOperator.Remove)
                {
                    scoutAtHits.Enqueue(PositionComponent.GetPosition2(scene.Scout));
                }
            });
            Command(scene, "Attack move", new Vector2(14, 1));
            Assert.True(scene.StepUntil(() => Orders(scene) > 0));

            // The order ends when the scout stands at the point, not before.
            Vector2 scout = Vector2.Zero;
            Assert.True(scene.StepUntil(() =>
            {
                scout = PositionComponent.GetPosition2(scene.Scout);
                return Orders(scene) == 0;
            }));
            Assert.True(Vector2.Distance(scout, new Vector2(14, 1)) <= Real.Half);

            // The scout stopped to fire on the way until the raider died (two hits of 4, the
            // scout standing still between them), then went on.
            Assert.False(scene.Raider.IsValid);
            Assert.Equal(2, damage.Count);
            Assert.All(damage, hit => Assert.Equal((Real)4, hit.Amount));
            Vector2[] stands = scoutAtHits.ToArray();
            Assert.Equal(stands[0], stands[1]);
        });

        [Fact]
        public void AnIdleScoutTargetsARaiderThatComesWithinRangeByItselfButNeverAFriendlyUnit() => SessionSteps.InSession(Start(), scene =>
        {
            Entity<Sim> gun = scene.Read(() => scene.Scout.GetComponent<WeaponEntityArray<Sim>>().PrimaryWeapon);
            var targets = new ConcurrentQueue<Target<Sim>>();
            scene.Host.Controller.SimEventSystem.AddHandler<WeaponTargetChangedEvent<Sim>>(e =>
            {
                if (e.WeaponEntity == gun)
                {
                    targets.Enqueue(e.NewTarget);
                }
            });

            // A second scout of the local commander stands next to the scout, in its gun's
            // range: it is never targeted.
            Entity<Sim> friend = Spawn(scene, "Scout", scene.Commander, 9, 8);
            var friendDamage = WatchDamage(scene, friend);
            var raiderDamage = WatchDamage(scene, scene.Raider);
            for (int i = 0; i < 5; ++i)
            {
                Assert.False(scene.Read(() => WeaponTarget(scene.Scout).TargetIsValid));
            }
            Assert.Empty(targets);

            // The raider comes within range, and the idle scout fires at it; its aggro begins.
            var aggro = new ConcurrentQueue<Entity<Sim>>();
            scene.Host.Controller.SimEventSystem.AddHandler<AggroBegunEvent>(e => aggro.Enqueue(e.AggroEntity));
            Place(scene, scene.Raider, 13, 8);
            Assert.True(scene.StepUntil(() => !raiderDamage.IsEmpty));
            Assert.True(scene.StepUntil(() => Array.IndexOf(aggro.ToArray(), scene.Scout) >= 0));
            Assert.Equal(Target<Sim>.Create(scene.Raider), targets.ToArray()[0]);
            Assert.All(targets, target => Assert.NotEqual(Target<Sim>.Create(friend), target));
            Assert.Empty(friendDamage);
        });

        [Fact]
        public void ALauncherProjectileFliesToTheRaiderAndHitsOnArrival() => SessionSteps.InSession(Start(), scene =>
        {
            var damage = WatchDamage(scene, scene.Raider);
            var launched = new ConcurrentQueue<(uint Frame, Entity<Sim> Projectile)>();
            scene.Host.Controller.SimEventSystem.AddHandler<ProjectileComponentAttachedEvent>(e => launched.Enqueue((scene.Host.Frames.LastProcessedSimFrame.Absolute, e.AttachedToEntity)));

            // The launcher (bolts of 2 damage flying 5 a second, range 6) stands 4 from the
            // raider.
            Spawn(scene, "Launcher", scene.Commander, 12, 8);
            Assert.True(scene.StepUntil(() => !launched.IsEmpty));
            (uint Frame, Entity<Sim> Projectile) bolt = launched.ToArray()[0];

            // On the way the bolt moves towards the raider and the raider is not hit yet.
            Real x = scene.Read(() => bolt.Projectile.IsValid ? PositionComponent.GetPosition3(bolt.Projectile).X : (Real)0);
            Assert.True(x > (Real)12 && x < (Real)16);
            Assert.True(damage.IsEmpty);

            Assert.True(scene.StepUntil(() => !damage.IsEmpty));
            (uint Frame, Real Amount) hit = damage.ToArray()[0];
            Assert.Equal((Real)2, hit.Amount);
            Assert.InRange((int)(hit.Frame - bolt.Frame), 7, 9);
            Assert.True(scene.StepUntil(() => !bolt.Projectile.IsValid));
        });

        [Fact]
        public void AKillCommandKillsTheRaiderRunsItsDeathActionPaysItsKillerCommanderAndDespawnsItAndOnTheDeadRaiderChangesNothing() => SessionSteps.InSession(Start(), scene =>
        {
            var deathActions = new ConcurrentQueue<Entity<Sim>>();
            var killed = new ConcurrentQueue<KillEntityPayload>();
            ActionBase raiderFalls = scene.Host.Database.GetObject<ActionProviderBase>("Raider falls").Action;
            scene.Host.Controller.SimEventSystem.AddHandler<EnqueueActionEvent>(e =>
            {
                if (e.Action == raiderFalls)
                {
                    deathActions.Enqueue(e.Principal);
                }
            });
            // The thread that runs it ends with success (the event comes once the thread is
            // back in its pool, so only its principal and result are left to read).
            var raiderThreads = new ConcurrentQueue<ActionResult>();
            SessionSteps.Run(scene.Host, sim => sim.AddHandler<ActionThreadTerminatedEvent>(e =>
            {
                if (e.Thread.Principal == scene.Raider)
                {
                    raiderThreads.Enqueue(e.Thread.LastResult);
                }
            }));
            scene.Host.Controller.SimEventSystem.AddHandler<EntitiesKilledEvent>(e =>
            {
                foreach (var pair in e.KilledEntities)
                {
                    killed.Enqueue(pair.Value);
                }
            });

            // The scout's first hit makes the raiders hostile to the local commander.
            Place(scene, scene.Raider, 12, 8);
            Assert.True(scene.StepUntil(() => Amount(scene.Raider, scene.Health) == (Real)4));
            Real supplies = scene.Read(() => Amount(scene.Commander, scene.Supplies));

            Kill(scene, scene.Raider);
            Assert.True(scene.StepUntil(() => !scene.Raider.IsValid));
            KillEntityPayload kill = Assert.Single(killed);
            Assert.Equal(scene.Commander, kill.KillingEntity);
            Assert.Equal(new[] { scene.Raider }, deathActions.ToArray());
            Assert.Equal(new[] { ActionResult.Success }, raiderThreads.ToArray());
            Assert.Equal(supplies + 5, scene.Read(() => Amount(scene.Commander, scene.Supplies)));

            Kill(scene, scene.Raider);
            for (int i = 0; i < 3; ++i)
            {
                Assert.Equal(supplies + 5, scene.Read(() => Amount(scene.Commander, scene.Supplies)));
            }
            Assert.Single(killed);
            Assert.Single(deathActions);
            Assert.Single(raiderThreads);
        });


        [Fact]
        public void AHitScoutAlertsItsSideAndItsGunAnswersTheAggressorOutOfRange() => SessionSteps.InSession(Start(), scene =>
        {
            var aggro = new ConcurrentQueue<Entity<Sim>>();
            scene.Host.Controller.SimEventSystem.AddHandler<AggroBegunEvent>(e => aggro.Enqueue(e.AggroEntity));
            Entity<Sim> raiders = scene.Read(() => scene.Raider.GetComponent<CommanderOwnership<Sim>>().CommanderEntity);

            // A launcher of the raiders 5 from the scout, beyond its gun's range, hits it.
            Entity<Sim> launcher = Spawn(scene, "Launcher", raiders, 15, 8);
            Assert.True(scene.StepUntil(() => Amount(scene.Scout, scene.Health) < (Real)10));

            // Alerted by its own hit (its report range is 6), the scout's gun turns to the
            // launcher though it is out of range, and the scout's aggro begins.
            Assert.True(scene.StepUntil(() => WeaponTarget(scene.Scout) == Target<Sim>.Create(launcher)));
            Assert.Contains(scene.Scout, aggro);
        });

        private static void Kill(Scene scene, Entity<Sim> entity) => SessionSteps.Kill(scene.Host, entity);
    }
}
