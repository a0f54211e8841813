/*
 * Stat attribute for counting entities made by the local player, narrowed by a requirement filter
 * and a tag filter. Its three factory methods supply the per-player state, buffer and updater
 * objects that handle the counting.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.EntitySystems;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Stat that track the number of entities of a specific type created by the local player.
	/// </summary>
	[AttributeType( isEntityType: false )]
	public sealed class LocalPlayerProduceEntitiesStatAttribute : StatAttributesBase
	{
		/// <summary>
		/// Both filters start as empty references, so an instance built in code never holds a null
		/// filter.
		/// </summary>
		public LocalPlayerProduceEntitiesStatAttribute()
		{
			EntityFilter = Reference.GetEmptyReference<RequirementBase>();
			TagFilter = Reference.GetEmptyReference<Tag>();
		}

		[PropertyMetadata( true, "Entity Tag Filter", "Filter", "Filter to pass for a entity to count towards the stat" )]
		public Reference<RequirementBase> EntityFilter { get; set; }

		[PropertyMetadata( true, "Tag Filter", "Filter", "Tag for filter" )]
		public Reference<Tag> TagFilter { get; set; }
		
		/// <summary>
		/// The state receives this attribute and the buffer it is given; CreateStatBuffer supplies
		/// a LocalPlayerStatBuffer, and the updater also gets this attribute, so all three work
		/// from the same filter settings.
		/// </summary>
		public sealed override StatStateBase CreateStatState( IStatBuffer buffer ) { return new LocalPlayerStatState<LocalPlayerProduceEntitiesStatAttribute>( this, buffer ); }
		public sealed override IStatBuffer CreateStatBuffer() { return new LocalPlayerStatBuffer(); }
		public sealed override StatUpdaterBase CreateStatUpdater() { return new LocalPlayerProduceEntitiesStatUpdater( this ); }
	}
}
