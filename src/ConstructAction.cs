/*
 * Drives one construction request per action state. The first execute asks ConstructionHelper to
 * enqueue the provider's blueprint at the target location and, on success, posts an event for the
 * constructor to start its next queued request. Later executes return success once the helper
 * reports the state inactive. IsInitialized is derived from Constructor, so
 * OnReleaseStateContainer resets it to None to let a reused state start over. If the thread
 * terminates, the helper is asked to cancel construction for this state.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// This action creates a construction site at the given construction position.
    /// It then starts a job to build the deployable and completes once construction is finished
    /// </summary>
    public sealed class ConstructAction : AccessoryActionBase<ConstructAction.State, ConstructActionProvider>
    {
        public sealed class State : ActionStateContainer, IConstructionState
        {
            private Entity<Sim> mConstructor = Entity<Sim>.None;
            private UInt32 mConstructionID;
            private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

            public override Int32 GetChecksum()
            {
                // Only the constructor feeds the checksum; the construction ID and entity process
                // do not.
                return mConstructor.GetHashCode();
            }

            public UInt32 ConstructionID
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

            public Boolean IsInitialized
            {
                // True once a constructor entity has been stored; Execute itself never sets it.
                get { return mConstructor != Entity<Sim>.None; }
            }

            /// <summary>
            /// Passed as a method group in the posted start event, which gives the event's receiver
            /// a way to write an ID back into this state.
            /// </summary>
            public void OverrideConstructionID(UInt32 id)
            {
                mConstructionID = id;
            }
        }

        protected sealed override void OnNewState( State state )
        {
            // No extra initialization required as of now.
        }

        protected sealed override void OnReleaseStateContainer(State state)
        {
            state.ConstructionID = 0;
            state.Constructor = Entity<Sim>.None;
            state.EntityProcess = null;
        }

        public ConstructAction(ConstructActionProvider actionProvider) :
            base(actionProvider, false) { }

        protected override ActionResult OnExecute(State state,
                                                  Entity<Sim> principal,
                                                  Target<Sim> accessory,
                                                  ref ActionContext context,
                                                  ActionDependencies dependencies,
                                                  ActionThread thread)
        {
            // The provider's blueprint is cast to EntityBlueprint, and the dependencies supply the
            // entity process used for both enqueueing and posting.
            return Execute(state, principal, accessory, (EntityBlueprint)mActionProvider.BlueprintToConstruct, dependencies.EntityProcess);
        }

        private static ActionResult Execute(State state,
                                            Entity<Sim> constructorEntity,
                                            Target<Sim> constructionLocation,
                                            EntityBlueprint blueprintToConstruct,
                                            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Initialization (immediate)
            if (!state.IsInitialized)
            {
                if(ConstructionHelper.TryEnqueueConstruction(
                    state, constructorEntity, constructionLocation, blueprintToConstruct, entityProcess))
                {
                    // The start request is posted only after enqueueing succeeds, so a failed
                    // enqueue posts nothing.
                    entityProcess.Post(StartNextQueuedConstructionRequestEvent.GetEvent(constructorEntity, state.OverrideConstructionID));
                    return ActionResult.Executing;
                }
                else
                {
                    // A refused enqueue fails the action at once, and the state stays
                    // uninitialized.
                    return ActionResult.Failure;
                }
            }
            
            // Completion (next tick or later)
            if (!ConstructionHelper.IsStateActive(state))
            {
                // Returns success when construction has completed or if it has been cancelled.
                return ActionResult.Success;
            }
            
            // Still active, so the action keeps running until the helper reports the state
            // inactive.
            return ActionResult.Executing;
        }

        protected override void OnThreadTerminated(State state)
        {
            // Runs whenever the thread ends, finished or not; the helper decides whether there is
            // anything left to cancel.
            ConstructionHelper.TryCancelConstructionForState(state);
        }
    }
}
