/*
 * Editable data for an attack node. It holds the required reference to the ability the attack
 * uses. When asked for its action node, it builds an AttackNode that keeps this attribute object.
 */
using Carbon.AI;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.BehaviourTree
{
    [AttributeType]
    public class AIAttackNodeAttributes : AIActionNodeAttributesBase
    {
        /// <summary>
        /// The editor sets this field through AttackAbility; RequiredReference marks it as a
        /// reference that must be filled.
        /// </summary>
        private Reference<AbilityAttributes> mAbilityToUse;

        [RequiredReference]
        [PropertyMetadata(editable: true, "Attack Ability", "Behaviour Tree", "The Attack Ability used for this node.")]
        public Reference<AbilityAttributes> AttackAbility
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

        public override AIActionNodeBase CreateActionNode()
        {
            return new AttackNode(this);
        }
    }
}
