/*
 * Gives each goal type one shared instance, created on the first read of Instance and returned on
 * every later read.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    // Singleton
    public abstract class SingletonGoalBase<TGoal> : GoalBase where TGoal : SingletonGoalBase<TGoal>, new()
    {
        private static TGoal sCachedState;
        public static TGoal Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return sCachedState ?? (sCachedState = new TGoal()); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override int GetChecksum()
        {
            // Sealed at 0, so every singleton goal reports the same checksum and no subclass can
            // change it.
            return 0;
        }
    }
}
