/*
 * Declares two attribute types. The global one holds the action run when an entity is displaced.
 * The per-effect one ties a status effect to its stacking rules, action behaviour and presentation
 * data.
 */
using Carbon.Core;
using Carbon.Core.Events.RequirementAndResponse;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class GlobalStatusAttributes : ObjectBase
    {
        [PropertyMetadata(true, "Displacement Status Action", "Displacement", "The stateful action to run when an entity is displaced.")]
        public Reference<ActionProviderBase> DisplacementStatusAction { get; set; }
    }

    [AttributeType]
    public sealed class StatusEffectAttributes : ObjectBase, IPostProcessed
    {
        /// <summary>
        /// Marked as a required reference, unlike the view attributes below, which carry no such
        /// mark.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Status Effect Stacking Attributes", "Stacking", "Attributes that define how the Status Effect Stacking behaves.")]
        public Reference<StatusEffectStackingAttributes> StatusEffectStackingAttributes { get; set; }

        /// <summary>
        /// Held inline rather than through a Reference, so the behaviour data is embedded in this
        /// object itself.
        /// </summary>
        [PropertyMetadata(true, "Status Effect Behaviour", "Status Effects", "Attributes that define the Status actions.")]
        public StatusEffectActionAttributes StatusEffectActionAttributes { get; set; }

        [PropertyMetadata(true, "Status Effect View Attributes", "Presentation", "The presentation-specific attributes for the status effect (e.g. UI and VFX/SFX), excluding button attributes.")]
        public Reference<ObjectBase> StatusEffectViewAttributes { get; set; }

        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
        }
    }

}
