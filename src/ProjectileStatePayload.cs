using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// What the projectile processor hands a projectile state for one tick.
    /// </summary>
    public sealed class ProjectileStatePayload
    {
        /// <summary>
        /// The length of the processor's tick.
        /// </summary>
        public Real DeltaTime;

        /// <summary>
        /// The process the projectile lives in, which its states post through.
        /// </summary>
        public EntityProcess<Sim, SimCreationPayload> EntityProcess;
    }
}
