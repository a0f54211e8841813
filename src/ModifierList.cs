/*
 * Records the modifier types applied to an owner. Each call adds the given type, and a null type
 * is skipped.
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

    public sealed class ModifierList
    {
        public readonly Collection<object> Applied = new Collection<object>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ApplyModifier(object modifierType, ModifierArguments arguments, object context, int index)
        {
            if (modifierType != null)
            {
                Applied.Add(modifierType);
            }
        }
    }
}
