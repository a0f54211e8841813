/*
 * Runs the tags processor over three steps of an example-host session. The first step creates a
 * unit with a TagsComponent and posts an add of two modifications, one of them with an empty
 * reference. The second step reads the modifications that were kept and posts a remove of the
 * valid one. The third counts what is left. Values captured by the step lambdas are asserted after
 * the session has run.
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
    // The tags processor in a session of the example host: tag modifications and their undo.
    [Collection(nameof(StartProcessorsTests))]
    public class TagsTests
    {
        [Fact]
        public void TagModificationsSkipUndefinedTagsAndUndoRemovesByID()
        {
            var tag = new Tag { StringValue = "p1-armoured" };
            var valid = new IdentifiedTagModification(new TagModification { Tag = tag.CreateEntityReference(), ModificationType = TagModificationType.Enable });
            // An empty Reference<Tag> names no tag, so this is the modification expected to be
            // skipped.
            var undefined = new IdentifiedTagModification(new TagModification { Tag = new Reference<Tag>(), ModificationType = TagModificationType.Enable });
            // These are set inside the step lambdas and read afterwards; -1 shows a count that was
            // never taken.
            Entity<Sim> unit = default;
            TagsComponent<Sim> tags = null;
            IdentifiedTagModification[] afterAdd = null;
            int countAfterRemove = -1;

            SessionSteps.RunSteps(2,
                sim =>
                {
                    unit = sim.MakeEntity("p1-tagged");
                    tags = unit.AddComponent(new TagsComponent<Sim>());
                    sim.Post(ApplyTagsModificationEvent.GetEvent(unit, new Collection<IdentifiedTagModification> { undefined, valid }, ModificationOperation.Add));
                },
                sim =>
                {
                    afterAdd = tags.TagModifications.ToArray();
                    // The remove reuses the same IdentifiedTagModification instance, so it carries
                    // the ID that the add stored.
                    sim.Post(ApplyTagsModificationEvent.GetEvent(unit, new Collection<IdentifiedTagModification> { valid }, ModificationOperation.Remove));
                },
                sim =>
                {
                    countAfterRemove = tags.TagModifications.Count;
                });

            // The undefined entry is skipped while the valid one in the same event is applied.
            Assert.Equal(new[] { valid.ID }, Array.ConvertAll(afterAdd, m => m.ID));
            Assert.Equal(0, countAfterRemove);
        }
    }
}
