/*
 * Attribute object holding a reference to the Lycan jump ability used in campaign play, edited
 * through the metadata on its property.
 */
using Carbon.Attributes;
using Carbon.Core;

using Carbon;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeTypeAttribute(false)]
    public class AbilityLookup : ObjectBase
    {
        public AbilityLookup()
        {
            // Starts with an empty reference rather than null, so reading the property before
            // anything sets it yields an empty reference.
            LycanJumpInCampaign = Reference.GetEmptyReference<AbilityAttributes>();
        }

        /// <summary>
        /// Lycan Jump Ability In Campaign
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(editor_visible: true,
                          friendly_name: "Lycan Jump Ability In Campaign 11",
                          tool_tip: "The Lycan Jump Ability used in Campaign",
                          editor_readonly: "")]
        public Reference<AbilityAttributes> LycanJumpInCampaign { get; set; }
    }
}
