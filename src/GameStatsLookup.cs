using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
	/// <summary>
	/// In source engine everything is a network property, in our version we use attributes for communication
	/// so every object in order to be used in game by Sim must be an attribute, to avoid creating
	/// a complex attribute structure just opress to have an attribute with more information about we are tracking
	/// we can have this lookup attribute with default stats to save during the game
	/// </summary>
	// :DEVNOTE: THIS LIST IS ORDERED
	[AttributeType( isEntityType: false )]
	public class GameStatsLookup : ObjectBase
	{
		public GameStatsLookup()
		{
			// Empty references replace null, so the optional stats below may stay unset without
			// null checks. The two with RequiredReference must be filled in data.
			ScoreCombatStat     = Reference.GetEmptyReference<StatAttributesBase>();
			ScoreEconomyStat    = Reference.GetEmptyReference<StatAttributesBase>();
			StructureUpgradeStat = Reference.GetEmptyReference<StatAttributesBase>();
			UnitUpgradeStat     = Reference.GetEmptyReference<StatAttributesBase>();
			CommanderAbilityUsesStat = Reference.GetEmptyReference<StatAttributesBase>();
			OnlyProduceInfantryEntityStat = Reference.GetEmptyReference<StatAttributesBase>();
		}

		/// <summary>
		/// Required: data validation rejects this lookup while the reference is empty.
		/// </summary>
		[RequiredReference]
		[PropertyMetadata( true, "Score Combat Stat", "Data", "The score combat StatAttributesBase reference" )]
		public Reference<StatAttributesBase> ScoreCombatStat { get; set; }

		[RequiredReference]
		[PropertyMetadata( true, "Score Economy Stat", "Data", "The score economy StatAttributesBase reference" )]
		public Reference<StatAttributesBase> ScoreEconomyStat { get; set; }

		[PropertyMetadata( true, "Structure Upgrade Stat", "Data", "The structure upgrade StatAttributesBase reference" )]
		public Reference<StatAttributesBase> StructureUpgradeStat { get; set; }

		[PropertyMetadata( true, "Unit Upgrade Stat", "Data", "The unit upgrade StatAttributesBase reference" )]
		public Reference<StatAttributesBase> UnitUpgradeStat { get; set; }
		
		[PropertyMetadata( true, "Commander Ability Uses Stat", "Data", "The commander ability used StatAttributesBase reference" )]
		public Reference<StatAttributesBase> CommanderAbilityUsesStat { get; set; }

		[PropertyMetadata( true, "Only Produce Infantry Entity Stat", "Data", "The stat to collect if only produce infantry entity" )]
		public Reference<StatAttributesBase> OnlyProduceInfantryEntityStat { get; set; }
	}
}
