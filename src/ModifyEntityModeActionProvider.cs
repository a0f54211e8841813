/*
 * Editor-facing provider for an action that moves an entity into a chosen mode; it stores the
 * target mode and builds a ModifyEntityModeAction from itself.
 */
using Carbon.Attributes;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class ModifyEntityModeActionProvider : ActionProviderBase
    {
        [RequiredReference]
        [PropertyMetadata(true, "Mode to Enter", "Settings", "The mode to transition the entity to")]
        public EntityMode ModeToEnter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModifyEntityModeActionProvider() : base() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The action receives this provider, which holds ModeToEnter.
            return new ModifyEntityModeAction(this);
        }
    }
}
