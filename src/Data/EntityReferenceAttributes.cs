using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Attributes for EntityReferenceComponents
    /// EntityReferenceAttributes are responsible for:
    /// (1) Storing settings for which entity to relate to EntityReferenceComponent
    /// </summary>
    [AttributeType]
    public sealed class EntityReferenceAttributes : EntityBlueprintElement
    {
        #region Fields

        /// <summary>
        /// Required reference. It names the blueprint that animators spawn, and this class only
        /// stores it.
        /// </summary>
        private Reference<EntityBlueprint> _entityToSpawn;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Construct the attributes with default values
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityReferenceAttributes()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The entity to spawn for this spawner.
        /// Animators should spawn this entity when spawning is to be done.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(
            isAnimatable: true,
            category: "Battle Lines",
            subCategory: "Entity to Spawn",
            description: "A reference to the entity to spawn")]
        public Reference<EntityBlueprint> EntityToSpawn { get => _entityToSpawn; set => _entityToSpawn = value; }

        #endregion Properties
    }
}
