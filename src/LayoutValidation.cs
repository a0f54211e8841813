/*
 * Counts size mismatches in an immutable value, one comparison at a time, and throws when the
 * count is not zero. Each check returns a new value, so callers must chain calls or keep each
 * result. For example, new LayoutValidation(0).ValidateEqual(4, 4).ValidateEqual(8, 12).Assert()
 * throws "1 size checks failed."
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    public readonly struct LayoutValidation
    {
        /// <summary>
        /// A default-constructed value starts with zero mismatches.
        /// </summary>
        private readonly int mMismatches;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LayoutValidation(int mismatches)
        {
            mMismatches = mismatches;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LayoutValidation ValidateEqual(int expected, int actual)
        {
            // The struct is readonly, so the count can only grow through this returned copy;
            // discarding the result loses the check.
            return new LayoutValidation(mMismatches + (expected == actual ? 0 : 1));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Assert()
        {
            if (mMismatches != 0)
            {
                throw new System.InvalidOperationException(mMismatches + " size checks failed.");
            }
        }
    }
}
