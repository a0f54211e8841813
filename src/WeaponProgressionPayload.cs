using System;

using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    /// <summary>
    /// Weapon figures after modifiers are applied; every time field is in the same unit as
    /// Frequency's "per second".
    /// </summary>
    public struct WeaponProgressionPayload
    {
        public Carbon.Core.Numerics.Q64.Real DamagePerHit;      // Raw damage output per shot; this value is the output after modifiers and bonuses
        /// <summary>
        /// Frequency is an int, so firing rates below one shot per second cannot be represented
        /// here.
        /// </summary>
        public int                                 Frequency;          // Number of times the weapon can fire per second
        public int                                 ShotsPerBurst;
        public Carbon.Core.Numerics.Q64.Real BurstTime;          // Length of time the weapon is able to fire per burst 
        public Carbon.Core.Numerics.Q64.Real CooldownTime;          // Length of time before weapon can fire again
        public Carbon.Core.Numerics.Q64.Real WindupTime;            // Length of time it takes for the weapon to begin firing
        public Carbon.Core.Numerics.Q64.Real ReloadTime;            // Length of time in between clips
        public Carbon.Core.Numerics.Q64.Real Range;                 // Maximum distance the weapon is capable of applying damage
        public Carbon.Core.Numerics.Q64.Real DamagePerSecond;       // AKA Burst rate
    }
}
