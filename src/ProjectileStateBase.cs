using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// One state of a projectile's flight. Each tick the current state returns the state to move
    /// to (itself to stay); entering and leaving a state are separate steps, and every state adds
    /// its own data to the consistency checksum.
    /// </summary>
    public abstract class ProjectileStateBase
    {
        public abstract void Enter(Entity<Sim> entity, ProjectileStatePayload payload);

        public abstract void Exit(Entity<Sim> entity, ProjectileStatePayload payload);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectileStateBase Tick(Entity<Sim> entity, ProjectileStatePayload payload, Real deltaTime) => OnTickState(entity, payload, deltaTime);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum() => OnGetChecksum();

        protected abstract ProjectileStateBase OnTickState(Entity<Sim> entity, ProjectileStatePayload payload, Real deltaTime);

        protected abstract int OnGetChecksum();
    }
}
