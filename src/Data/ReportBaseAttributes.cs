using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Base of the game data that configures a reporter; the reporter service keys reporters by the
    /// reporter type together with its attributes type.
    /// </summary>
    public abstract class ReportBaseAttributes : ObjectBase
    {
    }
}
