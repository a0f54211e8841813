/*
 * Declares a data-only requirement naming one roster item that, per its description, the commander
 * must hold; the reference is marked required and the class checks nothing itself.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class RosterRequirement : RequirementBase
    {
        [RequiredReference]
        [PropertyMetadata(
            userFacing: true,
            "Roster Item",
            "Roster",
            "The roster item the commander must have for this requirement to pass"
        )]
        public Reference<RosterItemAttributes> RosterItem { get; set; }
    }
}
