// Stands in for the absent engine: a running FNV-1a hash for checksums of simulation state.
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Utility
{
    public static class HashHelper
    {
        public static int Init()
        {
            return Checksum.MakeInitializedChecksum();
        }

        public static int Hash(int hash, int value)
        {
            Checksum checksum = hash;
            checksum.Add(value);
            return checksum;
        }

        public static int Hash<TEntity>(int hash, Entity<TEntity> entity) where TEntity : EntityType
        {
            return Hash(hash, entity.GetChecksum());
        }

        public static int Hash(int hash, Vector3 value)
        {
            return Hash(hash, value.GetChecksum());
        }
    }
}
