/*
 * Posts toggle requests that enable or disable the principal's weapons, limited to those passing a
 * tag filter when one is given. It records every weapon it touched so Undo can post the opposite
 * toggle. Execute stores the broadcaster and the direction in the state for Undo to read back
 * later. OnNewState does nothing, so a container starts from whatever OnReleaseStateContainer left
 * behind, or from the field defaults.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    ///     An action that enables or disables the weapons on the principal.
    /// </summary>
    public sealed class ModifyWeaponsEnabledAction : PrincipalActionBase<ModifyWeaponsEnabledAction.State, ModifyWeaponsEnabledActionProvider>, IUndoAction
    {
        /// <inheritdoc />
        protected sealed override void OnNewState(State state)
        {
        }

        /// <inheritdoc />
        protected sealed override void OnReleaseStateContainer(State state)
        {
            // Without clearing, weapons from an earlier run would stay in the readonly list and be
            // toggled again by Undo and counted in the checksum.
            state.ModifiedWeapons.Clear();
            state.IsEnabling = false;
            state.EventBroadcaster = null;
        }

        /// <summary>
        ///     Creates a new <see cref="ModifyWeaponsEnabledAction" /> with the provided Action definition.
        /// </summary>
        /// <param name="actionProvider"></param>
        public ModifyWeaponsEnabledAction(ModifyWeaponsEnabledActionProvider actionProvider) : base(actionProvider)
        {
        }

        #region Overrides of ActionBase

        /// <inheritdoc />
        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The direction and the filter come from the provider; the broadcaster is the
            // simulation's entity process.
            return Execute(principal, mActionProvider.SetWeaponsEnabled, mActionProvider.TagsAttributes, state, dependencies.EntityProcess);
        }

        private static ActionResult Execute(Entity<Sim> principal, bool setWeaponsEnabled, TagsAttributes tags, State state, IEventBroadcaster eventBroadcaster)
        {
            // Both values are stored before the array check, so they are set even when the call
            // fails.
            state.EventBroadcaster = eventBroadcaster;
            state.IsEnabling = setWeaponsEnabled;
            WeaponEntityArray<Sim> weaponArray = principal.GetComponent<WeaponEntityArray<Sim>>(ComponentBase<Sim, WeaponEntityArray<Sim>>.ComponentID);
            // A principal without a weapon array fails without posting anything.
            if (weaponArray == null)
            {
                return ActionResult.Failure;
            }

            // Every entry of AllWeapons is considered, not only the permanent weapons.
            for (int i = 0; i < weaponArray.AllWeapons.Count; i++)
            {
                WeaponEntityArrayItem<Sim> weaponEntry = weaponArray.AllWeapons[i];
                // A null tags object means no filtering; otherwise only weapons matching
                // BaseTagsFlags are toggled.
                if (tags == null || TargetHelper<Sim>.DoesEntityPassTagsFilter(tags.BaseTagsFlags, weaponEntry.WeaponEntity))
                {
                    // Recording each weapon as its request is posted means Undo reverses exactly
                    // the weapons this call targeted.
                    state.ModifiedWeapons.Add(weaponEntry.WeaponEntity);
                    eventBroadcaster.Post(WeaponToggleRequestEvent.GetEvent(weaponEntry.WeaponEntity, setWeaponsEnabled));
                }
            }

            // Success is returned even when no weapon passed the filter; the list is then empty
            // and Undo does nothing.
            return ActionResult.Success;
        }

        #endregion

        #region Implementation of IUndoAction

        /// <inheritdoc />
        void IUndoAction.Undo(ActionStateContainer state)
        {
            // A direct cast, so passing another action's state container throws instead of
            // silently doing nothing.
            var s = (State)state;
            foreach (Entity<Sim> w in s.ModifiedWeapons)
            {
                // Weapons that are no longer valid are skipped rather than sent a request.
                if (w.IsValid)
                {
                    // Example: if Execute disabled the weapons (IsEnabling false), this posts an
                    // enable request (true) for each weapon still valid.
                    s.EventBroadcaster.Post(WeaponToggleRequestEvent.GetEvent(w, !s.IsEnabling));
                }
            }
            // Clearing the list makes a repeated Undo post nothing.
            s.ModifiedWeapons.Clear();
        }


        #endregion

        /// <summary>
        /// The state container for <see cref="ModifyWeaponsEnabledActionProvider"/>
        /// </summary>
        public class State : ActionStateContainer
        {
            /// <summary>
            /// List of modified entities.
            /// </summary>
            public readonly Collection<Entity<Sim>> ModifiedWeapons = new Collection<Entity<Sim>>(4);

            /// <summary>
            /// If the weapons are being enabled or disabled.
            /// </summary>
            public bool                 IsEnabling;
            /// <summary>
            /// The event broadcaster to use to execute the event.
            /// </summary>
            public IEventBroadcaster    EventBroadcaster;

            #region Overrides of ActionStateContainer

            /// <inheritdoc />
            public sealed override int GetChecksum()
            {
                // The fold starts from the direction, so enabling and disabling the same weapons
                // give different checksums.
                int hash = IsEnabling.GetHashCode();
                foreach (Entity<Sim> e in ModifiedWeapons)
                {
                    // Combined in list order, so the same weapons recorded in a different order
                    // give a different checksum.
                    hash = Checksum.Combine(hash, e.GetHashCode());
                }
                // With no weapons recorded, the checksum is just the hash of IsEnabling.
                return hash;
            }

            #endregion
        }
    }
}
