using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    /// Game data naming a reason why something failed (a requirement, too little of an inventory); the
    /// host shows its feedback.
    /// </summary>
    [AttributeType]
    public sealed class FailureID : ObjectBase
    {
    }
}
