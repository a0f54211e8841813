using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// An action provider for the action that requests its principal to enter a mode.
    /// </summary>
    [AttributeType]
    public sealed class ModifyEntityModeActionProvider : ActionProviderBase
    {
        [RequiredReference]
        [PropertyMetadata(true, "Mode to Enter", "Settings", "The mode to transition the entity to")]
        public EntityMode ModeToEnter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new ModifyEntityModeAction(this);
        }
    }
}
