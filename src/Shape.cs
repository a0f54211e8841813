using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// An entity's footprint as the sight predicates measure it, edge to edge: a circle at its
    /// position with the radius of its shape (zero without one).
    /// </summary>
    public static class Shape
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Circle GetShape(Entity<Sim> entity)
        {
            return new Circle(PositionComponent.GetPosition2(entity), MoverHelper.GetRadius(entity));
        }
    }
}
