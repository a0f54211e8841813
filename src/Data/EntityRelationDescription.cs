using System;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// How to walk from a subject entity to a related one: up to kMaxSlots relation steps, taken
    /// in order. The default value (every slot SubjectEntity) is RelationSelf and leaves the
    /// subject unchanged.
    /// </summary>
    public readonly struct EntityRelationDescription : IEquatable<EntityRelationDescription>
    {
        public const int kMaxSlots = 4;

        public static readonly EntityRelationDescription RelationSelf = default;

        private readonly EntityRelationType[] mSlots;

        public EntityRelation this[int index]
        {
            get
            {
                return new EntityRelation(mSlots != null && index < mSlots.Length ? mSlots[index] : EntityRelationType.SubjectEntity);
            }
        }

        public bool Equals(EntityRelationDescription other)
        {
            for (int i = 0; i < kMaxSlots; ++i)
            {
                if (this[i].Type != other[i].Type)
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is EntityRelationDescription other && Equals(other);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            for (int i = 0; i < kMaxSlots; ++i)
            {
                hash = hash * 31 + (int)this[i].Type;
            }
            return hash;
        }

        public static bool operator ==(EntityRelationDescription a, EntityRelationDescription b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(EntityRelationDescription a, EntityRelationDescription b)
        {
            return !a.Equals(b);
        }
    }

    /// <summary>
    /// One step of an EntityRelationDescription.
    /// </summary>
    public readonly struct EntityRelation
    {
        public readonly EntityRelationType Type;

        public EntityRelation(EntityRelationType type)
        {
            Type = type;
        }
    }
}
