using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

using Carbon.Core.ExceptionHandling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Individual armor type class.
    /// </summary>
    [AttributeType]
    public class ArmorTypeAttributes : ObjectBase
    {
        #region Fields

        /// <summary>
        /// Required string, because this name is shown to players.
        /// </summary>
        private string _armorName;
        #endregion Fields

        #region Properties

        /// <summary>
        /// The armor name which can be displayed to players
        /// </summary>
        [RequiredString]
        [PropertyMetadata(
            isAnimatable: true,
            category: "Armor",
            subCategory: "Armor Display Name",
            description: "Name of the armor")]
        public string ArmorName { get => _armorName; set => _armorName = value; }


        #endregion Properties
    }

    /// <summary>
    /// Definition of the armor component.
    /// </summary>
    [AttributeType]
    public sealed class ArmorAttributes : EntityBlueprintElement
    {
        public static readonly string Key = nameof(ArmorAttributes);

        #region Fields

        /// <summary>
        /// The damage calculation combines this armor type with the damage type and the weapon
        /// type.
        /// </summary>
        private Reference<ArmorTypeAttributes> _armorType;
        /// <summary>
        /// No range is enforced here, unlike the multiplier.
        /// </summary>
        private Real _armorAmount;
        /// <summary>
        /// Must be zero or more. The constructor defaults it to one, so data that leaves
        /// it out gets a multiplier of one.
        /// </summary>
        private Real _damageReceivedMultiplier;
        #endregion Fields

        #region Constructor

        /// <summary>
        /// Construct the attributes with default values
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ArmorAttributes()
        {
            _damageReceivedMultiplier = Real.One;
        }

        #endregion
        #region Properties

        /// <summary>
        /// indicates the armor type for the entity.  This bases off of calculations between the specified armor type, damage type, and
        /// weapon type.
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Armor",
            subCategory: "Armor type",
            description: "Specifies the armor type")]
        public Reference<ArmorTypeAttributes> ArmorType { get => _armorType; set => _armorType = value; }

        /// <summary>
        /// The amount of damage that the specified armor protects against.
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Armor",
            subCategory: "Armor amount",
            description: "Specifies the amount of protection provided by the armor")]
        public Real ArmorAmount { get => _armorAmount; set => _armorAmount = value; }

        /// <summary>
        /// The amount of multiplier to apply to the armor
        /// </summary>
        [ValueRange(MinValue = 0.0d)]
        [PropertyMetadata(
            isAnimatable: true,
            category: "Armor",
            subCategory: "Damage multiplier",
            description: "")]
        public Real DamageReceivedMultiplier { get => _damageReceivedMultiplier; set => _damageReceivedMultiplier = value; }

        #endregion
    }
}
