/*
 * Relays tech modifications on Sim entities to the Lua callbacks registered as TechModified,
 * through LuaEventBase's handler.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class TechModifiedEvent : LuaEventBase<Simulation.TechModifiedEvent<Sim>>
    {
        /// <summary>
        /// The operation key reads "techModifyOperation", which differs from its constant's name.
        /// </summary>
        public const string kTechOwner = "techOwner";
        public const string kTechAttributes = "techAttributes";
        public const string kCurrentTechState = "currentTechState";
        public const string kTechModifiedOperation = "techModifyOperation";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.TechModified;
        }

        /// <summary>
        /// Adds no fields to the table before dispatch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(Simulation.TechModifiedEvent<Sim> ev)
        {
        }
    }
}
