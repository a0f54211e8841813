using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Game data naming a notification that the audio systems play.
    /// </summary>
    [AttributeType]
    public sealed class NotificationID : ObjectBase
    {
    }
}
