/*
 * Keeps one shared instance per targeting state type, which reports that concrete type and uses
 * the hash of the type's full name as its checksum.
 */
using Carbon.Attributes;
using System;

namespace Carbon.Simulation
{
    public abstract class SingletonTargetingStateBase<TTargetingState> : TargetingStateBase
        where TTargetingState : SingletonTargetingStateBase<TTargetingState>, new()
    {
        public static readonly TTargetingState Instance = new TTargetingState();

        [Invasive]
        public sealed override Type GetType()
        {
            return typeof(TTargetingState);
        }

        [Invasive]
        public sealed override int GetChecksum()
        {
            int checksum = 0;

            unchecked
            {
                // Added to zero, so the checksum is exactly the full-name hash and is the same for
                // every use of a given state type.
                checksum += Core.ReflectionTypeHelpers.GetType<TTargetingState>.kFullNameHashCode;
            }

            return checksum;
        }
    }
}
