using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class AITaskEntityExtensions
    {
        /// <summary>
        /// The team the entity plays for: its commander's (the entity's own when it commands).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TeamAttributes GetTeam(this Entity<Sim> entity)
        {
            Entity<Sim> commander = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : entity;
            return commander.GetComponent<Commander<Sim>>()?.Team;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TeamAttributes GetTeamAttributes(this Entity<Sim> entity)
        {
            return entity.GetTeam();
        }

        /// <summary>
        /// Where the entity stands in the world (the origin without a position).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetWorldPosition(this Entity<Sim> entity)
        {
            return entity.TryGetComponent(out PositionComponent position) ? position.Position3 : Vector3.Zero;
        }

        /// <summary>
        /// The commander's task manager.
        /// </summary>
        extension(EntityComponents<Sim> components)
        {
            public TaskManagerComponent TaskManager => components.Get<TaskManagerComponent>();
        }
    }
}
