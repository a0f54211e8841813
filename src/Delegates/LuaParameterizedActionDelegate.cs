using Carbon.Core.Delegates;
using Carbon.Scripting.Lua;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Delegates
{
  /// <summary>
  /// Pooled delegate that holds a Lua closure and its environment for a callback taking one
  /// argument of type T.
  /// </summary>
  public sealed class LuaParameterizedActionDelegate<T> : PooledDelegateBase<LuaParameterizedActionDelegate<T>>, IParameterizedActionDelegate<T>
  {
    private LuaClosure mCallback;
    private LuaEnv mLuaEnv;

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
    }

    //----------------- IParameterizedActionDelegate --------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(T argument)
    {
    }
  }

  /// <summary>
  /// Pooled delegate that holds a Lua closure and its environment for a callback with no arguments.
  /// </summary>
  public sealed class LuaUnparameterizedActionDelegate : PooledDelegateBase<LuaUnparameterizedActionDelegate>, IUnparameterizedActionDelegate
  {
    private LuaClosure mCallback;
    private LuaEnv mLuaEnv;

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
    }

    //----------------- IUnparameterizedActionDelegate -----------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
    }
  }
}
