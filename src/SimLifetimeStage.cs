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
        /// <summary>
        /// The level script's stages between set-up and running, which the events module steps
        /// through: its script has run, then the scripts are ready, then the simulation is.
        /// </summary>
        LuaScriptExecuted = 32,
        ScriptsReady = 34,
        Ready = 36,
        Running = 40,
        PreTeardown = 50,
        Teardown = 60,
    }
}
