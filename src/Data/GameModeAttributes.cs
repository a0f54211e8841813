using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data.ComponentCommand.AbilityCommand.ComponentAction;
using Carbon.Core.ExceptionHandling;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// A GameModeAttributes is responsible for: Defining fundamental backend simulation values, which may be uesd by attached components. 
    /// Rather than having various AttributeTypes to define these values, stuff them here.
    /// </summary>
    [AttributeType]
    public sealed class GameModeAttributes : ObjectBase
    {
        #region Fields

        /// <summary>
        /// A player with at least one satisfied member of this requirement set does not lose, even
        /// with 0 controllable entities left.
        /// </summary>
        private Reference<RequirementBase> _lossPreventionRequirement;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the LossPreventionRequirement, if a player has a satisfied member of this requirement set, they do not lose
        /// even if they have 0 controllable entities remaining.
        /// </summary>
        [PropertyMetadata(
                    isAnimatable: true,
                    category: "Loss Prevention",
                    subCategory: "Loss Prevention Requirement",
                    description: "The player must have at least one controllable, non-ghosted entity that meets this requirement, or they will lose the match.")]
        public Reference<RequirementBase> LossPreventionRequirement { get => _lossPreventionRequirement; set => _lossPreventionRequirement = value; }

        #endregion
    }
}
