/*
 * Whether a move order is a plain move or an attack-move.
 */
namespace Carbon.Simulation
{
    public enum MoveOrderType
    {
        BasicMove,
        AttackMove
    }
}
