/*
 * Declares a requirement built from a list of tech checks, each naming a mandatory tech, the tech
 * state to look at, a comparison operation and a non-negative value to compare a count against.
 */
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class TechCountRequirement : RequirementBase
    {
        [PropertyMetadata(enableAnimation: true, "Tech to check collection", "Tech requirement", "Which techs to check. It only pass the requirement if all techs in the collection are valid.")]
        public List<TechRequirement> TechToCheckCollection { get; set; }
    }

    /// <summary>
    /// Plain settings object held in TechToCheckCollection; it has no behaviour of its own.
    /// </summary>
    public class TechRequirement
    {
        [PropertyMetadata(enableAnimation: true, "Tech", "Tech requirement", "The TechAttributes to validate")]
        [RequiredReference]
        public Reference<TechAttributes> Tech { get; set; }
        [PropertyMetadata(enableAnimation: true, "Tech State To Check", "Tech requirement", "In which tech state we should check")]
        public TechState TechStateToCheck { get; set; }
        [PropertyMetadata(enableAnimation: true, "Operation", "Tech requirement", "Operation to use")]
        public OperationType Operation { get; set; }
        [PropertyMetadata(enableAnimation: true, "Value To Use", "Tech requirement", "Value used to compare how many techs the tech tree owner has")]
        [ValueRange(MinValue = 0)]
        public int ValueToUse { get; set; }
    }
}
