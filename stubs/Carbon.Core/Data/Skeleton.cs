// Stands in for the absent engine: a skeleton of game data, its bones by index, and one bone's placement.
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Data
{
    public class Skeleton
    {
        public int BindableTypeID { get; set; }

        public SkeletonInfo[] SkeletonInfo { get; set; }
    }

    // A game data entry (buffs can reference it), holding its bones keyed by bone index.
    public class SkeletonInfo : ObjectBase
    {
        public Dictionary<int, BoneInfo> Bones { get; set; } = new Dictionary<int, BoneInfo>();

        public bool TryGetValue(int boneIndex, out BoneInfo bone) => Bones.TryGetValue(boneIndex, out bone);
    }

    public struct BoneInfo
    {
        public Vector3 Position;
        public Vector3 TransformLocation;
    }
}
