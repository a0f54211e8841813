/*
 * An action that can reverse its effect using saved action state.
 */
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    public interface IUndoAction
    {
        void Undo(ActionStateContainer state);
    }
}
