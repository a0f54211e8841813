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
    /// The kinds of attributes that changed on an entity (told when the change is made) and those
    /// registered for the frame's consistency check.
    /// </summary>
    public sealed class AttributeChangesComponent
    {
        public readonly Collection<Type> Changed = new Collection<Type>();
        public readonly Collection<Type> Registered = new Collection<Type>();
    }
}
