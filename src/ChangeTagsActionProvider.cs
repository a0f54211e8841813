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
            return new ChangeTagsAction(CreateScope());
        }

        /// <summary>
        /// Applies the provider's list of tag enables and disables to the source entity.
        /// </summary>
        private class ChangeTagsAction : ActionBase
        {
            public ChangeTagsAction(ActionScope scope) : base(scope)
            {
                ActionStateContainer stateContainer = new ExecuteState();
                AddBlock(sExecuteBlockLabel, 0, stateContainer, Execute);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private ActionReturnCode Execute(ActionContext context)
            {
                // The provider's list is read on every run, so edits to it apply to later runs.
                ChangeTagsActionProvider changeTagsActionProvider = Scope.GetOriginatingActionProvider<ChangeTagsActionProvider>();
                TagModification[] modifications = changeTagsActionProvider.Modifications;

                Tag addTags = Tag.None;
                Tag removeTags = Tag.None;
                // All changes are merged into two masks first, so the tags component is written
                // only once.
                foreach (TagModification modification in modifications)
                {
                    // Modification types other than Enable and Disable are ignored.
                    switch (modification.ModificationType)
                    {
                        case TagModificationType.Enable:
                            addTags |= modification.Tag.Instance.Tag;
                            break;
                        case TagModificationType.Disable:
                            removeTags |= modification.Tag.Instance.Tag;
                            break;
                    }
                }

                // A missing tags component logs an error and fails without changing anything.
                if (context.SourceEntity.HasComponent(InbuiltComponents.TagsLabel, out TagsComponent tagComponent) == false)
                {
                    CarbonLog.LogError($"The source entity does not have a {nameof(TagsComponent)}.", CarbonLogChannels.Sim);
                    return ActionReturnCode.Failure;
                }

                tagComponent.Tags |= addTags;
                // Removal is applied after addition, so a tag that is both enabled and disabled
                // ends up cleared. For example, enabling A and B and disabling B leaves only A
                // set.
                tagComponent.Tags &= ~removeTags;

                return ActionReturnCode.Success;
            }

            private sealed class ExecuteState : ActionStateContainer
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                public override int GetChecksum()
                {
                    return 0;
                }
            }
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
