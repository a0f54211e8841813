/*
 * Forwards simulation AI group movement events to the Lua callbacks registered under the
 * AIGroupMovementEvent firing type. It does this through the handler inherited from LuaEventBase.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class AIGroupMovementEvent : LuaEventBase<Simulation.AIGroupMovementEvent>
    {
        public const string kAIGroup = "aigroup";
        public const string kPrincipal = "principal";

        protected override ScriptEventTypes ScriptFiringType
        {
            // The base handler uses this value to ask the provider which callbacks to run.
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.AIGroupMovementEvent;
        }

        /// <summary>
        /// Adds nothing to the shared context table, so callbacks receive the table as it already
        /// stands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(Simulation.AIGroupMovementEvent ev)
        {
        }
    }
}
