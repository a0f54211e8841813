namespace Carbon.Simulation.RTS
{
    /// <summary>
    /// The runtime finder type that AreaOfEffectAttributes names for its area search. Callers only
    /// ask for the type; the search itself is not part of this class yet.
    /// </summary>
    public sealed class RTSAreaOfEffectTargetFinder
    {
    }
}
