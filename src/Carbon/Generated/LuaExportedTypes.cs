/*
 * Generated table that maps each type's own class name to that type, for the three attribute types
 * listed for Lua export.
 */
using System.Collections.Generic;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Data;

namespace Carbon.Generated
{
    public class LuaExportedTypes
    {
        public static readonly Dictionary<string, System.Type> sExportedTypes =
            new Dictionary<string, System.Type>()
		{
			{ "AIAttackNodeAttributes", typeof(AIAttackNodeAttributes) },
			{ "AIMoveNodeAttributes", typeof(AIMoveNodeAttributes) },
			{ "AbilityAttributes", typeof(AbilityAttributes) },
        };
    }
}
