/*
 * Pooled per-commander fog-of-war data: the entities the commander shares vision with, and one
 * record per attacker, both found by linear scans. Releasing the instance to the pool empties both
 * lists, while Reset empties only the vision list.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class CommanderFogOfWarComponent : PooledComponentBase<Sim, CommanderFogOfWarComponent>
    {
        #region public const
        /// <summary>
        /// Initial capacities; both collections grow beyond them if needed.
        /// </summary>
        private const int kVisionReceiversCapacity = 8;
        private const int kAttackRecordsCapacity = 2400;
        #endregion
        #region public members
        //Entitys the the Fog Of War owner can see or spot
        public readonly Collection<Entity<Sim>> VisionReceivers = new Collection<Entity<Sim>>(kVisionReceiversCapacity);

        //Entities that have spotted the owner
        public readonly Collection<AttackRecord> AttackRecords = new Collection<AttackRecord>(kAttackRecordsCapacity);
        #endregion
        #region public methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            VisionReceivers.Clear();
            AttackRecords.Clear();
        }
        /// <summary>
        /// Back to the start: the owner shares its vision with nobody until it is configured again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            // AttackRecords are kept across a Reset.
            VisionReceivers.Clear();
        }
        /// <summary>
        /// Linear scan comparing with ==; an empty list returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SharesVisionWith(Entity<Sim> entity)
        {
            foreach (Entity<Sim> vision in VisionReceivers)
            {
                if (vision == entity)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Returns the first record whose attacker matches, or null when none does, so a caller
        /// must check for null before using the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AttackRecord FindExistingRecordFromAttacker(Entity<Sim> attacker)
        {
            foreach (AttackRecord record in AttackRecords)
            {
                if (record.Attacker == attacker)
                    return record;
            }

            return null;
        }
        #endregion
    }
}
