/*
 * Action node that runs another behaviour tree for an AI group member. On entry it stores the
 * context and, for the GroupMemberAbility source, picks the behaviour tree of the member's
 * highest-priority group ability. Each tick restarts that tree. The pooled runtime holds the tree
 * and the context until release clears both.
 */
using Carbon.AI;

namespace Carbon.Simulation.BehaviourTree
{
    public class ExecuteBehaviourTreeNode : AIActionNodeBase
    {
        private AIExecuteBehaviourTreeNodeAttributes mAttributes;

        protected override NodeRuntimeBase ReserveRuntime()
        {
            return ExecuteBehaviourTreeNodeRuntime.Reserve();
        }

        public ExecuteBehaviourTreeNode(AIExecuteBehaviourTreeNodeAttributes attributes)
            : base(attributes)
        {
            mAttributes = attributes;
        }

        protected override bool CanActivate(AIContext context)
        {
            // Only group members may activate, and the entry step relies on this when it reads the
            // entity's AIGroupMemberComponent.
            return context.Entity.IsMember();
        }

        protected override void OnEnter(AIContext context)
        {
            ExecuteBehaviourTreeNodeRuntime runtime = Runtime.Cast<ExecuteBehaviourTreeNodeRuntime>();
            runtime.Context = context;
            // The tree comes from the node's source: the tree of the member's chosen ability.
            if (mAttributes.SourceType == ExecuteBehaviourTreeSourceType.GroupMemberAbility)
            {
                runtime.BehaviourTree = AIGroupHelper<Sim>.GetHighestPriorityAbility(context.Entity.GetComponent<AIGroupMemberComponent<Sim>>()).BehaviourTree;
            }
        }

        protected override void OnTick(AIContext context)
        {
            ExecuteBehaviourTreeNodeRuntime runtime = Runtime.Cast<ExecuteBehaviourTreeNodeRuntime>();
            // The chosen tree is restarted on every tick, so it starts over each time; this node
            // sets no result of its own here.
            runtime.BehaviourTree.Restart();
        }

        protected override void OnExit(AIContext context)
        {
            ExecuteBehaviourTreeNodeRuntime runtime = Runtime.Cast<ExecuteBehaviourTreeNodeRuntime>();
        }

        private class ExecuteBehaviourTreeNodeRuntime : NodePooledRuntimeBase<ExecuteBehaviourTreeNodeRuntime>
        {
            public IBehaviourTree<AIContext> BehaviourTree;
            public AIContext Context;

            protected override void OnRuntimeReleased()
            {
                BehaviourTree = default;
                Context = default(AIContext);
            }
        }
    }
}
