// Stands in for the absent engine: a skeleton of game data, its bones by index, and one bone's placement.
using System.Collections.Generic;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Data
{
    public class Skeleton
    {
        public int BindableTypeID { get; set; }

        public SkeletonInfo[] SkeletonInfo { get; set; }
    }

    public class SkeletonInfo : Dictionary<int, BoneInfo>
    {
    }

    public struct BoneInfo
    {
        public Vector3 Position;
        public Vector3 TransformLocation;
    }
}
