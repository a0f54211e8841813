using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Identity;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation
{
    /// <summary>
    /// Applies suspension requests by adding or removing SuspendedFlag.
    /// </summary>
    public class SuspendedProcessor : SimProcessorBase
    {
        #region private members
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        #endregion
        #region private static members
        private static readonly Name sNoOpName = "NoOpName".ToName();
        #endregion
        #region protected override methods
        /// <summary>
        /// Empty because all work is done in the event handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;

            entityProcess.Broadcaster.Listen<ModifyEntitySuspensionStateEvent>(OnModifyEntitySuspensionStateEvent);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.Broadcaster.Ignore<ModifyEntitySuspensionStateEvent>(OnModifyEntitySuspensionStateEvent);
        }
        #endregion
        #region private methods
        /// <summary>
        /// Requests for dead or deleted entities are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnModifyEntitySuspensionStateEvent(ModifyEntitySuspensionStateEvent ev)
        {
            var entity = ev.SuspensionEntity;

            if (!entity.IsAlive)
            {
                return;
            }

            if (entity.Has<IsDeletedFlag>())
            {
                return;
            }

            // An entity with a CommanderComponent is changed only when the request has
            // CommanderSuspended set.
            if (entity.Has<CommanderComponent>() && !ev.NewSuspensionState.CommanderSuspended)
            {
                return;
            }

            switch (ev.NewSuspensionState.NewState)
            {
                // Broadcasts only when the flag really changes, so repeated requests produce no
                // events. Other states leave the entity untouched.
                case SuspensionState.NotSuspended:
                    if (entity.Has<SuspendedFlag>())
                    {
                        entity.Remove<SuspendedFlag>();
                        mEntityProcess.Broadcaster.Broadcast(EntitySuspensionStateChangedEvent<Sim>.GetEvent(entity, ev.NewSuspensionState));
                    }
                    break;
                case SuspensionState.CommanderSuspended:
                    if (!entity.Has<SuspendedFlag>())
                    {
                        entity.Add<SuspendedFlag>();
                        mEntityProcess.Broadcaster.Broadcast(EntitySuspensionStateChangedEvent<Sim>.GetEvent(entity, ev.NewSuspensionState));
                    }
                    break;
            }
        }
        #endregion
    } // End of SuspendedProcessor class
}
