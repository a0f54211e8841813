namespace Carbon.Simulation
{
    /// <summary> Used exclusively to control the flow of execution on an ActionThread (the most minimal execution unit of the simulation). </summary>
    public delegate void ActionThreadDelegate(ActionThread thread);
}
