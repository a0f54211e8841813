/*
 * Design-time attributes for a follow action node: a required, editable reference to the follow
 * ability, and a factory that builds a FollowNode bound to these attributes.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.BehaviourTree
{
    [AttributeType(false)]
    public class AIFollowNodeAttributes : AIActionNodeAttributesBase
    {
        [RequiredReference]
        [PropertyMetadata(isEditableAtDesignTime: true, displayName: "Follow Ability", category: "Behaviour Tree", description: "The Follow Ability used for this node.")]
        public Reference<AbilityAttributes> FollowAbility { get; set; }

        public AIFollowNodeAttributes()
        {
            // Gives each new instance a non-null reference for the editor to fill in.
            FollowAbility = new Reference<AbilityAttributes>();
        }

        public override AIActionNodeBase CreateActionNode()
            => new FollowNode(this);
    }
}
