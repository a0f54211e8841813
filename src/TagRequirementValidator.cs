/*
 * Rejects a tag requirement whose filters name the same tag more than once.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    //------------------------------------------------------------------------
    // Validates TagRequirement
    public sealed class TagRequirementValidator : AttributeValidatorBase<TagRequirement>
    {
        private const string kDuplicateEntry = "Found duplicate tag entries";

        /// <summary>
        /// Created lazily on the first call and reused afterwards. It is emptied on both exit
        /// paths, so each call starts with no tags.
        /// </summary>
        private HashSet<Tag> mUniqueTagScratchpad;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, TagRequirement obj)
        {
            // Verify no duplicate tags
            if (mUniqueTagScratchpad == null)
            {
                mUniqueTagScratchpad = new HashSet<Tag>();
            }

            foreach (TagFilter filter in obj.TagsFilter)
            {
                Tag tag = filter.Tag.Target;

                // Add returns false for a tag already present, so with tags A, B, A the third
                // filter fails.
                if (!mUniqueTagScratchpad.Add(tag))
                {
                    mUniqueTagScratchpad.Clear();
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, this.GetType().Name + " : \n" + kDuplicateEntry);
                }
            }

            mUniqueTagScratchpad.Clear();

            return ValidationResult.Passed;
        }
    }
}
