// Stands in for the absent engine: 3x3 matrix for 2D affine transforms (rotation, translation) of column vectors.
namespace Carbon.Core.Numerics.Q64
{
    public struct Matrix33
    {
        public Real M11, M12, M13;
        public Real M21, M22, M23;
        public Real M31, M32, M33;

        public static Matrix33 MakeTranslation(Vector2 offset)
        {
            return new Matrix33 { M11 = 1, M13 = offset.X, M22 = 1, M23 = offset.Y, M33 = 1 };
        }

        // Counter-clockwise by angle radians.
        public static Matrix33 MakeRotation(Real angle)
        {
            Real cos = Real.Cos(angle);
            Real sin = Real.Sin(angle);
            return new Matrix33 { M11 = cos, M12 = -sin, M21 = sin, M22 = cos, M33 = 1 };
        }

        // a * b: b is applied first.
        public static Matrix33 Multiply(Matrix33 a, Matrix33 b)
        {
            return new Matrix33
            {
                M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31,
                M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32,
                M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33,
                M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31,
                M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32,
                M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33,
                M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31,
                M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32,
                M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33,
            };
        }
    }
}
