/*
 * Resolves an action's position from its position-selection setting. Source reads the source
 * entity's position component, Target asks the context's accessory for a valid target position,
 * and any other value fails.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class ActionTargetSelectionHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetPositionBasedOnActionPositionSelection(ActionPositionSelection positionSelection, ActionContext context,
                                                                        Entity<Sim> sourceEntity, out Vector2 position)
        {
            // Zero is set first so the out parameter is assigned on every false return.
            position = Vector2.Zero;
            switch (positionSelection)
            {
                case ActionPositionSelection.Source:
                    {
                        if (sourceEntity.TryGetComponent(out PositionComponent positionComponent) == false)
                            return false;

                        position = positionComponent.Position2;
                        break;
                    }
                case ActionPositionSelection.Target:
                    {
                        if (context.Accessory.TryGetValidTargetPosition2(out position) == false)
                            return false;

                        break;
                    }
                // An unhandled selection fails with position still at zero.
                default:
                    return false;
            }

            return true;
        }
    }
}
