using Carbon.Attributes;
using System.Runtime.CompilerServices;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// Scripted action that adds the Immobilized tag to the source entity.
    /// </summary>
    [AttributeType]
    public class ImmobilizeEntityActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new ImmobilizeAction(CreateScope());
        }

        private sealed class ImmobilizeAction : ActionBase
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ImmobilizeAction(ActionScope scope) : base(scope)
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

                // The tag is only added here, and this action never clears it.
                tagComponent.Tags |= InbuiltTag.Immobilized.Tag;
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
