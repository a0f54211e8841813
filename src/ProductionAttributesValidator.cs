using System;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    //------------------------------------------------------------------------
    // Validates ProductionAttributes and inventory cost collections
    public class ProductionAttributesValidator : AttributeValidatorBase<ProductionAttributes>
    {
        private const string kRedundantZeroInventoryAmountFormat = "{0}: There is a redundant zero inventory amount in the collection (inventory ID: {1}). ";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, ProductionAttributes obj)
        {
            return ValidationResult.Passed;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ValidateInventoryCosts(InventoryCostCollection inventoryCosts, object obj, string assetName, out ValidationResult failureResult)
        {
            if (inventoryCosts == null)
            {
                failureResult = new ValidationResult(obj, ValidationResult.ResultValues.Failed);
                return false;
            }

            var inventoryCost = inventoryCosts.Cost;
            var statCost = inventoryCosts.StatCost;

            if (inventoryCost != null)
            {

                for (int i = 0; i < inventoryCost.Count; i++)
                {
                    WarnIfRedundantZeroAmount(inventoryCost[i].Amount, obj, assetName, inventoryCost[i].Inventory);
                }

                for (int i = 1; i < inventoryCost.Count; ++i)
                {
                    for (int j = 0; j < i; ++j)
                    {
                        if (inventoryCost[i].Inventory == inventoryCost[j].Inventory)
                        {
                            failureResult = new ValidationResult(obj, ValidationResult.ResultValues.Failed, "Two InventoryCost entries reference the same inventory");
                            return false;
                        }
                    }
                }
            }

            if (statCost != null)
            {
                for (int i = 0; i < statCost.Count; i++)
                {
                    WarnIfRedundantZeroAmount(statCost[i].Amount, obj, assetName, statCost[i].Stat);
                }

                for (int i = 1; i < statCost.Count; ++i)
                {
                    for (int j = 0; j < i; ++j)
                    {
                        if (statCost[i].Stat == statCost[j].Stat)
                        {
                            failureResult = new ValidationResult(obj, ValidationResult.ResultValues.Failed, "Two StatCost entries reference the same stat");
                            return false;
                        }
                    }
                }
            }

            failureResult = ValidationResult.Passed;
            return true;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WarnIfRedundantZeroAmount(int amount, object obj, string assetName, InventoryAttributes inventoryAttributes)
        {
            #if CARBON_DEVELOPER
            if (amount == 0)
            {
                Console.WriteLine(kRedundantZeroInventoryAmountFormat, assetName, inventoryAttributes.ID.GUID);
            }
            #endif
        }
    }
}
