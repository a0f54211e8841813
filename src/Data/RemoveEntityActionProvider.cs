using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// An action provider for the action that kills or despawns its principal.
    /// </summary>
    [AttributeType]
    public sealed class RemoveEntityActionProvider : ActionProviderBase
    {
        [PropertyMetadata(true, "Remove Method", "Action Settings", "How the entity is removed.")]
        public DespawnMethod RemoveMethod { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new RemoveEntityAction(this);
        }
    }
}
