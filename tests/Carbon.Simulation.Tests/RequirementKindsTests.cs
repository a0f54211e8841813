using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Requirement kinds whose handlers read the simulation's power grids, sight, fog of war and
    // weapons, checked by the simulation's own validator in sessions of the example host.
    [Collection(ExampleHostCollection.Name)]
    public class RequirementKindsTests
    {
        // The shipped data, plus an alert raise that waits (keeps trying) until the scout stands
        // on its commander's power grid.
        private static ExampleHost StartPoweredAlertSession() => SessionSteps.StartChangedSession(data =>
        {
            data.Add(JsonNode.Parse(@"{ ""type"": ""PowerGridRequirement"", ""id"": 6501, ""name"": ""Is powered"", ""PowerGridRequirementType"": ""OwnerPositionInside"" }"));
            data.Add(JsonNode.Parse(@"{ ""type"": ""ChangeTagsActionProvider"", ""id"": 6500, ""name"": ""Raise alert when powered"",
                ""Modifications"": [ { ""Tag"": 5300, ""ModificationType"": ""Enable"" } ], ""PrincipalRequirement"": 6501, ""ActionStateOnFailedValidation"": ""Executing"" }"));
        });

        private static bool IsAlert(Sim.Simulation sim, Entity<Sim> scout)
        {
            return RequirementHelper<Sim>.CheckRequirements(Validator(sim), new RequirementContext<Sim>(scout), sim.AttributeDB.GetObject<TagRequirement>("Is alert"));
        }

        // The validator the simulation's processors and actions bind.
        private static RequirementValidator<Sim> Validator(Sim.Simulation sim)
        {
            var context = (ServiceContext)typeof(Sim.Simulation).GetField("mContext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sim);
            return context.Get<RequirementValidator<Sim>>();
        }

        // The pylon (radius 3) at (30, 30) powers its commander's cells around it: the raise
        // queued on the scout ten cells away waits, and runs once the scout stands beside it.
        [Fact]
        public void AnActionNeedingPowerWaitsOffTheGridAndRunsOnIt() => SessionSteps.InSession(StartPoweredAlertSession(), host =>
        {
            Entity<Sim> scout = Entity<Sim>.None;
            bool alertOffGrid = true, alertOnGrid = false;
            SessionSteps.Run(host, sim =>
            {
                scout = TriggersTests.Scout(sim);
                TriggersTests.Spawn(sim, "Pylon", 30, 30);
                TriggersTests.Place(scout, 40, 30);
                Assert.True(ActionHelper.TryExecuteAction(scout, sim.AttributeDB.GetObject<ActionProviderBase>("Raise alert when powered"), sim));
            }, untilNextFrame: true);
            SessionSteps.Run(host, sim =>
            {
                alertOffGrid = IsAlert(sim, scout);
                TriggersTests.Place(scout, 31, 30);
            }, untilNextFrame: true);
            SessionSteps.Run(host, sim => alertOnGrid = IsAlert(sim, scout));

            Assert.False(alertOffGrid);
            Assert.True(alertOnGrid);
        });

        // With the vision data (the scout sees 6 cells from (10, 8); enemies at (14, 8) and
        // (30, 8)), for the scout's commander: the near enemy is in vision and spotted, the far one
        // neither; the scout is armed (its gun), the enemy unit is not.
        [Fact]
        public void VisionSpotStateAndWeaponRequirementsReadTheSessionsSightFogAndWeapons() => SessionSteps.InSession(SessionSteps.StartChangedSession(data => SessionSteps.AddSecondSlot(data, "Enemy", "Human", 20, 8, 5620), 2), host =>
        {
            SessionSteps.Run(host, sim =>
            {
                Entity<Sim> commander = sim.LocalCommander;
                Entity<Sim> scout = TriggersTests.Scout(sim);
                var fogged = new System.Collections.Generic.List<Entity<Sim>>();
                foreach (Entity<Sim> entity in sim.EntitySystem.Query().HasAll<FogOfWarComponent>())
                {
                    fogged.Add(entity);
                }
                Entity<Sim>[] enemies = fogged
                    .Where(entity => entity.DebugLabel == "Enemy")
                    .OrderBy(entity => entity.GetComponent<PositionComponent>().Position2.X)
                    .ToArray();
                bool Holds(RequirementBase requirement, Entity<Sim> subject) =>
                    RequirementHelper<Sim>.CheckRequirements(Validator(sim), new RequirementContext<Sim>(subject, commander), requirement);

                var inVision = new InVisionRequirement();
                var spotted = new SpotStateRequirement { State = SpotState.Spotted, Operation = OperationType.EqualTo };
                var armed = new EntityHasWeaponRequirement();

                Assert.True(Holds(inVision, enemies[0]));
                Assert.False(Holds(inVision, enemies[1]));
                Assert.True(Holds(spotted, enemies[0]));
                Assert.False(Holds(spotted, enemies[1]));
                Assert.True(Holds(armed, scout));
                Assert.False(Holds(armed, enemies[0]));
            });
        });
    }
}
