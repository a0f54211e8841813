using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// This event marks the end of the level loading process and the game should be underway.
    /// <para/>The systems that subscribe to respond to this event:
    /// </summary>
    public class GameStartEvent : ExternalEvent<GameStartEvent>
    {
        public override GameStartEvent Clone()
        {
            return GetEvent();
        }

        public static GameStartEvent GetEvent()
        {
            return Reserve();
        }

        protected override void OnEventReleased()
        {
        }
    }}
