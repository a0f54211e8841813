/*
 * Sets up an entity's mode component from its blueprint. It reserves a component with the mode
 * attributes, adds it to the entity, and stores each mode's on-enter action in the component's
 * dictionary, keyed by mode ID.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class EntityModeInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            // The explicit cast throws if the blueprint element is of any other type.
            EntityModeAttributes entityModeAttributes = (EntityModeAttributes)attributes;
            EntityModeComponent component = entity.AddComponent(EntityModeComponent.Reserve(entityModeAttributes));

            // Each mode's "Action on Mode Enter" is kept on the component, where EntityModeProcessor
            // looks it up when the entity enters that mode.
            if (entityModeAttributes.EntityModeCollection == null)
                return;
            foreach (ModeAttributes mode in entityModeAttributes.EntityModeCollection)
            {
                ActionProviderBase onEnter = mode.ActionOnEnter?.Resolved;
                // Modes without a resolved provider or without an action are skipped, and a
                // repeated mode ID keeps the last one written.
                if (onEnter != null && onEnter.Action != null)
                    component.OnEnterActionRecordCollection[mode.ModeID] = new StatelessEventTriggerActionRecord(onEnter.Action, null);
            }
        }
    }
}
