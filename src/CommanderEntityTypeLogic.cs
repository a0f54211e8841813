using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// What a commander entity answers about the target entity collections it can search: its
    /// own and those of the commanders it holds a relation to, each chosen by the relation.
    /// </summary>
    public static class CommanderEntityTypeLogic
    {
        /// <summary>
        /// Given for a collection that the relation leaves out: it holds nothing.
        /// </summary>
        private static readonly TargetEntityCollection sNoTargets = new TargetEntityCollection
        {
            TargetPartitions = new Collection<PrioritizedTargetPartition>(),
        };

        /// <summary>
        /// Fills the owners of the collections the commander can search, and beside each the
        /// entity that asks for it (the commander itself); false when the entity is no commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CopyTargetEntityCollectionsNonAlloc2(Entity<Sim> commander,
                                                                Collection<Entity<Sim>> targetEntityCollectionOwners,
                                                                Collection<Entity<Sim>> targetableEntities)
        {
            targetEntityCollectionOwners.Clear();
            targetableEntities.Clear();

            if (!commander.IsValid || !commander.HasComponent<Commander<Sim>>())
            {
                return false;
            }

            AddOwner(commander, commander, targetEntityCollectionOwners, targetableEntities);

            CommanderRelationCollection<Sim> relations = commander.GetComponent<CommanderRelationCollection<Sim>>();
            for (int i = 0, iMax = relations != null ? relations.Count : 0; i < iMax; i++)
            {
                AddOwner(commander, relations[i].RelatedCommander, targetEntityCollectionOwners, targetableEntities);
            }

            return true;
        }

        /// <summary>
        /// The owner's collection when the asking entity's relation to it shares a flag with the
        /// diplomacy state, else an empty one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetEntityCollection GetTargetEntityCollectionNonAlloc(Entity<Sim> entity, Entity<Sim> owner, DiplomacyState diplomacyState)
        {
            if ((CommanderRelationHelper.GetDiplomacyState(entity, owner) & diplomacyState) == 0)
            {
                return sNoTargets;
            }

            return owner.GetComponent<TargetEntityCollection>() ?? sNoTargets;
        }

        /// <summary>
        /// The owner's collection when the predicate's alliance flags take in the relation (every
        /// relation when it does not check alliances).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetEntityCollection GetTargetEntityCollectionNonAlloc<TTargetFilterPredicate>(Entity<Sim> entity, Entity<Sim> owner, TTargetFilterPredicate targetPredicate)
            where TTargetFilterPredicate : ITargetFilterPredicate<Sim>
        {
            DiplomacyState diplomacyState = (targetPredicate.TargetRequirements & TargetRequirements.Alliance) != 0 && targetPredicate.FilterAttributes != null
                ? targetPredicate.FilterAttributes.AllianceTargetingFlags
                : DiplomacyState.All;

            return GetTargetEntityCollectionNonAlloc(entity, owner, diplomacyState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddOwner(Entity<Sim> commander, Entity<Sim> owner,
                                     Collection<Entity<Sim>> targetEntityCollectionOwners,
                                     Collection<Entity<Sim>> targetableEntities)
        {
            if (!owner.IsValid || !owner.HasComponent<TargetEntityCollection>() || targetEntityCollectionOwners.Contains(owner))
            {
                return;
            }

            targetEntityCollectionOwners.Add(owner);
            targetableEntities.Add(commander);
        }
    }
}
