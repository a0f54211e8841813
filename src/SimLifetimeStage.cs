namespace Carbon.Simulation
{
    public enum SimLifetimeStage
    {
        /// <summary>
        /// Spaced values so stages can be compared by order; Invalid sorts before every real stage.
        /// </summary>
        Invalid = -1,
        None = 0,
        Instantiation = 10,
        Setup = 20,
        PostSetup = 30,
        Running = 40,
        PreTeardown = 50,
        Teardown = 60,
    }
}
