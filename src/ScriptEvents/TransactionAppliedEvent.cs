/*
 * Relays applied inventory transactions to the Lua callbacks registered as TransactionApplied. It
 * uses LuaEventBase's subscription and its shared context table.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class TransactionAppliedEvent : LuaEventBase<Simulation.TransactionAppliedEvent>
    {
        /// <summary>
        /// These keys name the receiving and source entities and the source's commander.
        /// </summary>
        public const string kTransactionReceivingEntity = "transactionReceivingEntity";
        public const string kTransactionSourceEntity = "transactionSourceEntity";
        public const string kTransactionSourceEntityCommander = "transactionSourceEntityCommander";
        /// <summary>
        /// Scripts read the amount moved under kTransactionAmount, and the inventory values before
        /// and after it under kLastAmount and kCurrentAmount.
        /// </summary>
        public const string kTransactionAmount = "transactionAmount";
        public const string kLastAmount = "lastAmount";
        public const string kInventoryID = "inventoryID";
        public const string kCurrentAmount = "currentAmount";
        /// <summary>
        /// The cap and the operator of the transaction are read under these two keys.
        /// </summary>
        public const string kAbsoluteCap = "absoluteCap";
        public const string kOperator = "operator";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.TransactionApplied;
        }

        /// <summary>
        /// Writes none of these keys, so callbacks receive the context table as it stands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(Simulation.TransactionAppliedEvent ev)
        {
        }
    }
}
