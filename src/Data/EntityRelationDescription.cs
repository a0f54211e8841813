using System;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// A short chain of relation steps walked from a subject entity to the entity a check or an
    /// action really applies to. Every slot is walked; SubjectEntity and NonRelative leave the
    /// current entity as it is, so RelationSelf (all slots SubjectEntity) is the subject itself.
    /// </summary>
    public struct EntityRelationDescription : IEquatable<EntityRelationDescription>
    {
        public const int kMaxSlots = 2;

        public static readonly EntityRelationDescription RelationSelf =
            new EntityRelationDescription(EntityRelationType.SubjectEntity, EntityRelationType.SubjectEntity);

        private readonly EntityRelation mFirst;
        private readonly EntityRelation mSecond;

        public EntityRelationDescription(EntityRelationType first, EntityRelationType second)
        {
            mFirst = new EntityRelation(first);
            mSecond = new EntityRelation(second);
        }

        public EntityRelation this[int index]
        {
            get { return index == 0 ? mFirst : mSecond; }
        }

        public bool Equals(EntityRelationDescription other)
        {
            return mFirst.Type == other.mFirst.Type && mSecond.Type == other.mSecond.Type;
        }

        public override bool Equals(object obj)
        {
            return obj is EntityRelationDescription other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ((int)mFirst.Type * 31) + (int)mSecond.Type;
        }

        public static bool operator ==(EntityRelationDescription lhs, EntityRelationDescription rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(EntityRelationDescription lhs, EntityRelationDescription rhs)
        {
            return !lhs.Equals(rhs);
        }
    }

    /// <summary>
    /// One step of an EntityRelationDescription.
    /// </summary>
    public struct EntityRelation
    {
        public readonly EntityRelationType Type;

        public EntityRelation(EntityRelationType type)
        {
            Type = type;
        }
    }

    /// <summary>
    /// SubjectEntity is 0, so an unset description is RelationSelf and retargets nothing
    /// (the retargeting is optional data).
    /// </summary>
    public enum EntityRelationType
    {
        SubjectEntity = 0,
        NonRelative,
        AttackWeaponOwner,
        Invalid
    }
}
