using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class NumericsTests
    {
        // The rect effector's bounding radius is its full diagonal, taken with the fixed-point square root: exact for 3-4-5.
        [Fact]
        public void RectEffectorBoundingRadiusIsTheDiagonal()
        {
            var rect = new AreaRectAttributes { Length = 3, Width = 4 };

            Assert.Equal((Real)5, rect.GetBoundingCircleRadius());
            Assert.True(rect.HasArea());
        }

        // A cone's angle in degrees becomes radians through Real.OneDegree: 90 degrees is a quarter turn.
        [Fact]
        public void ConeEffectorAngleIsConvertedToRadians()
        {
            var cone = new AreaConeAttributes { AngleInDegrees = 90 };

            Assert.True(Real.Abs(cone.AngleInRadians - Real.HalfPi) < Real.FromRational(1, 1000000));
        }
    }
}
