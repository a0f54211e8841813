/*
 * A target is an immutable value that aims at nothing, at an entity, or at a world position with
 * an optional offset, and its flags record which. Apart from the public copy constructor, the
 * constructors are private, so targets come from None, the Create methods or Read; the entity
 * constructors reject Entity.None. TargetPosition resolves the point on every read, looking up an
 * entity's base position through EntityProvider and adding the offset. Equals, GetHashCode and
 * GetChecksum use the same four fields. Write and Read store a flags byte followed by only the
 * fields it names. ConvertTarget re-keys an entity target into another entity type through an
 * EntityMap.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.Q64.Fixed;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Debugging;

namespace Carbon.Simulation
{
    public struct Target<TEntity> : IEquatable<Target<TEntity>> where TEntity : EntityType
    {
        /// <summary>
        /// Flags None with zero fields: TargetIsValid is false, Type is None, and TargetPosition
        /// and TargetEntity throw.
        /// </summary>
        public static readonly Target<TEntity> None = new Target<TEntity>(TargetFlags.None);

        readonly Entity<TEntity> mTargetEntity;
        readonly Vector3 mTargetPosition;
        readonly Vector3 mTargetOffset;

        /// <summary>
        /// Holds HasTargetEntity, HasTargetPosition and HasTargetOffset. A valid target has exactly
        /// one of the first two, and an entity target never has the third.
        /// </summary>
        readonly TargetFlags mFlags;

        [MethodImpl(MethodImplOptions.NoInlining)]
        Target(TargetFlags flags)
        {
            mTargetEntity = Entity<TEntity>.None;
            mTargetPosition = Vector3.Zero;
            mTargetOffset = Vector3.Zero;
            mFlags = flags;
        }

        /// <summary>
        /// Only entity targets carry over; a position target becomes None rather than a position in
        /// the new type. The mapped entity goes through the private ConvertTarget, so if Map yields
        /// Entity.None the constructor throws ArgumentException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Target<TEntity2> ConvertTarget<TEntity2>(EntityMap<TEntity, TEntity2> entityMap)
            where TEntity2 : EntityType
        {
            var useTargetEntity = UseTargetEntity;

            return useTargetEntity ? ConvertTarget(entityMap.Map(TargetEntity)) : Target<TEntity2>.None;
        }

        /// <summary>
        /// Returns false and None both for a position target and for an entity the map does not
        /// hold, so false does not tell the two apart.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryConvertTarget<TEntity2>(
            EntityMap<TEntity, TEntity2> entityMap,
            out Target<TEntity2> target)
            where TEntity2 : EntityType
        {
            if (UseTargetEntity)
            {
                if (entityMap.TryMap(TargetEntity, out Entity<TEntity2> targetConvertedEntity))
                {
                    target = ConvertTarget(targetConvertedEntity);

                    return true;
                }
            }

            target = Target<TEntity2>.None;

            return false;
        }

        /// <summary>
        /// Maps in the other direction with TryMapBackwards. An unmapped entity or a position
        /// target gives None instead of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Target<TEntity2> ConvertTarget<TEntity2>(EntityMap<TEntity2, TEntity> entityMap)
            where TEntity2 : EntityType
        {
            if (UseTargetEntity)
            {
                return entityMap.TryMapBackwards(TargetEntity, out Entity<TEntity2> targetConvertedEntity) ?
                    ConvertTarget(targetConvertedEntity) : Target<TEntity2>.None;
            }

            return Target<TEntity2>.None;
        }

        /// <summary>
        /// Reverse-direction form: true only when an entity target's entity is found by
        /// TryMapBackwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryConvertTarget<TEntity2>(
            EntityMap<TEntity2, TEntity> entityMap,
            out Target<TEntity2> target)
            where TEntity2 : EntityType
        {
            if (UseTargetEntity)
            {
                if (entityMap.TryMapBackwards(TargetEntity, out Entity<TEntity2> targetConvertedEntity))
                {
                    target = ConvertTarget(targetConvertedEntity);

                    return true;
                }
            }

            target = Target<TEntity2>.None;

            return false;
        }

        /// <summary>
        /// Keeps this target's offset on the converted entity. mTargetOffset is read directly
        /// because the TargetOffset getter throws for entity targets, whose flags lack
        /// HasTargetOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        Target<TEntity2> ConvertTarget<TEntity2>(Entity<TEntity2> convertedEntity)
            where TEntity2 : EntityType
        {
            if (UseTargetEntity)
            {
                return new Target<TEntity2>(convertedEntity, mTargetOffset);
            }

            return Target<TEntity2>.None;
        }

        /// <summary>
        /// What the target aims at: an entity, a position or nothing.
        /// </summary>
        public Data.TargetType Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return UseTargetEntity ? Data.TargetType.Entity : (mFlags.HasFlag(TargetFlags.HasTargetPosition) ? Data.TargetType.Position : Data.TargetType.None); }
        }

        /// <summary>
        /// The points of the target's area: the target position (with its offset), or the target
        /// entity's position, facing the entity's heading.
        /// </summary>
        public TargetAreaPoint[] TargetArea
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (UseTargetEntity)
                {
                    // The type test succeeds only when TEntity is Sim; for any other TEntity a
                    // default entity is used instead.
                    Entity<Sim> entity = mTargetEntity is Entity<Sim> simEntity ? simEntity : default;
                    if (!entity.TryGetComponent(out PositionComponent position))
                    {
                        return System.Array.Empty<TargetAreaPoint>();
                    }
                    // An entity without an OrientationComponent gets the default heading.
                    AngleRadians heading = entity.TryGetComponent(out OrientationComponent orientation) ? new AngleRadians(orientation.Orientation2.Angle) : default;
                    // Only X and Z of the offset are added to the entity's ground position, so
                    // offset (2, 5, -1) on an entity at (10, 4) gives (12, 3).
                    return new[] { new TargetAreaPoint(position.Position2 + new Vector2(mTargetOffset.X, mTargetOffset.Z), heading) };
                }
                if (mFlags.HasFlag(TargetFlags.HasTargetPosition))
                {
                    // Height is dropped: position (3, 9, 4) with offset (1, 0, 1) gives (4, 5),
                    // facing the default heading.
                    return new[] { new TargetAreaPoint(new Vector2(mTargetPosition.X + mTargetOffset.X, mTargetPosition.Z + mTargetOffset.Z), default) };
                }
                return System.Array.Empty<TargetAreaPoint>();
            }
        }

        /// <summary>
        /// A copy of the target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Target(Target<TEntity> target)
        {
            // Whole-struct assignment copies all four fields at once.
            this = target;
        }

        /// <summary>
        /// Throws unless HasTargetEntity is set, so test UseTargetEntity or Type before reading it.
        /// </summary>
        public Entity<TEntity> TargetEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!mFlags.HasFlag(TargetFlags.HasTargetEntity))
                {
                    throw new Exception("Attempting to get target entity for the target, but target entity isn't specified.");
                }

                return mTargetEntity;
            }
        }

        /// <summary>
        /// An entity's position is looked up on every read, so the value follows a moving entity.
        /// The offset is added for both kinds; for a position target it is zero unless one was
        /// given.
        /// </summary>
        public Vector3 TargetPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!mFlags.HasFlag(TargetFlags.HasTargetEntity) && !mFlags.HasFlag(TargetFlags.HasTargetPosition))
                {
                    throw new Exception("Attempting to get target position for the target, but no target position is specified.");
                }

                var usingTargetEntity = UseTargetEntity;

                var absoluteTargetPosition = usingTargetEntity
                    ? EntityProvider.GetBasePosition3(mTargetEntity)
                    : mTargetPosition;

                return absoluteTargetPosition + mTargetOffset;
            }
            // Setting a position makes the target that position (an entity target gives way to it).
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this = Create(value);
            }
        }

        /// <summary>
        /// Throws for entity targets even when they hold a non-zero offset, because only position
        /// targets set HasTargetOffset; test HasTargetOffset first.
        /// </summary>
        public Vector3 TargetOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!mFlags.HasFlag(TargetFlags.HasTargetOffset))
                {
                    throw new Exception("Attempting to get target offset for the target, but no target offset is specified.");
                }

                return mTargetOffset;
            }
        }

        public bool HasTargetOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mFlags.HasFlag(TargetFlags.HasTargetOffset); }
        }

        /// <summary>
        /// False means a position target or no target at all. The assertion flags a value with both
        /// bits set.
        /// </summary>
        public bool UseTargetEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var useTargetEntity = mFlags.HasFlag(TargetFlags.HasTargetEntity);
                var useTargetPosition = mFlags.HasFlag(TargetFlags.HasTargetPosition);

                EARAssert.Condition("TargetEntity and TargetPosition cannot both be specified", !(useTargetEntity && useTargetPosition));

                return useTargetEntity;
            }
        }

        /// <summary>
        /// Exactly three flag sets pass. None, offset alone, entity with position, and entity with
        /// offset all fail.
        /// </summary>
        public bool TargetIsValid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var hasTargetEntity = mFlags.HasFlag(TargetFlags.HasTargetEntity);
                var hasTargetPosition = mFlags.HasFlag(TargetFlags.HasTargetPosition);
                var hasTargetOffset = mFlags.HasFlag(TargetFlags.HasTargetOffset);

                // Can have a target entity or a target position, but not both (and only target position can have an offset)
                return (hasTargetEntity && ((!hasTargetPosition) && !hasTargetOffset)) ||
                        ((!hasTargetEntity) && (hasTargetPosition && hasTargetOffset)) ||
                        ((!hasTargetEntity) && (hasTargetPosition && !hasTargetOffset));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        Target(Entity<TEntity> targetEntity)
            : this(targetEntity, Vector3.Zero)
        {
        }

        /// <summary>
        /// The flags are set before the None check because that check reads the TargetEntity
        /// getter, which throws unless HasTargetEntity is set. The offset is stored with no offset
        /// flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        Target(Entity<TEntity> targetEntity, Vector3 offset)
        {
            mTargetEntity = targetEntity;
            mTargetPosition = Vector3.Zero;
            mTargetOffset = offset;
            mFlags = TargetFlags.HasTargetEntity;

            if (TargetEntity == Entity<TEntity>.None)
            {
                throw new ArgumentException("Target cannot target null entity");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        Target(Vector3 targetPosition)
            : this(targetPosition, Vector3.Zero)
        {
        }

        /// <summary>
        /// The offset flag follows the value: a zero offset leaves only HasTargetPosition, so
        /// Create(p, Vector3.Zero) equals Create(p).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        Target(Vector3 targetPosition, Vector3 targetOffset)
        {
            mTargetEntity = Entity<TEntity>.None;
            mTargetPosition = targetPosition;
            mTargetOffset = targetOffset;

            var flags = TargetFlags.HasTargetPosition;

            if (targetOffset != Vector3.Zero)
            {
                flags |= TargetFlags.HasTargetOffset;
            }

            mFlags = flags;
        }

        /// <summary>
        /// A 2D position is placed on the ground plane: (x, y) becomes (x, 0, y), and the same goes
        /// for a 2D offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        Target(Vector2 targetPosition)
            : this(new Vector3(targetPosition.X, 0, targetPosition.Y), Vector3.Zero)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        Target(Vector2 targetPosition, Vector2 targetOffset)
            : this(new Vector3(targetPosition.X, 0, targetPosition.Y), new Vector3(targetOffset.X, 0, targetOffset.Y))
        {
        }

        /// <summary>
        /// Entity.None becomes None here instead of throwing. The overload with an offset passes
        /// None on to the constructor, which throws ArgumentException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<TEntity> Create(Entity<TEntity> targetEntity)
        {
            return targetEntity == Entity<TEntity>.None ? None : new Target<TEntity>(targetEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<TEntity> Create(Entity<TEntity> targetEntity, Vector3 offset)
        {
            return new Target<TEntity>(targetEntity, offset);
        }

        /// <summary>
        /// These two return Target&lt;Sim&gt; whatever TEntity is, with the same None handling as
        /// the generic pair above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<Sim> Create(Entity<Sim> targetEntity)
        {
            return targetEntity == Entity<Sim>.None ? Target<Sim>.None : new Target<Sim>(targetEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<Sim> Create(Entity<Sim> targetEntity, Vector3 offset)
        {
            return new Target<Sim>(targetEntity, offset);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<TEntity> Create(Vector3 targetPosition)
        {
            return new Target<TEntity>(targetPosition);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<TEntity> Create(Vector3 targetPosition, Vector3 targetOffset)
        {
            return new Target<TEntity>(targetPosition, targetOffset);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<TEntity> Create(Vector2 targetPosition)
        {
            return new Target<TEntity>(targetPosition);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<TEntity> Create(Vector2 targetPosition, Vector2 targetOffset)
        {
            return new Target<TEntity>(targetPosition, targetOffset);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            return obj is Target<TEntity> && Equals((Target<TEntity>)obj);
        }

        /// <summary>
        /// Combines the same four fields that Equals compares, so equal targets hash alike.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            var hashCode = EqualityHelper.InitialHashCode;

            hashCode = EqualityHelper.CombineHashCodes(hashCode, EqualityHelper.GetHashCode(mTargetEntity));
            hashCode = EqualityHelper.CombineHashCodes(hashCode, EqualityHelper.GetHashCode(mTargetPosition));
            hashCode = EqualityHelper.CombineHashCodes(hashCode, EqualityHelper.GetHashCode(mTargetOffset));
            hashCode = EqualityHelper.CombineHashCodes(hashCode, EqualityHelper.GetHashCode(mFlags));

            return hashCode;
        }

        /// <summary>
        /// Folds the same four fields that Equals compares, from their deterministic checksums.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // unchecked lets the multiply-and-add wrap instead of throwing in a checked context.
            // Worked example: entity 1, position 2, offset 3 and flags 4 give ((1*31 + 2)*31 +
            // 3)*31 + 4 = 31810.
            unchecked
            {
                int checksum = mTargetEntity.GetChecksum();
                checksum = checksum * 31 + mTargetPosition.GetChecksum();
                checksum = checksum * 31 + mTargetOffset.GetChecksum();
                return checksum * 31 + (int)mFlags;
            }
        }

        /// <summary>
        /// The comparison is raw and field by field. Two entity targets on one entity with
        /// different offsets differ, and an entity target never equals a position target at the
        /// same point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Target<TEntity> other)
        {
            return  mTargetEntity == other.mTargetEntity && 
                    mTargetPosition == other.mTargetPosition && 
                    mTargetOffset == other.mTargetOffset && 
                    mFlags == other.mFlags;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Target<TEntity> lhs, Target<TEntity> rhs)
        {
            return lhs.Equals(rhs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Target<TEntity> lhs, Target<TEntity> rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Rebuilds the flag byte from the three known bits. An entity target with a non-zero
        /// offset gains HasTargetOffset so that its offset is written too. Fields follow in the
        /// fixed order entity, position, offset, which Read expects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(BinaryStreamWriter writer)
        {
            TargetFlags flags = TargetFlags.None;

            if (mFlags.HasFlag(TargetFlags.HasTargetEntity))
            {
                flags |= TargetFlags.HasTargetEntity;
            }

            if (mFlags.HasFlag(TargetFlags.HasTargetPosition))
            {
                flags |= TargetFlags.HasTargetPosition;
            }

            if (mFlags.HasFlag(TargetFlags.HasTargetOffset) ||
                (mFlags.HasFlag(TargetFlags.HasTargetEntity) && mTargetOffset != Vector3.Zero))
            {
                flags |= TargetFlags.HasTargetOffset;
            }

            // The flags travel as a single byte, so only their low eight bits are kept.
            writer.Write((byte)flags);

            if ((flags & TargetFlags.HasTargetEntity) == TargetFlags.HasTargetEntity)
            {
                writer.Write(mTargetEntity);
            }

            if ((flags & TargetFlags.HasTargetPosition) == TargetFlags.HasTargetPosition)
            {
                writer.Write(mTargetPosition);
            }

            if ((flags & TargetFlags.HasTargetOffset) == TargetFlags.HasTargetOffset)
            {
                writer.Write(mTargetOffset);
            }
        }

        /// <summary>
        /// Reads in Write's order and rebuilds through the constructors. An entity target's offset
        /// flag is dropped again, and a zero position offset sets no flag. A stored Entity.None
        /// makes the constructor throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<TEntity> Read(BinaryStreamReader reader)
        {
            var flags = (TargetFlags)reader.ReadByte();

            Entity<TEntity> targetEntity = Entity<TEntity>.None;
            Vector3 targetPosition = Vector3.Zero;
            Vector3 offset = Vector3.Zero;

            if ((flags & TargetFlags.HasTargetEntity) == TargetFlags.HasTargetEntity)
            {
                reader.Read(ref targetEntity);
            }

            if ((flags & TargetFlags.HasTargetPosition) == TargetFlags.HasTargetPosition)
            {
                reader.Read(ref targetPosition);
            }

            if ((flags & TargetFlags.HasTargetOffset) == TargetFlags.HasTargetOffset)
            {
                reader.Read(ref offset);
            }

            // The entity wins when both bits are set, so the position just read is discarded.
            if ((flags & TargetFlags.HasTargetEntity) == TargetFlags.HasTargetEntity)
            {
                return new Target<TEntity>(targetEntity, offset);
            }

            if ((flags & TargetFlags.HasTargetPosition) == TargetFlags.HasTargetPosition)
            {
                return new Target<TEntity>(targetPosition, offset);
            }

            // With neither an entity nor a position, the raw flags are kept: None round-trips, and
            // an offset-only stream gives an invalid target.
            return new Target<TEntity>(flags);
        }
    }
}
