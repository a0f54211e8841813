using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.BehaviourTree;
using System;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Sort order used to rank an AI group's abilities: requirement-free entries come first, then
    /// entries ordered by target finder kind.
    /// </summary>
    public sealed class AIGroupAbilityActivationMap : IComparable<AIGroupAbilityActivationMap>
    {
        private Reference<AbilityAttributes> ability;
        [PropertyMetadata(true, "Ability", "Ability Activation",
            "The ability to which the condition and behaviour tree applies")]
        [RequiredReference]
        public Reference<AbilityAttributes> Ability
        {
            get => this.ability;
            set => this.ability = value;
        }

        private Reference<TargetFinderAttributesBase> targetFinderAttributes;
        [PropertyMetadata(true, "TargetFinderAttributes", "Ability Activation",
            "The target finder attributes to be used for the specified ability")]
        public Reference<TargetFinderAttributesBase> TargetFinderAttributes
        {
            get => this.targetFinderAttributes;
            set => this.targetFinderAttributes = value;
        }

        private Reference<RequirementBase> activationRequirement;
        [PropertyMetadata(true, "Activation Requirement", "Ability Activation",
            "The activation requirements for the specified ability")]
        public Reference<RequirementBase> ActivationRequirement
        {
            get => this.activationRequirement;
            set => this.activationRequirement = value;
        }

        private Reference<AIAbilityInfluenceMapAttributes> influenceMapAttributes;
        [PropertyMetadata(true, "Influence Map Attributes", "Ability Activation",
            "Reference to the Influence Map Attributes for the Ability, if the Ability needs to be able to query Influence Map to get its target position.")]
        public Reference<AIAbilityInfluenceMapAttributes> InfluenceMapAttributes
        {
            get => this.influenceMapAttributes;
            set => this.influenceMapAttributes = value;
        }

        private Reference<AIBehaviourTreeAttributes> behaviourTreeAttributes;
        [PropertyMetadata(true, "Behaviour Tree", "Ability Activation",
            "The behaviour tree for the specified ability")]
        public Reference<AIBehaviourTreeAttributes> BehaviourTreeAttributes
        {
            get => this.behaviourTreeAttributes;
            set => this.behaviourTreeAttributes = value;
        }

        // NOTE: Not all ability activation maps have a target finder, and requirement on that ability
        // CompareTo simply needs to be written defensively to cover nullity of properties. CompareTo now
        // defaults to a stable, arbitrary comparison if it cannot determine an actual ordering based on
        // requirement and target finder type.

        /// <summary>
        /// The data's activation maps, read from the game data.
        /// </summary>
        public AIGroupAbilityActivationMap()
        {
        }

        /// <summary>
        /// The key of a group's list of members for an ability type and criterion.
        /// </summary>
        public AIGroupAbilityActivationMap(AbilityType abilityType, ActivationCryteria cryteria)
        {
            this.AbilityType = abilityType;
            this.Cryteria = cryteria;
        }

        public AbilityType AbilityType;

        public ActivationCryteria Cryteria;

        /// <summary>
        /// A member's ability slot: its index among the member's abilities, when it first
        /// activates and how often, and the ability.
        /// </summary>
        public AIGroupAbilityActivationMap(int index, InitialAbilityMap initialAbilityMap, AbilityAttributes ability)
        {
            this.Index = index;
            this.InitialAbilityMap = initialAbilityMap;
            this.Self = ability;
        }

        public int Index;

        public InitialAbilityMap InitialAbilityMap;

        private AbilityAttributes self;

        /// <summary>
        /// The ability the map is for: the one given, or the data's.
        /// </summary>
        public AbilityAttributes Self
        {
            get => this.self ?? this.ability?.Value;
            set => this.self = value;
        }

        /// <summary>
        /// The kinds of the ability.
        /// </summary>
        public AbilityMask SupportedAbilityMask => this.Self?.Mask ?? AbilityMask.None;

        /// <summary>
        /// The entity holding the ability's influence maps for the group, and whether the ability
        /// is active in it.
        /// </summary>
        public Carbon.Core.Entities.Entity<Sim> ActivationGrid;

        public bool Active;

        /// <summary>
        /// The entity the ability is used by (none: the group's).
        /// </summary>
        public Carbon.Core.Entities.Entity<Sim> Target;

        /// <summary>
        /// The slot's activations (those of its ability), the entities keeping each target
        /// finder's targets, and the member's ability instance in the slot.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<AbilityActivation> Activations => this.Self?.Activations ?? System.Array.Empty<AbilityActivation>();

        public readonly System.Collections.Generic.Dictionary<AbilityTargetComponent, Carbon.Core.Entities.Entity<Sim>> EntityMap = new System.Collections.Generic.Dictionary<AbilityTargetComponent, Carbon.Core.Entities.Entity<Sim>>();

        public Ability AbilityInstance;

        public static implicit operator Ability(AIGroupAbilityActivationMap map)
        {
            return map?.AbilityInstance;
        }

        public int CompareTo(AIGroupAbilityActivationMap other)
        {
            // Keys of ability types and criteria order by them first.
            if (this.AbilityType != other.AbilityType)
            {
                return this.AbilityType.CompareTo(other.AbilityType);
            }

            if (this.Cryteria != other.Cryteria)
            {
                return this.Cryteria.CompareTo(other.Cryteria);
            }

            // Two entries with no requirement compare as equal whatever their target finders are.
            if (this.ActivationRequirement == null && other.ActivationRequirement == null)
            {
                return 0;
            }

            // When either side has no target finder and both sides agree on having a requirement, the
            // order falls back to comparing the ability references.
            if ((this.TargetFinderAttributes == null || other.TargetFinderAttributes == null) &&
                (this.ActivationRequirement == null) == (other.ActivationRequirement == null))
            {
                return this.Ability.CompareTo(other.Ability);
            }

            if (this.ActivationRequirement == null && other.ActivationRequirement != null)
            {
                // NOTE: If this is null but other isn't, we need to sort 'this' above 'other' so that
                // stuff without requirements goes early.
                return -1;
            }

            if (this.ActivationRequirement != null && other.ActivationRequirement == null)
            {
                // NOTE: In this case either of our requirements are available, but the other set is
                // not, so we want to sort 'other' above 'this', since meeting all of something is always
                // going to be harder than not having a requirement.
                return 1;
            }

            // Within the same target finder type, only smart enemy finders are ordered, by their
            // Ranking. Every other same-type pair compares as 0.
            if (this.TargetFinderAttributes.Value.GetType() == other.TargetFinderAttributes.Value.GetType())
            {
                if (this.TargetFinderAttributes.Value is SmartEnemyTargetFinderAttributes sL &&
                   other.TargetFinderAttributes.Value is SmartEnemyTargetFinderAttributes oL)
                {
                    return sL.Ranking.CompareTo(oL.Ranking);
                }

                // NOTE: This is not supported. We should have stuff 'overriden' by the time we get to the AC.
                return 0;
            }

            // NOTE: We know that both of these are not null, because we remove inactive abilities before
            // adding them to the list.
            switch (this.TargetFinderAttributes.Value)
            { // If 'this' has the lesser-valued target...
                // For enemy finders, random sorts before position, which sorts before smart. For
                // example, a random entry against a smart entry returns -1.
                case RandomEnemyTargetFinderAttributes _ when other.TargetFinderAttributes.Value is PositionTargetFinderAttributes:
                case RandomEnemyTargetFinderAttributes _ when other.TargetFinderAttributes.Value is SmartEnemyTargetFinderAttributes:
                case PositionTargetFinderAttributes _ when other.TargetFinderAttributes.Value is SmartEnemyTargetFinderAttributes:

                // Friendly finders follow the same random, position, smart order.
                case RandomFriendlyTargetFinderAttributes _ when other.TargetFinderAttributes.Value is PositionTargetFinderAttributes:
                case RandomFriendlyTargetFinderAttributes _ when other.TargetFinderAttributes.Value is SmartFriendlyTargetFinderAttributes:
                case PositionTargetFinderAttributes _ when other.TargetFinderAttributes.Value is SmartFriendlyTargetFinderAttributes:

                    return -1;

                // If 'this' has the greater-valued target...
                case PositionTargetFinderAttributes _ when other.TargetFinderAttributes.Value is RandomEnemyTargetFinderAttributes:
                // These cases mirror the ones above so that swapping the two operands flips the
                // sign.
                case SmartEnemyTargetFinderAttributes _ when other.TargetFinderAttributes.Value is RandomEnemyTargetFinderAttributes:
                case SmartEnemyTargetFinderAttributes _ when other.TargetFinderAttributes.Value is PositionTargetFinderAttributes:

                case PositionTargetFinderAttributes _ when other.TargetFinderAttributes.Value is RandomFriendlyTargetFinderAttributes:
                case SmartFriendlyTargetFinderAttributes _ when other.TargetFinderAttributes.Value is RandomFriendlyTargetFinderAttributes:
                case SmartFriendlyTargetFinderAttributes _ when other.TargetFinderAttributes.Value is PositionTargetFinderAttributes:

                    return 1;
            }

            // NOTE: If we don't hit the 'greater-or-less' list, something has gone catastrophically
            // wrong. The set of all possible relations between pairs of abilities is not that large.
            return 0;
        }
    }
}
