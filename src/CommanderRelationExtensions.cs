using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Relation lookups of this version: an entity belongs to the commander in its
    /// CommanderOwnership component, and a commander keeps its relations to other commanders in
    /// its CommanderRelationCollection (see EntityLifetimeProcessor.IsHostile).
    /// </summary>
    public static class CommanderRelationExtensions
    {
        /// <summary>
        /// True when the entity is the commander or belongs to it, or to a commander whose stored relation
        /// from this one is friendly. An entity no commander owns, or a commander with no stored
        /// relation, is not friendly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFriendlyOrSelf(this Entity<Sim> commander, Entity<Sim> entity)
        {
            if (!commander.IsValid || !entity.IsValid)
            {
                return false;
            }

            // A commander is its own self.
            if (entity == commander)
            {
                return true;
            }

            Entity<Sim> entityCommander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
            if (!entityCommander.IsValid)
            {
                return false;
            }

            if (entityCommander == commander)
            {
                return true;
            }

            return commander.TryGetComponent(out CommanderRelationCollection<Sim> relations)
                && relations.TryGetValue(entityCommander, out CommanderRelation<Sim> relation)
                && relation != null
                && (relation.CurrentRelation & (DiplomacyState.Friendly | DiplomacyState.Self)) != 0;
        }
    }
}
