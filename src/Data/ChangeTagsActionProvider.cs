using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// An action provider for the action that adds tag modifications to its principal and removes
    /// them on undo.
    /// </summary>
    [AttributeType]
    public class ChangeTagsActionProvider : ActionProviderBase
    {
        [PropertyMetadata(true, "Tag Modifications", "Modifications", "The modifications to apply to the tags.")]
        public TagModification[] Modifications { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new ChangeTagsAction(this);
        }
    }
}
