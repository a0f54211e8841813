/*
 * Looks up bones on an entity's skeletons through the native SkeletalBindingApi. Each Try method
 * builds a SkeletonQuery for one skeleton and bone, with both indices -1 from the three-argument
 * constructor. It sends the query through RunQuery, which turns native failure into
 * SkeletonQueryResult.Failure. The offset methods take the bone's TransformLocation, or its Y
 * component for height, and return zero values on failure. The Target overloads prefer the
 * target's SubSimEntity and fall back to its Entity.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core.Data;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class SkeletonHelper
    {
        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetEndPointBoneInfo(Entity<Sim> entity, BindableSkeletons bindableSkeleton, out BoneInfo boneInfo)
        {
            SkeletonQuery skeletonQuery = new SkeletonQuery(entity, bindableSkeleton, BindableBones.EndPoint);
            SkeletonQueryResult result = RunQuery(skeletonQuery);
            // On failure this is the BoneInfo of SkeletonQueryResult.Failure, a default value, so
            // callers must check the return value before using it.
            boneInfo = result.BoneInfo;
            return result.Success;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetEntryPointOffset(Entity<Sim> entity, out Q64.Vector3 offset)
        {
            // EntryPoint is looked up on the entity's own skeleton, while the chassis methods
            // below use the Platform skeleton.
            SkeletonQuery skeletonQuery = new SkeletonQuery(entity, BindableSkeletons.Self, BindableBones.EntryPoint);
            SkeletonQueryResult result = RunQuery(skeletonQuery);
            if (result.Success)
            {
                offset = result.BoneInfo.TransformLocation;
                return true;
            }

            offset = Q64.Vector3.Zero;
            return false;
        }
        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetChassisOffset(Entity<Sim> entity, out Q64.Vector3 offset)
        {
            SkeletonQuery skeletonQuery = new SkeletonQuery(entity, BindableSkeletons.Platform, BindableBones.Chassis);
            SkeletonQueryResult result = RunQuery(skeletonQuery);
            if (result.Success)
            {
                offset = result.BoneInfo.TransformLocation;
                return true;
            }

            offset = Q64.Vector3.Zero;
            return false;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetChassisOffset(Target<Sim> target, out Q64.Vector3 offset)
        {
            // ?? picks the sub-sim entity when the target has one; only when it is null is the
            // target's own entity queried.
            return TryGetChassisOffset(target.SubSimEntity ?? target.Entity, out offset);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetChassisHeightOffset(Entity<Sim> entity, out Q64.Real heightOffset)
        {
            if (TryGetChassisOffset(entity, out var offset))
            {
                // Only the Y component of the chassis location is kept as the height; for an
                // offset of (1, 2, 3) the height is 2.
                heightOffset = offset.Y;
                return true;
            }

            heightOffset = 0;
            return false;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetChassisHeightOffset(Target<Sim> target, out Q64.Real heightOffset)
        {
            return TryGetChassisHeightOffset(target.SubSimEntity ?? target.Entity, out heightOffset);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SkeletonQueryResult RunQuery(SkeletonQuery query)
        {
            unsafe
            {
                IntPtr resultStruct;
                int result = SkeletalBindingApi.FindBoneInSkeleton(
                    query,
                    out resultStruct);
                SkeletonQueryResult queryResult = *(SkeletonQueryResult*)resultStruct;

                // Both a -1 return code and a result whose Success is false collapse to the shared
                // Failure value, so callers see one failure shape.
                if (result == -1 || !queryResult.Success)
                    return SkeletonQueryResult.Failure;

                return queryResult;
            }
        }
    }
}
