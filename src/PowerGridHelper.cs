/*
 * Power grid queries over a list of commanders, plus a check that turns a requirement type into an
 * inside or outside test.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;

namespace Carbon.Simulation
{
    public static class PowerGridHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsCellInsidePowerGrid(GridCellID cellID, Collection<Entity<Sim>> commandersToCheck)
        {
            // Returns true at the first commander whose PoweredCells value for the cell is above
            // zero. Commanders without a PowerGridComponent are skipped, and an empty list gives
            // false.
            for(var i = 0; i < commandersToCheck.Count; i++)
            {
                var entity = commandersToCheck[i];
                var powerGridComponent = entity.GetComponent<PowerGridComponent>();
                if(powerGridComponent == null)
                    continue;

                // A value of 0 counts as unpowered.
                if(powerGridComponent.PoweredCells.GetValue(cellID) > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only the two inside types ask for the inside check. Every other value means the outside
        /// check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ShouldCheckInsidePowerGrid(PowerGridRequirementType validationType)
        {
            return validationType == PowerGridRequirementType.OwnerPositionInside || validationType == PowerGridRequirementType.TargetPositionInside;
        }
    }
}
