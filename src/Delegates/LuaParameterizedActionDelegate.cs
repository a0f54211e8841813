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

    /// <summary>
    /// The closure is called in the environment with the argument each time the delegate runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public LuaParameterizedActionDelegate<T> Initialize(LuaClosure callback, LuaEnv luaEnv)
    {
      mCallback = callback;
      mLuaEnv = luaEnv;
      return this;
    }

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
      mCallback = null;
      mLuaEnv = null;
    }

    //----------------- IParameterizedActionDelegate --------------------------
    /// <summary>
    /// A Lua error is printed to the environment and the caller goes on.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(T argument)
    {
      try
      {
        mLuaEnv.LuaCallBegin(mCallback);
        mLuaEnv.LuaCallPushArgument(argument);
        mLuaEnv.LuaCallInvoke();
        mLuaEnv.LuaCallEnd();
      }
      catch (LuaInterpreterException ex)
      {
        mLuaEnv.Print(ex.Message);
      }
    }

    /// <summary>
    /// The delegate stands for its closure, which is numbered alike on every peer.
    /// </summary>
    public override int GetHashCode()
    {
      return mCallback != null ? mCallback.GetHashCode() : 0;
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
