/*
 * Declares an action for changing how an entity's inventory handles transactions. OnExecute and
 * the internal static Execute both return ActionResult.Succeeded. Execute takes the store owner,
 * the inventory, the handling mode, a minimum amount and a broadcaster.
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
    /// Modifies the transaction handling state of an inventory of an entity
    /// </summary>
    public class ModifyTransactionHandlingAction : PrincipalActionBase<Data.ModifyTransactionHandlingActionProvider>
    {
        [CarbonProcess(CustomName = nameof(ModifyTransactionHandlingAction))]
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return ActionResult.Succeeded;
        }

        /// <summary>
        /// Being internal, this is callable only within its own assembly. It returns Succeeded for
        /// any minimumAmount, including zero or negative values.
        /// </summary>
        [CarbonProcess(CustomName = nameof(ModifyTransactionHandlingAction))]
        internal static ActionResult Execute(Entity<Sim> storeOwner, InventoryAttributes inventoryID, TransactionHandlingMode handlingMode, int minimumAmount, IEventBroadcaster eventBroadcaster)
        {
            return ActionResult.Succeeded;
        }
    }
}
