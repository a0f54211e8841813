using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Tracks elapsed time for a single timer type. It only accumulates time while active, and it
    /// is reused through pooling.
    /// </summary>
    public sealed class Timer : IReleasable
    {
        /// <summary>
        /// Instantaneously sets the timer into a state where it was always setup.
        /// </summary>
        /// <param name="type"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(TimerType type)
        {
            // Clears any state left from an earlier use before the new type is assigned.
            Reset();

            Type = type;

            Assert.That(!IsActive);
        }

        /// <summary>
        /// Instantaneously removes a timer from usage, setting it into a state where it was never setup.
        /// They should only be removed from a TimerComponent when permanently removing them (i.e. during Sim.OnObjectCleanup).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            Reset();
        }

        /// <summary>
        /// Starts tracking the duration of the Timer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            // Starting an active timer is a no-op, so its elapsed time is never zeroed by a
            // repeated Start.
            if (IsActive)
            {
                return;
            }

            IsActive = true;
            return;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            if (!IsActive)
            {
                return;
            }

            // Stopping always zeroes the elapsed time, so a stopped timer never reports time it
            // gained earlier.
            IsActive = false;
            Time = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopAndReset()
        {
            Stop();
            // Zeroes Time even when the timer was already inactive, which Stop alone skips.
            Time = 0;
        }

        /// <summary>
        /// Incrementally updates the time duration of the Timer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Tick(Real time)
        {
            // Inactive timers ignore ticks, so time only builds up between Start and Stop.
            if (!IsActive)
            {
                return;
            }

            Time += time;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            Stop();
            Time = 0;
        }

        /// <summary>
        /// The Type of the Timer (used for lookups)
        /// </summary>
        public TimerType Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// A Timer is active (tracking its duration) if it has been started but not yet stopped.
        /// </summary>
        public bool IsActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// The total duration or time the Timer is active.
        /// </summary>
        public Real Time
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
    }
}
