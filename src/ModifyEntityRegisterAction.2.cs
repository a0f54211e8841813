/*
 * Declares an action that changes an entity register, taking both a principal and an accessory
 * entity, with a per-run State container and undo through IUndoAction. The static Execute takes
 * the register owner, the register key, the entity to register, the modification operation and a
 * broadcaster. Both Execute and OnExecute return ActionResult.Succeeded. OnNewState,
 * OnReleaseStateContainer and Undo have empty bodies, so no register changes.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Events;
using Carbon.Core.Special;

namespace Carbon.Simulation
{
    /// <summary>
    /// Modifies the entity register of an entity
    /// </summary>
    public sealed class ModifyEntityRegisterAction : EntityAccessoryActionBase<ModifyEntityRegisterAction.State, ModifyEntityRegisterActionProvider>, IUndoAction
    {
        [CarbonProcess(CustomName =nameof(ModifyEntityRegisterAction))]
        protected sealed override void OnNewState(State state)
        {
        }
        [CarbonProcess(CustomName =nameof(ModifyEntityRegisterAction))]
        protected sealed override void OnReleaseStateContainer(State state)
        {
        }

        [CarbonProcess(CustomName =nameof(ModifyEntityRegisterAction))]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, Entity<Sim> accessoryEntity, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Returns Succeeded for any register key and operation, including a null registration
        /// entity.
        /// </summary>
        [CarbonProcess(CustomName =nameof(ModifyEntityRegisterAction))]
        public static ActionResult Execute(Entity<Sim> registerOwner,
                                            EntityRegistryKeyAttributes register,
                                            Entity<Sim> registrationEntity,
                                            ModificationOperation registryModifier,
                                            IEventBroadcaster eventBroadcaster)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Undo takes the base ActionStateContainer rather than State and does not read it, so any
        /// container is accepted without a cast.
        /// </summary>
        [CarbonProcess(CustomName =nameof(ModifyEntityRegisterAction)+nameof(Undo))]
        public void Undo(ActionStateContainer state)
        {
        }

        #region state
        public class State : ActionStateContainer
        {
            [CarbonProcess(CustomName = nameof(State) +nameof(GetChecksum), GenerateDataExtension = true)]
            public override int GetChecksum()
            {
                // Zero for every State, so checksums cannot tell instances apart.
                return 0;
            }
        }
        #endregion
    }
}
