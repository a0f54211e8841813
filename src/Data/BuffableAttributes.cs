using Carbon.Attributes;
using Carbon.Core;
using LitJson;

namespace Carbon.Simulation.Data
{
    #region BuffableAttributes

    /// <summary>
    /// Attributes flag that an Entity can have buffs applied to it.
    /// </summary>
    [AttributeType]
    public sealed class BuffableAttributes : EntityBlueprintElement
    {
        #region Construction
        /// <summary>
        /// Constructs an instance.
        /// </summary>
        public BuffableAttributes() : base() { }
        #endregion

        #region Properties
        /// <summary>
        /// Sets the ActivationStage to "Production" to ensure that Entities with BuffableAttributes are created at the right time.
        /// </summary>
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.IncludeRange, typeof(EntityLifetimeStage), EntityLifetimeStage.Production)]
        public override EntityLifetimeStage ActivationStage
        {
            // Stored by the base class, so the Invalid remapping in the setter only applies to
            // values set through this override.
            get { return base.ActivationStage; }
            set
            {
                // None is treated as unset and becomes Production, so an entity with this
                // element always has a real activation stage.
                if (value == EntityLifetimeStage.None)
                    base.ActivationStage = EntityLifetimeStage.Production;
                else
                    base.ActivationStage = value;
            }
        }

        /// <summary>
        /// Null or empty means no buffs are added at the start of the game.
        /// </summary>
        private Reference<BuffAttributes>[] startingBuffs;
        [PropertyMetadata(true, Group = "Buffable", Description = "Any buffs to be added at the start of the game.", Name = "Starting Buffs")]
        public Reference<BuffAttributes>[] StartingBuffs { get { return startingBuffs; } set { startingBuffs = value; } }

        #endregion
    }

    #endregion
}
