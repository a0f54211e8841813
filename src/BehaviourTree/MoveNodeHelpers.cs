using Carbon.AI;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.BehaviourTree
{
    public static class MoveNodeHelpers
    {
        /// <summary>
        /// Uses the move target of the entity's AI group.
        /// </summary>
        private static Target<Sim> GetMoveTargetForMember(Entity<Sim> entity)
        {
            AIGroupMemberComponent<Sim> team = entity.GetComponent<AIGroupMemberComponent<Sim>>();
            var traits = team?.MoveTarget ?? Target<Sim>.None;

            return traits;
        }

        /// <summary>
        /// FromLocal turns the offset into world space, so the offset follows the entity's
        /// orientation.
        /// </summary>
        private static Target<Sim> GetMoveTargetFromOffset(Entity<Sim> entity, AIMoveNodeAttributes attributes)
        {
            OrientationComponent transform = entity.GetComponent<OrientationComponent>();
            Vector2 newPoint = PositionComponent.GetPosition2(entity) + (transform != null ? transform.Orientation2 * attributes.Offset.Offset : attributes.Offset.Offset);
            
            return Target<Sim>.Create(newPoint);
        }

        /// <summary>
        /// Returns None when the entity runs no ability order; otherwise returns that order's
        /// primary target.
        /// </summary>
        private static Target<Sim> GetMoveTargetFromAbilityTarget(Entity<Sim> entity)
        {
            Target<Sim> result = Target<Sim>.None;

            AbilityOrdersComponent assignedAbilityOrder = entity.GetComponent<AbilityOrdersComponent>();

            if (assignedAbilityOrder != null && assignedAbilityOrder.ActiveOrderStack.Count > 0)
            {
                AbilityOrder order = assignedAbilityOrder.ActiveOrderStack[assignedAbilityOrder.ActiveOrderStack.Count - 1];
                result = order.Targets.Count > 0 ? order.Targets[0] : Target<Sim>.None;
            }

            return result;
        }
        
        /// <summary>
        /// Picks a point away from the entity that last hurt it (its repulsor's source), or returns
        /// None when there is none.
        /// </summary>
        private static Target<Sim> GetMoveTargetFromRepulsor(Entity<Sim> entity)
        {
            RepulsorComponent repulsor = entity.GetComponent<RepulsorComponent>();
            Entity<Sim> escapeFrom = repulsor != null && repulsor.Sources.Count > 0 ? repulsor.Sources[0].Source.TargetEntity : Entity<Sim>.None;
            Target<Sim> result = Target<Sim>.None;

            if(escapeFrom.IsValid && escapeFrom.HasComponent<PositionComponent>())
            {
                Vector2 transform = PositionComponent.GetPosition2(entity);
                // The vector points from the hostile entity toward this entity. It is normalised
                // to a direction, halved, and then added back onto the entity's
                // position.
                Vector2 away = transform - PositionComponent.GetPosition2(escapeFrom);
                
                away.Normalize();
                away *= Real.Half;
                result = Target<Sim>.Create(away + transform);
            }

            return result;
        }

        /// <summary>
        /// Returns None when the entity is no mover and for any type the switch does not list.
        /// </summary>
        public static Target<Sim> GetMoveTarget(Entity<Sim> entity, AIMoveNodeAttributes attributes)
        {
            Target<Sim> result = Target<Sim>.None;

            // Only a mover can be moved.
            if(entity.HasComponent<MovementStateComponent>())
            {
                switch (attributes.PositionType)
                {
                    case MovePositionType.Ability:
                        result = GetMoveTargetFromAbilityTarget(entity);
                        break;
                    case MovePositionType.Group:
                        result = GetMoveTargetForMember(entity);
                        break;
                    case MovePositionType.Offset:
                        result = GetMoveTargetFromOffset(entity, attributes);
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
