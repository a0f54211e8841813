/*
 * Carries a newly created team entity and its TeamAttributes as the payload of an external event.
 * GetEvent takes an instance from the base type's parameterless GetEvent and stores both values
 * through the private setters, so the payload can only be set there. OnEventReleased clears both
 * when the event is released, leaving no references behind.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Published by TeamFormationHandler when a new team is created.
    /// </summary>
    /// <typeparam name="TEntity">The entity type, e.g. <see cref="Carbon.Simulation.Sim"/>.</typeparam>
    public class TeamCreatedEvent<TEntity> : ExternalEvent<TeamCreatedEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> NewTeam { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private set; }
        public TeamAttributes Attributes { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private set; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static TeamCreatedEvent()
        {
            // A static constructor of a generic class runs once for each closed type before that
            // type is first used, so every TEntity gets this threshold.
            AllocationThreshold = 4;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TeamCreatedEvent<TEntity> GetEvent(
            Entity<TEntity> newTeam,
            TeamAttributes attributes)
        {
            var @event = GetEvent();
            @event.NewTeam = newTeam;
            @event.Attributes = attributes;
            return @event;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            NewTeam = default;
            // This is set to null rather than default; for the reference-typed attributes both
            // clear the reference.
            Attributes = null;
        }
    }
}
