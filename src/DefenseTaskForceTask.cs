/*
 * A task with no state of its own whose Validate always returns true and ignores its context, so
 * it never fails validation.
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
    public sealed class DefenseTaskForceTask : Task<DefenseTaskForceTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return true;
        }
    }
}
