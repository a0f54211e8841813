/*
 * States of an objective: inactive, active, complete or failed.
 */
namespace Carbon.Simulation
{
    public enum ObjectiveStatus
    {
        Inactive,
        Active,
        Complete,
        Failed
    }
}
