using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Scripted action that knocks the source entity down.
    /// </summary>
    [AttributeType]
    public class KnockdownActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new KnockdownAction(CreateScope());
        }

        private sealed class KnockdownAction : ActionBase
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public KnockdownAction(ActionScope scope) : base(scope)
            {
                ActionStateContainer stateContainer = new ExecuteState();
                AddBlock(sExecuteBlockLabel, 0, stateContainer, Execute);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private ActionReturnCode Execute(ActionContext context)
            {
                // A missing tags component logs an error and fails without changing anything.
                if (context.SourceEntity.HasComponent(InbuiltComponents.TagsLabel, out TagsComponent tagComponent) == false)
                {
                    CarbonLog.LogError($"The source entity does not have a {nameof(TagsComponent)}.", CarbonLogChannels.Sim);
                    return ActionReturnCode.Failure;
                }

                // Idling is removed before KnockedDown is set, so a knocked-down entity never
                // still reports itself as idle.
                tagComponent.RemoveTags(Tag.Idling);
                tagComponent.Tags |= InbuiltTag.KnockedDown.Tag;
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
}
