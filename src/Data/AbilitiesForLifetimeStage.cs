/*
 * Describes which abilities an entity gets at each lifetime stage. An AbilitiesForLifetimeStage
 * groups one stage with an array of entries, and each entry pairs an ability reference with a flag
 * for keeping that ability across stage changes. AbilitiesKeyedCollection holds these groups keyed
 * by an int derived from each group's stage, so any lookup must derive its key from the stage in
 * the same way.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Keyed by int rather than by the enum, so callers pass the stage's hash code, as
    /// TryGetAbilityForLifetimeStageEntryArray does.
    /// </summary>
    public sealed class AbilitiesKeyedCollection : KeyedCollection<int, AbilitiesForLifetimeStage>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int GetKeyForItem(AbilitiesForLifetimeStage item)
        {
            // The key is computed from the LifetimeStage stored in the item, so two groups for the
            // same stage produce the same key.
            return item.LifetimeStage.GetHashCode();
        }
    }

    /// <summary>
    /// A value type: reading an element out of an entry array gives a copy, so changing that copy's
    /// properties leaves the array unchanged.
    /// </summary>
    public struct AbilityForLifetimeStageEntry
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AbilityForLifetimeStageEntry(bool persistThroughLifetime, Reference<AbilityObjectBase> ability)
        {
            mPersistThroughLifetime = persistThroughLifetime;
            mAbility = ability;
        }

        [PropertyMetadata(true,
            "PersistThroughLifetime",
            "Lifetime stage",
            "If set, this ability will not be removed when the lifetime stage of the caster changes.")]
        public bool PersistThroughLifetime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mPersistThroughLifetime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mPersistThroughLifetime = value;
            }
        }

        /// <summary>
        /// Marked as required, yet the constructor and the setter accept any reference. Entries
        /// whose reference is not valid are dropped when the owning AbilityCollectionAttributes
        /// runs OnLoad.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Ability", "Ability", "Ability this entity will have")]
        public Reference<AbilityObjectBase> Ability
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAbility;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mAbility = value;
            }
        }

        private bool mPersistThroughLifetime;
        private Reference<AbilityObjectBase> mAbility;
    }

    ///<summary>Represents a collection of abilities for a specific lifetime stage.</summary>
    public sealed class AbilitiesForLifetimeStage
    {
        /// <summary>
        /// None and Shutdown are blacklisted from the values offered for this property.
        /// </summary>
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Blacklist,
            typeof(EntityLifetimeStage),
            EntityLifetimeStage.None,
            EntityLifetimeStage.Shutdown)]
        [PropertyMetadata(true, "Lifetime Stage", "Abilities", "Which lifetime stage the ability collection below will activate.")]
        public EntityLifetimeStage LifetimeStage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mLifetimeStage;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mLifetimeStage = value;
            }
        }

        [PropertyMetadata(true,
            "Abilities",
            "Abilities",
            "Which abilities this entity is going to have when it is on the specified lifetime stage.")]
        public AbilityForLifetimeStageEntry[] AbilityForLifetimeStageEntryArray
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAbilityForLifetimeStageEntryArray;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mAbilityForLifetimeStageEntryArray = value;
            }
        }

        private EntityLifetimeStage mLifetimeStage;
        private AbilityForLifetimeStageEntry[] mAbilityForLifetimeStageEntryArray;
    }
}
