namespace Carbon.Simulation
{
    /// <summary>
    /// The animation a placed building's base state plays; None until it is placed.
    /// </summary>
    public enum AnimationState
    {
        None,
        Idle,
    }
}
