/*
 * Describes one piece of visual FX bound to skeleton bones of an entity: which skeleton to bind
 * to, how to choose among several matching bones, the FX asset, orientation, scale, tint and
 * whether it plays once. It has value equality over every field, so two separately built instances
 * with the same settings compare and hash as equal. The typed Equals holds the comparison logic.
 * The object overload, the == and != operators and GetHashCode all route through or mirror it, so
 * a field added later must be added to Equals and GetHashCode together.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Data;
using System;
using Carbon.Simulation.Data.Journal;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class BoundFXAttribute : ObjectBase, IEquatable<BoundFXAttribute>
    {      
        /// <summary>
        /// Chooses which bone or bones receive the FX when the bound skeleton type matches several
        /// bones.
        /// </summary>
        public enum SpawnPolicy
        {
            First,
            Random,
            All
        }

        private BindableSkeletons _skeleton;
        private SpawnPolicy _spawnMode;
        private StreamableAssetDescriptor _fxAsset;
        private bool _oneShot;
        private OrientationType _orientationMode;
        private bool _scaleToEntitySize;
        private float _fxScale;
        private Colour _fxTint;

        [PropertyMetadata(true, "Bone", "Bound FX", "The Skeleton type to bind this FX to")]
        public BindableSkeletons Skeleton
        {
            get => _skeleton;
            set => _skeleton = value;
        }

        [PropertyMetadata(true, "Spawn Mode", "Bound FX", "The spawning strategy to use when multiple bones are bound for a given bone type")]
        public SpawnPolicy SpawnMode
        {
            get => _spawnMode;
            set => _spawnMode = value;
        }

        [PropertyMetadata(true, "FX Asset", "Bound FX", "The FX to spawn for this FX type")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "fx")]
        public StreamableAssetDescriptor FXAsset
        {
            get => _fxAsset;
            set => _fxAsset = value;
        }

        [PropertyMetadata(true, "One Shot", "Bound FX", "Whether or not this FX binding is a one shot FX with no attempt to respawn in or out of the FoW")]
        public bool OneShot
        {
            get => _oneShot;
            set => _oneShot = value;
        }

        [PropertyMetadata(true, "Orientation Mode", "Bound FX", "The method of calculating the orientation of the FX with respect to the bound bone(s)")]
        public OrientationType OrientationMode
        {
            get => _orientationMode;
            set => _orientationMode = value;
        }

        [PropertyMetadata(true, "Scale to match entity size?", "Bound FX", "Does this bound FX scale to the size of the entity?")]
        public bool ScaleToEntitySize
        {
            get => _scaleToEntitySize;
            set => _scaleToEntitySize = value;
        }

        /// <summary>
        /// The range attribute declares a lower bound of zero as metadata; the setter itself stores
        /// any value, including negatives.
        /// </summary>
        [ValueRange(MinValue = 0.0)]
        [PropertyMetadata(true, "FX Scale", "Bound FX", "Bound visual FX scale")]
        public float FXScale
        {
            get => _fxScale;
            set => _fxScale = value;
        }

        [PropertyMetadata(true, "FX Tint", "Bound FX", "Bound visual FX tint")]
        public Colour FXTint
        {
            get => _fxTint;
            set => _fxTint = value;
        }

        /// <summary>
        /// Compares fields one by one and returns on the first mismatch. A null argument is false
        /// and the same reference is true before any field is read. The float scale uses plain !=
        /// and the tint uses its own != operator.
        /// </summary>
        public bool Equals(BoundFXAttribute other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (_skeleton != other._skeleton)
                return false;

            if (_orientationMode != other._orientationMode)
                return false;

            if (_spawnMode != other._spawnMode)
                return false;

            if (_fxScale != other._fxScale)
                return false;

            if (_fxTint != other._fxTint)
                return false;

            if (_scaleToEntitySize != other._scaleToEntitySize)
                return false;

            if (_oneShot != other._oneShot)
                return false;

            // The asset is the only field that may be null, so it is checked by hand. Two nulls
            // count as equal, and a null on one side only is unequal. When ours is set, its own
            // Equals decides, including when the other side is null.
            if (_fxAsset == null)
            {
                if (other._fxAsset != null)
                    return false;
            }
            else
            {
                if (!_fxAsset.Equals(other._fxAsset))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Folds the same eight fields that Equals compares, so instances that Equals treats as
        /// equal yield the same hash as long as each field's hash agrees with its own equality.
        /// </summary>
        public override int GetHashCode()
        {
            // Each step multiplies by a negative constant and adds the next field's hash. The
            // unchecked block lets the overflow wrap instead of throwing.
            unchecked
            {
                int hashCode = 1234987369;

                hashCode = (hashCode * -1521134295) + _skeleton.GetHashCode();
                hashCode = (hashCode * -1521134295) + _orientationMode.GetHashCode();
                hashCode = (hashCode * -1521134295) + _spawnMode.GetHashCode();
                hashCode = (hashCode * -1521134295) + _scaleToEntitySize.GetHashCode();
                hashCode = (hashCode * -1521134295) + _fxScale.GetHashCode();
                hashCode = (hashCode * -1521134295) + _fxTint.GetHashCode();
                hashCode = (hashCode * -1521134295) + _oneShot.GetHashCode();
                // A null asset contributes 0, which matches the null-equals-null rule in Equals.
                hashCode = (hashCode * -1521134295) + (_fxAsset == null ? 0 : _fxAsset.GetHashCode());

                return hashCode;
            }
        }

        public override bool Equals(object obj)
        {
            // A null or non-BoundFXAttribute argument fails the pattern match and returns false.
            if (!(obj is BoundFXAttribute b))
                return false;

            return Equals(b);
        }

        /// <summary>
        /// A null left side is equal only to a null right side. Otherwise the typed Equals handles
        /// a null right side by returning false.
        /// </summary>
        public static bool operator==(BoundFXAttribute a, BoundFXAttribute b)
        {
            if (ReferenceEquals(a, null))
                return ReferenceEquals(b, null);

            return a.Equals(b);
        }

        public static bool operator!=(BoundFXAttribute a, BoundFXAttribute b)
        {
            return !(a == b);
        }
    }
}
