namespace Carbon.Simulation.Data
{
    using Attributes;
    using Core;
    using Core.Collections;
    using Simulation;
    using Simulation.Data;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A singe entry of a level's game mode configuration, containing selected game mode
    /// along with user-selectable configuration options, specific to this level
    /// </summary>
    public struct LevelGameModeConfiguration
    {
        Reference<ObjectBase> m_gameMode;
        Collection<Reference<GameModeDefinitionConfigAttribute>> m_levelSpecificConfig;

        /// <summary>
        /// Gets or sets the game mode that this level uses.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata( true, "Game Mode", "Data", "The game mode that this level uses" )]
        public Reference<ObjectBase> GameMode
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return m_gameMode; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { m_gameMode = value; }
        }

        /// <summary>
        /// Gets or sets the configuration options available for this level.
        /// </summary>
        [PropertyMetadata( true, "Level Specific Config", "Data", "The configuration options available for this particular level" )]
        public Collection<Reference<GameModeDefinitionConfigAttribute>> LevelSpecificConfigOptions
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return m_levelSpecificConfig; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { m_levelSpecificConfig = value; }
        }
    }
}
