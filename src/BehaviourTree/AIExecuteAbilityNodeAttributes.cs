/*
 * Three editable attribute types for action nodes, each of which builds its own kind of node and
 * passes itself to that node. One type is for the entity's assigned ability, one runs a behaviour
 * tree chosen by a source type, and one executes an ability chosen by a source type.
 */
using Carbon.AI;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.BehaviourTree
{
    [AttributeType]
    public class AIExecuteAssignedAbilityNodeAttributes : AIActionNodeAttributesBase
    {
        public override AIActionNodeBase CreateActionNode()
        {
            return new ExecuteAssignedAbilityNode(this);
        }
    }

    [AttributeType]
    public class AIExecuteBehaviourTreeNodeAttributes : AIActionNodeAttributesBase
    {
        /// <summary>
        /// ExecuteBehaviourTreeNode reads this source type on entry, and only GroupMemberAbility
        /// selects a tree there.
        /// </summary>
        private ExecuteBehaviourTreeSourceType mSourceType;

        [PropertyMetadata(editable: true, "Source Type", "Behaviour Tree", "The source of the Behaviour Tree this node will run.")]
        public ExecuteBehaviourTreeSourceType SourceType
        {
            get
            {
                return mSourceType;
            }
            set
            {
                mSourceType = value;
            }
        }

        public override AIActionNodeBase CreateActionNode()
        {
            return new ExecuteBehaviourTreeNode(this);
        }
    }

    [AttributeType]
    public class AIExecuteAbilityNodeAttributes : AIActionNodeAttributesBase
    {
        /// <summary>
        /// ExecuteAbilityNode passes this source type to ExecuteAbilityNodeHelper.GetAbility, which
        /// returns both the ability and its target.
        /// </summary>
        private ExecuteAbilitySourceType mSourceType;

        [PropertyMetadata(editable: true, "Source Type", "Behaviour Tree", "The source of the Behaviour Tree this node will run.")]
        public ExecuteAbilitySourceType SourceType
        {
            get
            {
                return mSourceType;
            }
            set
            {
                mSourceType = value;
            }
        }

        public override AIActionNodeBase CreateActionNode()
        {
            return new ExecuteAbilityNode(this);
        }
    }
}
