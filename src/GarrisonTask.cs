/*
 * Defines a garrison task that needs no setup and always passes validation, whatever context it
 * gets.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class GarrisonTask : Task<GarrisonTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return true;
        }
    }
}
