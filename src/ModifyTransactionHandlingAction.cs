/*
 * Sets how one inventory of an entity handles transactions, along with its minimum amount, and
 * posts an event for each change. The inventory is looked up by owner and inventory ID. When none
 * is found the action fails without changing anything.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public class ModifyTransactionHandlingAction : PrincipalActionBase<ModifyTransactionHandlingActionProvider>
	{
		internal ModifyTransactionHandlingAction( ModifyTransactionHandlingActionProvider actionProvider ) : base( actionProvider ) { }

		protected sealed override ActionResult OnExecute( Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread )
		{
			return Execute( principal, mActionProvider.InventoryID, mActionProvider.TransactionHandlingMode,
				mActionProvider.MinimumAmount, dependencies.EntityProcess);
		}

		internal static ActionResult Execute(Entity<Sim> storeOwner, InventoryAttributes inventoryID, TransactionHandlingMode handlingMode, int minimumAmount, IEventBroadcaster eventBroadcaster)
		{
			Inventory inventory = StoreHelper<Sim>.GetInventoryForEntity( storeOwner, inventoryID );
			if ( inventory == null )
				return ActionResult.Failure;

			inventory.TransactionHandlingMode = handlingMode;
			eventBroadcaster.Post( InventoryTransactionHandlingModeChangedEvent.GetEvent( storeOwner, inventoryID, handlingMode ) );
			
			// Only MinimumAmount mode uses the provided number. For example, mode MinimumAmount
			// with 50 gives 50, while any other mode resets the minimum to
			// Inventory.kDefaultMinimumAmount and ignores the number.
			Real minimumInventoryAmount = handlingMode == TransactionHandlingMode.MinimumAmount ? Real.FromInt( minimumAmount ) : Inventory.kDefaultMinimumAmount;
			inventory.MinimumAmount = minimumInventoryAmount;
			// This second event is posted on every successful call, even when only the mode
			// changed.
			eventBroadcaster.Post( InventoryMinimumAmountChangedEvent.GetEvent( storeOwner, inventoryID, minimumInventoryAmount ) );
			
			return ActionResult.Success;
		}
	}
}
