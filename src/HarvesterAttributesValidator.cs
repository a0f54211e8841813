/*
 * Validates harvester settings on their own and, through the static ValidateHarvester, against the
 * blueprint that holds them. Validate needs at least one resource collection type, positive
 * decision harvest times and at least one event, each with group triggers. ValidateHarvester needs
 * an InventoryModeAttributes element whose loadout shares no inventory with the harvester's
 * resource types.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class HarvesterAttributesValidator : AttributeValidatorBase<HarvesterAttributes>
    {
        private const string kEmptyInventories = "The harvester attribute must be able to harvest at least 1 inventory";

        private const string kWrongInventoryConfiguration =
            "The inventories in the Harvester Attributes can't exist in the Inventory Loadout Attributes";

        private const string kEmptyEventTrigger = "There is no triggers for the event {0}";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, HarvesterAttributes obj)
        {
            if (obj.ResourceCollectionTypes.Length == 0)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed,
                    this.GetType().Name + " : \n" + kEmptyInventories);
            }

            // float.Epsilon is the smallest positive float, so together these tests accept only
            // times of at least float.Epsilon. A minimum or maximum of 0 fails.
            if (obj.IntervalTimes.DecisionHarvestMaxTime < 0f || obj.IntervalTimes.DecisionHarvestMinTime < 0f ||
                obj.IntervalTimes.DecisionHarvestMinTime < float.Epsilon ||
                obj.IntervalTimes.DecisionHarvestMaxTime < float.Epsilon)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed,
                    this.GetType().Name + " : \n" + kEmptyInventories);
            }

            if (obj.Events.Count == 0)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed,
                    this.GetType().Name + " : \n" + kEmptyInventories);
            }

            for (int i = 0; i < obj.Events.Count; i += 1)
            {
                // The first event without group triggers fails, and its EventId is shown in the
                // message.
                if (obj.Events[i].GroupTriggers.Count == 0)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed,
                        this.GetType().Name + " : \n" + string.Format(kEmptyEventTrigger, obj.Events[i].EventId));
                }
            }

            return ValidationResult.Passed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ValidateHarvester(EntityBlueprint obj, ref string message)
        {
            int index = 0;
            var harvester = obj.GetElementByType<HarvesterAttributes>();
            // A blueprint without a harvester has nothing to check and passes.
            if (harvester == null)
            {
                return true;
            }
            //we found the harvester element.
            //we need to check the inventory pickup.
            bool hasInventoryPickup = obj.GetElementByType(typeof(InventoryModeAttributes), out index);

            if (hasInventoryPickup)
            {
                var inventoryPickup = obj.GetElement(index);
                var IPAttributes = (InventoryModeAttributes) inventoryPickup;

                for (int i = 0; i < harvester.ResourceCollectionTypes.Length; i++)
                {
                    for (int j = 0; j < IPAttributes.InventoryLoadout.Count; j++)
                    {
                        // Compares references. Any resource type that is the same object as a
                        // loadout entry's Inventories fails at once.
                        if (IPAttributes.InventoryLoadout[j].Inventories ==
                            harvester.ResourceCollectionTypes[i] as InventoryAttributes)
                        {
                            message = message + " " + kWrongInventoryConfiguration + " ";
                            return false;
                        }
                    }
                }


                return true;
            }


            // Reached only when no InventoryModeAttributes element exists, which also fails with
            // the same message.
            message = message + " " + kWrongInventoryConfiguration + " ";
            return false;
        }
    }
}
