using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// The move style a script holds an entity to: once locked it moves strafing (facing where it
    /// faced) until the lock is lifted. Nothing attaches it yet: the movers of this version keep no
    /// move style, so the actions module's move-style calls find none and change nothing.
    /// </summary>
    public sealed class MobilityComponent
    {
        public MoveStyle LockedMoveStyle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public bool IsMoveStyleLocked { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LockMoveStyle()
        {
            LockedMoveStyle = MoveStyle.Strafe;
            IsMoveStyleLocked = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnlockMoveStyle()
        {
            IsMoveStyleLocked = false;
        }
    }
}
