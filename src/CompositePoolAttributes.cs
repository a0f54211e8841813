using Carbon.Attributes;

namespace Carbon.Simulation.Path
{
    /// <summary>
    /// Configurations for the pools of simulation object types and their budgets; the game
    /// attributes must reference one.
    /// </summary>
    [AttributeType]
    public sealed class CompositePoolAttributes : ObjectBase
    {
    }
}
