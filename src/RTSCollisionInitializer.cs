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
            // Static entities get a zero collision offset and a StaticComponent, after the
            // collision component is added.
            CSVEntity csvEntity = CSVDatabase.Instance.FindRow<CSVEntity>(entityBlueprint.EntityUID, false);

            RTSCollisionAttributes rTSCollisionAttributes = RTSCollisionAttributesFactory.Create(csvEntity.rtsCollisionShapeID,
                                                                                                 csvEntity.isStatic ?
                                                                                                 Vector2.ZERO : 
                                                                                                 csvEntity.rtsCollisionOffset);

            AddRTSCollisionComponent(entity, rTSCollisionAttributes);

            if (csvEntity.isStatic)
            {
                entity.Set<StaticComponent>();
            }
        }

        public static void AddRTSCollisionComponent(Entity<Sim> entity, RTSCollisionAttributes collisionAttributes)
        {
            // The attributes are added to the collision component and also stored on the entity.
            entity.GetOrAdd<RTSCollisionComponent>().AddCollisionAttributes(collisionAttributes, false);
            entity.Set(collisionAttributes);
        }
    }
}
