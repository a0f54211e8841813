using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using System.Diagnostics;

namespace Carbon.Simulation
{
    /// <summary>
    ///     An action that creates and fires a weapon.
    /// </summary>
    public sealed class FireWeaponAction : AccessoryActionBase<FireWeaponAction.State, FireWeaponActionProvider>
    {
        /// <inheritdoc />
        protected sealed override void OnNewState(State state)
        {
            state.WeaponCyclesComplete = false;
            state.CasterEntity = Entity<Sim>.None;
            state.WeaponEntity = Entity<Sim>.None;
            state.WeaponTarget = Target<Sim>.None;
            state.WeaponInitialized = false;
        }

        /// <inheritdoc />
        protected sealed override void OnReleaseStateContainer(State state)
        {
            state.EventSystem = null;
        }

        /// <summary>
        ///     Creates a new <see cref="FireWeaponAction" /> with the provided Action definition.
        /// </summary>
        /// <param name="actionProvider"></param>
        public FireWeaponAction(FireWeaponActionProvider actionProvider) : base(actionProvider, false)
        {
        }

        private static void ReleaseActionControl(State state)
        {
            IEventSystem eventSystem = state.EventSystem;
            if (eventSystem != null)
            {
                bool weaponValid = state.WeaponEntity.IsValid;

                if (state.WeaponInitialized)
                {
                    if (weaponValid)
                    {
                        eventSystem.Post(TargetingStateMachineRemovalRequestEvent.GetEvent(state.WeaponEntity));
                    }

                    eventSystem.RemoveHandler(state.OnWeaponCyclesCompletedEvent);

                    TogglePermanentWeapons(state.CasterEntity, eventSystem, true);
                }

                // The weapon must be destroyed after the targeting state machine must is removed.
                if (weaponValid)
                {
                    WeaponHelper.UnequipWeapon(state.WeaponEntity, eventSystem, true);
                    eventSystem.Post(TriggerEntityDespawnEvent.GetEvent(state.WeaponEntity));
                }
                
                state.EventSystem = null;
            }
        }

        /// <inheritdoc />
        protected sealed override void OnThreadTerminated(State state)
        {
            ReleaseActionControl(state);
        }

        /// <inheritdoc />
        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(principal, accessory, mActionProvider.WeaponBlueprint, mActionProvider.WeaponTargetingAttributes, mActionProvider.CycleCount, state, dependencies.EntityProcess, thread, dependencies.Profiler);
        }

        /// <summary>
        /// The actual implementation
        /// </summary>
        public static ActionResult Execute(Entity<Sim> casterEntity, Target<Sim> inputTarget, EntityBlueprint weaponBlueprint, TargetingAttributes weaponTargetingAttributes,
                                            int cycleCount, State actionState, EntityProcess<Sim, SimCreationPayload> entityProcess, ActionThread thread, 
                                            ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            if (actionState.WeaponCyclesComplete)
            {
                ReleaseActionControl(actionState);
                return ActionResult.Success;
            }

            // A caster that is dying fires no more.
            if (VitalsProcessor.IsFlaggedForDeletion(casterEntity))
            {
                return ActionResult.Success;
            }
            
            if (actionState.WeaponEntity == Entity<Sim>.None)
            {
                if (!InitializeAbilityWeapon(casterEntity, inputTarget, weaponBlueprint, weaponTargetingAttributes, cycleCount, actionState, entityProcess, profiler))
                {
                    ReleaseActionControl(actionState);
                    return ActionResult.Failure;
                }
            }

            TargetingStateMachine targetingStateMachine = actionState.WeaponEntity.GetComponent<TargetingStateMachine>(ComponentBase<Sim, TargetingStateMachine>.ComponentID);

            if (!targetingStateMachine.Candidates.AttackTarget.TargetIsValid)
            {
                ReleaseActionControl(actionState);
                return ActionResult.Success;
            }

            return ActionResult.Executing;
        }

