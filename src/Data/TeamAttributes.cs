using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Team definition for team selection; not sealed, unlike most attribute types here.
    /// </summary>
    [AttributeType]
    public class TeamAttributes : ObjectBase
    {
        [PropertyMetadata(true, "Team Name", "Team", "Name of the team shown for team selection.")]
        public string TeamName { get; set; }

        /// <summary>
        /// The team's position among the teams of a game mode, from 0.
        /// </summary>
        [PropertyMetadata(true, "Team Index", "Team", "Index of the team among the teams of a game mode.")]
        public int TeamIndex { get; set; }

        /// <summary>
        /// The teams this team is allied with and at war with, and the commander blueprints that
        /// play for this team.
        /// </summary>
        [PropertyMetadata(true, "Allied Teams", "Team", "The teams whose commanders are this team's allies.")]
        public TeamAttributes[] AlliedTeams { get; set; } = System.Array.Empty<TeamAttributes>();

        [PropertyMetadata(true, "Enemy Teams", "Team", "The teams whose commanders are this team's enemies.")]
        public TeamAttributes[] EnemyTeams { get; set; } = System.Array.Empty<TeamAttributes>();

        [PropertyMetadata(true, "Sim Blueprint Names", "Team", "The names of the commander blueprints that play for this team.")]
        public string[] SimBlueprintNames { get; set; } = System.Array.Empty<string>();

        [PropertyMetadata(true, "Max AI Abilities In Flight", "Team", "How many ability orders the team's AI keeps in flight.")]
        public int MaxAIAbilitiesInFlight { get; set; } = 1;

        /// <summary>
        /// No team.
        /// </summary>
        public new static readonly TeamAttributes None = null;

        /// <summary>
        /// Spawn marker assets stream from the "models" subpath, not "ui".
        /// </summary>
        [PropertyMetadata(true, "Spawn Marker", "Team", "The marker used to represent the team's spawn location.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "models")]
        public StreamableAssetDescriptor SpawnMarker { get; set; }

        /// <summary>
        /// Most commanders the team takes; defaults to the eight players a match holds.
        /// </summary>
        [PropertyMetadata(true, "Max Players", "Team", "Most commanders that can join the team.")]
        public int MaxPlayers { get; set; } = 8;
    }
}
