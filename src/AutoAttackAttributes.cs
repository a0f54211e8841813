using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The kinds of attributes an ability order changes on its caster: its automatic attack, or an
    /// ability it activated.
    /// </summary>
    public sealed class AutoAttackAttributes
    {
    }
}
