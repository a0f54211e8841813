using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Reads an entity's position for code that is generic over the entity kind. Only sim
    /// entities have a position; any other kind reads as the origin.
    /// </summary>
    public static class EntityProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetBasePosition3<TEntity>(Entity<TEntity> entity) where TEntity : EntityType
        {
            if (entity is Entity<Sim> simEntity)
            {
                return PositionComponent.GetPosition3(simEntity);
            }

            return Vector3.Zero;
        }
    }
}
