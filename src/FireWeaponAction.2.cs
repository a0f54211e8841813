/*
 * Fires weapons from a blueprint and ties the action's lifetime to weapon control and visibility.
 * Both OnReleaseStateContainer and OnThreadTerminated call ReleaseActionControl, so teardown is
 * the same whichever way the action ends. ReleaseActionControl's body is empty.
 * TogglePermanentWeapons shows or hides the caster's permanent weapon attachments.
 * AssertCorrectWeaponTargetOnCreation is a debug-only check of a weapon's target against its
 * control holder. OnExecute and Execute return ActionResult.Succeeded.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Subsystems.Definition;
using Carbon.Core.Subsystems.Exceptions;
using Carbon.Core.Subsystems.Items;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Carbon.Core.Collections;
using Carbon.Core.Special;
using Carbon.Core.Utility;

namespace Carbon.Simulation
{
    /// <summary>
    /// Fires weapons based on blueprint
    /// </summary>
    public sealed class FireWeaponAction : AccessoryActionBase<FireWeaponAction.State, FireWeaponActionProvider>
    {
        [CarbonProcess(CustomName =nameof(FireWeaponAction))]
        protected sealed override void OnNewState(State state)
        {
        }

        [CarbonProcess(CustomName =nameof(FireWeaponAction))]
        protected sealed override void OnReleaseStateContainer(State state)
        {
            // The same release runs from OnThreadTerminated, so anything added to
            // ReleaseActionControl should tolerate being reached from both hooks for one State.
            ReleaseActionControl(state);
        }

        /// <summary>
        /// Goes through all the control holders involved in the state and releases the abilities.
        /// </summary>
        [CarbonProcess(CustomName =nameof(FireWeaponAction)+nameof(ReleaseActionControl))]
        private static void ReleaseActionControl(State state)
        {
        }

        [CarbonProcess(CustomName =nameof(FireWeaponAction))]
        protected sealed override void OnThreadTerminated(State state)
        {
            // Wrap up all weapons that are relevant to this action.
            ReleaseActionControl(state);
        }

        [CarbonProcess(CustomName =nameof(FireWeaponAction))]
        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, 
                                                            ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }

        [CarbonProcess(CustomName = nameof(FireWeaponAction))]
        public static ActionResult Execute(Entity<Sim> casterEntity, Target<Sim> inputTarget, EntityBlueprint weaponBlueprint,
            TargetingAttributes weaponTargetingAttributes, int cycleCount, State actionState, EntityProcess<Sim, SimCreationPayload> entityProcess,
            ActionThread thread, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
                // Returns Succeeded for any cycleCount, including zero or negative, and for any
                // blueprint.
                return ActionResult.Succeeded;
        }

        [CarbonProcess(CustomName = nameof(FireWeaponAction)+nameof(InitializeAbilityWeapon))]
        private static bool InitializeAbilityWeapon(Entity<Sim> casterEntity, Target<Sim> inputTarget, EntityBlueprint weaponBlueprint,
            TargetingAttributes weaponTargetingAttributes, int cycleCount, State actionState, EntityProcess<Sim, SimCreationPayload> entityProcess,
            ScopeBasedProfiler<SimProfilerCategory> profiler)
        {

            // Always reports true, so a caller gating on it proceeds.
            return true;
        }

        /// <summary>
        /// Determines what target to use for an ability weapon using its own target filter.
        /// </summary>
        [CarbonProcess(CustomName = nameof(FireWeaponAction)+nameof(DetermineWeaponTarget))]
        private static Target<Sim> DetermineWeaponTarget(Entity<Sim> weaponEntity, TargetFilterAttributes weaponTargetFilterAttributes,
                                                    Target<Sim> inputTarget)
        {
            // Returns the input target unchanged; neither the weapon entity nor its filter
            // attributes are consulted.
            return inputTarget;
        }

        /// <summary>
        /// Temporarily enables or disables the visibility of all permanent weapons on the caster entity.
        /// Used when toggling off visibility from the Latch Weapons to Target command.
        /// </summary>
        [CarbonProcess(CustomName = nameof(FireWeaponAction)+nameof(TogglePermanentWeapons))]
        private static void TogglePermanentWeapons(Entity<Sim> casterEntity, IEventBroadcaster eventBroadcaster, bool enable)
        {
            // There is no null check on the result, so the caster is expected to own an
            // AttachmentManager.
            var attachmentManager = casterEntity.Get<AttachmentManager>();
            // Only attachments in the Weapon group are visited; other attachments keep their
            // visibility.
            var weaponAttachments = attachmentManager.BindToAttachmentGroup(AttachmentGroup.Weapon);

            // Toggle the visibility of the permanent weapons.
            foreach (var attachment in weaponAttachments)
            {
                // When Safe is null the Get call is skipped, and the attachment counts as having
                // no weapon.
                var weaponComponent = attachment.Safe?.Get<Weapon>();
                // Non-permanent weapons are left alone. Every permanent weapon receives the same
                // enable value, and no record of its previous visibility is kept.
                if (weaponComponent != null && weaponComponent.IsPermanent)
                {
                    attachment.ToggleVisibility(enable, eventBroadcaster);
                }
            }
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are dropped in builds where DEBUG
        /// is undefined. It must therefore not hold logic that release builds rely on.
        /// </summary>
        [CarbonProcess(CustomName = nameof(FireWeaponAction)+nameof(AssertCorrectWeaponTargetOnCreation))]
        [System.Diagnostics.Conditional("DEBUG")]
        private static void AssertCorrectWeaponTargetOnCreation(Entity<Sim> weaponEntity, Weapon weapon)
        {
            var controlHolder = weaponEntity.Get<ControlHolder>();

            // A weapon without a ControlHolder has no ability target to compare, so the check
            // passes quietly.
            if (controlHolder == null)
            {
                return;
            }

            var abilityTarget = controlHolder.GetAbilityTarget();

            // A null ability target is accepted. Only a non-null target that differs from
            // weapon.Target is reported, and it is logged rather than thrown, so execution
            // continues.
            if (abilityTarget != null && abilityTarget != weapon.Target)
            {
                Debug.LogError("Trying to set a target for a weapon but not using the correct target that we just set to the weapon.");
            }
        }

        #region state

        public class State : ActionStateContainer
        {
            [CarbonProcess(CustomName =nameof(State))]
            public State()
            {
            }

            [CarbonProcess(CustomName = nameof(State)+nameof(GetChecksum), GenerateDataExtension = true)]
            public override int GetChecksum()
            {
                // Zero for every State, so checksums do not distinguish instances.
                return 0;
            }

            /// <summary>
            /// Release the weapon when it's done to make sure things don't linger.
            /// </summary>
            [CarbonProcess(CustomName = nameof(State)+nameof(WeaponCyclesCompletedEventHandler))]
            private void WeaponCyclesCompletedEventHandler(WeaponCyclesCompletedEvent ev)
            {

            }
        }

        #endregion
    }
}
