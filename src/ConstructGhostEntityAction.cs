/*
 * Principal action that starts the constructor's next queued construction and then waits until it
 * finishes. The nested State remembers the constructor, the construction ID and the entity
 * process. The first OnExecute fills the state, clears the constructor component's current target,
 * and posts a request event carrying a callback that writes the construction ID back into the
 * state. Every later call asks ConstructionHelper whether the state is still active and reports
 * Success once it is not. OnReleaseStateContainer empties the state so a reused container counts
 * as uninitialized.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ConstructGhostEntityAction : PrincipalActionBase<ConstructGhostEntityAction.State, ConstructGhostEntityActionProvider>
    {
        public class State : ActionStateContainer, IConstructionState, IAbilityOrderCompletionState
        {
            private Entity<Sim> mConstructor = Entity<Sim>.None;
            private uint mConstructionID;
            private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

            public override int GetChecksum()
            {
                // Only the constructor feeds the checksum; the construction ID and the entity
                // process do not.
                return mConstructor.GetHashCode();
            }

            public uint ConstructionID
            {
                get { return mConstructionID; }
                set { mConstructionID = value; }
            }

            public Entity<Sim> Constructor
            {
                get { return mConstructor; }
                set { mConstructor = value; }
            }

            public EntityProcess<Sim, SimCreationPayload> EntityProcess
            {
                get { return mEntityProcess; }
                set { mEntityProcess = value; }
            }

            /// <summary>
            /// False until it's been given a constructor and construction data.
            /// </summary>
            public bool IsInitialized { get { return mConstructor != Entity<Sim>.None; } }

            /// <summary>
            /// Passed as a callback in the request event, so whoever handles that event can store
            /// the assigned ID in this state.
            /// </summary>
            public void OverrideConstructionID(uint id)
            {
                mConstructionID = id;
            }

            public ActionResult IsActionComplete()
            {
                if (!ConstructionHelper.IsStateActive(this))
                    return ActionResult.Success;

                return ActionResult.Executing;
            }
        }

        protected sealed override void OnNewState(State state) { }
        protected sealed override void OnReleaseStateContainer(State state)
        {
            state.ConstructionID = 0;
            state.Constructor = Entity<Sim>.None;
            state.EntityProcess = null;
        }
        
        public ConstructGhostEntityAction(ConstructGhostEntityActionProvider actionProvider) : base(actionProvider) { }

        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The first call sees Constructor still set to None, and setting it to the principal
            // sends every later call straight to the completion check; for example, call 1 posts
            // the request and returns Executing, and from call 2 on the action polls
            // IsActionComplete.
            if (!state.IsInitialized)
            {
                state.Constructor = principal;
                state.ConstructionID = 0;
                state.EntityProcess = dependencies.EntityProcess;

                var constructor = principal.GetComponent<Sim, ConstructorComponent>(ConstructorComponent.ComponentID);

                constructor.CurrentEntityToConstruct = Entity<Sim>.None;
                
                dependencies.EntityProcess.Post(StartNextQueuedConstructionRequestEvent.GetEvent(principal, state.OverrideConstructionID));

                return ActionResult.Executing;
            }

            return state.IsActionComplete();
        }
    }
}
