using Carbon.AI;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.BehaviourTree
{
    public static class MoveNodeHelpers
    {
        /// <summary>
        /// Uses the strategy target of the entity's parent team.
        /// </summary>
        private static Target<Sim> GetMoveTargetForMember(Entity<Sim> entity)
        {
            Team team = entity.FindParentTeam();
            var traits = team.GetStrategyTraits();

            return traits.GetTarget();
        }

        /// <summary>
        /// FromLocal turns the offset into world space, so the offset follows the entity's
        /// orientation.
        /// </summary>
        private static Target<Sim> GetMoveTargetFromOffset(Entity<Sim> entity, AIMoveNodeAttributes attributes)
        {
            Transform transform = entity.GetComponent<Transform>();
            Vector2 newPoint = transform.FromLocal(attributes.Offset.Offset);
            
            return new Target<Sim>(newPoint);
        }

        /// <summary>
        /// Returns kInvalid when the entity has no assigned ability order; otherwise returns that
        /// order's primary target.
        /// </summary>
        private static Target<Sim> GetMoveTargetFromAbilityTarget(Entity<Sim> entity)
        {
            Target<Sim> result = Target<Sim>.kInvalid;

            ID<IAbilityOrderID> assignedAbilityOrder = entity.GetAssignedAbilityOrderID();

            if (assignedAbilityOrder.IsValid())
            {
                AbilityOrder order = entity.GetAbilityController().GetProcessedAbilityOrder(assignedAbilityOrder);
                result = order.PrimaryTarget;
            }

            return result;
        }
        
        /// <summary>
        /// Picks a point away from the linked hostile entity, or returns kInvalid when there is
        /// none.
        /// </summary>
        private static Target<Sim> GetMoveTargetFromRepulsor(Entity<Sim> entity)
        {
            Entity<Sim> escapeFrom = entity.GetLinkedSingleEntity(typeof(HostileEntityLifetime), 0);
            Target<Sim> result = Target<Sim>.kInvalid;

            if(escapeFrom.IsValid())
            {
                Transform transform = entity.GetTransform();
                // The vector points from the hostile entity toward this entity. It is normalised
                // to a direction, scaled by Vectors.Half2, and then added back onto the entity's
                // position.
                result = transform.WorldPosition - escapeFrom.GetTransform().WorldPosition;
                
                result.Data.Position.Normalize();
                result.Data.Position *= Vectors.Half2;
                result.Data.Position += transform.WorldPosition;
            }

            return result;
        }

        /// <summary>
        /// Returns kInvalid when the entity lacks AgentMove, for the None type, and for any type
        /// the switch does not list.
        /// </summary>
        public static Target<Sim> GetMoveTarget(Entity<Sim> entity, AIMoveNodeAttributes attributes)
        {
            Target<Sim> result = Target<Sim>.kInvalid;

            FunctionList functions = entity.GetFunctions();

            if(functions.HasCapability(Capability.AgentMove))
            {
                switch (attributes.PositionType)
                {
                    case MovePositionType.AbilityTarget:
                        result = GetMoveTargetFromAbilityTarget(entity);
                        break;
                    case MovePositionType.Member:
                        result = GetMoveTargetForMember(entity);
                        break;
                    case MovePositionType.Offset:
                        result = GetMoveTargetFromOffset(entity, attributes);
                        break;
                    case MovePositionType.None:
                        result = Target<Sim>.kInvalid;
                        break;
                    case MovePositionType.Repulsor:
                        result = GetMoveTargetFromRepulsor(entity);
                        break;
                    default:
                        break;
                }
            }

            return result;
        }
    }
}
