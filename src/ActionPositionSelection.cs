/*
 * Position members sharing ActionTargetSelection's values, so casts between the two enums keep
 * their meaning.
 */
namespace Carbon.Simulation
{
    public enum ActionPositionSelection
    {
        Initiator = ActionTargetSelection.InitiatorPosition,
        Source = ActionTargetSelection.SourcePosition,
        Target = ActionTargetSelection.TargetPosition,
    }
}
