/*
 * Applies one inventory transaction to the principal entity. OnExecute passes the provider's
 * inventory, amount, operator and unit, together with the executing commander, to Execute. Execute
 * checks that the owner holds that inventory and scales the amount through
 * CalculateTransactionAmount. It then converts the amount to an integer with Real.IntValue and
 * adds the resulting transaction to the owner's store.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using EntityType = Carbon.Core.Entities.Entity<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    #region Inventory changed action

    /// <summary>
    /// Action which alters any linked inventories on a spawned input target
    /// </summary>
    public sealed class ModifyInventoryAction : PrincipalActionBase<Data.ModifyInventoryActionProvider>
    {
        internal ModifyInventoryAction(Data.ModifyInventoryActionProvider actionProvider)
        : base(actionProvider)
        {
        }

        #region Internal methods

        /// <inheritdoc cref="ActionBase.OnExecute(EntityType, int, in ActionContext, ActionDependencies, ActionThread)"/>
        protected sealed override ActionResult OnExecute(EntityType principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(principal, mActionProvider.InventoryID, mActionProvider.TransactionAmount, mActionProvider.TransactionOperator, mActionProvider.TransactionUnit, thread.ExecutingCommander);
        }

        public static ActionResult Execute(EntityType inventoryOwner, InventoryAttributes inventoryID, Real transactionAmount, TransactionOperator transactionOperator, TransactionUnit transactionUnit, EntityType sourceCommander)
        {
            // Only transact when the owner has this inventory
            if (StoreHelper<Sim>.HasInventoryForEntity(inventoryOwner, inventoryID))
            {
                // The amount is scaled before the integer conversion. For example, 0.25 with
                // PercentageOfCurrent and a current amount of 200 gives 50.
                var awardInt = Real.IntValue(CalculateTransactionAmount(inventoryOwner, inventoryID, transactionAmount, transactionUnit));

                // The executing commander fills both commander slots of the transaction.
                var transaction = new Transaction<Sim>(inventoryID, awardInt, transactionOperator, sourceCommander, sourceCommander);
                StoreHelper<Sim>.AddTransactionToInventory(inventoryOwner, transaction);
                return ActionResult.Success;
            }

            // No inventory on this entity
            return ActionResult.Failure;
        }

        /// <summary>
        /// Flat returns the amount unchanged. The percentage units multiply it by the inventory's
        /// current amount or its active cap, so the amount acts as a fraction where 0.5 means half.
        /// </summary>
        public static Real CalculateTransactionAmount(EntityType inventoryOwner, InventoryAttributes inventoryID, Real transactionAmount, TransactionUnit transactionUnit)
        {
            switch (transactionUnit)
            {
                case TransactionUnit.PercentageOfCurrent:
                {
                    // Execute only reaches this after HasInventoryForEntity has confirmed the
                    // owner holds this inventory.
                    var storeComponent    = inventoryOwner.GetComponent<Sim, Store<Sim>>(Store<Sim>.ComponentID);
                    var inventory         = storeComponent.InventoryManager.GetInventory(inventoryID);
                    transactionAmount *= inventory.CurrentAmount;
                    break;
                }

                case TransactionUnit.PercentageOfMaximum:
                {
                    var storeComponent = inventoryOwner.GetComponent<Sim, Store<Sim>>(Store<Sim>.ComponentID);
                    var inventory         = storeComponent.InventoryManager.GetInventory(inventoryID);
                    // ActiveCap serves as the maximum, so 0.1 against a cap of 500 gives 50.
                    transactionAmount *= inventory.ActiveCap;
                    break;
                }

                case TransactionUnit.Flat:
                    break;
            }

            // Any unit value not matched above leaves the amount as it was, the same as Flat.
            return transactionAmount;
        }

        #endregion
    }
    #endregion
}
