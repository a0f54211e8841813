/*
 * Holds an ability for a task and accepts the task only after Initialize has stored a non-null
 * ability.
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
    public sealed class ExecuteAbilityTask : Task<ExecuteAbilityTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(AbilityAttributes ability)
        {
            Ability = ability;
        }

        /// <summary>
        /// Validation ignores the context and fails only while no ability is stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return Ability != null;
        }
    }
}
