/*
 * Attribute-type data object, not an entity type, with five stat reference slots, Stat1 to Stat5,
 * each marked required and grouped under UI. Only the slot layout lives here; which stats fill the
 * slots comes from the data assigned to them.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
	/// <summary>
	/// Holds references to the stats being displayed in-game. In theory, these
	/// can be changed from Heat to have different in-game stats be displayed.
	/// </summary>
	[AttributeType( isEntityType: false )]
	public sealed class InGameDisplayedStatAttributes : ObjectBase
	{
		public InGameDisplayedStatAttributes()
		{
			// Each slot starts as an empty reference rather than null, so a slot the data never
			// sets still holds a Reference value.
			Stat1 = Reference.GetEmptyReference<StatAttributesBase>();
			Stat2 = Reference.GetEmptyReference<StatAttributesBase>();
			Stat3 = Reference.GetEmptyReference<StatAttributesBase>();
			Stat4 = Reference.GetEmptyReference<StatAttributesBase>();
			Stat5 = Reference.GetEmptyReference<StatAttributesBase>();
		}

		/// <summary>
		/// The five slots share one shape and metadata; only the slot name differs, so adding a
		/// sixth means copying one of these blocks and its constructor line.
		/// </summary>
		[RequiredReference]
		[PropertyMetadata( true, "Stat 1", "UI", "Represent a stat that will be tracking in-game" )]
		public Reference<StatAttributesBase> Stat1 { get; set; }
		
		[RequiredReference]
		[PropertyMetadata( true, "Stat 2", "UI", "Represent a stat that will be tracking in-game" )]
		public Reference<StatAttributesBase> Stat2 { get; set; }
		
		[RequiredReference]
		[PropertyMetadata( true, "Stat 3", "UI", "Represent a stat that will be tracking in-game" )]
		public Reference<StatAttributesBase> Stat3 { get; set; }

		[RequiredReference]
		[PropertyMetadata( true, "Stat 4", "UI", "Represent a stat that will be tracking in-game" )]
		public Reference<StatAttributesBase> Stat4 { get; set; }

		[RequiredReference]
		[PropertyMetadata( true, "Stat 5", "UI", "Represent a stat that will be tracking in-game" )]
		public Reference<StatAttributesBase> Stat5 { get; set; }
	}
}
