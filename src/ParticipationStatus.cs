/*
 * Whether a participant is still playing or has been eliminated.
 */
namespace Carbon.Simulation
{
    public enum ParticipationStatus
    {
        Active,
        Eliminated
    }
}
