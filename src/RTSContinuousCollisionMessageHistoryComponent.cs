/*
 * Keeps an entity's recent continuous-collision records grouped by simulation frame. The
 * dictionary maps each frame number to an entry collection keyed by the colliding entity, so the
 * records within a frame are looked up by entity. Releasing the component resets the dictionary.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public sealed class RTSContinuousCollisionMessageHistoryComponent : PooledComponentBase<Sim, RTSContinuousCollisionMessageHistoryComponent>
    {
        public const int kMaxCollisionHistoryFrames = 2;
        
        public Dictionary<SimFrameNumber, RTSContinuousCollisionMessageHistoryEntry> CollisionHistory;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            SimulationUtility.ResetUnseededDictionary(ref CollisionHistory);
        }
    }
    
    public sealed class RTSContinuousCollisionMessageHistoryEntry : KeyedCollection<Entity<Sim>, RTSContinuousCollisionData>
    {
        /// <summary>
        /// Keys each record by its Entity field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Entity<Sim> GetKeyForItem(RTSContinuousCollisionData item)
        {
            return item.Entity;
        }
    }
}
