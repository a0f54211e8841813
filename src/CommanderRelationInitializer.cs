/*
 * Seeds an entity's commander relations from its blueprint's team attributes. Each commander named
 * by an allied team is stored as Friendly, and each named by an enemy team as Hostile. The entries
 * go into the entity's CommanderRelationCollection through UpdateOrCreateRelation.
 */
using Carbon.Core.Entities;
using Carbon.Core.Blueprints;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class CommanderRelationInitializer<TEntity> where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<TEntity> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            // An entity whose blueprint element carries no TeamAttributes gets no relations.
            if (attributes.GetAttributes<TeamAttributes>() is not TeamAttributes teamAttributes)
            {
                return;
            }

            var commanderRelationCollection = entity.GetComponent<CommanderRelationCollection<TEntity>>();

            foreach (var alliedTeam in teamAttributes.AlliedTeams)
            {
                // The entity's own team is skipped even when it is listed among its allies, so no
                // relation to it is stored.
                if (alliedTeam == teamAttributes)
                {
                    continue;
                }

                foreach (var simBlueprintName in alliedTeam.SimBlueprintNames)
                {
                    // Each blueprint name resolves to that name's default commander in the
                    // commander collection.
                    var relatedCommander = entity.DB.Resolve(CommanderCollection<TEntity, SimpleCommander<TEntity>>.GetComponentID<TEntity>()).GetDefault(simBlueprintName);
                    CommanderRelationHelper.UpdateOrCreateRelation(commanderRelationCollection, relatedCommander, DiplomacyState.Friendly);
                }
            }

            // Enemies are written after allies, and UpdateOrCreateRelation overwrites an existing
            // entry. So a commander named by both an allied team and an enemy team ends up
            // Hostile.
            foreach (var enemyTeam in teamAttributes.EnemyTeams)
            {
                if (enemyTeam == teamAttributes)
                {
                    continue;
                }

                foreach (var simBlueprintName in enemyTeam.SimBlueprintNames)
                {
                    var relatedCommander = entity.DB.Resolve(CommanderCollection<TEntity, SimpleCommander<TEntity>>.GetComponentID<TEntity>()).GetDefault(simBlueprintName);
                    CommanderRelationHelper.UpdateOrCreateRelation(commanderRelationCollection, relatedCommander, DiplomacyState.Hostile);
                }
            }
        }
    }
}
