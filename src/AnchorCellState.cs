/*
 * Holds the list of payloads occupying one anchor cell and gives that list value equality. The
 * IEquatable Equals, the object Equals, == and != all go through the shared sDefaultComparer. The
 * comparer treats two states as equal when both collections are null, or when both hold equal
 * payloads at every index. The hash chains each payload's Entity hash onto a fixed seed in index
 * order.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Checksumming;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Core.Pooling.Tracking;

namespace Carbon.Simulation
{
    /// <summary>
    /// AnchorCellState is the structure that holds a list of entities occupying an anchor cell.
    /// </summary>
    public struct AnchorCellState<TEntity> : System.IEquatable<AnchorCellState<TEntity>>
        where TEntity : EntityType
    {
        /// <summary>
        /// The collection is stored by reference, so changes made through it after construction
        /// show up in this state's equality and hash.
        /// </summary>
        public Collection<AnchorCellPayload<TEntity>> AnchorCellPayloadCollection { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AnchorCellState(Collection<AnchorCellPayload<TEntity>> collection)
        {
            AnchorCellPayloadCollection = collection;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static AnchorCellState()
        {
            // kDefaultValue holds a null collection, the same as
            // default(AnchorCellState<TEntity>), so the comparer treats the two as equal. Static
            // field initializers run before this body, so sDefaultComparer is already set when
            // this line runs.
            kDefaultValue = new AnchorCellState<TEntity>(null);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(AnchorCellState<TEntity> other)
        {
            return sDefaultComparer.Equals(this, other);
        }
        
        public static readonly AnchorCellState<TEntity> kDefaultValue;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // A boxed value of any other type, or null, fails the type test and returns false
            // before the comparer is reached.
            return (obj is AnchorCellState<TEntity> && this == (AnchorCellState<TEntity>) obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return sDefaultComparer.GetHashCode(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(AnchorCellState<TEntity> lhs, AnchorCellState<TEntity> rhs)
        {
            return sDefaultComparer.Equals(lhs, rhs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(AnchorCellState<TEntity> lhs, AnchorCellState<TEntity> rhs)
        {
            return !sDefaultComparer.Equals(lhs, rhs);
        }

        public static readonly System.Collections.Generic.IEqualityComparer<AnchorCellState<TEntity>> sDefaultComparer = new AnchorCellComparer();

        private class AnchorCellComparer : IEqualityComparer<AnchorCellState<TEntity>>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Equals(AnchorCellState<TEntity> x, AnchorCellState<TEntity> y)
            {
                // Two null collections are equal, but a null and a non-null collection never are.
                // An empty collection differs from null here even though both hash to the seed.
                if (x.AnchorCellPayloadCollection != null)
                {
                    if (y.AnchorCellPayloadCollection != null)
                    {
                        // Differing counts end the check before any element is read, so the index
                        // loop below never runs past either collection.
                        if (x.AnchorCellPayloadCollection.Count != y.AnchorCellPayloadCollection.Count)
                        {
                            return false;
                        }

                        for (int i = 0, count = x.AnchorCellPayloadCollection.Count; i < count; i++)
                        {
                            // Payloads are compared with their own != operator at matching
                            // indices, so the same payloads in a different order are unequal.
                            if (x.AnchorCellPayloadCollection[i] != y.AnchorCellPayloadCollection[i])
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (y.AnchorCellPayloadCollection != null)
                {
                    return false;
                }

                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public int GetHashCode(AnchorCellState<TEntity> obj)
            {
                // Example: payloads A then B give Compute(B.Entity hash, Compute(A.Entity hash,
                // seed)). A null or empty collection returns the seed unchanged. Only each
                // payload's Entity feeds the hash.
                var hash = StableChecksumComputer.kSeed;
                if (obj.AnchorCellPayloadCollection != null)
                {
                    for (int i=0, count=obj.AnchorCellPayloadCollection.Count; i<count; i++)
                    {
                        hash = Checksum32.Compute(obj.AnchorCellPayloadCollection[i].Entity.GetHashCode(), hash);
                    }
                }

                return hash;
            }
        }
    }
}
