/*
 * Holds one group of power-up locations together with the group's current state, the time spent in
 * it, a reuse flag and a set used as the mandatory tracker. Release hands back each instance and
 * the state before clearing the lists, and the checksum folds in the time, the flag and the
 * current state.
 */
using Carbon.Core.Collections;
using Carbon.Core.Pooling;
using Carbon.Core.Repository;
using Carbon.Simulation.Analytics;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    [PooledType]
    public sealed class PowerUpGroup : IReleasable
    {
        public readonly Collection<PowerUpInstance> InstanceCollection = new Collection<PowerUpInstance>();
        /// <summary>
        /// Set through BasePowerUpGroupState.ChangeState; null until a state is entered.
        /// </summary>
        public BasePowerUpGroupState CurrentState = null;
        /// <summary>
        /// Zeroed by a state's Enter and increased by its TickState.
        /// </summary>
        public Real TimeSpendInState = Real.Zero;
        public bool ReuseAfterPickup = false;
        public readonly SELRENEXHashSet<PowerUpInstance> MandatoryTracker = new SELRENEXHashSet<PowerUpInstance>(SELRENEXHashSet<PowerUpInstance>.kDefaultCapacity);

        #region IReleasable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Instances are released before the list is cleared, so each one is reset while still
            // reachable.
            for(int i=0; i< InstanceCollection.Count; ++i)
            {
                InstanceCollection[i].Release();
            }

            if (!ReferenceEquals(CurrentState, null))
            {
                CurrentState.Release();
                CurrentState = null;
            }
            InstanceCollection.Clear();

            ReuseAfterPickup = false;

            TimeSpendInState = Real.Zero;

            MandatoryTracker.Clear();
        }
        #endregion

        #region IChecksumable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            unchecked
            {
                // Locations and the tracker are not included; unchecked lets the sum wrap.
                int ret = GetType().Name.GetHashCode()
                    + TimeSpendInState.GetChecksum()
                    + (ReuseAfterPickup ? 1 : 0)
                ;
                if (!ReferenceEquals(CurrentState, null))
                {
                    ret += CurrentState.GetChecksum();
                }
                return ret;
            }
        }
        #endregion
    }
}
