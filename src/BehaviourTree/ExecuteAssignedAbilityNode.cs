/*
 * Action node that may activate only for an entity that has an assigned ability. On entry it
 * stores the context in its pooled runtime, and on every tick it restarts the behaviour tree held
 * by that runtime. Releasing the runtime clears its tree, context and ability fields.
 */
using Carbon.AI;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.BehaviourTree
{
    public class ExecuteAssignedAbilityNode : AIActionNodeBase
    {
        private AIExecuteAssignedAbilityNodeAttributes mAttributes;

        protected override NodeRuntimeBase ReserveRuntime()
        {
            return ExecuteAssignedAbilityNodeRuntime.Reserve();
        }

        public ExecuteAssignedAbilityNode(AIExecuteAssignedAbilityNodeAttributes attributes)
            : base(attributes)
        {
            mAttributes = attributes;
        }

        protected override bool CanActivate(AIContext context)
        {
            // This check runs before entry, so OnEnter and OnTick run only for entities that have
            // an assigned ability.
            return context.Entity.HasAssignedAbility();
        }

        protected override void OnEnter(AIContext context)
        {
            ExecuteAssignedAbilityNodeRuntime runtime = Runtime.Cast<ExecuteAssignedAbilityNodeRuntime>();
            runtime.Context = context;
        }

        protected override void OnTick(AIContext context)
        {
            ExecuteAssignedAbilityNodeRuntime runtime = Runtime.Cast<ExecuteAssignedAbilityNodeRuntime>();
            // The tree is restarted on every tick rather than once, so it begins again from its
            // start each time this node ticks. This node sets no result of its own here.
            runtime.BehaviourTree.Restart();
        }

        protected override void OnExit(AIContext context)
        {
            ExecuteAssignedAbilityNodeRuntime runtime = Runtime.Cast<ExecuteAssignedAbilityNodeRuntime>();
        }

        private class ExecuteAssignedAbilityNodeRuntime : NodePooledRuntimeBase<ExecuteAssignedAbilityNodeRuntime>
        {
            public IBehaviourTree<AIContext> BehaviourTree;
            public AIContext Context;
            public AbilityAttributes Ability;

            protected override void OnRuntimeReleased()
            {
                BehaviourTree = default;
                Context = default(AIContext);
                Ability = default;
            }
        }
    }
}
