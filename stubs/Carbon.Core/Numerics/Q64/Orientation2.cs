// Stands in for the absent engine: heading on the ground plane, an angle in radians (0 faces +X, counter-clockwise).
namespace Carbon.Core.Numerics.Q64
{
    public struct Orientation2
    {
        public static readonly Orientation2 Zero = default;
        public static readonly Orientation2 LocalForward = default;

        public Real Angle;

        public Orientation2(Real angle)
        {
            Angle = angle;
        }

        public Orientation2(Degree angle)
        {
            Angle = angle.Radians;
        }

        public int GetChecksum() => Angle.GetChecksum();

        public Vector2 Forward => new Vector2(Real.Cos(Angle), Real.Sin(Angle));

        public Vector2 Right => new Vector2(Real.Sin(Angle), -Real.Cos(Angle));

        // A vector given in the heading's local frame (+X forward), turned into the world frame.
        public static Vector2 operator *(Orientation2 orientation, Vector2 local) => Vector2.Rotate(local, orientation.Angle);

        public static Orientation2 FromDirection(Vector2 direction) => new Orientation2(Real.Atan2(direction.Y, direction.X));

        public static Orientation2 FromDirectionOrDefault(Vector2 direction, Orientation2 fallback)
        {
            return direction == Vector2.Zero ? fallback : FromDirection(direction);
        }
    }
}
