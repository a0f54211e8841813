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
    /// A team's attack waves changed: a wave went in (Attack) or came back (Retreat).
    /// </summary>
    public sealed class AIWaveChangedEvent : SynchronousEvent<AIWaveChangedEvent>
    {
        public enum WaveChangedReason
        {
            Attack,
            Retreat,
        }

        public Team<Sim> Team;
        public int WaveCount;
        public WaveChangedReason Reason;

        public AIWaveChangedEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIWaveChangedEvent(Team<Sim> team, int waveCount, WaveChangedReason reason)
        {
            Team = team;
            WaveCount = waveCount;
            Reason = reason;
        }

        /// <summary>
        /// The event goes out through the entity's simulation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Send(Entity<Sim> entity)
        {
            entity.SendEvent(this);
        }
    }
}
