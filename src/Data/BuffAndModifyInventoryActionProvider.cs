/*
 * Designer data for an action that both buffs and modifies an inventory. It holds one nested
 * provider for each half. When asked for an action, it builds a BuffAndModifyInventoryAction from
 * itself.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class BuffAndModifyInventoryActionProvider : ActionProviderBase
    {
        /// <summary>
        /// This nested provider carries the buff half of the combined action. It is stored
        /// directly, not as a reference, so it is edited as part of this provider.
        /// </summary>
        private ModifyBuffActionProvider modifyBuff;
        [PropertyMetadata(true, "Inventory Buff Action", "Action Settings",
            "The buff action to be applied to an inventory")]
        public ModifyBuffActionProvider ModifyBuff
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => modifyBuff;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => modifyBuff = value;
        }

        private ModifyInventoryActionProvider modifyInventory;
        [PropertyMetadata(true, "Modify Inventory Action", "Action Settings",
                   "The modify action to be applied to an inventory")]
        public ModifyInventoryActionProvider ModifyInventory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => modifyInventory;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => modifyInventory = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The new action receives this provider and reaches both nested providers through it.
            return new BuffAndModifyInventoryAction(this);
        }
    }
}
