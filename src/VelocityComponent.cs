/*
 * Pooled component holding an entity's velocity as a 3D vector, with a 2D view of its X and Y
 * parts and static readers by entity.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Network;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class VelocityComponent : PooledComponentBase<Sim, VelocityComponent>
    {
        public Vector3 Velocity3;

        public Vector2 Velocity2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new Vector2(Velocity3.X, Velocity3.Y);
            // Writing the 2D view replaces X and Y and keeps Z: Velocity3 (1, 2, 3) set to
            // Velocity2 (4, 5) becomes (4, 5, 3).
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => Velocity3 = new Vector3(value.X, value.Y, Velocity3.Z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Zeroing on release means a reused component starts at rest.
            Velocity3 = Vector3.Zero;
            base.OnPoolObjectReleased();
        }
        
        /// <summary>
        /// A velocity at rest for an entity whose data gives its velocity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static VelocityComponent Reserve(VelocityAttributes attributes)
        {
            return new VelocityComponent();
        }

        /// <summary>
        /// Both readers take the entity's VelocityComponent directly and expect the entity to carry
        /// one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 GetVelocity2(Entity<Sim> entity)
        {
            return entity.GetComponent<VelocityComponent>().Velocity2;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetVelocity3(Entity<Sim> entity)
        {
            return entity.GetComponent<VelocityComponent>().Velocity3;
        }
    }
}
