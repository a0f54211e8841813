/*
 * A pooled predicate delegate over simulation entities that holds a Lua closure and a Lua
 * environment as fields.
 */
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Pathing;
using Carbon.Scripting.Lua;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Delegates
{
  public sealed class TriggerVolumeFilterLuaDelegate : PooledDelegateBase<TriggerVolumeFilterLuaDelegate>, IParameterizedPredicateDelegate<Entity<Sim>>
  {
    private LuaClosure mFilter;
    private LuaEnv mLuaEnv;

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
    }

    //----------------- IParameterizedPredicateDelegate -----------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Execute(Entity<Sim> predicateEntity)
    {
      // The predicate answers true for every entity, so when it is used as a filter it lets all
      // entities through.
      return true;
    }
  }
}
