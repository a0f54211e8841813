using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Serialization;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Event raised to a commander entity to unlock the abilities
    /// associated with an <see cref="AbilityAttributes"/>.
    /// </summary>
    public sealed class UnlockTechForAbilityEvent : SynchronousEvent<UnlockTechForAbilityEvent>
    {
        private AbilityAttributes attributes;
        private Entity<Sim> abilityOwner;
        private TechTreeLevel techTreeLevel;

        /// <summary>
        ///   Attributes to use.
        /// </summary>
        public AbilityAttributes AbilityAttributes
        {
            get { return attributes; }
            private set { attributes = value; }
        }

        /// <summary>
        /// Entity referencing the ability owner entity.
        /// </summary>
        public Entity<Sim> AbilityOwner
        {
            get { return abilityOwner; }
            private set { abilityOwner = value; }
        }

        /// <summary>
        ///  TechTreeLevel to retrieve value from.
        /// </summary>
        public TechTreeLevel TechTreeLevel
        {
            get { return techTreeLevel; }
            private set { techTreeLevel = value; }
        }

        /// <summary>
        /// Get a pooled event for unlocking the associated entity's abilities.
        /// </summary>
        /// <param name="abilityOwner">Ability owner.</param>
        /// <param name="attributes">Attributes to use.</param>
        /// <param name="techTreeLevel">TechTreeLevel to retrieve value from.</param>
        /// <returns>An pooled unlock tech event.</returns>
        /// <summary>
        /// The abilities to unlock, each with whether it unlocks at instance level: here the one
        /// ability of the event, at the level its tree level names.
        /// </summary>
        public EntityAbilityUnlock[] EntityAbilities
        {
            get { return new[] { new EntityAbilityUnlock(attributes, techTreeLevel == TechTreeLevel.Instance) }; }
        }

        public static UnlockTechForAbilityEvent GetEvent(
            Entity<Sim> abilityOwner,
            AbilityAttributes attributes,
            TechTreeLevel techTreeLevel)
        {
            // Pooled instance: all three fields are assigned on every call so nothing from a
            // previous use leaks into this one.
            UnlockTechForAbilityEvent result = GetPooledInstance();
            result.AbilityOwner = abilityOwner;
            result.AbilityAttributes = attributes;
            result.TechTreeLevel = techTreeLevel;
            return result;
        }

        /// <inheritdoc />
        protected sealed override void OnEventReleased()
        {
            // Backing fields are reset directly before the base release so the pooled instance
            // drops its references to the attributes, owner and level.
            attributes = default;
            abilityOwner = default;
            techTreeLevel = default;
            base.OnEventReleased();
        }
    }

    /// <summary>
    /// One ability an unlock names, and whether it unlocks at instance level.
    /// </summary>
    public readonly struct EntityAbilityUnlock
    {
        public readonly AbilityAttributes Ability;
        public readonly bool UnlockAtInstanceLevel;

        public EntityAbilityUnlock(AbilityAttributes ability, bool unlockAtInstanceLevel)
        {
            Ability = ability;
            UnlockAtInstanceLevel = unlockAtInstanceLevel;
        }
    }
}
