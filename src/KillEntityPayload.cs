/*
 * Carries the three entities involved in a kill: the killed entity, the killer, and the killer's
 * commander. The fields are readonly and are set only by the constructor. Equality and hashing use
 * all three fields, so two payloads compare by value.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public struct KillEntityPayload : IEquatable<KillEntityPayload>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public KillEntityPayload(Entity<Sim> killedEntity, Entity<Sim> killingEntity, Entity<Sim> killingEntityCommander)
        {
            KilledEntity = killedEntity;
            KillingEntity = killingEntity;
            KillingEntityCommander = killingEntityCommander;
        }
        
        public readonly Entity<Sim> KilledEntity;
        public readonly Entity<Sim> KillingEntity;
        public readonly Entity<Sim> KillingEntityCommander;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(KillEntityPayload other)
        {
            // Each pair goes through the static object.Equals, so two null fields count as equal,
            // while a null on only one side counts as unequal.
            return Equals(KilledEntity, other.KilledEntity) && Equals(KillingEntity, other.KillingEntity) && Equals(KillingEntityCommander, other.KillingEntityCommander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is KillEntityPayload && Equals((KillEntityPayload)obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            unchecked
            {
                // The fields are folded in order by multiplying by 397 and XOR-ing the next hash,
                // wrapping on overflow, and a null field adds 0. For example, with hashes 1, 2 and
                // 3: (1*397)^2 is 399, 399*397 is 158403, and 158403^3 gives 158400.
                int hashCode = KilledEntity != null ? KilledEntity.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (KillingEntity != null ? KillingEntity.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (KillingEntityCommander != null ? KillingEntityCommander.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
