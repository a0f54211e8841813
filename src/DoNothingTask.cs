using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The tasks the AI's task board hands out: doing nothing, calling off a rally, gathering a
    /// defence force, garrisoning, using an ability.
    /// </summary>
    public sealed class DoNothingTask : Task<DoNothingTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return true;
        }
    }
}
