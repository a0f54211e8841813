/*
 * Relays enqueue-action events to the Lua callbacks registered as ActionExecuted, reusing
 * LuaEventBase's shared context table and dispatch.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class ActionExecutedEvent:LuaEventBase<EnqueueActionEvent>
    {
        /// <summary>
        /// These are the table keys Lua scripts use to read the executing entity, the commander,
        /// the principal, the accessory and the action.
        /// </summary>
        public const string kExecutingEntity = "executingEntity";
        public const string kExecutingCommander = "executingCommander";
        public const string kPrincipal = "principal";
        public const string kAccessory = "accessory";
        public const string kAction = "action";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.ActionExecuted;
        }

        /// <summary>
        /// Writes nothing, so callbacks receive the base context table unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(EnqueueActionEvent ev)
        {
        }
    }
}
