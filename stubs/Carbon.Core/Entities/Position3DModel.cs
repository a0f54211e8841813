// Stands in for the absent engine: an entity's world position and heading, taken from a payload or another model.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Entities
{
    public sealed class Position3DModel
    {
        public Vector3 Position;
        public Orientation2 Orientation;
        public Entity<EntityType> ParentEntity;

        public void Adopt(Vector3 position)
        {
            Position = position;
        }

        public void Adopt(Orientation2 orientation)
        {
            Orientation = orientation;
        }

        public void Adopt(Position3DModel other)
        {
            Position = other.Position;
            Orientation = other.Orientation;
        }
    }
}
