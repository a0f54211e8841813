using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class RTSCollisionInitializer
    {
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            // The blueprint's collision element says how the entity collides with the map and
            // with others.
            RTSCollisionAttributes rTSCollisionAttributes = (RTSCollisionAttributes)attributes;

            AddRTSCollisionComponent(entity, rTSCollisionAttributes);
        }

        public static void AddRTSCollisionComponent(Entity<Sim> entity, RTSCollisionAttributes collisionAttributes)
        {
            // The attributes are added to the collision component (which collides on their layer)
            // and to the map collision contacts, and are also stored on the entity.
            RTSCollision collision = entity.GetComponent<RTSCollision>() ?? entity.AddComponent(RTSCollision.Reserve(collisionAttributes));
            collision.Attributes = collisionAttributes;
            collision.ActiveCollisionLayer = collisionAttributes.EntityCollisionLayer;
            if (!entity.HasComponent<RTSMapObstacleContacts>())
            {
                entity.AddComponent(RTSMapObstacleContacts.Reserve(collisionAttributes, collisionAttributes.RemainsInsideMapBounds));
            }
            entity.Set(collisionAttributes);
        }
    }
}
