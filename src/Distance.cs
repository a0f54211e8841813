/*
 * A read-only wrapper around an int that converts implicitly to and from int and explicitly to
 * Real.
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

    /// <summary>
    /// A count of entities, as the AI's army production reads the entity tracker.
    /// </summary>
    public readonly struct Distance
    {
        public static readonly Distance Zero = new Distance(0);

        public readonly int Value;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Distance(int value)
        {
            Value = value;
        }

        /// <summary>
        /// The two implicit conversions make Distance and int interchangeable, so 3 + Distance.Zero
        /// is plain int arithmetic giving 3.
        /// </summary>
        public static implicit operator Distance(int value) => new Distance(value);

        public static implicit operator int(Distance distance) => distance.Value;

        /// <summary>
        /// The conversion is explicit and goes through the Real(int) constructor with the stored
        /// value.
        /// </summary>
        public static explicit operator Real(Distance distance) => new Real(distance.Value);
    }
}
