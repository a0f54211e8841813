/*
 * Provides a pooled base for projectile components, which carry the projectile's attributes,
 * weapon proxy, launching entity and target, plus a value struct that bundles everything needed to
 * create a projectile. Derived components get an instance with Attributes already set through
 * Reserve. Releasing a component to the pool clears Attributes. The constructor runs the same
 * release step, so new pool objects start in the released state.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Q64 = Carbon.Core.Numerics.Q64;
using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    public abstract class ProjectileComponentBase<TEntity, TComponent, TWeaponProxy> : PooledComponentBase<TEntity, TComponent>
        where TEntity : EntityType
        where TComponent : ProjectileComponentBase<TEntity, TComponent, TWeaponProxy>, new()
    {
        private ProjectileAttributes _Attributes;
        public ProjectileAttributes Attributes
        {
            get => _Attributes;
            private set
            {
                AssertReference(value);
                _Attributes = value;
            }
        }
        public TWeaponProxy WeaponProxy;

        public Entity<TEntity> LaunchingEntity;

        public Target<TEntity> Target;

        protected ProjectileComponentBase()
        {
            OnPoolObjectReleased();
        }

        /// <summary>
        /// Takes a pooled component and assigns the given attributes to it. The pooled object must
        /// be of type TProjectileComponent: otherwise the as cast yields null and the assignment
        /// that follows throws NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static TProjectileComponent Reserve<TProjectileComponent>(ProjectileAttributes attributes) where TProjectileComponent : ProjectileComponentBase<TEntity, TComponent, TWeaponProxy>
        {
            TProjectileComponent projectileComponent = Reserve() as TProjectileComponent;

            projectileComponent.Attributes = attributes;

            return projectileComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            Attributes = null;
        }

        public override string ToString() => $"Projectile: {Attributes.GetType()} - Target: {Target}";
    }

    /// <summary>
    /// Value bundle handed to ProjectileCreator.CreateProjectileEntity, which reads the blueprint,
    /// launch position, commander, targeting attributes, target and scatter radius from it.
    /// </summary>
    public struct ProjectileCreationPayload
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectileCreationPayload(EntityBlueprint projectileBlueprint, Entity<Sim> launchingEntity, WeaponProxy weaponProxy, Q64.Vector3 launchingPosition, Entity<Sim> launchingCommander, TargetingAttributes launchingTargetingAttributes, Target<Sim> targetAtLaunch, Real projectileScatterRadius, bool hasScatterOffset)
        {
            ProjectileBlueprint = projectileBlueprint;
            LaunchingEntity = launchingEntity;
            WeaponProxy = weaponProxy;
            LaunchingPosition = launchingPosition;
            LaunchingCommander = launchingCommander;
            LaunchingTargetingAttributes = launchingTargetingAttributes;
            TargetAtLaunch = targetAtLaunch;
            ProjectileScatterRadius = projectileScatterRadius;
            HasScatterOffset = hasScatterOffset;
        }

        public EntityBlueprint ProjectileBlueprint;
        public Entity<Sim> LaunchingEntity;
        public WeaponProxy WeaponProxy;
        public Q64.Vector3 LaunchingPosition;
        public Entity<Sim> LaunchingCommander;
        public TargetingAttributes LaunchingTargetingAttributes;
        public Target<Sim> TargetAtLaunch;
        /// <summary>
        /// With a radius of zero or less, ProjectileCreator leaves the target unscattered; with a
        /// positive radius it offsets the aim point by a random point within that radius.
        /// </summary>
        public Real ProjectileScatterRadius;
        public bool HasScatterOffset;
    }
}
