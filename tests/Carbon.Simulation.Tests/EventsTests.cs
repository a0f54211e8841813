/*
 * Checks the pooling of ModifyTechEvent. Release clears the tech reference but leaves the
 * operation, and the next GetEvent hands the same object back with the new values.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class EventsTests
    {
        // Its own entity type, so the event's pool is not shared with other tests.
        private sealed class PoolWorld : EntityType
        {
        }

        [Fact]
        public void ReleasedSynchronousEventIsClearedAndHandedOutAgain()
        {
            var tech = new TechAttributes();
            // A null first argument is accepted; only the tech and the operation are checked.
            var first = ModifyTechEvent<PoolWorld>.GetEvent(null, tech, ModificationOperation.Add);
            Assert.Same(tech, first.TechAttributes);

            first.Release();
            // The reference is cleared on release, while the enum keeps Add as the assertion after
            // this shows.
            Assert.Null(first.TechAttributes);
            Assert.Equal(ModificationOperation.Add, first.TechModifyOperation);

            var second = ModifyTechEvent<PoolWorld>.GetEvent(null, tech, ModificationOperation.Remove);
            // The pool of this entity type held only this event, so the released instance is the
            // one handed out.
            Assert.Same(first, second);
            Assert.Equal(ModificationOperation.Remove, second.TechModifyOperation);
        }
    }
}
