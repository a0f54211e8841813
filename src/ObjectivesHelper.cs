/*
 * Static helpers over an entity's ObjectivesComponent and its string-keyed Objectives dictionary.
 * Both component getters require a live entity and fail the Precondition otherwise.
 * GetOrAddObjectiveComponent attaches an instantiated pooled component on first use, while
 * TryGetObjectiveComponent leaves the entity unchanged. The per-key helpers read, add, test or
 * remove dictionary entries directly.
 */
using Carbon.Core.Entities;
using Carbon.Core.Utility;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class ObjectivesHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ObjectivesComponent<TEntity> GetOrAddObjectiveComponent<TEntity>(Entity<TEntity> objectivesOwner) where TEntity : EntityType
        {
            Precondition.CheckWithArg(objectivesOwner.IsAlive, "Trying to get the objective component of {0}, but the entity is not alive.", objectivesOwner.EntityId);
            if (!objectivesOwner.HasObjectives())
            {
                // A component is attached only when the entity has none, so repeated calls return
                // the same component.
                objectivesOwner.AttachObjectives(ObjectivesComponent<TEntity>.Reserve().Instantiate<ObjectivesComponent<TEntity>>());
            }
            return objectivesOwner.GetObjectives();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Objective GetOrAddObjective<TEntity>(ObjectivesComponent<TEntity> component, string key) where TEntity : EntityType
        {
            if (!component.Objectives.TryGetValue(key, out Objective value))
            {
                value = Objective.None;
                // A missing key is stored as Objective.None before it is returned, so the key
                // exists afterwards; the caller gets a copy of the struct.
                component.Objectives[key] = value;
            }
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetObjectiveComponent<TEntity>(Entity<TEntity> objectivesOwner, out ObjectivesComponent<TEntity> objectives) where TEntity : EntityType
        {
            Precondition.CheckWithArg(objectivesOwner.IsAlive, "Trying to get the objective component of {0}, but the entity is not alive.", objectivesOwner.EntityId);
            if (objectivesOwner.HasObjectives())
            {
                objectives = objectivesOwner.GetObjectives();
                return true;
            }
            // On false the out value is null, since the component type is a class.
            objectives = default(ObjectivesComponent<TEntity>);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasObjective<TEntity>(ObjectivesComponent<TEntity> component, string key) where TEntity : EntityType
        {
            return component.Objectives.ContainsKey(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RemoveObjective<TEntity>(ObjectivesComponent<TEntity> component, string key) where TEntity : EntityType
        {
            // True only if the key was present and removed.
            return component.Objectives.Remove(key);
        }
    }
}
