using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Relation lookups of this version: an entity belongs to the commander in its
    /// CommanderOwnership component, and a commander keeps the relations it has to other
    /// commanders in its CommanderRelationCollection; a missing entry is the default (neutral)
    /// relation (see CommanderRelationProcessor). CommanderRelationHelper.cs is the other
    /// version's helper and stays out of the build.
    /// </summary>
    public static class CommanderRelationHelper
    {
        /// <summary>
        /// The relation of the first entity's commander towards the second entity's commander:
        /// Self for one commander, the stored relation, else Neutral; None when either side has no
        /// commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DiplomacyState GetDiplomacyState(Entity<Sim> from, Entity<Sim> to)
        {
            Entity<Sim> fromCommander = GetCommander(from);
            Entity<Sim> toCommander = GetCommander(to);
            if (!fromCommander.IsValid || !toCommander.IsValid)
            {
                return DiplomacyState.None;
            }

            if (fromCommander == toCommander)
            {
                return DiplomacyState.Self;
            }

            return fromCommander.TryGetComponent(out CommanderRelationCollection<Sim> relations)
                && relations.TryGetValue(toCommander, out CommanderRelation<Sim> relation)
                && relation != null
                ? relation.CurrentRelation
                : DiplomacyState.Neutral;
        }

        /// <summary>
        /// Adds to the collection each other commander the commander holds a relation to whose
        /// relation overlaps the flags. The commander itself and commanders that are gone or
        /// eliminated (terminal) are not added; the collection is not cleared first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetCommandersWithDiplomacyStateForCommander(Entity<Sim> commander, Collection<Entity<Sim>> entityCollection, DiplomacyState diplomacyState)
        {
            if (!commander.IsValid || !commander.TryGetComponent(out CommanderRelationCollection<Sim> relations))
            {
                return;
            }

            foreach (var relation in relations)
            {
                if (relation == null || (relation.CurrentRelation & diplomacyState) == 0)
                {
                    continue;
                }

                Entity<Sim> relatedCommander = relation.RelatedCommander;
                if (relatedCommander == commander || !relatedCommander.IsAlive)
                {
                    continue;
                }

                if (relatedCommander.TryGetComponent(out Commander<Sim> related) && related.CurrentParticipationStatus == ParticipationStatus.Eliminated)
                {
                    continue;
                }

                entityCollection.Add(relatedCommander);
            }
        }

        /// <summary>
        /// The entity itself when it is a commander, else the commander that owns it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Entity<Sim> GetCommander(Entity<Sim> entity)
        {
            if (!entity.IsValid)
            {
                return Entity<Sim>.None;
            }

            return entity.HasComponent<Commander<Sim>>() ? entity : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
        }
    }
}
