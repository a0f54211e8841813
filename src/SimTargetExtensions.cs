/*
 * Extension methods on Target<Sim> turn a target into a usable position and fold a list of targets
 * into a checksum. The GetValidated methods throw when the target is invalid or any coordinate is
 * NaN or infinite. The TryGet methods return false with a zero vector instead. Each comes in a 3D
 * form, a 2D form that keeps X and Z as the ground plane, and a WithoutOffset form that also runs
 * AssertTargetEntityIsAlive, which exists only in DEBUG builds.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.Q64.Fixed;
using Carbon.Core.Utility;

namespace Carbon.Simulation
{
    internal static class SimTargetExtensions
    {
        /// <summary>
        /// TargetIsValid is checked first because TargetPosition throws for a target with neither
        /// an entity nor a position. The result already includes the target offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetValidatedTargetPosition3(this Target<Sim> target)
        {
            if (!target.TargetIsValid)
            {
                throw new Exception("Target was not valid");
            }

            var position = target.TargetPosition;

            // Check for NaN or Infinity.

            if (!position.X.IsFiniteAndNotNaN() ||
                !position.Y.IsFiniteAndNotNaN() ||
                !position.Z.IsFiniteAndNotNaN())
            {
                throw new Exception("Tried to use an invalid position as a target.");
            }

            return position;
        }

        /// <summary>
        /// The offset is subtracted only when HasTargetOffset is set, and the entity constructors
        /// never set it, so an entity target comes back with its offset still added. Example: a
        /// position target at (10, 0, 5) with offset (1, 0, 1) reports TargetPosition (11, 0, 6),
        /// and this returns (10, 0, 5).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetValidatedTargetPosition3WithoutOffset(this Target<Sim> target)
        {
            if (!target.TargetIsValid)
            {
                throw new Exception("Target was not valid");
            }

            // The Conditional attribute removes this call in non-DEBUG builds, so a dead entity
            // target is not rejected there.
            AssertTargetEntityIsAlive(target);

            var position = target.TargetPosition - (target.HasTargetOffset ? target.TargetOffset : Vector3.Zero);

            // Check for NaN or Infinity.

            if (!position.X.IsFiniteAndNotNaN() ||
                !position.Y.IsFiniteAndNotNaN() ||
                !position.Z.IsFiniteAndNotNaN())
            {
                throw new Exception("Tried to use an invalid position as a target.");
            }

            return position;
        }

        /// <summary>
        /// The height (Y) is dropped and Z becomes the second component, so (4, 2, 7) gives (4, 7).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 GetValidatedTargetPosition2(this Target<Sim> target)
        {
            var pos = target.GetValidatedTargetPosition3();

            return new Vector2(pos.X, pos.Z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 GetValidatedTargetPosition2WithoutOffset(this Target<Sim> target)
        {
            var pos = target.GetValidatedTargetPosition3WithoutOffset();

            return new Vector2(pos.X, pos.Z);
        }

        /// <summary>
        /// Either failure sets position to Vector2.Zero and returns false. Callers must test the
        /// result, because a real target can sit at the origin.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetValidTargetPosition2(this Target<Sim> target, out Vector2 position)
        {
            if (!target.TargetIsValid)
            {
                position = Vector2.Zero;

                return false;
            }

            var targetPosition = target.TargetPosition;

            // Check for NaN or Infinity.

            if (!targetPosition.X.IsFiniteAndNotNaN() ||
                !targetPosition.Y.IsFiniteAndNotNaN() ||
                !targetPosition.Z.IsFiniteAndNotNaN())
            {
                position = Vector2.Zero;

                return false;
            }

            position = new Vector2(targetPosition.X, targetPosition.Z);

            return true;
        }

        /// <summary>
        /// Follows the HasTargetOffset rule of GetValidatedTargetPosition3WithoutOffset. The DEBUG
        /// liveness assertion still throws rather than returning false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetValidTargetPosition2WithoutOffset(this Target<Sim> target, out Vector2 position)
        {
            if (!target.TargetIsValid)
            {
                position = Vector2.Zero;

                return false;
            }

            AssertTargetEntityIsAlive(target);

            var targetPosition = target.TargetPosition - (target.HasTargetOffset ? target.TargetOffset : Vector3.Zero);

            // Check for NaN or Infinity.

            if (!targetPosition.X.IsFiniteAndNotNaN() ||
                !targetPosition.Y.IsFiniteAndNotNaN() ||
                !targetPosition.Z.IsFiniteAndNotNaN())
            {
                position = Vector2.Zero;

                return false;
            }

            position = new Vector2(targetPosition.X, targetPosition.Z);

            return true;
        }

        /// <summary>
        /// On success the position is the full TargetPosition, offset included; on failure it is
        /// Vector3.Zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetValidTargetPosition3(this Target<Sim> target, out Vector3 position)
        {
            if (!target.TargetIsValid)
            {
                position = Vector3.Zero;

                return false;
            }

            var targetPosition = target.TargetPosition;

            // Check for NaN or Infinity.

            if (!targetPosition.X.IsFiniteAndNotNaN() ||
                !targetPosition.Y.IsFiniteAndNotNaN() ||
                !targetPosition.Z.IsFiniteAndNotNaN())
            {
                position = Vector3.Zero;

                return false;
            }

            position = targetPosition;

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetValidTargetPosition3WithoutOffset(this Target<Sim> target, out Vector3 position)
        {
            if (!target.TargetIsValid)
            {
                position = Vector3.Zero;

                return false;
            }

            AssertTargetEntityIsAlive(target);

            var targetPosition = target.TargetPosition - (target.HasTargetOffset ? target.TargetOffset : Vector3.Zero);

            // Check for NaN or Infinity.

            if (!targetPosition.X.IsFiniteAndNotNaN() ||
                !targetPosition.Y.IsFiniteAndNotNaN() ||
                !targetPosition.Z.IsFiniteAndNotNaN())
            {
                position = Vector3.Zero;

                return false;
            }

            position = targetPosition;

            return true;
        }

        /// <summary>
        /// Hashes the count first, then one value per item in index order: the entity for an entity
        /// target, otherwise TargetPosition with its offset added. Every item must have an entity
        /// or a position, such as not being Target.None, since TargetPosition throws otherwise. An
        /// entity target's offset never enters the checksum.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetChecksum(Collection<Target<Sim>> targetCollection)
        {
            var checksumItem = HashHelper.Init();

            var targetCount = targetCollection.Count;

            checksumItem = HashHelper.Hash(checksumItem, targetCount);

            for (int i = 0; i < targetCount; i++)
            {
                var target = targetCollection[i];

                if (target.UseTargetEntity)
                {
                    checksumItem = HashHelper.Hash(checksumItem, target.TargetEntity);
                }
                else
                {
                    checksumItem = HashHelper.Hash(checksumItem, target.TargetPosition);
                }
            }

            return checksumItem;
        }

        /// <summary>
        /// The Conditional("DEBUG") attribute strips every call when DEBUG is undefined, which
        /// requires the method to return void.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        static void AssertTargetEntityIsAlive(Target<Sim> target)
        {
            if (target.UseTargetEntity && !target.TargetEntity.IsAlive)
            {
                throw new Exception($"Can not use target for point weapon because the target's entity that isn't alive: {target.TargetEntity}");
            }
        }
    }
}
