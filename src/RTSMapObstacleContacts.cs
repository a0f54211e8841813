using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
  /// <summary>
  /// Pooled record of an entity's map-bound contacts for the current tick, per axis, plus any other
  /// map constraint contacts.
  /// </summary>
  public sealed class RTSMapObstacleContacts : PooledComponentBase<Sim, RTSMapObstacleContacts>
  {
    #region Fields
    private const int kExpectedMapContacts = 8;

    public RTSMapContactData XMapBoundContactThisTick;
    public RTSMapContactData YMapBoundContactThisTick;

    private RTSCollisionAttributes mAttributes;

    private bool mRemainsInsideMapBoundsFallback;

    public readonly Collection<RTSMapContactData> MapConstraintContacts;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RTSMapObstacleContacts()
    {
      MapConstraintContacts = new Collection<RTSMapContactData>(kExpectedMapContacts);
      XMapBoundContactThisTick = RTSMapContactData.None;
      YMapBoundContactThisTick = RTSMapContactData.None;
    }
    #endregion

    #region Properties
    /// <summary>
    /// The collision attributes the contacts are kept for.
    /// </summary>
    public RTSCollisionAttributes Attributes
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mAttributes; }
    }

    public bool RemainsInsideMapBounds
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        // When map contacts are nonexistent there's a possibility that we haven't collected the contacts 
        // but the current entity action is capable of checking to see if it's inside but in the process 
        // set up the flag for remaining inside the map so we use this fallback to check for it once
        //
        if (XMapBoundContactThisTick.MapIndex == RTSMapContactData.kInvalidMapIndex &&
            YMapBoundContactThisTick.MapIndex == RTSMapContactData.kInvalidMapIndex)
        {
          return mRemainsInsideMapBoundsFallback;
        }

        return XMapBoundContactThisTick.RemainsInsideMap && YMapBoundContactThisTick.RemainsInsideMap;
      }
    }
    #endregion

    #region Reserve and Release
    /// <summary>
    /// Each Reserve sets the attributes and the fallback, and OnPoolObjectReleased resets both, so
    /// pooled state never carries over between uses.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static RTSMapObstacleContacts Reserve(RTSCollisionAttributes attributes, bool remainsInsideMapBoundsFallback = false)
    {
      var container = Reserve();
      container.mAttributes = attributes;
      container.mRemainsInsideMapBoundsFallback = remainsInsideMapBoundsFallback;

      return container;
    }
    #endregion

    #region PooledComponentBase
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
      MapConstraintContacts.Clear();

      XMapBoundContactThisTick.Clear();
      YMapBoundContactThisTick.Clear();

      mAttributes = null;
      mRemainsInsideMapBoundsFallback = false;
    }
    #endregion
  }
}
