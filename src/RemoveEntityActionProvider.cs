using Carbon.Attributes;
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Scripted action that removes an entity using the configured method.
    /// </summary>
    [AttributeType]
    public sealed class RemoveEntityActionProvider : ActionProviderBase
    {
        [PropertyMetadata(true, "Remove Method", "Action Settings", "How the entity is removed.")]
        public DespawnMethod RemoveMethod { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RemoveEntityActionProvider() : base() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new RemoveEntityAction(CreateScope());
        }

        private sealed class RemoveEntityAction : ActionBase
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public RemoveEntityAction(ActionScope scope) : base(scope)
            {
                ActionStateContainer stateContainer = new ExecuteState();
                AddBlock(sExecuteBlockLabel, 0, stateContainer, Execute);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private ActionReturnCode Execute(ActionContext context)
            {
                Entity<Sim> entity = context.SourceEntity;
                // The first target, if there is one, replaces the source entity as the entity to
                // remove.
                if (Scope.TryGetFirstTargetEntity(context, out Target<Sim> target) == true)
                {
                    entity = target.Instance.Entity;
                }

                RemoveEntityActionProvider removeEntityActionProvider = Scope.GetOriginatingActionProvider<RemoveEntityActionProvider>();
                switch (removeEntityActionProvider.RemoveMethod)
                {
                    case DespawnMethod.TriggerDeath:
                        // The removed entity is passed as its own killer and commander, so nothing
                        // else is credited with the kill.
                        TriggerEntityKillRequestEvent triggerEntityKillRequestEvent = TriggerEntityKillRequestEvent.GetEvent(entity, entity, entity);
                        // The kill is only requested here and happens when the event is handled.
                        context.Sim.EnqueueEvent(triggerEntityKillRequestEvent);
                        break;

                    default:
                        // Any method other than TriggerDeath fails without removing anything.
                        return ActionReturnCode.Failure;
                }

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
