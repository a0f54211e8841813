using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The game an entity process plays: the entities the AI manages (the teams it plays) and the
    /// game's primary components (its time).
    /// </summary>
    public sealed class Game
    {
        private readonly EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Game(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
        }

        /// <summary>
        /// The game's AI commander: the captain of the first team the AI plays (none: the empty
        /// handle).
        /// </summary>
        public Entity<Sim> CommanderEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (mEntityProcess?.EntitySystem == null)
                {
                    return Entity<Sim>.None;
                }
                foreach (Entity<Sim> team in mEntityProcess.EntitySystem.Query().HasAll<Team<Sim>>().HasAll<AICommanderComponent>())
                {
                    Collection<Entity<Sim>> captains = team.GetComponent<AICommanderComponent>().AICommanders[AICommanderComponent.CommanderType.Captain];
                    if (captains.Count > 0)
                    {
                        return captains[0];
                    }
                }
                return Entity<Sim>.None;
            }
        }

        /// <summary>
        /// Adds the team entities the AI plays.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetEntities(Collection<Entity<Sim>> entities)
        {
            if (mEntityProcess?.EntitySystem == null)
            {
                return;
            }
            foreach (Entity<Sim> team in mEntityProcess.EntitySystem.Query().HasAll<Team<Sim>>().HasAll<AITacticalComponent>())
            {
                entities.Add(team);
            }
        }

        /// <summary>
        /// The game's component of the kind: its time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetPrimaryComponent<T>() where T : class
        {
            if (typeof(T) == typeof(EntityIDMap<Sim>))
            {
                var map = new EntityIDMap<Sim>();
                if (mEntityProcess?.EntitySystem != null)
                {
                    foreach (Entity<Sim> entity in mEntityProcess.EntitySystem.Query())
                    {
                        map.Values.Add(entity);
                    }
                }
                return map as T;
            }
            if (typeof(T) == typeof(GameTimeComponent))
            {
                var simulation = mEntityProcess as Sim.Simulation;
                Real time = simulation == null ? Real.Zero : simulation.TicksPerSecond > 0 ? (Real)(int)(simulation.SimHead.Absolute - 1) / simulation.TicksPerSecond : Real.Zero;
                return new GameTimeComponent { Time = time } as T;
            }
            return null;
        }
    }
}
