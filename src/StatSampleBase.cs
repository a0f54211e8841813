/*
 * Pooled stat samples, where the untyped base holds the attributes, sample scope and player slot,
 * and the generic base adds one static StackPool per concrete sample type. InitializePool must run
 * before Reserve or Release, since both use sSamplePool, and ShutdownPool clears it. Derived types
 * get instances through the protected Reserve, which checks scope and slot before filling the
 * fields. They give instances back with Release, which calls OnRelease and then returns the
 * instance to the pool.
 */
using Carbon.Core;
using Carbon.Core.Pooling;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
  public abstract class StatSampleBase : IReleasable
  {
    #region Fields

    private StatAttributesBase mAttributes;
    private StatSampleScope mScope;
    private int mPlayerSlotIndex;

    #endregion

    #region Methods

    public abstract void Release();
    
    #endregion

    #region Properties

    public StatAttributesBase Attributes 
    { 
      get => mAttributes; 

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected set
      {
        // Null throws ArgumentNullException, so once set, Attributes is never null.
        mAttributes = value ?? throw new ArgumentNullException(nameof(Attributes));
      }
    }
    public StatSampleScope Scope 
    { 
      get => mScope;

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected set
      {
        mScope = value;
      }
    }
    public int PlayerSlotIndex 
    { 
      get => mPlayerSlotIndex;

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected set
      {
        mPlayerSlotIndex = value;
      }
    }

    #endregion
  }

  [PooledType]
  public abstract class StatSampleBase<TStatSample>
    : StatSampleBase
    where TStatSample : StatSampleBase<TStatSample>, new()
  {
    #region Static Fields

    /// <summary>
    /// Static fields belong to each closed generic type, so every TStatSample has its own pool.
    /// </summary>
    private static StackPool<TStatSample> sSamplePool;

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitializePool(PoolManager poolManager)
    {
      sSamplePool = new StackPool<TStatSample>();
      poolManager.AddPool(sSamplePool);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ShutdownPool()
    {
      sSamplePool = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static TStatSample Reserve(
      StatAttributesBase attributes, 
      StatSampleScope scope, 
      int playerSlotIndex = -1)
    {
      // The scope must be one of those that the attributes list in SampleScopes.
      Depends.Require(
        ScopeUtility.ContainsScope(attributes.SampleScopes, scope),
        "Attributes {0} doesn't support sample scope {1}.",
        attributes,
        scope);
      // Only PerPlayer scope needs a slot of 0 or more, and the default of -1 is accepted for
      // other scopes.
      Depends.Require(
        scope != StatSampleScope.PerPlayer ||
        playerSlotIndex >= 0,
        "PerPlayer scope requires valid player index: {0}",
        playerSlotIndex);

      TStatSample sample = sSamplePool.Reserve();

      sample.Attributes = attributes;
      sample.Scope = scope;
      sample.PlayerSlotIndex = playerSlotIndex;

      return sample;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public sealed override void Release()
    {
      // OnRelease runs first, so derived data is cleared before the instance goes back to the pool
      // and can be reserved again.
      OnRelease();
      sSamplePool.Release((TStatSample)this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnRelease()
    {
    }

    #endregion
  }
}
