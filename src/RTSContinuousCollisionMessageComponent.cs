/*
 * Holds, on an entity, a list of continuous-collision records, each naming the other entity and
 * the two times at which contact begins and ends. Records can be ordered by entry time through a
 * shared comparer and are compared for equality field by field. Releasing the component to the
 * pool resets its collection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public sealed class RTSContinuousCollisionMessageComponent : PooledComponentBase<Sim, RTSContinuousCollisionMessageComponent>
    {
        public const int kMaxCollisionMessagesPerFrame = 16;
        
        public Collection<RTSContinuousCollisionData> Collisions;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            SimulationUtility.ResetCollection(ref Collisions);
        }
    }
    
    public struct RTSContinuousCollisionData : IEquatable<RTSContinuousCollisionData>
    {
        /// <summary>
        /// Orders records by ascending TimeOfCollisionEnterNormalized, so a record entering at 0.25
        /// sorts before one entering at 0.5. Equal entry times compare as 0, regardless of exit
        /// time or entity.
        /// </summary>
        public static readonly IComparer<RTSContinuousCollisionData> CollisionByEntryTime = Comparer<RTSContinuousCollisionData>.Create(CompareCollisionByEntryTime);
        
        public readonly Entity<Sim> Entity;
        public readonly Real TimeOfCollisionEnterNormalized;
        public readonly Real TimeOfCollisionExitNormalized;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTSContinuousCollisionData(Entity<Sim> entity, Real timeOfCollisionEnterNormalized, Real timeOfCollisionExitNormalized)
        {
            Entity = entity;
            TimeOfCollisionEnterNormalized = timeOfCollisionEnterNormalized;
            TimeOfCollisionExitNormalized = timeOfCollisionExitNormalized;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CompareCollisionByEntryTime(RTSContinuousCollisionData a, RTSContinuousCollisionData b)
        {
            return a.TimeOfCollisionEnterNormalized.CompareTo(b.TimeOfCollisionEnterNormalized);
        }
        
        /// <summary>
        /// Two records are equal only when the entity, the entry time and the exit time all match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(RTSContinuousCollisionData other)
        {
            return Entity.Equals(other.Entity) && TimeOfCollisionEnterNormalized.Equals(other.TimeOfCollisionEnterNormalized) && TimeOfCollisionExitNormalized.Equals(other.TimeOfCollisionExitNormalized);
        }
    }
}
