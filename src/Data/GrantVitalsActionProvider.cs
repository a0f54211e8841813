/*
 * Describes an inventory to give an entity, with a flag that ties its amounts to armor, and builds
 * a GrantVitalsAction that receives this provider.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Datum;
using Carbon.Simulation.Validation;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class GrantVitalsActionProvider : ActionProviderBase
    {
        #region Fields

        /// <summary>
        /// Created eagerly, so reading InventoryToGrant on a fresh provider yields a default-built
        /// object rather than null.
        /// </summary>
        private InventoryCapacityAttributes mInventoryToGrant = new InventoryCapacityAttributes();

        #endregion

        [PropertyMetadata(true, "Inventory To Grant", "Vitals", "The definition of the inventory to grant to the entity.")]
        public InventoryCapacityAttributes InventoryToGrant
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mInventoryToGrant; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mInventoryToGrant = value; }
        }

        /// <summary>
        /// When set, the granted inventory starts and caps at the entity's armor amount.
        /// </summary>
        [PropertyMetadata(true, "Is Override By Armor", "Vitals", "Use the entity's armor amount as the granted inventory's starting amount and maximum.")]
        public bool IsOverrideByArmor { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The action gets the provider itself, so it can reach both InventoryToGrant and
            // IsOverrideByArmor through it.
            return new Carbon.Simulation.GrantVitalsAction(this);
        }
    }
}
