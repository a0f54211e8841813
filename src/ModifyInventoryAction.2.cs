/*
 * Changes an inventory owned by the principal. OnExecute reads the inventory ID, amount,
 * TransactionOperator and TransactionUnit from the provider and passes them to the static Execute,
 * which returns PassedImmediately. CalculateTransactionAmount takes the owner, inventory, amount
 * and unit, and returns Real.Zero for every input.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class ModifyInventoryAction : PrincipalActionBase<ModifyInventoryActionProvider>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(principal, Provider.InventoryID.Calculate(), Provider.TransactionAmount.Calculate(),
				Provider.TransactionOperator.Calculate(), Provider.TransactionUnit.Calculate());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ActionResult Execute(Entity<Sim> inventoryOwner, InventoryAttributes inventoryID,
											  Real transactionAmount, TransactionOperator transactionOperator, TransactionUnit transactionUnit) => ActionResult.PassedImmediately;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real CalculateTransactionAmount(Entity<Sim> inventoryOwner, InventoryAttributes inventoryID,
													   Real transactionAmount, TransactionUnit transactionUnit) => Real.Zero;
	}
}
