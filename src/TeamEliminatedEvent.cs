/*
 * Carries an eliminated team entity and its TeamAttributes as the payload of an event derived from
 * SynchronousEvent rather than ExternalEvent, the only team event here on that base. GetEvent
 * takes an instance from the base type's parameterless GetEvent and fills both properties, and
 * OnEventReleased clears them on release. No static constructor sets an AllocationThreshold for
 * this type.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Memory;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Published by TeamFormationHandler when a team is eliminated.
    /// </summary>
    /// <typeparam name="TEntity">The entity type, e.g. <see cref="Carbon.Simulation.Sim"/>.</typeparam>
    public class TeamEliminatedEvent<TEntity> : SynchronousEvent<TeamEliminatedEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> EliminatedTeam { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private set; }

        public TeamAttributes Attributes { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private set; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TeamEliminatedEvent<TEntity> GetEvent(Entity<TEntity> eliminatedTeam,
            TeamAttributes teamAttributes)
        {
            // Both values are written on the same instance that is returned; nothing is posted
            // here.
            var @event = GetEvent();
            @event.EliminatedTeam = eliminatedTeam;
            @event.Attributes = teamAttributes;
            return @event;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            EliminatedTeam = default;
            Attributes = null;
        }
    }
}
