using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Raised by a movement state when the mover is done with it: it arrived (Success), can no
    /// longer head where it was going (Failure) or its target is gone (InvalidTarget). The
    /// movement state processor then returns the mover to idle if that state is still current.
    /// </summary>
    public sealed class MovementFinishedEvent<TEntity> : SynchronousEvent<MovementFinishedEvent<TEntity>>
        where TEntity : EntityType
    {
        public enum FinishType
        {
            Success,
            Failure,
            InvalidTarget
        }

        public Entity<TEntity> Mover { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public MovementStateBase State { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public FinishType Finish { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MovementFinishedEvent<TEntity> GetEvent(Entity<TEntity> mover, MovementStateBase state, FinishType finish)
        {
            var newEvent = Reserve();
            newEvent.Mover = mover;
            newEvent.State = state;
            newEvent.Finish = finish;
            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Mover = Entity<TEntity>.None;
            State = null;
        }
    }
}
