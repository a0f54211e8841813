/*
 * Whether an adjacency requirement passes when the adjacency exists or when it doesn't.
 */
namespace Carbon.Simulation
{
    public enum AdjacencyRequirementType
    {
        MustHave,
        MustNotHave
    }
}