        private static bool InitializeAbilityWeapon(Entity<Sim> casterEntity, Target<Sim> inputTarget, EntityBlueprint weaponBlueprint, TargetingAttributes weaponTargetingAttributes, 
                                                    int cycleCount, State actionState, EntityProcess<Sim, SimCreationPayload> entityProcess, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            Entity<Sim> weaponEntity = WeaponHelper.CreateWeaponEntity(weaponBlueprint, casterEntity, WeaponBuffParentOption.Commander, entityProcess);
            WeaponHelper.EquipWeapon(weaponEntity, weaponBlueprint, casterEntity, entityProcess);
            TargetFilterAttributes filters = weaponTargetingAttributes.TargetFilters;

            actionState.CasterEntity = casterEntity;
            actionState.WeaponEntity = weaponEntity;
            actionState.EventSystem = entityProcess;
            
            Target<Sim> nonFriendlyTarget = DetermineWeaponTarget(weaponEntity, filters, inputTarget);
            actionState.WeaponTarget = nonFriendlyTarget;

            bool hasValidTarget = false;
            if (nonFriendlyTarget != Target<Sim>.None)
            {
                // Set a valid target so that the weapon's presentation will be revealed since there is a weapon used for presentation only that has a mismatched range that is preventing this
                // If the weapon already has a valid target for any reason, then this will not overwrite it, which is what we want to happen in those cases anyway
                Weapon weapon = weaponEntity.GetComponent<Weapon>(ComponentBase<Sim, Weapon>.ComponentID);
                var targetFromCollectionTargetingState = PooledTargetingStateBase<TargetFromCollectionTargetingState>.Reserve();
                targetFromCollectionTargetingState.Setup(nonFriendlyTarget, StickyTargetingPolicy.AtAnyRange);
                TargetingStateMachine targetingStateMachine = TargetingInitializer.AttachTargetingStateMachineComponent(weaponEntity, weaponTargetingAttributes, targetFromCollectionTargetingState, null, profiler);
                var newWeaponTarget = WeaponHelper.ChangeTargetForWeapon(weaponEntity, weapon, nonFriendlyTarget, entityProcess);
                #if DEBUG
                AssertCorrectWeaponTargetOnCreation(weaponEntity, newWeaponTarget);
                #endif

                weapon.TrackCycles = true;
                weapon.TargetCycleCount = cycleCount;
                entityProcess.AddHandler(actionState.OnWeaponCyclesCompletedEvent);

                TogglePermanentWeapons(casterEntity, entityProcess, false);
                
                WeaponEntityArray<Sim> casterWeaponArray = casterEntity.GetComponent<WeaponEntityArray<Sim>>(ComponentBase<Sim, WeaponEntityArray<Sim>>.ComponentID);
                WeaponHelper.ChangeLeadingWeapon(weapon.HolderEntity, casterWeaponArray, weaponEntity, entityProcess);

                entityProcess.Post(TargetNominationRequestEvent.GetEvent(weapon.HolderEntity, targetingStateMachine.Candidates));

                hasValidTarget = true;
            }
            actionState.WeaponInitialized = hasValidTarget;

            return hasValidTarget;
        }

        private static Target<Sim> DetermineWeaponTarget(Entity<Sim> weaponEntity, TargetFilterAttributes weaponTargetFilterAttributes, Target<Sim> inputTarget)
        {
            Entity<Sim> commanderEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(weaponEntity);

            // Make sure target meets all criteria, and reject if not (we don't even want to consider for position target)
            if (!TargetHelper<Sim>.TargetMeetsRequirements<Weapon>(weaponEntity, commanderEntity, inputTarget, weaponTargetFilterAttributes, TargetRequirements.All & ~TargetRequirements.TargetType, true))
            {
                return Target<Sim>.None;
            }

            // If the target passes all requirements including type, we can use it as-is
            if (TargetHelper<Sim>.TargetMeetsRequirements<Weapon>(weaponEntity, commanderEntity, inputTarget, weaponTargetFilterAttributes, TargetRequirements.TargetType, true))
            {
                return inputTarget;
            }

            // Given that our verification above passes with all target requirements but the type requirement, we know that the only thing wrong with the target is it being sticky and a position target, since sticky position targets should be invalid. 
            // Given this amazing circumstance, we can make the assumption then that we can alter the input target to become valid by turning it into a position target. 
            if (inputTarget.UseTargetEntity && weaponTargetFilterAttributes.TargetType.HasFlag(TargetType.Position))
            {
                return Target<Sim>.Create(inputTarget.GetValidatedTargetPosition3());
            }

            return Target<Sim>.None;
        }

