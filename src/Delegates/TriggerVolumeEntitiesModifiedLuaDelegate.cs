/*
 * Declares a pooled delegate that takes one simulation entity, with fields for a Lua closure and
 * its environment. Its Execute and its release hook both have empty bodies, so a call does nothing
 * with the entity.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Io;
using Carbon.Pathing;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Modding;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Delegates
{
  public sealed class TriggerVolumeEntitiesModifiedLuaDelegate : PooledDelegateBase<TriggerVolumeEntitiesModifiedLuaDelegate>, IParameterizedActionDelegate<Entity<Sim>>
  {
    private LuaClosure mOnEntitiesModifiedAction;
    private LuaEnv mLuaEnv;

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
    }

    //----------------- IParameterizedActionDelegate --------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(Entity<Sim> predicateEntity)
    {
    }
  }
}
