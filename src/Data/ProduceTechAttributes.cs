/*
 * Holds the blueprint data for producing a tech: which tech to produce, and whether it goes to the
 * commander's tech tree or to the producing entity. Both values are plain fields behind animatable
 * properties, and the empty constructor sets neither, so the flag starts false.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data.ComponentCommand.TechCommand;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// This class has no logic of its own and is only data attached to an entity blueprint.
    /// </summary>
    [AttributeType]
    public sealed class ProduceTechAttributes : EntityBlueprintElement
    {
        #region Fields

        /// <summary>
        /// Backs TechToProduce, which is marked as a required reference.
        /// </summary>
        private Reference<TechAttributes> _techToProduce;
        /// <summary>
        /// Stays false unless the data sets it; the property's description then has the tech go to
        /// the producing entity.
        /// </summary>
        private bool _useCommanderTechTree;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Tech to be added by this command
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Tech",
            subCategory: "Tech To Produce",
            description: "Tech to be produced with this EntityBlueprint")]
        [RequiredReference]
        public Reference<TechAttributes> TechToProduce { get => _techToProduce; set => _techToProduce = value; }

        /// <summary>
        /// Whether to propogate the new tech to the commander rather than the entity directly
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Tech",
            subCategory: "Use Commander Tech Tree",
            description: "If the tech should be applied to the commander who initiated the production, or the entity producing the tech.")]
        public bool UseCommanderTechTree { get => _useCommanderTechTree; set => _useCommanderTechTree = value; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Constructs a blank ProduceTechAttributes
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProduceTechAttributes() { }

        #endregion Constructor
    }
}
