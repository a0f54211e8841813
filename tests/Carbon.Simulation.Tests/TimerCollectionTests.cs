using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class TimerCollectionTests
    {
        // A timer collection finds each timer by the type Setup gave it, and a timer only gathers
        // ticks between Start and Stop.
        [Fact]
        public void TimersAreFoundByTypeAndOnlyCountTicksWhileStarted()
        {
            var timers = new TimerCollection();
            var attacking = new Timer();
            attacking.Setup(TimerType.TimeAttacking);
            var moving = new Timer();
            moving.Setup(TimerType.TimeMoving);
            timers.Add(attacking);
            timers.Add(moving);

            Timer found = timers.Find(TimerType.TimeMoving);
            found.Tick(Real.One);
            found.Start();
            found.Tick(Real.Two);

            Assert.Same(moving, found);
            Assert.Equal(Real.Two, moving.Time);
            Assert.Equal(Real.Zero, attacking.Time);
        }
    }
}
