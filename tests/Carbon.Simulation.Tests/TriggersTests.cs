using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Carbon.Attributes;
using Carbon.Core.Entities;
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
    }
}
