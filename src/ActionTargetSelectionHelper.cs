using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class ActionTargetSelectionHelper
    {
        /// <summary>
        /// Resolves a position from the source entity or from the context. Returns false when the
        /// chosen source cannot supply one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetPositionBasedOnActionPositionSelection(ActionPositionSelection positionSelection, ActionContext context,
                                                                        Entity<Sim> sourceEntity, out Vector2 position)
        {
            // Set first so the out value is zero on every false return.
            position = Vector2.Zero;
            Sim sim = context.Sim;
            switch (positionSelection)
            {
                case ActionPositionSelection.SourceEntityPosition:
                    {
                        if (sim.GetEntityWindow().TryGetPosition(sourceEntity, out position) == false)
                            return false;

                        break;
                    }
                case ActionPositionSelection.Context:
                    {
                        if (Context.HasFlag<IPositionContext>(context) == false)
                            return false;

                        position = Context.QueryContext<IPositionContext>(context).Position;
                        break;
                    }
                default:
                    // Selections not listed here always fail.
                    return false;
            }

            return true;
        }
    }
}
