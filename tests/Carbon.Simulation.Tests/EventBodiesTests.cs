/*
 * Checks that EntityProducedEvent.Clone gives a separate event that keeps the blueprint, producer
 * and produced entity. It must hold after the original is released and its pool hands out an event
 * with other values.
 */
using Carbon.Core.Entities;
using Carbon.Simulation;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class EventBodiesTests
    {
        [Fact]
        public void ProducedEventCloneOutlivesTheReleasedAndReusedOriginal()
        {
            var entities = new EntitySystem<Sim>(8, 4);
            Entity<Sim> factory = entities.CreateEntity("factory");
            Entity<Sim> tank = entities.CreateEntity("tank");
            Entity<Sim> other = entities.CreateEntity("other");
            var blueprint = new EntityBlueprint();

            // Producer and produced entity differ here so that the assertions can tell the fields
            // apart.
            EntityProducedEvent original = EntityProducedEvent.GetEvent(blueprint, factory, tank);
            EntityProducedEvent kept = original.Clone();
            original.Release();
            // May reuse the released original's object, which is why the clone must carry its own
            // field values.
            EntityProducedEvent reused = EntityProducedEvent.GetEvent(null, other, other);

            Assert.NotSame(original, kept);
            Assert.Same(blueprint, kept.Blueprint);
            Assert.Equal(factory, kept.Producer);
            Assert.Equal(tank, kept.ProducedEntity);
            // Both events go back to the pool so later tests start with it as before.
            reused.Release();
            kept.Release();
        }
    }
}
