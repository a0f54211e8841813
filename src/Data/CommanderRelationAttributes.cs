using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.ExceptionHandling;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// A CommanderRelationAttributes is responsible for:
    ///   Default information about how other Commanders relate to this Commander, allowing for calculation of
    ///   allied control for all allied Commanders, and whether allies automatically gain vision
    /// </summary>
    [AttributeType]
    public sealed class CommanderRelationAttributes : EntityBlueprintElement
    {
        #region Fields

        /// <summary>
        /// All four flags start false and ShareVisionFilter starts at the enum's zero value,
        /// because the constructor sets nothing. Data that omits a field gets those values.
        /// </summary>
        private bool _alliedControl;
        /// <summary>
        /// When false, the relations set here are meant to stay fixed for the whole match.
        /// </summary>
        private bool _allowDiplomacyModifications;
        /// <summary>
        /// The property description limits this to attacks by a neutral commander.
        /// </summary>
        private bool _hostileWhenAttacked;
        /// <summary>
        /// This is the relationship a commander needs before vision is shared, compared as a
        /// DiplomacyState value rather than a simple on/off flag.
        /// </summary>
        private DiplomacyState _shareVisionFilter;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Indicates that unit control should be shared between all allied players
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "CommanderRelation",
            subCategory: "AlliedControl",
            description: "Indicates that unit control should be shared between all allied players")]
        public bool AlliedControl { get => _alliedControl; set => _alliedControl = value; }

        /// <summary>
        /// Allows players to change commander relations with this commander during the game
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "CommanderRelation",
            subCategory: "Allow Diplomacy Modifications",
            description: "Allows players to change commander relations with this commander during the game.")]
        public bool AllowDiplomacyModifications { get => _allowDiplomacyModifications; set => _allowDiplomacyModifications = value; }

        /// <summary>
        /// Determines if this commander automatically becomes hostile to other commanders if it is attacked
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "CommanderRelation",
            subCategory: "Hostile When Attacked",
            description: "This commander will automatically become hostile if attacked by another neutral commander.")]
        public bool HostileWhenAttacked { get => _hostileWhenAttacked; set => _hostileWhenAttacked = value; }

        /// <summary>
        /// Determines if there is a filter to apply when determining if this commander should share vision
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "CommanderRelation",
            subCategory: "Share Vision Filter",
            description: "Determines the relationship to other commanders needed to share vision.")]
        public DiplomacyState ShareVisionFilter { get => _shareVisionFilter; set => _shareVisionFilter = value; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Construct the attributes with default values
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderRelationAttributes() { }

        #endregion
    }
}
