/*
 * Outcomes of validating a task: success, delayed, or canceled.
 */
namespace Carbon.Simulation
{
    public enum TaskValidateResult
    {
        Success,
        Delayed,
        Canceled
    }
}
