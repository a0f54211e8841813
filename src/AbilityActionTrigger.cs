using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Ability trigger context. Besides the primary target it carries a secondary target accessory.
    /// </summary>
    public class AbilityActionTriggerContext : IActionTriggerContext, IDualTargetActionContext
    {
        public Target<Sim> SecondaryAccessory { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    public struct AbilityActionTriggerParameters
    {
        /// <summary>
        /// The <see cref="Entity{Sim}"/> that performed the ability. This would be the weapon for example, if
        /// the ability was a weapon ability.
        /// </summary>
        public readonly Entity<Sim> ExecutingEntity;

        /// <summary>
        /// The <see cref="Entity{Sim}"/> that was the origin for ordering the <see cref="ExecutingEntity"/>. For
        /// example, this could be the unit entity that spawned a projectile with an ability action.
        /// </summary>
        public readonly Entity<Sim> ExecutingCommander;

        /// <summary>
        /// The collection is shared with the caller, not copied, so it must stay valid while the
        /// trigger runs.
        /// </summary>
        public readonly Collection<Target<Sim>> Targets;
        public readonly AbilityAttributes AbilityAttributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AbilityActionTriggerParameters(Entity<Sim> executingEntity, Entity<Sim> executingCommander,
            Collection<Target<Sim>> targets, AbilityAttributes abilityAttributes)
        {
            ExecutingEntity = executingEntity;
            ExecutingCommander = executingCommander;
            Targets = targets;
            AbilityAttributes = abilityAttributes;
        }
    }
}
