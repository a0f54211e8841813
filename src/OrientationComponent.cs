/*
 * A pooled component holding an entity's 2D orientation. Reserve(Orientation2) takes an instance
 * from the pool and sets the starting value, and release resets it to default so a reused instance
 * starts clean. The static helpers read the orientation or its forward vector straight from an
 * entity.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;


namespace Carbon.Simulation
{
    public sealed class OrientationComponent : PooledComponentBase<Sim, OrientationComponent>
    {
        public Orientation2 Orientation2;


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static OrientationComponent Reserve(Orientation2 startingOrientation)
        {
            OrientationComponent orientationComponent = OrientationComponent.Reserve();
            orientationComponent.Orientation2 = startingOrientation;

            return orientationComponent;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void OnPoolObjectReleased()
        {
            Orientation2 = default;
        }


        /// <summary>
        /// The heading in degrees, counter-clockwise from East.
        /// </summary>
        public Real Angle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Orientation2.Angle * Real.RadToDeg; }
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Orientation2 GetOrientation2(Entity<Sim> entity)
        {
            // Precondition: the entity has an OrientationComponent, since the result is
            // dereferenced directly; the same holds for GetForward2.
            return entity.GetComponent<OrientationComponent>().Orientation2;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2 GetForward2(Entity<Sim> entity)
        {
            return entity.GetComponent<OrientationComponent>().Orientation2.Forward;
        }
    }
}
