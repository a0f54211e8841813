/*
 * Data for a spawn location's starting loadout: a list of entities, each with an offset from the
 * spawn point, a blueprint and an optional requirement for spawning it.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;

using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class PlayerSpawnLoadout : ObjectBase
    {
        #region Inner Types

        public class PlaceableEntityLocation
        {
            #region Properties

            public Vector2 OffsetFromSpawn { get; set; }

            /// <summary>
            /// Only the blueprint carries RequiredReference; SpawnRequirement may be left unset.
            /// </summary>
            [RequiredReference]
            public Reference<EntityBlueprint> EntityBlueprint { get; set; }
            public Reference<RequirementBase> SpawnRequirement { get; set; }

            #endregion Properties
        }

        #endregion Inner Types

        #region Fields

        private PlaceableEntityLocation[] _startingEntities;
        #endregion Fields

        #region Properties

        /// <summary>
        /// The data is read and written in JSON under the name StartingEntityPositions rather than
        /// the property name, so changing that name stops existing data from loading into this
        /// property.
        /// </summary>
        [JsonElement(Name = "StartingEntityPositions")]
        [PropertyMetadata(true, "Starting Entity Positions", "Starting Location", "The positions of the starting units when spawning at this location.")]
        public PlaceableEntityLocation[] StartingEntities { get => _startingEntities; set => _startingEntities = value; }

        #endregion Properties
    }
}
