/*
 * Defines the editable data for an action that turns tags on or off. The provider carries an array
 * of tag modifications, each pairing a required tag reference with whether to enable or disable
 * that tag, and builds a ChangeTagsAction from itself.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [AttributeType]
    public class ChangeTagsActionProvider : ActionProviderBase
    {
        [PropertyMetadata(true, "Tag Modifications", "Modifications", "The modifications to apply to the tags.")]
        public TagModification[] Modifications { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The new action receives this provider, which holds the Modifications list.
            return new ChangeTagsAction(this);
        }
    }

    public class TagModification
    {
        [RequiredReference]
        [PropertyMetadata(true, "Tag", "Modification", "The tag that will be changed.")]
        public Reference<Data.Tag> Tag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Modification Type", "Modification", "Whether the tag should be enabled or disabled.")]
        public TagModificationType ModificationType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
