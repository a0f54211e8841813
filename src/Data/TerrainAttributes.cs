using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// How the terrain bears on the simulation, as part of the game's global settings.
    /// </summary>
    public sealed class TerrainAttributes
    {
        [PropertyMetadata(false, "Sight", "Terrain", "How the terrain's height tiers bear on sight.")]
        public TerrainSightAttributes Sight { get; set; } = new TerrainSightAttributes();
    }
}
