/*
 * Pairs a bound FX with the requirement that gates whether it plays. Both are editor-set
 * references marked as required, and the class only stores them.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    public sealed class ConditionalBoundFXAttribute
    {
        Reference<BoundFXAttribute> m_BoundFX;
        [RequiredReference]
        [PropertyMetadata(true, "BoundFX", "FX", "BoundFX to play when the requirement is met")]
        public Reference<BoundFXAttribute> BoundFX
        {
            get { return m_BoundFX; }
            set { m_BoundFX = value; }
        }

        Reference<RequirementBase> m_Requirement;
        [RequiredReference]
        [PropertyMetadata(true, "Requirement", "FX", "Requirement for this FX to play")]
        public Reference<RequirementBase> Requirement
        {
            get { return m_Requirement; }
            set { m_Requirement = value; }
        }
    }

}
