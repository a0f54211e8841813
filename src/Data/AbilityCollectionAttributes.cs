/*
 * Holds an entity blueprint's ability setup: ability packages, per-stage ability groups and a
 * context ability collection. OnLoad rewrites each stage group's entry array so that it keeps only
 * entries whose ability reference is valid. TryGetAbilityForLifetimeStageEntryArray applies the
 * same filter to one stage's group and returns the result without changing the group. Both methods
 * fill and drain one static scratch list.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class AbilityCollectionAttributes : EntityBlueprintElement, IPostProcessed
    {
        [PropertyMetadata(true, "Ability Packages", "Abilities", "Package of abilities this entity will be able to use.")]
        public Reference<AbilityPackageAttributes>[] AbilityPackages
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAbilityPackages;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mAbilityPackages = value;
            }
        }

        [PropertyMetadata(true, "Abilities Collection", "Abilities", "Which abilities this entity is going to have per lifetime stage.")]
        public AbilitiesKeyedCollection AbilitiesCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAbilitiesCollection;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mAbilitiesCollection = value;
            }
        }

        [PropertyMetadata(true, "Context ability collection", "Context Abilities", "Abilities to automatically cast when right clicking based on context")]
        public Reference<ContextAbilityCollectionAttributes> ContextAbilityCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mContextAbilityCollection;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mContextAbilityCollection = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AbilityCollectionAttributes()
        {

        }

        /// <summary>
        /// Returns false with a null array when there is no collection or no group for the stage.
        /// Otherwise it returns true with the group's entries minus those whose ability reference
        /// is not valid, even if no entry remains. For example, entries A (valid), B (invalid) and
        /// C (valid) give [A, C].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetAbilityForLifetimeStageEntryArray(EntityLifetimeStage entityLifetimeStage, out AbilityForLifetimeStageEntry[] abilityForLifetimeStageEntryArray)
        {
            if (mAbilitiesCollection == null)
            {
                abilityForLifetimeStageEntryArray = null;
                return false;
            }

            AbilitiesForLifetimeStage abilitiesForLifetimeStage;
            // Looks up by the stage's hash code, the same key that GetKeyForItem computes for each
            // group.
            if (!mAbilitiesCollection.TryGetValue(entityLifetimeStage.GetHashCode(), out abilitiesForLifetimeStage))
            {
                abilityForLifetimeStageEntryArray = null;
                return false;
            }

            // Clearing first drops whatever the previous call or OnLoad left in the shared list.
            sAbilityEntryScratchpad.Clear();

            var allAbilityForLifetimeStageEntryArray = abilitiesForLifetimeStage.AbilityForLifetimeStageEntryArray;
            var abilityForLifetimeStageEntryArrayLength = allAbilityForLifetimeStageEntryArray.Length;
            for (int i = 0; i < abilityForLifetimeStageEntryArrayLength; i++)
            {
                var abilityForLifetimeStageEntry = allAbilityForLifetimeStageEntryArray[i];
                if (abilityForLifetimeStageEntry.Ability.IsValid == false)
                {
                    continue;
                }
                sAbilityEntryScratchpad.Add(abilityForLifetimeStageEntry);
            }

            // The group's own array is left as it was; only the returned array is filtered.
            abilityForLifetimeStageEntryArray = sAbilityEntryScratchpad.ToArray();
            
            return true;
        }

        /// <summary>
        /// A null collection and a count of zero both count as empty. A collection whose groups
        /// hold only empty arrays still returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAbilitiesDictionaryNullOrEmpty()
        {
            if (mAbilitiesCollection == null)
                return true;

            return mAbilitiesCollection.Count <= 0;
        }

        /// <summary>
        /// Explicit interface implementation, so it runs only when called through IPostProcessed.
        /// It filters every group in place, so afterwards TryGetAbilityForLifetimeStageEntryArray
        /// finds nothing more to drop unless an array is replaced later.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            if (mAbilitiesCollection != null)
            {
                for (int i = 0; i < mAbilitiesCollection.Count; i++)
                {
                    // By position: the collection's own indexer takes a stage's key, an int too.
                    var abilitiesForLifetimeStage = ((Collection<AbilitiesForLifetimeStage>)mAbilitiesCollection)[i];

                    sAbilityEntryScratchpad.Clear();

                    var allAbilityForLifetimeStageEntryArray = abilitiesForLifetimeStage.AbilityForLifetimeStageEntryArray;
                    var abilityForLifetimeStageEntryArrayLength = allAbilityForLifetimeStageEntryArray.Length;
                    for (int j = 0; j < abilityForLifetimeStageEntryArrayLength; j++)
                    {
                        var abilityForLifetimeStageEntry = allAbilityForLifetimeStageEntryArray[j];
                        if (abilityForLifetimeStageEntry.Ability.IsValid == false)
                        {
                            continue;
                        }

                        sAbilityEntryScratchpad.Add(abilityForLifetimeStageEntry);
                    }

                    // Groups are class instances, so assigning the filtered array here changes the
                    // group that the collection holds.
                    abilitiesForLifetimeStage.AbilityForLifetimeStageEntryArray = sAbilityEntryScratchpad.ToArray();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static AbilityCollectionAttributes()
        {
            // Runs once for the type, so every instance and both filtering methods share this one
            // list.
            sAbilityEntryScratchpad = new Collection<AbilityForLifetimeStageEntry>(kExpectedSize);
        }

        private Reference<AbilityPackageAttributes>[] mAbilityPackages;
        private AbilitiesKeyedCollection mAbilitiesCollection;
        private Reference<ContextAbilityCollectionAttributes> mContextAbilityCollection;

        private const int kExpectedSize = 50;
        /// <summary>
        /// Holds entries only between a Clear and the following ToArray. Callers must not run the
        /// two filtering methods at the same time, since each clears and refills this same list.
        /// </summary>
        private static Collection<AbilityForLifetimeStageEntry> sAbilityEntryScratchpad; 
    }
}
