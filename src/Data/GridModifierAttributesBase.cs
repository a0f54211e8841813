/*
 * Holds the data a blueprint element uses to change the grid cells under an entity. An
 * editor-visible texture path sits alongside three members that are not shown in the editor and
 * are excluded from JSON field serialization: a footprint grid, a per-cell modification property
 * and an integer checksum. The constructor sets the simulation-container flag, and derived types
 * such as GridSightModifierAttributes inherit all four properties unchanged. The properties only
 * read and write their backing fields, so callers must keep the grid, the cell modifiers and the
 * checksum consistent.
 */
namespace Carbon.Simulation.Data
{
    using Attributes;
    using Core;
    using Core.Grid;
    using LitJson;
    using System.Runtime.CompilerServices;
    using Core.Utility;

    /// <summary>
    /// The attributes modifier for terrain cells
    /// </summary>
    public abstract class GridModifierAttributesBase : EntityBlueprintElement
    {
        /// <summary>
        /// Each backing field is touched only by its own property, and none is given a starting
        /// value, so all four are null or zero until set.
        /// </summary>
        private string m_textureAssetPath;
        private Grid2 m_footprintGrid;
        private Grid2Property<GridCellModification> m_cellModifiers;
        private int m_tileLocationInTerrainPatchVersion;

        /// <summary>Initializes a new instance of the <see cref="GridModifierAttributesBase" /> class.</summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public GridModifierAttributesBase()
            : base()
        {
            // Every derived constructor calls this one first, so each grid-modifier element starts
            // out requiring a simulation container.
            this.RequiresSimulationContainer = true;
        }

        /// <summary>
        /// The fall-back asset path for texture resource
        /// </summary>
        [PropertyMetadata( true, "Texture Asset Path", "TextureAssetPath", "Texture indicating which cells the entity modifies." )]
        public string TextureAssetPath
        {
            // The stored path is returned as-is; nothing checks that it is null, empty or well
            // formed.
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return m_textureAssetPath; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { m_textureAssetPath = value; }
        }

        /// <summary>
        /// The grid representing the cells underneath the entity
        /// </summary>
        [JsonIgnore( JsonIgnore.Ignored | JsonIgnore.ValueSerialized )]
        [DirectCopyOnMigration()]
        [PropertyMetadata( false )]
        public Grid2 Foundation
        {
            // The setter stores the value with no check against CellModifiers or Checksum.
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return m_footprintGrid; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { m_footprintGrid = value; }
        }

        /// <summary>
        /// The cell property holding modifiers
        /// </summary>
        [JsonIgnore( JsonIgnore.Ignored | JsonIgnore.ValueSerialized )]
        [DirectCopyOnMigration()]
        [PropertyMetadata( false )]
        public Grid2Property<GridCellModification> CellModifiers
        {
            // Like Foundation, this is set directly, with no link to the checksum below.
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return m_cellModifiers; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { m_cellModifiers = value; }
        }

        /// <summary>
        /// The checksum of the cell property
        /// </summary>
        [JsonIgnore( JsonIgnore.Ignored | JsonIgnore.ValueSerialized )]
        [DirectCopyOnMigration()]
        [PropertyMetadata( false )]
        public int Checksum
        {
            // The Checksum property reads and writes m_tileLocationInTerrainPatchVersion and
            // nothing else; nothing here recomputes it when the grid or modifiers change.
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return m_tileLocationInTerrainPatchVersion; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { m_tileLocationInTerrainPatchVersion = value; }
        }
    }
}
