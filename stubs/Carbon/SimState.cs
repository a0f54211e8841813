// Stands in for the absent engine: the state of a simulation as its owner sees it.
namespace Carbon.Sim
{
    public enum SimState
    {
        Running,
        Completed,
    }
}
