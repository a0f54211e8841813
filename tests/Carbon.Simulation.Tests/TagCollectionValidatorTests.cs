/*
 * Checks that TagCollectionAttributesValidator fails a tag list that references one tag twice and
 * passes a list of distinct tags. The tags have fixed IDs, and Validate is called with a null
 * first argument.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class TagCollectionValidatorTests
    {
        // A tag collection that names one tag twice fails validation; distinct tags pass.
        [Fact]
        public void TagCollectionValidatorRejectsRepeatedTag()
        {
            var armoured = new Tag { TagID = new ID<Tag>(1) };
            var flying = new Tag { TagID = new ID<Tag>(2) };
            var validator = new TagCollectionAttributesValidator();

            // The repeated tag is at both ends of the list, not in neighbouring places.
            ValidationResult repeated = validator.Validate(null, new TagCollectionAttributes { Tags = new[] { RefTo(armoured), RefTo(flying), RefTo(armoured) } });
            ValidationResult distinct = validator.Validate(null, new TagCollectionAttributes { Tags = new[] { RefTo(armoured), RefTo(flying) } });

            Assert.False(repeated.IsPassed);
            Assert.True(distinct.IsPassed);
        }

        /// <summary>
        /// Points a new reference at the given tag, so both lists share the same two tag instances.
        /// </summary>
        private static Reference<Tag> RefTo(Tag tag)
        {
            var reference = new Reference<Tag>();
            reference.SetReferenceObject(tag);
            return reference;
        }
    }
}
