/*
 * Plain data for avoiding an obstacle: soft or hard avoidance, the obstacle's location, a
 * direction, the side taken and a minimum time spent avoiding.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public enum AvoidanceType
    {
        None = 0,
        Soft,
        Hard
    }

    public enum AvoidingSide
    {
        None = 0,
        Left,
        Right
    }

    public struct AvoidanceData
    {
        public Real              MinTimeAvoiding;
        public AvoidanceType     Type;
        public Vector2           ObstacleLocation;
        public Vector2           Direction;
        public AvoidingSide      Side;
    }
}
