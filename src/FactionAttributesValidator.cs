/*
 * Checks a faction's roster categories. There must be at least one category, names must be unique,
 * every category needs at least one slot and every slot at least one item. No more than one
 * category may be named commander. The first failing category or slot ends the check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class FactionAttributesValidator : AttributeValidatorBase<FactionAttributes>
    {
        /// <summary>
        /// Replaced with a new set on every call, so names from earlier factions never count as
        /// duplicates.
        /// </summary>
        private HashSet<String> mCategoryHashset;

        private const string kRosterWrongSize = "Expecting to have at least 1 slot but the category {0} has no slots";
        private const string kDupeCategory = "There are 2 or more categories with the same name";
        private const string kCommanderSlotCount = "Expected exactly 1 Commander Slot";
        private const string kEmptyItems = "The slot {0} for the category {1} has no roster items.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, FactionAttributes obj)
        {
            mCategoryHashset = new HashSet<string>();

            if (obj.Categories.Count == 0)
            {
                // The category-name slot of the message gets the text Array is Empty.
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + String.Format(kRosterWrongSize, "Array is Empty"));
            }
            else
            {
                int commanderCount = 0;
                //We know Attributes has at least 1 Faction Category
                for (int categoryIndex = 0; categoryIndex < obj.Categories.Count; ++categoryIndex)
                {
                    // Add returns false for a name already present. The set uses the default,
                    // case-sensitive string comparison.
                    if (!mCategoryHashset.Add(obj.Categories[categoryIndex].Name))
                    {
                        return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kDupeCategory);
                    }

                    // Case is ignored here. Categories named Commander and commander are therefore
                    // not duplicates above, but both count here, giving 2 and failing below.
                    if (obj.Categories[categoryIndex].Name.ToLower() == "commander")
                    {
                        ++commanderCount;
                    }

                    if (obj.Categories[categoryIndex].Slots.Count == 0)
                    {
                        return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + String.Format(kRosterWrongSize, obj.Categories[categoryIndex].Name));
                    }

                    for (int slotIndex = 0; slotIndex < obj.Categories[categoryIndex].Slots.Count; ++slotIndex)
                    {
                        int rosterCount = obj.Categories[categoryIndex].Slots[slotIndex].Items.Count;

                        if (rosterCount <= 0)
                        {
                            // The slot is reported by its zero-based index within the category.
                            return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + String.Format(kEmptyItems, slotIndex, obj.Categories[categoryIndex].Name));
                        }
                    }
                }

                // Zero commander categories pass; only a count above one fails.
                if (commanderCount > 1)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + String.Format(kCommanderSlotCount, obj.Categories.Count));
                }

                return ValidationResult.Passed;
            }
        }
   }
}
