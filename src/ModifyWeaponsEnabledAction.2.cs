/*
 * Declares an action that turns the principal's weapons on or off, with its own State container
 * and undo through IUndoAction. OnExecute and the private static Execute return
 * ActionResult.Succeeded. OnNewState, OnReleaseStateContainer and Undo have empty bodies, so the
 * weapons' enabled state is left unchanged.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using Carbon.Core.Special;

namespace Carbon.Simulation
{
    /// <summary>
    /// Enables or disables the weapons on the entity
    /// </summary>
    public sealed class ModifyWeaponsEnabledAction : PrincipalActionBase<ModifyWeaponsEnabledAction.State, ModifyWeaponsEnabledActionProvider>,
                                                    IUndoAction
    {
        [CarbonProcess(CustomName =nameof(ModifyWeaponsEnabledAction))]
        protected sealed override void OnNewState(State state)
        {
        }

        [CarbonProcess(CustomName =nameof(ModifyWeaponsEnabledAction))]
        protected sealed override void OnReleaseStateContainer(State state)
        {
        }

        [CarbonProcess(CustomName =nameof(ModifyWeaponsEnabledAction))]
        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;

        }

        /// <summary>
        /// Private, so only this class can call it. It returns Succeeded whatever setWeaponsEnabled
        /// and tags hold, including null tags.
        /// </summary>
        [CarbonProcess(CustomName = nameof(ModifyWeaponsEnabledAction))]
        private static ActionResult Execute(Entity<Sim> principal, bool setWeaponsEnabled, TagsAttributes tags, State state, IEventBroadcaster eventBroadcaster)
        {
            return ActionResult.Succeeded;

        }

        /// <summary>
        /// Implemented explicitly, so Undo is reachable only through an IUndoAction reference, not
        /// through a ModifyWeaponsEnabledAction variable.
        /// </summary>
        [CarbonProcess(CustomName = nameof(ModifyWeaponsEnabledAction)+nameof(IUndoAction.Undo))]
        void IUndoAction.Undo(ActionStateContainer state)
        {
        }
        #region state

        public class State : ActionStateContainer
        {
            [CarbonProcess(CustomName = nameof(State) +nameof(GetChecksum), GenerateDataExtension = true)]
            public override int GetChecksum()
            {
                // Zero for every State, so checksums do not tell instances apart.
                return 0;
            }
        }
        #endregion
    }
}
