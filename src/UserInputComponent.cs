using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Who commands a unit by hand, if a person does.
    /// </summary>
    public sealed class UserInputComponent
    {
        public Entity<Sim> ControlledBy;
    }
}
