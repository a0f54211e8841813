using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Entities;
using Carbon.Entities.Factory;
using Carbon.Simulation.Data;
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
                attributes is ShapeAttributes,
                "{0} was expecting a {1}!", 
                nameof(ShapeInitializer), 
                nameof(ShapeAttributes));
            
            ShapeAttributes collidableBlueprintElement = attributes as ShapeAttributes;
            if (collidableBlueprintElement == null)
            {
                #if DEBUG
                throw new InvalidOperationException("Non-ShapeAttributes passed into ShapeInitializer!");
                #else
                return;
                #endif
            }
            
            Real sizeMultiplier = collidableBlueprintElement.SizeMultiplier;
            
            ShapeType shapeType = collidableBlueprintElement.ShapeType;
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

                    Real circleRadius = collidableBlueprintElement.Radius;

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
                    
                    Vector3 boxSize = collidableBlueprintElement.BoxSize;
                    Vector3 boxOrigin = collidableBlueprintElement.BoxOrigin;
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

                    Real arcRadius = collidableBlueprintElement.ArcRadius;
                    Real arcHalfAngleRadians = collidableBlueprintElement.ArcHalfAngleRadians;
                    Real arcHalfThickness = collidableBlueprintElement.ArcHalfThickness;
                    
                    shapeComponent = entity.AttachNewComponent<ShapeComponent>();
                    shapeComponent.Shape = new ArcShape(arcRadius * sizeMultiplier, arcHalfAngleRadians, arcHalfThickness * sizeMultiplier);
                    
                    entity.AttachNewComponent<SpecificShapeComponent<ArcShape>>();
                    break;
                }
            }
            
            // Randomize the starting rotation if this is a moving entity
            if (entity.HasComponent<MovementStateComponent>())
            {
                Real angle = Real.TwoPi *
                    randomNumberGenerator.NextReal();
                
                // Here we create a new rotation
                shapeComponent.Shape.ApplyRotation(angle);
            }

            entity.GetOrAdd<PositionComponent>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> Create(Random randomNumberGenerator)
        {
            EntityInitializer<Sim> entityInitializer = null;
            entityInitializer +=
                (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, randomNumberGenerator);

            return entityInitializer;
        }
        
        #endregion
    }
}
