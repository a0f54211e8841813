using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The projectile of a projectile entity: what launched it (the weapon, its holder's weapon
    /// through the proxy, the commander), what it flies at, how fast, and its current flight state.
    /// </summary>
    public sealed class ProjectileComponent : ProjectileComponentBase<Sim, ProjectileComponent, WeaponProxy>
    {
        public Entity<Sim> LaunchingCommander;

        public ProjectileStateBase CurrentState;

        /// <summary>
        /// World units per second, from the projectile blueprint's mover.
        /// </summary>
        public Real Speed;

        /// <summary>
        /// Seconds since launch, for a projectile with a lifetime.
        /// </summary>
        public Real ElapsedTime;

        /// <summary>
        /// Where the target was last seen, for a target that is gone or not tracked.
        /// </summary>
        public Vector3 LastKnownTargetPosition;

        public bool HasTarget => Target.TargetIsValid;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProjectileComponent Reserve(ProjectileAttributes attributes)
        {
            return Reserve<ProjectileComponent>(attributes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();
            WeaponProxy = WeaponProxy.None;
            LaunchingEntity = Entity<Sim>.None;
            Target = Target<Sim>.None;
            LaunchingCommander = Entity<Sim>.None;
            CurrentState = null;
            Speed = Real.Zero;
            ElapsedTime = Real.Zero;
            LastKnownTargetPosition = Vector3.Zero;
        }
    }
}
