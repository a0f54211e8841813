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
    /// The damage an entity took, by the resource of its source, and the damage already counted.
    /// </summary>
    public sealed class DamageHistoryComponent
    {
        public readonly Dictionary<InventoryAttributes, Real> CalculatedDamage = new Dictionary<InventoryAttributes, Real>();
        private readonly Dictionary<InventoryAttributes, Real> mTimeSinceDamage = new Dictionary<InventoryAttributes, Real>();

        /// <summary>
        /// The time since the source last damaged the entity (never: the largest time).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real GetDamageTakenFromSource(InventoryAttributes source)
        {
            return source != null && mTimeSinceDamage.TryGetValue(source, out Real time) ? time : Real.MaxValue;
        }
    }
}
