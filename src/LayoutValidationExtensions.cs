using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    /// <summary>
    /// Checks of sizes the infrastructure processor makes before it runs: a mismatch stops it.
    /// </summary>
    public static class LayoutValidationExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static LayoutValidation ValidateEqual(this SimRequirementValidator validator, int expected, int actual)
        {
            return new LayoutValidation(0).ValidateEqual(expected, actual);
        }
    }
}
