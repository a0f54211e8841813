using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Helper class that aggregates AggregateStatEntry collections and calculates
    /// the aggregate total value for whatever specified seed value is needed by calling class.
    /// </summary>
    public partial class AggregateStatCalculator
    {
        /// <summary>
        /// Combine two normalized AggregateStat values (be normalized or it will break all relationships in logic) 
        /// into the first argument, returning the value to show current state.
        /// </summary>
        /// <param name="lhs">First AggregateStat value to modify.</param>
        /// <param name="rhs">Second AggregateStat value to use when trying to modify.</param>
        /// <param name="rhsWeight">Specified weight of the rhs value determining how large/small the change should be.</param>
        /// <param name="operation">Operation to perform upon the first (lhs) AggregateStat value.</param>
        /// <returns>Calculated value using the modification operation.</returns>
        public Real Combine(
            Real lhs,
            Real rhs,
            Real rhsWeight,
            ModificationOperation operation)
        {
            // The right-hand value is scaled by its weight before any operation, so every
            // operation receives the same weighted amount.
            Real normalizedRhs = GetNormalizedRhs(rhs, rhsWeight);

            // An operation that matches none of the four branches leaves lhs unchanged.
            if (operation == ModificationOperation.Addition)
            {
                lhs = lhs + normalizedRhs;
            }
            else if (operation == ModificationOperation.Subtraction)
            {
                lhs = lhs - normalizedRhs;
            }
            else if (operation == ModificationOperation.Multiplication)
            {
                lhs = lhs * normalizedRhs;
            }
            else if (operation == ModificationOperation.Division)
            {
                // Division uses the weighted value as divisor; a zero result there is not guarded.
                lhs = lhs / normalizedRhs;
            }

            return lhs;
        }

        /// <summary>
        /// Calculate an aggregate statistic based off entries and a default seed value provided by calling
        /// code.
        /// </summary>
        /// <param name="stats">Stats to utilize.</param>
        /// <param name="defaultValue">Default value to use as a starting seed value when not updated by entries.</param>
        /// <returns>Aggregated statistic value.</returns>
        public Real Calculate(
            Collection<AggregateStatEntry> stats,
            Real defaultValue)
        {
            // Entries apply in collection order, and order matters once multiplication or division
            // mixes with addition: seed 1, +2 then *3 gives 9, while *3 then +2 gives 5.
            Real value = defaultValue;

            // An empty collection returns the default value unchanged.
            for (int i = 0; i < stats.Count; ++i)
            {
                AggregateStatEntry entry = stats[i];
                value = Combine(value, entry.StatRuntime.GetValue(), entry.Attributes.Weight, entry.Attributes.Operation);
            }

            return value;
        }

        /// <summary>
        /// Calculate an aggregate statistic based off entries and a default seed value provided by calling
        /// code for a specific player, from each entry's value for the playerSlotIndex specified.
        /// </summary>
        /// <param name="stats">Stats to utilize.</param>
        /// <param name="playerSlotIndex">Player slot index.</param>
        /// <param name="defaultValue">Default value to use as a starting seed value when not updated by entries.</param>
        /// <returns>Aggregated statistic value for the player.</returns>
        public Real CalculateForPlayer(
            Collection<AggregateStatEntry> stats,
            int playerSlotIndex,
            Real defaultValue)
        {
            Real value = defaultValue;

            for (int i = 0; i < stats.Count; ++i)
            {
                AggregateStatEntry entry = stats[i];
                Real contribution = entry.StatRuntime.GetValueForPlayer(playerSlotIndex);
                value = Combine(value, contribution, entry.Attributes.Weight, entry.Attributes.Operation);
            }

            return value;
        }

        private static Real GetNormalizedRhs(Real rhs, Real rhsWeight)
        {
            return rhs * rhsWeight;
        }
    }
}
