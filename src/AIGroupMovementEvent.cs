using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
  /// The events that AIGroupService is sending out regard the AIGroup and its properties.
  /// The AIGroup is pretty much a representaiton of a player 
  /// commanding its troops to do anything or let them do pre-deterined actyions.
  /// 
  /// Developer: This event class represents these event possiblities and the AIGroupService will send
  /// __these__ events to its processor. Therefore it contains some EventType enumerable to specifiy the possible events
  public sealed class AIGroupMovementEvent : SynchronousEvent<AIGroupMovementEvent>
  {
    /// <summary>
    /// None is the value restored on release.
    /// </summary>
    public enum EventType
    {
      None,
      MemberAtDestination,
      GroupAtDestination
    }

    /// The affected AIGroup of this event
    public Entity<Sim> AIGroup;

    /// The affected member of the AIGroup of this event
    public Entity<Sim> GroupMember;

    /// Each event has a certain type that will denote what action will happen in the AIGroup, eg.: moveing, changing abilities, etc..
    public EventType Type;

    /// <summary>
    ///   An event bundling several AIGroup-realted events the processor might listen to.
    /// </summary>
    /// <param name="type">What type the events is meant to communicate.</param>
    /// <param name="aiGroup">The group responsible for activating the event.</param>
    /// <param name="groupMember">The specific member responsible for activating the event.</param>
    /// <returns>An AIGroupMovementEvent object containg all the vital information about the occurencance.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static AIGroupMovementEvent GetEvent(EventType type, Entity<Sim> aiGroup, Entity<Sim> groupMember)
    {
      // OnEventReleased resets every field, so a reused instance carries no group, member or type
      // from an earlier send. Set all three fields here on every fetch.
      AIGroupMovementEvent aiGroupEvent = GetEvent();
      aiGroupEvent.AIGroup = aiGroup;
      aiGroupEvent.GroupMember = groupMember;
      aiGroupEvent.Type = type;
      return aiGroupEvent;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnEventReleased()
    {
      this.AIGroup = default;
      this.GroupMember = default;
      this.Type = EventType.None;
    }
  }
}
