using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Stat that track the number of commander ability used by the player.
	/// </summary>
	[AttributeType( isEntityType: false )]
	public sealed class CommanderAbilityUsedCountStatAttributes : PerPlayerStatAttributesBase
	{
		/// <summary>
		/// Each stat attribute makes a matching updater and passes itself in as its configuration.
		/// </summary>
		public sealed override StatUpdaterBase CreateStatUpdater()
		{
			return new CommanderAbilityUsedCountStatUpdater( attributes: this );
		}
    }
}
