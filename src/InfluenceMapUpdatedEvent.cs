/*
 * Pooled external event that carries the influence map which changed. GetEvent always sets Name to
 * Name.ANY, so Clone, which copies only the map, yields an event with equal fields.
 */
using Carbon.Core;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public class InfluenceMapUpdatedEvent<T> : ExternalEvent<InfluenceMapUpdatedEvent<T>>
    where T : struct, System.IEquatable<T>
  {
    #region Fields

    Name mName;
    InfluenceMap<T> mInfluenceMap;

    #endregion

    #region Properties

    public Name Name { get => mName; private set => mName = value; }
    public InfluenceMap<T> InfluenceMap { get => mInfluenceMap; protected set => mInfluenceMap = value; }

    #endregion

    #region Methods

    public override InfluenceMapUpdatedEvent<T> Clone()
    {
      return GetEvent(mInfluenceMap);
    }

    public static InfluenceMapUpdatedEvent<T> GetEvent(InfluenceMap<T> influenceMap)
    {
      var e = Reserve();
      e.InfluenceMap = influenceMap;
      e.Name = Name.ANY;
      return e;
    }

    protected override void OnEventReleased()
    {
      mName = Name.ANY;
      // Dropping the map on release keeps a pooled event from holding a reference to it.
      mInfluenceMap = default;
    }

    #endregion
  }
}
