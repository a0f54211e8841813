/*
 * Links an entity blueprint's targeting to two other attribute records: a behaviour record for
 * choosing targets in different states, and a filter record for what its weapons may target. The
 * filter reference is marked required while the behaviour reference is not. The behaviour is
 * stored in JSON under the name TargetingStates rather than its property name.
 */
using Carbon.Attributes;
using Carbon.Core;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class TargetingAttributes : EntityBlueprintElement
    {
        [JsonElement(Name = "TargetingStates")]
        [PropertyMetadata(exposed: true, category: "Targeting Behaviour", group: "States", description: "How the entity chooses targets while in different states (e.g. idle, moving, etc.)")]
        public Reference<TargetingBehaviourAttributes> TargetingBehaviour
        {
            get { return targetingBehaviour; }
            set { targetingBehaviour = value; }
        }

        [RequiredReference]
        [PropertyMetadata(exposed: true, category: "Target<Sim> Filters", group: "Filters", description: "Determines what can be targeted by the weapons driven by this targeting component")]
        public Reference<TargetFilterAttributes> TargetFilters
        {
            get { return targetFilters; }
            set { targetFilters = value; }
        }

        private Reference<TargetingBehaviourAttributes> targetingBehaviour;
        private Reference<TargetFilterAttributes> targetFilters;
    }
}
