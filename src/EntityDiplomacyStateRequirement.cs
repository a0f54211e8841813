/*
 * Requirement whose single setting is the diplomacy state an entity must have toward the subject
 * commander, as its metadata describes; the constructor does nothing, so the setting starts at the
 * enum's default value.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class EntityDiplomacyStateRequirement : RequirementBase
    {
        private DiplomacyState mRequiredDiplomacyState;

        [PropertyMetadata(true, "Required Diplomacy State", "Diplomacy State", "The required diplomacy state between the entity and the subject commander.")]
        public DiplomacyState RequiredDiplomacyState
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mRequiredDiplomacyState; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mRequiredDiplomacyState = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityDiplomacyStateRequirement()
        {

        }
    }
}
