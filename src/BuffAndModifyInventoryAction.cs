using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Simulation.Delegates;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action used to apply a buff the commander and 
	/// modify the resources from the provided inventory owner
	/// </summary>
	public sealed class BuffAndModifyInventoryAction : PrincipalActionBase<BuffAndModifyInventoryActionProvider>
	{
		public BuffAndModifyInventoryAction(BuffAndModifyInventoryActionProvider actionProvider) : base(actionProvider)
		{
		}

		protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(principal, mActionProvider, dependencies.EntityProcess, thread);
		}

		/// <summary>
		/// can be used by external processes to trigger this action.
		/// </summary>
		public static ActionResult Execute(Entity<Sim> inventoryOwner, BuffAndModifyInventoryActionProvider actionProvider, EntityProcess<Sim, SimCreationPayload> entityProcess, ActionThread thread)
		{
			// Without the configured inventory, nothing is buffed or spent.
			if (!StoreHelper<Sim>.HasInventoryForEntity(inventoryOwner, (InventoryAttributes)actionProvider.ModifyInventory.InventoryID))
			{
				return ActionResult.Failure;
			}

			// Calculate amounts transfered
			var transactionAmount = ModifyInventoryAction.CalculateTransactionAmount(
				inventoryOwner,
				(InventoryAttributes)actionProvider.ModifyInventory.InventoryID,
				actionProvider.ModifyInventory.TransactionAmount,
				actionProvider.ModifyInventory.TransactionUnit);

			// It either succeeds or fails
			if (ModifyBuffAction.Execute(inventoryOwner, actionProvider.ModifyBuff.ResolvedBuffs, actionProvider.ModifyBuff.BuffModification, entityProcess, true) == ActionResult.Failure)
			{
				return ActionResult.Failure;
			}

			// The amount was already resolved, so it is applied as Flat rather than in the
			// configured unit.
			return ModifyInventoryAction.Execute(inventoryOwner, (InventoryAttributes)actionProvider.ModifyInventory.InventoryID, transactionAmount, actionProvider.ModifyInventory.TransactionOperator, TransactionUnit.Flat, thread.ExecutingCommander);
		}
	} // BuffAndModifyInventoryAction
} // Carbon.Simulation