        private static void TogglePermanentWeapons(Entity<Sim> casterEntity, IEventBroadcaster eventBroadcaster, bool enable)
        {
            WeaponEntityArray<Sim> basicWeaponArray = casterEntity.GetComponent<WeaponEntityArray<Sim>>(ComponentBase<Sim, WeaponEntityArray<Sim>>.ComponentID);

            foreach (WeaponEntityArrayItem<Sim> weaponItem in basicWeaponArray.PermanentWeapons)
            {
                if (weaponItem.WeaponEntity.IsValid)
                {
                    eventBroadcaster.Post(WeaponToggleRequestEvent.GetEvent(weaponItem.WeaponEntity, enable));
                }
            }
        }

        [Conditional("DEBUG")]
        private static void AssertCorrectWeaponTargetOnCreation(Entity<Sim> weaponEntity, Target<Sim> newTarget)
        {
            #if ENABLE_PROFILER && ENABLE_ASSERTS
            TargetingStateMachine targetingStateMachine = weaponEntity.GetComponent<TargetingStateMachine>(ComponentBase<Sim, TargetingStateMachine>.ComponentID);
            newTarget.Assert().AreEqual(targetingStateMachine.Candidates.AttackTarget.HighestAttackPriorityTarget.Target);
            #endif
        }

        /// <summary>
        /// The state container for <see cref="FireWeaponActionProvider"/>
        /// </summary>
        public class State : ActionStateContainer
        {
            /// <summary>
            /// State tracking for <see cref="FireWeaponAction"/>
            /// </summary>
            public bool                         WeaponCyclesComplete;
            /// <summary>
            /// State tracking for <see cref="FireWeaponAction"/>
            /// </summary>
            public Entity<Sim>                  CasterEntity;
            /// <summary>
            /// State tracking for <see cref="FireWeaponAction"/>
            /// </summary>
            public Target<Sim>                  WeaponTarget;
            /// <summary>
            /// State tracking for <see cref="FireWeaponAction"/>
            /// </summary>
            public Entity<Sim>                  WeaponEntity;
            /// <summary>
            /// State tracking for <see cref="FireWeaponAction"/>
            /// </summary>
            public bool                         WeaponInitialized;
            /// <summary>
            /// State tracking for <see cref="FireWeaponAction"/>
            /// </summary>
            public IEventSystem                 EventSystem;
            /// <summary>
            /// State tracking for <see cref="FireWeaponAction"/>
            /// </summary>
            public readonly EventHandler<WeaponCyclesCompletedEvent>    OnWeaponCyclesCompletedEvent;

            /// <inheritdoc />
            public State()
            {
                OnWeaponCyclesCompletedEvent = WeaponCyclesCompletedEventHandler;
            }

            #region Overrides of ActionStateContainer

            /// <inheritdoc />
            public sealed override int GetChecksum()
            {
                return Checksum.Combine(WeaponCyclesComplete.GetHashCode(), CasterEntity.GetHashCode(),
                    WeaponTarget.GetHashCode(), WeaponEntity.GetHashCode(), WeaponInitialized.GetHashCode());
            }

            #endregion

            private void WeaponCyclesCompletedEventHandler(WeaponCyclesCompletedEvent ev)
            {
                if (WeaponEntity == ev.WeaponEntity)
                {
                    WeaponCyclesComplete = true;
                }
            }
        }
    }
}
