/*
 * Runs the area-of-effect action over a bare process with pools and records which units it posts
 * an enqueue-action event for, and at what efficiency. The first test uses a circle of radius 5
 * around the origin and scales friendly hits by half. It then feeds each posted event into
 * ModifyVitalsAction to check that damage bleeds from shield into health. The second test checks
 * which falloff entry applies. WithPools starts the process and the inventory pool and stops both
 * afterwards in reverse order; Unit builds a positioned, owned unit with a 10-point shield and a
 * 100-point health store.
 */
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class AreaOfEffectTests
    {
        // An entity process with no initializers or processors; posted events go to its handlers at once.
        private sealed class BareEntityProcess : EntityProcess<Sim, SimCreationPayload>
        {
            public override void SetUp()
            {
                SetUp(16, 8, null, null);
            }
        }

        private static void WithPools(System.Action<BareEntityProcess> body)
        {
            var process = new BareEntityProcess();
            ((Carbon.Core.Services.IUse<PoolConfigProvider>)process).Bind(new PoolConfigProvider());
            process.SetUp();
            // The inventory pool is started after the process and shut down before it in finally,
            // even if the body throws.
            InventoryManager<Sim>.InitializePool();
            try
            {
                body(process);
            }
            finally
            {
                InventoryManager<Sim>.ShutdownPool();
                process.TearDown();
            }
        }

        [Fact]
        public void AreaDamageHitsTheUnitsInsideTheCircleScaledForFriendsAndBleedsFromShieldIntoHealth()
        {
            WithPools(process =>
            {
                var shield = new InventoryAttributes();
                var health = new InventoryAttributes();
                // The shield vital comes first with AllowBleedover, then health, so damage beyond
                // the shield runs on into health.
                var gameAttributes = new GameAttributes
                {
                    VitalAttributes = new[]
                    {
                        new VitalsAttributes { TrackingInventory = shield.CreateEntityReference(), AllowBleedover = true }.CreateEntityReference(),
                        new VitalsAttributes { TrackingInventory = health.CreateEntityReference() }.CreateEntityReference(),
                    },
                };

                EntitySystem<Sim> entities = process.EntitySystem;
                Entity<Sim> player = entities.CreateEntity("player");
                Entity<Sim> enemy = entities.CreateEntity("enemy");
                // The caster at (0,0) belongs to the player; hostile at (3,3) is about 4.24 from
                // the origin, inside radius 5, and outside at (6,0) is beyond it.
                Entity<Sim> caster = Unit(entities, player, 0, 0, shield, health);
                Entity<Sim> hostile = Unit(entities, enemy, 3, 3, shield, health);
                Entity<Sim> outside = Unit(entities, enemy, 6, 0, shield, health);

                var damage = new ModifyVitalsActionProvider { Operation = VitalsOperator.Damage, Amount = 40, CanKill = true };
                var area = new AreaOfEffectAttributes
                {
                    Shape = ((AreaBase)new AreaCircleAttributes { Radius = 5 }).CreateEntityReference(),
                    UnlimitedTargetCount = true,
                    FriendlyDamageScaler = Real.Half,
                };

                var posted = new Dictionary<Entity<Sim>, EnqueueActionEvent>();
                // Dictionary.Add throws on a duplicate key, so a unit posted twice would fail the
                // test.
                process.AddHandler<EnqueueActionEvent>(e => posted.Add(e.Principal, e));
                // The efficiency passed in is 0.75; hostile targets get it unchanged, and friendly
                // ones, the caster included, get it multiplied by FriendlyDamageScaler.
                ActionResult result = AreaOfEffectAction.Execute(player, caster, Vector2.Zero, Orientation2.LocalForward, (Real)0.75, area, damage,
                                                                 process, new ScopeBasedProfiler<SimProfilerCategory>(), null, null);

                Assert.Equal(ActionResult.Success, result);
                // Only caster and hostile are posted; outside, beyond the radius, never appears.
                Assert.Equal(new[] { caster, hostile }, new List<Entity<Sim>>(posted.Keys));
                Assert.Same(damage.Action, posted[hostile].Action);
                Assert.Equal((Real)0.75, posted[hostile].EfficiencyScalar);
                // 0.75 times 0.5 gives 0.375 for the friendly caster.
                Assert.Equal((Real)0.375, posted[caster].EfficiencyScalar);

                foreach (EnqueueActionEvent e in posted.Values)
                {
                    // Applies each posted event's scalar to the 40 damage with the caster as the
                    // source, changing the units' stores in place.
                    ModifyVitalsAction.Execute(e.Principal, e.Accessory, caster, damage.Amount, e.EfficiencyScalar, damage.Operation, damage.CanKill, null, null,
                                               gameAttributes, process, new ScopeBasedProfiler<SimProfilerCategory>(), caster, false);
                }

                // 40 x 0.75 = 30: the shield's 10, then 20 of health; the caster takes 40 x 0.375 = 15.
                Assert.Equal((Real)0, Vital(hostile, shield));
                Assert.Equal((Real)80, Vital(hostile, health));
                // The caster's 15 also bleeds over: its shield takes 10 and its health loses 5,
                // leaving 95.
                Assert.Equal((Real)95, Vital(caster, health));
                // Outside got no event, so it keeps its full 100 health.
                Assert.Equal((Real)100, Vital(outside, health));
            });
        }

        // Falloff entries 5 (x 1) and 10 (x 0.5): a unit about 4.2 away takes the 5 entry, the smallest range that covers it.
        [Fact]
        public void AreaFalloffUsesTheSmallestRangeThatCoversTheTargetAlsoWhenItIsTheFirstEntry()
        {
            WithPools(process =>
            {
                var shield = new InventoryAttributes();
                var health = new InventoryAttributes();
                EntitySystem<Sim> entities = process.EntitySystem;
                Entity<Sim> player = entities.CreateEntity("player");
                Entity<Sim> hostile = Unit(entities, entities.CreateEntity("enemy"), 3, 3, shield, health);
                var falloff = new FalloffAttributes
                {
                    FalloffEntries = new List<FalloffDamageEntry>
                    {
                        new FalloffDamageEntry { Range = 5, Scalar = Real.One },
                        new FalloffDamageEntry { Range = 10, Scalar = Real.Half },
                    },
                };
                var area = new AreaOfEffectAttributes
                {
                    Shape = ((AreaBase)new AreaCircleAttributes { Radius = 5 }).CreateEntityReference(),
                    UnlimitedTargetCount = true,
                    Falloff = falloff.CreateEntityReference(),
                };

                var posted = new Dictionary<Entity<Sim>, EnqueueActionEvent>();
                process.AddHandler<EnqueueActionEvent>(e => posted.Add(e.Principal, e));
                // The caster is the player's unit at the origin, built inline; its own event is
                // not checked here.
                AreaOfEffectAction.Execute(player, Unit(entities, player, 0, 0, shield, health), Vector2.Zero, Orientation2.LocalForward, Real.One, area,
                                           new ModifyVitalsActionProvider { Operation = VitalsOperator.Damage, Amount = 40 },
                                           process, new ScopeBasedProfiler<SimProfilerCategory>(), null, null);

                // With efficiency One and a scalar of One the posted value stays One; had the 10
                // entry been chosen it would be 0.5.
                Assert.Equal(Real.One, posted[hostile].EfficiencyScalar);
            });
        }

        /// <summary>
        /// x and y go onto the X and Z axes with Y at zero, so distances are measured in the ground
        /// plane.
        /// </summary>
        private static Entity<Sim> Unit(EntitySystem<Sim> entities, Entity<Sim> commander, int x, int y, InventoryAttributes shield, InventoryAttributes health)
        {
            Entity<Sim> unit = entities.CreateEntity("unit");
            unit.AddComponent(new PositionComponent { Position3 = new Vector3(x, 0, y) });
            unit.AddComponent(new CommanderOwnership<Sim> { CommanderEntity = commander });
            var store = unit.AddComponent(new Store<Sim>());
            // The shield is added before health, each with its maximum equal to its hard cap, and
            // both are then filled to full.
            store.InventoryManager.AddInventory(new InventoryCapacityAttributes { Inventory = shield.CreateEntityReference(), Maximum = 10, CapacityHardCap = 10 });
            store.InventoryManager.AddInventory(new InventoryCapacityAttributes { Inventory = health.CreateEntityReference(), Maximum = 100, CapacityHardCap = 100 });
            store.InventoryManager.GetInventory(shield).SetCurrentAmount(10);
            store.InventoryManager.GetInventory(health).SetCurrentAmount(100);
            return unit;
        }

        private static Real Vital(Entity<Sim> unit, InventoryAttributes inventory)
        {
            // Reads the current amount of that inventory from the unit's store.
            return unit.GetComponent<Store<Sim>>().InventoryManager.GetInventory(inventory).CurrentAmount;
        }
    }
}
