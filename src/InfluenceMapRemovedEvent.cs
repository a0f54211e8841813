/*
 * Pooled external event naming an influence map removed for a team entity. GetEvent reserves an
 * instance and fills both fields, and Clone reserves a second instance with the same values.
 * OnEventReleased resets the fields, so a reused instance carries no old team or name.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
  public class InfluenceMapRemovedEvent : ExternalEvent<InfluenceMapRemovedEvent>
  {
    #region Fields

    private Entity<Sim> mTeamEntity;
    private Name mName;

    #endregion

    #region Properties

    public Entity<Sim> TeamEntity { get => mTeamEntity; private set => mTeamEntity = value; }
    public Name Name { get => mName; private set => mName = value; }

    #endregion

    #region Methods

    public override InfluenceMapRemovedEvent Clone()
    {
      return InfluenceMapRemovedEvent.GetEvent(mTeamEntity, mName);
    }

    public static InfluenceMapRemovedEvent GetEvent(
      Entity<Sim> teamEntity,
      Name name)
    {
      var e = Reserve();
      e.TeamEntity = teamEntity;
      e.Name = name;
      return e;
    }

    protected override void OnEventReleased()
    {
      mTeamEntity = default;
      // Name.ANY is the reset value, the same one the updated event uses.
      mName = Name.ANY;
    }

    #endregion
  }
}
