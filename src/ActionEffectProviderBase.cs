namespace Carbon.Simulation
{
    /// <summary>
    /// Base of the actions that provide an effect; ActionBase.IsActionStateful counts them as
    /// stateful.
    /// </summary>
    public abstract class ActionEffectProviderBase : ActionBase
    {
    }
}
