using Carbon.Core.Data;
using Carbon.Core.Entities;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Query struct for binding name lookup on a skeleton.
    /// </summary>
    public struct SkeletonQuery
    {
        public readonly Entity<Sim> Entity;
        public readonly BindableSkeletons BindableSkeleton;
        /// <summary>
        /// -1 means no explicit index; see the short constructor.
        /// </summary>
        public readonly int SkeletonIndex;
        public readonly BindableBones BindableBone;
        public readonly int BoneIndex;

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SkeletonQuery(Entity<Sim> entity, BindableSkeletons bindableSkeleton, int skeletonIndex, BindableBones bindableBone, int boneIndex)
        {

            Entity = entity;
            BindableSkeleton = bindableSkeleton;
            SkeletonIndex = skeletonIndex;
            BindableBone = bindableBone;
            BoneIndex = boneIndex;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SkeletonQuery(Entity<Sim> entity, BindableSkeletons bindableSkeleton, BindableBones bindableBone) 
            : this(entity, bindableSkeleton, -1, bindableBone, -1)
        {
        }
    }

    /// <summary>
    /// Results of a skeleton query with variants for missing skeletons and bones.
    /// </summary>
    public struct SkeletonQueryResult
    {
        /// <summary>
        /// Failure variant of skeleton query
        /// </summary>
        public static readonly SkeletonQueryResult Failure = new SkeletonQueryResult();

        /// <summary>
        /// Contains info with string size restrictions for allocated unmanaged memory
        /// </summary>
        public readonly BoneInfo BoneInfo;
        
        /// <summary>
        /// Only the BoneInfo constructor sets this to true; default instances report failure.
        /// </summary>
        public readonly bool Success;
        
        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SkeletonQueryResult(BoneInfo boneInfo)
        {
            BoneInfo = boneInfo;
            Success = true;
        }
    }
}
