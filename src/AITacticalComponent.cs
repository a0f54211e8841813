using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation {
    public sealed class AITacticalComponent : PooledComponentBase<Sim, AITacticalComponent>
    {
        #region Fields

        // Tactical AI information
        public AITacticalAttributes Attributes;

        public int AttackWaveTier;

        public int AttackWaveTierCount;

        public AttackWave Wave;

        #endregion

        #region PooledComponentBase

        /// <summary>
        /// Every field is reset on release, so a reused component starts with no wave or tier
        /// state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Data
            Attributes = default;
            AttackWaveTier = default;
            AttackWaveTierCount = default;

            // Tactical AI State
            Wave = default;
        }

        #endregion
    }
}
