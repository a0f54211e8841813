/*
 * Declares a data-only requirement holding an array of tech requirements, which per its
 * description passes only when every listed tech is valid; the class itself checks nothing.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class AICommanderTechCountRequirement : RequirementBase
    {
        [PropertyMetadata(
            userFacing: true,
            "Tech to check collection",
            "Tech requirement",
            "Which techs to check. It only pass the requirement if all techs in the collection are valid."
        )]
        public TechRequirement[] TechToCheckCollection { get; set; }
    }
}
