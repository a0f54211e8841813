/*
 * Announces that an occupant's state in a host changed, for example Load or Unload, generic over
 * the entity type. HostHelper posts it on load with the occupant's OccupantSuid and on unload with
 * a default Suid. Each closed type such as OccupantStateChangedEvent<Sim> runs its own static
 * constructor, so RegisterGlobalListening is called once for each entity type used. Clone and
 * GetEvent build events holding all four values, and OnEventReleased resets them.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    public sealed class OccupantStateChangedEvent<TEntity> : ExternalEvent<OccupantStateChangedEvent<TEntity>>
        where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static OccupantStateChangedEvent()
        {
            RegisterGlobalListening();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override OccupantStateChangedEvent<TEntity> Clone()
        {
            // Every one of the four properties is copied, so listeners holding a clone see the
            // same host, occupant, state and Suid after the original is released.
            var evt = NewEvent();
            evt.Host = Host;
            evt.Occupant = Occupant;
            evt.State = State;
            evt.OccupantProviderSuid = OccupantProviderSuid;
            return evt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OccupantStateChangedEvent<TEntity> GetEvent(Entity<TEntity> host, Entity<TEntity> occupant, OccupantState state, Suid occupantProviderSuid)
        {
            var evt = NewEvent();
            evt.Host = host;
            evt.Occupant = occupant;
            evt.State = state;
            evt.OccupantProviderSuid = occupantProviderSuid;
            return evt;
        }

        public Entity<TEntity> Host { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<TEntity> Occupant { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public OccupantState State { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Suid OccupantProviderSuid { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Host = default(Entity<TEntity>);
            Occupant = default(Entity<TEntity>);
            State = default(OccupantState);
            OccupantProviderSuid = default(Suid);
        }
    }
}
