/*
 * Checks that skeleton attributes hold at least one binding, that every binding has bones and that
 * every bone-name mapping has names.
 */
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class SkeletonAttributesValidator : AttributeValidatorBase<SkeletonAttributes>
    {
        private const string kEmptySkeletons = "Skeleton attributes need to have at least one binding to be useful. If you don't need bone info, you can remove references to this asset and delete it.";
        private const string kEmptyBonesForSkeleton = "Skeleton binding needs to have at least one bone to be useful.";
        private const string kEmptyBoneNamesForMapping = "Bone enum to string mapping needs to have at least one bone name to be useful.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, SkeletonAttributes obj)
        {
            var entityAssetMap = obj.Skeletons;

            // An empty binding list fails before any binding is checked.
            if (entityAssetMap.Bindings.Count == 0)
            {
                return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kEmptySkeletons);
            }

            for (int i = 0; i < entityAssetMap.Bindings.Count; ++i)
            {
                var binding = entityAssetMap.Bindings[i];
                // The first binding with no bones fails, and later bindings are not checked.
                if (binding.Bones.Count == 0)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kEmptyBonesForSkeleton);
                }
            }

            // Bone enum to string mapping is optional now, since we may might be able to get away with just using bone index.
            for (int i = 0; i < obj.Mappings.Count; ++i)
            {
                var entry = obj.Mappings[i];
                // The Mappings list may be empty, but any mapping that is present must name at
                // least one bone.
                if (entry.BoneNames.Count == 0)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kEmptyBoneNamesForMapping);
                }
            }

            // Reached when every binding has bones and every mapping has names; the bone entries
            // themselves are not inspected further.
            return ValidationResult.Passed;
        }
   }
}
