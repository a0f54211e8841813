/*
 * Whether a grid layer change adds or removes.
 */
namespace Carbon.Simulation
{
    public enum GridLayerAction
    {
        Add,
        Remove
    }
}
