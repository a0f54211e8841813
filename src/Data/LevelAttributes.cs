/*
 * Holds one level's settings: map size, texture paths, camera presets, audio tags, and Reference
 * handles to separately stored layers and settings objects. After loading, OnLoad walks the
 * ambient audio nodes, game mode configurations, placed entities, ramps and set pieces. Through
 * the attribute database it resolves their handles and forces the attribute chains that those
 * contents depend on. GetOnLoadScript turns ScriptModule into a Lua require call, and
 * InitializeTransientLevel marks an instance as transient. The nested descriptor and layer types
 * describe placed entities, power ups, tier pieces and player start locations.
 */
using Carbon.Levels;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Data;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Modding;
using Carbon.Audio;
using Carbon.Scripting;
using LitJson;
using Math = System.Math;
using FlatBuffers;
using IEntityReferenceResolver = Carbon.Core.Pipeline.IEntityReferenceResolver;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Scalar settings and texture paths are stored inline, while layers and linked settings are
    /// held as Reference&lt;T&gt; handles. Some of those handles are resolved in OnLoad, so a
    /// maintainer adding a new referenced layer must decide whether it also needs resolving there.
    /// </summary>
    [AttributeType]
    public class LevelAttributes : ObjectBase, IPostProcessed
    {
        #region Precept Properties
        [PropertyMetadata]
        public int Version
        {
            get;
            set;
        }

        /// <summary>
        /// Width and Height feed MapSize. No range is enforced in this class, so zero or negative
        /// values pass through unchanged.
        /// </summary>
        [PropertyMetadata]
        public int Width { get; set; }
        [PropertyMetadata]
        public int Height { get; set; }

        /// <summary>
        /// The level's width and height as a size.
        /// </summary>
        public Vector2 MapSize => new Vector2(Width, Height);

        /// <summary>
        /// None of the three splat values is clamped here. Each is tagged with a JSON numerical
        /// precision of 3, like the other two splat settings below.
        /// </summary>
        [JsonNumericalPrecision(3)]
        [PropertyMetadata]
        public float SplatHeightStrength
        {
            get;
            set;
        }

        [JsonNumericalPrecision(3)]
        [PropertyMetadata]
        public float SplatDepthRange
        {
            get;
            set;
        }

        [JsonNumericalPrecision(3)]
        [PropertyMetadata]
        public float SplatBottomHeightStrength
        {
            get;
            set;
        }

        [PropertyMetadata]
        public bool NoSplatTileRotation
        {
            get;
            set;
        }

        /// <summary>
        /// The handle is typed as Reference&lt;ObjectBase&gt;, so any attribute type can be linked
        /// here; nothing in this class narrows it.
        /// </summary>
        [PropertyMetadata(isRequired: true, propertyName: "Info View Attributes", category: "Presentation",
            description: "The UI display attributes for this level (e.g. Name, Description, Icon)")]
        public Reference<ObjectBase> InfoViewAttributes
        {
            get;
            set;
        }

        [PropertyMetadata(isRequired: true, propertyName: "Level Lobby Scene", category: "Lobby",
            description: "The scene for this level to use for a lobby, if it has an override")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui/lobby")]
        public StreamableAssetDescriptor LobbyScene
        {
            get;
            set;
        }

        /// <summary>
        /// OnLoad enumerates each entry's LevelSpecificConfigOptions without a null check. Once
        /// this collection is non-null, every entry must carry a non-null option list.
        /// </summary>
        [PropertyMetadata(isRequired: true, propertyName: "Game Mode Configurations", category: "Game Mode",
            description: "The game modes that this level is a part of, and the slot configuration associated with each of them")]
        public Collection<LevelGameModeConfiguration> GameModeConfigurations
        {
            get;
            set;
        }

        /// <summary>
        /// The playable and camera rectangles are independent. Nothing here requires one to lie
        /// inside the other or inside the Width by Height map.
        /// </summary>
        [PropertyMetadata(propertyName: "Playable area", category: "Level", description: "Allowed gameplay area")]
        public IntRect PlayableArea { get; set; }

        [PropertyMetadata(propertyName: "Camera bound area", category: "Level", description: "Allowed camera area")]
        public IntRect CameraBoundArea { get; set; }

        /// <summary>
        /// The texture fields hold only path strings. This class neither loads them nor checks that
        /// they exist.
        /// </summary>
        [PropertyMetadata(isRequired: true, propertyName: "SourceTexture", category: "Level",
            description: "Texture used to populate map data")]
        public string SourceTexture { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "SplatTexture", category: "Level",
            description: "Texture used to populate map splats")]
        public string SplatTexture { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "SplatTexture2", category: "Level",
            description: "Texture used to populate second map splats")]
        public string SplatTexture2 { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "TierIdTexture", category: "Level",
            description: "Deprecated, use Tier data instead")]
        public string TierIdTexture { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "CustomPathfinding", category: "Level",
            description: "Texture used to store the custom pathfinding")]
        public string CustomPathfinding { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "CustomAirPathfinding", category: "Level",
            description: "Texture used to store the custom air pathfinding")]
        public string CustomAirPathfinding { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "HideTerrain", category: "Level",
            description: "Texture used to store the hidden terrain layer")]
        public string HideTerrain { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "TierData", category: "Level",
            description: "Tier data")]
        public string TierDataPath { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "UnbuildableLayer", category: "Level",
            description: "Texture used to store unbuildable layer")]
        public string UnbuildableLayer
        {
            get;
            set;
        }

        [PropertyMetadata(isRequired: true, propertyName: "Fog Of War Effect", category: "Level",
            description: "Fog of war effect configuration for this level")]
        public Reference<FogOfWarEffectAttributes> FowEffect { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "TacticalMap Attributes", category: "TacticalMap",
            description: "TacticalMap settings for the level.")]
        public Reference<TacticalMapLevelAttributes> TacticalMapAttributes
        {
            get;
            set;
        }

        [PropertyMetadata(isRequired: true, propertyName: "Themes", category: "Level", description: "The themes for the map")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "env/theme")]
        public StreamableAssetDescriptor[] Themes { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Additional bundles", category: "Level",
            description:
            "Additional asset bundles. Used to preload assets for NISes on level load, etc. " +
            "These dependencies are only loaded for entering gameplay and not level editor or PBR validation.")]
        [StreamableAssetPackage]
        public string[] AdditionalBundles { get; set; }

        /// <summary>
        /// Unlike its neighbours, this property carries System.ComponentModel Category and
        /// Description attributes rather than PropertyMetadata.
        /// </summary>
        [System.ComponentModel.Category("Level")]
        [System.ComponentModel.Description("The lighting rig used for the level")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "env/lighting")]
        public StreamableAssetDescriptor LightRigAsset { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Game Mode Attributes", category: "Game mode",
            description: "Attributes that define how the player wins/loses a match")]
        public Reference<GameModeAttributes> GameModeAttributes
        {
            get;
            set;
        }

        [PropertyMetadata(isRequired: true, propertyName: "Apply Team Colours to FX", category: "Presentation",
            description: "Whether or not FX should be tinted with Team Colours")]
        public bool ApplyTeamColourFX
        {
            get;
            set;
        }

        /// <summary>
        /// CommanderSlots, SlotConfigurations and StartLocations are separate arrays, and no
        /// relation between their lengths is enforced here.
        /// </summary>
        [PropertyMetadata(isRequired: true, propertyName: "Commander Slots", category: "Level",
            description: "Details for configurable commander slots for this map.")]
        public SlotAttributesEntry[] CommanderSlots { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Slot Configurations", category: "Level",
            description: "Fills the default selections for a slot.")]
        public SlotConfiguration[] SlotConfigurations { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Placed Entities Layer", category: "Entities",
            description: "Layer holding prepositioned entities in the level")]
        public Reference<PlaceableEntityLayer> PlacedEntitiesLayer { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Power Up Layer", category: "Entities",
            description: "Layer holding prepositioned Power Ups in the level")]
        public Reference<PowerUpLayer> PowerUpEntitiesLayer { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Start Locations", category: "Start Locations",
            description: "Where players start if they are on the associated team.")]
        public LoadoutLocation[] StartLocations { get; set; }

        /// <summary>
        /// OnLoad reads this array only for its length and never inspects the ramp entries
        /// themselves.
        /// </summary>
        [PropertyMetadata(isRequired: true, propertyName: "Ramps", category: "Ramps", description: "Ramps")]
        public RampPlacementAttributes[] Ramps { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Placed Tiers", category: "Tiers",
            description: "Prepositioned tier pieces in the level")]
        public PlaceableTierDescriptor[] PlacedTiers { get; set; }

        /// <summary>
        /// The element name given here, SetPieceLayer, differs from the property name. OnLoad
        /// resolves this handle as a SetPieceLayer and counts its pieces.
        /// </summary>
        [PropertyMetadata(isRequired: true, propertyName: "Set Piece Layer", category: "Misc",
            description: "Set pieces actually reside in this file")]
        [JsonElement(Name = "SetPieceLayer")]
        public Reference<SetPieceLayer> SetDecorationRef { get; set; }

        /// <summary>
        /// OnLoad resolves two tags from every node in this array, so a null array is skipped but a
        /// null entry inside it is not.
        /// </summary>
        [PropertyMetadata(isRequired: true, propertyName: "Ambient Audio", category: "Misc",
            description: "Ambient Audio Decoration")]
        [JsonElement(Name = "AmbientAudioDecoration")]
        public AmbientAudioEnvironmentNodeAttribute[] AmbientAudioDecoration { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Audio Layer", category: "Misc",
            description: "Audio Layer Reference")]
        public Reference<AudioLayer> AudioLayerRef { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Decal Layer", category: "Misc",
            description: "Decal Layer Reference")]
        public Reference<DecalObjectLayer> DecalLayerRef { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Spline Layer", category: "Misc",
            description: "Spline Layer Reference")]
        public Reference<LevelSplineLayer> SplineLayerRef { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Level NISes", category: "Misc",
            description: "Level NIS Reference")]
        public Reference<LevelNISAttributes> NISRef { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Fog settings", category: "Misc",
            description: "Fog settings")]
        public LevelFogAttributes Fog { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Wind settings", category: "Misc",
            description: "Wind settings")]
        public LevelWindAttributes Wind { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Script Module", category: "Misc",
            description: "The script to run when the level has finished loading")]
        public string ScriptModule { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Mission AudioTag", category: "Audio",
            description: "Mission audio tag for audio use")]
        public AudioTag MissionAudioTag { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Ambient Lighting AudioTag", category: "Audio",
            description: "Lighting AudioTag for level ambience")]
        public AudioTag AmbientAudioTagLighting { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Ambient Wind AudioTag", category: "Audio",
            description: "Wind AudioTag for level ambience")]
        public AudioTag AmbientAudioTagWind { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "Ambient Setting AudioTag", category: "Audio",
            description: "Setting AudioTag for level ambience")]
        public AudioTag AmbientAudioTagSetting { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "AmbSpawn per Cell", category: "Audio",
            description: "Number of Auto Ambience Emitters in a cell")]
        public int AmbientSpawnPerCell { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "AmbSpawn SetDec Required", category: "Audio",
            description:
            "Number of Set Dec pieces required to spawn an Auto Ambience Emitter")]
        public int AmbientSpawnSetDecRequired { get; set; }

        [PropertyMetadata(isRequired: true, propertyName: "AmbSpawn Override", category: "Audio",
            description:
            "When checked, the 'Ambience Emitters per Cell' and 'Set Dec per Ambience Emitter' fields will be used instead of" +
            " pre-set default values to autospawn Ambience upon saving in the LevelEditor")]
        public bool AmbientSpawnOverride { get; set; }

        [PropertyMetadata]
        public string GameReadyData { get; set; }

        /// <summary>
        /// The initializer gives the lens Drz30 until something assigns another value.
        /// </summary>
        [PropertyMetadata(isRequired: true, propertyName: "Default Gameplay Camera Lens Type", category: "Camera", description: "")]
        public CameraLensType GameplayCameraLens { get; set; } = CameraLensType.Drz30;

        /// <summary>
        /// Both preset dictionaries are keyed by string and stay null unless assigned.
        /// </summary>
        [PropertyMetadata]
        public Dictionary<string, Transform3> RTSCameraPresetPositions { get; set; }

        [PropertyMetadata]
        public Dictionary<string, Transform3> FreeCameraPresetPositions { get; set; }

        /// <summary>
        /// The initializer makes this a non-null empty reference, so code that only tests for null
        /// sees a value even when no level-specific AI attributes are linked.
        /// </summary>
        [PropertyMetadata(propertyName: "AI Attributes", category: "AI",
            description: "AI attributes for this level; when empty the game's AI attributes are used")]
        public Reference<DolphinAIAttributes> AIAttributes { get; set; } = new Reference<DolphinAIAttributes>();
        #endregion

        #region Non-precept Properties
        /// <summary>
        /// The setter is private, and InitializeTransientLevel is the only shown code that sets the
        /// flag; it only ever sets it to true, with no reset.
        /// </summary>
        public bool IsTransient { get; private set; }
        public bool LoadedAutomation;
        #endregion

        #region Interfaces
        /// <summary>
        /// Runs its steps in a fixed order: ambient audio tags, game mode config values, placed
        /// entities, ramps, set pieces, then two layer-type chains. A null top-level property skips
        /// its step. Nothing is returned; all effects land on attributeDB through the two local
        /// helpers and the direct ResolveAtrributeHandle and ForceAttributeChain calls.
        /// </summary>
        public void OnLoad(IAttributeDatabase attributeDB)
        {
            // Resolves a handle (an audio tag or a reference) as an ObjectBase, passing true for
            // the database's boolean flag. The resolved object is not used here; the call is made
            // only for its effect on the database.
            void Resolve(object handle)
            {
                attributeDB.ResolveAtrributeHandle<ObjectBase>(handle, true);
            }

            // The two resolver interfaces are tried in order, and only the first one that matches
            // is used. A database that implements both only gets the IEntityReferenceResolver
            // call. One that implements neither is left untouched. The chains are keyed by the
            // short type names of the engine's generic variable behaviours.
            void ForceGenericVariableBehaviours()
            {
                // The three names are forced on every call. For example, a level with 5 placed
                // entities, 3 ramps and 2 set pieces makes 10 calls, and so 30 ForceAttributeChain
                // calls, before the final two.
                foreach (var typeName in new[] { "EntitySpawnBase", "SelectEntitySpawn", "ScriptModule" })
                {
                    if (attributeDB is IEntityReferenceResolver resolver)
                    {
                        resolver.ForceAttributeChain(typeName);
                    }
                    else if (attributeDB is IAttributeReferenceResolver resolver2)
                    {
                        resolver2.ForceAttributeChain(typeName);
                    }
                }
            }
            
            // Each ambient audio node carries two tags: its category and its mapped category. Both
            // are resolved, so every node must be non-null, although a null array is allowed.
            if (this.AmbientAudioDecoration != null)
            {
                foreach (var ambientAudioEnvironment in AmbientAudioDecoration)
                {
                    Resolve(ambientAudioEnvironment.Category);
                    Resolve(ambientAudioEnvironment.MappedCategory);
                }
            }

            if (this.GameModeConfigurations != null)
            {
                foreach (var gameModeConfiguration in this.GameModeConfigurations)
                {
                    // Every level specific config option is resolved, plus every value in its
                    // list. This walk does not check the option lists or value lists for null.
                    foreach (var option in gameModeConfiguration.LevelSpecificConfigOptions)
                    {
                        var config = attributeDB.ResolveAtrributeHandle<GameModeDefinitionConfigAttribute>(option, true);
                        // The resolved config is used directly, and each of its ConfigValues is
                        // passed to Resolve. For example, 2 configurations with 3 options each and
                        // 4 values per option give 6 option resolves and 24 value resolves.
                        foreach (var value in config.ConfigValues)
                        {
                            Resolve(value);
                        }
                    }
                }
            }

            // The handle is checked here, and the resolved layer is checked again with the
            // null-conditional below, because resolving a non-null handle may still yield null.
            if (this.PlacedEntitiesLayer != null)
            {
                var placedEntities = attributeDB.ResolveAtrributeHandle<PlaceableEntityLayer>(this.PlacedEntitiesLayer, true);
                if (placedEntities?.PlacedEntities != null)
                {
                    foreach (var ent in placedEntities.PlacedEntities)
                    {
                        // The entity itself is not passed on. Only the number of entities matters:
                        // 5 entities force the same three chains 5 times.
                        ForceGenericVariableBehaviours();
                    }
                }
            }

            if (this.Ramps != null)
            {
                // The ramp entries are never read, so null entries in the array do not stop the
                // loop.
                foreach (var ramp in this.Ramps)
                {
                    ForceGenericVariableBehaviours();
                }
            }

            if (this.SetDecorationRef != null)
            {
                // The resolved layer and its SetDecoration array are null-checked before counting,
                // as with the placed entity layer above.
                var setDec = attributeDB.ResolveAtrributeHandle<SetPieceLayer>(SetDecorationRef, true);

                if (setDec?.SetDecoration != null)
                {
                    var validPieces = setDec.SetDecoration;
                    // Repeats the three forced chains once per set piece, so they are only
                    // forced when there is at least one piece.
                    for (int i = 0; i < validPieces.Length; i++)
                    {
                        ForceGenericVariableBehaviours();
                    }
                }
            }

            // These two calls run even when PlacedEntitiesLayer or SetDecorationRef is null, so
            // both layer types' chains are forced once on every OnLoad.
            attributeDB.ForceAttributeChain<PlaceableEntityLayer>();
            attributeDB.ForceAttributeChain<SetPieceLayer>();
        }

        /// <summary>
        /// Marks the instance as transient by setting IsTransient; nothing else about the level
        /// changes.
        /// </summary>
        public void InitializeTransientLevel()
        {
            IsTransient = true;
        }

        /// <summary>
        /// Returns null when ScriptModule is null, empty or only whitespace. Otherwise it returns a
        /// require call with the module name placed inside a double-quoted string literal.
        /// </summary>
        public string GetOnLoadScript()
        {
            if (String.IsNullOrWhiteSpace(ScriptModule))
            {
                return null;
            }
            // Backslashes must be doubled before quotes are escaped. Otherwise the backslash added
            // in front of each quote would itself be doubled, leaving the quote unescaped. For
            // example, a\b"c becomes a\\b\"c, giving require("a\\b\"c").
            var escapedModule = ScriptModule.Replace("\\", "\\\\").Replace("\"", "\\\"");
            return $"require(\"{escapedModule}\")";
        }
        #endregion

        #region Inner Classes / Structures

        #region PlaceableEntityDescriptors
        /// <summary>
        /// Places one entity by grid cell, with an orientation given as a grid neighbour, a player
        /// slot and an optional team. EntityBlueprint is the only member marked RequiredReference.
        /// Both PlaceableEntityLayer and PowerUpLayer store arrays of this type.
        /// </summary>
        public class PlaceableEntityDescriptor : IMapPlaceableData
        {
            public int CellX { get; set; }
            public int CellY { get; set; }
            public GridCellNeighbour Orientation { get; set; }
            public int PlayerSlot { get; set; }
            public Reference<TeamAttributes> Team { get; set; }
            [RequiredReference]
            public Reference<EntityBlueprint> EntityBlueprint { get; set; }
            public Reference<RequirementBase> SpawnRequirement { get; set; }
            public string ScriptVariableName { get; set; }
            public string OutlinerPath { get; set; }
        }

        /// <summary>
        /// OnLoad resolves this layer through PlacedEntitiesLayer and uses its PlacedEntities array
        /// only for its length.
        /// </summary>
        [AttributeType]
        public class PlaceableEntityLayer : ObjectBase
        {
            [PropertyMetadata(isRequired: true, propertyName: "Placed Entities", category: "Misc",
                description: "Placed Entity collection")]
            [JsonElement(Name = "PlacedEntities")]
            public PlaceableEntityDescriptor[] PlacedEntities { get; set; }
        }

        /// <summary>
        /// Reuses PlaceableEntityDescriptor for its power ups and requires a
        /// PowerUpManagerAttributes reference alongside them.
        /// </summary>
        [AttributeType]
        public class PowerUpLayer : ObjectBase
        {
            [PropertyMetadata(isRequired: true, propertyName: "Placed Power Up Entities", category: "Power Ups",
                description: "Placed Power Up Entity collection")]
            public PlaceableEntityDescriptor[] PlacedPowerUpEntities { get; set; }

            [RequiredReference]
            [PropertyMetadata(isRequired: true, propertyName: "Power Up Manager Attributes", category: "Power Ups",
                description: "Power Up Manager Attributes")]
            public Reference<PowerUpManagerAttributes> PowerUpManagerAttributes { get; set; }
        }
        #endregion

        #region PlaceableTierDescriptors
        /// <summary>
        /// Positions a tier piece by cell with a rotation index, a hidden flag and a Suid tier
        /// identifier. Unlike the entity and start location types, it does not implement
        /// IMapPlaceableData.
        /// </summary>
        public class PlaceableTierDescriptor
        {
            public int CellX { get; set; }
            public int CellY { get; set; }

            public int RotationIndex { get; set; }
            public bool IsHidden { get; set; }

            public Suid TierID { get; set; }
        }
        #endregion

        #region LoadoutLocations
        /// <summary>
        /// A player start point. Unlike PlaceableEntityDescriptor, its position is a Vector2
        /// MapLocation rather than integer cell coordinates, and it carries a PlayerSpawnLoadout
        /// reference.
        /// </summary>
        public class LoadoutLocation : IMapPlaceableData
        {
            private const string kTeam1Name = "TeamAttributes - t_team1";
            private const string kTeam2Name = "TeamAttributes - t_team2";
            private const string kTeam3Name = "TeamAttributes - t_team3";
            private const string kTeam4Name = "TeamAttributes - t_team4";
            private const string kTeam5Name = "TeamAttributes - t_team5";
            private const string kTeam6Name = "TeamAttributes - t_team6";
            private const string kTeam7Name = "TeamAttributes - t_team7";
            private const string kTeam8Name = "TeamAttributes - t_team8";

            private int mTeamID;

            #region Precept Properties
            public string OutlinerPath { get; set; }
            public Vector2 MapLocation { get; set; }
            public GridCellNeighbour Orientation { get; set; }
            public Reference<PlayerSpawnLoadout> Loadout { get; set; }
            public Reference<TeamAttributes> Team { get; set; }
            /// <summary>
            /// TeamID has no setter and returns mTeamID, separately from the Team reference above.
            /// </summary>
            public int TeamID => mTeamID;
            #endregion
        }
        #endregion

        #endregion
    }
}
