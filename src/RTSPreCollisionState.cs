/*
 * State kept before a collision: the collision circle, prior movement, idle and immobile flags,
 * and attack time.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public struct RTSPreCollisionState
    {
        public Circle CollisionMomentCircle;
        public Vector2 MovementBeforeCollision;

        public bool IsImmobile;
        public Real TimeAttacking;
        public bool IsIdle;
    }
}
