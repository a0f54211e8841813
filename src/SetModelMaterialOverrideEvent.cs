/*
 * Builds an event naming a sim entity and a streamable asset descriptor for its material. GetEvent
 * gets an instance through Reserve and overwrites both properties, so the returned event reflects
 * only the given arguments.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Pipeline;
using Carbon.Core.Events;
using Carbon.Attributes;
using Carbon.Actions;

namespace Carbon.Simulation
{
    public sealed class SetModelMaterialOverrideEvent : ExternalEvent<SetModelMaterialOverrideEvent>
    {
        public Entity<Sim> TargetEntity { get; private set; }
        /// <summary>
        /// The public setter, unlike TargetEntity's, lets the descriptor be swapped after the event
        /// is built.
        /// </summary>
        public StreamableAssetDescriptor MaterialOverride { get; set; }

        /// <summary>
        /// A pooled event for the target entity and the material it should render with.
        /// </summary>
        public static SetModelMaterialOverrideEvent GetEvent(Entity<Sim> targetEntity, StreamableAssetDescriptor materialOverride)
        {
            SetModelMaterialOverrideEvent ev = Reserve();
            ev.TargetEntity = targetEntity;
            ev.MaterialOverride = materialOverride;
            return ev;
        }
    }
}
