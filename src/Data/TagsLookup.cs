/*
 * Groups references to the worker, building, HQ and army tags plus the HQ's tags attributes into
 * one shared-bundle object that holds no logic.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
	[AttributeType(AssetBundle = BundleDatabase.Shared, OverridesAreNotAllowed = true)]
	public class TagsLookup : ObjectBase
	{
		/// <summary>
		/// Each reference starts as Reference.GetEmptyReference for its type rather than null, so
		/// readers get an empty reference when nothing is assigned.
		/// </summary>
		public TagsLookup() : base()
		{
			WorkerTag = Reference.GetEmptyReference<Tag>();
			HQTag = Reference.GetEmptyReference<Tag>();
			ArmyTag = Reference.GetEmptyReference<Tag>();
			BuildingTag = Reference.GetEmptyReference<Tag>();
			HQTagsAttr = Reference.GetEmptyReference<TagsAttributes>();
		}

		[PropertyMetadata(true, "Worker tag", "Tag", "Worker's tag")]
		public Reference<Tag> WorkerTag { get; set; }

		[PropertyMetadata(true, "Building tag", "Tag", "Building's tag")]
		public Reference<Tag> BuildingTag { get; set; }

		[PropertyMetadata(true, "HQ tag", "Tag", "HQ's tag")]
		public Reference<Tag> HQTag { get; set; }

		[PropertyMetadata(true, "Army tag", "Tag", "Army's tag")]
		public Reference<Tag> ArmyTag { get; set; }

		[PropertyMetadata(true, "HQ Tags Attributes", "", "The HQ's tag attributes")]
		public Reference<TagsAttributes> HQTagsAttr { get; set; }
	}
}
