/*
 * Checks resource nodes through the static ValidateResourceNode, run against the blueprint that
 * holds them; Validate on the element itself passes every instance. A blueprint with a resource
 * node must lack GarrisonAttributes, must have InventoryModeAttributes as its first element and
 * must list every node inventory in that element's loadout. Failures append a message by reference
 * and return false.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ResourceNodeAttributesValidator : AttributeValidatorBase<ResourceNodeAttributes>
    {
        private const string kWrongInventoryConfiguration =
            "The inventory in the resource node can't exist in the Inventory Loadout Attributes";

        private const string kResourceNodeCanNotBeGarrison =
            "A resource node can not have a garrison attributes";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, ResourceNodeAttributes obj)
        {
            return ValidationResult.Passed;
        }


        //This validation function can't live in the validator because we need to find the garrison attribute on the entity blueprint. 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ValidateResourceNode(EntityBlueprint obj, ref string message)
        {
            bool hasResourceNode = obj.ContainsType<ResourceNodeAttributes>();
            if (hasResourceNode == false)
            {
                return true;
            }

            // Garrison is checked before the inventory element, so a node with both problems
            // reports only the garrison message.
            var hasGarrison = obj.ContainsType<GarrisonAttributes>();
            if (hasGarrison)
            {
                message = message + " " + kResourceNodeCanNotBeGarrison + " ";
                return false;
            }

            var factionHarvesterA = obj.GetElementByType<ResourceNodeAttributes>();
            var resourceNodeA = (ResourceNodeAttributes) factionHarvesterA;


            // the inventory pickup component is first in our configuration list, 
            // so if it's not there then the node loads nothing, and is invalid.
            var inventoryPickupComponent = obj.GetElement(0);
            // An exact type comparison, so a subclass of InventoryModeAttributes at position 0, or
            // that element at any other position, fails.
            bool hasInventoryPickup = inventoryPickupComponent.GetType() == typeof(InventoryModeAttributes);

            if (!hasInventoryPickup)
            {
                message = message + " " + kWrongInventoryConfiguration + " ";
                return false;
            }

            var IPAttributes = (InventoryModeAttributes) inventoryPickupComponent;

            // Each node inventory needs a loadout entry that matches it by reference. With node
            // inventories A and B and a loadout holding only A, the check fails on B. A node with
            // no inventories passes.
            for (int i = 0; i < resourceNodeA.Inventories.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < IPAttributes.InventoryLoadout.Count; j++)
                {
                    if (IPAttributes.InventoryLoadout[j].Inventories == resourceNodeA.Inventories[i].Inventory)
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    message = message + " " + kWrongInventoryConfiguration + " ";
                    return false;
                    //not found but the inventory pickup exists. 
                }
            }

            return true;
        }
    }
}
