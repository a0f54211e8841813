using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Entities;
using Carbon.Entities.Factory;
using Carbon.Simulation.Data.Collision;
using Random = Carbon.Core.Numerics.Q64.Random;

namespace Carbon.Simulation
{
    public static class ShapeInitializer
    {
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, Random randomNumberGenerator)
        {
            LogChannel.Logger.Assert(
                attributes is CollidableBlueprintElement,
                "{0} was expecting a {1}!", 
                nameof(ShapeInitializer), 
                nameof(CollidableBlueprintElement));
            
            CollidableBlueprintElement collidableBlueprintElement = attributes as CollidableBlueprintElement;
            if (collidableBlueprintElement == null)
            {
                #if DEBUG
                throw new InvalidOperationException("Non-CollidableBlueprintElement passed into ShapeInitializer!");
                #else
                return;
                #endif
            }
            
            Fixed64 sizeMultiplier = collidableBlueprintElement.SizeMultiplier;
            
            ShapeType shapeType = entityBlueprint.ShapeType;
            ShapeComponent shapeComponent;
            switch (shapeType)
            {
                default:
                {
                    LogChannel.Logger.Assert(false, "Unknown ShapeType {0} encountered!", shapeType);
                    return;
                }
                case ShapeType.Circle:
                {
                    if (entity.HasComponent<SpecificShapeComponent<CircleShape>>())
                    {
                        return;
                    }

                    Fixed64 circleRadius = entityBlueprint.CircleRadius;

                    shapeComponent = entity.AttachNewComponent<ShapeComponent>();
                    shapeComponent.Shape = new CircleShape(circleRadius * sizeMultiplier);
                    
                    entity.AttachNewComponent<SpecificShapeComponent<CircleShape>>();
                    break;
                }
                case ShapeType.Box:
                {
                    if (entity.HasComponent<SpecificShapeComponent<BoxShape>>())
                    {
                        return;
                    }
                    
                    Vector3 boxSize = entityBlueprint.BoxSize;
                    Vector3 boxOrigin = entityBlueprint.BoxOrigin;
                    boxSize *= sizeMultiplier;
                    boxOrigin *= sizeMultiplier;
                    
                    shapeComponent = entity.AttachNewComponent<ShapeComponent>();
                    shapeComponent.Shape = new BoxShape(boxSize, boxOrigin, shapeType);
                    
                    entity.AttachNewComponent<SpecificShapeComponent<BoxShape>>();
                    break;
                }
                case ShapeType.Arc:
                {
                    if (entity.HasComponent<SpecificShapeComponent<ArcShape>>())
                    {
                        return;
                    }

                    Fixed64 arcRadius = entityBlueprint.ArcRadius;
                    Fixed64 arcHalfAngleRadians = entityBlueprint.ArcHalfAngleRadians;
                    Fixed64 arcHalfThickness = entityBlueprint.ArcHalfThickness;
                    
                    shapeComponent = entity.AttachNewComponent<ShapeComponent>();
                    shapeComponent.Shape = new ArcShape(arcRadius, arcHalfAngleRadians, arcHalfThickness);
                    
                    entity.AttachNewComponent<SpecificShapeComponent<ArcShape>>();
                    break;
                }
            }
            
            // Randomize the starting rotation if this is a moving entity
            if (entity.HasComponent<AgentMovementComponent>())
            {
                int angle = (int) (randomNumberGenerator.NextFix64(Fixed64.Zero, Fixed64.Create36DegreesSegments) *
                    (100000 / shapeComponent.Shape.InitialDirection.Angle));
                
                // Here we create a new rotation
                shapeComponent.Shape.ApplyRotation(angle);
            }

            entity.AttachNewComponent<PositionComponent>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> Create(Random randomNumberGenerator)
        {
            EntityInitializer<Sim> entityInitializer = EntityInitializer<Sim>.Create();
            entityInitializer.Action +=
                (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, randomNumberGenerator);

            return entityInitializer;
        }
        
        #endregion
    }
}
