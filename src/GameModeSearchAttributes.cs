using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    /// A game mode search that levels place themselves in; each level that refers to one must
    /// find it.
    /// </summary>
    [AttributeType]
    public sealed class GameModeSearchAttributes : ObjectBase
    {
    }
}
