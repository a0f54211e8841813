using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class AiTests
    {
        // An influence map snaps a point outside its grid to the nearest edge cell, and drops a
        // write to a cell outside the grid instead of storing it.
        [Fact]
        public void InfluenceMapClampsPointsToEdgeCellsAndDropsWritesOutsideTheGrid()
        {
            var map = new InfluenceMap<int>(new Name("threat"), 4, 3, (Real)2, Vector2.Zero);

            Assert.Equal(new GridCellID(3, 0), map.GetCellIDForVector(new Vector2((Real)100, (Real)(-5))));
            Assert.Equal(new GridCellID(1, 2), map.GetCellIDForVector(new Vector2((Real)3, (Real)5)));

            map.SetValue(new GridCellID(1, 2), 7);
            map.SetValue(new GridCellID(9, 9), 5);
            Assert.Equal(7, map.GetValue(new Vector2((Real)3, (Real)5)).Value);
            Assert.Equal(0, map.GetValue(new GridCellID(9, 9)).Value);
        }
    
        // A tag requirement naming one tag in two of its filters is rejected; distinct tags pass.
        [Fact]
        public void TagRequirementValidatorRejectsRepeatedTag()
        {
            var armoured = new Tag { TagID = new ID<Tag>(1) };
            var flying = new Tag { TagID = new ID<Tag>(2) };
            var validator = new TagRequirementValidator();

            Assert.Equal(ValidationResult.ResultValues.Failed, validator.Validate(null, Requirement(armoured, armoured)).Result);
            Assert.True(validator.Validate(null, Requirement(armoured, flying)).IsPassed);
        }

        private static TagRequirement Requirement(params Tag[] tags)
        {
            var filters = new TagFilter[tags.Length];
            for (var i = 0; i < tags.Length; ++i)
            {
                var reference = new Reference<Tag>();
                reference.SetReferenceObject(tags[i]);
                filters[i] = new TagFilter { Tag = reference };
            }

            return new TagRequirement { TagsFilter = filters };
        }
    }
}
