/*
 * Applies suspension requests to entities by adding or removing SuspendedFlag, and posts
 * EntitySuspensionStateChangedEvent whenever the flag actually changes. All the work happens in
 * the handler for ModifyEntitySuspensionStateEvent, which SuspensionHelper broadcasts; the
 * per-tick DoProcess does nothing.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Identity;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation
{
    public class SuspendedProcessor : SimProcessorBase
    {
        #region private members
        /// <summary>
        /// Set in OnInitialize. The handler posts change events through it, so requests must not
        /// arrive before initialization.
        /// </summary>
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        #endregion
        #region private static members
        private static readonly Name sNoOpName = new Name("NoOpName");
        #endregion
        #region protected override methods
        /// <summary>
        /// Nothing runs per tick; suspension changes happen only as requests arrive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Stored before the handler is added, so the handler never sees it unset.
            mEntityProcess = entityProcess;

            entityProcess.AddHandler<ModifyEntitySuspensionStateEvent>(OnModifyEntitySuspensionStateEvent);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<ModifyEntitySuspensionStateEvent>(OnModifyEntitySuspensionStateEvent);
        }
        #endregion
        #region private methods
        /// <summary>
        /// Requests for dead entities are ignored (a despawned entity is no longer alive).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnModifyEntitySuspensionStateEvent(ModifyEntitySuspensionStateEvent ev)
        {
            var entity = ev.SuspensionEntity;

            if (!entity.IsAlive)
            {
                return;
            }

            // An entity with a Commander component is left unchanged: a request cannot mark a
            // commander suspension.
            if (entity.Has<Commander<Sim>>())
            {
                return;
            }

            // Any value other than Unsuspend or Suspend falls through with no change and no event.
            switch (ev.NewSuspensionState)
            {
                // Broadcasts only when the flag really changes, so repeated requests produce no
                // events.
                case SuspensionStateChange.Unsuspend:
                    if (entity.Has<SuspendedFlag>())
                    {
                        entity.Remove<SuspendedFlag>();
                        // The posted event carries the requested change value rather than a fresh
                        // reading of the flag.
                        mEntityProcess.Post(EntitySuspensionStateChangedEvent<Sim>.GetEvent(entity, ev.NewSuspensionState));
                    }
                    break;
                case SuspensionStateChange.Suspend:
                    if (!entity.Has<SuspendedFlag>())
                    {
                        entity.Add<SuspendedFlag>();
                        mEntityProcess.Post(EntitySuspensionStateChangedEvent<Sim>.GetEvent(entity, ev.NewSuspensionState));
                    }
                    break;
            }
        }
        #endregion
    } // End of SuspendedProcessor class
}
