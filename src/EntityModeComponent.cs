/*
 * Pooled per-entity component holding the entity's mode attributes, the time spent in its current
 * mode and the on-enter action for each mode. Reserve fills in the attributes, release clears all
 * of it, and GetChecksum hashes time and mode together.
 */
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class EntityModeComponent : EntityModeComponentBase<Sim, EntityModeComponent>
    {
        public EntityModeAttributes Attributes;
        public Real ElapsedTimeInMode;

        public readonly Dictionary<EntityMode, StatelessEventTriggerActionRecord> OnEnterActionRecordCollection = new Dictionary<EntityMode, StatelessEventTriggerActionRecord>();

        #region Creation

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityModeComponent Reserve(EntityModeAttributes attributes)
        {
            EntityModeComponent component = Reserve();
            component.Attributes = attributes;
            return component;
        }

        #endregion

        #region Pooled Object Handling        

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();
            Attributes = null;
            ElapsedTimeInMode = 0;
            // Clearing the dictionary lets a reused component start without the actions of its
            // previous entity.
            OnEnterActionRecordCollection.Clear();
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // Scaling by 1000 before taking the integer value keeps three decimal places in the
            // hash, so an elapsed time of 2.5 hashes as 2500.
            int hash = (ElapsedTimeInMode * 1000).IntegerValue;
            hash = CarbonHash.Combine(hash, (int)EntityMode);
            return hash;
        }
    }
}
