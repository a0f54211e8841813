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
            return new ModifyEntityMode(CreateScope());
        }
        private sealed class ModifyEntityMode : ActionBase
        {
            private readonly EntityMode mModeToEnter;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ModifyEntityMode(ActionScope scope) : base(scope)
            {
                ActionStateContainer stateContainer = new ExecuteState();
                AddBlock(sExecuteBlockLabel, 0, stateContainer, Execute);
                ModifyEntityModeActionProvider spawnEntityActionProvider = Scope.GetOriginatingActionProvider<ModifyEntityModeActionProvider>();
                // The mode is read once, at construction. Later edits to the provider do not reach
                // an action that already exists.
                mModeToEnter = spawnEntityActionProvider.ModeToEnter;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private ActionReturnCode Execute(ActionContext context)
            {
                // The request is only enqueued, so Success means "queued". The mode actually
                // changes when EntityModeProcessor handles the event.
                ModifyEntityModeRequestEvent triggerEntityKillRequest = ModifyEntityModeRequestEvent.GetEvent(context.SourceEntity, mModeToEnter);
                context.Sim.EnqueueEvent(triggerEntityKillRequest);
                return ActionReturnCode.Success;
            }

            private sealed class ExecuteState : ActionStateContainer
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                public override int GetChecksum()
                {
                    // This action keeps no per-run state, so its checksum is constant.
                    return 0;
                }
            }
        }
    }
}
