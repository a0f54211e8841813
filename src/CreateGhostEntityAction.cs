/*
 * Accessory action that queues construction of the provider's blueprint at the target location and
 * waits until the construction ends. The nested State matches the one in
 * ConstructGhostEntityAction: constructor, construction ID and entity process, with IsInitialized
 * true once a constructor is set. OnExecute hands off to Execute, which on the first call asks
 * ConstructionHelper to enqueue the construction and afterwards polls for completion. When the
 * action thread terminates, the construction for the state is cancelled if possible, and releasing
 * the container resets all three fields.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class CreateGhostEntityAction : AccessoryActionBase<CreateGhostEntityAction.State, CreateGhostEntityActionProvider>
    {
        public sealed class State : ActionStateContainer, IConstructionState, IAbilityOrderCompletionState
        {
            private Entity<Sim> mConstructor = Entity<Sim>.None;
            private uint mConstructionID;
            private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

            public override int GetChecksum()
            {
                // Only the constructor feeds the checksum.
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

            public void OverrideConstructionID(uint id)
            {
                mConstructionID = id;
            }

            public ActionResult IsActionComplete()
            {
                // Success means ConstructionHelper no longer treats this state as active; until
                // then the action keeps returning Executing.
                if (!ConstructionHelper.IsStateActive(this))
                    return ActionResult.Success;

                return ActionResult.Executing;
            }
        }

        protected sealed override void OnNewState(State state) {}
        protected sealed override void OnReleaseStateContainer(State state)
        {
            state.ConstructionID = 0;
            state.Constructor = Entity<Sim>.None;
            state.EntityProcess = null;
        }

        public CreateGhostEntityAction(CreateGhostEntityActionProvider actionProvider) : base(actionProvider, false) { }

        protected override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(state, principal, accessory, mActionProvider.BlueprintToConstruct, dependencies.EntityProcess);
        }

        ////////////////
        /// Methods
        ////////////////

        private static ActionResult Execute(State state, Entity<Sim> constructorEntity, Target<Sim> constructionLocation, EntityBlueprint blueprintToConstruct, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if(!state.IsInitialized)
            {
                // If enqueueing fails, the action ends at once with Failure; on success it reports
                // Executing, and later calls reach IsActionComplete only once the state counts as
                // initialized.
                if (!ConstructionHelper.TryEnqueueConstruction(state, constructorEntity, constructionLocation, blueprintToConstruct, entityProcess))
                    return ActionResult.Failure;
                else
                    return ActionResult.Executing;
            }

            return state.IsActionComplete();
        }

        protected override void OnThreadTerminated(State state)
        {
            // Tries to cancel whatever construction this state queued; a state that never enqueued
            // anything is passed here as well.
            ConstructionHelper.TryCancelConstructionForState(state);
        }
    }
}
