/*
 * Runs three steps in a session of the example host. The first makes an owner entity with an
 * objectives component and posts a full update and then a status-only update. The second reads the
 * stored objective and posts its removal, and the third checks whether the key remains. Results
 * are copied into locals inside the steps and asserted only after RunSteps returns.
 */
using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The objectives processor in a session of the example host: objective updates and removals.
    [Collection(nameof(StartProcessorsTests))]
    public class ObjectivesTests
    {
        [Fact]
        public void ObjectiveStatusUpdateKeepsTheTextAndRemoveDropsTheKey()
        {
            Entity<Sim> owner = default;
            ObjectivesComponent<Sim> objectives = null;
            Objective afterUpdates = default;
            // Starts false, so the test fails if the second step never runs.
            bool storedAfterUpdates = false;
            // Starts true, so the test fails if the third step never runs.
            bool storedAfterRemove = true;

            SessionSteps.RunSteps(2,
                sim =>
                {
                    owner = sim.MakeEntity("p1-objectives");
                    objectives = owner.AddComponent(new ObjectivesComponent<Sim>());
                    // The full update sets every field: the text key, visible set to true, and
                    // three format parameters. The assertions check that these survive the later
                    // status-only update.
                    sim.Post(UpdateObjectiveEvent<Sim>.GetEvent(owner, (int)UpdateObjectiveEvent<Sim>.UpdateFields.Full, "p1-goal", null,
                        ObjectiveStatus.Active, true, false, "loc.p1.goal", new StreamableAssetDescriptor(), new List<object> { 0, 3, "active" }));
                    sim.Post(UpdateObjectiveEvent<Sim>.GetEvent(owner, "p1-goal", null, ObjectiveStatus.Complete));
                },
                sim =>
                {
                    // Read one step later, after both updates posted in the first step have been
                    // handled.
                    storedAfterUpdates = objectives.Objectives.TryGetValue("p1-goal", out afterUpdates);
                    sim.Post(RemoveObjectiveEvent<Sim>.GetEvent(owner, "p1-goal"));
                },
                sim =>
                {
                    storedAfterRemove = objectives.Objectives.ContainsKey("p1-goal");
                });

            // The status-only update changes the status and keeps what the full update stored.
            Assert.True(storedAfterUpdates);
            Assert.Equal(ObjectiveStatus.Complete, afterUpdates.CurrentStatus);
            Assert.Equal("loc.p1.goal", afterUpdates.Text);
            Assert.True(afterUpdates.IsVisible);
            Assert.Equal(3, afterUpdates.FormatParameters.Length);
            Assert.False(storedAfterRemove);
        }
    }
}
