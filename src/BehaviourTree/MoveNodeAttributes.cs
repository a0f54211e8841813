/*
 * Editable data from which MoveNode builds its move order. MoveNode reads the ability and the
 * anticipation time itself and hands the whole object to MoveNodeHelpers.GetMoveTarget, which
 * chooses the destination by the position type and, for offsets, by the nested MoveOffset.
 */
using Carbon.AI;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.BehaviourTree
{
    /// <summary>
    /// Wraps one vector so the offset can be edited as its own object. The offset is rotated by the
    /// entity's orientation when the entity has one; otherwise it is added to the position
    /// unrotated.
    /// </summary>
    public class MoveOffset
    {
        private Vector2 mOffset;

        [PropertyMetadata(editable: true, "Offset", "Node", "An offset from the Entity actual position. The Offset takes into account the orientation of the Entity.")]
        public Vector2 Offset
        {
            get
            {
                return mOffset;
            }
            set
            {
                mOffset = value;
            }
        }
    }

    [AttributeType]
    public class AIMoveNodeAttributes : AIActionNodeAttributesBase
    {
        private Reference<AbilityAttributes> mAbilityToUse;
        /// <summary>
        /// MoveNode uses this value only when it is above zero, scaling the mover's velocity into
        /// an offset for entity targets.
        /// </summary>
        private Real mAnticipationTime;
        private bool mInterruptOnDeactivate;
        /// <summary>
        /// Chooses among the ability target, the group move target, an offset point and a repulsor
        /// escape point; any other value gives no destination.
        /// </summary>
        private MovePositionType mPositionType;
        /// <summary>
        /// This is read only for the Offset position type, where its inner Offset is dereferenced.
        /// </summary>
        private MoveOffset mOffset;

        [RequiredReference, PropertyMetadata(editable: true, "Move Ability", "Node", "The Move Ability used for this node.")]
        public Reference<AbilityAttributes> MoveAbility
        {
            get
            {
                return mAbilityToUse;
            }
            set
            {
                mAbilityToUse = value;
            }
        }

        [PropertyMetadata(editable: true, "Anticipation Time", "Node", "The move node will succeed earlier based on the anticipation time.")]
        public Real AnticipationTime
        {
            get
            {
                return mAnticipationTime;
            }
            set
            {
                mAnticipationTime = value;
            }
        }

        [PropertyMetadata(editable: true, "Interrupt On Deactivate", "Node", "If the movement needs to be interrupted when Deactivating the node.")]
        public bool InterruptOnDeactivate
        {
            get
            {
                return mInterruptOnDeactivate;
            }
            set
            {
                mInterruptOnDeactivate = value;
            }
        }

        [PropertyMetadata(editable: true, "Move Position Type", "Node", "The type of move target position used by the node.")]
        public MovePositionType PositionType
        {
            get
            {
                return mPositionType;
            }
            set
            {
                mPositionType = value;
            }
        }

        [PropertyMetadata(editable: true, "Offset", "Node", "If the position type is offset, the move node will use this data to define where to move to.")]
        public MoveOffset Offset
        {
            get
            {
                return mOffset;
            }
            set
            {
                mOffset = value;
            }
        }

        public override AIActionNodeBase CreateActionNode()
        {
            return new MoveNode(this);
        }
    }
}
