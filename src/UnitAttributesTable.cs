using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The unit attributes of each entity prototype; a prototype without an entry reads the default
    /// (no radius).
    /// </summary>
    public sealed class UnitAttributesTable
    {
        private readonly Dictionary<int, UnitAttributes> mEntries = new Dictionary<int, UnitAttributes>();

        public UnitAttributes this[int prototypeID]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mEntries.TryGetValue(prototypeID, out UnitAttributes attributes) ? attributes : UnitAttributes.Default; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mEntries[prototypeID] = value; }
        }
    }
}
