/*
 * Keeps timers in a collection keyed by each timer's Type, so each type can appear at most once.
 */
using Carbon.Core.Collections;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class TimerCollection : KeyedCollection<TimerType, Timer>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override TimerType GetKeyForItem(Timer timer)
        {
            return timer.Type;
        }
    }
}
