/*
 * Copies the provider's order priority and sentry flag onto the principal's EntityMovementData and
 * always succeeds. AttackMoveAction compares the priority set here with PlayerOrderLinear before
 * it clears goals.
 */
#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Movement;
using Carbon.Simulation.Data;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Sentry Entity Action
    /// </summary>
    public sealed class ModifyEntityModeAction : PrincipalActionBase<ModifyEntityModeActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var movementData = principal.Data.Get<EntityMovementData>();
            movementData.OrderPriority = ActionProvider.OrderPriority;
            movementData.IsSentry = ActionProvider.IsSentry;
            return ActionResult.SuccessResult;
        }
    }
}
