/*
 * Holds a commander entity and the TeamAttributes of the team it joined, as the payload of an
 * external event. GetEvent takes an instance from the base type's parameterless GetEvent and fills
 * both fields, and OnEventReleased resets both to default when the event is released.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Memory;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Published by TeamFormationHandler when a new member has been added to a team.
    /// </summary>
    /// <typeparam name="TEntity">The entity type, e.g. <see cref="Carbon.Simulation.Sim"/>.</typeparam>
    public class CommanderJoinedTeamEvent<TEntity> : ExternalEvent<CommanderJoinedTeamEvent<TEntity>>
        where TEntity : EntityType
    {
        /// <summary>
        /// These are public fields, unlike the private-setter properties of the other events here,
        /// so any holder of the event can overwrite them before release.
        /// </summary>
        public Entity<TEntity> Commander;
        public TeamAttributes Team;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static CommanderJoinedTeamEvent()
        {
            AllocationThreshold = 4;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static CommanderJoinedTeamEvent<TEntity> GetEvent(Entity<TEntity> commander, TeamAttributes team)
        {
            var @event = GetEvent();
            @event.Commander = commander;
            @event.Team = team;
            return @event;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Commander = default;
            Team = default;
        }
    }
}
