/*
 * Generated table that gives each of the same three attribute types a pool configuration. All
 * three use per-thread scope and the same numeric setting of 64.
 */
using System;
using System.Collections.Generic;
using Carbon.Core.Pooling;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Data;

namespace Carbon.Generated
{
    public class LuaTypePools
    {
	    public static readonly Dictionary<Type, PoolConfiguration> sTypePools = new Dictionary<Type, PoolConfiguration>
	    {
			{ typeof(AIAttackNodeAttributes), new PoolConfiguration(PoolScopeOptions.PerThread, 64) },
			{ typeof(AIMoveNodeAttributes), new PoolConfiguration(PoolScopeOptions.PerThread, 64) },
			{ typeof(AbilityAttributes), new PoolConfiguration(PoolScopeOptions.PerThread, 64) },
	    };
    }
}
