/*
 * Per-player stat attribute for counting structure upgrades, with a requirement filter for
 * structures and a tag for the HQ. The stat's work is handed to the updater it creates.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
	/// <summary>
	/// Stat that track the number of structure uprgades that a player has
	/// </summary>
	[AttributeType( isEntityType: false )]
	public sealed class StructureUpgradeStatAttributes : PerPlayerStatAttributesBase
	{
		/// <summary>
		/// Both references start empty, so neither property is null on a new instance.
		/// </summary>
		public StructureUpgradeStatAttributes()
		{
			EntityFilter = Reference.GetEmptyReference<RequirementBase>();
			HQTag = Reference.GetEmptyReference<Carbon.Simulation.Data.Tag>();
		}

		[PropertyMetadata( true, "Entity Filter", "Filter", "Filter to pass for a Structure to add the stat" )]
		public Reference<RequirementBase> EntityFilter { get; set; }

		[PropertyMetadata( true, "HQ Tag", "Tag", "Tag to pass for a HQ to add the stat" )]
		public Reference<Carbon.Simulation.Data.Tag> HQTag { get; set; }

		/// <summary>
		/// The updater receives this instance, so the filter and HQ tag set here are the settings
		/// it works with.
		/// </summary>
		public sealed override StatUpdaterBase CreateStatUpdater() { return new StructureUpgradeStatUpdater( attributes: this ); }
	}
}
